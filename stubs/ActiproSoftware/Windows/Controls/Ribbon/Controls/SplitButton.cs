// Stand-in for the ribbon split button of the ribbon library
// (ActiproSoftware.Windows.Controls.Ribbon.Controls.SplitButton): a ribbon Button type. The program
// only names the type, when it looks for the ribbon control under a right-click.
namespace ActiproSoftware.Windows.Controls.Ribbon.Controls
{
    /// <summary>
    /// A button with a drop-down menu.
    /// </summary>
    public class SplitButton : Button
    {
    }
}
