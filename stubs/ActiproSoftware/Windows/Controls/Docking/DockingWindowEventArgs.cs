// Stand-in for the single-window event data of the docking library
// (ActiproSoftware.Windows.Controls.Docking.DockingWindowEventArgs).
using System;

namespace ActiproSoftware.Windows.Controls.Docking
{
    /// <summary>
    /// Event data naming one docking window.
    /// </summary>
    public class DockingWindowEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the event data for a window.
        /// </summary>
        /// <param name="window">The window concerned.</param>
        public DockingWindowEventArgs(DockingWindow window)
        {
            this.Window = window;
        }

        /// <summary>
        /// Gets the window concerned.
        /// </summary>
        public DockingWindow Window { get; private set; }
    }
}
