// Stand-in for the event arguments of the AutoMate.Interpreter task runtime: what the runtime
// reports to the debugger about a run.
using System;
using AutoMate.Tasks;

namespace AutoMate.Interpreter.EventArguments
{
    /// <summary>
    /// A step has written to the output log.
    /// </summary>
    public class WriteToOutputLogArgs : EventArgs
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
        /// The text written.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Kind of the log entry.
        /// </summary>
        public OutputLogEventType Type { get; set; }
    }
}
