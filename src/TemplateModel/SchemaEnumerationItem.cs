/*
 * Pairs an enumeration value from an XML schema with a display label. The facet constructor takes
 * the label from the text of the facet's documentation annotation and falls back to the raw value
 * when that text is missing or blank. The other constructor takes both label and value as given.
 * The static Empty item carries the label "None" and a null value.
 */
using System.Xml;
using System.Xml.Schema;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public class SchemaEnumerationItem
    {
        public static SchemaEnumerationItem Empty = new SchemaEnumerationItem("None", null);

        private readonly string _label;
        private readonly object _value;

        public SchemaEnumerationItem(string label, object value)
        {
            _label = label;
            _value = value;
        }

        public SchemaEnumerationItem(XmlSchemaEnumerationFacet facet)
        {
            _value = facet.Value;

            if (facet.Annotation != null)
            {
                // The label is reset for every documentation item, so only the last one's text
                // survives. Several documentation elements do not accumulate.
                foreach (XmlSchemaObject schemaObject in facet.Annotation.Items)
                {
                    XmlSchemaDocumentation documentation = schemaObject as XmlSchemaDocumentation;

                    if (documentation != null)
                    {
                        _label = string.Empty;

                        foreach (XmlNode node in documentation.Markup)
                        {
                            // Whitespace-only nodes are skipped, but the text of the others is
                            // appended as it is, so markup nodes "Red" and "  " give the label
                            // "Red".
                            if (!string.IsNullOrWhiteSpace(node.InnerText))
                            {
                                _label += node.InnerText;
                            }
                        }
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(_label))
            {
                _label = facet.Value;
            }
        }

        public string Label
        {
            get
            {
                // A null label, as when the label-and-value constructor is given null, reads as
                // "N/A".
                if (_label != null)
                {
                    return _label;
                }

                return "N/A";
            }
        }

        public object Value => _value;
    }
}
