/*
 * Wraps one XML Schema element declaration, or an empty placeholder with no element and no type,
 * as a node in a tree of element entries that can be searched by name. Each node keeps its child
 * entries, the unique constraints declared on its element, and, once set, the entry its element
 * refers to. Name and UniqueConstraints read through that referenced entry, while occurrence
 * bounds and the type code stay with the node's own declaration. The placeholder form is handled
 * by the constructor, Attributes and FindElementEntry, each of which checks for the missing
 * element or type.
 */
using System.Collections.Generic;
using System.Xml.Schema;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public class SchemaElementInfo : SchemaItemInfoBase
    {
        private readonly XmlSchemaElement _element;
        private readonly SchemaTypeInfo _schemaTypeInfo;

        /// <summary>
        /// Set after construction, once references are resolved; while it is null the node answers
        /// Name and UniqueConstraints from its own element.
        /// </summary>
        private SchemaElementInfo _referencedInfo;

        private readonly IList<SchemaElementInfo> _childElements = new List<SchemaElementInfo>();
        /// <summary>
        /// Entries whose ReferencedInfo is this node; the builder treats an entry listed here as
        /// unable to be the root.
        /// </summary>
        private readonly IList<SchemaElementInfo> _referrers = new List<SchemaElementInfo>();

        /// <summary>
        /// Only xs:unique constraints are kept; key and keyref entries of the element's constraint
        /// list fail the cast in InitialiseConstraints and are skipped.
        /// </summary>
        private readonly IList<XmlSchemaUnique> _uniqueConstraints = new List<XmlSchemaUnique>();


        public SchemaElementInfo(XmlSchemaElement element, SchemaTypeInfo schemaTypeInfo)
            :base(schemaTypeInfo)
        {
            _element = element;
            _schemaTypeInfo = schemaTypeInfo;
            InitialiseConstraints();
        }

        /// <summary>
        /// A referencing entry reports the name of the element it refers to; in either case an
        /// empty or missing name gives "N/A".
        /// </summary>
        public override string Name
        {
            get
            {
                string jobTitle = "N/A";
                if (_referencedInfo != null)
                {
                    if (!string.IsNullOrEmpty(_referencedInfo.Element.Name))
                    {
                        jobTitle = _referencedInfo.Element.Name;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(Element.Name))
                    {
                        jobTitle = Element.Name;
                    }
                }
                return jobTitle;
            }
        }

        /// <summary>
        /// Occurrence bounds come from this node's own declaration and never from ReferencedInfo,
        /// so a reference keeps the bounds written where it is used.
        /// </summary>
        public override decimal MinOccurs
        {
            get
            {
                return Element.MinOccurs;
            }
        }

        public override decimal MaxOccurs
        {
            get
            {
                return Element.MaxOccurs;
            }
        }

        public override string DefaultValue
        {
            get { return null; }
        }


        public override XmlTypeCode TypeCode
        {
            get
            {
                return _schemaTypeInfo.TypeCode;
            }
        }

        /// <summary>
        /// Reads through to the referenced entry, so constraints declared on a global element apply
        /// at every place that element is referenced.
        /// </summary>
        public override IList<XmlSchemaUnique> UniqueConstraints
        {
            get
            {
                if (_referencedInfo != null)
                {
                    return _referencedInfo.UniqueConstraints;
                }
                return _uniqueConstraints;
            }
        }

        /// <summary>
        /// Called from the constructor; a null element, as in the placeholder, leaves the list
        /// empty.
        /// </summary>
        private void InitialiseConstraints()
        {
            if (_element != null)
            {
                foreach (XmlSchemaObject schemaObject in _element.Constraints)
                {
                    XmlSchemaUnique uniqueConstraint = schemaObject as XmlSchemaUnique;

                    if (uniqueConstraint != null)
                    {
                        _uniqueConstraints.Add(uniqueConstraint);
                    }
                }
            }
        }

        public XmlSchemaElement Element { get { return _element; } }
        public SchemaElementInfo ReferencedInfo { get { return _referencedInfo; } internal set { _referencedInfo = value; } }

        public IList<SchemaElementInfo> ChildElements { get { return _childElements; } }

        /// <summary>
        /// Returns null rather than an empty list for an entry built without type info, so callers
        /// must check for null.
        /// </summary>
        public List<SchemaAttributeInfo> Attributes
        {
            get
            {
                if (_schemaTypeInfo == null)
                {
                    return null;
                }
                return _schemaTypeInfo.Attributes;
            }
        }

        /// <summary>
        /// Depth-first, and the first match wins: the node itself is tested by element name, then
        /// each child in order. SelfAndChildren narrows the children to Self, so only one level is
        /// searched; SelfAndDescendants passes itself on and searches the whole subtree; Self stops
        /// here. Example: in tree A(B(C)), searching for "C" from A returns null with
        /// SelfAndChildren and C with SelfAndDescendants. A node with no element, such as the
        /// placeholder, never matches itself.
        /// </summary>
        public SchemaElementInfo FindElementEntry(string name, SearchScope scope)
        {
            SchemaElementInfo result = null;
            
            if ((Element != null) && (name == Element.Name))
            {
                // We are self
                result = this;
            }
            else
            {
                // Search down
                if ((scope == SearchScope.SelfAndChildren) || (scope == SearchScope.SelfAndDescendants))
                {
                    foreach (SchemaElementInfo ei in ChildElements)
                    {
                        result = ei.FindElementEntry(name, (scope == SearchScope.SelfAndChildren) ? SearchScope.Self : SearchScope.SelfAndDescendants);
                        if (result != null) break;
                    }
                }
            }
            return result;
        }

        internal IList<SchemaElementInfo> Referrers { get { return _referrers; } }
    }
}
