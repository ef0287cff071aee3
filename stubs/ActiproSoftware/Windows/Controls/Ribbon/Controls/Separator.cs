// Stand-in for the ribbon separator of the ribbon library
// (ActiproSoftware.Windows.Controls.Ribbon.Controls.Separator), built on a plain WPF Separator.
namespace ActiproSoftware.Windows.Controls.Ribbon.Controls
{
    /// <summary>
    /// A separator line between ribbon controls.
    /// </summary>
    public class Separator : System.Windows.Controls.Separator
    {
    }
}
