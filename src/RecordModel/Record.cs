/*
 * Holds a record's name and id. The name is copied once from the template document's DisplayName
 * when the record is built.
 */
using Lorvivo.XmlDataEntry.TemplateModel;
using Lorvivo.XmlDataEntry.Framework.Exceptions;

namespace Lorvivo.XmlDataEntry.RecordModel {
    public class Record {
        // -- Settable/gettable properties --------------------------------
        public string Name { get; set; }
        public string Id { get; set; }

        // -- Private properties --------------------------------
        private TemplateModelDocument TemplateModelDocument { get; set; }

        // -- Constructor --------------------------------
        public Record(TemplateModelDocument templateModelDocument, string id) {
            TemplateModelDocument = templateModelDocument;
            // A null template document throws here, because DisplayName is read at once.
            Name = templateModelDocument.DisplayName;
            Id = id;
        }
    }
}
