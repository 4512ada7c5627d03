namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// Describes one data type known to the server
  /// </summary>
  public class DataTypeDto
  {
    public string TypeName { get; set; }

    public string DisplayName { get; set; }

    public bool IsEnumeratedType { get; set; }

    public bool HasImageRepresentation { get; set; }

    public bool IsVisible { get; set; }
  }
}
