namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// One input of a function, with the data types it accepts
  /// </summary>
  public class ParameterDto
  {
    public string Name { get; set; }

    public DataTypeDto[] DataTypes { get; set; }
  }
}
