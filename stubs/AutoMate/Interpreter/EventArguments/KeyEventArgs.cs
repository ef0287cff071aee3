// Stand-in for the event arguments of the AutoMate.Interpreter task runtime: a key pressed
// anywhere on the desktop, as the debugger's global keyboard hook reports it.
using System;
using System.Windows.Forms;

namespace AutoMate.Interpreter.EventArguments
{
    /// <summary>
    /// Handles a key reported by the global keyboard hook.
    /// </summary>
    public delegate void KeyEventHandler(object sender, KeyEventArgs eventArgs);

    /// <summary>
    /// A key pressed, with the modifier keys held at the time.
    /// </summary>
    public class KeyEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments for a key and the modifiers held with it.
        /// </summary>
        public KeyEventArgs(Keys keyData, bool isAltDown, bool isCtrlDown, bool isShiftDown, bool isWinDown)
        {
            KeyData = keyData;
            IsAltDown = isAltDown;
            IsCtrlDown = isCtrlDown;
            IsShiftDown = isShiftDown;
            IsWinDown = isWinDown;
        }

        /// <summary>
        /// The key pressed, without modifiers.
        /// </summary>
        public Keys KeyData { get; private set; }

        /// <summary>
        /// Whether an Alt key was held.
        /// </summary>
        public bool IsAltDown { get; private set; }

        /// <summary>
        /// Whether a Ctrl key was held.
        /// </summary>
        public bool IsCtrlDown { get; private set; }

        /// <summary>
        /// Whether a Shift key was held.
        /// </summary>
        public bool IsShiftDown { get; private set; }

        /// <summary>
        /// Whether a Windows key was held.
        /// </summary>
        public bool IsWinDown { get; private set; }
    }
}
