// Stand-in for the event arguments of the AutoMate.Interpreter task runtime: what the runtime
// reports to the debugger about a run.
using System;

namespace AutoMate.Interpreter.EventArguments
{
    /// <summary>
    /// A step has failed.
    /// </summary>
    public class StepErrorArgs : EventArgs
    {
        /// <summary>
        /// What went wrong.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Function of the step.
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// Zero-based index of the step in its function.
        /// </summary>
        public int StepIndex { get; set; }

        /// <summary>
        /// Name of the task.
        /// </summary>
        public string TaskName { get; set; }

        /// <summary>
        /// URI of the task file the runtime loaded.
        /// </summary>
        public Uri TaskUri { get; set; }
    }
}
