/*
 * Models one node of an editable tree: each item pairs a template item with a trimmed string value
 * and child items. Items come from template defaults (CreateUserDocumentItem) or from loaded XML
 * (CreateUserDocumentModelItem), and AddElement and Remove change them within the template's
 * occurrence bounds. Each parent subscribes to its children's ValidityChanged and DirtyChanged, so
 * validity and dirty state propagate upward. A value edit runs unique-key checks, recomputes dirty
 * and validity, then raises ValueChanged, but only once the root UserDocument is Ready. Label is
 * built from placeholder children and subscribes to them to raise LabelChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Lorvivo.XmlDataEntry.Framework.Exceptions;
using Lorvivo.XmlDataEntry.TemplateModel;

namespace Lorvivo.XmlDataEntry.UserDocumentModel
{
    public class UserDocumentModelItem
    {
        /// <summary>
        /// Notes that the value has been edited
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Notes that the label (normally computed) has changed.
        /// </summary>
        public event EventHandler LabelChanged;

        /// <summary>
        /// Notes that the item has become valid or invalid.
        /// </summary>
        public event EventHandler ValidityChanged;

        /// <summary>
        /// Notes that the dirty property has changed (i.e. the item has changed
        /// from being clean to dirty or vice versa.
        /// </summary>
        public event EventHandler DirtyChanged;

        /// <summary>
        /// Cached root, found lazily by walking Parent up to the item with no parent.
        /// </summary>
        private UserDocument _document;
        private readonly UserDocumentModelItem _parent;
        private readonly ITemplateModelItem _templateItem;
        private readonly UserDocumentModelItemList _items = new UserDocumentModelItemList();
        /// <summary>
        /// Template items whose children are already wired to LabelMemberValueChanged. The key is
        /// the template item, so a second child sharing it is never subscribed.
        /// </summary>
        private readonly List<ITemplateModelItem> _keyTemplateItems = new List<ITemplateModelItem>();
        /// <summary>
        /// Filled by EvaluateConstraints; any entry forces Invalid in EvaluateValidatity.
        /// </summary>
        private readonly List<Exception> _errors = new List<Exception>();

        /// <summary>
        /// Starts Unknown; the Validity getter computes it on first read.
        /// </summary>
        private ItemValidity _validity;
        private bool _dirty;

        /// <summary>
        /// Baseline for InternalDirty; MarkAsClean resets it to the current value.
        /// </summary>
        private string _originalValue;
        private string _value;

        public UserDocumentModelItem(UserDocumentModelItem parent, ITemplateModelItem templateItem)
        {
            _parent = parent;
            _templateItem = templateItem;

            // Helps set the dirty flag when the item is added.
            _originalValue = _value;
            _validity = ItemValidity.Unknown;
        }

        public string Name
        {
            get { return _templateItem.Name;}
        }

        public string DisplayName
        {
            get { return _templateItem.DisplayName; }
        }

        /// <summary>
        /// Example: no format hint, DisplayName "Award", placeholders Year and Title, Year "2020"
        /// and Title empty gives "Award 2020". With no members the result is DisplayName followed
        /// by a single space.
        /// </summary>
        public string Label
        {
            get
            {
                string label;
                string typeLabel = DisplayName;
                var labelPlaceholders = new List<string>();

                if (TemplateItem.Hint != null && TemplateItem.Hint.LabelPlaceholders != null)
                {
                    labelPlaceholders = TemplateItem.Hint.LabelPlaceholders.Cast<string>().ToList();
                }
                else if (TemplateItem.HasChildren)
                {
                    //Fall back: If there is a first child (assumed not to be complex in this special case)
                    //then treat the first child's name as if it is a label placeholder. This suppors e.g.
                    //Award when a custom label hasn't been specified.
                    labelPlaceholders.Add(TemplateItem.Items[0].Name);
                }

                var labelMembers = new List<string>();
                // For each placeholder only the first child with that template name counts; an
                // empty value is skipped, not added as a blank.
                foreach (var item in labelPlaceholders)
                {
                    foreach (var member in Items)
                    {
                        if (member.TemplateItem.Name == item)
                        {
                            // Subscription happens as a side effect of reading Label, so
                            // LabelChanged only starts firing after Label has been read once.
                            if (!_keyTemplateItems.Contains(member.TemplateItem))
                            {
                                // avoid element recursion
                                _keyTemplateItems.Add(member.TemplateItem);
                                member.ValueChanged += LabelMemberValueChanged;
                            }
                            var value = Convert.ToString(member.Value);
                            if (string.IsNullOrEmpty(value))
                            {
                                // When displaying Award X where X is empty is unhelpful.
                                // it is more useful to show Award for a new element
                                // that isn't yet populated.
                                break;
                            }
                            labelMembers.Add(value);
                            break;
                        }
                    }
                }

                if(TemplateItem.Hint != null && !string.IsNullOrEmpty(TemplateItem.Hint.LabelFormat))
                {
                    try
                    {
                        // A format that references more members than were found, e.g. "{0} ({1})"
                        // with one member, throws FormatException and takes the fallback below.
                        label = string.Format(TemplateItem.Hint.LabelFormat, labelMembers.ToArray());
                    }
                    catch (Exception)
                    {
                        // Fall back gracefully if the format causes a crash (e.g. bad hint).
                        label = typeLabel + " " + string.Join(" ", labelMembers);
                    }
                }
                else
                {
                    label = typeLabel + " " + string.Join(" ", labelMembers);
                }
                return label;
            }
        }

        public virtual UserDocument Document
        {
            get
            {
                // The topmost item is cast to UserDocument, so a tree whose root is a plain
                // UserDocumentModelItem throws InvalidCastException here.
                if (_document == null)
                {
                    UserDocumentModelItem item = this;
                    while (item.Parent != null)
                    {
                        item = item.Parent;
                    }
                    _document = (UserDocument) item;
                }
                return _document;
            }
        }

        public UserDocumentModelItem Parent
        {
            get { return _parent; }
        }

        public ItemValidity Validity
        {
            get
            {
                // Lazy evaluation; afterwards the value is kept up to date by value changes, child
                // additions and removals, and child events.
                if (_validity == ItemValidity.Unknown) 
                    EvaluateValidatity();

                return _validity;
            }
            private set
            {
                // Events fire only on an actual change, which keeps the upward propagation through
                // ChildValidityChanged from looping.
                if (value != _validity)
                {
                    _validity = value;
                    OnValidityChanged();
                }
            }
        }

        public UserDocumentModelItemList Items
        {
            get { return _items; }
        }

        public bool Dirty
        {
            get { return _dirty; }
            private set
            {
                if (value != _dirty)
                {
                    _dirty = value;
                    OnDirtyChanged();
                }
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                // The check uses the template, not the current children, so a complex item rejects
                // values even when it has no children yet.
                if (_templateItem.HasChildren)
                    throw new InvalidOperationException("Can't set a value for a complex type");

                // Values are stored trimmed, so "  a " becomes "a"; null stays null. Assigning a
                // value equal to the current one raises nothing.
                if (value != null)
                    value = value.Trim();

                if (value != _value)
                {
                    _value = value;
                    OnValueChanged();
                }
            }
        }

        public ITemplateModelItem TemplateItem
        {
            get { return _templateItem; }
        }

        public IList<Exception> Errors
        {
            get { return _errors.AsReadOnly(); }
        }

        /// <summary>
        /// Recurses before clearing its own flag, so each child's DirtyChanged makes this item
        /// re-evaluate against a baseline already reset. Dirty then ends false for every item.
        /// </summary>
        public void MarkAsClean()
        {
            _originalValue = _value;

            foreach (UserDocumentModelItem item in Items)
                item.MarkAsClean();

            Dirty = false;
        }

        public UserDocumentModelItem AddElement(ITemplateModelItem templateModelItem)
        {
            if (!CanAdd(templateModelItem))
            {
                throw new InvalidOperationException(
                    String.Format("Can't add another {0} to {1}", templateModelItem.Name, Label));
            }

            // Finds the insert position by walking the children alongside the template's item
            // order, which assumes the children are already grouped in that order. Example:
            // template A, B, C and children A, A, C; adding B counts the two A's, stops at B and
            // inserts at index 2.
            int index = 0;
            var schemaIter = Items.GetEnumerator();
            if (schemaIter.MoveNext())
            {
                var exhausted = false;
                foreach (var item in TemplateItem.Items)
                {
                    while (ReferenceEquals(schemaIter.Current.TemplateItem, item))
                    {
                        index++;
                        if (!schemaIter.MoveNext())
                        {
                            // All children were consumed, so index equals Items.Count and the new
                            // item is appended.
                            exhausted = true;
                            break;
                        }
                    }
                    if (exhausted || ReferenceEquals(item, templateModelItem))
                        break;
                }
            }

            var newItem = new UserDocumentModelItem(this, templateModelItem);

            // The new item's defaults are filled before insertion, so the parent's validity check
            // already sees a complete subtree.
            foreach (ITemplateModelItem item in templateModelItem.Items)
                newItem.CreateUserDocumentItem(item);

            InsertItem(index, newItem);
            return newItem;
        }

        public bool CanAdd(ITemplateModelItem templateModelItemToAdd)
        {
            var result = false;
            // A name the template does not contain means the item can never be added here.
            var match = TemplateItem.FindItem(templateModelItemToAdd.Name);

            if (match != null)
            {
                int found = 0;
                foreach (var item in Items)
                {
                    if (ReferenceEquals(item.TemplateItem, match))
                        found++;
                }

                // Counts by template reference. Example: MaxOccurs 2 with two existing matches
                // gives false.
                result = found < templateModelItemToAdd.MaxOccurs;
            }
            return result;
        }

        /// <summary>
        /// Leaf template items are always created, carrying the template default. Complex ones are
        /// created only when MinOccurs is above zero, and then just once with their own children;
        /// otherwise null is returned and nothing is added.
        /// </summary>
        public UserDocumentModelItem CreateUserDocumentItem(ITemplateModelItem templateItem)
        {
            UserDocumentModelItem item = null;

            if (!templateItem.HasChildren)
            {
                // The initializer sets Value before AddItem; the item's parent is already set, so
                // Document still resolves to the root.
                item = new UserDocumentModelItem(this, templateItem) {Value = templateItem.DefaultValue};
                AddItem(item);
            }
            else if (templateItem.MinOccurs > 0)
            {
                item = new UserDocumentModelItem(this, templateItem);
                AddItem(item);
                foreach (ITemplateModelItem childTemplateItem in templateItem.Items)
                {
                    // MaxOccurs is not validated here because within a complex type the items are all new
                    // items so cannot exceed a maxOccurs constraint.
                    item.CreateUserDocumentItem(childTemplateItem);
                }
            }
            return item;
        }

        /// <summary>
        /// The root has no parent and can never be removed. A child needs more siblings of its
        /// template than MinOccurs: MinOccurs 1 with two siblings allows removal, with one it does
        /// not.
        /// </summary>
        public bool CanRemove()
        {
            var result = false;

            if(Parent != null && Parent.CountOf(TemplateItem) > TemplateItem.MinOccurs)
            {
                result = true;
            }
            return result;
        }

        public void Remove()
        {
            if (!CanRemove())
            {
                throw new InvalidOperationException(String.Format("Can't remove {0} from {1}", Label, Parent?.Label));
            }

            Parent.RemoveItem(this);
        }

        /// <summary>
        /// Runs in two passes. The first gathers, per template item, the matching child elements
        /// and then the matching attributes. The second creates items in template order, so the
        /// loaded tree follows the template's order, not the file's. Nodes whose names match no
        /// template item are ignored.
        /// </summary>
        public void CreateUserDocumentModelItem(XmlNodeList nodes, XmlAttributeCollection attributes)
        {
            var hash = new Dictionary<ITemplateModelItem, List<XmlNode>>();
            foreach (ITemplateModelItem item in TemplateItem.Items)
            {
                List<XmlNode> list;

                if (!hash.TryGetValue(item, out list))
                {
                    list = new List<XmlNode>();
                    hash[item] = list;
                }

                foreach (XmlNode node in nodes) {
                    if (node.Name == item.Name)
                        list.Add(node);
                }

                // Merge in matching attributes - allows us to process element-only lists first and keep the right ordering.
                foreach (XmlNode node in attributes)
                {
                    if (node.Name == item.Name)
                        list.Add(node);
                }
            }

            foreach (ITemplateModelItem item in TemplateItem.Items)
            {
                List<XmlNode> list;
                if (!hash.TryGetValue(item, out list))
                {
                    // Every template item got a list in the first pass, so this is reached only if
                    // the two loops disagree.
                    throw new UnexpectedException();
                }

                foreach (XmlNode node in list)
                {
                    XmlElement element;
                    XmlAttribute attribute;

                    // Elements recurse; attributes become leaf items holding their text.
                    if ((element = node as XmlElement) != null)
                    {
                        var newItem = new UserDocumentModelItem(this, item);

                        // Pick out text nodes first so that value is set before the children are processed.
                        // Child processing will set it back to null, but text nodes will be at the end of the list.
                        foreach (XmlNode child in element)
                        {
                            XmlText text;
                            XmlCDataSection cdata;

                            if ((text = child as XmlText) != null)
                            {
                                // With several text nodes the last one wins. On an item whose
                                // template has children, non-whitespace text makes the Value
                                // setter throw InvalidOperationException.
                                newItem.Value = text.Value;
                            }
                            else if ((cdata = child as XmlCDataSection) != null)
                            {
                                newItem.Value = cdata.Value;
                            }
                        }

                        // The subtree is built before AddItem, so this item evaluates validity
                        // over complete children.
                        newItem.CreateUserDocumentModelItem(element.ChildNodes, element.Attributes);
                        AddItem(newItem);
                    }
                    else if ((attribute = node as XmlAttribute) != null)
                    {
                        var newItem = new UserDocumentModelItem(this, item);
                        newItem.Value = attribute.Value;
                        AddItem(newItem);
                    }
                    else
                    {
                        throw new UnexpectedException(); // internal fault
                    }
                }

                // A leaf absent from the file still gets one item with the template default,
                // keeping a slot to edit.
                if (!item.HasChildren)
                {
                    if (list.Count == 0)
                    {
                        CreateUserDocumentItem(item);
                    }
                } 
                else // has children
                {
                    // Complex items are topped up to MinOccurs; for example MinOccurs 2 with one
                    // element in the file creates one default item.
                    for (long index = list.Count; index < item.MinOccurs; index++)
                    {
                        CreateUserDocumentItem(item);
                    }
                }
            }
        }

        /// <summary>
        /// Returned as decimal so it compares directly with MinOccurs and MaxOccurs.
        /// </summary>
        public decimal CountOf(ITemplateModelItem templateModelItemToCount)
        {
            decimal count = 0;

            foreach (var item in Items)
            {
                if (ReferenceEquals(item.TemplateItem, templateModelItemToCount))
                    count++;
            }

            return count;
        }

        /// <summary>
        /// A 1-based position among siblings sharing the item's template; with children A, B, A the
        /// second A gives 2. An item that is not a child gives the total count of its template.
        /// </summary>
        public decimal IndexOf(UserDocumentModelItem item)
        {
            decimal index = 0;

            foreach (var item1 in Items)
            {
                if (ReferenceEquals(item1.TemplateItem, item.TemplateItem))
                    index++;

                if (ReferenceEquals(item1, item))
                    break;
            }

            return index;
        }

        /// <summary>
        /// Depth-first and pre-order, including this item itself when it matches.
        /// </summary>
        public IList<UserDocumentModelItem> GetItemsByTemplateModelItem(ITemplateModelItem templateModelItem)
        {
            var result = new List<UserDocumentModelItem>();

            if (ReferenceEquals(TemplateItem, templateModelItem))
                result.Add(this);

            foreach (var item in Items)
                result.AddRange(item.GetItemsByTemplateModelItem(templateModelItem));

            return result;
        }

        /// <summary>
        /// Null, empty and whitespace values count as equal. Otherwise the compare is
        /// case-sensitive, so changing "a" to "A" marks the item dirty.
        /// </summary>
        private bool InternalDirty
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Value) && string.IsNullOrWhiteSpace(_originalValue))
                {
                    return false;
                }

                // This handles updates in either direction for bools/other values
                // that may be distinct from null.
                return (string.Compare(_value, _originalValue) != 0);
            }
        }

        /// <summary>
        /// Constraints run before validity because EvaluateValidatity reads the errors they leave.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            // Ignore the model building stage.
            // NOTE: If content is loaded from a file the document will not be Ready until
            //       after initialisation.
            if (Document.Ready)
            {
                EvaluateConstraints();

                Dirty = InternalDirty;
                EvaluateValidatity();

                // Raise events last (in case of exceptions in event handlers)
                var handler = ValueChanged;
                if (handler != null) handler(this, EventArgs.Empty);
            }
        }

        protected virtual void OnValidityChanged()
        {
            var handler = ValidityChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual void OnLabelChanged()
        {
            var handler = LabelChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only this item's errors are rebuilt; the other items holding the same value are not
        /// re-evaluated here.
        /// </summary>
        private void EvaluateConstraints()
        {
            _errors.Clear();

            foreach (UniqueConstraint constraint in TemplateItem.Constraints)
            {
                EvaluateConstraint(constraint);
            }
        }

        private void EvaluateConstraint(UniqueConstraint constraint)
        {
            // find the nearest bounding element.
            var enclosingItem = this;
            // Climbs to the nearest ancestor, or this item, whose template is the constraint's
            // scope; with none the constraint is not checked.
            while (enclosingItem != null && !ReferenceEquals(enclosingItem.TemplateItem, constraint.Scope))
            {
                enclosingItem = enclosingItem.Parent;
            }

            if (enclosingItem != null)
            {
                var searchedItems = new List<UserDocumentModelItem>();
                foreach (var item in constraint.Items)
                {
                    searchedItems.AddRange(enclosingItem.GetItemsByTemplateModelItem(item));
                }

                foreach (var item in searchedItems)
                {
                    // One error is added per other matching item, so two duplicates give two
                    // errors. Comparison is exact and ordinal.
                    if (!ReferenceEquals(item, this) && item.Value == Value)
                    {
                        _errors.Add(new Exception(String.Format(
                            "Duplicate key: There is another {0} record with the same value for {1}. {1} values must be unique within the scope of the enclosing {2} container",
                            Parent.Name,
                            Name,
                            constraint.Scope.Name)));
                    }
                }
            }
        }

        /// <summary>
        /// Leaf items are Deep when ParseValue accepts the value, with null parsed as empty.
        /// Composite items are Deep when all children are Deep, Invalid as soon as a leaf child is
        /// not Deep, and Shallow when only complex children fall short.
        /// </summary>
        private void EvaluateValidatity()
        {
            if (_errors.Count > 0)
            {
                Validity = ItemValidity.Invalid;
            }
            else
            {
                try
                {
                    ItemValidity validity;

                    // Leafness is judged by current children, not by the template, so an empty
                    // complex item is also parsed.
                    if (Items.Count == 0)
                    {
                        if (Value != null)
                        {
                            TemplateItem.ParseValue(Value);
                        }
                        else
                        {
                            TemplateItem.ParseValue(string.Empty);
                        }
                        validity = ItemValidity.Deep;
                    }
                    else
                    {
                        validity = ItemValidity.Deep;
                        foreach (UserDocumentModelItem item in Items)
                        {
                            if (item.Items.Count == 0)
                            {
                                if (item.Validity != ItemValidity.Deep)
                                {
                                    validity = ItemValidity.Invalid;
                                    break;
                                }
                            }
                            else if (item.Validity != ItemValidity.Deep)
                            {
                                // The loop continues, so a later leaf child can still turn Shallow
                                // into Invalid.
                                validity = ItemValidity.Shallow;
                            }
                        }
                    }

                    Validity = validity;
                }
                catch (Exception)
                {
                    // An optional item left blank that fails parsing is accepted as Deep. Any
                    // other failure, including one thrown while reading a child's validity, makes
                    // the item Invalid.
                    if (TemplateItem.MinOccurs == 0 && string.IsNullOrWhiteSpace(Value))
                        Validity = ItemValidity.Deep;
                    else
                        Validity = ItemValidity.Invalid;
                }
            }
        }

        /// <summary>
        /// An item is dirty when its own value changed or, failing that, when any child is dirty.
        /// </summary>
        private void EvaluateDirty()
        {
            bool dirty = false;

            // Evaluate own dirty...
            dirty = InternalDirty;

            // Evaluate child dirty only if own dirty is clean.
            if (!dirty)
            {
                foreach (UserDocumentModelItem item in Items)
                {
                    if (item.Dirty)
                    {
                        dirty = true;
                        break;
                    }
                }
            }

            Dirty = dirty;
        }

        /// <summary>
        /// Runs even before the document is Ready, so every structural change marks the item dirty.
        /// The factories clear this afterwards with MarkAsClean.
        /// </summary>
        private void AddItem(UserDocumentModelItem item)
        {
            Items.Add(item);

            EvaluateValidatity();
            Dirty = true;

            // Subscribing last means the child's own initial evaluation is not reported to this
            // parent.
            item.ValidityChanged += ChildValidityChanged;
            item.DirtyChanged += ChildDirtyChanged;
        }

        private void InsertItem(int index, UserDocumentModelItem item)
        {
            Items.Insert(index, item);

            EvaluateValidatity();
            Dirty = true;

            item.ValidityChanged += ChildValidityChanged;
            item.DirtyChanged += ChildDirtyChanged;
        }

        /// <summary>
        /// Unsubscribes first so later events from the detached subtree no longer reach this
        /// parent.
        /// </summary>
        private void RemoveItem(UserDocumentModelItem userDocumentModelItem)
        {
            userDocumentModelItem.ValidityChanged -= ChildValidityChanged;
            userDocumentModelItem.DirtyChanged -= ChildDirtyChanged;
            Items.Remove(userDocumentModelItem);

            // A copy is needed because each nested RemoveItem removes entries from the list being
            // walked.
            var list = new List<UserDocumentModelItem>(userDocumentModelItem.Items);

            foreach (var item in list)
            {
                userDocumentModelItem.RemoveItem(item);
            }

            EvaluateValidatity();
            Dirty = true;
        }

        private void LabelMemberValueChanged(object sender, EventArgs e)
        {
            OnLabelChanged();
        }

        /// <summary>
        /// Re-evaluates only when the child's change can alter this item's result. Invalid always
        /// rechecks. Deep rechecks when the child stops being Deep. Shallow rechecks when the child
        /// became Deep or is a leaf, since a leaf may now make it Invalid.
        /// </summary>
        private void ChildValidityChanged(object sender, EventArgs eventArgs)
        {
            var child = (UserDocumentModelItem) sender;

            switch (Validity)
            {
                case ItemValidity.Invalid:
                    EvaluateValidatity();
                    break;
                case ItemValidity.Deep:
                    if (child.Validity != ItemValidity.Deep)
                        EvaluateValidatity();
                    break;
                case ItemValidity.Shallow:
                    if (child.Validity == ItemValidity.Deep || child.Items.Count == 0)
                        EvaluateValidatity();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A change climbs level by level: EvaluateDirty sets Dirty, whose setter raises
        /// DirtyChanged on this item for its own parent.
        /// </summary>
        private void ChildDirtyChanged(object sender, EventArgs e)
        {
            EvaluateDirty();
        }

        protected virtual void OnDirtyChanged()
        {
            var handler = DirtyChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reading Label and Validity here can subscribe label members and trigger validity
        /// evaluation.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}; Name={1}; Label={2}; Value={3}; Valid={4}; Dirty={5}",
                                 base.ToString(),
                                 Name,
                                 Label,
                                 Value,
                                 Validity,
                                 Dirty
                );
        }
    }
}
