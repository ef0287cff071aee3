// Stand-in for the plug-in factory of the action plug-in host (AutoMate.PluginsFactory.UI): it
// serves the core activities (label, if/else/end if, loop/break/end loop, select case/case/end
// case/end select, create variable, array and dataset) to the task builder: their tags, their
// descriptions with presentations, and ShowForm, the editor of a step.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using AutoMate.ActionPlugin;
using AutoMate.Plugins;
using AutoMate.Plugins.Core.Activities.Array;
using AutoMate.Plugins.Core.Activities.Dataset;
using AutoMate.Plugins.Core.Activities.If;
using AutoMate.Plugins.Core.Activities.Label;
using AutoMate.Plugins.Core.Activities.Loop;
using AutoMate.Plugins.Core.Activities.Select;
using AutoMate.Plugins.Core.Activities.Variable;
using AutoMate.Plugins.UI;
using AutoMate.Plugins.UI.WPF.Dialogs;

namespace AutoMate.PluginsFactory.UI
{
    /// <summary>
    /// Serves the actions and opens the activity editors.
    /// </summary>
    public class PluginsFactoryUI
    {
        #region Private Fields

        private readonly List<ActionInfo> m_Actions = new List<ActionInfo>();
        private readonly Dictionary<ActionInfo, ActionPresentation> m_Presentations = new Dictionary<ActionInfo, ActionPresentation>();

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Loads the core actions.
        /// </summary>
        public PluginsFactoryUI()
        {
            m_Actions.Add(new LabelAction());
            m_Actions.Add(new IfAction());
            m_Actions.Add(new LoopAction());
            m_Actions.Add(new SelectAction());
            m_Actions.Add(new VariableAction());
            m_Actions.Add(new ArrayAction());
            m_Actions.Add(new DatasetAction());
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The tags of all actions, comma separated.
        /// </summary>
        public string ActionTags
        {
            get { return string.Join(",", m_Actions.Select(action => action.Tag)); }
        }

        /// <summary>
        /// The host program the editors call back into (the task builder's workspace while a
        /// window is open, null after).
        /// </summary>
        public IActionUICallback pCallbackGUI { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The action with the tag (ignoring case) and its presentation; null for an unknown tag.
        /// The same instances are returned on every call.
        /// </summary>
        public Tuple<ActionInfo, ActionPresentation> GetActionData(string actionTag)
        {
            ActionInfo action = m_Actions.FirstOrDefault(
                a => string.Equals(a.Tag, actionTag?.Trim(), StringComparison.InvariantCultureIgnoreCase));
            if (action == null)
            {
                return null;
            }
            return Tuple.Create(action, GetPresentation(action));
        }

        /// <summary>
        /// The activity a step's markup names: by its tag (an action's, or the own tag of Else,
        /// Case or Break) and its ACTIVITY id; null when none matches.
        /// </summary>
        public ActivityInfo FindActivity(AmlParam aml)
        {
            foreach (ActionInfo action in m_Actions)
            {
                if (string.Equals(action.Tag, aml.ActionTag, StringComparison.InvariantCultureIgnoreCase))
                {
                    return string.IsNullOrEmpty(aml.ActivityId) ? action.DefaultActivity : action.FindActivity(aml.ActivityId);
                }

                foreach (ActivityInfo activity in action.Activities)
                {
                    if (!string.Equals(activity.MarkupTag, action.Tag, StringComparison.InvariantCultureIgnoreCase)
                        && string.Equals(activity.MarkupTag, aml.ActionTag, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // An activity with a tag of its own: its markup carries no id, or the id of
                        // another activity of the same action (e.g. the end of a case).
                        ActivityInfo named = string.IsNullOrEmpty(aml.ActivityId) ? null : action.FindActivity(aml.ActivityId);
                        return named ?? activity;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the editor of the step given by its markup, owned by the given window. On OK,
        /// returns true with the edited parameters and the enabled state the user chose; on
        /// cancel, or for markup of no known activity, returns false.
        /// </summary>
        public bool ShowForm(IntPtr parentHandle, string amlMarkup, bool isEnabled, out AmlParam aml, out bool enabled)
        {
            aml = null;
            enabled = isEnabled;

            AmlParam source = AmPluginComponent.CreateParam(amlMarkup);
            ActivityInfo activity = FindActivity(source);
            if (activity == null)
            {
                return false;
            }
            source.ApplyActivityConstraints(activity);

            ActivityEditorPanel editor = (ActivityEditorPanel)Activator.CreateInstance(GetPresentation(activity.Action).GetEditor(activity));
            editor.Load(source, isEnabled);

            PresentationWindow window = new PresentationWindow(editor)
            {
                Title = string.Format("{0}: {1}", activity.Action.Name, activity.Label),
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize
            };
            if (parentHandle != IntPtr.Zero)
            {
                new WindowInteropHelper(window).Owner = parentHandle;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            if (window.ShowDialog() == true)
            {
                aml = editor.GetResult();
                enabled = editor.IsStepEnabled;
                return true;
            }
            return false;
        }

        #endregion

        #region Private Methods

        private ActionPresentation GetPresentation(ActionInfo action)
        {
            ActionPresentation presentation;
            if (!m_Presentations.TryGetValue(action, out presentation))
            {
                presentation = new ActionPresentation(action, SystemIcons.Application);
                m_Presentations.Add(action, presentation);
            }
            return presentation;
        }

        #endregion
    }
}
