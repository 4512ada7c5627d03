namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// Describes a piece of data by its type and length, without the data itself
  /// </summary>
  public class DataDescriptorDto
  {
    public DataTypeDto DataType { get; set; }

    public int DataLength { get; set; }

    public string Header { get; set; }

    public bool HasHeader { get; set; }
  }
}
