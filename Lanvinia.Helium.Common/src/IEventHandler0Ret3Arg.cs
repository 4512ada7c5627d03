namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// Three argument custom event handler interface
  /// </summary>
  /// <typeparam name="TArg1"></typeparam>
  /// <typeparam name="TArg2"></typeparam>
  /// <typeparam name="TArg3"></typeparam>
  public interface IEventHandler0Ret3Arg<TArg1, TArg2, TArg3>
  {
    /// <summary>
    /// Custom event function
    /// </summary>
    /// <param name="arg1">first argument that is used when the event function is called</param>
    /// <param name="arg2">second argument that is used when the event function is called</param>
    /// <param name="arg3">third argument that is used when the event function is called</param>
    void EventFunction(TArg1 arg1, TArg2 arg2, TArg3 arg3);
  }
}
