namespace AutoMate.TaskBuilder.ViewModels
{
    public class CommentViewModel : StepViewModelBase
    {
        public CommentViewModel(FunctionViewModel function, StepModelBase model)
            : base(function, model)
        {
        }

        #region Public Properties

        public CommentStepModel CommentStepModel
        {
            get { return this.Model as CommentStepModel; }
        }

        public string Comment
        {
            get { return this.CommentStepModel.Comment; }
            set
            {
                // Equals is called on the current comment, so a null Comment on the model throws
                // here. A null value only compares unequal.
                if (!this.CommentStepModel.Comment.Equals(value))
                {
                    Model.SendPropertyEdited(Function, "Comment", value);
                }
            }
        }

        #endregion
    }
}
