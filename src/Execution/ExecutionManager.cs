/*
 * Drives task execution for the builder. An IExecutionSimulator performs the steps, an
 * ExecutionPosition walks the workspace's command-line models, and this class paces the walk and
 * tracks run state. In normal runs EnterDelayState starts a DispatcherTimer whose ticks call
 * ExecuteNext. In debugging a DelayHelper waits and its end event calls ExecuteNext, and
 * ContinueExecution resumes after a pause. AttachSimulator must run before StartExecution,
 * StartDebugging or ToggleBreakpoint, since it sets up the simulator and position they use.
 */
using AutoMate.Constructs.v11.Shared.Settings;
using AutoMate.TaskBuilder.CustomEventArgs;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.TaskBuilder.Simulators;
using AutoMate.TaskBuilder.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace AutoMate.TaskBuilder.Execution
{
    internal partial class ExecutionManager
    {
        /// <summary>
        /// The running App, used for preferences, the workspace and message titles.
        /// </summary>
        private App m_App;
        /// <summary>
        /// Paces normal runs: each tick calls ExecuteNext unless paused. The interval is set in
        /// StartTimer, and the timer is started in EnterDelayState.
        /// </summary>
        private DispatcherTimer m_DispatcherTimer;
        private ElapsedTimeHelper m_ElapsedTime;
        /// <summary>
        /// Delay between steps, derived from preferences in UpdateDelayValues; it stays 0 until
        /// preferences are available.
        /// </summary>
        private int m_ExecutionDelayInMilliseconds = 0;
        private DelayHelper m_ExecutionDelayHelper;
        /// <summary>
        /// Cleared by ContinueExecution, by ExecuteNext while running, and by NotifyOfError outside
        /// debugging.
        /// </summary>
        private bool m_IsPaused;
        private bool m_IsDebugging;

        public event EventHandler<StatusItemProgressArgs> ErrorOccurred;

        //Other
        internal ExecutionManager()
        {
            // App's constructor creates this manager before assigning Preferences. So the
            // preference branch and UpdateDelayValues do nothing then, and speed and delay stay at
            // defaults until UpdateDelayValues runs again.
            m_App = ((App)Application.Current);
            m_DispatcherTimer = new DispatcherTimer();
            m_DispatcherTimer.Tick += M_DispatcherTimer_Tick;
            m_ElapsedTime = new ElapsedTimeHelper();
            m_ExecutionDelayHelper = new DelayHelper();
            BreakpointModels = new Dictionary<PluginActivityModel, ExecutionPosition>();
            if (m_App.Preferences != null)
            {
                UpdateSpeed = m_App.Preferences.ExecutionSpeed;
            }


            Status = ExecutionManagerStatus.Ready;
            // Created with infinite due time and period, so it never fires until its schedule is
            // changed.
            m_StopTimer = new System.Threading.Timer(StopTimerFired, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            UpdateDelayValues();
        }

        internal ExecutionPosition ExecutionPosition
        {
            get;
            private set;
        }
        internal Dictionary<PluginActivityModel, ExecutionPosition> BreakpointModels
        {
            get;
            private set;
        }
        internal bool IsDebugging
        {
            get { return m_IsDebugging; }
            private set
            {
                m_IsDebugging = value;
                // Leaving debug mode rewinds the position and detaches the simulator, so ending
                // debugging also ends the simulator session.
                if (value == false)
                {
                    // No ExecutionPosition exists until AttachSimulator makes one, so there is
                    // nothing to reset before then.
                    if (ExecutionPosition != null)
                    {
                        ExecutionPosition.Reset();
                    }
                    DetachSimulator();
                }
            }
        }
        internal IExecutionSimulator Simulator
        {
            get;
            set;
        }
        internal object SimulatorContext
        {
            get;
            set;
        }

        internal UpdateSpeedSetting UpdateSpeed
        {
            get;
            set;
        }

        // Methods
        internal void StartDebugging()
        {
            if (IsDebugging)
            {
                return;
            }

            // MainWorkSpace is used without a null check, so this needs the main window's
            // workspace to exist.
            if (!m_App.MainWorkSpace.Tasks.Any())
            {
                IsDebugging = false;
                m_App.ToggleBusyState(false);
                MessageBoxHelper.ShowMessageBox(string.Format("Cannot debug '{0}', there are no activities", m_App.MainWorkSpace.CurrentTask?.VMLabel), m_App.AppTitle, MessageBoxHelperButton.OK, MessageBoxHelperImage.Warning);
                return;
            }

            PluginCommandLineModel[] cModels = m_App.MainWorkSpace.GetWorkspaceAMLPluginRootCommandLineModels();
            bool foundCmds = false;

            // Debugging needs a breakpoint on at least one root command-line model, and the scan
            // stops at the first one found. Breakpoints on other models do not count here.
            for (int i = 0; i < cModels.Length; i++)
            {
                PluginCommandLineModel model = cModels[i];

                if (BreakpointModels.ContainsKey(model))
                {
                    foundCmds = true;
                    break;
                }
            }


            if (!foundCmds)
            {
                IsDebugging = false;
                m_App.ToggleBusyState(false);
                MessageBoxHelper.ShowMessageBox(string.Format("Cannot debug '{0}', there are no breakpoints.\n\nInsert a breakpoint to step into execution or Press F5 to start full execution.", m_App.MainWorkSpace.CurrentTask.VMLabel), m_App.AppTitle, MessageBoxHelperButton.OK, MessageBoxHelperImage.Warning);
                return;
            }


            // Needs the ExecutionPosition created by AttachSimulator. The position is rewound
            // before debug mode is switched on.
            ExecutionPosition.Reset();

            IsDebugging = true;
        }
        internal void StopDebugging()
        {
            if (!IsDebugging)
            {
                return;
            }

            IsDebugging = false;
        }
        internal void StartExecution()
        {
            if (!m_App.MainWorkSpace.Tasks.Any())
            {
                m_App.ToggleBusyState(false);
                MessageBoxHelper.ShowMessageBox(string.Format("Cannot run '{0}', there are no activities", m_App.MainWorkSpace.CurrentTask?.VMLabel), m_App.AppTitle, MessageBoxHelperButton.OK, MessageBoxHelperImage.Warning);
                return;
            }

            // A finished or failed run restarts from the top. From any other status the position
            // is kept, so execution continues where it stopped.
            if (Status == ExecutionManagerStatus.Done || Status == ExecutionManagerStatus.Error)
            {
                ExecutionPosition.Reset();
            }

            // While Initializing, ExecuteNext ignores calls, so no step runs before the simulator
            // has attached.
            Status = ExecutionManagerStatus.Initializing;

            // Simulator must already be set by AttachSimulator.
            Simulator.AttachToApplication(this);
        }

        internal void ContinueExecution()
        {
            if (m_IsPaused)
            {
                Status = ExecutionManagerStatus.Running;

                // When debugging with a delay already under way, the remaining delay resumes and
                // its end event calls ExecuteNext; otherwise the next step runs at once.
                if (IsDebugging && m_ExecutionDelayHelper.IsStarted)
                {
                    m_ExecutionDelayHelper.Continue();
                }
                else
                {
                    ExecuteNext();
                }

                m_IsPaused = false;
            }
        }
        public void ExecuteNext()
        {
            if (Status != ExecutionManagerStatus.Initializing)
            {
                // A step requested while a running run is paused stops the timer and clears the
                // pause before advancing.
                if (Status == ExecutionManagerStatus.Running && m_IsPaused)
                {
                    m_DispatcherTimer.Stop();
                    m_IsPaused = false;
                }

                ExecutionPosition.ExecuteNextViewToDisplay();

            }

        }
        internal void UpdatePreferences()
        {

        }
        internal void UpdateDelayValues()
        {
            if (m_App.Preferences == null)
            {
                return;
            }

            // Converts seconds to milliseconds: a DelayInSeconds of 2 gives 2000, which StartTimer
            // and EnterDelayState use.
            m_ExecutionDelayInMilliseconds = m_App.Preferences.ExecutionSpeed.DelayInSeconds * 1000;
            // Without a simulator only the local delay changes; AttachSimulator does not pass the
            // speed on.
            if (Simulator != null)
            {
                Simulator.SetSpeed(m_App.Preferences.ExecutionSpeed);
            }
        }

        // Event handlers
        private void m_ExecutionDelayHelper_DelayEndedEvent(object sender, EventArgs e)
        {
            ExecuteNext();
        }
        /// <summary>
        /// Ticks arrive on the UI thread. While paused they are ignored, but the timer keeps
        /// running.
        /// </summary>
        private void M_DispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (!m_IsPaused)
            {
                ExecuteNext();
            }
        }

        //Attach simulator
        internal void AttachSimulator(IExecutionSimulator simulator, bool forDebugging)
        {
            // Order matters: IsDebugging is set before the simulator, because setting it to false
            // detaches and clears the simulator.
            IsDebugging = forDebugging;
            Simulator = simulator;
            // A new ExecutionPosition over the workspace's current command-line models replaces
            // any previous one, discarding its progress.
            ExecutionPosition = new ExecutionPosition(this, m_App.MainWorkSpace.PluginCommandLineModels);

            Simulator.AttachToApplication(this);
        }
        internal void DetachSimulator()
        {
            // With no simulator, this only clears the property.
            if (Simulator != null)
            {
                Simulator.DetachFromApplication();
            }

            Simulator = null;
        }
        //Load Context
        internal void LoadContext()
        {
            if (Simulator != null)
            {
                Simulator.LoadContext();
            }
        }
        //Get Timer Started
        internal void StartTimer()
        {
          // Only the interval is set here; the timer itself starts in EnterDelayState. Simulator
          // must be attached, and the elapsed-time clock starts counting now.
          m_DispatcherTimer.Interval = TimeSpan.FromMilliseconds(m_ExecutionDelayInMilliseconds);

          Simulator.DisplaySubTaskPopups = m_App.Preferences.DisplaySubTaskPopups;
          m_ElapsedTime.Start();
          DisplayElapsedTime();

        }
        //get timer stopped.
        internal void StopTimer()
        {
            m_DispatcherTimer.Stop();
        }

        internal void EnableLogging(bool setting)
        {
            if (Simulator != null)
            {
                Simulator.Logging = setting;
            }
        }

        internal void DisplayElapsedTime()
        {

           // The workspace is null before the main window exists, and the display update is then
           // skipped.
           if (m_App.MainWorkSpace != null)
           {
                m_App.MainWorkSpace.VMElapedTime = m_ElapsedTime.TotalTime;
           }

        }
        //Delay State
        internal void EnterDelayState()
            {
            // Debug mode waits through the DelayHelper, which ContinueExecution can resume; normal
            // runs use the repeating dispatcher timer.
            if (IsDebugging)
            {
                // Removes the handler before adding it, so entering the delay state more than once
                // leaves a single handler attached.
                m_ExecutionDelayHelper.DelayEndedEvent -= m_ExecutionDelayHelper_DelayEndedEvent;
                m_ExecutionDelayHelper.DelayEndedEvent += m_ExecutionDelayHelper_DelayEndedEvent;
                m_ExecutionDelayHelper.SetDelay(m_ExecutionDelayInMilliseconds);

            }
            else
            {
                m_DispatcherTimer.Start();
            }
        }
        internal void NotifyOfError(StatusItemProgressArgs args)
        {
            // Outside debugging, an error ends the run: the timer stops, the pause clears, the
            // simulator detaches and the status becomes Stopped. In debugging, the simulator and
            // position stay as they are.
            if (m_IsDebugging == false)
            {
                m_DispatcherTimer.Stop();
                m_IsPaused = false;
                DetachSimulator();
                Status = ExecutionManagerStatus.Stopped;
            }

            // Subscribers are notified whether or not debugging is on.
            if (ErrorOccurred != null)
            {
                ErrorOccurred(this, args);
            }
        }
        internal void ToggleBreakpoint(PluginActivityModel model)
        {
            // Breakpoints can't be changed when the builder was started from a params file, which
            // sets Gtc.
            if (m_App.Gtc != null)
            {
                return;
            }
            ExecutionPosition executionPosition;
            // Toggles the breakpoint. An existing one is unmarked and removed; otherwise
            // ExecutionPosition supplies a position for the model, which is stored and then
            // marked.
            if (BreakpointModels.ContainsKey(model))
            {
                executionPosition = BreakpointModels[model];
                executionPosition.Breakpoint(false);
                BreakpointModels.Remove(model);
            }
            else
            {
                executionPosition = ExecutionPosition.GetHintForModel(model);
                BreakpointModels.Add(model, executionPosition);
                executionPosition.Breakpoint(true);
            }

        }

    }
}
