using System;

namespace Lorvivo.XmlDataEntry.UserDocumentModel
{
    /// <summary>
    /// Provides data from the Changed event of the UserDocumentModelItemList.
    /// 
    /// While it would be much simpler to provide a ModelItem(s), there are situations where the item will
    /// have been removed already new one inserted (collection inconsistency when handling events).
    /// </summary>
    public class CollectionChangedEventArgs : EventArgs
    {
        private readonly ChangeTypes _changeType;
        private readonly int _index;

        public CollectionChangedEventArgs(ChangeTypes changeType, int index)
        {
            _changeType = changeType;
            _index = index;
        }

        /// <summary>
        /// Inserted follows the insertion; Removing precedes a removal and Removed follows it with
        /// the same index, so only Removing handlers can still read the item.
        /// </summary>
        public enum ChangeTypes
        {
            None,
            Inserted,
            Removing,
            Removed
        }

        public ChangeTypes ChangeType
        {
            get { return _changeType; }
        }

        public int Index
        {
            get { return _index; }
        }
    }
}
