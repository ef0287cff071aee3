using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using AutoMate.TaskBuilder.Constructs;

// The program holds this collection of the constructs library's namespace itself, because it
// implements the program's own IRangedList.
namespace AutoMate.Constructs.Collections
{
    /// <summary>
    /// An observable collection that applies a batch of RangedListTransactionItem entries at once
    /// and announces the batch as one change whose single item is the list of entries, the form
    /// that MirrorList follows.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public class RangedModifyObservableCollection<T> : ObservableCollection<T>, IRangedList
    {
        #region Constructors
        /// <summary>
        /// Initializes a new, empty instance.
        /// </summary>
        public RangedModifyObservableCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance holding the given items, in order.
        /// </summary>
        public RangedModifyObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }
        #endregion

        #region IRangedList
        /// <summary>
        /// Inserts each entry's item at its index, lowest index first (each index is the item's
        /// final place); the change announces the entries in that order.
        /// </summary>
        public void InsertMany(List<RangedListTransactionItem> items)
        {
            CheckReentrancy();
            items = items.OrderBy(i => i.Index).ToList();
            foreach (RangedListTransactionItem item in items)
            {
                Items.Insert(item.Index, (T)item.Item);
            }
            RaiseBatch(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (object)items));
        }

        /// <summary>
        /// Removes the item at each entry's index, highest index first (each index is the item's
        /// place before the removal); the change announces the entries in that order.
        /// </summary>
        public void RemoveMany(List<RangedListTransactionItem> items)
        {
            CheckReentrancy();
            items = items.OrderByDescending(i => i.Index).ToList();
            foreach (RangedListTransactionItem item in items)
            {
                Items.RemoveAt(item.Index);
            }
            RaiseBatch(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, (object)items));
        }

        /// <summary>
        /// Moves the entries' items to newIndex. A converge move gathers the items, in list order,
        /// into one block inserted at newIndex; otherwise (the undo of a converge move to newIndex)
        /// that block is taken out and each item is put back at its entry's index.
        /// </summary>
        public void MoveMany(List<RangedListTransactionItem> items, int newIndex, bool isConverge = true)
        {
            CheckReentrancy();
            if (isConverge)
            {
                // The moved slots are held by a marker while the items are put in, so the other
                // indexes stay valid; the markers are dropped at the end.
                object marker = new object();
                List<object> slots = Items.Cast<object>().ToList();
                List<object> moved = new List<object>();
                foreach (RangedListTransactionItem item in items)
                {
                    moved.Add(slots[item.Index]);
                    slots[item.Index] = marker;
                }
                slots.InsertRange(newIndex, moved);
                Items.Clear();
                foreach (object slot in slots.Where(s => s != marker))
                {
                    Items.Add((T)slot);
                }
                RaiseBatch(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, (object)items, newIndex, Int32.MaxValue));
            }
            else
            {
                // The block a converge move to newIndex built starts below newIndex by the number
                // of items that stood above it; each item goes back to its index, lowest first.
                int blockIndex = newIndex - items.Count(i => i.Index < newIndex);
                items = items.OrderBy(i => i.Index).ToList();
                for (int i = 0; i < items.Count; i++)
                {
                    Items.RemoveAt(blockIndex);
                }
                foreach (RangedListTransactionItem item in items)
                {
                    Items.Insert(item.Index, (T)item.Item);
                }
                RaiseBatch(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, (object)items, newIndex, blockIndex));
            }
        }

        /// <summary>
        /// Moves each entry's item one place up, or down when isMoveUp is false; moving up is done
        /// lowest index first and moving down highest first.
        /// </summary>
        public void MoveUpOrDown(List<RangedListTransactionItem> items, bool isMoveUp = true)
        {
            CheckReentrancy();
            IEnumerable<RangedListTransactionItem> ordered = isMoveUp ? items.OrderBy(i => i.Index) : items.OrderByDescending(i => i.Index);
            foreach (RangedListTransactionItem item in ordered.ToList())
            {
                T moved = Items[item.Index];
                Items.RemoveAt(item.Index);
                Items.Insert(isMoveUp ? item.Index - 1 : item.Index + 1, moved);
            }
            // The listeners get the direction as the leading entry, as MirrorList.MoveUpOrDown
            // records it.
            List<RangedListTransactionItem> change = new List<RangedListTransactionItem>(items);
            change.Insert(0, new RangedListTransactionItem(-1, isMoveUp));
            RaiseBatch(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, (object)change, Int32.MaxValue, Int32.MaxValue));
        }
        #endregion

        #region Private Methods
        private void RaiseBatch(NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(e);
        }
        #endregion
    }
}
