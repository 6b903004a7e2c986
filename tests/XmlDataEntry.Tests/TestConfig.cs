using System;
using System.Runtime.CompilerServices;
using Xunit;

// TypeManager is one process-wide registry, not made for concurrent use; several test classes
// register in it or read from it, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorvivo.XmlDataEntry.Tests
{
    /// <summary>
    /// The test host does not read the test assembly's .config by itself; this points it there
    /// before any test reads ConfigurationManager.
    /// </summary>
    internal static class TestConfig
    {
        [ModuleInitializer]
        internal static void UseTestAssemblyConfig()
        {
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", typeof(TestConfig).Assembly.Location + ".config");
        }
    }
}
