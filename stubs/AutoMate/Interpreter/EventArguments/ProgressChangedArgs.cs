// Stand-in for the event arguments of the AutoMate.Interpreter task runtime: what the runtime
// reports to the debugger about a run.
using System;

namespace AutoMate.Interpreter.EventArguments
{
    /// <summary>
    /// The progress of the current step has changed.
    /// </summary>
    public class ProgressChangedArgs : EventArgs
    {
        /// <summary>
        /// Progress of the current step, 0 to 100.
        /// </summary>
        public int CurrentProgress { get; set; }

        /// <summary>
        /// URI of the task file the runtime loaded.
        /// </summary>
        public Uri TaskUri { get; set; }
    }
}
