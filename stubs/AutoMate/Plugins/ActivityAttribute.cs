// Stand-in for the activity attribute of the action plug-in host (AutoMate.Plugins): put on an
// activity class, it names the action the activity belongs to, the kind of step it makes and the
// data binder that reads its parameters. The task builder reads it by reflection.

using System;

namespace AutoMate.Plugins
{
    /// <summary>
    /// Marks a class as an activity of an action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        /// <summary>
        /// Marks an activity of the given action type.
        /// </summary>
        public ActivityAttribute(Type belongsTo)
        {
            BelongsTo = belongsTo;
            Type = ActivityType.Command;
        }

        /// <summary>
        /// The type of the action (an <see cref="ActionInfo"/>) the activity belongs to.
        /// </summary>
        public Type BelongsTo { get; private set; }

        /// <summary>
        /// The kind of step the activity makes: a plain command, or a step that opens a loop or
        /// condition block.
        /// </summary>
        public ActivityType Type { get; set; }

        /// <summary>
        /// The data binder type that loads the activity's parameters; null for the generic one.
        /// </summary>
        public Type BinderType { get; set; }
    }
}
