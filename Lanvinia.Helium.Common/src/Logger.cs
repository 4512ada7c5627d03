using System.Collections.Generic;
using System.Diagnostics;

namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// Hands out one trace source per name, so every class tracing under a name shares its listeners
  /// </summary>
  public static class Logger
  {
    private static readonly Dictionary<string, TraceSource> sources = new Dictionary<string, TraceSource>();

    public static TraceSource GetTraceSource(string name, SourceLevels level)
    {
      lock (sources)
      {
        TraceSource source;
        if (!sources.TryGetValue(name, out source))
        {
          source = new TraceSource(name, level);
          sources.Add(name, source);
        }
        return source;
      }
    }
  }
}
