// Stand-in for the core Select Case action of the action plug-in host
// (AutoMate.Plugins.Core.Activities.Select): a choice between cases. Markup:
// <AMSELECTCASE ACTIVITY="select" EXPRESSION="%x%" />, <AMCASE VALUE="1" />,
// <AMCASE ACTIVITY="endcase" /> and <AMSELECTCASE ACTIVITY="end" />.

using System.Text;
using AutoMate.PluginsFactory.UI;

namespace AutoMate.Plugins.Core.Activities.Select
{
    /// <summary>
    /// The Select Case action (tag AMSELECTCASE): Select, Case, End Case and End Select.
    /// </summary>
    [ActionMetadata(ActionCategory.Control, LicenseId = "Core")]
    public class SelectAction : ActionInfo
    {
        /// <summary>
        /// Creates the action with its activities.
        /// </summary>
        public SelectAction() : base("AMSELECTCASE", "Select Case")
        {
            AddActivity(new SelectActivity(), true);
            AddActivity(new CaseActivity());
            AddActivity(new CaseEndActivity());
            AddActivity(new SelectEndActivity());
        }
    }

    /// <summary>
    /// Starts a choice on the value of an expression.
    /// </summary>
    [Activity(typeof(SelectAction))]
    [ActivityMetadata(SupportedSuite = AppSuite.General)]
    public class SelectActivity : ActivityInfo
    {
        /// <summary>
        /// Creates the activity.
        /// </summary>
        public SelectActivity() : base("select", "Select Case")
        {
            AddParameter("EXPRESSION", "");
            AddKeywords("switch", "choose");
        }

        /// <inheritdoc />
        protected override void Describe(AmlParam aml, StringBuilder builder)
        {
            builder.AppendFormat("Select case \"{0}\"", Value(aml, "EXPRESSION"));
        }
    }

    /// <summary>
    /// Starts the steps run when the selected value matches (stored as AMCASE).
    /// </summary>
    [Activity(typeof(SelectAction))]
    [ActivityMetadata(SupportedSuite = AppSuite.General)]
    public class CaseActivity : ActivityInfo
    {
        /// <summary>
        /// Creates the activity.
        /// </summary>
        public CaseActivity() : base("amcase", "Case")
        {
            SetMarkupTag("AMCASE");
            AddParameter("VALUE", "");
        }

        /// <inheritdoc />
        protected override void Describe(AmlParam aml, StringBuilder builder)
        {
            builder.AppendFormat("Case \"{0}\"", Value(aml, "VALUE"));
        }
    }

    /// <summary>
    /// Ends a case (stored as AMCASE with the id endcase).
    /// </summary>
    [Activity(typeof(SelectAction))]
    [ActivityMetadata(SupportedSuite = AppSuite.General)]
    public class CaseEndActivity : ActivityInfo
    {
        /// <summary>
        /// Creates the activity.
        /// </summary>
        public CaseEndActivity() : base("endcase", "End Case")
        {
            SetMarkupTag("AMCASE");
        }

        /// <inheritdoc />
        protected override void Describe(AmlParam aml, StringBuilder builder)
        {
            builder.Append("End Case");
        }
    }

    /// <summary>
    /// Ends a Select Case block.
    /// </summary>
    [Activity(typeof(SelectAction))]
    [ActivityMetadata(SupportedSuite = AppSuite.General)]
    public class SelectEndActivity : ActivityInfo
    {
        /// <summary>
        /// Creates the activity.
        /// </summary>
        public SelectEndActivity() : base("end", "End Select")
        {
        }

        /// <inheritdoc />
        protected override void Describe(AmlParam aml, StringBuilder builder)
        {
            builder.Append("End Select");
        }
    }
}
