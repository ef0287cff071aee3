// Stand-in for the ribbon of the ribbon library
// (ActiproSoftware.Windows.Controls.Ribbon.Ribbon), built on a plain WPF TabControl: each tab
// (a TabItem) holds ribbon Groups of Buttons. RibbonCommands name this type as
// their owner.
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Ribbon
{
    /// <summary>
    /// A ribbon: tabs of command groups.
    /// </summary>
    public class Ribbon : TabControl
    {
    }
}
