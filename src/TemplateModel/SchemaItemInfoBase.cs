/*
 * Supplies the shared half of ISchemaItemInfo for schema items. Subclasses give the name,
 * occurrence bounds, default value, type code and unique constraints. Union members, enumeration
 * items, facet lookup and value parsing are forwarded to the SchemaTypeInfo passed to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Schema;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public abstract class SchemaItemInfoBase : ISchemaItemInfo
    {
        private readonly SchemaTypeInfo _schemaTypeInfo;

        protected SchemaItemInfoBase(SchemaTypeInfo schemaTypeInfo)
        {
            _schemaTypeInfo = schemaTypeInfo;
        }

        #region Implementation of ISchemaItemInfo

        public abstract string Name { get; }

        public abstract decimal MinOccurs { get; }

        public abstract decimal MaxOccurs { get; }

        public abstract string DefaultValue { get; }

        public abstract XmlTypeCode TypeCode { get; }

        public abstract IList<XmlSchemaUnique> UniqueConstraints { get; }

        public List<SchemaTypeInfo> UnionMembers => _schemaTypeInfo.UnionMembers;

        /// <summary>
        /// Each read builds a fresh list of items from the type's enumeration facets.
        /// </summary>
        public ReadOnlyCollection<SchemaEnumerationItem> EnumerationItems => _schemaTypeInfo.GetEnumerationItems();

        public ReadOnlyCollection<XmlSchemaFacet> GetFacets(Type type)
        {
            return _schemaTypeInfo.GetFacets(type);
        }

        public object ParseValue(string s)
    	{
            return _schemaTypeInfo.ParseValue(s);
        }

        #endregion

        #region Constants

        /// <summary>
        /// These are shared read-only empty instances for subclasses that have no constraints or
        /// facets to report.
        /// </summary>
        protected static readonly IList<XmlSchemaUnique> EmptyConstraints = new List<XmlSchemaUnique>().AsReadOnly();

        protected static readonly ReadOnlyCollection<XmlSchemaFacet> EmptyFacets =
            new ReadOnlyCollection<XmlSchemaFacet>(new XmlSchemaFacet[0]);

        #endregion
    }
}
