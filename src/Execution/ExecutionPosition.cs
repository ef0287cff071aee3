using System.Collections.Generic;
using System.Linq;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder.Execution
{
    /// <summary>
    /// A place in the command line models that the simulator side of ExecutionManager steps
    /// through. The manager's own position moves one model per ExecuteNextViewToDisplay; the hint
    /// positions made for single models carry the breakpoints, which all positions made from one
    /// list share.
    /// </summary>
    internal class ExecutionPosition
    {
        #region Private Fields

        private readonly ExecutionManager m_Manager;
        private readonly List<PluginActivityModel> m_Models;
        /// <summary>
        /// Indices of the models that carry a breakpoint; shared with every hint position.
        /// </summary>
        private readonly HashSet<int> m_Breakpoints;
        private int m_Index;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the starting position, before the first model.
        /// </summary>
        internal ExecutionPosition(ExecutionManager manager, IEnumerable<PluginActivityModel> models)
            : this(manager, models == null ? new List<PluginActivityModel>() : models.ToList(), new HashSet<int>(), -1)
        {
        }

        private ExecutionPosition(ExecutionManager manager, List<PluginActivityModel> models, HashSet<int> breakpoints, int index)
        {
            m_Manager = manager;
            m_Models = models;
            m_Breakpoints = breakpoints;
            m_Index = index;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Moves back before the first model, so the next step is the first one again.
        /// </summary>
        internal void Reset()
        {
            m_Index = -1;
        }

        /// <summary>
        /// Steps to the next model and shows the elapsed time. After the last model the run's
        /// timer is stopped. While debugging, a model with a breakpoint pauses the run; otherwise
        /// the manager is put into its delay state, which steps again when the delay is over.
        /// </summary>
        internal void ExecuteNextViewToDisplay()
        {
            m_Manager.DisplayElapsedTime();

            if (m_Index + 1 >= m_Models.Count)
            {
                m_Index = m_Models.Count;
                m_Manager.StopTimer();
                return;
            }

            m_Index++;

            if (m_Manager.IsDebugging && m_Breakpoints.Contains(m_Index))
            {
                m_Manager.PauseExecution();
                return;
            }

            m_Manager.EnterDelayState();
        }

        /// <summary>
        /// A position at the given model, sharing this position's breakpoints. A model that is not
        /// in the list gives a position that matches none.
        /// </summary>
        internal ExecutionPosition GetHintForModel(PluginActivityModel model)
        {
            return new ExecutionPosition(m_Manager, m_Models, m_Breakpoints, m_Models.IndexOf(model));
        }

        /// <summary>
        /// Sets or clears the breakpoint at this position.
        /// </summary>
        internal void Breakpoint(bool isSet)
        {
            if (m_Index < 0)
            {
                return;
            }

            if (isSet)
            {
                m_Breakpoints.Add(m_Index);
            }
            else
            {
                m_Breakpoints.Remove(m_Index);
            }
        }

        #endregion
    }
}
