/*
 * Wraps a named, expandable region step for the view, reading its name and expansion state from
 * the region model and changing them only by sending edits through the model. On an expansion
 * change, it passes the collapsed-ancestor notification down through the function's step list,
 * like the activity block does.
 */
namespace AutoMate.TaskBuilder.ViewModels
{
    public class RegionViewModel : StepViewModelBase
    {
        public RegionViewModel(FunctionViewModel function, StepModelBase model)
            : base(function, model)
        {
        }

        #region Overrides

        public override void NotifyChildBlockExpansionChanged()
        {
            base.NotifyChildBlockExpansionChanged();

            foreach (StepViewModelBase childStep in Function.StepsList)
            {
                // Only direct children match here, and nested blocks among them repeat the walk
                // for their own children.
                if (childStep.Model.ParentStep == Model)
                {
                    childStep.NotifyChildBlockExpansionChanged();
                }
            }
        }

        #endregion

        #region Public Properties

        public RegionStepModel RegionStepModel
        {
            get { return this.Model as RegionStepModel; }
        }

        public bool IsExpanded
        {
            get { return this.RegionStepModel.IsExpanded; }
            set
            {
                if (this.RegionStepModel.IsExpanded != value)
                {
                    // The edit is sent through the model rather than assigned, and the steps view
                    // is refreshed after it.
                    Model.SendPropertyEdited(Function, "IsExpanded", value);
                    Function.RefreshStepsCollectionView();
                }
            }
        }

        public string RegionName
        {
            get { return this.RegionStepModel.RegionName; }
            set
            {
                // A null RegionName on the model is handled by the static string comparison.
                if (!string.Equals(this.RegionStepModel.RegionName, value))
                {
                    Model.SendPropertyEdited(Function, "RegionName", value);
                }
            }
        }

        #endregion
    }
}
