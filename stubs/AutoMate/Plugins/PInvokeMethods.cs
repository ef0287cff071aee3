// Stand-in for the Win32 declarations of the action plug-in host (AutoMate.Plugins): real
// P/Invoke declarations of the shell32, user32 and kernel32 functions the task builder calls.

using System;
using System.Runtime.InteropServices;

namespace AutoMate.Plugins
{
    /// <summary>
    /// Win32 functions: elevation check, window messages and global atoms.
    /// </summary>
    public static class PInvokeMethods
    {
        /// <summary>
        /// True when the current user runs with administrator rights.
        /// </summary>
        [DllImport("shell32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsUserAnAdmin();

        /// <summary>
        /// Sends a message to a window and waits for its answer.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Posts a message to a window's queue without waiting.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Adds a string to the global atom table and returns its atom (0 on failure).
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern ushort GlobalAddAtom(string lpString);

        /// <summary>
        /// Copies the string of a global atom into the buffer; returns the number of characters
        /// copied.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint GlobalGetAtomName(ushort nAtom, [Out] char[] lpBuffer, int nSize);
    }
}
