// Stand-in for the global keyboard hook of the AutoMate.Utilities.WinApi library. The real hook
// is a Win32 low-level keyboard hook that reports keys pressed in any program; this stand-in
// installs none, so it keeps the debugger's handlers but reports no keys.
using AutoMate.Interpreter.EventArguments;

namespace AutoMate.Utilities.WinApi.GlobalHook
{
    /// <summary>
    /// Reports keys pressed anywhere on the desktop.
    /// </summary>
    public static class HookManager
    {
        /// <summary>
        /// Raised for each key pressed while a handler is attached.
        /// </summary>
        public static event KeyEventHandler KeyDown;
    }
}
