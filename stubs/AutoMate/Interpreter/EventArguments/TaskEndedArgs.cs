// Stand-in for the event arguments of the AutoMate.Interpreter task runtime: what the runtime
// reports to the debugger about a run.
using System;
using AutoMate.Interpreter.API;

namespace AutoMate.Interpreter.EventArguments
{
    /// <summary>
    /// A run has ended.
    /// </summary>
    public class TaskEndedArgs : EventArgs
    {
        /// <summary>
        /// How long the run took.
        /// </summary>
        public TimeSpan ExecutionTime { get; set; }

        /// <summary>
        /// Function the run ended in.
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// How the run ended.
        /// </summary>
        public TaskResult Result { get; set; }

        /// <summary>
        /// Zero-based index of the last step run.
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
