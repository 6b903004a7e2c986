/*
 * Builds template models from staff.xsd and from small inline schemas and checks the tree
 * TemplateDocumentBuilder produces. The checks cover item names and order, the item class chosen
 * for each XML Schema type, occurrence ranges, facets, value parsing, recursion and simple
 * content. Further tests cover content the builder refuses with CoverageException, item hints from
 * the configuration including a bad hints section, unique and key constraints with their selector
 * and field resolution, and the element or attribute kind of items. BuildStaff is shared with the
 * user document tests, which open documents against the same template.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Lorvivo.XmlDataEntry.Configuration;
using Lorvivo.XmlDataEntry.Framework.Exceptions;
using Lorvivo.XmlDataEntry.TemplateModel;
using Xunit;

namespace Lorvivo.XmlDataEntry.Tests
{
    public class TemplateModelTests
    {
        /// <summary>
        /// The tests' schema set: staff.xsd, which includes types.xsd, compiled.
        /// </summary>
        internal static TemplateModelDocument BuildStaff()
        {
            // The XmlUrlResolver lets the include of types.xsd load from disk. Compile must run
            // before BuildDocument walks the set.
            XmlSchemaSet set = new XmlSchemaSet { XmlResolver = new XmlUrlResolver() };
            set.Add(null, SchemaManagerTests.Data("staff.xsd"));
            set.Compile();
            return new TemplateDocumentBuilder().BuildDocument(set);
        }

        private static TemplateModelDocument BuildInline(string content)
        {
            XmlSchemaSet set = new XmlSchemaSet();
            // Wraps the given declarations in a schema element with the xs prefix bound, so tests
            // pass only element markup.
            set.Add(null, XmlReader.Create(new StringReader(
                "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>" + content + "</xs:schema>")));
            set.Compile();
            return new TemplateDocumentBuilder().BuildDocument(set);
        }

        [Fact]
        public void BuildDocumentMakesTheTemplateTree()
        {
            TemplateModelDocument doc = BuildStaff();

            Assert.Equal("Staff", doc.Name);
            // Office is in the template, although a new document does not create it (see the user
            // document tests).
            Assert.Equal(new[] { "Department", "Person", "Remarks", "Office" }, doc.Items.Select(i => i.Name));
            ITemplateModelItem person = doc.Items[1];
            // Occurrence bounds are decimals; Person may occur one to three times.
            Assert.Equal((1m, 3m), (person.MinOccurs, person.MaxOccurs));
            // The attributes id and Team come after all child elements.
            Assert.Equal(
                new[] { "FullName", "Code", "Age", "Salary", "Active", "StartDate", "EndDate", "Grade", "Reference", "Manager", "id", "Team" },
                person.Items.Select(i => i.Name));
            Assert.Equal(
                new[] { typeof(TextTemplateModelItem), typeof(TextTemplateModelItem), typeof(IntegerTemplateModelItem),
                    typeof(DecimalTemplateModelItem), typeof(BooleanTemplateModelItem), typeof(DateTemplateModelItem),
                    typeof(DateTemplateModelItem), typeof(EnumerationTemplateModelItem), typeof(TextTemplateModelItem),
                    typeof(TextTemplateModelItem), typeof(IntegerTemplateModelItem), typeof(TextTemplateModelItem) },
                person.Items.Select(i => i.GetType()));
            // Nullable differs between the two dates. Salary and Team may occur zero or one time,
            // while the attribute id is required once.
            Assert.True(person.FindItem("EndDate").Nullable);
            Assert.False(person.FindItem("StartDate").Nullable);
            Assert.Equal("Full Name", person.FindItem("FullName").DisplayName);
            Assert.Equal((0m, 1m), (person.FindItem("Salary").MinOccurs, person.FindItem("Salary").MaxOccurs));
            Assert.Equal((1m, 1m), (person.FindItem("id").MinOccurs, person.FindItem("id").MaxOccurs));
            Assert.Equal((0m, 1m), (person.FindItem("Team").MinOccurs, person.FindItem("Team").MaxOccurs));
            Assert.Equal("Blue", person.FindItem("Team").DefaultValue);

            TextTemplateModelItem fullName = (TextTemplateModelItem)person.FindItem("FullName");
            TextTemplateModelItem code = (TextTemplateModelItem)person.FindItem("Code");
            Assert.Equal((40, null), (fullName.MaxLength, fullName.Pattern));
            // A string without a length facet gets int.MaxValue as MaxLength, and a string without
            // a pattern gets a null Pattern.
            Assert.Equal((int.MaxValue, "[A-Z]{3}"), (code.MaxLength, code.Pattern));
            IntegerTemplateModelItem age = (IntegerTemplateModelItem)person.FindItem("Age");
            // Age carries MaxLength 3 and the range 16 to 999; id, an integer without facets, gets
            // int.MaxValue.
            Assert.Equal((3, 16, 999), (age.MaxLength, age.MinValue, age.MaxValue));
            Assert.Equal(int.MaxValue, ((IntegerTemplateModelItem)person.FindItem("id")).MaxLength);
            DecimalTemplateModelItem salary = (DecimalTemplateModelItem)person.FindItem("Salary");
            Assert.Equal((0.5m, 99999.99m), (salary.MinValue, salary.MaxValue));
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Switches to a culture that uses comma for decimals and dot for grouping. The bounds
            // must stay the same, so they do not depend on the current culture. The finally block
            // restores the culture for other tests.
            CultureInfo.CurrentCulture = new CultureInfo("") { NumberFormat = { NumberDecimalSeparator = ",", NumberGroupSeparator = "." } };
            try
            {
                Assert.Equal((0.5m, 99999.99m), (salary.MinValue, salary.MaxValue));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            EnumerationTemplateModelItem grade = (EnumerationTemplateModelItem)person.FindItem("Grade");
            // An enumeration value without a label shows its raw value as the label (S), while J
            // is shown as Junior.
            Assert.Equal(new[] { "Junior", "S" }, grade.EnumItems.Select(e => e.Label));
            Assert.Equal(new object[] { "J", "S" }, grade.EnumItems.Select(e => e.Value));

            // ParseValue returns typed values: a decimal for the integer item, a bool and a
            // DateTime for the others.
            Assert.Equal(42m, age.ParseValue("42"));
            Assert.Equal(true, person.FindItem("Active").ParseValue("true"));
            Assert.Equal(new DateTime(2020, 1, 31), person.FindItem("StartDate").ParseValue("2020-01-31"));

            // A type that refers back to its own element is expanded once; the inner element stays a leaf.
            TemplateModelDocument tree = BuildInline(
                "<xs:element name='Staff'><xs:complexType><xs:sequence><xs:element ref='Person'/></xs:sequence></xs:complexType></xs:element>" +
                "<xs:element name='Person'><xs:complexType><xs:sequence><xs:element name='Manager' type='xs:string'/>" +
                "<xs:element ref='Person' minOccurs='0' maxOccurs='unbounded'/></xs:sequence></xs:complexType></xs:element>");
            Assert.Equal(new[] { "Manager", "Person" }, tree.FindItem("Person").Items.Select(i => i.Name));
            Assert.False(tree.FindItem("Person").Items[1].HasChildren);

            // Simple content extending a built-in type is a leaf of that type.
            TemplateModelDocument measured = BuildInline(
                "<xs:element name='Staff'><xs:complexType><xs:sequence><xs:element name='Person'><xs:complexType><xs:sequence>" +
                "<xs:element name='Manager' type='xs:string'/><xs:element name='Length'><xs:complexType><xs:simpleContent>" +
                "<xs:extension base='xs:decimal'><xs:attribute name='unit' type='xs:string'/></xs:extension></xs:simpleContent>" +
                "</xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element>");
            // The unit attribute does not turn Length into a container; the item is typed from its
            // decimal base.
            Assert.IsType<DecimalTemplateModelItem>(measured.FindItem("Length"));
        }

        [Fact]
        public void ContentOutsideCoverageStopsTheBuild()
        {
            // An xs:any particle and an xs:double element are both outside what the builder
            // handles, and each makes the build throw rather than be skipped.
            Assert.Throws<CoverageException>(() => BuildInline(
                "<xs:element name='R'><xs:complexType><xs:sequence><xs:any/></xs:sequence></xs:complexType></xs:element>"));
            Assert.Throws<CoverageException>(() => BuildInline(
                "<xs:element name='R'><xs:complexType><xs:sequence><xs:element name='D' type='xs:double'/></xs:sequence></xs:complexType></xs:element>"));
        }

        [Fact]
        public void HintsFromConfigReachTheirItems()
        {
            TemplateModelDocument doc = BuildStaff();
            ITemplateModelItem person = doc.FindItem("Person");

            Assert.Equal("Person", person.Hint.Name);
            Assert.Equal("Manager", person.FindItem("Manager").Hint.Name);
            Assert.Null(person.FindItem("FullName").Hint);
            // SortedItems puts the hint's ChildOrder first (Age, then FullName) and keeps the
            // remaining items in template order.
            Assert.Equal(
                new[] { "Age", "FullName", "Code", "Salary", "Active", "StartDate", "EndDate", "Grade", "Reference", "Manager", "id", "Team" },
                person.SortedItems.Select(i => i.Name));

            // BadHints is a second record section in the test config whose hints cannot be
            // applied. The library's ConfigurationException is named in full because
            // System.Configuration has a type of the same name.
            RecordSection bad = (RecordSection)ConfigurationManager.GetSection("BadHints");
            Assert.Throws<Framework.Exceptions.ConfigurationException>(() => doc.ApplyHints(bad.ItemHints));
        }

        [Fact]
        public void UniqueConstraintsLandOnTheirFieldItems()
        {
            TemplateModelDocument doc = BuildStaff();
            ITemplateModelItem person = doc.FindItem("Person");

            UniqueConstraint byName = Assert.Single(person.FindItem("FullName").Constraints);
            Assert.Equal("UniqueName", byName.Name);
            // Each constraint's Scope is the document root that declares it.
            Assert.Same(doc, byName.Scope);
            UniqueConstraint byId = Assert.Single(person.FindItem("id").Constraints);
            Assert.Equal("UniqueId", byId.Name);
            Assert.Same(doc, byId.Scope);
            // The constraints sit on the field items, not on the Person element that the selector
            // picks.
            Assert.Empty(person.Constraints);
            Assert.Null(doc.GetConstraint("UniqueNickname"));
            // Manager's foreign key is the same UniqueConstraint object that FullName carries,
            // named UniqueName.
            Assert.Same(byName, person.FindItem("Manager").ForeignKeyConstraint);

            Func<string, string, string[]> resolve = (selector, field) =>
                TemplateModelNavigator.ResolveConstraint(doc, selector, field).Select(i => i.Name).ToArray();
            // Selectors and fields use a small XPath subset. '|' forms a union, '.' is the
            // selected item itself, '@' marks attributes, and '*' matches any child element or,
            // after '@', any attribute. Results keep template order.
            Assert.Equal(new[] { "Person", "Office" }, resolve("Person|Office", "."));
            Assert.Equal(new[] { "FullName", "id" }, resolve("Person", "FullName|@id"));
            Assert.Equal(new[] { "Department", "Person", "Remarks", "Office" }, resolve("*", "."));
            Assert.Equal(new[] { "id", "Team" }, resolve("Person", "@*"));
        }

        [Fact]
        public void ItemTypeTellsElementAttributeAndDocumentApart()
        {
            TemplateModelDocument doc = BuildStaff();

            // The document itself is neither an element nor an attribute.
            Assert.Equal(TemplateModelItemType.None, doc.ItemType);
            Assert.Equal(TemplateModelItemType.Element, doc.FindItem("Person").ItemType);
            Assert.Equal(TemplateModelItemType.Element, doc.FindItem("FullName").ItemType);
            Assert.Equal(TemplateModelItemType.Attribute, doc.FindItem("id").ItemType);
        }
    }
}
