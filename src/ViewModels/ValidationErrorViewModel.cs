using Resources = AutoMate.Resources.TaskBuilder.R;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// Represents an error message that is the result of validating a task.
    /// </summary>
    public class ValidationErrorViewModel : ViewModelBase
    {
        /// <summary>
        /// Default constructor for the class.
        /// </summary>
        public ValidationErrorViewModel()
            : this(ValidationErrorSource.LegacyEditor, null) { }

        /// <summary>
        /// Constructs a ValidationErrorViewModel object given a Source and relevent error message.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="message"></param>
        public ValidationErrorViewModel(ValidationErrorSource source, string message)
        {
            // The default constructor sets the legacy editor as source and leaves the message
            // null.
            Source = source;
            Message = message;
        }

        /// <summary>
        /// The source of the validation error.
        /// </summary>
        public ValidationErrorSource Source { get; set; }

        /// <summary>
        /// The message that describes the validation error.
        /// </summary>
        public string Message { get; set; }
    }
}
