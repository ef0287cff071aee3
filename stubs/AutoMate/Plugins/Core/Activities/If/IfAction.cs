// Stand-in for the core If action of the action plug-in host
// (AutoMate.Plugins.Core.Activities.If): a condition block. Markup: <AMIF ACTIVITY="expression"
// EXPRESSION="%x% = 1" />, then <AMELSE /> and <AMIF ACTIVITY="end" />.

using System.Text;
using AutoMate.PluginsFactory.UI;

namespace AutoMate.Plugins.Core.Activities.If
{
    /// <summary>
    /// The If action (tag AMIF): If, Else and End If.
    /// </summary>
    [ActionMetadata(ActionCategory.Control, LicenseId = "Core")]
    public class IfAction : ActionInfo
    {
        /// <summary>
        /// Creates the action with its activities.
        /// </summary>
        public IfAction() : base("AMIF", "If")
        {
            AddActivity(new IfExpressionActivity(), true);
            AddActivity(new ElseActivity());
            AddActivity(new IfEndActivity());
        }
    }

    /// <summary>
    /// Runs the block when an expression is true.
    /// </summary>
    [Activity(typeof(IfAction), Type = ActivityType.If)]
    [ActivityMetadata(SupportedSuite = AppSuite.General)]
    public class IfExpressionActivity : ActivityInfo
    {
        /// <summary>
        /// Creates the activity.
        /// </summary>
        public IfExpressionActivity() : base("expression", "If Expression")
        {
            AddParameter("EXPRESSION", "");
            AddKeywords("condition", "compare", "when");
        }

        /// <inheritdoc />
        protected override void Describe(AmlParam aml, StringBuilder builder)
        {
            builder.AppendFormat("If \"{0}\" is true", Value(aml, "EXPRESSION"));
        }
    }

    /// <summary>
    /// Starts the part of an If block run when the condition is false (stored as AMELSE).
    /// </summary>
    [Activity(typeof(IfAction))]
    [ActivityMetadata(SupportedSuite = AppSuite.General)]
    public class ElseActivity : ActivityInfo
    {
        /// <summary>
        /// Creates the activity.
        /// </summary>
        public ElseActivity() : base("amelse", "Else")
        {
            SetMarkupTag("AMELSE");
            AddKeywords("otherwise");
        }

        /// <inheritdoc />
        protected override void Describe(AmlParam aml, StringBuilder builder)
        {
            builder.Append("Else");
        }
    }

    /// <summary>
    /// Ends an If block.
    /// </summary>
    [Activity(typeof(IfAction))]
    [ActivityMetadata(SupportedSuite = AppSuite.General)]
    public class IfEndActivity : ActivityInfo
    {
        /// <summary>
        /// Creates the activity.
        /// </summary>
        public IfEndActivity() : base("end", "End If")
        {
        }

        /// <inheritdoc />
        protected override void Describe(AmlParam aml, StringBuilder builder)
        {
            builder.Append("End If");
        }
    }
}
