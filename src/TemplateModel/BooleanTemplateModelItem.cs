/*
 * Tags a boolean schema item by type; all behaviour comes from TemplateModelItemBase unchanged.
 */
using System.Xml.Schema;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public class BooleanTemplateModelItem : TemplateModelItemBase
    {
        public BooleanTemplateModelItem(ITemplateModelItem parent, ISchemaItemInfo info, bool nullable) : 
            base(parent, info, nullable)
        {
        }
    }
}
