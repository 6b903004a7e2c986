using Lorvivo.XmlDataEntry.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Schema;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    /// <summary>
    /// One node of the schema-derived template tree that user documents are checked against.
    /// </summary>
    public interface ITemplateModelItem
    {
        #region Properties

        /// <summary>
        /// Name of the element or attribute.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Same as Name for non-enumeration items.
        /// </summary>
        /// <remarks>
        /// Display names add the name and code for
        /// enumeration items.
        /// </remarks>
        String DisplayName { get; }

        /// <summary>
        /// The parent of the current element, may be null.
        /// </summary>
        ITemplateModelItem Parent { get; }

        /// <summary>
        /// Child elements and attributes in a read/write collection sorted 
        /// according to the order specified in the schema.
        /// </summary>
        ITemplateItemList Items { get; }

        /// <summary>
        /// Child elements and attributes in a read-only collection; sorted alphabetically.
        /// </summary>
        ITemplateItemList SortedItems { get; }

        /// <summary>
        /// Optional metadata for the user interface.
        /// </summary>
        ItemHintElement Hint { get; set; }

        /// <summary>
        /// Value provided by the schema for this item in this context.
        /// </summary>
        /// <remarks>
        /// These values depend on the current user document.
        /// The current document may have a different value for 
        /// this element than would be provided by the schema.
        /// </remarks>
        String DefaultValue { get; }

        /// <summary>
        /// Minimum number of times this element may appear in its current context.
        /// </summary>
        Decimal MinOccurs { get; }

        /// <summary>
        /// Maximum number of times this element may appear in its current context.
        /// </summary>
        Decimal MaxOccurs { get; }

        /// <summary>
        /// Indicates that this value may be empty.
        /// </summary>
        bool Nullable { get; }

        /// <summary>
        /// Constraints local to the actual document - applied locally 
        /// rather than by the schema itself.
        /// </summary>
        IList<UniqueConstraint> Constraints { get; }

        /// <summary>
        /// Foreign key constraint on which this template model item depends.
        /// </summary>
        UniqueConstraint ForeignKeyConstraint { get; }

        /// <summary>
        /// Filled only for union types; each member type is a candidate for parsing a value.
        /// </summary>
        List<SchemaTypeInfo> UnionMembers { get; }
        IList<XmlSchemaUnique> UniqueConstraints { get; }
        TemplateModelItemType ItemType { get; }
        Boolean HasChildren { get; }

        #endregion

        #region Methods

        Object ParseValue(String value);
        /// <summary>
        /// Looks up a child by Name; the document root uses it to reach top-level items.
        /// </summary>
        ITemplateModelItem FindItem(String name);

        /// <summary>
        /// Matches each hint by Name and assigns it to Hint; items without a matching hint
        /// keep their current Hint.
        /// </summary>
        void ApplyHints(ItemHintsCollection itemHints);
        /// <summary>
        /// Adds to Constraints, which are checked against the user document rather than by the
        /// schema.
        /// </summary>
        void AddConstraint(UniqueConstraint constraint);
        ReadOnlyCollection<XmlSchemaFacet> GetFacets(Type type);
        ReadOnlyCollection<SchemaEnumerationItem> GetEnumerationItems();

        #endregion
    }
}
