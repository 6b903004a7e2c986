using Lorvivo.XmlDataEntry.Framework.Exceptions;
using System.Collections.ObjectModel;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    /// <summary>
    /// Enumerators are a restriction of xs:string types that have valid values defined in a set
    /// of enumeration facets.
    /// These aren't strictly types but are mapped to types to distinguish rendering however it
    /// does mean that some of the traditionally simple types are lost or renamed.
    /// </summary>
    public class EnumerationTemplateModelItem : TemplateModelItemBase
    {
        private readonly ReadOnlyCollection<SchemaEnumerationItem> _items;

        /// <summary>
        /// Allowed values are read from the schema info once, at construction; EnumItems returns
        /// what was read then.
        /// </summary>
        public EnumerationTemplateModelItem(ITemplateModelItem parent, ISchemaItemInfo info, bool nullable) : base(parent, info, nullable)
        {
            _items = info.EnumerationItems;
        }

        public ReadOnlyCollection<SchemaEnumerationItem> EnumItems
        {
            get { return _items; }
        }
    }
}
