// Stand-in for the observable collection of the AutoMate.Constructs.Collections library that can
// be built from a range of items.

using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AutoMate.Constructs.Collections
{
    /// <summary>
    /// An observable collection that can start with a range of items.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public class RangedModifyObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Initializes a new, empty instance.
        /// </summary>
        public RangedModifyObservableCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance holding the given items, in order.
        /// </summary>
        /// <param name="items">The items.</param>
        public RangedModifyObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }
    }
}
