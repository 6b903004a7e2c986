/*
 * Checks that RecordSection and GeneralSection read the test project's configuration file: the
 * record code and root, the schema update URIs, the help formats, a nested tree of item hints and
 * the UI settings. The expected values must match that file exactly, so editing the file means
 * editing this test.
 */
using System.Linq;
using Lorvivo.XmlDataEntry.Configuration;
using Xunit;

namespace Lorvivo.XmlDataEntry.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void RecordAndGeneralSectionsAreReadFromTheConfigFile()
        {
            RecordSection record = RecordSection.Settings;
            Assert.Equal("TEST", record.Code);
            Assert.Equal("Staff", record.Root);
            Assert.Equal(new[] { "http://localhost:18123/staff.xsd", "http://localhost:18123/types.xsd" },
                record.SchemaLocations.Cast<SchemaLocation>().Select(l => l.UpdateUri));
            Assert.Equal("{0}: {1}", record.Help.Field);
            Assert.Equal("Record: {0}\r\n{1}", record.Help.Record);

            // Single fails if the record holds more than one top-level hint, so the config must
            // keep Person as its only top-level hint, with Manager nested under it.
            ItemHintElement person = record.ItemHints.Cast<ItemHintElement>().Single();
            Assert.Equal("Person", person.Name);
            Assert.Equal(new[] { "FullName", "Age" }, person.LabelPlaceholders.Cast<string>());
            Assert.Equal(new[] { "Age", "FullName" }, person.ChildOrder.Cast<string>());
            Assert.Equal("{0} ({1})", person.LabelFormat);
            Assert.Equal(EnumFormat.CodeAndLabel, person.EnumFormat);
            Assert.Equal("person.html", person.HelpUrl);
            Assert.Equal(3, person.Multiline);
            Assert.True(person.CData);

            ItemHintElement manager = person.ItemHints.Cast<ItemHintElement>().Single();
            Assert.Equal("Manager", manager.Name);
            Assert.Equal("UniqueName", manager.Lookup);
            // Manager is configured unlike Person: it has a Lookup, and without label placeholders
            // it yields null rather than an empty collection.
            Assert.Null(manager.LabelPlaceholders);
            Assert.Equal(EnumFormat.Label, manager.EnumFormat);
            Assert.Equal(1, manager.Multiline);
            Assert.False(manager.CData);

            UIElement ui = GeneralSection.Settings.UI;
            Assert.Equal(500, ui.SearchAutoDelayMS);
            Assert.Equal(7, ui.ConnectionFailureGraceWindowDays);
            Assert.Equal("Test Branding", ui.Branding);
        }
    }
}
