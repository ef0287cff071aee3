// Stand-in for the editor menu item of the script editor library
// (WinWrap.Basic.Classic.BasicIdeToolStripMenuItem): a top-level Windows Forms menu that
// BasicScriptEditor.MergeMenuStrip adds to a host's menu strip.
using System.Windows.Forms;

namespace WinWrap.Basic.Classic
{
    /// <summary>
    /// A top-level menu of the script editor.
    /// </summary>
    public class BasicIdeToolStripMenuItem : ToolStripMenuItem
    {
        /// <summary>
        /// Creates a menu with a caption.
        /// </summary>
        /// <param name="text">The caption.</param>
        public BasicIdeToolStripMenuItem(string text)
            : base(text)
        {
        }
    }
}
