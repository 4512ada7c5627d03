using System.Windows.Forms;

namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// Interface used to implement custom editors for data.
  /// </summary>
  public interface IDataEditor
  {
    /// <summary>
    /// Gets a list of strings that this editor can handle.
    /// </summary>
    string[] EditTypes { get; }

    /// <summary>
    /// Opens a dialog box to edit the data
    /// </summary>
    /// <param name="data">Data to edit</param>
    /// <returns>True if data was changed</returns>
    bool Edit(HeliumDataDto data);
  }
}
