/*
 * Roots a user document tree and builds it either from template defaults or from an XML file whose
 * root element name matches the template document's name. Both factories keep Ready false while
 * children are created, so value changes skip constraint, dirty and validity work. Both then mark
 * the whole tree clean, so a fresh or just-opened document reports no edits.
 */
using System.Xml;
using Lorvivo.XmlDataEntry.TemplateModel;

namespace Lorvivo.XmlDataEntry.UserDocumentModel
{
    public class UserDocument : UserDocumentModelItem
    {
        ///<summary>
        /// we use _ready to control method evaluation during
        /// initialisation.  There is probably a better way...
        ///</summary>
        private bool _ready;

        public UserDocument(ITemplateModelItem templateItem)
            : base(null, templateItem)
        {
            _ready = false;
        }

        public bool Ready
        {
            get { return _ready; }
        }

        public static UserDocument CreateUserDocument(TemplateModelDocument templateModelDocument)
        {
            UserDocument document = new UserDocument(templateModelDocument);

            foreach (ITemplateModelItem item in templateModelDocument.Items)
            {
                document.CreateUserDocumentItem(item);
            }

            document.MarkAsClean();

            document._ready = true;
            return document;
        }

        public static UserDocument OpenUserDocument(TemplateModelDocument templateModelDocument, string fileName)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // XmlDocument.Load throws for a missing file or malformed XML; nothing here catches
            // it.
            xmlDocument.Load(fileName);
            UserDocument document = null;

            // A missing root, or a root name other than the template's, yields null rather than an
            // exception, so callers must check the result.
            if ((xmlDocument.DocumentElement != null) && (xmlDocument.DocumentElement.Name == templateModelDocument.Name))
            {
                document = new UserDocument(templateModelDocument);
                document.CreateUserDocumentModelItem(
                    xmlDocument.DocumentElement.ChildNodes,
                    xmlDocument.DocumentElement.Attributes);

                document._ready = true;

                document.MarkAsClean();
            }

            return document;
        }
    }
}
