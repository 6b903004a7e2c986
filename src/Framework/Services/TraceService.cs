/*
 * Hands out TraceSource objects by name, type or object. Each source is created once at
 * Information level and cached per service instance. Every source shares one static file listener
 * unless its configured listeners already include one of that type. Dispose closes that shared
 * listener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Lorvivo.XmlDataEntry.Framework.Services
{
  public class TraceService : ITraceService, IDisposable
  {
    private Dictionary<string, TraceSource> _sources = new Dictionary<string, TraceSource>();
    /// <summary>
    /// Static, so one listener serves all TraceService instances. Disposing any one instance closes
    /// it for every source.
    /// </summary>
    private static AppTextWriterTraceListener _defaultListener = new AppTextWriterTraceListener();

    public TraceSource this[string index]
    {
      get
      {
        if (!_sources.TryGetValue(index, out TraceSource source))
        {
          source = InitialiseSource(index, SourceLevels.Information);
          _sources[index] = source;
        }
        return source;
      }
    }

    public TraceSource this[Type type]
    {
      // The key is the full type name, so every instance of a type shares one source.
      get => this[type.FullName];
    }

    public TraceSource this[object o]
    {
      get => this[o.GetType()];
    }

    private TraceSource InitialiseSource(string index, SourceLevels sourceLevels)
    {
      TraceSource source = new TraceSource(index, sourceLevels);

      bool listenerFound = false;
      // Reading Listeners loads any listeners configured for this source name, so a listener
      // supplied by configuration is found here.
      foreach (object o in source.Listeners)
      {
        if (o is AppTextWriterTraceListener)
        {
          listenerFound = true;
          break;
        }
      }
      if (!listenerFound)
      {
        source.Listeners.Add(_defaultListener);
      }

      return source;
    }

    public void Dispose()
    {
      _defaultListener.Close();
    }
  }
}
