using System;

namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// Single argument custom event handler interface
  /// </summary>
  /// <typeparam name="TArg1"></typeparam>
  public interface IEventHandler0Ret1Arg<TArg1>
  {
    /// <summary>
    /// Custom event function
    /// </summary>
    /// <param name="arg1">first argument that is used when the event function is called</param>
    void EventFunction(TArg1 arg1);
  }
}
