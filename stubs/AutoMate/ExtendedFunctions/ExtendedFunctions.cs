// Stand-in for the extension object of the AutoMate.ExtendedFunctions library, which the script
// editor is given so that scripts can reach the task runtime. No runtime is present while a script
// is edited, so the object offers nothing.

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
        }
    }
}
