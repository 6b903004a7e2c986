/*
 * Stores the update bookkeeping for each schema source and saves it as XML. SchemaManagerState
 * maps each source URI to a SchemaState and writes the states with hand-written IXmlSerializable
 * code. Each state holds the URI, the last update time, the last successful connection and the
 * last error message. SchemaWebClient is a WebClient that sends If-Modified-Since from a given
 * time. It records the Last-Modified time and status code of successful responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorvivo.XmlDataEntry.Schema
{
  using System.Net;
  using System.Xml;
  using System.Xml.Schema;
  using System.Xml.Serialization;

  public class SchemaManagerState : IXmlSerializable
  {
    #region Private fields

    /// <summary>
    /// Holds one entry per URI. Setting an existing key replaces its state.
    /// </summary>
    private readonly Dictionary<Uri, SchemaState> _states = new Dictionary<Uri, SchemaState>();

    #endregion

    #region Internal indexer

    internal SchemaState this[Uri uri]
    {
      get
      {
        // TryGetValue leaves the result null for an unknown URI, and the caller relies on that
        // null.
        _states.TryGetValue(uri, out SchemaState result);
        return result;
      }
      set
      {
        _states[uri] = value;
      }
    }

    #endregion

    #region Public Properties

    public IList<SchemaState> SchemaStates
    {
      get
      {
        // Returns a read-only copy, so callers cannot add entries, and entries added later do not
        // appear in a list already taken.
        List<SchemaState> list = new List<SchemaState>(_states.Values);
        return list.AsReadOnly();
      }
    }

    #endregion

    #region IXmlSerializable implementation

    public XmlSchema GetSchema()
    {
      // IXmlSerializable implementations return null here by convention.
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      // An empty root element is consumed and leaves the state with no entries.
      if(reader.IsEmptyElement)
      {
        reader.ReadStartElement();
        return;
      }

      reader.ReadStartElement(); // state
      while (reader.IsStartElement())
      {
        if(reader.Name == "Schema")
        {
          SchemaState state = new SchemaState();
          state.ReadXml(reader);
          // If a later Schema element has the same URI, it replaces the earlier one.
          _states[state.SchemaUri] = state;
        }
      }
      reader.ReadEndElement(); // state
    }

    public void WriteXml(XmlWriter writer)
    {
      // XmlSerializer writes the root element itself, so this method writes only the child Schema
      // elements.
      foreach(SchemaState state in _states.Values)
      {
        writer.WriteStartElement("Schema");
        state.WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    #endregion
  }

  public class SchemaState : IXmlSerializable
  {
    #region Construction

    public SchemaState()
    {
    }

    public SchemaState(Uri schemaUri)
    {
      _schemaUri = schemaUri;
      // new DateTime() is the default value, which SchemaManager's date summaries treat as "not
      // yet set".
      _lastSuccessfulConnection = new DateTime();
    }

    #endregion

    #region Private fields

    private Uri _schemaUri;
    private DateTime _lastUpdate;
    private DateTime _lastSuccessfulConnection;
    private string _lastConnectionResult;

    #endregion

    #region Public properties

    public Uri SchemaUri { get => _schemaUri; set => _schemaUri = value; }
    public DateTime LastSuccessfulConnection { get => _lastSuccessfulConnection; set => _lastSuccessfulConnection = value; }
    public string LastConnectionResult { get => _lastConnectionResult; set => _lastConnectionResult = value; }
    public DateTime LastUpdate { get => _lastUpdate; set => _lastUpdate = value; }

    #endregion

    #region IXmlSerializable implementation

    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      if (reader.IsEmptyElement)
      {
        reader.ReadStartElement();
        return;
      }

      reader.ReadStartElement(); // state
      while (reader.IsStartElement())
      {
        switch (reader.Name)
        {
          case "Uri":
            // Child elements can come in any order. Unknown ones are skipped in the default case,
            // so extra elements do not stop loading.
            _schemaUri = new Uri(reader.ReadElementContentAsString());
            break;
          case "LastSuccessfulConnection":
            // Reads text that WriteXml wrote in the round-trip "O" format.
            _lastSuccessfulConnection = DateTime.Parse(reader.ReadElementContentAsString());
            break;
          case "LastConnectionResult":
            // A null result is written as an empty element and read back as an empty string, not
            // null.
            _lastConnectionResult = reader.ReadElementContentAsString();
            break;
          case "LastUpdate":
            _lastUpdate = DateTime.Parse(reader.ReadElementContentAsString());
            break;
          default:
            reader.Skip();
            break;
        }
      }
      reader.ReadEndElement(); // state
    }

    public void WriteXml(XmlWriter writer)
    {
      // These element names must match the cases in ReadXml, or the values are skipped when
      // loading.
      writer.WriteElementString("Uri", _schemaUri.ToString());
      // The "O" format keeps fractional seconds and the time kind, so the value can be parsed
      // again.
      writer.WriteElementString("LastSuccessfulConnection", _lastSuccessfulConnection.ToString("O"));
      writer.WriteElementString("LastConnectionResult", _lastConnectionResult);
      writer.WriteElementString("LastUpdate", _lastUpdate.ToString("O"));
    }
    #endregion
  }

  #region SchemaWebClient Class
  class SchemaWebClient : WebClient
  {
    #region Construction

    public SchemaWebClient(DateTime localDateTime)
    {
      _localDateTime = localDateTime;
    }
    #endregion

    #region Public properties

    public DateTime LocalDateTime
    {
      get => _localDateTime;
    }

    public DateTime RemoteDateTime
    {
      get => _remoteDateTime;
    }

    public HttpStatusCode RemoteStatusCode
    {
      get => _remoteStatusCode;
    }

    #endregion

    #region Private fields

    private readonly DateTime _localDateTime;
    private DateTime _remoteDateTime;
    private HttpStatusCode _remoteStatusCode;

    #endregion

    #region Protected methods

    protected override WebRequest GetWebRequest(Uri address)
    {
      HttpWebRequest request = base.GetWebRequest(address) as HttpWebRequest;
      if (request != null)
      {
        // Only HTTP requests get the header. Other request types pass through unchanged.
        request.IfModifiedSince = _localDateTime;
      }

      return request;
    }

    protected override WebResponse GetWebResponse(WebRequest request)
    {
      // For 304 and error statuses the base call throws a WebException, so the two fields below
      // are set only for successful replies. After a Not Modified reply, RemoteDateTime stays at
      // its default.
      HttpWebResponse response = base.GetWebResponse(request) as HttpWebResponse;
      if (response != null)
      {
        // HttpWebResponse.LastModified gives the current time when the server sends no
        // Last-Modified header.
        _remoteDateTime = response.LastModified;
        _remoteStatusCode = response.StatusCode;
      }

      return response;
    }
    #endregion
  }

  #endregion
}
