using System.Collections.Generic;

namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// A named list of values of one data type
  /// </summary>
  public class HeliumDataDto
  {
    public string Name { get; set; }

    public DataTypeDto DataType { get; set; }

    public List<string> Data { get; set; }

    /// <summary>
    /// Describes this data by its type, length and name
    /// </summary>
    public DataDescriptorDto ToDataDescriptorDto()
    {
      return new DataDescriptorDto
      {
        DataType = DataType,
        DataLength = Data == null ? 0 : Data.Count,
        Header = Name,
        HasHeader = !string.IsNullOrEmpty(Name)
      };
    }
  }
}
