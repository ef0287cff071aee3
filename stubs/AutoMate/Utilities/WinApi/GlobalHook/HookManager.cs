// Stand-in for the global keyboard hook of the AutoMate.Utilities.WinApi library: a Win32
// low-level keyboard hook (SetWindowsHookEx with WH_KEYBOARD_LL) that reports keys pressed in any
// program. It is installed when the first KeyDown handler is attached, on the attaching thread
// (whose message loop runs it), and removed when the last one is detached.
using System;
using System.Runtime.InteropServices;
using Keys = System.Windows.Forms.Keys;
using AutoMate.Interpreter.EventArguments;

namespace AutoMate.Utilities.WinApi.GlobalHook
{
    /// <summary>
    /// Reports keys pressed anywhere on the desktop.
    /// </summary>
    public static class HookManager
    {
        #region Fields

        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;

        private static readonly object s_Lock = new object();
        /// <summary>
        /// Kept in a field so the delegate that Win32 calls is not collected while hooked.
        /// </summary>
        private static readonly LowLevelKeyboardProc s_Proc = HookProc;
        private static IntPtr s_Hook = IntPtr.Zero;
        private static KeyEventHandler s_KeyDown;

        #endregion

        #region Events

        /// <summary>
        /// Raised for each key pressed while a handler is attached, on the thread that attached
        /// the first handler.
        /// </summary>
        public static event KeyEventHandler KeyDown
        {
            add
            {
                lock (s_Lock)
                {
                    if (s_KeyDown == null)
                    {
                        s_Hook = SetWindowsHookEx(WH_KEYBOARD_LL, s_Proc, GetModuleHandle(null), 0);
                    }
                    s_KeyDown += value;
                }
            }
            remove
            {
                lock (s_Lock)
                {
                    s_KeyDown -= value;
                    if (s_KeyDown == null && s_Hook != IntPtr.Zero)
                    {
                        UnhookWindowsHookEx(s_Hook);
                        s_Hook = IntPtr.Zero;
                    }
                }
            }
        }

        #endregion

        #region Hook

        private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Raises KeyDown for a key going down (the virtual-key code is the first field of the
        /// KBDLLHOOKSTRUCT), with the modifier keys held now, and passes the key on.
        /// </summary>
        private static IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            KeyEventHandler handler = s_KeyDown;
            if (nCode >= 0 && handler != null && (wParam == (IntPtr)WM_KEYDOWN || wParam == (IntPtr)WM_SYSKEYDOWN))
            {
                handler(null, new KeyEventArgs((Keys)Marshal.ReadInt32(lParam), IsDown(Keys.Menu), IsDown(Keys.ControlKey), IsDown(Keys.ShiftKey), IsDown(Keys.LWin) || IsDown(Keys.RWin)));
            }
            return CallNextHookEx(s_Hook, nCode, wParam, lParam);
        }

        private static bool IsDown(Keys key)
        {
            return (GetAsyncKeyState((int)key) & 0x8000) != 0;
        }

        /// <summary>
        /// Installs a hook procedure; returns its handle (zero on failure).
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        /// <summary>
        /// Removes a hook procedure installed by SetWindowsHookEx.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        /// <summary>
        /// Passes the hook information to the next hook procedure.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Whether a key is down now (high bit of the result).
        /// </summary>
        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        /// <summary>
        /// The handle of a loaded module; null names the program's own.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        #endregion
    }
}
