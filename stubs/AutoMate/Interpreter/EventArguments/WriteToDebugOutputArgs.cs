// Stand-in for the event arguments of the AutoMate.Interpreter task runtime: what the runtime
// reports to the debugger about a run.
using System;

namespace AutoMate.Interpreter.EventArguments
{
    /// <summary>
    /// A step has written to the debug output.
    /// </summary>
    public class WriteToDebugOutputArgs : EventArgs
    {
        /// <summary>
        /// Function of the step that wrote.
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// Zero-based index of the step that wrote.
        /// </summary>
        public int StepIndex { get; set; }

        /// <summary>
        /// Name of the task.
        /// </summary>
        public string TaskName { get; set; }

        /// <summary>
        /// The text written, possibly ending in a line break.
        /// </summary>
        public string Text { get; set; }
    }
}
