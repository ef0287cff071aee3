// Stand-in for the event arguments of the AutoMate.Interpreter task runtime: what the runtime
// reports to the debugger about a run.
using System;
using AutoMate.VariableEngine;

namespace AutoMate.Interpreter.EventArguments
{
    /// <summary>
    /// A dataset has been declared.
    /// </summary>
    public class DatasetCreatedArgs : EventArgs
    {
        /// <summary>
        /// Zero-based index of the step that created it.
        /// </summary>
        public int StepIndex { get; set; }

        /// <summary>
        /// URI of the task file the runtime loaded.
        /// </summary>
        public Uri TaskUri { get; set; }

        /// <summary>
        /// The new dataset.
        /// </summary>
        public VariableProperties VariableProperties { get; set; }
    }
}
