/*
 * Exception for cases the code does not handle, such as an unsupported URI scheme in
 * SchemaManager. It derives from NotSupportedException, so that handler catches it too.
 */
using System;
using System.Runtime.Serialization;

namespace Lorvivo.XmlDataEntry.Framework.Exceptions {
  [Serializable]
  public class CoverageException : NotSupportedException {

    #region Construction
    public CoverageException() {
    }

    public CoverageException(string message) : base(message) {
    }

    public CoverageException(string message, Exception inner) : base(message, inner) {
    }

    protected CoverageException(SerializationInfo info, StreamingContext context) : base(info, context) {

    }

    #endregion

  }
}
