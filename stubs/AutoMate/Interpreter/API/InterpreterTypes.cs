// Stand-in for the AutoMate.Interpreter.API task runtime: the states, results, breakpoints and
// stack entries it reports to the debugger.
using System;
using System.Collections.Generic;

namespace AutoMate.Interpreter.API
{
    /// <summary>
    /// Where the runtime is in the life of a run.
    /// </summary>
    public enum TaskInterpreterState
    {
        /// <summary>A task file is loaded and the run has not started.</summary>
        Initialized,

        /// <summary>The run is being started.</summary>
        Starting,

        /// <summary>Steps are running.</summary>
        Running,

        /// <summary>The run waits after a pause request or a step.</summary>
        Paused,

        /// <summary>The run waits at a breakpoint.</summary>
        AtBreakpoint,

        /// <summary>The run is over; Result says how it ended.</summary>
        Completed
    }

    /// <summary>
    /// How a run ended.
    /// </summary>
    public enum TaskResult
    {
        /// <summary>Not ended, or not known.</summary>
        Unknown,

        /// <summary>Every step ran.</summary>
        Success,

        /// <summary>A step failed.</summary>
        Failed,

        /// <summary>Stopped on request.</summary>
        Stopped,

        /// <summary>Broken off by the runtime.</summary>
        Aborted,

        /// <summary>The runtime lost contact with the process running the task.</summary>
        CommFail
    }

    /// <summary>
    /// The edition of the automation product the runtime runs as.
    /// </summary>
    public enum AutoMateProductTypes
    {
        /// <summary>The premium edition.</summary>
        Premium,

        /// <summary>The server edition.</summary>
        Server
    }

    /// <summary>
    /// The kind of process-automation licence the runtime runs under.
    /// </summary>
    public enum BPAProductTypes
    {
        /// <summary>Activity licence.</summary>
        Activity,

        /// <summary>Process management licence.</summary>
        Process_Management
    }

    /// <summary>
    /// A breakpoint set on a step of a function.
    /// </summary>
    public class RuntimeBreakpoint
    {
    }

    /// <summary>
    /// One entry of the runtime's call stack.
    /// </summary>
    public class RuntimeStackItem
    {
        /// <summary>
        /// URI of the task file the entry runs in.
        /// </summary>
        public Uri TaskFile { get; set; }

        /// <summary>
        /// Name of the task.
        /// </summary>
        public string TaskName { get; set; }

        /// <summary>
        /// Function the entry runs in.
        /// </summary>
        public string TaskFunctionName { get; set; }

        /// <summary>
        /// One-based number of the step the entry is at.
        /// </summary>
        public int StepNumber { get; set; }
    }

    /// <summary>
    /// The error a failed run ended with, and the call stack at the time.
    /// </summary>
    public class RuntimeErrorStack
    {
        /// <summary>
        /// Number of the error.
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Text of the error.
        /// </summary>
        public string ErrorText { get; set; }

        /// <summary>
        /// The call stack when the error happened, innermost first.
        /// </summary>
        public List<RuntimeStackItem> StackItems { get; set; } = new List<RuntimeStackItem>();
    }
}
