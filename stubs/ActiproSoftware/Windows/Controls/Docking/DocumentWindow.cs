// Stand-in for the document window of the docking library
// (ActiproSoftware.Windows.Controls.Docking.DocumentWindow): a DockingWindow shown as a tab of
// the DockSite's Workspace. The DockSite creates one for each item of its DocumentItemsSource.
namespace ActiproSoftware.Windows.Controls.Docking
{
    /// <summary>
    /// A document window (a tab of the Workspace).
    /// </summary>
    public class DocumentWindow : DockingWindow
    {
    }
}
