/*
 * Represents one node of the template model tree built from a schema. It joins a parent link and a
 * child list with an ISchemaItemInfo, from which name, occurrence bounds, default value, facets,
 * enumerations and parsing are read. ApplyHints attaches configuration hints, which then steer
 * child ordering and the foreign-key lookup. Unique constraints are added one by one with
 * AddConstraint. The root, the item without a parent, is expected to be the TemplateModelDocument.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Schema;
using Lorvivo.XmlDataEntry.Configuration;
using Lorvivo.XmlDataEntry.ExtensionMethods;
using Lorvivo.XmlDataEntry.Framework.Exceptions;
using System;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public class TemplateModelItemBase : ITemplateModelItem
    {
        private readonly ITemplateModelItem _parent;
        private readonly ISchemaItemInfo _schemaItemInfo;
        private readonly bool _nullable;
        private readonly TemplateModelItemList _itemsList;
        private readonly List<UniqueConstraint> _constraints;
        private TemplateModelDocument _document;
        private readonly TemplateModelItemType _itemType;

        public TemplateModelItemBase(ITemplateModelItem parent, ISchemaItemInfo info, bool nullable)
        {
            _itemsList = new TemplateModelItemList();
            _parent = parent;
            // A parentless item gets None; below the root, items backed by SchemaAttributeInfo are
            // attributes and all others are elements.
            _itemType = parent == null ? TemplateModelItemType.None
                : info is SchemaAttributeInfo ? TemplateModelItemType.Attribute : TemplateModelItemType.Element;
            _schemaItemInfo = info;
            _nullable = nullable;
			_constraints = new List<UniqueConstraint>();
        }

        public IList<XmlSchemaUnique> UniqueConstraints => _schemaItemInfo.UniqueConstraints;

        public ReadOnlyCollection<XmlSchemaFacet> GetFacets(Type type)
        {
            return _schemaItemInfo.GetFacets(type);
        }

        public ReadOnlyCollection<SchemaEnumerationItem> GetEnumerationItems()
        {
            return _schemaItemInfo.EnumerationItems;
        }

        #region Overrides of TemplateModelItemBase

        public TemplateModelDocument Document
        {
            get
            {
                // The root is found once by following Parent links up and is then cached; the cast
                // throws InvalidCastException if the root is not a TemplateModelDocument.
                if (_document == null)
                {
                    ITemplateModelItem it = this;
                    while (it.Parent != null)
                        it = it.Parent;
                    _document = (TemplateModelDocument) it;
                }
                return _document;
            }
        }

        public ITemplateModelItem Parent => _parent;

        public TemplateModelItemType ItemType => _itemType;

        public bool HasChildren => Items.Count > 0;

        public string Name => _schemaItemInfo.Name;

        public string DisplayName => Name.UnCamel();

        public bool Nullable => _nullable;

        public List<SchemaTypeInfo> UnionMembers => _schemaItemInfo.UnionMembers;

        public decimal MinOccurs => _schemaItemInfo.MinOccurs;

        public decimal MaxOccurs => _schemaItemInfo.MaxOccurs;

        public string DefaultValue => _schemaItemInfo.DefaultValue;

        public ITemplateItemList Items => _itemsList;

        public ITemplateItemList SortedItems
        {
            get
            {
                // Children named in the hint's ChildOrder come first in that order, then the
                // remaining children in their original order. With ChildOrder [c, a] and children
                // a, b, c, the result is c, a, b.
                TemplateModelItemList tmil = new TemplateModelItemList();

                if (Hint != null && Hint.ChildOrder != null)
                {
                    foreach (string name in Hint.ChildOrder)
                    {
                        ITemplateModelItem tmi = FindItem(name);
                        tmil.Add(tmi);
                    }
                }

                foreach (ITemplateModelItem tmi in Items)
                {
                    if (!tmil.Contains(tmi))
                    {
                        tmil.Add(tmi);
                    }
                }

                return tmil;
            }
        }


        /// <summary>
        /// Callers get a read-only view; new constraints go through AddConstraint.
        /// </summary>
        public IList<UniqueConstraint> Constraints => _constraints.AsReadOnly();
        public UniqueConstraint ForeignKeyConstraint
        {
            get
            {
                if (Hint != null)
                {
                    // Any hint defers to Document.GetConstraint with its Lookup value; without a
                    // hint there is no foreign key.
                    return Document.GetConstraint(Hint.Lookup);
                }

                return null;
            }
        }

        public ItemHintElement Hint { get; set; }

        public ITemplateModelItem FindItem(string name)
        {
            // Runs a depth-first, pre-order search over this item and all its descendants. The
            // first item whose Name equals the given name wins, and null means none matched.
            ITemplateModelItem result = null;
            if (Name == name)
            {
                result = this;
            }
            else
            {
                foreach (ITemplateModelItem child in Items)
                {
                    result = child.FindItem(name);
                    if (result != null) break;
                }
            }

            return result;
        }

        public object ParseValue(string value)
        {
            return _schemaItemInfo.ParseValue(value);
        }

        #endregion

        public void ApplyHints(ItemHintsCollection itemHints)
        {
            // Each hint is matched anywhere in this subtree, and its nested hints are applied from
            // the matched item, so nested names are looked up below it.
            foreach (ItemHintElement hint in itemHints)
            {
                ITemplateModelItem item = FindItem(hint.Name);

                if (item != null)
                {
                    item.Hint = hint;
                    item.ApplyHints(hint.ItemHints);
                }
                else
                {
                    // An unmatched hint name stops hint application with ConfigurationException;
                    // hints applied before it stay set.
                    throw new ConfigurationException(
                        $"App.config error: an element hint for {hint.Name} has been declared but {hint.Name} is not a valid element name");
                }
            }
        }

    	public void AddConstraint(UniqueConstraint constraint)
    	{
    		_constraints.Add(constraint);
    	}

        public override string ToString()
        {
            return $"{base.ToString()}; Name={Name}";
        }
    }
}
