/*
 * Exception for configuration problems. It derives from NotSupportedException, so a handler that
 * catches that base type also catches this one.
 */
using System;
using System.Runtime.Serialization;

namespace Lorvivo.XmlDataEntry.Framework.Exceptions {
  [Serializable]
  public class ConfigurationException : NotSupportedException {

    public ConfigurationException() {
    }

    public ConfigurationException(string message) : base(message) {
    }

    public ConfigurationException(string message, Exception inner) : base(message, inner) {
    }

    protected ConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context) {

    }
  }
}
