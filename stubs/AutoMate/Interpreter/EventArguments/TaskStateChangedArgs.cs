// Stand-in for the event arguments of the AutoMate.Interpreter task runtime: what the runtime
// reports to the debugger about a run.
using System;
using AutoMate.Interpreter.API;

namespace AutoMate.Interpreter.EventArguments
{
    /// <summary>
    /// The runtime has gone into another state.
    /// </summary>
    public class TaskStateChangedArgs : EventArgs
    {
        /// <summary>
        /// Function the run is in.
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// The state the runtime went into.
        /// </summary>
        public TaskInterpreterState NewState { get; set; }

        /// <summary>
        /// Zero-based index of the current step.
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
