/*
 * Tags a date schema item by type; all behaviour comes from TemplateModelItemBase unchanged.
 */
using System.Xml.Schema;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public class DateTemplateModelItem : TemplateModelItemBase
    {
        public DateTemplateModelItem(ITemplateModelItem parent, ISchemaItemInfo info, bool nullable) : 
            base(parent, info, nullable)
        {
        }
    }
}
