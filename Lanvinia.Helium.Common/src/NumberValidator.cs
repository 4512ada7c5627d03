using System.Globalization;

namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// Reads numbers from text
  /// </summary>
  public static class NumberValidator
  {
    /// <summary>
    /// Returns the number the text holds, or null when it holds no number
    /// </summary>
    public static double? GetDouble(string text)
    {
      double value;
      if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value))
      {
        return value;
      }
      return null;
    }
  }
}
