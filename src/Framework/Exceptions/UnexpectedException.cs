/*
 * A plain Exception subclass with the four usual constructors, including the protected one that
 * rebuilds it from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Lorvivo.XmlDataEntry.Framework.Exceptions {
  [Serializable]
  public class UnexpectedException : Exception {
    public UnexpectedException() {
    }

    public UnexpectedException(string message) : base(message) {
    }

    public UnexpectedException(string message, Exception inner) : base(message, inner) {
    }

    protected UnexpectedException(SerializationInfo info, StreamingContext context) : base(info, context) {

    }
  }
}
