using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Schema;
using Lorvivo.XmlDataEntry.Framework.Exceptions;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public class DecimalTemplateModelItem : TemplateModelItemBase
    {
        public DecimalTemplateModelItem(ITemplateModelItem parent, ISchemaItemInfo entry, bool nullable) : 
            base(parent, entry, nullable)
        {
        }

        ///<summary>
        /// Returns the minimum value if specified otherwise the minimum possible decimal.
        ///</summary>
        public decimal MinValue
        {
            get
            {
                // Only a minInclusive facet counts; with none the full decimal range applies. Two
                // or more such facets throw UnexpectedException. Facet text is schema text, so it is
                // parsed under the invariant culture.
                ReadOnlyCollection<XmlSchemaFacet> minFacets = GetFacets(typeof (XmlSchemaMinInclusiveFacet));
                decimal min;

                switch (minFacets.Count)
                {
                    case 0:
                        min = decimal.MinValue;
                        break;
                    case 1:
                        min = Convert.ToDecimal(minFacets[0].Value, CultureInfo.InvariantCulture);
                        break;
                    default:
                        throw new UnexpectedException();
                }

                return min;
            }
        }

        public decimal MaxValue
        {
            get
            {
                // Same rules as MinValue using maxInclusive; with no facet the result is
                // decimal.MaxValue.
                ReadOnlyCollection<XmlSchemaFacet> maxFacets = GetFacets(typeof (XmlSchemaMaxInclusiveFacet));
                decimal max;

                switch (maxFacets.Count)
                {
                    case 0:
                        max = decimal.MaxValue;
                        break;
                    case 1:
                        max = Convert.ToDecimal(maxFacets[0].Value, CultureInfo.InvariantCulture);
                        break;
                    default:
                        throw new UnexpectedException();
                }

                return max;
            }
        }
    }
}
