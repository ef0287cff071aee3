// Stand-in for the presentation attribute of the action plug-in host (AutoMate.Plugins.UI): put
// on an activity editor class, it names the activity class the editor presents.

using System;

namespace AutoMate.Plugins.UI
{
    /// <summary>
    /// Marks a class as the editor of an activity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityPresentationAttribute : Attribute
    {
        /// <summary>
        /// Marks the editor of the given activity type.
        /// </summary>
        public ActivityPresentationAttribute(Type presents)
        {
            Presents = presents;
        }

        /// <summary>
        /// The activity type (an <see cref="ActivityInfo"/>) the editor presents.
        /// </summary>
        public Type Presents { get; private set; }
    }
}
