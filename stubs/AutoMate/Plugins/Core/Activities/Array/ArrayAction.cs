// Stand-in for the core Array action of the action plug-in host
// (AutoMate.Plugins.Core.Activities.Array). Markup:
// <AMARRAY ACTIVITY="create" NAME="list" ROWS="10" COLUMNS="0" DEPTH="0" />.

using System.Text;
using AutoMate.PluginsFactory.UI;

namespace AutoMate.Plugins.Core.Activities.Array
{
    /// <summary>
    /// The Array action (tag AMARRAY).
    /// </summary>
    [ActionMetadata(ActionCategory.Control, LicenseId = "Core")]
    public class ArrayAction : ActionInfo
    {
        /// <summary>
        /// Creates the action with its activity.
        /// </summary>
        public ArrayAction() : base("AMARRAY", "Array")
        {
            AddActivity(new CreateArrayActivity(), true);
        }
    }

    /// <summary>
    /// Creates an array of up to three dimensions (rows, columns, depth).
    /// </summary>
    [Activity(typeof(ArrayAction))]
    [ActivityMetadata(SupportedSuite = AppSuite.General)]
    public class CreateArrayActivity : ActivityInfo
    {
        /// <summary>
        /// Creates the activity.
        /// </summary>
        public CreateArrayActivity() : base("create", "Create Array")
        {
            AddParameter("NAME", "array1");
            AddParameter("ROWS", "10");
            AddParameter("COLUMNS", "0");
            AddParameter("DEPTH", "0");
            AddKeywords("list", "dimension");
        }

        /// <inheritdoc />
        protected override void Describe(AmlParam aml, StringBuilder builder)
        {
            builder.AppendFormat("Create array \"{0}\" with \"{1}\" rows", Value(aml, "NAME"), Value(aml, "ROWS"));
            string columns = Value(aml, "COLUMNS");
            if (columns.Length > 0 && columns != "0")
            {
                builder.AppendFormat(", \"{0}\" columns", columns);
            }
            string depth = Value(aml, "DEPTH");
            if (depth.Length > 0 && depth != "0")
            {
                builder.AppendFormat(", depth \"{0}\"", depth);
            }
        }
    }
}
