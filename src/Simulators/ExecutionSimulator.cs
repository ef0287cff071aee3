using System.Diagnostics;
using AutoMate.Constructs.v11.Shared.Settings;
using AutoMate.TaskBuilder.Execution;

namespace AutoMate.TaskBuilder.Simulators
{
    /// <summary>
    /// The simulator ExecutionManager creates for itself. Attached, it loads the run's context
    /// (the speed from the preferences when none was handed over), starts the manager's timer and
    /// puts the manager into its delay state, so the manager steps once per delay; detached, it
    /// stops the timer.
    /// </summary>
    internal class ExecutionSimulator : IExecutionSimulator
    {
        #region Private Fields

        private ExecutionManager m_Manager;
        private UpdateSpeedSetting m_Speed;

        #endregion

        #region Properties

        /// <summary>
        /// Whether sub-task popups are shown while the run goes on.
        /// </summary>
        public bool DisplaySubTaskPopups { get; set; }

        /// <summary>
        /// Whether attaching, detaching and the speed are written to the debug output.
        /// </summary>
        public bool Logging { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Starts driving the manager's run: the context is loaded, then the manager's timer is
        /// started and the first delay begins.
        /// </summary>
        public void AttachToApplication(ExecutionManager manager)
        {
            m_Manager = manager;
            LoadContext();
            Log("Simulator attached");

            m_Manager.StartTimer();
            m_Manager.EnterDelayState();
        }

        /// <summary>
        /// Stops the manager's timer and lets go of it; does nothing when not attached.
        /// </summary>
        public void DetachFromApplication()
        {
            if (m_Manager == null)
            {
                return;
            }

            m_Manager.StopTimer();
            m_Manager = null;
            Log("Simulator detached");
        }

        /// <summary>
        /// Takes the speed from the preferences when none was handed over yet.
        /// </summary>
        public void LoadContext()
        {
            if (m_Speed == null && App.Instance != null && App.Instance.Preferences != null)
            {
                SetSpeed(App.Instance.Preferences.ExecutionSpeed);
            }
        }

        /// <summary>
        /// Keeps the speed to run at.
        /// </summary>
        public void SetSpeed(UpdateSpeedSetting speed)
        {
            m_Speed = speed;
            if (m_Speed != null)
            {
                Log(string.Format("Simulator speed: {0} s per step", m_Speed.DelayInSeconds));
            }
        }

        private void Log(string text)
        {
            if (Logging)
            {
                Debug.WriteLine(text);
            }
        }

        #endregion
    }
}
