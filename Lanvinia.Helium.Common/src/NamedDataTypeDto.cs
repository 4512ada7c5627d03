namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// Associates a name with a data type
  /// </summary>
  public class NamedDataTypeDto
  {
    /// <summary>
    /// A null DataType leaves the name without any type.
    /// </summary>
    public string Name { get; set; }

    public DataTypeDto DataType { get; set; }
  }
}
