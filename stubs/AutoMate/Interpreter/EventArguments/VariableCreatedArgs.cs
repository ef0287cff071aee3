// Stand-in for the event arguments of the AutoMate.Interpreter task runtime: what the runtime
// reports to the debugger about a run.
using System;
using AutoMate.VariableEngine;

namespace AutoMate.Interpreter.EventArguments
{
    /// <summary>
    /// A variable has been declared.
    /// </summary>
    public class VariableCreatedArgs : EventArgs
    {
        /// <summary>
        /// Zero-based index of the step that created it; -1 for a task variable.
        /// </summary>
        public int StepIndex { get; set; }

        /// <summary>
        /// URI of the task file the runtime loaded.
        /// </summary>
        public Uri TaskUri { get; set; }

        /// <summary>
        /// The new variable.
        /// </summary>
        public VariableProperties VariableProperties { get; set; }
    }
}
