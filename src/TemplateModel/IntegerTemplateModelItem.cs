/*
 * Derives integer bounds and a maximum input length for a schema item from its minInclusive,
 * maxInclusive and totalDigits facets, which GetFacets supplies. Every getter re-reads the facets
 * on each call. Each getter throws UnexpectedException when its facet kind occurs more than once.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Schema;
using Lorvivo.XmlDataEntry.Framework.Exceptions;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public class IntegerTemplateModelItem : TemplateModelItemBase
    {
        public IntegerTemplateModelItem(ITemplateModelItem parent, ISchemaItemInfo info, bool nullable) : 
            base(parent, info, nullable)
        {
        }

        /// <summary>
        /// A totalDigits facet wins; otherwise the length of MaxValue, e.g. maxInclusive 999 gives
        /// 3, 1000 gives 4 and -5 gives 2. With no bound the result is int.MaxValue.
        /// </summary>
        public int MaxLength
        {
            get
            {
                ReadOnlyCollection<XmlSchemaFacet> maxLengthFacets = GetFacets(typeof(XmlSchemaTotalDigitsFacet));
                int maxLength;

                switch (maxLengthFacets.Count)
                {
                    case 0:
                        // A maxInclusive of exactly 2147483647 is indistinguishable from no facet,
                        // so it also yields int.MaxValue rather than 10.
                        if (MaxValue != int.MaxValue)
                        {
                            // Count digits, and a minus sign.
                            maxLength = MaxValue.ToString(CultureInfo.InvariantCulture).Length;
                        }
                        else
                        {
                            // We don't know what a max value facet could be.
                            maxLength = int.MaxValue;
                        }
                        break;
                    case 1:
                        // The totalDigits facet is used even when a maxInclusive bound also
                        // exists. Its text is converted under the current culture, while the digit
                        // count above uses the invariant culture.
                        maxLength = Convert.ToInt32(maxLengthFacets[0].Value);
                        break;
                    default:
                        throw new UnexpectedException();
                }

                return maxLength;
            }
        }

        ///<summary>
        /// Returns the minimum value if specified otherwise the minimum possible integer.
        ///</summary>
        public int MinValue
        {
            get
            {
                ReadOnlyCollection<XmlSchemaFacet> minFacets = GetFacets(typeof(XmlSchemaMinInclusiveFacet));
                int min;

                switch (minFacets.Count)
                {
                    case 0:
                        min = int.MinValue;
                        break;
                    case 1:
                        // Facet text such as "1.5", or a value beyond the int range, makes
                        // Convert.ToInt32 throw rather than fall back to int.MinValue.
                        min = Convert.ToInt32(minFacets[0].Value);
                        break;
                    default:
                        throw new UnexpectedException();
                }

                return min;
            }
        }

        public int MaxValue
        {
            get
            {
                ReadOnlyCollection<XmlSchemaFacet> maxFacets = GetFacets(typeof(XmlSchemaMaxInclusiveFacet));
                int max;

                switch (maxFacets.Count)
                {
                    case 0:
                        max = int.MaxValue;
                        break;
                    case 1:
                        max = Convert.ToInt32(maxFacets[0].Value);
                        break;
                    default:
                        throw new UnexpectedException();
                }

                return max;
            }
        }
    }
}
