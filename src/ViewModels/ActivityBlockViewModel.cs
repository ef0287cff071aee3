/*
 * Wraps an expandable activity block step for the view, reading its expansion state from the block
 * model and changing it only by sending an edit through the model. When the base class sees an
 * "IsExpanded" change, it calls NotifyChildBlockExpansionChanged, which raises the
 * collapsed-ancestor notification and then passes it to each direct child.
 */
namespace AutoMate.TaskBuilder.ViewModels
{
    public class ActivityBlockViewModel : ActivityViewModel
    {
        public ActivityBlockViewModel(FunctionViewModel function, StepModelBase model)
            : base(function, model)
        {
        }

        #region Overrides

        public override void NotifyChildBlockExpansionChanged()
        {
            base.NotifyChildBlockExpansionChanged();

            foreach (StepViewModelBase childStep in Function.StepsList)
            {
                // Matching on ParentStep picks only direct children, and child blocks repeat this
                // loop for their own children.
                if (childStep.Model.ParentStep == Model)
                {
                    childStep.NotifyChildBlockExpansionChanged();
                }
            }
        }

        #endregion

        #region Public Properties

        public ActivityBlockModel ActivityBlockModel
        {
            get { return this.Model as ActivityBlockModel; }
        }

        public bool IsExpanded
        {
            get
            {
                return this.ActivityBlockModel.IsExpanded;
            }
            set
            {
                if (this.ActivityBlockModel.IsExpanded != value)
                {
                    Model.SendPropertyEdited(Function, "IsExpanded", value);
                    Function.RefreshStepsCollectionView();
                }
            }
        }

        #endregion
    }
}
