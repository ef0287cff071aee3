// Stand-in for the core Variable action of the action plug-in host
// (AutoMate.Plugins.Core.Activities.Variable). Markup:
// <AMVARIABLE ACTIVITY="create" NAME="x" VALUE="1" DESCRIPTION="" PRIVATE="False" />.

using System.Text;
using AutoMate.PluginsFactory.UI;

namespace AutoMate.Plugins.Core.Activities.Variable
{
    /// <summary>
    /// The Variable action (tag AMVARIABLE).
    /// </summary>
    [ActionMetadata(ActionCategory.Control, LicenseId = "Core")]
    public class VariableAction : ActionInfo
    {
        /// <summary>
        /// Creates the action with its activity.
        /// </summary>
        public VariableAction() : base("AMVARIABLE", "Variable")
        {
            AddActivity(new CreateVariableActivity(), true);
        }
    }

    /// <summary>
    /// Creates a variable with an initial value.
    /// </summary>
    [Activity(typeof(VariableAction))]
    [ActivityMetadata(SupportedSuite = AppSuite.General)]
    public class CreateVariableActivity : ActivityInfo
    {
        /// <summary>
        /// Creates the activity.
        /// </summary>
        public CreateVariableActivity() : base("create", "Create Variable")
        {
            AddParameter("NAME", "var1");
            AddParameter("VALUE", "");
            AddParameter("DESCRIPTION", "");
            AddParameter("PRIVATE", "False");
            AddKeywords("declare", "new", "set");
        }

        /// <inheritdoc />
        protected override void Describe(AmlParam aml, StringBuilder builder)
        {
            builder.AppendFormat("Create variable \"{0}\" with initial value \"{1}\"", Value(aml, "NAME"), Value(aml, "VALUE"));
            if (aml != null && aml.GetBoolean("PRIVATE"))
            {
                builder.Append(" (private)");
            }
        }
    }
}
