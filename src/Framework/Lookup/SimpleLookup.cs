/*
 * Maps a service type to a provider, held either as a ready object or as a type that is created on
 * first lookup. GetService forwards to Lookup, which returns null for an unregistered type.
 * Registering a type again replaces the earlier entry.
 */
using System;
using System.Collections.Generic;

namespace Lorvivo.XmlDataEntry.Framework.Lookup {

  /// <summary>
  /// Implements a simple Type lookup for a Service Provider
  /// </summary>
  public class SimpleLookup : IServiceProvider {

    #region Private Fields
    private readonly Dictionary<Type, LookupTargetBase> _map = new Dictionary<Type, LookupTargetBase>();
    #endregion

    #region Public methods
    public void RegisterProvider(Type serviceType, Type providerType) {
      // The provider type needs a public parameterless constructor for Activator.CreateInstance.
      // The created instance is kept and returned on every later lookup.
      _map[serviceType] = new LazyLookupTarget(providerType);
    }

    public void RegisterProvider(Type serviceType, object providerObject) {
      _map[serviceType] = new InstanceLookupTarget(providerObject);
    }

    public object Lookup(Type serviceType) {
      object result = null;

      if (_map.TryGetValue(serviceType, out LookupTargetBase lookupTargetBase)) {
        result = lookupTargetBase.Value;
      }

      return result;
    }
    #endregion

    #region IServiceProvider implementation
    public object GetService(Type serviceType) {
      return Lookup(serviceType);
    }
    #endregion

  }
}
