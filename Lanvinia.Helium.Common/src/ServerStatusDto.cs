namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// The answer of the server's update endpoint
  /// </summary>
  public class ServerStatusDto
  {
    public bool Status { get; set; }

    public string Message { get; set; }
  }
}
