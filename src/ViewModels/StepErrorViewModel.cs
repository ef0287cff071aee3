namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// Wraps one validation error so it can be listed as a collection item next to a step.
    /// </summary>
    public class StepErrorViewModel : CollectionItemViewModelBase
    {
        public StepErrorViewModel() { }

        /// <summary>
        /// A ValidationErrorViewModel associated with the step. ValidationErrorViewModel 
        /// can be used as a source of information for a step. 
        /// </summary>
        public ValidationErrorViewModel ValidationError { get; set; }
    }
}
