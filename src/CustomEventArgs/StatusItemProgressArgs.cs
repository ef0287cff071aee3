using System;

namespace AutoMate.TaskBuilder.CustomEventArgs
{
    /// <summary>
    /// Carries a failure of a simulated run to the listeners of ExecutionManager.ErrorOccurred.
    /// </summary>
    internal class StatusItemProgressArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments for the given status text.
        /// </summary>
        public StatusItemProgressArgs(string statusText)
        {
            StatusText = statusText;
        }

        /// <summary>
        /// What went wrong, as shown to the user.
        /// </summary>
        public string StatusText { get; private set; }
    }
}
