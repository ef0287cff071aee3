/*
 * Keeps a read-only list of view items in step with an observable model list, building each view
 * item through a conversor. The constructor snapshots the model under its SyncRoot and subscribes
 * to its change events, and ProcessChange replays each model change onto the mirror with matching
 * per-item notifications. Edits made through this list are never applied directly. When a submit
 * delegate is set, they are packed into change descriptions and handed to it, and the mirror only
 * changes once the model raises its own event. One lock guards the mirror and another guards a
 * pending-change queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Linq;

namespace AutoMate.TaskBuilder.Constructs
{
    public class MirrorList<V, M> : Observable, IList<V>, IRangedList, IList, INotifyCollectionChanged
    {
        /// <summary>
        /// Throws if the model list is null or does not raise collection change events. The
        /// conversor is not checked here and is first used by ResetList.
        /// </summary>
        public MirrorList(IList<M> baseList, IMirrorListConversor<V, M> mirrorItemConversor)
        {
            if (baseList == null)
            {
                throw new ArgumentNullException(nameof(baseList));
            }

            m_MirrorItemConversor = mirrorItemConversor;
            m_ModelList = baseList;
            ICollection baseCollection = m_ModelList as ICollection;

            INotifyCollectionChanged modelCollection = m_ModelList as INotifyCollectionChanged;
            if (modelCollection == null)
            {
                throw new ArgumentException("List must support INotifyCollectionChanged", nameof(baseList));
            }

            // Holding the model's SyncRoot while snapshotting and subscribing keeps a change made
            // under that lock from landing between the two steps, where it would be missed.
            if (baseCollection != null)
                Monitor.Enter(baseCollection.SyncRoot);

            try
            {
                ResetList();
                modelCollection.CollectionChanged += Changeable_CollectionChanged;
            }
            finally
            {
                if (baseCollection != null)
                    Monitor.Exit(baseCollection.SyncRoot);
            }
        }

        /// <summary>
        /// Model changes are applied at once on the raising thread, not queued through
        /// RecordChange.
        /// </summary>
        private void Changeable_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ProcessChange(e);
        }

        /// <summary>
        /// When null, every edit method throws as read-only. When set, edits are turned into change
        /// descriptions and passed to it instead of altering either list.
        /// </summary>
        public SubmitUndoItemCollectionChangedDelegate SubmitUndoItemsCollectionChanged
        {
            get
            {
                return m_SubmitUndoItemsCollectionChanged;
            }

            set
            {
                m_SubmitUndoItemsCollectionChanged = value;
            }
        }

        /// <summary>
        /// Replaces the mirror with a new list built from the model in order, passing each item's
        /// position to the conversor. For example, a three-item model yields view items created
        /// with indices 0, 1 and 2.
        /// </summary>
        private void ResetList()
        {
            m_MirrorList = new List<V>();
            int index = 0;
            foreach (M managedItem in m_ModelList)
            {
                V viewItem = m_MirrorItemConversor.CreateViewItem(managedItem, index);
                ++index;
                m_MirrorList.Add(viewItem);
            }
        }

        /// <summary>
        /// Queues a change under the queue lock and calls OnCollectionDirty only when the queue was
        /// empty, so a burst of changes triggers one drain. For example, three quick changes
        /// enqueue three entries but fire one notification.
        /// </summary>
        private void RecordChange(NotifyCollectionChangedEventArgs changeInfo)
        {
            bool queueChanged = false;
            lock (m_ChangesLock)
            {
                queueChanged = m_Changes.Count == 0;
                m_Changes.Enqueue(changeInfo);
            }
            if (queueChanged)
            {
                OnCollectionDirty();
            }
        }

        /// <summary>
        /// Drains the queue at once by default. An override can defer the drain by calling
        /// ProcessChanges later.
        /// </summary>
        protected virtual void OnCollectionDirty()
        {
            ProcessChanges();
        }

        protected void ProcessChanges()
        {
            // Tracks whether this thread holds the queue lock, so the finally block exits it only
            // when held, including when ProcessChange throws between exit and re-entry.
            bool lockOwned = false;
            Monitor.Enter(m_ChangesLock);
            try
            {
                lockOwned = true;
                // Process change queue
                while (m_Changes.Count > 0)
                {
                    NotifyCollectionChangedEventArgs changeInfo = m_Changes.Dequeue();
                    // The queue lock is released while a change is applied, so RecordChange,
                    // including calls made from notification handlers, can enqueue without
                    // waiting. The loop re-checks the count after reacquiring the lock.
                    Monitor.Exit(m_ChangesLock);
                    lockOwned = false;
                    ProcessChange(changeInfo);
                    Monitor.Enter(m_ChangesLock);
                    lockOwned = true;
                }
            }
            finally
            {
                if (lockOwned)
                {
                    Monitor.Exit(m_ChangesLock);
                }
            }
        }

        /// <summary>
        /// Applies one model change to the mirror under the mirror lock and raises the matching
        /// notifications, so those handlers run while that lock is held.
        /// </summary>
        private void ProcessChange(NotifyCollectionChangedEventArgs info)
        {
            lock (m_MirrorLock)
            {
                V modifiedItem;
                bool isCollectionChange = true;
                NotifyCollectionChangedEventArgs changeNotification = null;
                switch (info.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (info.OldItems != null)
                        {
                            throw new ArgumentException("Old items present in Add?!", nameof(info));
                        }

                        if (info.NewItems == null)
                        {
                            throw new ArgumentException("New items not present in Add?!", nameof(info));
                        }

                        // The model packs the affected entries as a list in the first element of
                        // NewItems. Each entry gives a target position and a model item, applied
                        // in list order: for entries at 2 and 3, the item for 2 goes in first and
                        // the item for 3 then lands right after it.
                        List<RangedListTransactionItem> addedItems = ((IEnumerable<RangedListTransactionItem>)info.NewItems[0]).ToList();
                        foreach (RangedListTransactionItem addedItem in addedItems)
                        {
                            modifiedItem = m_MirrorItemConversor.CreateViewItem((M)addedItem.Item, addedItem.Index);
                            m_MirrorList.Insert(addedItem.Index, modifiedItem);
                            changeNotification = new NotifyCollectionChangedEventArgs(info.Action, modifiedItem, addedItem.Index);
                            // One Add notification is raised per entry rather than one for the
                            // whole range, so bound views get a single item and index each time.
                            if (changeNotification != null) OnCollectionChanged(changeNotification);
                        }

                        // Cleared so the shared notification after the switch does not repeat the
                        // last per-item event.
                        changeNotification = null;
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        if (info.OldItems == null)
                        {
                            throw new ArgumentException("Old items not present in Remove?!", nameof(info));
                        }

                        if (info.NewItems != null)
                        {
                            throw new ArgumentException("New items present in Remove?!", nameof(info));
                        }

                        // Positions are applied one after another on the shrinking list, so each
                        // refers to the list as it stands after earlier removals. Entries [3, 1]
                        // on a five-item list remove the fourth item and then the second.
                        List<RangedListTransactionItem> removedItems = ((IEnumerable<RangedListTransactionItem>)info.OldItems[0]).ToList();
                        foreach (RangedListTransactionItem removedItem in removedItems)
                        {
                            modifiedItem = m_MirrorList[removedItem.Index];
                            m_MirrorList.RemoveAt(removedItem.Index);
                            changeNotification = new NotifyCollectionChangedEventArgs(info.Action, modifiedItem, removedItem.Index);
                            if (changeNotification != null) OnCollectionChanged(changeNotification);
                        }

                        changeNotification = null;
                        break;
                    // Move events come in three shapes told apart by the starting indices. Both
                    // set to int.MaxValue means a step up or down. Only OldStartingIndex set to
                    // int.MaxValue means gathering items at one place. Anything else is a block
                    // removed at OldStartingIndex and reinserted.
                    case NotifyCollectionChangedAction.Move:
                        if (info.NewItems == null)
                        {
                            throw new ArgumentException("New items not present in Move?!", nameof(info));
                        }

                        if (info.NewItems.Count != 1)
                        {
                            throw new NotSupportedException("Move operations only supported for one item at a time.");
                        }

                        List<RangedListTransactionItem> movedItems = ((IEnumerable<RangedListTransactionItem>)info.OldItems[0]).ToList();
                        if (info.OldStartingIndex == Int32.MaxValue && info.NewStartingIndex == Int32.MaxValue)
                        {
                            // The first entry carries the direction flag rather than an item and
                            // is dropped before moving.
                            bool isMoveUp = ((bool)movedItems[0].Item);
                            movedItems.RemoveAt(0);
                            // Moving up runs in ascending position order and moving down in
                            // descending order, so the block keeps its order. Items at 2 and 3
                            // moving up go 2→1 then 3→2; moving down they go 3→4 then 2→3.
                            var query = isMoveUp? movedItems.OrderBy(item => item.Index) : movedItems.OrderByDescending(item => item.Index);
                            foreach (RangedListTransactionItem item in query)
                            {
                                int newIndex = item.Index;
                                if (isMoveUp)
                                    newIndex = item.Index - 1;
                                else
                                    newIndex = item.Index + 1;
                                modifiedItem = m_MirrorList[item.Index];
                                m_MirrorList.RemoveAt(item.Index);
                                // Each step is reported as a Remove followed by an Add at the new
                                // position.
                                changeNotification = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, modifiedItem, item.Index);
                                if (changeNotification != null) OnCollectionChanged(changeNotification);
                                m_MirrorList.Insert(newIndex, modifiedItem);
                                changeNotification = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, modifiedItem, newIndex);
                                if (changeNotification != null) OnCollectionChanged(changeNotification);
                            }

                            changeNotification = null;
                        }
                        else if (info.OldStartingIndex == Int32.MaxValue)
                        {
                            // Gathering runs in three passes. First, each listed item is swapped
                            // for a default(V) placeholder so later positions stay valid. Next,
                            // the saved items are inserted in list order from NewStartingIndex.
                            // Last, placeholders are removed from the end backward. For example,
                            // on [a,b,c,d,e], moving positions 1 and 4 to 2 gives [a,_,c,d,_],
                            // then [a,_,b,e,c,d,_], then [a,b,e,c,d].
                            Dictionary<int, V> removedItemStore = new Dictionary<int, V>();
                            foreach (RangedListTransactionItem removedItem in movedItems)
                            {
                                // Dictionary.Add throws if the same position is listed twice.
                                removedItemStore.Add(removedItem.Index, m_MirrorList[removedItem.Index]);
                                m_MirrorList.RemoveAt(removedItem.Index);
                                m_MirrorList.Insert(removedItem.Index, default(V));
                                changeNotification = new NotifyCollectionChangedEventArgs(
                                        NotifyCollectionChangedAction.Replace,
                                        null,
                                        removedItemStore[removedItem.Index],
                                        removedItem.Index);
                                if (changeNotification != null)
                                {
                                    OnCollectionChanged(changeNotification);
                                }
                            }

                            int convergedPosition = 0;
                            foreach(RangedListTransactionItem removedItem in movedItems)
                            {
                                m_MirrorList.Insert(info.NewStartingIndex + convergedPosition, removedItemStore[removedItem.Index]);
                                changeNotification = new NotifyCollectionChangedEventArgs(
                                    NotifyCollectionChangedAction.Add,
                                    removedItemStore[removedItem.Index],
                                    info.NewStartingIndex + convergedPosition);
                                if (changeNotification != null)
                                {
                                    OnCollectionChanged(changeNotification);
                                }

                                convergedPosition++;
                            }

                            // Scanning from the end keeps lower positions unchanged as entries are
                            // removed. The null test is what finds the placeholders, so this pass
                            // depends on default(V) being null.
                            for(int index = m_MirrorList.Count - 1; index >= 0; --index)
                            {
                                if (m_MirrorList[index] == null)
                                {
                                    m_MirrorList.RemoveAt(index);
                                    changeNotification = new NotifyCollectionChangedEventArgs(
                                        NotifyCollectionChangedAction.Remove,
                                        new List<object>() { null },
                                        index);
                                    if (changeNotification != null)
                                    {
                                        OnCollectionChanged(changeNotification);
                                    }
                                }
                            }
                            changeNotification = null;
                        }
                        else
                        {
                            // Removes as many items as there are entries, all at OldStartingIndex,
                            // since each removal shifts the next item into that slot. It then
                            // builds fresh view items from the model items and inserts them at
                            // their listed positions.
                            for (int ii = 0; ii < movedItems.Count; ii++)
                            {
                                modifiedItem = m_MirrorList[info.OldStartingIndex];
                                m_MirrorList.RemoveAt(info.OldStartingIndex);
                                changeNotification = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, modifiedItem, info.OldStartingIndex);
                                if (changeNotification != null) OnCollectionChanged(changeNotification);
                            }

                            foreach (RangedListTransactionItem movedItem in movedItems)
                            {
                                modifiedItem = m_MirrorItemConversor.CreateViewItem((M)movedItem.Item, movedItem.Index);
                                m_MirrorList.Insert(movedItem.Index, modifiedItem);
                                changeNotification = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, modifiedItem, movedItem.Index);
                                if (changeNotification != null) OnCollectionChanged(changeNotification);
                            }

                            changeNotification = null;
                        }

                        // A move leaves the count unchanged, so only the indexer change is
                        // announced for it.
                        isCollectionChange = false;
                        break;
                    case NotifyCollectionChangedAction.Replace:
                    case NotifyCollectionChangedAction.Reset:
                        // Replace and Reset both rebuild the whole mirror from the model. Locks
                        // are taken in the order mirror lock, model SyncRoot, queue lock. Queued
                        // changes are discarded because the fresh snapshot already reflects them,
                        // and a single Reset notification follows.
                        ICollection modelCollection = m_ModelList as ICollection;
                        if (modelCollection != null)
                            Monitor.Enter(modelCollection.SyncRoot);

                        try
                        {
                            lock (m_ChangesLock)
                            {
                                ResetList();
                                m_Changes.Clear();
                            }
                        }
                        finally
                        {
                            if (modelCollection != null)
                                Monitor.Exit(modelCollection.SyncRoot);
                        }

                        changeNotification = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                        break;
                    default:
                        throw new ArgumentException("Unrecognized collection change operation.", nameof(info));
                }

                if (changeNotification != null)
                {
                    OnCollectionChanged(changeNotification);
                }

                // Notify change in indexer and Count properties
                OnPropertyChanged("Items[]");
                if (isCollectionChange)
                {
                    OnPropertyChanged("Count");
                }
            }
        }

        /// <summary>
        /// Returns the mirror lock, so code that locks SyncRoot blocks ProcessChange and every
        /// locked read here until it releases.
        /// </summary>
        public object SyncRoot
        {
            get { return m_MirrorLock; }
        }

        #region IList<V> Members

        public int IndexOf(V item)
        {
            lock (m_MirrorLock)
            {
                return m_MirrorList.IndexOf(item);
            }
        }

        public V this[int index]
        {
            get
            {
                lock (m_MirrorLock)
                {
                    return m_MirrorList[index];
                }
            }
        }

        public bool Contains(V item)
        {
            lock (m_MirrorLock)
            {
                return m_MirrorList.Contains(item);
            }
        }

        public void CopyTo(V[] array)
        {
            lock (m_MirrorLock)
            {
                m_MirrorList.CopyTo(array);
            }
        }

        public void CopyTo(V[] array, int arrayIndex)
        {
            lock (m_MirrorLock)
            {
                m_MirrorList.CopyTo(array, arrayIndex);
            }
        }
        #endregion

        #region ICollection<V> Members

        public int Count
        {
            get
            {
                lock (m_MirrorLock)
                {
                    return m_MirrorList.Count;
                }
            }
        }

        #endregion

        #region IEnumerable<T> Members
        /// <summary>
        /// The mirror lock is held from the first MoveNext until enumeration ends or the enumerator
        /// is disposed. Model changes arriving on other threads wait for the loop to finish.
        /// </summary>
        public IEnumerator<V> GetEnumerator()
        {
            lock (m_MirrorLock)
            {
                foreach (V item in m_MirrorList)
                {
                    yield return item;
                }
            }
        }
        #endregion

        #region Collection changed notification

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raised while the mirror lock is held. Handlers may still read this list on the same
        /// thread because Monitor locks are re-entrant.
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }
        #endregion

        #region IList<V> Members
        #region Not supported
        private void ThrowReadOnly()
        {
            throw new NotSupportedException("Collection is read-only.");
        }

        /// <summary>
        /// Setting through the interface indexer always refuses; reads go through the locked public
        /// indexer.
        /// </summary>
        V IList<V>.this[int index]
        {
            get { return this[index]; }
            set { ThrowReadOnly(); }
        }

        void IList<V>.Insert(int index, V item)
        {
            ThrowReadOnly();
        }

        /// <summary>
        /// Unlike the range methods, this passes a single model item and its index rather than a
        /// list of position entries.
        /// </summary>
        public void Insert(int index, M modelItem)
        {
            if (m_SubmitUndoItemsCollectionChanged == null)
                ThrowReadOnly();
            else
            {
                NotifyCollectionChangedEventArgs changeInfo = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, modelItem, index);
                m_SubmitUndoItemsCollectionChanged(changeInfo);
            }
        }

        void IList<V>.RemoveAt(int index)
        {
            if (m_SubmitUndoItemsCollectionChanged == null)
                ThrowReadOnly();
            else
            {
                // The conversor maps the view item back to its model item, so the change
                // description refers to model data.
                M item = m_MirrorItemConversor.GetModelItem(this[index], index);
                NotifyCollectionChangedEventArgs changeInfo = new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Remove, item, index);
                m_SubmitUndoItemsCollectionChanged(changeInfo);
            }
        }

        /// <summary>
        /// Marks the gathering form by putting newIndex in NewStartingIndex and int.MaxValue in
        /// OldStartingIndex.
        /// </summary>
        public void MoveMany(List<RangedListTransactionItem> items, int newIndex, bool isConverge = true)
        {
            if (m_SubmitUndoItemsCollectionChanged == null)
                ThrowReadOnly();
            else
            {
                NotifyCollectionChangedEventArgs changeInfo = new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Move, 
                    items, 
                    newIndex,
                    int.MaxValue);
                m_SubmitUndoItemsCollectionChanged(changeInfo);
            }
        }

        /// <summary>
        /// The index argument is fixed at 0 because each entry carries its own position.
        /// </summary>
        public void RemoveMany(List<RangedListTransactionItem> items)
        {
            if (m_SubmitUndoItemsCollectionChanged == null)
                ThrowReadOnly();
            else
            {
                NotifyCollectionChangedEventArgs changeInfo = new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Remove, 
                    items,
                    0);
                m_SubmitUndoItemsCollectionChanged(changeInfo);
            }
        }

        /// <summary>
        /// Same shape as RemoveMany but as an Add, matching what UndoRedoCollection replays through
        /// InsertMany.
        /// </summary>
        public void InsertMany(List<RangedListTransactionItem> items)
        {
            if (m_SubmitUndoItemsCollectionChanged == null)
                ThrowReadOnly();
            else
            {
                NotifyCollectionChangedEventArgs changeInfo = new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Add, 
                    items,
                    0);
                m_SubmitUndoItemsCollectionChanged(changeInfo);
            }
        }

        /// <summary>
        /// Moves the entire Object construct collection up or down in the
        /// Object sequence.
        /// </summary>
        public void MoveUpOrDown(List<RangedListTransactionItem> items, bool isMoveUp = true)
        {
            if (m_SubmitUndoItemsCollectionChanged == null)
                ThrowReadOnly();
            else
            {
                #region Insert the bool isMoveUp into index 0, this is hack to store it until they redo it
                // Changes the caller's list: the flag entry, with position -1, stays at index 0
                // after the call.
                items.Insert(0, new RangedListTransactionItem(-1, isMoveUp));
                // Both indices set to int.MaxValue mark the step form that ProcessChange and
                // UndoRedoCollection recognize.
                NotifyCollectionChangedEventArgs changeInfo = new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Move, items, Int32.MaxValue, Int32.MaxValue);
                m_SubmitUndoItemsCollectionChanged(changeInfo);
                #endregion
            }
        }

        void ICollection<V>.Add(V item)
        {
            ThrowReadOnly();
        }

        void ICollection<V>.Clear()
        {
            ThrowReadOnly();
        }

        /// <summary>
        /// True when no undo handler is set, which is the case where edits are refused.
        /// </summary>
        bool ICollection<V>.IsReadOnly
        {
            get { return m_SubmitUndoItemsCollectionChanged == null; }
        }

        /// <summary>
        /// Goes through the undo-aware RemoveAt, so it refuses when no submit delegate is set.
        /// </summary>
        bool ICollection<V>.Remove(V item)
        {
            int index = this.IndexOf(item);
            ((IList<V>)this).RemoveAt(index);
            return true;
        }
        #endregion
        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion

        #region IList Members
        #region Some implemented
        int IList.Add(object value)
        {
            ThrowReadOnly();
            return -1;
        }

        void IList.Clear()
        {
            ThrowReadOnly();
        }

        /// <summary>
        /// The non-generic members read under the mirror lock but refuse every edit, whether or not
        /// a submit delegate is set.
        /// </summary>
        bool IList.Contains(object value)
        {
            lock (m_MirrorLock)
            {
                return ((IList)m_MirrorList).Contains(value);
            }
        }

        int IList.IndexOf(object value)
        {
            lock (m_MirrorLock)
            {
                return ((IList)m_MirrorList).IndexOf(value);
            }
        }

        void IList.Insert(int index, object value)
        {
            ThrowReadOnly();
        }

        bool IList.IsFixedSize
        {
            get
            {
                return ((IList)m_MirrorList).IsFixedSize;
            }
        }

        bool IList.IsReadOnly
        {
            get
            {
                return m_SubmitUndoItemsCollectionChanged != null;
            }
        }

        void IList.Remove(object value)
        {
            ThrowReadOnly();
        }

        void IList.RemoveAt(int index)
        {
            ThrowReadOnly();
        }

        object IList.this[int index]
        {
            get
            {
                lock (m_MirrorLock)
                {
                    return ((IList)m_MirrorList)[index];
                }
            }
            set
            {
                ThrowReadOnly();
            }
        }
        #endregion

        #endregion

        #region ICollection Members

        void ICollection.CopyTo(Array array, int index)
        {
            lock (m_MirrorLock)
            {
                ((ICollection)m_MirrorList).CopyTo(array, index);
            }
        }

        /// <summary>
        /// Reports synchronized because reads here take the same mirror lock that SyncRoot returns.
        /// </summary>
        bool ICollection.IsSynchronized
        {
            get { return true; }
        }
        #endregion

        #region Data
        /// <summary>
        /// Read only when snapshotting and for its SyncRoot; its changes reach the mirror through
        /// its events.
        /// </summary>
        private IList<M> m_ModelList;
        /// <summary>
        /// Guarded by m_MirrorLock and exposed only through locked accessors.
        /// </summary>
        private List<V> m_MirrorList;
        private IMirrorListConversor<V, M> m_MirrorItemConversor;
        /// <summary>
        /// Pending changes for the queued path, guarded by m_ChangesLock and emptied by
        /// ProcessChanges or by a rebuild.
        /// </summary>
        private Queue<NotifyCollectionChangedEventArgs> m_Changes = new Queue<NotifyCollectionChangedEventArgs>();
        private object m_ChangesLock = new object();
        private object m_MirrorLock = new object();
        private SubmitUndoItemCollectionChangedDelegate m_SubmitUndoItemsCollectionChanged = null;
        #endregion
    }
}
