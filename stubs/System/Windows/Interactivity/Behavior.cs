// Stand-in for the behaviours of System.Windows.Interactivity (the Blend SDK library):
// Behavior and Behavior<T>, Freezable objects that attach to one element (AssociatedObject)
// through Interaction.Behaviors and get OnAttached / OnDetaching calls. Being Freezables in a
// collection set on the element, their bindings see the element's DataContext.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A behaviour attached to one element.
    /// </summary>
    public abstract class Behavior : Animatable
    {
        #region Fields

        private readonly Type m_AssociatedType;
        private DependencyObject m_AssociatedObject;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a behaviour that attaches to elements of a type.
        /// </summary>
        internal Behavior(Type associatedType)
        {
            m_AssociatedType = associatedType;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the element the behaviour is attached to, or null.
        /// </summary>
        protected DependencyObject AssociatedObject
        {
            get { return m_AssociatedObject; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Attaches the behaviour to an element and calls <see cref="OnAttached"/>.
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
                throw new InvalidOperationException("The behavior is already attached to another element.");
            }
            if (dependencyObject != null && !m_AssociatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException(string.Format("{0} can only be attached to a {1}.", this.GetType().Name, m_AssociatedType.Name));
            }
            this.WritePreamble();
            m_AssociatedObject = dependencyObject;
            this.WritePostscript();
            this.OnAttached();
        }

        /// <summary>
        /// Calls <see cref="OnDetaching"/> and detaches the behaviour from its element.
        /// </summary>
        public void Detach()
        {
            this.OnDetaching();
            this.WritePreamble();
            m_AssociatedObject = null;
            this.WritePostscript();
        }

        /// <summary>
        /// Called after the behaviour is attached; hook the element's events here.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the behaviour is detached; unhook the element's events here.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }

        /// <inheritdoc/>
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(this.GetType());
        }

        #endregion
    }

    /// <summary>
    /// A behaviour attached to an element of type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The type of element.</typeparam>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        /// <summary>
        /// Creates the behaviour.
        /// </summary>
        protected Behavior()
            : base(typeof(T))
        {
        }

        /// <summary>
        /// Gets the element the behaviour is attached to, or null.
        /// </summary>
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
