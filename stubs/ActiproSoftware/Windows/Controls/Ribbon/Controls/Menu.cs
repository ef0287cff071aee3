// Stand-in for the ribbon menu of the ribbon library
// (ActiproSoftware.Windows.Controls.Ribbon.Controls.Menu), built on a plain WPF ItemsControl: a
// vertical list of ribbon buttons and separators, e.g. inside a context menu or drop-down.
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Ribbon.Controls
{
    /// <summary>
    /// A vertical menu of ribbon controls.
    /// </summary>
    public class Menu : ItemsControl
    {
    }
}
