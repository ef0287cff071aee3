// Stand-in for the multi-window event data of the docking library
// (ActiproSoftware.Windows.Controls.Docking.DockingWindowsEventArgs): the windows being opened or
// closed, and, for WindowsClosing, whether the close is cancelled.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ActiproSoftware.Windows.Controls.Docking
{
    /// <summary>
    /// Event data naming the docking windows being opened or closed.
    /// </summary>
    public class DockingWindowsEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the event data for a set of windows.
        /// </summary>
        /// <param name="windows">The windows concerned.</param>
        public DockingWindowsEventArgs(IList<DockingWindow> windows)
        {
            this.Windows = new ReadOnlyCollection<DockingWindow>(windows);
        }

        /// <summary>
        /// Gets the windows concerned.
        /// </summary>
        public ReadOnlyCollection<DockingWindow> Windows { get; private set; }

        /// <summary>
        /// Gets or sets whether the operation is cancelled (read after WindowsClosing).
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Gets or sets whether a handler has dealt with the event.
        /// </summary>
        public bool Handled { get; set; }
    }
}
