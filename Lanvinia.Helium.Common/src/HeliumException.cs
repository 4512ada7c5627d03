using System;

namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// An error raised by Helium itself, with a message meant for the user
  /// </summary>
  [Serializable]
  public class HeliumException : Exception
  {
    public HeliumException(string message)
      : base(message)
    {
    }

    public HeliumException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}
