/*
 * Turns a compiled schema set into a template model document in a fixed sequence of passes. Every
 * global element of every schema becomes a child of a placeholder entry, and complex types are
 * expanded recursively into child entries. Element references are then linked to the entries they
 * name, and a root is chosen among the unreferenced global entries. The entry tree is then copied
 * into template model items, with element children before attributes. Configured item hints are
 * applied before unique constraints are resolved on the finished item tree, and BuildDocument
 * resets the builder's working fields on each call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Schema;
using Lorvivo.XmlDataEntry.Configuration;
using Lorvivo.XmlDataEntry.Framework.Exceptions;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public class TemplateDocumentBuilder
    {
        /// <summary>
        /// Placeholder entry with no element or type; its children are the global elements, and
        /// every name lookup starts from it.
        /// </summary>
        private SchemaElementInfo _elementInfos;
        private SchemaElementInfo _rootElement;
        private XmlSchemaSet _xmlSchemaSet;
        /// <summary>
        /// Complex types currently on the expansion path, used to stop recursion through types that
        /// contain themselves.
        /// </summary>
        private HashSet<XmlSchemaType> _expandingTypes;

        /// <summary>
        /// Resets all working state before building, so the same instance can be reused for another
        /// schema set.
        /// </summary>
        public TemplateModelDocument BuildDocument(XmlSchemaSet schemaSet)
        {
            _elementInfos = new SchemaElementInfo(null, null);
            _rootElement = null;
            _xmlSchemaSet = schemaSet;
            _expandingTypes = new HashSet<XmlSchemaType>();

            return BuildDocument();
        }

        /// <summary>
        /// The order matters. References must be linked before FindRootElement, which relies on
        /// Referrers, and before items are created, because Name and UniqueConstraints of a
        /// referencing entry read through the referenced one. Constraints are resolved last, once
        /// every item exists and hints have been applied; hints are skipped when no settings are
        /// configured.
        /// </summary>
        private TemplateModelDocument BuildDocument()
        {
            // Pass in to each schema an empty list, build as we go
            foreach (XmlSchema sc in _xmlSchemaSet.Schemas())
            {
                BuildSchema(sc);
            }

            // Go through
            ResolveReferences(_elementInfos);

            FindRootElement();
            // The document item stands for the chosen root entry, and its items are built from
            // that entry's children.
            TemplateModelDocument doc = new TemplateModelDocument(_rootElement, _xmlSchemaSet);
            BuildTemplateDocumentItem(doc, _rootElement);


            if (RecordSection.Settings != null)
            {
                doc.ApplyHints(RecordSection.Settings.ItemHints);
            }

            doc.ResolveConstraints();

            return doc;
        }

        /// <summary>
        /// Only the schema's global element declarations are added here; nested elements are
        /// reached by expanding the types of those elements.
        /// </summary>
        private void BuildSchema(XmlSchema schema)
        {
            BuildElements(schema.Elements.Values);
        }

        private void BuildElements(ICollection values)
        {
            foreach (XmlSchemaElement s in values)
            {
                BuildElement(_elementInfos, s);
            }
        }

        /// <summary>
        /// Dispatches on the element's compiled type. Anything that is neither simple nor complex,
        /// including a null type, raises UnexpectedException.
        /// </summary>
        private void BuildElement(SchemaElementInfo parent, XmlSchemaElement element)
        {
            XmlSchemaType schemaType = element.ElementSchemaType;

            XmlSchemaSimpleType simpleType;
            if (schemaType is XmlSchemaSimpleType)
            {
                simpleType = (XmlSchemaSimpleType)schemaType;
                BuildSimpleTypeElement(parent, element, simpleType);
            }
            else
            {
                XmlSchemaComplexType complexType;
                if (schemaType is XmlSchemaComplexType)
                {
                    complexType = (XmlSchemaComplexType)schemaType;
                    BuildComplexTypeElement(parent, element, complexType);
                }
                else
                {
                    throw new UnexpectedException("TemplateDocumentBuilder.BuildElement(): Expected XmlSchemaSimpleType or XmlSchemaComplexType"); 
                }
            }
        }

        /// <summary>
        /// Simple-typed elements become leaf entries; their type info is handed FindTypeByName for
        /// looking up named types.
        /// </summary>
        private void BuildSimpleTypeElement(SchemaElementInfo parent, XmlSchemaElement element, XmlSchemaSimpleType simpleType)
        {
            parent.ChildElements.Add(new SchemaElementInfo(element, new SchemaTypeInfo(simpleType, FindTypeByName)));
        }

        /// <summary>
        /// Complex types with simple content become leaf entries, and complex content raises
        /// CoverageException. Only types without a content model have their particle expanded into
        /// child entries.
        /// </summary>
        private void BuildComplexTypeElement(SchemaElementInfo parent, XmlSchemaElement element, XmlSchemaComplexType complexType)
        {
            if (complexType.ContentModel != null)
            {
                if (complexType.ContentModel is XmlSchemaSimpleContent)
                {
                    parent.ChildElements.Add(new SchemaElementInfo(element, new SchemaTypeInfo(complexType, FindTypeByName)));
                }
                else
                {
                    if (complexType.ContentModel is XmlSchemaComplexContent)
                    {
                        throw new CoverageException("TemplateDocumentBuilder.BuildComplexTypeElement(): Not in coverage: XmlSchemaComplexContent");
                    }
                    throw new UnexpectedException("TemplateDocumentBuilder.BuildComplexTypeElement(): Expected XmlSchemaSimpleContent or XmlSchemaComplexContent");
                }
            }
            else
            {
                SchemaElementInfo elementInfo = new SchemaElementInfo(element, new SchemaTypeInfo(complexType, FindTypeByName));
                parent.ChildElements.Add(elementInfo);

                // A type already being expanded further up, as in a recursive tree, is not expanded
                // again, so the inner element is kept without children.
                if (_expandingTypes.Add(complexType))
                {
                    // Removing the type once its subtree is built lets siblings or other branches
                    // of the same type be expanded in full; only nesting inside itself is cut off.
                    BuildComposite(elementInfo, complexType.ContentTypeParticle);
                    _expandingTypes.Remove(complexType);
                }
            }
        }

        /// <summary>
        /// Walks a content particle. Elements are built under the parent, and sequence, choice and
        /// all groups are flattened, so their members become direct children of the same parent.
        /// Group references and wildcards raise CoverageException, and any other object adds
        /// nothing.
        /// </summary>
        private void BuildComposite(SchemaElementInfo parent, XmlSchemaObject schemaObject)
        {
            XmlSchemaElement element;
            if (schemaObject is XmlSchemaElement)
            {
                element = (XmlSchemaElement)schemaObject;
                BuildElement(parent, element);
            }
            else
            {
                XmlSchemaGroupBase group;
                if (schemaObject is XmlSchemaGroupBase)
                {
                    group = (XmlSchemaGroupBase)schemaObject;

                    foreach (XmlSchemaObject o in group.Items)
                    {
                        BuildComposite(parent, o);
                    }
                }
                else
                {
                    if (schemaObject is XmlSchemaGroupRef)
                    {
                        throw new CoverageException("TemplateDocumentBuilder.BuildComposite(): Not in coverage: XmlSchemaGroupRef");
                    }
                    if (schemaObject is XmlSchemaAny)
                    {
                        throw new CoverageException("TemplateDocumentBuilder.BuildComposite(): Not in coverage: XmlSchemaAny");
                    }
                }
            }
        }

        /// <summary>
        /// Linear search over the named types of every schema that compares only the local name, so
        /// the first type with that name in set order wins and namespaces are not told apart.
        /// Returns null when nothing matches.
        /// </summary>
        private XmlSchemaType FindTypeByName(string name)
        {
            foreach (XmlSchema sc in _xmlSchemaSet.Schemas())
            {
                foreach (XmlSchemaType st in sc.SchemaTypes.Values)
                {
                    if (st.Name == name)
                    {
                        return st;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Picks a global entry that no reference points at and whose element's grandparent in the
        /// schema object tree is null. When several qualify, the last one in order is kept; when
        /// none does, the root stays null.
        /// </summary>
        private void FindRootElement()
        {
            foreach (SchemaElementInfo ei in _elementInfos.ChildElements)
            {
                if ((ei.Referrers.Count == 0)&&(ei.Element.Parent.Parent == null))
                {
                    _rootElement = ei;
                }
            }
        }

        /// <summary>
        /// Depth-first over the whole entry tree, including the children of referencing entries.
        /// Each non-empty ref name is looked up by local name anywhere below the placeholder,
        /// taking the first match in depth-first order. The match records the referrer, and the
        /// referrer points at the match; a name with no entry throws UnexpectedException.
        /// </summary>
        private void ResolveReferences(SchemaElementInfo parent)
        {
            foreach (SchemaElementInfo elementInfo in parent.ChildElements)
            {
                if (!string.IsNullOrEmpty(elementInfo.Element.RefName.Name))
                {
                    SchemaElementInfo referencedInfo = _elementInfos.FindElementEntry(elementInfo.Element.RefName.Name, SearchScope.SelfAndDescendants);

                    if (referencedInfo == null)
                    {
                        throw new UnexpectedException();
                    }

                    referencedInfo.Referrers.Add(elementInfo);
                    elementInfo.ReferencedInfo = referencedInfo;
                }
                ResolveReferences(elementInfo);
            }
        }

        /// <summary>
        /// Creates one item per child entry under the given item and recurses, so the item tree
        /// mirrors the entry tree. The entry's attribute items are then added to the same item,
        /// which stands for info itself, after its element items.
        /// </summary>
        private void BuildTemplateDocumentItem(ITemplateModelItem parentItem, SchemaElementInfo info)
        {
            foreach (SchemaElementInfo childElementInfo in info.ChildElements)
            {
                SchemaElementInfo refInfo = _elementInfos.FindElementEntry(childElementInfo.Element.RefName.Name, SearchScope.SelfAndChildren);
                ITemplateModelItem child = TemplateModelDocument.CreateItem(parentItem, childElementInfo);

                parentItem.Items.Add(child);

                BuildTemplateDocumentItem(child, childElementInfo);
            }

            if (info.Attributes != null)
            {
                foreach (SchemaAttributeInfo attr in info.Attributes)
                {
                    ITemplateModelItem child = TemplateModelDocument.CreateItem(parentItem, attr);
                    parentItem.Items.Add(child);
                }
            }
        }
    }
}
