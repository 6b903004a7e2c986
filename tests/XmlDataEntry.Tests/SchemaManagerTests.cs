/*
 * Exercises SchemaManager against local files, a small HTTP server and sources it cannot read.
 * Each test instance uses its own record code, so its cache folder under Schema beside the program
 * is private to it and is deleted on dispose. The HTTP test runs CheckForUpdates four times on one
 * cache: a first download, conditional requests answered 304, a refetch after a cached copy is
 * deleted, and a run with the server stopped that must fall back to the cache. StatusRecorder and
 * SchemaServer log what the manager did, so the tests can assert on the order of calls and
 * requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lorvivo.XmlDataEntry.Framework.Exceptions;
using Lorvivo.XmlDataEntry.Framework.Services;
using Lorvivo.XmlDataEntry.Schema;
using Xunit;

namespace Lorvivo.XmlDataEntry.Tests
{
    public class SchemaManagerTests : IDisposable
    {
        /// <summary>
        /// These are the fixed Last-Modified times the server sends. The HTTP test checks that they
        /// are copied onto the cached files and reported back as the oldest and newest schema
        /// dates.
        /// </summary>
        private static readonly DateTime StaffTime = new DateTime(2025, 3, 1, 10, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime TypesTime = new DateTime(2025, 4, 2, 11, 30, 0, DateTimeKind.Utc);

        /// <summary>
        /// A code built from a fresh GUID keeps parallel or repeated runs from sharing a cache
        /// folder or state.xml.
        /// </summary>
        private readonly string _code = "T" + Guid.NewGuid().ToString("N");
        private readonly string _cache;

        public SchemaManagerTests()
        {
            // A Schema/<RecordCode> folder beside the program is the cache SchemaManager uses.
            _cache = Path.Combine(AppContext.BaseDirectory, "Schema", _code);
            Directory.CreateDirectory(_cache);
        }

        public void Dispose()
        {
            // The recursive delete removes the cached schemas, state.xml and any source copies a
            // test made under the folder.
            Directory.Delete(_cache, true);
        }

        internal static string Data(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "Data", name);
        }

        private SchemaManager NewManager(params Uri[] uris)
        {
            return new SchemaManager { RecordCode = _code, UpdateUris = uris };
        }

        private class StatusRecorder : IStatusNotifyService
        {
            public readonly List<string> Calls = new List<string>();
            public void Bump(object sender, string status) { Calls.Add(status); }
            public void UnBump(object sender) { Calls.Add("UnBump"); }
        }

        [Fact]
        public void FileSourcesAreCachedAndTheFirstIsCompiledWithItsInclude()
        {
            StatusRecorder status = new StatusRecorder();
            // TypeManager.Instance is one shared registry, so the recorder has to be registered
            // before the manager runs in order to catch its status calls.
            TypeManager.Instance.RegisterProvider(typeof(IStatusNotifyService), status);
            Uri staff = new Uri(Data("staff.xsd"));
            Uri types = new Uri(Data("types.xsd"));

            SchemaManager manager = NewManager(staff, types);
            manager.CheckForUpdates();

            // Only staff.xsd is added and compiled; AgeType is declared in types.xsd. Its presence
            // among the global types shows that the include was resolved.
            Assert.True(manager.SchemaSet.IsCompiled);
            Assert.Contains(manager.SchemaSet.GlobalTypes.Names.Cast<System.Xml.XmlQualifiedName>(), n => n.Name == "AgeType");
            Assert.True(File.Exists(Path.Combine(_cache, "types.xsd")));
            // state.xml keeps one Uri element per source. Sorting makes the check independent of
            // the order in which the manager writes them.
            Assert.Equal(new[] { staff.ToString(), types.ToString() },
                XDocument.Load(Path.Combine(_cache, "state.xml")).Descendants("Uri").Select(u => u.Value).OrderBy(u => u));
            // Each source gets one Bump naming its file followed by one UnBump, in the order the
            // URIs were given.
            Assert.Equal(new[] { "Checking for updates to: staff.xsd", "UnBump", "Checking for updates to: types.xsd", "UnBump" },
                status.Calls);

            // A source in a subfolder whose name contains a space must still compile together with
            // the types source.
            string spaced = Path.Combine(_cache, "source", "staff copy.xsd");
            Directory.CreateDirectory(Path.GetDirectoryName(spaced));
            File.Copy(Data("staff.xsd"), spaced);
            SchemaManager copied = NewManager(new Uri(spaced), types);
            copied.CheckForUpdates();
            Assert.True(copied.SchemaSet.IsCompiled);
        }

        [Fact]
        public void HttpSourcesAreDownloadedThenNotModified()
        {
            Uri staff = new Uri("http://localhost:18123/staff.xsd");
            Uri types = new Uri("http://localhost:18123/types.xsd");
            using (SchemaServer server = new SchemaServer())
            {
                // The first run has no cached copies, so both files are requested without
                // If-Modified-Since and both are answered 200.
                NewManager(staff, types).CheckForUpdates();
                Assert.Equal(new[] { "staff.xsd 200", "types.xsd 200" }, server.Requests);
                // The cached copy's write time is set from the Last-Modified header. That is the
                // time the next run sends back.
                Assert.Equal(StaffTime, File.GetLastWriteTimeUtc(Path.Combine(_cache, "staff.xsd")));
                Assert.Equal(File.ReadAllText(Data("types.xsd")), File.ReadAllText(Path.Combine(_cache, "types.xsd")));

                DateTime secondRun = DateTime.UtcNow;
                SchemaManager manager = NewManager(staff, types);
                manager.CheckForUpdates();
                // On the second run each request carries its file's stored time in RFC 1123 form
                // ("R"). The server finds it not older than the file, answers 304 and records the
                // header it received.
                Assert.Equal(new[] { "staff.xsd 304 " + StaffTime.ToString("R"), "types.xsd 304 " + TypesTime.ToString("R") },
                    server.Requests.Skip(2));
                Assert.True(manager.SchemaSet.IsCompiled);
                // A 304 still counts as a successful connection, so the time is no earlier than
                // the start of this run.
                Assert.True(manager.LastSuccessfulConnection >= secondRun);
                // The oldest and newest dates come from the cached schemas' times; staff is the
                // older of the two.
                Assert.Equal(StaffTime, manager.DateOfOldestSchema);
                Assert.Equal(TypesTime, manager.DateOfNewestSchema);

                // A cached copy that is gone is fetched again, whatever the state remembers.
                File.Delete(Path.Combine(_cache, "staff.xsd"));
                NewManager(staff, types).CheckForUpdates();
                // Index 4 is the fifth request: staff.xsd fetched again with a 200, although
                // state.xml still holds its time.
                Assert.Equal("staff.xsd 200", server.Requests[4]);
            }

            // The server is gone: the cached copies carry the run, and the failure is kept.
            SchemaManager offline = NewManager(staff, types);
            // With the listener closed every request fails. The cached copies still compile, and
            // each state keeps a non-empty failure message.
            offline.CheckForUpdates();
            Assert.True(offline.SchemaSet.IsCompiled);
            Assert.All(offline.SchemaStates, s => Assert.False(string.IsNullOrEmpty(s.LastConnectionResult)));
        }

        [Fact]
        public void SourceWithoutCachedCopyStopsTheRun()
        {
            // A source with no cached copy makes CheckForUpdates throw a plain Exception that
            // wraps the cause. A missing file gives FileNotFoundException, and an ftp scheme gives
            // CoverageException.
            Exception missing = Assert.Throws<Exception>(() => NewManager(new Uri(Data("missing.xsd"))).CheckForUpdates());
            Assert.IsType<FileNotFoundException>(missing.InnerException);

            Exception ftp = Assert.Throws<Exception>(() => NewManager(new Uri("ftp://localhost/staff.xsd")).CheckForUpdates());
            Assert.IsType<CoverageException>(ftp.InnerException);
        }

        /// <summary>
        /// Serves the test schemas on localhost with Last-Modified, and answers 304 to a request
        /// whose If-Modified-Since is not older than the file.
        /// </summary>
        private sealed class SchemaServer : IDisposable
        {
            /// <summary>
            /// Close in Dispose makes the pending GetContextAsync throw, which is how the Serve
            /// loop ends.
            /// </summary>
            private readonly HttpListener _listener = new HttpListener();
            public readonly List<string> Requests = new List<string>();

            public SchemaServer()
            {
                _listener.Prefixes.Add("http://localhost:18123/");
                _listener.Start();
                // The serve loop runs on a pool thread for the server's lifetime; the task is
                // never awaited.
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // The last URL segment is the file name, for example staff.xsd. Any other name
                    // is served with the types time.
                    string name = context.Request.Url.Segments.Last();
                    DateTime modified = name == "staff.xsd" ? StaffTime : TypesTime;
                    string since = context.Request.Headers["If-Modified-Since"];
                    // DateTime.Parse reads the RFC 1123 header and ToUniversalTime turns it back
                    // to UTC before comparing. An equal time therefore gets a 304.
                    if (since != null && DateTime.Parse(since).ToUniversalTime() >= modified)
                    {
                        Requests.Add(name + " 304 " + since);
                        context.Response.StatusCode = 304;
                    }
                    else
                    {
                        Requests.Add(name + " 200");
                        byte[] body = File.ReadAllBytes(Data(name));
                        // Last-Modified is sent in RFC 1123 form, the same form the manager echoes
                        // back as If-Modified-Since.
                        context.Response.Headers["Last-Modified"] = modified.ToString("R");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    // Closing the response sends it; a 304 goes out with no body.
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }
    }
}
