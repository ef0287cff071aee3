// Stand-in for the event arguments of the AutoMate.Interpreter task runtime: what the runtime
// reports to the debugger about a run.
using System;
using AutoMate.VariableEngine;

namespace AutoMate.Interpreter.EventArguments
{
    /// <summary>
    /// An array has been declared.
    /// </summary>
    public class ArrayCreatedArgs : EventArgs
    {
        /// <summary>
        /// URI of the task file the runtime loaded.
        /// </summary>
        public Uri TaskUri { get; set; }

        /// <summary>
        /// The new array.
        /// </summary>
        public VariableProperties VariableProperties { get; set; }
    }
}
