/*
 * Keeps local copies of XML schemas up to date and loads them into an XmlSchemaSet.
 * CheckForUpdates reads the saved state file and visits each update URI. It downloads or copies a
 * source into the cache folder when the source is newer, and records the connection result for
 * each URI. A failed check is tolerated when a cached copy already exists. It then loads the first
 * URI's cached file into the set, writes the state back and compiles the set.
 */
using System.IO;

namespace Lorvivo.XmlDataEntry.Schema
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Net;

  using System.Reflection;
  using System.Text;
  using System.Xml;
  using System.Xml.Schema;
  using System.Xml.Serialization;

  using Configuration;

  using ExtensionMethods;

  using Framework.Exceptions;
  using Framework.Services;

  public class SchemaManager : ISchemaManager
  {
    #region Private fields

    /// <summary>
    /// ReadState replaces this object on every CheckForUpdates, so state built before that call is
    /// discarded.
    /// </summary>
    private SchemaManagerState _state = new SchemaManagerState();
    /// <summary>
    /// This is null when no ITraceService is registered, and every trace call goes through
    /// SafeInvoke so tracing is then skipped. The lookup runs at construction, so the trace service
    /// must be registered before a SchemaManager is created.
    /// </summary>
    private readonly TraceSource _trace = TypeManager.Instance.SafeInvoke<ITraceService, TraceSource>(s => s["SchemaManager"]);

    #endregion

    #region Public properties

    /// <summary>
    /// Must be set before CheckForUpdates, because Count() on a null list throws. The first entry
    /// names the schema that is loaded into the set.
    /// </summary>
    public IList<Uri> UpdateUris { get; set; }
    /// <summary>
    /// Names the cache subfolder, so it must be set before any cache path is built.
    /// </summary>
    public string RecordCode { get; set; }

    #endregion

    #region ISchemaManager implementation

    private XmlSchemaSet _schemaSet;

    /// <summary>
    /// Null until CheckForUpdates has run, because the set is created there.
    /// </summary>
    public XmlSchemaSet SchemaSet => _schemaSet;

    public DateTime LastSuccessfulConnection
    {
      get
      {
        DateTime dt = default(DateTime);
        // Only states whose URI matches a configured schema location are counted. The result is
        // their earliest LastSuccessfulConnection, for example 09:00 out of 09:00 and 11:00. With
        // no such state it is default(DateTime).
        foreach (SchemaState state in _state.SchemaStates.Where(s => SchemaExistsInConfig(s.SchemaUri)))
        {
          if (dt == default(DateTime) || state.LastSuccessfulConnection < dt)
          {
            dt = state.LastSuccessfulConnection;
          }
        }
        return dt;
      }
    }

    public DateTime DateOfOldestSchema
    {
      get
      {
        DateTime dt = default(DateTime);
        // Same filtering as above, taking the earliest LastUpdate among the configured sources.
        foreach (SchemaState state in _state.SchemaStates.Where(s => SchemaExistsInConfig(s.SchemaUri)))
        {
          if (dt == default(DateTime) || state.LastUpdate < dt)
          {
            dt = state.LastUpdate;
          }
        }
        return dt;
      }
    }

    public DateTime DateOfNewestSchema
    {
      get
      {
        DateTime dt = default(DateTime);
        // Unlike the two properties above, this one takes the newest LastUpdate across all stored
        // states, including ones no longer in configuration.
        foreach (SchemaState state in _state.SchemaStates)
        {
          if (dt == default(DateTime) || state.LastUpdate > dt)
          {
            dt = state.LastUpdate;
          }
        }
        return dt;
      }
    }

    public IList<SchemaState> SchemaStates => _state.SchemaStates;

    public void CheckForUpdates()
    {
      // A new set on every call drops schemas loaded earlier. The URL resolver lets includes and
      // imports load from file paths.
      _schemaSet = new XmlSchemaSet { XmlResolver = new XmlUrlResolver() };
      // Null when no notifier is registered. The null checks below then skip the status messages.
      IStatusNotifyService statusNotifier = (IStatusNotifyService)TypeManager.Instance.GetService(typeof(IStatusNotifyService));
      ReadState();
      // With no update URIs, no schema is added, the state file is not rewritten, and Compile runs
      // on an empty set.
      if(UpdateUris.Count() > 0)
      {
        foreach (Uri uri in UpdateUris)
        {
          // A URI missing from the saved state gets a new entry, so it is tracked from now on.
          SchemaState state = _state[uri];
          if (state == null)
          {
            state = new SchemaState(uri);
            _state[uri] = state;
          }

          // Two URIs ending in the same name share one cached file.
          string identifier = CacheFileName(uri);

          try
          {
            if (statusNotifier != null)
            {
              statusNotifier.Bump(this, $"Checking for updates to: {identifier}");
            }
            CheckForUpdates(state);
          }
          catch (Exception ex)
          {
            // When a cached copy exists, the failure is swallowed and the loop moves on, so the
            // cached file is used. Without one, the error is wrapped and thrown, and the state
            // file is not written.
            if (!File.Exists(Path.Combine(SchemaCacheFolder, identifier)))
            {
              throw new Exception($"An occured while updating {uri.AbsoluteUri}", ex);
            }
          }
          finally
          {
            // UnBump runs in finally, so it is paired with each Bump even when the check throws.
            if (statusNotifier != null)
            {
              statusNotifier.UnBump(this);
            }
          }
        }
        // Only the first URI's cached file is added. The other schemas enter the set only if that
        // schema references them.
        string pathName = Path.Combine(SchemaCacheFolder, CacheFileName(UpdateUris[0]));
        AddSchema(pathName);
        // Runs after every URI has been processed, so it keeps their updated LastUpdate,
        // connection time and result.
        WriteState();
      }
      // Compile resolves references across the set and throws XmlSchemaException when the schemas
      // are inconsistent.
      SchemaSet.Compile();
    }

    #endregion

    #region Private method

    /// <summary>
    /// A source's cached file is named after the last segment of its URI, unescaped.
    /// </summary>
    private static string CacheFileName(Uri uri)
    {
      // A URI whose last segment is "Record%20v2.xsd" gives "Record v2.xsd".
      return Uri.UnescapeDataString(uri.Segments.Last());
    }

    /// <summary>
    /// LastUpdate is first taken from the cached file's write time, so If-Modified-Since matches
    /// what is on disk; with no cached file it is cleared, so the source is fetched again.
    /// </summary>
    private void CheckForUpdates(SchemaState state)
    {
      string identifier = CacheFileName(state.SchemaUri);
      string pathName = System.IO.Path.Combine(SchemaCacheFolder, identifier);
      _trace.SafeInvoke(t => t.TraceEvent(TraceEventType.Information, 0, "Check for updates to {0}", state.SchemaUri));
      if (File.Exists(pathName))
      {
        FileInfo info = new FileInfo(pathName);
        state.LastUpdate = info.LastWriteTimeUtc;
      }
      else
      {
        state.LastUpdate = default(DateTime);
      }
      string scheme = state.SchemaUri.Scheme;
      switch (scheme)
      {
        case "https":
        case "http":
          SchemaWebClient client = new SchemaWebClient(state.LastUpdate);
          try
          {
            // A 304 Not Modified reply comes out of DownloadData as a WebException. It is handled
            // below as a success, and the cached file is not rewritten.
            Byte[] bytes = client.DownloadData(state.SchemaUri);
            using (TextWriter writer = new StreamWriter(pathName))
            {
              // The downloaded bytes are decoded as UTF-8 and written again through StreamWriter,
              // whose default encoding is UTF-8.
              writer.Write(Encoding.UTF8.GetString(bytes));
            }
            // Setting LastWriteTimeUtc changes the file on disk to the server's Last-Modified
            // time. The next check then reads that time back as LastUpdate and sends it as
            // If-Modified-Since.
            FileInfo info = new FileInfo(pathName) { LastWriteTimeUtc = client.RemoteDateTime };
            info.Refresh();
            state.LastUpdate = client.RemoteDateTime;
            state.LastConnectionResult = null;
            state.LastSuccessfulConnection = DateTime.UtcNow;
          }
          catch (WebException ex)
          {
            // The message is recorded for every WebException, so a Not Modified reply also leaves
            // its message in LastConnectionResult.
            state.LastConnectionResult = ex.Message;
            if (ex.Response is HttpWebResponse response)
            {
              HttpStatusCode status = response.StatusCode;
              switch (status)
              {
                // Not Modified counts as a successful connection, and the existing cached file
                // stays in use.
                case HttpStatusCode.NotModified:
                  _trace.SafeInvoke(t => t.TraceEvent(TraceEventType.Information, 0, "Check for updates to {0} not modified", state.SchemaUri));
                  state.LastSuccessfulConnection = DateTime.UtcNow;
                  break;
                default:
                  _trace.SafeInvoke(t => t.TraceEvent(TraceEventType.Warning, 0, "Check for updates to {0}: {1}", state.SchemaUri, ex));
                  // Other HTTP statuses are rethrown to the caller's loop, which tolerates them
                  // only when a cached copy exists.
                  throw;
              }
            }
            else
            {
              _trace.SafeInvoke(t => t.TraceEvent(TraceEventType.Warning, 0, "Check for updates to {0}: {1}", state.SchemaUri, ex));
              throw;
            }
          }
          catch (Exception exception)
          {
            // An exception rethrown from the WebException handler above is not caught by this
            // sibling clause. This clause only handles failures that are not WebExceptions.
            _trace.SafeInvoke(t => t.TraceEvent(TraceEventType.Warning, 0, "Check for updates to {0}: {1}", state.SchemaUri, exception));
            state.LastConnectionResult = exception.Message;
            throw;
          }
          break;
        case "file":
          try
          {
            // A source that already sits in the cache folder is used in place and not copied,
            // because source and target would be the same file when the names match. Otherwise the
            // file is copied only when it is newer than the cached copy.
            if (Path.GetDirectoryName(state.SchemaUri.LocalPath) != SchemaCacheFolder
              && new FileInfo(state.SchemaUri.LocalPath).LastWriteTimeUtc > state.LastUpdate)
            {
              File.Copy(state.SchemaUri.LocalPath, pathName, true);
            }
            state.LastConnectionResult = null;
            state.LastSuccessfulConnection = DateTime.UtcNow;
          }
          catch (Exception exception)
          {
            state.LastConnectionResult = exception.Message;
            throw;
          }
          break;
        default:
          // Schemes other than http, https and file throw here. The caller's loop tolerates this
          // when a cached copy exists.
          throw new CoverageException($"The URI scheme '{state.SchemaUri.Scheme}' is not supported");
      }
    }

    private bool SchemaExistsInConfig(Uri schemaUri)
    {
      // Configuration is scanned again for every state checked. The match is a case-insensitive
      // comparison of the URI's text.
      foreach (SchemaLocation location in RecordSection.Settings.SchemaLocations)
      {
        if (schemaUri.ToString().Equals(location.UpdateUri, StringComparison.InvariantCultureIgnoreCase))
        {
          return true;
        }
      }
      _trace.SafeInvoke(t => t.TraceEvent(TraceEventType.Information, 0, "Schema {0} does not exist in config so not updated", schemaUri));
      return false;
    }

    private void WriteState()
    {
      XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
      // state.xml sits in the cache folder and is overwritten on each save.
      using (XmlWriter writer = XmlWriter.Create(Path.Combine(SchemaCacheFolder, "state.xml"), settings))
      {
        try
        {
          XmlSerializer serializer = new XmlSerializer(typeof(SchemaManagerState));
          serializer.Serialize(writer, _state);
        }
        catch (Exception)
        {
          throw;
        }
      }
    }

    private void ReadState()
    {
      try
      {
        using (XmlReader reader = XmlReader.Create(Path.Combine(SchemaCacheFolder, "state.xml")))
        {
          XmlSerializer serializer = new XmlSerializer(typeof(SchemaManagerState));
          _state = (SchemaManagerState)serializer.Deserialize(reader);
        }
      }
      catch (Exception)
      {
        // A missing or unreadable state file gives an empty state, so every URI is then treated as
        // new.
        _state = new SchemaManagerState();
      }
    }

    /// <summary>
    /// Uses a Schema\&lt;RecordCode&gt; folder beside the assembly when one exists. Otherwise it
    /// uses LORVIVO\Data Entry\Schema\&lt;RecordCode&gt; under roaming application data, creating
    /// any missing folders. The path is worked out again on every access.
    /// </summary>
    private string SchemaCacheFolder
    {
      get
      {
        // Starts from the folder that holds the executing assembly.
        string cachePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        cachePath = Path.Combine(cachePath, "Schema", RecordCode);
        if (!Directory.Exists(cachePath))
        {
          cachePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

          List<string> folderList = new List<string>() { "LORVIVO", "Data Entry", "Schema", RecordCode };
          foreach (string folder in folderList)
          {
            cachePath = Path.Combine(cachePath, folder);
            if (!Directory.Exists(cachePath))
            {
              Directory.CreateDirectory(cachePath);
            }
          }
        }

        return cachePath;
      }
    }

    /// <summary>
    /// The trailing directory separator makes the folder the base URI, so relative schemaLocation
    /// values resolve to files in the cache folder.
    /// </summary>
    private void AddSchema(string pathName)
    {
      using (TextReader textReader = new StreamReader(pathName))
      {
        XmlReaderSettings settings = new XmlReaderSettings();
        using (XmlReader xmlReader = XmlReader.Create(textReader, settings,
          Path.GetDirectoryName(pathName) + Path.DirectorySeparatorChar))
        {
          // With no validation handler passed, errors in the schema text surface as exceptions.
          XmlSchema schema = XmlSchema.Read(xmlReader, null);
          _schemaSet.Add(schema);
        }
      }
    }

    #endregion
  }

}
