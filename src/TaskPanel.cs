namespace AutoMate.TaskBuilder
{
    /// <summary>
    /// The panels of a task's left-hand side, by their index in TaskViewModel.SelectedPanel.
    /// </summary>
    public static class TaskPanel
    {
        /// <summary>
        /// The steps (flowchart) panel of the current function or event.
        /// </summary>
        public const int Flowchart = 0;
    }
}
