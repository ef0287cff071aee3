// Stand-in for the event arguments of the AutoMate.Interpreter task runtime: what the runtime
// reports to the debugger about a run.
using System;

namespace AutoMate.Interpreter.EventArguments
{
    /// <summary>
    /// A run has started.
    /// </summary>
    public class TaskStartedArgs : EventArgs
    {
        /// <summary>
        /// Function the run starts in.
        /// </summary>
        public string FunctionName { get; set; }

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
