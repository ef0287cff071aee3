using System.Windows.Controls;

namespace AutoMate.TaskBuilder.Controls
{
    /// <summary>
    /// The tree of the My Actions panel; a plain TreeView.
    /// </summary>
    public class FadingTreeView : TreeView
    {
    }
}
