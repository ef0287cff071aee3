// Stand-in for the Interaction class of System.Windows.Interactivity: the attached
// Interaction.Behaviors collection that markup fills with behaviours, e.g.
// <i:Interaction.Behaviors><b:SomeBehavior/></i:Interaction.Behaviors>.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// Attached behaviour collections.
    /// </summary>
    public static class Interaction
    {
        /// <summary>
        /// The attached property holding an element's behaviours (read through GetBehaviors).
        /// </summary>
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(null, OnBehaviorsChanged));

        /// <summary>
        /// Gets the behaviours of an element, creating the collection on first use.
        /// </summary>
        /// <param name="obj">The element.</param>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        private static void OnBehaviorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldBehaviors = e.OldValue as BehaviorCollection;
            var newBehaviors = e.NewValue as BehaviorCollection;
            if (oldBehaviors == newBehaviors)
            {
                return;
            }
            if (oldBehaviors != null)
            {
                oldBehaviors.Detach();
            }
            if (newBehaviors != null)
            {
                newBehaviors.Attach(d);
            }
        }
    }
}
