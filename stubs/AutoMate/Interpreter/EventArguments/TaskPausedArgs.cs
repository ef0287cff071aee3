// Stand-in for the event arguments of the AutoMate.Interpreter task runtime: what the runtime
// reports to the debugger about a run.
using System;
using AutoMate.Interpreter.API;

namespace AutoMate.Interpreter.EventArguments
{
    /// <summary>
    /// A run has paused at a breakpoint, after a step or on request.
    /// </summary>
    public class TaskPausedArgs : EventArgs
    {
        /// <summary>
        /// The breakpoint that paused the run; null for a pause or a step.
        /// </summary>
        public RuntimeBreakpoint Breakpoint { get; set; }

        /// <summary>
        /// Function the run paused in.
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// Zero-based index of the step the run paused at.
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
