using System;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// The members the execution manager reads and sets on the workspace.
    /// </summary>
    public partial class WorkspaceViewModel
    {
        #region Private Fields
        private TimeSpan m_VMElapedTime;
        #endregion

        #region Execution Properties
        /// <summary>
        /// The task that a run or a debug session works on: the selected task.
        /// </summary>
        internal TaskViewModel CurrentTask
        {
            get { return SelectedTask; }
        }

        /// <summary>
        /// How long the current run has taken so far, set by the execution manager while it runs.
        /// </summary>
        public TimeSpan VMElapedTime
        {
            get { return m_VMElapedTime; }
            set
            {
                if (m_VMElapedTime != value)
                {
                    m_VMElapedTime = value;
                    RaisePropertyChanged("VMElapedTime");
                }
            }
        }
        #endregion
    }
}
