/*
 * Adds maxLength and pattern readings to a template item for text values, each taken from the
 * schema facets of the item.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Schema;
using Lorvivo.XmlDataEntry.Framework.Exceptions;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public class TextTemplateModelItem : TemplateModelItemBase
    {
        public TextTemplateModelItem(ITemplateModelItem parent, ISchemaItemInfo info, bool nullable)
            : base(parent, info, nullable)
        {
        }


        public int MaxLength
        {
            get
            {
                int i = Int32.MaxValue;
                ReadOnlyCollection<XmlSchemaFacet> facets = GetFacets(typeof (XmlSchemaMaxLengthFacet));
                // No facet means no limit, one facet gives its value ("50" becomes 50), and more
                // than one raises UnexpectedException. The count covers everything the schema
                // info's GetFacets returns, which for SchemaItemInfoBase includes base-type
                // facets.
                switch (facets.Count)
                {
                    case 0:
                        i = Int32.MaxValue;
                        break;
                    case 1:
                        i = Convert.ToInt32(facets[0].Value);
                        break;
                    default:
                        throw new UnexpectedException();
                }
                return i;
            }
        }

        public string Pattern
        {
            get
            {
                string s;
                ReadOnlyCollection<XmlSchemaFacet> facets = GetFacets(typeof(XmlSchemaPatternFacet));
                // Same rule as MaxLength: no pattern gives null, one gives its expression, and
                // several raise UnexpectedException.
                switch (facets.Count)
                {
                    case 0:
                        s = null;
                        break;
                    case 1:
                        s = facets[0].Value;
                        break;
                    default:
                        throw new UnexpectedException();
                }
                return s;
            }
        }
    }
}
