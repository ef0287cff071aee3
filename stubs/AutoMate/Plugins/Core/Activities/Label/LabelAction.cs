// Stand-in for the core Label action of the action plug-in host
// (AutoMate.Plugins.Core.Activities.Label): a named place in a task that steps can jump to.
// Markup: <AMLABEL LABELNAME="start" />.

using System.Text;
using AutoMate.PluginsFactory.UI;

namespace AutoMate.Plugins.Core.Activities.Label
{
    /// <summary>
    /// The Label action (tag AMLABEL).
    /// </summary>
    [ActionMetadata(ActionCategory.Control, LicenseId = "Core")]
    public class LabelAction : ActionInfo
    {
        /// <summary>
        /// Creates the action with its activity.
        /// </summary>
        public LabelAction() : base("AMLABEL", "Label")
        {
            AddActivity(new LabelActivity(), true);
        }
    }

    /// <summary>
    /// Marks a place in the task under a name.
    /// </summary>
    [Activity(typeof(LabelAction))]
    [ActivityMetadata(SupportedSuite = AppSuite.General)]
    public class LabelActivity : ActivityInfo
    {
        /// <summary>
        /// Creates the activity.
        /// </summary>
        public LabelActivity() : base("label", "Label")
        {
            AddParameter("LABELNAME", "Label1");
            AddKeywords("goto", "jump", "bookmark");
        }

        /// <inheritdoc />
        protected override void Describe(AmlParam aml, StringBuilder builder)
        {
            builder.AppendFormat("Label \"{0}\"", Value(aml, "LABELNAME"));
        }
    }
}
