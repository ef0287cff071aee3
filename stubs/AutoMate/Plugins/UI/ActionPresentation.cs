// Stand-in for the action presentation of the action plug-in host (AutoMate.Plugins.UI): the
// toolbox icon of an action and the editor type of each of its activities (the classes that
// carry an ActivityPresentationAttribute naming the activity).

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace AutoMate.Plugins.UI
{
    /// <summary>
    /// The icon and activity editors of an action.
    /// </summary>
    public class ActionPresentation
    {
        #region Private Fields

        private readonly Dictionary<Type, Type> m_Editors = new Dictionary<Type, Type>();

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Finds, in the host's assembly, the editors of the action's activities.
        /// </summary>
        public ActionPresentation(ActionInfo action, Icon icon)
        {
            ActionIconCombo = icon;

            HashSet<Type> activityTypes = new HashSet<Type>(action.Activities.Select(activity => activity.GetType()));
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                ActivityPresentationAttribute attribute = type.GetCustomAttribute<ActivityPresentationAttribute>(false);
                if (attribute != null && activityTypes.Contains(attribute.Presents) && !m_Editors.ContainsKey(attribute.Presents))
                {
                    m_Editors.Add(attribute.Presents, type);
                }
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The action's icon, with its small and large images.
        /// </summary>
        public Icon ActionIconCombo { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The editor type of the activity: its own, or the plain parameter editor.
        /// </summary>
        public Type GetEditor(ActivityInfo activity)
        {
            Type editor;
            if (activity != null && m_Editors.TryGetValue(activity.GetType(), out editor))
            {
                return editor;
            }
            return typeof(ActivityEditorPanel);
        }

        #endregion
    }
}
