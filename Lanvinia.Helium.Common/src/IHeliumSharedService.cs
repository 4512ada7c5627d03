using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Linq;

namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// A utility service class that converts string data to one of a set of strongly typed data
  /// Primarily designed for use with CSV files when no meta-data is available that indicates
  /// the type of the data in the file.
  /// </summary>
  [ServiceContract(Namespace = "http://ceibasolutions.com")]
  public interface IHeliumSharedService
  {
    /// <summary>
    /// Analyses the passed data to determine the most likely data type
    /// The helium server will try to make a 'best guess' effort to 
    /// determine the correct data type from the data.
    /// If no data type can be determined then the data type will be string
    /// Of the supported consumed data types, the analysis code works in the order:
    /// float
    /// int
    /// boolean
    /// </summary>
    /// <param name="data">The data to interpret</param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    DataTypeDto GuessDataTypeForData(IList<string> data);

    /// <summary>
    /// This method is seldom used as the GuessDataTypeForData method is the prefered method
    /// for determining an unknown DataType.  This method tries to determine the data type
    /// of the data by iterating through a complete list of supported DataTypes.
    /// </summary>
    /// <param name="dataTypeName"></param>
    /// <returns></returns>
    [OperationContract]
    DataTypeDto GetDataTypeByName(string dataTypeName);

    /// <summary>
    /// Guesses the data types for the headers.  The method determines the data type based on the 
    /// header text that has a suffix that defines the DataTypeName for the header.
    /// This method is only used when supporting external data-sources that embed the DataType name 
    /// as a suffix on the end of the header name.  Usually the data-source is a comma seperated value
    /// or tab seperated value format with embedded type information in the header.
    /// </summary>
    /// <param name="header"></param>
    /// <returns></returns>
    [OperationContract]
    DataTypeDto[] GuessTypesFromHeaders(string[] header);

    /// <summary>
    /// Determines the type for a single header.  For more information see GuessTypesFromHeaders
    /// </summary>
    /// <param name="header"></param>
    /// <returns></returns>
    [OperationContract]
    DataTypeDto GuessTypeFromHeader(string header);

    /// <summary>
    /// Gets a collection of supported data-types.  This collection is mainly used by clients
    /// to test that they are on the same version as their server
    /// </summary>
    /// <returns></returns>
    [OperationContract]
    DataTypeDto[] GetAllDataTypes();

    /// <summary>
    /// Gets a list of items defined by the DataType's Enumeration function.
    /// The DataType must have an Enumeration function, otherwise this method will fail.
    /// </summary>
    /// <param name="dataTypeName">The name of the data-type to collect the enumerated set of items</param>
    /// <returns></returns>
    [OperationContract]
    IList<string> GetEnumeration(string dataTypeName);

    /// <summary>
    /// Renders a passed data element to a bitmap of the requested width and height.
    /// </summary>
    /// <param name="dataTypeName">The name of the data-type that supports a renderer function</param>
    /// <param name="data">The data to process using the named type's renderer</param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    byte[] GetImageBytes(string dataTypeName, string data, float width, float height);
    
  }
}
