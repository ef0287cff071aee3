// Stand-in for the event arguments of the AutoMate.Interpreter task runtime: what the runtime
// reports to the debugger about a run.
using System;

namespace AutoMate.Interpreter.EventArguments
{
    /// <summary>
    /// A task goes on after a sub-task it called has ended.
    /// </summary>
    public class TaskResumedFromSubtaskArgs : EventArgs
    {
        /// <summary>
        /// URI of the task that goes on.
        /// </summary>
        public Uri TaskUri { get; set; }
    }
}
