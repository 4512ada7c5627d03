using System.Windows.Forms;

namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// Interface that is used to create custom function dialog boxes
  /// </summary>
  public interface IFunctionDialog
  {
    /// <summary>
    /// Gets the input data as edited by the function dialog
    /// </summary>
    HeliumDataDto[] Data { get; }

    /// <summary>
    /// Gets the parameter mapping that will be used to run the function
    /// when the dialog is closed
    /// </summary>
    ParameterMappingDto Mapping { get; }
    
  }
}
