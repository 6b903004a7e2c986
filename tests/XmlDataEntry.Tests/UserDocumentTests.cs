/*
 * Opens staff.xml, or small XML snippets, against the staff template and checks the user document
 * model. The tests cover creation, reading in template order, value editing with dirty tracking
 * and validity, adding and removing repeated elements, labels and the searcher. OpenXml writes the
 * XML to a uniquely named file and deletes it in finally, so nothing is left behind even if
 * opening throws. Child fails unless exactly one child has the given name.
 */
using System;
using System.IO;
using System.Linq;
using Lorvivo.XmlDataEntry.TemplateModel;
using Lorvivo.XmlDataEntry.UserDocumentModel;
using Xunit;

namespace Lorvivo.XmlDataEntry.Tests
{
    public class UserDocumentTests
    {
        private static UserDocument Open()
        {
            return UserDocument.OpenUserDocument(TemplateModelTests.BuildStaff(), SchemaManagerTests.Data("staff.xml"));
        }

        private static UserDocument OpenXml(string xml)
        {
            string path = Path.Combine(AppContext.BaseDirectory, Guid.NewGuid() + ".xml");
            File.WriteAllText(path, xml);
            try
            {
                return UserDocument.OpenUserDocument(TemplateModelTests.BuildStaff(), path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static UserDocumentModelItem Child(UserDocumentModelItem item, string name)
        {
            return item.Items.Single(i => i.Name == name);
        }

        [Fact]
        public void CreateUserDocumentMakesAnEmptyCleanDocument()
        {
            UserDocument doc = UserDocument.CreateUserDocument(TemplateModelTests.BuildStaff());

            // A new document does not include Office. Attribute defaults are filled in, so Team is
            // Blue while FullName stays null.
            Assert.Equal(new[] { "Department", "Person", "Remarks" }, doc.Items.Select(i => i.Name));
            Assert.Equal("Blue", Child(doc.Items[1], "Team").Value);
            Assert.Null(Child(doc.Items[1], "FullName").Value);
            // A freshly created document counts as clean and ready.
            Assert.False(doc.Dirty);
            Assert.True(doc.Ready);
        }

        [Fact]
        public void OpenUserDocumentReadsTheFileInTemplateOrder()
        {
            UserDocument doc = Open();

            // Items follow the template sequence with both Person elements together. Fields the
            // file lacks, such as EndDate, are present with null values.
            Assert.Equal(new[] { "Department", "Person", "Person", "Remarks" }, doc.Items.Select(i => i.Name));
            Assert.Equal(
                new[] { "FullName", "Code", "Age", "Salary", "Active", "StartDate", "EndDate", "Grade", "Reference", "Manager", "id", "Team" },
                doc.Items[1].Items.Select(i => i.Name));
            Assert.Equal(
                new[] { "Ann Smith", "ANN", "42", "1200.50", "true", "2020-01-31", null, "S", null, null, "1", "Blue" },
                doc.Items[1].Items.Select(i => i.Value));
            Assert.Equal("Bob Smyth", Child(doc.Items[2], "FullName").Value);
            Assert.Equal("Red", Child(doc.Items[2], "Team").Value);
            Assert.False(doc.Dirty);
            // Deep is the result when nothing in the document fails; the editing test shows when
            // Shallow and Invalid appear.
            Assert.Equal(ItemValidity.Deep, doc.Validity);

            // A file with only Department is padded with the other items a new document has. A
            // file whose root is not Staff gives null.
            UserDocument padded = OpenXml("<Staff><Department>X</Department></Staff>");
            Assert.Equal(new[] { "Department", "Person", "Remarks" }, padded.Items.Select(i => i.Name));
            Assert.Null(OpenXml("<Other><Department>X</Department></Other>"));
        }

        [Fact]
        public void EditingValuesTracksDirtyAndValidity()
        {
            UserDocument doc = Open();
            UserDocumentModelItem person = doc.Items[1];
            UserDocumentModelItem fullName = Child(person, "FullName");
            int changes = 0;
            fullName.ValueChanged += (s, e) => changes++;

            // The value is trimmed before it is compared, so the current text with extra spaces is
            // no change and raises no ValueChanged. A different text is stored trimmed.
            fullName.Value = "  Ann Smith ";
            Assert.Equal(0, changes);
            fullName.Value = " Ann Jones ";
            Assert.Equal("Ann Jones", fullName.Value);
            Assert.Equal(1, changes);
            Assert.True(person.Dirty);
            Assert.True(doc.Dirty);
            // Setting the loaded value back clears Dirty, so dirtiness is measured against the
            // baseline value, not by counting edits.
            fullName.Value = "Ann Smith";
            Assert.False(doc.Dirty);
            fullName.Value = "Ann Jones";
            // MarkAsClean makes the current values the new baseline for every item.
            doc.MarkAsClean();
            Assert.False(fullName.Dirty);
            Assert.False(doc.Dirty);
            // A container element has no value of its own, so setting one throws.
            Assert.Throws<InvalidOperationException>(() => person.Value = "x");

            UserDocumentModelItem age = Child(person, "Age");
            // 1000 is above Age's maximum of 999. Age and its Person become Invalid, while the
            // document is Shallow: its own fields pass, but something below does not. A
            // 41-character Department then makes the document itself Invalid.
            age.Value = "1000";
            Assert.Equal(ItemValidity.Invalid, age.Validity);
            Assert.Equal(ItemValidity.Invalid, person.Validity);
            Assert.Equal(ItemValidity.Shallow, doc.Validity);
            Child(doc, "Department").Value = new string('x', 41);
            Assert.Equal(ItemValidity.Invalid, doc.Validity);
            Child(doc, "Department").Value = "Sales";
            age.Value = "40";
            Assert.Equal(ItemValidity.Deep, doc.Validity);
            Assert.Equal(ItemValidity.Deep, Child(doc.Items[2], "Salary").Validity);

            // Duplicating the first person's name, id or code on the second person gives each of
            // those items exactly one error and makes it Invalid.
            UserDocumentModelItem otherName = Child(doc.Items[2], "FullName");
            otherName.Value = "Ann Jones";
            Assert.Single(otherName.Errors);
            Assert.Equal(ItemValidity.Invalid, otherName.Validity);
            UserDocumentModelItem otherId = Child(doc.Items[2], "id");
            otherId.Value = "1";
            Assert.Single(otherId.Errors);
            Assert.Equal(ItemValidity.Invalid, otherId.Validity);
            UserDocumentModelItem otherCode = Child(doc.Items[2], "Code");
            otherCode.Value = "ANN";
            Assert.Single(otherCode.Errors);
            Assert.Equal(ItemValidity.Invalid, otherCode.Validity);
        }

        [Fact]
        public void RepeatingElementsAreAddedAndRemovedWithinTheirOccurs()
        {
            UserDocument doc = Open();
            ITemplateModelItem personTemplate = doc.TemplateItem.FindItem("Person");

            // AddElement inserts the new Person after the last existing one and before Remarks,
            // with one child per template item.
            UserDocumentModelItem added = doc.AddElement(personTemplate);
            Assert.Same(added, doc.Items[3]);
            Assert.Equal("Remarks", doc.Items[4].Name);
            Assert.Equal(personTemplate.Items.Count, added.Items.Count);
            // CountOf and IndexOf are 1-based decimals, so the added Person is third.
            Assert.Equal(3m, doc.CountOf(personTemplate));
            Assert.Equal(3m, doc.IndexOf(added));
            Assert.Equal(1m, doc.IndexOf(doc.Items[1]));
            // Person's MaxOccurs is 3, so a fourth cannot be added and AddElement throws.
            Assert.False(doc.CanAdd(personTemplate));
            Assert.Throws<InvalidOperationException>(() => doc.AddElement(personTemplate));

            added.Remove();
            doc.Items[1].Remove();
            Assert.Equal(1m, doc.CountOf(personTemplate));
            Assert.Equal("Bob Smyth", Child(doc.Items[1], "FullName").Value);
            // With one Person left, MinOccurs 1 forbids removal. Remove throws with a message
            // built from the item's and the parent's labels.
            Assert.False(doc.Items[1].CanRemove());
            InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => doc.Items[1].Remove());
            Assert.Equal("Can't remove " + doc.Items[1].Label + " from " + doc.Label, error.Message);
            Assert.True(doc.Dirty);
        }

        [Fact]
        public void LabelsComeFromPlaceholdersOrTheFirstChild()
        {
            UserDocument doc = Open();
            UserDocumentModelItem person = doc.Items[1];
            int labelChanges = 0;
            person.LabelChanged += (s, e) => labelChanges++;

            // Person's label fills the hint's LabelFormat with FullName and Age. The document's
            // label is its name followed by the Department value.
            Assert.Equal("Ann Smith (42)", person.Label);
            Assert.Equal("Staff Sales", doc.Label);
            Child(person, "Age").Value = "43";
            // Changing a placeholder field raises LabelChanged once.
            Assert.Equal(1, labelChanges);
            Child(person, "FullName").Value = null;
            // With FullName null the format is not used. The label becomes the display name plus
            // the first child in sorted order, Age.
            Assert.Equal("Person 43", person.Label);
        }

        [Fact]
        public void SearcherMatchesPlainFieldWildcardAndRegexQueries()
        {
            UserDocument doc = Open();
            UserDocumentSearcher searcher = new UserDocumentSearcher();
            Func<string, string[]> find = query =>
            {
                searcher.Search(doc, query);
                return searcher.Results.Select(r => r.Item.Name + "=" + r.Item.Value).ToArray();
            };

            // Plain text matches case-insensitively across fields, and a "field:" prefix limits
            // the search to that field, also ignoring case.
            Assert.Equal(new[] { "FullName=Ann Smith", "Manager=Ann Smith" }, find("ann smith"));
            Assert.Equal(new[] { "FullName=Ann Smith" }, find("fullname:ANN SMITH"));
            // ? and * act as wildcards. A leading '/' makes the rest of the query a regular
            // expression, anchored here with $.
            Assert.Equal(new[] { "FullName=Bob Smyth" }, find("FullName:B?b*"));
            Assert.Equal(new[] { "FullName=Ann Smith", "Manager=Ann Smith" }, find("*smith"));
            Assert.Equal(new[] { "FullName=Ann Smith", "FullName=Bob Smyth", "Manager=Ann Smith" }, find("/sm[iy]th$"));
            Assert.Empty(find("nobody"));
            Child(doc, "Remarks").Value = "C++ (senior)";
            // Regex characters in a plain query, such as + and (, are taken literally; only *
            // stays a wildcard.
            Assert.Equal(new[] { "Remarks=C++ (senior)" }, find("c++ (*"));
        }

        [Fact]
        public void RecordIsNamedAfterItsTemplate()
        {
            // A Record takes its name from the template root.
            Assert.Equal("Staff", new RecordModel.Record(TemplateModelTests.BuildStaff(), "r1").Name);
        }
    }
}
