// Stand-in for the taskbar icon modes of the script editor library
// (WinWrap.Basic.TaskbarIconModeConstants).
namespace WinWrap.Basic
{
    /// <summary>
    /// How a script editor shows itself on the taskbar while a script runs.
    /// </summary>
    public enum TaskbarIconModeConstants
    {
        /// <summary>
        /// The editor's window shows on the taskbar.
        /// </summary>
        Display
    }
}
