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
                // The static string.Equals accepts a null Comment on the model. A null value
                // compares unequal to a non-null comment.
                if (!string.Equals(this.CommentStepModel.Comment, value))
                {
                    Model.SendPropertyEdited(Function, "Comment", value);
                }
            }
        }

        #endregion
    }
}
