// Stand-in for the panel numbers of the action plug-in host (AutoMate.Plugins): a task view shows
// its panels by number (TaskViewModel.SelectedPanel), the functions panel being the first.

namespace AutoMate.Plugins
{
    /// <summary>
    /// Numbers of the panels of a task view, compared with TaskViewModel.SelectedPanel.
    /// </summary>
    public static class Panel
    {
        /// <summary>
        /// The functions panel (the steps of the task's functions).
        /// </summary>
        public const int Functions = 0;
    }
}
