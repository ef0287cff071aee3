using System.Collections;
using System.Collections.Generic;

namespace AutoMate.TaskBuilder.Constructs
{
    /// <summary>
    /// An IList with batch operations. Each operation takes a list of RangedListTransactionItem
    /// entries instead of acting one item at a time.
    /// </summary>
    public interface IRangedList : IList
    {
        /// <summary>
        /// Move multiple items to a new index in a fast way.
        /// </summary>
        /// <param name="items">The collection to move</param>
        /// <param name="newIndex">The index where items will be moved to</param>
        void MoveMany(List<RangedListTransactionItem> items, int newIndex, bool isConverge = true);

        /// <summary>
        /// Removes multiple items in a fast way.
        /// </summary>
        /// <param name="items">The collection containing the items to delete</param>
        void RemoveMany(List<RangedListTransactionItem> items);

        /// <summary>
        /// Inserts multiple items in a fast way.
        /// </summary>
        /// <param name="items">The list of items to insert</param>
        void InsertMany(List<RangedListTransactionItem> items);

        /// <summary>
        /// Moves the given items up, or down when isMoveUp is false.
        /// </summary>
        void MoveUpOrDown(List<RangedListTransactionItem> items, bool isMoveUp = true);
    }
}
