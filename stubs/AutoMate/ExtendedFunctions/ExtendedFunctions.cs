// Stand-in for the extension object of the AutoMate.ExtendedFunctions library, which the script
// editor is given so that scripts can reach the task runtime. No runtime is present while a script
// is edited, so the object only carries what it was given.

namespace AutoMate.ExtendedFunctions
{
    /// <summary>
    /// The functions offered to scripts beyond the script language's own.
    /// </summary>
    public class ExtendedFunctions
    {
        /// <summary>
        /// Initializes a new instance of the ExtendedFunctions class.
        /// </summary>
        /// <param name="runtime">The task runtime the functions work on; null while editing.</param>
        /// <param name="task">The running task; null while editing.</param>
        /// <param name="variables">The task's variables; null while editing.</param>
        public ExtendedFunctions(object runtime, object task, object variables)
        {
            Runtime = runtime;
            Task = task;
            Variables = variables;
        }

        /// <summary>
        /// Gets the task runtime the functions work on.
        /// </summary>
        public object Runtime { get; private set; }

        /// <summary>
        /// Gets the running task.
        /// </summary>
        public object Task { get; private set; }

        /// <summary>
        /// Gets the task's variables.
        /// </summary>
        public object Variables { get; private set; }
    }
}
