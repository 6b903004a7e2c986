using System;
using System.Collections.Generic;
using System.Xml.Schema;

namespace Lorvivo.XmlDataEntry.Schema
{
    /// <summary>
    /// Loads the record schemas from the update URIs and tracks when they were last refreshed.
    /// </summary>
    public interface ISchemaManager
    {
        /// <summary>
        /// Check for updates to the schema and update if necessary.
        /// </summary>
        /// <remarks>
        /// An update must have a code that matches the search criteria,
        /// then version that is greater than the current version;
        /// </remarks>
        void CheckForUpdates();

        XmlSchemaSet SchemaSet { get; }
        IList<Uri> UpdateUris { get; set; }
        string RecordCode { get; set; }
        /// <summary>
        /// Together with the UI grace-window days, this date can judge whether schemas are stale
        /// after failed connections.
        /// </summary>
        DateTime LastSuccessfulConnection { get; }
        IList<SchemaState> SchemaStates { get; }
        DateTime DateOfOldestSchema { get; }
        DateTime DateOfNewestSchema { get; }
    }
}
