namespace AutoMate.Resources.TaskBuilder
{
    /// <summary>
    /// Indexes of the panels of a task document, as TaskViewModel.SelectedPanel holds them.
    /// </summary>
    public static class TaskPanel
    {
        /// <summary>
        /// The panel that shows the steps of the current function (ChangeMainView "Functions" and
        /// "Events" select it).
        /// </summary>
        public const int Flowchart = 0;
    }
}
