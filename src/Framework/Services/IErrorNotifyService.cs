using System;

namespace Lorvivo.XmlDataEntry.Framework.Services
{
    /// <summary>
    /// Receives exceptions that callers could not handle themselves.
    /// </summary>
    public interface IErrorNotifyService
    {
        /// <summary>
        /// Notify the error service that something went very wrong.
        /// </summary>
        /// <param name="error">Cause of error.</param>
        void NotifyError(Exception error);
    }
}
