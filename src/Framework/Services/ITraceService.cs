using System;
using System.Diagnostics;

namespace Lorvivo.XmlDataEntry.Framework.Services
{
    /// <summary>
    /// Disposable because it holds the trace sources it creates; indexers return the same source
    /// for repeated lookups of one name.
    /// </summary>
    public interface ITraceService : IDisposable
    {
        /// <summary>
        /// Get a previously created trace source, or a newly created trace source if one does not exist.
        /// </summary>
        /// <param name="index">The name of the source to get or create.</param>
        TraceSource this[string index] { get; }

        /// <summary>
        /// Get a previously created trace source, or a newly created trace source if one does not exist.
        /// </summary>
        /// <param name="type">The type corresponding to the trace source.</param>
        TraceSource this[Type type] { get; }

        /// <summary>
        /// Get a previously created trace source, or a newly created trace source if one does not exist.
        /// </summary>
        /// <param name="o">
        /// The name of the type corresponding to the trace source is retrieved from 
        /// this object's dynamic type.
        /// </param>
        TraceSource this[object o] { get; }
    }
}
