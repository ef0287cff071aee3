// Stand-in for the core Loop action of the action plug-in host
// (AutoMate.Plugins.Core.Activities.Loop): a loop block over a range of numbers. Markup:
// <AMLOOP ACTIVITY="range" START="1" END="10" INCREMENT="1" RESULTVARIABLE="" />, <AMBREAK />
// and <AMLOOP ACTIVITY="end" />.

using System.Text;
using AutoMate.PluginsFactory.UI;

namespace AutoMate.Plugins.Core.Activities.Loop
{
    /// <summary>
    /// The Loop action (tag AMLOOP): Range, Break and End Loop.
    /// </summary>
    [ActionMetadata(ActionCategory.Control, LicenseId = "Core")]
    public class LoopAction : ActionInfo
    {
        /// <summary>
        /// Creates the action with its activities.
        /// </summary>
        public LoopAction() : base("AMLOOP", "Loop")
        {
            AddActivity(new LoopRangeActivity(), true);
            AddActivity(new BreakActivity());
            AddActivity(new LoopEndActivity());
        }
    }

    /// <summary>
    /// Runs the block once for each number of a range.
    /// </summary>
    [Activity(typeof(LoopAction), Type = ActivityType.For)]
    [ActivityMetadata(SupportedSuite = AppSuite.General)]
    public class LoopRangeActivity : ActivityInfo
    {
        /// <summary>
        /// Creates the activity.
        /// </summary>
        public LoopRangeActivity() : base("range", "Range")
        {
            AddParameter("START", "1");
            AddParameter("END", "10");
            AddParameter("INCREMENT", "1");
            AddParameter("RESULTVARIABLE", "");
            AddKeywords("for", "repeat", "iterate", "count");
        }

        /// <inheritdoc />
        protected override void Describe(AmlParam aml, StringBuilder builder)
        {
            builder.AppendFormat("Loop from \"{0}\" to \"{1}\" by \"{2}\"",
                Value(aml, "START"), Value(aml, "END"), Value(aml, "INCREMENT"));
            if (Value(aml, "RESULTVARIABLE").Length > 0)
            {
                builder.AppendFormat(" and put the current number into \"{0}\"", Value(aml, "RESULTVARIABLE"));
            }
        }
    }

    /// <summary>
    /// Leaves the innermost loop (stored as AMBREAK).
    /// </summary>
    [Activity(typeof(LoopAction))]
    [ActivityMetadata(SupportedSuite = AppSuite.General)]
    public class BreakActivity : ActivityInfo
    {
        /// <summary>
        /// Creates the activity.
        /// </summary>
        public BreakActivity() : base("ambreak", "Break")
        {
            SetMarkupTag("AMBREAK");
            AddKeywords("exit", "leave");
        }

        /// <inheritdoc />
        protected override void Describe(AmlParam aml, StringBuilder builder)
        {
            builder.Append("Break out of the loop");
        }
    }

    /// <summary>
    /// Ends a loop block.
    /// </summary>
    [Activity(typeof(LoopAction))]
    [ActivityMetadata(SupportedSuite = AppSuite.General)]
    public class LoopEndActivity : ActivityInfo
    {
        /// <summary>
        /// Creates the activity.
        /// </summary>
        public LoopEndActivity() : base("end", "End Loop")
        {
        }

        /// <inheritdoc />
        protected override void Describe(AmlParam aml, StringBuilder builder)
        {
            builder.Append("End Loop");
        }
    }
}
