/*
 * Process-wide service registry. A singleton created on first use wraps a SimpleLookup. Callers
 * register providers by type or instance, then fetch them through GetService or run code on them
 * with SafeInvoke. SafeInvoke skips the call when nothing is registered.
 */
using System;
using Lorvivo.XmlDataEntry.Framework.Lookup;

namespace Lorvivo.XmlDataEntry.Framework.Services {
  public class TypeManager : IServiceProvider {

    #region Private Fields
    private static TypeManager _instance;
    private readonly SimpleLookup _typeLookup = new SimpleLookup();
    #endregion

    #region Public properties
    public static TypeManager Instance {
      get {
        // The instance is created on the first read of Instance, and every later read returns the
        // same object.
        if (_instance == null) {
          _instance = new TypeManager();
        }
        return _instance;
      }
    }
    #endregion

    #region IServiceProvider implementation
    public object GetService(Type serviceType) {
      return _typeLookup.GetService(serviceType);
    }
    #endregion

    #region Public methods
    public void SafeInvoke<TSource>(Action<TSource> fn) where TSource : class
    {
      // If the registered provider is not a TSource, this cast throws InvalidCastException.
      TSource source = (TSource)GetService(typeof(TSource));
      if(source != null)
      {
        fn(source);
      }
    }

    public TResult SafeInvoke<TSource, TResult>(Func<TSource, TResult> fn) where TSource : class
    {
      TSource source = (TSource)GetService(typeof(TSource));
      if (source != null)
      {
        return fn(source);
      }
      // When no provider is registered the result is default(TResult). For example,
      // SchemaManager's trace source becomes null when no ITraceService has been registered.
      return default(TResult);
    }

    public void RegisterProvider(Type serviceType, Type providerType) {
      _typeLookup.RegisterProvider(serviceType, providerType);
    }

    public void RegisterProvider(Type serviceType, object providerObject) {
      _typeLookup.RegisterProvider(serviceType, providerObject);
    }
    #endregion
  }

}
