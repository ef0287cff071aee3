// Stand-in for the action description of the action plug-in host (AutoMate.Plugins): an action
// (one markup tag, e.g. AMIF) and the activities it offers. Its metadata (category, help id,
// licence component) is the ActionMetadataAttribute on the action class.

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AutoMate.PluginsFactory.UI;

namespace AutoMate.Plugins
{
    /// <summary>
    /// An action of the plug-in host: its markup tag, name and activities.
    /// </summary>
    public abstract class ActionInfo
    {
        #region Private Fields

        private readonly List<ActivityInfo> m_Activities = new List<ActivityInfo>();

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Creates an action with the given markup tag and display name.
        /// </summary>
        protected ActionInfo(string tag, string name)
        {
            Tag = tag;
            Name = name;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The markup tag of the action's steps (the element name, e.g. AMIF).
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// The display name of the action in the toolbox.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The activities of the action, in the order they were added.
        /// </summary>
        public ReadOnlyCollection<ActivityInfo> Activities
        {
            get { return m_Activities.AsReadOnly(); }
        }

        /// <summary>
        /// The activity a step of this action gets when its markup names no activity.
        /// </summary>
        public ActivityInfo DefaultActivity { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The action's metadata attribute; a Control action without help or licence id when the
        /// class carries none.
        /// </summary>
        public ActionMetadataAttribute GetMetadata()
        {
            ActionMetadataAttribute attribute = GetType().GetCustomAttributes(typeof(ActionMetadataAttribute), false)
                .FirstOrDefault() as ActionMetadataAttribute;
            return attribute ?? new ActionMetadataAttribute(ActionCategory.Control);
        }

        /// <summary>
        /// The activities in toolbox order.
        /// </summary>
        public IEnumerable<ActivityInfo> GetOrderedActivities()
        {
            return m_Activities.OrderBy(activity => activity.Order).ToList();
        }

        /// <summary>
        /// The activity with the given id (ignoring case), or null.
        /// </summary>
        public ActivityInfo FindActivity(string activityId)
        {
            return m_Activities.FirstOrDefault(
                activity => string.Equals(activity.Id, activityId, System.StringComparison.InvariantCultureIgnoreCase));
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Adds an activity to the action; the first default one becomes DefaultActivity.
        /// </summary>
        protected void AddActivity(ActivityInfo activity, bool isDefault = false)
        {
            activity.Action = this;
            activity.Order = m_Activities.Count;
            m_Activities.Add(activity);
            if (isDefault && DefaultActivity == null)
            {
                DefaultActivity = activity;
            }
        }

        #endregion
    }
}
