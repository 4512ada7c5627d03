using System.Diagnostics;

namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// Opens addresses in the user's default browser
  /// </summary>
  public static class LaunchBrowser
  {
    public static void LaunchDefaultBrowser(string url)
    {
      Process.Start(url);
    }
  }
}
