using System;

namespace Lorvivo.XmlDataEntry.Framework.Lookup {

  /// <summary>
  /// Defines the base class for a lookup target
  /// </summary>
  internal abstract class LookupTargetBase {
    /// <summary>
    /// The object handed out for a registered service type.
    /// </summary>
    public abstract object Value { get; }
  }

  /// <summary>
  /// Defines a lookup target for a set instance
  /// </summary>
  internal class InstanceLookupTarget : LookupTargetBase {

    private readonly object _value;

    /// <summary>
    /// Every lookup gets this same object.
    /// </summary>
    public InstanceLookupTarget(object value) {
      _value = value;
    }

    public override object Value {
      get {
        return _value;
      }
    }
  }

  /// <summary>
  /// Defines a lookup target for a lazily instantiated object
  /// </summary>
  internal class LazyLookupTarget : LookupTargetBase {

    /// <summary>
    /// Null until the first read.
    /// </summary>
    private object _value = null;
    private readonly Type _providerType;

    public LazyLookupTarget(Type providerType) {
      _providerType = providerType;
    }

    public override object Value {
      get {
        if (_value == null) {
          // Needs a public parameterless constructor; one instance is created and then reused.
          _value = Activator.CreateInstance(_providerType);
        }
        return _value;
      }
    }
  }


}
