// Stand-in for the core Dataset action of the action plug-in host
// (AutoMate.Plugins.Core.Activities.Dataset). Markup:
// <AMDATASET ACTIVITY="create" DATASET="table" COLUMNS="A,B" />.

using System.Text;
using AutoMate.PluginsFactory.UI;

namespace AutoMate.Plugins.Core.Activities.Dataset
{
    /// <summary>
    /// The Dataset action (tag AMDATASET).
    /// </summary>
    [ActionMetadata(ActionCategory.Control, LicenseId = "Core")]
    public class DatasetAction : ActionInfo
    {
        /// <summary>
        /// Creates the action with its activity.
        /// </summary>
        public DatasetAction() : base("AMDATASET", "Dataset")
        {
            AddActivity(new CreateDatasetActivity(), true);
        }
    }

    /// <summary>
    /// Creates a dataset (a table) with the given columns.
    /// </summary>
    [Activity(typeof(DatasetAction))]
    [ActivityMetadata(SupportedSuite = AppSuite.General)]
    public class CreateDatasetActivity : ActivityInfo
    {
        /// <summary>
        /// Creates the activity.
        /// </summary>
        public CreateDatasetActivity() : base("create", "Create Dataset")
        {
            AddParameter("DATASET", "dataset1");
            AddParameter("COLUMNS", "");
            AddKeywords("table", "rows", "columns");
        }

        /// <inheritdoc />
        protected override void Describe(AmlParam aml, StringBuilder builder)
        {
            builder.AppendFormat("Create dataset \"{0}\"", Value(aml, "DATASET"));
            if (Value(aml, "COLUMNS").Length > 0)
            {
                builder.AppendFormat(" with columns \"{0}\"", Value(aml, "COLUMNS"));
            }
        }
    }
}
