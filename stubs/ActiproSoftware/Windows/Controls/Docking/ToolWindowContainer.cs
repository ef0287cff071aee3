// Stand-in for the tool window container of the docking library
// (ActiproSoftware.Windows.Controls.Docking.ToolWindowContainer): a plain WPF TabControl whose
// tabs are ToolWindows. It shows the first open window when the shown one closes, and hides
// itself while none of its windows is open.
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Docking
{
    /// <summary>
    /// A group of tool windows shown as tabs.
    /// </summary>
    public class ToolWindowContainer : TabControl
    {
        /// <summary>
        /// Creates the container with its tabs along the bottom edge.
        /// </summary>
        public ToolWindowContainer()
        {
            this.TabStripPlacement = Dock.Bottom;
            this.Loaded += (s, e) => this.UpdateState();
        }

        /// <summary>
        /// Selects an open window when the selected one is closed or floating, and collapses the
        /// container when no window is shown in it.
        /// </summary>
        internal void UpdateState()
        {
            var shown = this.Items.OfType<ToolWindow>().Where(w => w.Visibility == Visibility.Visible).ToList();
            var selected = this.SelectedItem as ToolWindow;
            if ((selected == null || !shown.Contains(selected)) && shown.Count > 0)
            {
                shown[0].IsSelected = true;
            }
            this.Visibility = shown.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
