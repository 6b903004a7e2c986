/*
 * Checks TypeManager's two kinds of registration, SafeInvoke on a service that was never
 * registered, TraceService output to its log file, and the UnCamel string extension. A provider
 * registered by type is created lazily on the first GetService and the same instance is returned
 * afterwards, while a registered instance is handed out as given. The trace test reads the log
 * with FileShare.ReadWrite because the service still has the file open.
 */
using System;
using System.Diagnostics;
using System.IO;
using Lorvivo.XmlDataEntry.ExtensionMethods;
using Lorvivo.XmlDataEntry.Framework.Services;
using Xunit;

namespace Lorvivo.XmlDataEntry.Tests
{
    public class ServicesTests
    {
        public interface ILazyProbe { }
        public interface IInstanceProbe { }
        public interface INeverRegistered { }

        public class LazyProbe : ILazyProbe
        {
            /// <summary>
            /// The static counter shows when TypeManager calls the constructor. It is never reset,
            /// so the expected counts hold only for the first registration in the process.
            /// </summary>
            public static int Created;
            public LazyProbe() { Created++; }
        }

        private class InstanceProbe : IInstanceProbe { }

        [Fact]
        public void TypeManagerHandsOutRegisteredProviders()
        {
            TypeManager.Instance.RegisterProvider(typeof(ILazyProbe), typeof(LazyProbe));
            Assert.Equal(0, LazyProbe.Created);
            object first = TypeManager.Instance.GetService(typeof(ILazyProbe));
            Assert.Same(first, TypeManager.Instance.GetService(typeof(ILazyProbe)));
            Assert.IsType<LazyProbe>(first);
            Assert.Equal(1, LazyProbe.Created);

            InstanceProbe given = new InstanceProbe();
            TypeManager.Instance.RegisterProvider(typeof(IInstanceProbe), given);
            // The result form of SafeInvoke returns whatever the delegate returns, here the
            // provider itself.
            Assert.Same(given, TypeManager.Instance.SafeInvoke<IInstanceProbe, object>(p => p));

            bool called = false;
            // For a service that was never registered, SafeInvoke skips the delegate, and the
            // result form returns null instead of throwing.
            TypeManager.Instance.SafeInvoke<INeverRegistered>(p => called = true);
            Assert.False(called);
            Assert.Null(TypeManager.Instance.SafeInvoke<INeverRegistered, object>(p => p));
        }

        [Fact]
        public void TraceServiceSourceWritesToLogFile()
        {
            string line = "trace line " + Guid.NewGuid();
            using (TraceService service = new TraceService())
            {
                TraceSource source = service[this];
                // Indexing by an object and by its type's full name yields the same TraceSource.
                Assert.Same(source, service[typeof(ServicesTests).FullName]);
                source.TraceEvent(TraceEventType.Information, 0, line);
                // The Verbose event must not reach the log, while Information does, so the source
                // filters out events below Information.
                source.TraceEvent(TraceEventType.Verbose, 0, line + " verbose");
                source.Flush();

                string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "LORVIVO", "Data Entry", "Log.txt");
                using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    string text = reader.ReadToEnd();
                    Assert.Contains(typeof(ServicesTests).FullName + " Information: 0 : " + line, text);
                    Assert.DoesNotContain(line + " verbose", text);
                }
            }
        }

        [Fact]
        public void UnCamelSplitsOnlyCamelCaseWords()
        {
            Assert.Equal("Item Hint", "ItemHint".UnCamel());
            // As asserted: capitals inside a word are split letter by letter, a string that starts
            // with two capitals or with a lowercase letter comes back unchanged, and empty input
            // returns empty.
            Assert.Equal("Item A B C", "ItemABC".UnCamel());
            Assert.Equal("XMLData", "XMLData".UnCamel());
            Assert.Equal("itemHint", "itemHint".UnCamel());
            Assert.Equal(string.Empty, string.Empty.UnCamel());
        }
    }
}
