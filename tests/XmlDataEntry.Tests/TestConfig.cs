using System;
using System.Runtime.CompilerServices;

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
