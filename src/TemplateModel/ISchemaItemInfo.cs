/*
 * Read-only view of one schema item's name, occurrence limits, default value and type details,
 * with methods that filter its facets by facet type and turn text into a typed value.
 */
using System;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public interface ISchemaItemInfo
    {
        #region Properties

        String Name { get; }
        Decimal MinOccurs { get; }
        Decimal MaxOccurs { get; }
        String DefaultValue { get; }
        XmlTypeCode TypeCode { get; }
        IList<XmlSchemaUnique> UniqueConstraints { get; }
        List<SchemaTypeInfo> UnionMembers { get; }
        ReadOnlyCollection<SchemaEnumerationItem> EnumerationItems { get; }

        #endregion

        #region Methods

        ReadOnlyCollection<XmlSchemaFacet> GetFacets(Type type);
        Object ParseValue(String s);

        #endregion
    }
}
