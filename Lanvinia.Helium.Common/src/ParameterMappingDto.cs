namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// Mapping[i] is the index of the data that fills input parameter i, or -1 when none does
  /// </summary>
  public class ParameterMappingDto
  {
    public int[] Mapping { get; set; }
  }
}
