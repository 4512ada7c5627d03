/*
 * Holds message templates that take positional arguments through String.Format, small enums
 * describing functions, processes and config values, and fixed data type name strings.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Lanvinia.Helium.Common
{
  public class Constants
  {
    public static readonly string HeliumInternalError = "Helium Internal Error";
    public static readonly string FunctionDialogInitializingError_DialogName = "Problem initialising function dialog '{0}'";
    public static readonly string CustomDialogNotFound_DialogName = "Custom dialog not found: {0}";
    public static readonly string FunctionNotFound_FunctionName = "Function not found: {0}";
    public static readonly string ErrorRunningFunction_FunctionName = "An unexpected error occurred while running function '{0}'";
    public static readonly string ErrorInitializingFunction_FunctionName = "An unexpected error occurred while initializing function '{0}'";
    /// <summary>
    /// Needs two format arguments: a call such as
    /// String.Format(InvalidDataForEnumType_TypeName_Data, "Colour", "X") yields "Invalid data for
    /// enumerated type Colour: X", and passing only one throws FormatException.
    /// </summary>
    public static readonly string InvalidDataForEnumType_TypeName_Data = "Invalid data for enumerated type {0}: {1}";
    public static readonly string EnumTypeContainsNoValues_TypeName = "Enumeration contains no values: {0}.  If an enumeration function is used check that the output data is of type \"String\"";
    public static readonly string InvalidDataType_TypeName = "Invalid DataType Name: {0}";
    public static readonly string InvalidDataName_Name = "Invalid Data Name: {0}";
    /// <summary>
    /// Needs two arguments: {0} is placed before the sentence and {1} is quoted inside it.
    /// </summary>
    public static readonly string ExternalServiceConnectionError = "{0} The '{1}' function requires this service in order to run, please check that the Url is correct and the web service is running";
  }

  public enum FunctionMultiplicity
  {
    OneToOne,
    OneToMany,
  }

  public enum FunctionType
  {
    Normal,
    Partial,
    Workflow,
  }

  /// <summary>
  /// Created is the first member, so its value is 0 and it is what an unassigned ProcessState field
  /// holds.
  /// </summary>
  public enum ProcessState
  {
    Created,
    Initialized,
    Running,
    Finished,
    Error,
    Cancelled,
    Deleted,
  }

  public enum ConfigType
  {
    String,
    ArrayOfString,
  }

  /// <summary>
  /// These are properties, not const fields, so they cannot be used as switch case labels or
  /// attribute arguments.
  /// </summary>
  public static class TypeNames
  {
    public static string Decimal { get { return "Decimal"; } }
    public static string String { get { return "String"; } }
    public static string Integer { get { return "Integer"; } }
    public static string Boolean { get { return "Boolean"; } }
    public static string Date { get { return "Date"; } }

  }

}
