/*
 * Item collection that raises CollectionChanged with the change kind and index. Only Insert, Add
 * and Remove are reported: Clear and replacing by index go through the unoverridden ClearItems and
 * SetItem and raise nothing.
 */
using System;
using System.Collections.ObjectModel;

namespace Lorvivo.XmlDataEntry.UserDocumentModel
{
    public class UserDocumentModelItemList : Collection<UserDocumentModelItem>
    {
        public event EventHandler<CollectionChangedEventArgs> CollectionChanged;

        protected override void InsertItem(int index, UserDocumentModelItem item)
        {
            base.InsertItem(index, item);
            // Raised after insertion, so handlers find the new item at the index.
            OnCollectionChanged(new CollectionChangedEventArgs(CollectionChangedEventArgs.ChangeTypes.Inserted, index));
        }

        protected override void RemoveItem(int index)
        {
            // Removing is raised while the item is still at the index, letting handlers read it
            // before Removed reports it gone.
            OnCollectionChanged(new CollectionChangedEventArgs(CollectionChangedEventArgs.ChangeTypes.Removing, index));
            base.RemoveItem(index);
            OnCollectionChanged(new CollectionChangedEventArgs(CollectionChangedEventArgs.ChangeTypes.Removed, index));
        }

        protected virtual void OnCollectionChanged(CollectionChangedEventArgs e)
        {
            var handler = CollectionChanged;
            if(handler != null) handler(this, e);
        }
    }
}
