// Stand-in for the event arguments of the AutoMate.Interpreter task runtime: what the runtime
// reports to the debugger about a run.
using System;

namespace AutoMate.Interpreter.EventArguments
{
    /// <summary>
    /// A function of the task has ended.
    /// </summary>
    public class TaskFunctionEndedArgs : EventArgs
    {
        /// <summary>
        /// Function that ended.
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// URI of the task file the runtime loaded.
        /// </summary>
        public Uri TaskUri { get; set; }
    }
}
