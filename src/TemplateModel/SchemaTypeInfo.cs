/*
 * Builds a navigable view of one XmlSchemaType for the template model. The constructor gathers the
 * type's attributes, then walks its content to record restriction facets, union member types and,
 * for derived complex types, a SchemaTypeInfo for the base type. Base and union member types
 * become new SchemaTypeInfo instances during construction, so one constructor call builds the
 * whole chain beneath it. Facet queries then read this instance's own facets followed by those of
 * the base chain, and parsing uses the schema type's datatype. Shapes the builder does not expect
 * end construction with an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.Schema;
using Lorvivo.XmlDataEntry.ExtensionMethods;
using Lorvivo.XmlDataEntry.Framework.Exceptions;
using Lorvivo.XmlDataEntry.Framework.Services;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public class SchemaTypeInfo
    {
        private readonly XmlSchemaType _schemaType;
        /// <summary>
        /// Resolves a type name to a schema type; it is handed unchanged to every SchemaTypeInfo
        /// created for base or union member types.
        /// </summary>
        private readonly FindTypeByNameDelegate _findTypeByNameDelegate;
        /// <summary>
        /// Assigned only in SetBaseTypeName, which is reached from complex types with a simple or
        /// complex content model; it stays null for simple types, and a null here ends the
        /// recursion in GetFacets.
        /// </summary>
        private SchemaTypeInfo _baseSchemaTypeInfo;
        /// <summary>
        /// Set before any attribute is added, so for complex types with simple content every
        /// AddAttribute call is traced as a warning instead of stored.
        /// </summary>
        private readonly bool _ignoreAttributes;
        private TraceSource _trace;

        public delegate XmlSchemaType FindTypeByNameDelegate(string name);

        public SchemaTypeInfo(XmlSchemaType schemaType, FindTypeByNameDelegate findTypeByNameDelegate)
        {
            // The trace source is fetched before anything else so that AddAttribute can already
            // log while the constructor runs.
            _trace = TypeManager.Instance.SafeInvoke<ITraceService, TraceSource>(s => s["TemplateModel"]);

            _schemaType = schemaType;
            _findTypeByNameDelegate = findTypeByNameDelegate;

            _ignoreAttributes = false;

            if (schemaType is XmlSchemaComplexType xmlSchemaComplexType)
            {
                if (xmlSchemaComplexType.ContentModel != null)
                {
                    if (xmlSchemaComplexType.ContentModel is XmlSchemaSimpleContent)
                    {
                        // Ignore attributes for complex type with simple content
                        _ignoreAttributes = true;
                    }
                }

                foreach (XmlSchemaObject xmlSchemaObject in xmlSchemaComplexType.Attributes)
                {
                    if (xmlSchemaObject is XmlSchemaAttribute xmlSchemaAttribute)
                    {
                        AddAttribute(xmlSchemaAttribute);
                    }
                }

                // The attributes of the groups the type refers to, nested groups included, come from
                // the compiled attribute uses and follow the type's own.
                foreach (XmlSchemaAttribute xmlSchemaAttribute in xmlSchemaComplexType.AttributeUses.Values)
                {
                    // The parent check keeps this pass to attributes that come from attribute
                    // groups, so attributes the loop above already took from the type's own
                    // Attributes are not listed twice.
                    if (xmlSchemaAttribute.Parent is XmlSchemaAttributeGroup) AddAttribute(xmlSchemaAttribute);
                }
            }

            // Content is built last; it may recurse into new SchemaTypeInfo instances for base and
            // union member types, each built the same way.
            BuildContent();
        }

        public XmlTypeCode TypeCode => _schemaType.TypeCode;

        public List<SchemaAttributeInfo> Attributes => _attributes;

        public List<SchemaTypeInfo> UnionMembers => _unionMembers;

        /// <summary>
        /// Field initializers run before the constructor body, so these lists already exist when
        /// the constructor and BuildContent fill them.
        /// </summary>
        private readonly List<SchemaAttributeInfo> _attributes = new List<SchemaAttributeInfo>();
        private readonly List<XmlSchemaFacet> _facets = new List<XmlSchemaFacet>();
        private readonly List<SchemaTypeInfo> _unionMembers = new List<SchemaTypeInfo>();

        public ReadOnlyCollection<SchemaEnumerationItem> GetEnumerationItems()
        {
            List<SchemaEnumerationItem> list = new List<SchemaEnumerationItem>();

            // The cast inside foreach holds because GetFacets returns only facets whose exact
            // runtime type matches the one asked for.
            foreach (XmlSchemaEnumerationFacet xmlSchemaEnumerationFacet in GetFacets(typeof (XmlSchemaEnumerationFacet)))
            {
                list.Add(new SchemaEnumerationItem(xmlSchemaEnumerationFacet));
            }

            return new ReadOnlyCollection<SchemaEnumerationItem>(list);
        }

        /// <summary>
        /// Matches by exact runtime type, so asking for a base facet class finds none of its
        /// subclasses. Own facets come first, then the base type's, recursively: for a type with
        /// pattern facet P whose base has pattern facet Q, asking for XmlSchemaPatternFacet gives
        /// [P, Q].
        /// </summary>
        public ReadOnlyCollection<XmlSchemaFacet> GetFacets(Type type)
        {
            List<XmlSchemaFacet> list = new List<XmlSchemaFacet>();

            foreach (XmlSchemaFacet xmlSchemaFacet in _facets)
            {
                if (xmlSchemaFacet.GetType() == type) list.Add(xmlSchemaFacet);
            }

            if (_baseSchemaTypeInfo != null)
            {
                list.AddRange(_baseSchemaTypeInfo.GetFacets(type));
            }

            return new ReadOnlyCollection<XmlSchemaFacet>(list);
        }

        public object ParseValue(string s)
        {
            // Without a datatype the string is returned unchanged. With one, the result is the
            // datatype's typed value, so for an xs:int type "42" becomes the int 42.
            if (_schemaType.Datatype != null)
            {
                return _schemaType.Datatype.ParseValue(s, null, null);
            }
            return s;
        }

        /// <summary>
        /// Wraps the attribute in a SchemaAttributeInfo and appends it, keeping declaration order,
        /// unless _ignoreAttributes is set.
        /// </summary>
        private void AddAttribute(XmlSchemaAttribute attribute)
        {
            if (!_ignoreAttributes)
            {
                _attributes.Add(new SchemaAttributeInfo(attribute));
            }
            else
            {
                _trace.SafeInvoke(s => s.TraceEvent(TraceEventType.Warning, 0, "Ignoring attribute '{0}' on '{1}' - it is a complex type with simple content",attribute.Name,_schemaType.Name));
            }
        }

        #region Build hierarchy

        private void BuildContent()
        {
            BuildType(_schemaType);
        }

        private void BuildType(XmlSchemaType type)
        {
            if (type is XmlSchemaSimpleType)
            {
                BuildSimpleType((XmlSchemaSimpleType) type);
            }
            else if (type is XmlSchemaComplexType)
            {
                BuildComplexType((XmlSchemaComplexType) type);
            }
            else
            {
                throw new UnexpectedException();
            }
        }

        private void BuildSimpleType(XmlSchemaSimpleType simpleType)
        {
            // Content kinds are tested in turn: a union fills _unionMembers, a restriction fills
            // _facets, and an unknown content kind raises UnexpectedException.
            if (simpleType.Content is XmlSchemaSimpleTypeUnion)
            {
                BuildSimpleTypeUnion((XmlSchemaSimpleTypeUnion) simpleType.Content);
            }
            else if (simpleType.Content is XmlSchemaSimpleTypeList)
            {
                throw new NotImplementedException();
            }
            else if (simpleType.Content is XmlSchemaSimpleTypeRestriction)
            {
                BuildSimpleTypeRestriction((XmlSchemaSimpleTypeRestriction) simpleType.Content);
            }
            else
            {
                throw new UnexpectedException();
            }
        }

        private void BuildSimpleTypeUnion(XmlSchemaSimpleTypeUnion union)
        {
            // Each resolved member type becomes its own SchemaTypeInfo, built recursively with the
            // same name lookup.
            foreach (XmlSchemaSimpleType memberType in union.BaseMemberTypes)
            {
                SchemaTypeInfo sti = new SchemaTypeInfo(memberType, _findTypeByNameDelegate);
                _unionMembers.Add(sti);
            }
        }

        private void BuildSimpleTypeRestriction(XmlSchemaSimpleTypeRestriction restriction)
        {
            // Only the facets written on this restriction are kept. No base is set for simple
            // types, so GetFacets on a simple type sees these alone.
            foreach (XmlSchemaObject schemaObject in restriction.Facets)
            {
                _facets.Add((XmlSchemaFacet)schemaObject);
            }
        }

        private void BuildComplexType(XmlSchemaComplexType complexType)
        {
            // A complex type without a content model, such as one that declares a sequence
            // directly, records nothing here: no facets and no base type.
            if (complexType.ContentModel != null)
            {
                if (complexType.ContentModel is XmlSchemaSimpleContent)
                {
                    // The compiled content type must agree with the content model; a mismatch
                    // raises UnexpectedException instead of building.
                    if (complexType.ContentType != XmlSchemaContentType.TextOnly)
                    {
                        throw new UnexpectedException();
                    }
                    BuildTypeContent((XmlSchemaSimpleContent) complexType.ContentModel);
                }
                else if (complexType.ContentModel is XmlSchemaComplexContent)
                {
                    if (complexType.ContentType != XmlSchemaContentType.ElementOnly &&
                        complexType.ContentType != XmlSchemaContentType.Mixed)
                    {
                        throw new UnexpectedException();
                    }
                    BuildTypeContent((XmlSchemaComplexContent) complexType.ContentModel);
                }
                else
                {
                    throw new UnexpectedException();
                }
            }
        }

        private void SetBaseTypeName(string name)
        {
            // A null name clears the base so that GetFacets stops at this type.
            if (name != null)
            {
                // Resolution uses only the local name, so the delegate cannot tell apart two types
                // with the same name in different namespaces. A built-in base such as xs:string is
                // declared in no schema of the set.
                XmlSchemaType baseSchemaType = _findTypeByNameDelegate(name) ?? XmlSchemaType.GetBuiltInSimpleType(new XmlQualifiedName(name, XmlSchema.Namespace));
                // A name found neither by the delegate nor among the built-in types raises
                // UnexpectedException.
                if (baseSchemaType != null)
                {
                    _baseSchemaTypeInfo = new SchemaTypeInfo(baseSchemaType, _findTypeByNameDelegate);
                }
                else
                {
                    throw new UnexpectedException();
                }
            }
            else
            {
                _baseSchemaTypeInfo = null;
            }
        }

        #endregion

        #region Build type

        private void BuildTypeContent(XmlSchemaSimpleContent simpleContent)
        {
            // For simple content the attributes or facets of the derivation are recorded before
            // the base chain is built. GetFacets reads _baseSchemaTypeInfo only when called, so
            // this order does not change its result.
            if (simpleContent.Content is XmlSchemaSimpleContentExtension)
            {
                BuildTypeExtension((XmlSchemaSimpleContentExtension) simpleContent.Content);
                SetBaseTypeName(((XmlSchemaSimpleContentExtension) simpleContent.Content).BaseTypeName.Name);
            }
            else if (simpleContent.Content is XmlSchemaSimpleContentRestriction)
            {
                BuildTypeRestriction((XmlSchemaSimpleContentRestriction) simpleContent.Content);
                SetBaseTypeName(((XmlSchemaSimpleContentRestriction) simpleContent.Content).BaseTypeName.Name);
            }
            else
            {
                throw new UnexpectedException();
            }
        }

        private void BuildTypeContent(XmlSchemaComplexContent complexContent)
        {
            if (complexContent.Content is XmlSchemaComplexContentExtension)
            {
                SetBaseTypeName(((XmlSchemaComplexContentExtension) complexContent.Content).BaseTypeName.Name);
                BuildTypeExtension((XmlSchemaComplexContentExtension) complexContent.Content);
            }
            else if (complexContent.Content is XmlSchemaComplexContentRestriction)
            {
                SetBaseTypeName(((XmlSchemaComplexContentRestriction) complexContent.Content).BaseTypeName.Name);
                BuildTypeRestriction((XmlSchemaComplexContentRestriction) complexContent.Content);
            }
            else
            {
                throw new UnexpectedException();
            }
        }

        private void BuildTypeExtension(XmlSchemaSimpleContentExtension extension)
        {
            // Reached only through simple content, where _ignoreAttributes is always set, so each
            // attribute here is traced and dropped. Members other than attributes and group
            // references raise UnexpectedException.
            foreach (XmlSchemaObject schemaObject in extension.Attributes)
            {
                if (schemaObject is XmlSchemaAttribute)
                {
                    AddAttribute((XmlSchemaAttribute) schemaObject);
                }
                else if (schemaObject is XmlSchemaAttributeGroupRef)
                {
                    throw new NotImplementedException();
                }
                else
                {
                    throw new UnexpectedException();
                }
            }
        }
        

        private void BuildTypeExtension(XmlSchemaComplexContentExtension extension)
        {
            throw new NotImplementedException();
        }

        private void BuildTypeRestriction(XmlSchemaSimpleContentRestriction restriction)
        {
            // Facets of a simple-content restriction are appended to _facets in declaration order,
            // ahead of any the base contributes through GetFacets.
            foreach (XmlSchemaObject schemaObject in restriction.Facets)
            {
                _facets.Add((XmlSchemaFacet)schemaObject);
            }
        }

        private void BuildTypeRestriction(XmlSchemaComplexContentRestriction restriction)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
