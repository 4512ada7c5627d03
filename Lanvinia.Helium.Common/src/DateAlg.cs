using System;
using System.Globalization;

namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// Reads dates from text
  /// </summary>
  public static class DateAlg
  {
    /// <summary>
    /// Returns the date the text holds, or DateTime.MinValue when it holds no date
    /// </summary>
    public static DateTime DateTimeValidation(string text)
    {
      DateTime date;
      if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out date))
      {
        return date;
      }
      return DateTime.MinValue;
    }
  }
}
