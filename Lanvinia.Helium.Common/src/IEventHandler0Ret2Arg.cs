namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// Two argument custom event handler interface
  /// </summary>
  /// <typeparam name="TArg1"></typeparam>
  /// <typeparam name="TArg2"></typeparam>
  public interface IEventHandler0Ret2Arg<TArg1, TArg2>
  {
    /// <summary>
    /// Custom event function
    /// </summary>
    /// <param name="arg1">first argument that is used when the event function is called</param>
    /// <param name="arg2">second argument that is used when the event function is called</param>
    void EventFunction(TArg1 arg1, TArg2 arg2);
  }
}
