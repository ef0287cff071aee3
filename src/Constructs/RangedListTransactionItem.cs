namespace AutoMate.TaskBuilder.Constructs
{
    /// <summary>
    /// One entry of a batch operation on an IRangedList: the index the item stands at (or goes to)
    /// and the item itself. A leading entry with index -1 carries the direction of a move up or
    /// down as a bool in Item.
    /// </summary>
    public class RangedListTransactionItem
    {
        #region Constructors
        public RangedListTransactionItem(int index, object item)
        {
            Index = index;
            Item = item;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The index of the item in the list.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// The item, or the move direction for the leading entry of a move up or down.
        /// </summary>
        public object Item { get; private set; }
        #endregion
    }
}
