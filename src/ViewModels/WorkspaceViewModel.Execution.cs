using System;
using System.Collections.Generic;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// The members the execution manager reads and sets on the workspace.
    /// </summary>
    public partial class WorkspaceViewModel
    {
        #region Private Fields
        private TimeSpan m_VMElapedTime;
        private readonly List<PluginCommandLineModel> m_PluginCommandLineModels = new List<PluginCommandLineModel>();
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

        /// <summary>
        /// The command lines of the AML view that the simulator side of the execution manager
        /// steps through. No command of the program starts that side (runs and debugging go
        /// through the task runtime), so the list stays empty.
        /// </summary>
        internal List<PluginCommandLineModel> PluginCommandLineModels
        {
            get { return m_PluginCommandLineModels; }
        }

        /// <summary>
        /// The root command lines of the AML view, as an array.
        /// </summary>
        internal PluginCommandLineModel[] GetWorkspaceAMLPluginRootCommandLineModels()
        {
            return m_PluginCommandLineModels.ToArray();
        }
        #endregion
    }
}
