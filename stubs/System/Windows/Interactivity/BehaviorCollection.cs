// Stand-in for the behaviour collection of System.Windows.Interactivity: the behaviours of one
// element; adding one attaches it to the element, removing it detaches it.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// The behaviours attached to one element.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        #region Fields

        private readonly List<Behavior> m_Attached = new List<Behavior>();
        private DependencyObject m_AssociatedObject;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += this.OnCollectionChanged;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Attaches the collection, and each behaviour in it, to an element.
        /// </summary>
        /// <param name="dependencyObject">The element.</param>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == m_AssociatedObject)
            {
                return;
            }
            if (m_AssociatedObject != null)
            {
                throw new InvalidOperationException("The collection is already attached to another element.");
            }
            m_AssociatedObject = dependencyObject;
            this.Synchronize();
        }

        /// <summary>
        /// Detaches each behaviour and the collection from its element.
        /// </summary>
        public void Detach()
        {
            foreach (Behavior behavior in m_Attached)
            {
                behavior.Detach();
            }
            m_Attached.Clear();
            m_AssociatedObject = null;
        }

        /// <inheritdoc/>
        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.Synchronize();
        }

        /// <summary>
        /// Detaches removed behaviours and attaches new ones.
        /// </summary>
        private void Synchronize()
        {
            foreach (Behavior removed in m_Attached.Where(b => !this.Contains(b)).ToList())
            {
                removed.Detach();
                m_Attached.Remove(removed);
            }
            if (m_AssociatedObject == null)
            {
                return;
            }
            foreach (Behavior added in this.Where(b => !m_Attached.Contains(b)).ToList())
            {
                m_Attached.Add(added);
                added.Attach(m_AssociatedObject);
            }
        }

        #endregion
    }
}
