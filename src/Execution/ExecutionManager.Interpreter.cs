/*
 * Runs a task under a threaded interpreter for step debugging, and keeps the builder's task, step,
 * output-log and variable views in step with it. InitializeTaskInterpreter builds the interpreter,
 * its settings and the hotkeys, then subscribes the handlers. StartTask, StopExecution,
 * PauseExecution and StepInto drive the run, and the interpreter's events come back through the
 * handlers. Handlers resolve each event's task URI through m_RunningTasks to a TaskViewModel. The
 * starting task is registered under its temporary file URI, and the
 * StartingTaskUri/StartingTempTaskUri pair translates between that URI and the workspace URI.
 * Arrays, datasets and structures are expanded into child view models collected as
 * parent-to-children dictionaries, which the task view model merges into the UI. Leaf values are
 * then filled by evaluating expressions against the interpreter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Threading;

using AutoMate.Interpreter;
using AutoMate.Constructs.v11;
using AutoMate.Interpreter.API;
using AutoMate.Interpreter.EventArguments;
using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.Constructs;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.Tasks;
using AutoMate.Utilities.v11;
using AutoMateVariables = AutoMate.VariableEngine;
using System.IO;
using AutoMate.Utilities.WinApi.GlobalHook;

namespace AutoMate.TaskBuilder.Execution
{
    internal partial class ExecutionManager
    {
		#region Private Properties

		/// <summary>
		/// The one interpreter this manager drives. It is null between runs. The state properties
		/// treat null as "not running", while most other members dereference it directly. It is set
		/// in InitializeTaskInterpreter and cleared in DisposeTaskInterpreter.
		/// </summary>
		private AutoMateInterpreterThreaded TaskInterpreter { get; set; }

		/// <summary>
		/// URI built from the file path the interpreter was loaded from. The starting task is keyed
		/// under this URI in m_RunningTasks, so interpreter events for it resolve to the open
		/// TaskViewModel.
		/// </summary>
		private Uri StartingTempTaskUri { get; set; }

		/// <summary>
		/// The starting task's own workspace URI. GetCorrectedDictionaryTaskUri maps it to
		/// StartingTempTaskUri, and GetCorrectedWorkspaceTaskUri maps back.
		/// </summary>
		private Uri StartingTaskUri { get; set; }

        /// <summary>
        /// Parsed from task preferences in InitializeTaskInterpreter. This key and the three below
        /// are matched against every global key press in HookManager_KeyDown.
        /// </summary>
        private HotKey RunHotKey { get; set; }

        private HotKey StopHotKey { get; set; }

        private HotKey PauseHotKey { get; set; }

        private HotKey StepHotKey { get; set; }

		/// <summary>
		/// Watchdog around stopping. It is armed with TaskKillTimeoutMilliseconds before StopTask
		/// and disarmed afterwards. If it fires first, StopTimerFired raises ShowTaskTimeout.
		/// </summary>
		private System.Threading.Timer m_StopTimer;

		/// <summary>
		/// Status of a run driven through the simulator side; reported while no interpreter is set up.
		/// </summary>
		private ExecutionManagerStatus m_SimulatorStatus;

		#endregion

        #region Public Properties

        /// <summary>
        /// Names of the dataset properties shown as extra children when InspectEntireDataset is on.
        /// A new array is built on each call, so callers may change it freely.
        /// </summary>
        public static string[] GetDatasetPropertiesNames()
        {
            return new string[] { "Cached", "ColumnNames", "CurrentRow", "Datasource", "ExecutionDate", "RowsAffected", "SQLQuery", "TotalColumns", "TotalRows" };
        }

        /// <summary>
        /// True only in the Running state. A run stopped at a breakpoint or paused counts as not
        /// executing; see IsPaused.
        /// </summary>
        public bool IsExecuting
        {
            get
            {
                return null != TaskInterpreter && TaskInterpreter.State == TaskInterpreterState.Running;
            }
        }

        /// <summary>
        /// A breakpoint hit counts as paused, so pause-related UI treats both the same way.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                return null != TaskInterpreter && (TaskInterpreter.State == TaskInterpreterState.Paused || TaskInterpreter.State == TaskInterpreterState.AtBreakpoint);
            }
        }

        /// <summary>
        /// Union of IsExecuting and IsPaused: any live run, whether moving or halted. It is false
        /// for Initialized, Starting and Completed.
        /// </summary>
        public bool IsRunningState
        {
            get
            {
                return null != TaskInterpreter && (TaskInterpreter.State == TaskInterpreterState.Paused || TaskInterpreter.State == TaskInterpreterState.AtBreakpoint || TaskInterpreter.State == TaskInterpreterState.Running);
            }
        }

        /// <summary>
        /// Read through the interpreter when one exists; otherwise the stored simulator status is
        /// used. The interpreter's states are folded into the smaller ExecutionManagerStatus set.
        /// </summary>
        public ExecutionManagerStatus Status
        {
            get
            {
                ExecutionManagerStatus status = ExecutionManagerStatus.Idle;
                // With no interpreter, the simulator side's status is reported.
                if (null == TaskInterpreter)
                    status = m_SimulatorStatus;
                if (null != TaskInterpreter)
                {
                    // Initialized and Starting report as Running. Any unlisted state reports
                    // Idle.
                    switch (TaskInterpreter.State)
                    {
                        // A completed run reports Error only for a Failed result. Stopped,
                        // Aborted, CommFail and Success all report Finished.
                        case TaskInterpreterState.Completed:
                            if (TaskInterpreter.Result == TaskResult.Failed)
                                status = ExecutionManagerStatus.Error;
                            else
                                status = ExecutionManagerStatus.Finished;
                            break;
                        case TaskInterpreterState.Initialized:
                        case TaskInterpreterState.Starting:
                        case TaskInterpreterState.Running:
                            status = ExecutionManagerStatus.Running;
                            break;
                        case TaskInterpreterState.AtBreakpoint:
                            status = ExecutionManagerStatus.At_Breakpoint;
                            break;
                        case TaskInterpreterState.Paused:
                            status = ExecutionManagerStatus.Paused;
                            break;
                    }
                }
                return status;
            }
            // Writing this has no visible effect while an interpreter exists, because the getter
            // then ignores the stored value.
            private set
            {
                // Set by the simulator side only.
                m_SimulatorStatus = value;
            }
        }

        #endregion

		#region Events / Delegates
		public delegate void ShowDebugWindowChangedDelegate(bool closeWindow);

		/// <summary>
		/// Raised with false when the debug toolbar starts and with true when it is cleaned up.
		/// </summary>
		public event ShowDebugWindowChangedDelegate ShowDebugWindowChanged;
		/// <summary>
		/// This and the other Raise helpers invoke the event only when someone is subscribed, so
		/// with no listeners a raise does nothing.
		/// </summary>
		protected void RaiseShowDebugWindowChanged(bool closeWindow)
		{
			if (null != ShowDebugWindowChanged)
				ShowDebugWindowChanged(closeWindow);
		}

        public delegate void OpenAndShowTaskDelegate(Uri taskUri);

        /// <summary>
        /// Raised on each task start with the workspace URI, so the UI can open a task the
        /// interpreter entered, such as a subtask.
        /// </summary>
        public event OpenAndShowTaskDelegate OpenAndShowTask;
        protected void RaiseOpenAndShowTask(Uri taskUri)
        {
            if (null != OpenAndShowTask)
                OpenAndShowTask(taskUri);
        }

        public delegate void ShowTaskDelegate(TaskViewModel taskViewModel);

		/// <summary>
		/// Raised when a function starts or resumes, and when control returns from a subtask, so
		/// the UI brings that task forward.
		/// </summary>
		public event ShowTaskDelegate ShowTask;
		protected void RaiseShowTask(TaskViewModel taskViewModel)
		{
			if (null != ShowTask)
				ShowTask(taskViewModel);
		}

		public delegate void AddToOutputLogDelegate(OutputLogViewModel olvm);

		/// <summary>
		/// Every log line from the handlers below goes through this event, including state changes,
		/// step errors and debug output.
		/// </summary>
		public event AddToOutputLogDelegate AddToOutputLog;
		protected void RaiseAddToOutputLog(OutputLogViewModel olvm)
		{
			if (null != AddToOutputLog)
				AddToOutputLog(olvm);
		}

		public delegate void UpdateInspectWindowDelegate(TaskViewModel task, IVariableModel variable);

		/// <summary>
		/// Raised after each variable evaluation and after each dataset row is filled, with the
		/// task the variable belongs to.
		/// </summary>
		public event UpdateInspectWindowDelegate UpdateInspectWindow;
		protected void RaiseUpdateInspectWindow(TaskViewModel task, IVariableModel variable)
		{
			if (null != UpdateInspectWindow)
				UpdateInspectWindow(task, variable);
		}

		public delegate void ShowTaskTimeoutDelegate();

		/// <summary>
		/// Raised only from StopTimerFired, when a stop has not finished within the kill timeout.
		/// </summary>
		public event ShowTaskTimeoutDelegate ShowTaskTimeout;
		protected void RaiseShowTaskTimeout()
		{
			if (null != ShowTaskTimeout)
				ShowTaskTimeout();
		}

        public delegate void TaskInterpreterStatusChangedDelegate();    //This is used to update the toolbar items and the task chooser icon for when the interpreter is done running.
        public event TaskInterpreterStatusChangedDelegate TaskInterpreterStatusChanged;
        /// <summary>
        /// Raised after every interpreter state change, before a communication failure disposes the
        /// interpreter.
        /// </summary>
        protected void RaiseTaskInterpreterStatusChanged()
        {
            if (null != TaskInterpreterStatusChanged)
                TaskInterpreterStatusChanged();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Prepares a fresh interpreter for a task saved at filepath. The order is: hotkeys,
        /// dispose any previous interpreter, create the new one, apply settings and license, start
        /// the debug toolbar, register the task, load the file, subscribe handlers. Exceptions
        /// inside the try are handed to ExceptionManager and are not rethrown. The method then
        /// continues, so an interpreter that failed to load still gets its name and handlers.
        /// </summary>
        internal void InitializeTaskInterpreter(TaskViewModel task, string filepath, AutoMate.Tasks.IDispatcher dispatcher)
        {
            //We need to grab the toolbar run key before doing anything else only becasue sometimes they configure it to the debug dialog.
            RunHotKey = HotKey.ParseHotKey(task.Preferences.ToolbarRunKeys.ToLower() == "none" ? string.Empty : task.Preferences.ToolbarRunKeys);
            // The "none" test is case-insensitive because of ToLower, so "None" or "NONE" also
            // yield an empty hotkey string.
            StopHotKey = HotKey.ParseHotKey(task.Preferences.ToolbarStopKeys.ToLower() == "none" ? string.Empty : task.Preferences.ToolbarStopKeys);
            PauseHotKey = HotKey.ParseHotKey(task.Preferences.ToolbarPauseKeys.ToLower() == "none" ? string.Empty : task.Preferences.ToolbarPauseKeys);
            StepHotKey = HotKey.ParseHotKey(task.Preferences.ToolbarStepThroughKeys.ToLower() == "none" ? string.Empty : task.Preferences.ToolbarStepThroughKeys);

            /*
			 * Global Task Settings
			 * use as AgentSettings because they are not task specific
			 */
            DisposeTaskInterpreter();
            // Created before the try so the lines after the catch always have an instance, even
            // when settings or file loading throw.
            TaskInterpreter = new AutoMateInterpreterThreaded(dispatcher, true, false);
            // Default settings, used when no global settings are available.
            var settings = new InterpreterSettingsConstruct();
            try
            {
                // The null-conditional chain keeps the defaults when App.Instance, Gtc or its
                // settings are missing.
                if (App.Instance?.Gtc?.InterpreterSettings != null)
                {
                    settings = App.Instance.Gtc.InterpreterSettings;
                }
				// Load the managed service config file for cached credentials for the Run As task
				var taskservicePath = InfoManager.GetTaskServiceConfigFilePathAndName();
				// Only an existing task service config file contributes ManagedTaskFolder.
				// Otherwise that setting stays as the global or default value.
				if (File.Exists(taskservicePath))
				{
					var taskServiceConfig = AutoMate.Interpreter.RuntimeSettingsUtilities.RuntimeSettingsFromFile(taskservicePath);
					settings.ManagedTaskFolder = taskServiceConfig.ManagedTaskFolder;
				}

				// A license is attached only when it exists and BPA_Dev is positive. Otherwise the
				// interpreter's License is left untouched.
				if (null != App.Instance.License && App.Instance.License.BPA_Dev > 0)
				{
					TaskInterpreter.License = App.Instance.License;
				}
				// The settings are secured before being handed to the interpreter on the next
				// line.
				AutoMate.Constructs.v11.TransportHelper.SecureAgentPropertiesContructForRuntime(settings, true);
				TaskInterpreter.TaskSettings = settings;

				// Runs after the settings are applied, so an exception thrown earlier in the try
				// skips the keyboard hook and the debug window.
				StartDebugToolbar();

				// The file path becomes the key the interpreter reports for the starting task. A
				// path that Uri cannot parse throws here and ends in the catch.
				StartingTempTaskUri = new Uri(filepath);
				StartingTaskUri = task.TaskUri;
				// Both maps are emptied so no task or structure record from an earlier run is
				// used. Then the starting task is registered under its temporary URI.
				m_RunningTasks.Clear();
				m_StructureCreatedArgs.Clear();
				m_RunningTasks.Add(StartingTempTaskUri, task);

				// Encrypted tasks need the password to be loaded. Others load with the path alone.
				if (task.IsEncrypted)
					TaskInterpreter.InitializeWithFile(filepath, task.EncryptionPassword);
				else
					TaskInterpreter.InitializeWithFile(filepath);			//Get the interpreter ready to kickoff the task
			}
			catch (Exception e)
			{
				// Any failure in setup is reported and swallowed. Callers receive no signal that
				// the interpreter may not be initialized.
				ExceptionManager.HandleException(e);
			}

            // Uses GetTaskName on the label instead of the file name, so the debugger title shows
            // the task's display name.
            TaskInterpreter.TaskName = TaskViewModel.GetTaskName(task.Label);          //Set the task name so that when a debugger is started with the task open, the task's name gets placed in the title.

            // Subscribing happens once per new instance. DisposeTaskInterpreter above detached the
            // handlers from the previous one.
            SubscribeEventHandlers();

            //Collect to make sure the file handle for the opened task file is released
            GC.Collect(3, GCCollectionMode.Optimized);
            // Collects and then blocks until pending finalizers have run, so objects holding the
            // task file can release it before the method returns.
            GC.WaitForPendingFinalizers();

        }

        /// <summary>
        /// A new run instance is prepared only when there is no interpreter or the last run
        /// completed. If InitializeRunInstance then returns false, nothing starts. A paused
        /// interpreter skips this and is started again directly. Any context other than AllSteps
        /// sets the current function as the entry point, so the run begins there.
        /// </summary>
        internal void StartTask(TaskViewModel task, TaskExecutionContext taskExecutionContext = TaskExecutionContext.AllSteps)
        {
            if ((null == TaskInterpreter || TaskInterpreter.HasCompleted) && !task.InitializeRunInstance(taskExecutionContext))
                return;

			if (taskExecutionContext != TaskExecutionContext.AllSteps)
				TaskInterpreter.EntrypointFunctionName = task.CurrentFunction.Name;

            // Clearing the flag keeps TaskInterpreter_OnTaskResumedFromSubtask from calling
            // StopExecution during this run.
            m_StopRequested = false;
            TaskInterpreter.StartTask();
        }

        internal void StopExecution()
        {
            // Without an interpreter the simulator side is stopped. Debugging counts as active
            // even when Status is not Running, so a debug session can always be stopped here.
            if (null == TaskInterpreter && (Status == ExecutionManagerStatus.Running || Status == ExecutionManagerStatus.Initializing || Status == ExecutionManagerStatus.Paused || IsDebugging))
            {
                // Simulator stop: its timer is halted, the pause flag is cleared and the simulator
                // is detached before Status is set to Stopped.
                m_DispatcherTimer.Stop();
                m_IsPaused = false;
                DetachSimulator();
                Status = ExecutionManagerStatus.Stopped;
            }

            // The simulator side is handled above; a finished run leaves the interpreter nothing
            // to stop, so repeated calls do nothing.
            if (null == TaskInterpreter)
                return;
            if (TaskInterpreter.HasCompleted)
                return;
			// Due time and period are both the kill timeout. For example, with 5000 ms,
			// StopTimerFired runs if StopTask and CleanupDebugToolbar have not returned within
			// five seconds. StopTimerFired disarms the timer, so it fires at most once per arming.
			m_StopTimer.Change(App.Instance.Preferences.TaskKillTimeoutMilliseconds, App.Instance.Preferences.TaskKillTimeoutMilliseconds);
			m_StopRequested = true;		//Don't want to reset breakpoints when resuming from a child function
			// After the stop request the keyboard hook is removed and the debug window is closed,
			// then the watchdog is disarmed.
			TaskInterpreter.StopTask();
            CleanupDebugToolbar();
			m_StopTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Without an interpreter the simulator side is paused. Its pause flag is set in every
        /// case, even if nothing was running, so the next ContinueExecution always acts.
        /// </summary>
        internal void PauseExecution()
        {
            if (null == TaskInterpreter)
            {
                if (Status == ExecutionManagerStatus.Running)
                {
                    m_DispatcherTimer.Stop();
                    Status = ExecutionManagerStatus.Paused;
                }
                else if (IsDebugging && m_ExecutionDelayHelper.IsStarted)
                {
                    m_ExecutionDelayHelper.Pause();
                }

                m_IsPaused = true;
                return;
            }
            // Only asks the interpreter to pause. The resulting state change arrives later through
            // TaskInterpreter_OnTaskPaused and OnTaskStateChanged.
            TaskInterpreter.PauseTask();
        }

		/// <summary>
		/// From Paused or AtBreakpoint it steps from the current position. In any other state it
		/// first prepares a new AllSteps run instance and, if that succeeds, steps into its first
		/// step. If preparation fails, nothing happens. A Running interpreter takes the second path
		/// as well.
		/// </summary>
		internal void StepInto(TaskViewModel task)
		{
			if (null != TaskInterpreter && (TaskInterpreter.State == TaskInterpreterState.Paused || TaskInterpreter.State == TaskInterpreterState.AtBreakpoint))
			{
				m_StopRequested = false;		//Don't want to reset breakpoints when resuming from a child function
				TaskInterpreter.StepInto();
			}
			else if (task.InitializeRunInstance(TaskExecutionContext.AllSteps))
			{
				m_StopRequested = false;	//Don't want to reset breakpoints when resuming from a child function
				TaskInterpreter.StepInto();
			}
		}

        #endregion

        #region AutMateInterpreter interation

        /// <summary>
        /// Registers a task the interpreter has loaded, such as a subtask. The corrected URI keeps
        /// the starting task under its temporary key, and an existing entry is not replaced.
        /// </summary>
        internal void TaskLoaded(TaskViewModel taskViewModel)
        {
            Uri key = GetCorrectedDictionaryTaskUri(taskViewModel.TaskUri);
            if (!m_RunningTasks.ContainsKey(key))
                m_RunningTasks.Add(key, taskViewModel);

            // All is used only to visit every function. The lambda always returns true, so no
            // function is skipped and each one has its variables' child items cleared.
            taskViewModel.Functions.All(f => { f.VariableCollection.ClearAllChildItems(); return true; });
            // Reapplies breakpoints to the interpreter. TaskInterpreter has to be set when a task
            // is loaded.
            ResetBreakpoints(taskViewModel);
        }

        internal void VariableExpanded(TaskViewModel taskViewModel, IVariableModel variable)
        {
            Uri key = GetCorrectedDictionaryTaskUri(taskViewModel.TaskUri);
            // The key is corrected so the starting task is found under its temporary URI.
            VariableExpanded(key, variable);
        }

        /// <summary>
        /// Adds the variable's children to the UI and then evaluates each child. An unregistered
        /// task URI makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private void VariableExpanded(Uri taskUri, IVariableModel variable)
        {
            m_RunningTasks[taskUri].AddChildVariablesToVariableCollectionOnUI(variable);

            EvaluateChildVariables(taskUri, variable);
        }

		/// <summary>
		/// Re-arms the stop watchdog for a full timeout from now, which postpones ShowTaskTimeout.
		/// </summary>
		internal void ResetTimeout()
		{
			m_StopTimer.Change(App.Instance.Preferences.TaskKillTimeoutMilliseconds, App.Instance.Preferences.TaskKillTimeoutMilliseconds);
		}

        internal void ResetBreakpoints(TaskViewModel task)
        {
            foreach (var function in task.Functions)
                TaskInterpreter.RemoveAllBreakpoints(function.Name);

            List<Breakpoint> Breakpoints = task.GetBreakPoints();

            foreach (var bp in Breakpoints)
                foreach (var lineNumber in bp.Lines)
                    TaskInterpreter.SetBreakpoint(bp.FunctionName, lineNumber, new RuntimeBreakpoint());
        }

        /// <summary>
        /// Datasets are filled in one pass from a DataTable, and other variables evaluate their
        /// children one by one. Afterwards any cancel request for this variable's name is cleared,
        /// so it cannot stop the next inspection.
        /// </summary>
        internal void InspectVariable(TaskViewModel taskViewModel, IVariableModel variable)
        {
            if (variable.AMType == AMVariableType.Dataset)
                InspectDataset(taskViewModel, variable);
            else
            {
                Uri key = GetCorrectedDictionaryTaskUri(taskViewModel.TaskUri);
                EvaluateChildVariables(key, variable);
            }

            if (CancelRequestedVariableName == variable.Name)
                CancelRequestedVariableName = null;
        }

        #endregion

        #region Deep Evaluation

        /// <summary>
        /// Sets the name that the loops in InspectDataset and EvaluateChildVariables compare
        /// against, and then break on. A background task clears it after 300 ms, so only
        /// evaluations running in that window see the cancel.
        /// </summary>
        internal void CancelVariableEvaluation(string variableName)
        {
            CancelRequestedVariableName = variableName;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(300);
                CancelRequestedVariableName = null;
            });
        }

        /// <summary>
        /// Fetches the whole dataset as one DataTable and copies its cells into the existing row
        /// and cell children. No cell is evaluated separately.
        /// </summary>
        private void InspectDataset(TaskViewModel taskViewModel, IVariableModel variable)
        {
            Uri key = GetCorrectedDictionaryTaskUri(taskViewModel.TaskUri);

            // Any exception, such as a column missing from the DataTable or the interpreter
            // failing, silently ends the fill. Rows already copied keep their new values.
            try
            {
                DataTable dataTable = TaskInterpreter.EvaluateDataset(variable.Name);
                if (null != dataTable)
                {
                    // Counts only rows that are copied. The Undefined children that
                    // ReEvaluateDatasetColumns places before the rows are skipped without
                    // advancing it, so the index stays aligned with DataTable rows.
                    int rowIndex = 0;
                    foreach (IVariableModel row in variable.Children)
                    {
                        if (CancelRequestedVariableName == variable.Name)
                            break;

                        if (row.AMType == AMVariableType.Undefined)
                            continue;

                        foreach (IVariableModel column in row.Children)
                        {
                            // The column key is the cell name without the row prefix. For example,
                            // "ds(1).Name" minus "ds(1)" leaves ".Name", and dropping the dot
                            // gives "Name".
                            string delimiter = column.Name.Replace(row.Name, string.Empty);
                            if (delimiter.StartsWith("."))
                                delimiter = delimiter.Remove(0, 1);
                            column.CurrentValue = dataTable.Rows[rowIndex][delimiter].ToString();
                        }
                        // The inspect window is updated once per row, after all of that row's
                        // cells are set.
                        RaiseUpdateInspectWindow(m_RunningTasks[key], row);
                        rowIndex++;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Public entry point. It maps the workspace URI to the dictionary key before rebuilding.
        /// </summary>
        internal Dictionary<IVariableModel, List<CollectionItemViewModelBase>> ReEvaluateDatasetColumns(TaskViewModel taskViewModel, IVariableModel variable)
        {
            Uri key = GetCorrectedDictionaryTaskUri(taskViewModel.TaskUri);
            return ReEvaluateDatasetColumns(key, variable);
        }

        /// <summary>
        /// Rebuilds a dataset's child tree from the interpreter's properties and returns it as
        /// parent-to-children lists for the UI to merge. The dataset's own Children are cleared
        /// here. With InspectEntireDataset on, column and property entries come first as Undefined
        /// children. Rows follow, named with 1-based indexes, each holding one DatasetCell per
        /// column. For example, "ds" with two rows and columns A and B gives ds(1) and ds(2), and
        /// ds(1) holds ds(1).A and ds(1).B. If the lookup is not a dataset, the result is empty.
        /// </summary>
        private Dictionary<IVariableModel, List<CollectionItemViewModelBase>> ReEvaluateDatasetColumns(Uri taskUri, IVariableModel variable)
        {
            Dictionary<IVariableModel, List<CollectionItemViewModelBase>> CacheVariables = new Dictionary<IVariableModel, List<CollectionItemViewModelBase>>();

            if (null != TaskInterpreter)
            {
                // Properties are looked up under "Scope.Name", unlike the cell names built below,
                // which omit the scope.
                string datasetQualifiedName = string.Format("{0}.{1}", variable.ScopeName, variable.Name);
                AutoMateVariables.VariablePropertiesOfTypeDataset varProps = TaskInterpreter.GetVariablePropertiesForVariableName(datasetQualifiedName) as AutoMateVariables.VariablePropertiesOfTypeDataset;
                if (null != varProps)
                {
                    CacheVariables.Add(variable, new List<CollectionItemViewModelBase>());
                    variable.Children.Clear();

                    if (App.Instance.Preferences.InspectEntireDataset)
                    {
                        if (null != varProps.ColumnNames)
                            foreach (var column in varProps.ColumnNames)
                            {
                                IVariableModel childColVariable;
                                // Children take the parent's kind. A task-level variable gets
                                // TaskVariableViewModel children; any other parent is cast to
                                // VariableViewModel and its children are tied to the same step.
                                if (variable is TaskVariableViewModel)
                                    childColVariable = TaskVariableViewModel.FromVariable(new Variable() { Accessibility = variable.Accessibility, Type = AMVariableType.Undefined, Name = string.Format("{0}.{1}", variable.Name, column) });
                                else
                                    childColVariable = new VariableViewModel(((VariableViewModel)variable).Step, false) { Name = string.Format("{0}.{1}", variable.Name, column), AMType = AMVariableType.Undefined };

                                childColVariable.Parent = variable;
                                CacheVariables[variable].Add((CollectionItemViewModelBase)childColVariable);
                            }

						// The dataset properties from GetDatasetPropertiesNames, added as
						// Undefined children after the columns.
						var propertyNames = GetDatasetPropertiesNames();

						foreach (var column in propertyNames)
						{
							IVariableModel childColVariable;
							if (variable is TaskVariableViewModel)
								childColVariable = TaskVariableViewModel.FromVariable(new Variable() { Type = AMVariableType.Undefined, Name = string.Format("{0}.{1}", variable.Name, column) });
							else
								childColVariable = new VariableViewModel(((VariableViewModel)variable).Step, false) { Name = string.Format("{0}.{1}", variable.Name, column), AMType = AMVariableType.Undefined };

							childColVariable.Parent = variable;
							CacheVariables[variable].Add((CollectionItemViewModelBase)childColVariable);
						}
					}

					// Row names are 1-based while the loop is 0-based, so rowIndex 0 becomes
					// "ds(1)".
					for (int rowIndex = 0; rowIndex < varProps.TotalRows; rowIndex++)
                    {
                        IVariableModel rowVariable;
                        string rowName = string.Format("{0}({1})", variable.Name, rowIndex + 1);
                        if (variable is TaskVariableViewModel)
                            rowVariable = TaskVariableViewModel.FromVariable(new Variable() { Accessibility = variable.Accessibility, Type = AMVariableType.DatasetRow, Name = rowName });
                        else
                            rowVariable = new VariableViewModel(((VariableViewModel)variable).Step, false) { Name = rowName, AMType = AMVariableType.DatasetRow };

                        rowVariable.Parent = variable;
                        CacheVariables[variable].Add((CollectionItemViewModelBase)rowVariable);
                        // Each row gets its own entry, so the result holds the dataset plus one
                        // key per row.
                        CacheVariables.Add(rowVariable, new List<CollectionItemViewModelBase>());

                        //populate each row and evaluate columns
                        foreach (var column in varProps.ColumnNames)
                        {
                            IVariableModel cellVariable;
                            if (variable is TaskVariableViewModel)
                                cellVariable = TaskVariableViewModel.FromVariable(new Variable() { Accessibility = variable.Accessibility, Type = AMVariableType.DatasetCell, Name = string.Format("{0}.{1}", rowName, column) });
                            else
                                cellVariable = new VariableViewModel(((VariableViewModel)variable).Step, false) { Name = string.Format("{0}.{1}", rowName, column), AMType = AMVariableType.DatasetCell };

                            cellVariable.Parent = rowVariable;
                            CacheVariables[rowVariable].Add((CollectionItemViewModelBase)cellVariable);
                        }
                    }
                }
            }

            return CacheVariables;
        }

        /// <summary>
        /// Evaluates "name.CurrentRow" through EvaluateExpression, so any failure yields an empty
        /// string.
        /// </summary>
        internal string GetDatasetCurrentRow(TaskViewModel taskViewModel, string datasetName)
        {
            Uri taskUri = GetCorrectedDictionaryTaskUri(taskViewModel.TaskUri);
            return EvaluateExpression(taskUri, string.Format("{0}.CurrentRow", datasetName));
        }

        /// <summary>
        /// Looks the dataset up by the name exactly as given, with no scope prefix added. It
        /// returns the interpreter's own column list, or a new empty list when there is no
        /// interpreter, no dataset properties or no column names.
        /// </summary>
        internal List<string> GetDatasetColumns(TaskViewModel taskViewModel, string datasetName)
        {
            if (null != TaskInterpreter)
            {
                Uri taskUri = GetCorrectedDictionaryTaskUri(taskViewModel.TaskUri);

                AutoMateVariables.VariablePropertiesOfTypeDataset varProps = TaskInterpreter.GetVariablePropertiesForVariableName(datasetName) as AutoMateVariables.VariablePropertiesOfTypeDataset;
                if (null != varProps)
                    if (null != varProps.ColumnNames)
                        return varProps.ColumnNames;
            }
            return new List<string>();
        }

        internal Dictionary<IVariableModel, List<CollectionItemViewModelBase>> ReEvaluateArrayDimensions(TaskViewModel taskViewModel, IVariableModel variable)
        {
            Uri taskUri = GetCorrectedDictionaryTaskUri(taskViewModel.TaskUri);
            // The workspace URI is mapped to the dictionary key before the array is expanded.
            return ReEvaluateArrayDimensions(taskUri, variable);
        }

        /// <summary>
        /// Builds one child per array cell, typed from the array's element type. The element type
        /// is read under the plain name, while the dimensions are read under "Scope.Name".
        /// </summary>
        private Dictionary<IVariableModel, List<CollectionItemViewModelBase>> ReEvaluateArrayDimensions(Uri taskUri, IVariableModel variable)
        {
            Dictionary<IVariableModel, List<CollectionItemViewModelBase>> CacheVariables = new Dictionary<IVariableModel, List<CollectionItemViewModelBase>>();

            if (null != TaskInterpreter)
            {
                if (!CacheVariables.ContainsKey(variable))
                    CacheVariables.Add(variable, new List<CollectionItemViewModelBase>());

                var arrayProps = TaskInterpreter.GetVariablePropertiesForVariableName(variable.Name);
                // Element types without a case below, and a missing properties lookup, leave the
                // cells as ArrayCell.
                AMVariableType itemType = AMVariableType.ArrayCell;
                if (null != arrayProps)
                {
                    switch (arrayProps.VariableType)
                    {
                        case AutoMateVariables.AutoMateVariableType.Number:
                            itemType = AMVariableType.Number;
                            break;
                        case AutoMateVariables.AutoMateVariableType.Dataset:
                            itemType = AMVariableType.Dataset;
                            break;
                        case AutoMateVariables.AutoMateVariableType.Structure:
                            itemType = AMVariableType.Structure;
                            break;
                        case AutoMateVariables.AutoMateVariableType.Boolean:
                            itemType = AMVariableType.Boolean;
                            break;
                        case AutoMateVariables.AutoMateVariableType.DateTime:
                            itemType = AMVariableType.DateTime;
                            break;
                        default:
                            break;
                    }
                }

				string arrayQualifiedName = string.Format("{0}.{1}", variable.ScopeName, variable.Name);
                // Dimensions are used here in their stored order. The structure paths reverse them
                // before building cell names.
                AutoMateVariables.VariablePropertiesOfTypeArray varProps = (AutoMateVariables.VariablePropertiesOfTypeArray)TaskInterpreter.GetVariablePropertiesForVariableName(arrayQualifiedName);
                if (null != varProps)
                {
                    List<int> bounds = varProps.Dims.ToList();
                    try
                    {
                        // Leading zero dimensions are dropped. If every dimension is zero, the
                        // emptied list throws on indexing and the catch leaves the array with no
                        // cells. For example, dims [0, 2, 3] become [2, 3], which yields cells
                        // arr(0,0) through arr(1,2).
                        while (bounds[0] == 0 )
                            bounds.RemoveAt(0);

						var arrayCellNames = GetArrayCellName(bounds).ToList();
                        foreach (var cell in arrayCellNames)
                        {
                            IVariableModel temp;
                            if (variable is TaskVariableViewModel)
                                temp = TaskVariableViewModel.FromVariable(new Variable() { Accessibility = variable.Accessibility, Type = itemType, Name = string.Format("{0}({1})", variable.Name, cell) });
                            else
                                temp = new VariableViewModel(((VariableViewModel)variable).Step, false) { Name = string.Format("{0}({1})", variable.Name, cell), AMType = itemType };

                            temp.Parent = variable;
                            CacheVariables[variable].Add((CollectionItemViewModelBase)temp);
                        }
                    }
                    catch { }
                }
            }

            return CacheVariables;
        }

        /// <summary>
        /// Maps the workspace URI and then rebuilds the structure's subtree.
        /// </summary>
        private Dictionary<IVariableModel, List<CollectionItemViewModelBase>> ReEvaluateStructure(TaskViewModel taskViewModel, IVariableModel variable)
        {
            Uri taskUri = GetCorrectedDictionaryTaskUri(taskViewModel.TaskUri);
            return ReEvaluateStructure(taskUri, variable);
        }

        /// <summary>
        /// Builds the children of a structure, or of an array of structures, from interpreter
        /// properties. For an array that has a recorded StructureCreatedArgs under firstParent, the
        /// recorded field names become children. Any other array gets one Structure-typed cell per
        /// element. A plain structure gets its fields. Fields that are arrays are then expanded
        /// into cells, and fields that are structures get one further level of fields. The returned
        /// dictionary can therefore hold several parent keys.
        /// </summary>
        private Dictionary<IVariableModel, List<CollectionItemViewModelBase>> ReEvaluateStructure(Uri taskUri, IVariableModel variable)
        {
            Dictionary<IVariableModel, List<CollectionItemViewModelBase>> CacheVariables = new Dictionary<IVariableModel, List<CollectionItemViewModelBase>>();
            // First name segment, for example "a" from "a.b.c". A differing full name means the
            // variable is nested.
            var varName = GetBaseVariableName(variable.Name);

            AutoMateVariables.VariableProperties varProps = TaskInterpreter.GetVariablePropertiesForVariableName(variable.Name);
            // Key used to look up a recorded structure definition: the parent's name when there is
            // a parent, otherwise the variable's own name.
            var firstParent = !(variable.Parent != null) ? variable.Name : variable.Parent.Name;

            if (varName != variable.Name)
            {
                // For a dotted name, this locates the deepest tree node that already matches a
                // prefix of the name, starting below the top-level variable.
                variable = GetParentVariable(variable.Name, variable as VariableViewModel, 1);	//Don't want to rename it yet, because then GetParentVariable can't find what it needs

                AMVariableType parentType = AMVariableType.Structure;
                if ((varProps is AutoMateVariables.VariablePropertiesOfTypeArray) && !m_StructureCreatedArgs.ContainsKey(firstParent))
                    parentType = AMVariableType.ArrayStructure;

                VariableViewModel parentVariable = new VariableViewModel(((VariableViewModel)variable).Step, false)
                {   //it's the parent that is the actual variable name here, not the child leaf on the tree...something to keep in mind
                    Name = variable.Name,
                    AMType = parentType
                };
                parentVariable.Parent = variable;
                if (!variable.Name.Equals(parentVariable.Name))
                {
                    CacheVariables.Add(variable, new List<CollectionItemViewModelBase>() { parentVariable });
					m_RunningTasks[taskUri].AddChildVariablesToVariableOnUI(CacheVariables, false);

                    variable = parentVariable;
                    CacheVariables.Clear();
                }
            }

            if (varProps is AutoMateVariables.VariablePropertiesOfTypeArray)
            {
                if (m_StructureCreatedArgs.ContainsKey(firstParent))
                {   //create fields variables and structure variables but not array variables
                    CacheVariables.Add(variable, GetStructureFieldVariables(variable as VariableViewModel, m_StructureCreatedArgs[firstParent].FieldNames.ToList()));
                }
                else
                {   //create array variables only
                    AutoMateVariables.VariablePropertiesOfTypeArray vart = (AutoMateVariables.VariablePropertiesOfTypeArray)varProps;
					
					//Create Array for structure contained arrays
                    List<int> bounds = vart.Dims.Reverse().ToList();
                    try
                    {
                        while (bounds[0] == 0)
                            bounds.RemoveAt(0);

						var arrayCellNames = GetArrayCellName(bounds).ToList();
                        CacheVariables.Add(variable, new List<CollectionItemViewModelBase>());

                        foreach (var cellName in arrayCellNames)
                        {
                            var temp = new VariableViewModel(((VariableViewModel)variable).Step, false) { Name = string.Format("{0}({1})", variable.Name, cellName), AMType = AMVariableType.Structure};
                            temp.Parent = variable;
                            CacheVariables[variable].Add((CollectionItemViewModelBase)temp);
                        }
                    }
                    catch { }
                }
            }
            else if (varProps is AutoMateVariables.VariablePropertiesOfTypeStructure)
            {	//create fields variables only
                AutoMateVariables.VariablePropertiesOfTypeStructure vart = (AutoMateVariables.VariablePropertiesOfTypeStructure)varProps;

                // Field names containing '(' become ArrayStructure children named without the
                // parentheses. Other fields that the interpreter reports as arrays are also marked
                // ArrayStructure.
                var fieldVariableViewModels = GetStructureFieldVariables((VariableViewModel)variable, vart.FieldNames);
                CacheVariables.Add(variable, fieldVariableViewModels);

                foreach (IVariableModel field in fieldVariableViewModels)        //now deal structure or arrays which may be fields to structures
                {
                    var childVarProps = TaskInterpreter.GetVariablePropertiesForVariableName(field.Name);
                    if (childVarProps is AutoMateVariables.VariablePropertiesOfTypeArray)
                    {
                        // Only the field's own cell list is taken from the array expansion; other
                        // keys in that result are ignored.
                        var arrayProps = ReEvaluateArrayDimensions(taskUri, field);
                        CacheVariables.Add(field, arrayProps[field]);
                    }
                    else if (childVarProps is AutoMateVariables.VariablePropertiesOfTypeStructure)
                    {
                        AutoMateVariables.VariablePropertiesOfTypeStructure vart2 = (AutoMateVariables.VariablePropertiesOfTypeStructure)childVarProps;
                        var childfieldVariableViewModels = GetStructureFieldVariables((VariableViewModel)field, vart2.FieldNames);
                        CacheVariables.Add(field, childfieldVariableViewModels);
                    }
                }
            }

            return CacheVariables;
        }

        /// <summary>
        /// Paused or at a breakpoint, it returns the live stack. After a completed run with an
        /// error stack, it returns two header rows for the error code and text, followed by the
        /// error frames flagged as errors. In every other case the list is empty. Each frame's task
        /// file has to be registered in m_RunningTasks, or the indexer throws.
        /// </summary>
        internal List<CallStackViewModel> GetCurrentCallStack()
        {
            List<CallStackViewModel> returnStack = new List<CallStackViewModel>();

            if (null != TaskInterpreter)
            {
                if (TaskInterpreter.State == TaskInterpreterState.Paused || TaskInterpreter.State == TaskInterpreterState.AtBreakpoint)
                    foreach (RuntimeStackItem item in TaskInterpreter.TaskStack)
                        returnStack.Add(CallStackViewModel.GetCallStackViewModel(m_RunningTasks[item.TaskFile].TaskUri, item.TaskName, item.TaskFunctionName, item.StepNumber));
                else if (TaskInterpreter.State == TaskInterpreterState.Completed && TaskInterpreter.ErrorStack != null && TaskInterpreter.ErrorStack.StackItems.Count > 0)
                {
                    returnStack.Add(CallStackViewModel.GetErrorEntryCallStackViewModel(string.Format(R.ExecutionCallStackErrorCodeFormatString, TaskInterpreter.ErrorStack.ErrorCode)));
                    returnStack.Add(CallStackViewModel.GetErrorEntryCallStackViewModel(string.Format(R.ExecutionCallStackErrorTextFormatString, TaskInterpreter.ErrorStack.ErrorText)));

                    foreach (RuntimeStackItem item in TaskInterpreter.ErrorStack.StackItems)
                        returnStack.Add(CallStackViewModel.GetCallStackViewModel(m_RunningTasks[item.TaskFile].TaskUri, item.TaskName, item.TaskFunctionName, item.StepNumber, true));
                }
            }
            return returnStack;
        }

        #endregion

        #region Shallow Evaluation

        /// <summary>
        /// Runs in the background so the UI thread is not blocked. Children up to two levels deep
        /// are built and merged into the UI without clearing, and then only the variable itself is
        /// evaluated. Tasks that are not registered are ignored.
        /// </summary>
        internal void ProbeForChildItemsAndShallowEvaluate(TaskViewModel taskViewModel, IVariableModel variable)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Uri taskUri = GetCorrectedDictionaryTaskUri(taskViewModel.TaskUri);
                if (m_RunningTasks.ContainsKey(taskUri))
                {
                    Dictionary<IVariableModel, List<CollectionItemViewModelBase>> cacheVariables = ProbeForChildItems(taskViewModel, variable, taskUri);
                    if (cacheVariables.Count > 0)
                        m_RunningTasks[taskUri].AddChildVariablesToVariableOnUI(cacheVariables, false);

                    EvaluateVariable(taskUri, variable);
                }
            });
        }

        /// <summary>
        /// Builds children according to the variable type. Types other than array, dataset and the
        /// structure kinds return an empty dictionary. The top-level call (isLevel2 false) probes
        /// one level further. A child that already has children on the model has each of those
        /// probed; a child without children is probed itself. Calls with isLevel2 true never
        /// recurse, so the depth is bounded.
        /// </summary>
        private Dictionary<IVariableModel, List<CollectionItemViewModelBase>> ProbeForChildItems(TaskViewModel taskViewModel, IVariableModel variable, Uri taskUri, bool isLevel2 = false)
        {
            Dictionary<IVariableModel, List<CollectionItemViewModelBase>> cacheVariables = new Dictionary<IVariableModel, List<CollectionItemViewModelBase>>();

            switch (variable.AMType)
            {
                case AMVariableType.Array:
                    cacheVariables = ReEvaluateArrayDimensions(taskViewModel, variable);
                    break;
                case AMVariableType.Dataset:
                    cacheVariables = ReEvaluateDatasetColumns(taskViewModel, variable);
                    break;
                case AMVariableType.Structure:
                case AMVariableType.ArrayStructure:
                case AMVariableType.NestedStructure:
                    cacheVariables = ReEvaluateStructure(taskViewModel, variable);
                    break;
                default:
                    break;
            }

            if (!isLevel2)
            { // Go one layer deeper
                // The keys are copied because entries are added to the dictionary inside the loop,
                // and enumerating Keys while adding would throw.
                List<IVariableModel> cacheKeys = new List<IVariableModel>(cacheVariables.Keys);
                foreach (IVariableModel key in cacheKeys)
                foreach (IVariableModel levelTwoVariable in cacheVariables[key])
                    if (levelTwoVariable.Children.Count > 0)
                    {	
						// Keys already present are skipped, so a variable built in this pass is
						// not probed twice.
						foreach(IVariableModel childVariable in levelTwoVariable.Children)
						{
							//don't re-populate things we already know
							if (!cacheVariables.ContainsKey(childVariable))
							{
								var levelThreeCacheVariables = ProbeForChildItems(taskViewModel, childVariable, taskUri, true);
								foreach (var x in levelThreeCacheVariables.Keys)
								{
									cacheVariables.Add(x, levelThreeCacheVariables[x]);
								}
							}
						}
                    }
                else
                {
                    //don't re-populate things we already know
                    if (!cacheVariables.ContainsKey(levelTwoVariable))
                    {
                        var levelThreeCacheVariables = ProbeForChildItems(taskViewModel, levelTwoVariable, taskUri, true);
                        foreach (var x in levelThreeCacheVariables.Keys)
                        {
                            cacheVariables.Add(x, levelThreeCacheVariables[x]);
                        }
                    }
                }
            }

            return cacheVariables;
        }

        #endregion

        #region Interpreter Lifetime

        /// <summary>
        /// Disarms the stop watchdog and forgets all registered tasks and both start URIs, even
        /// when there is no interpreter. The handlers are detached before Shutdown, so this manager
        /// stops handling the old instance's events before it goes away. m_StructureCreatedArgs is
        /// not cleared here; InitializeTaskInterpreter clears it.
        /// </summary>
        internal void DisposeTaskInterpreter()
        {
            m_StopTimer.Change(Timeout.Infinite, Timeout.Infinite);
            m_RunningTasks.Clear();
            StartingTaskUri = null;
            StartingTempTaskUri = null;

            if (null != TaskInterpreter)
            {
                UnsubscribeEventHandlers();
                TaskInterpreter.Shutdown();
                TaskInterpreter = null;
            }
        }

        /// <summary>
        /// Attaches all eighteen handlers to the current interpreter. Each one has a matching
        /// removal in UnsubscribeEventHandlers, and any handler added here needs one there too, or
        /// it stays attached to a disposed instance.
        /// </summary>
        private void SubscribeEventHandlers()
        {
            TaskInterpreter.OnWriteToOutputLog += TaskInterpreter_OnWriteToOutputLog;
            TaskInterpreter.OnWriteToDebugOutput += TaskInterpreter_OnWriteToDebugOutput;
            TaskInterpreter.OnProgressChanged += TaskInterpreter_OnProgressChanged;
            TaskInterpreter.OnStepError += TaskInterpreter_OnStepError;
            TaskInterpreter.OnStepStarted += TaskInterpreter_OnStepStarted;
            TaskInterpreter.OnStepEnded += TaskInterpreter_OnStepEnded;
            TaskInterpreter.OnTaskStarted += TaskInterpreter_OnTaskStarted;
            TaskInterpreter.OnTaskEnded += TaskInterpreter_OnTaskEnded;
            TaskInterpreter.OnTaskPaused += TaskInterpreter_OnTaskPaused;
            TaskInterpreter.OnTaskStateChanged += TaskInterpreter_OnTaskStateChanged;
            TaskInterpreter.OnTaskResumedFromSubtask += TaskInterpreter_OnTaskResumedFromSubtask;
            TaskInterpreter.OnTaskFunctionStarted += TaskInterpreter_OnTaskFunctionStarted;
            TaskInterpreter.OnTaskFunctionEnded += TaskInterpreter_OnTaskFunctionEnded;
            TaskInterpreter.OnTaskFunctionResumed += TaskInterpreter_OnTaskFunctionResumed;
            TaskInterpreter.OnDatasetCreated += TaskInterpreter_OnDatasetCreated;
            TaskInterpreter.OnArrayCreated += TaskInterpreter_OnArrayCreated;
            TaskInterpreter.OnStructureCreated += TaskInterpreter_OnStructureCreated;
            TaskInterpreter.OnVariableCreated += TaskInterpreter_OnVariableCreated;
        }

        /// <summary>
        /// Mirror of SubscribeEventHandlers. It has to run while TaskInterpreter still refers to
        /// the instance being released.
        /// </summary>
        private void UnsubscribeEventHandlers()
        {
            TaskInterpreter.OnWriteToOutputLog -= TaskInterpreter_OnWriteToOutputLog;
            TaskInterpreter.OnWriteToDebugOutput -= TaskInterpreter_OnWriteToDebugOutput;
            TaskInterpreter.OnProgressChanged -= TaskInterpreter_OnProgressChanged;
            TaskInterpreter.OnStepError -= TaskInterpreter_OnStepError;
            TaskInterpreter.OnStepStarted -= TaskInterpreter_OnStepStarted;
            TaskInterpreter.OnStepEnded -= TaskInterpreter_OnStepEnded;
            TaskInterpreter.OnTaskStarted -= TaskInterpreter_OnTaskStarted;
            TaskInterpreter.OnTaskEnded -= TaskInterpreter_OnTaskEnded;
            TaskInterpreter.OnTaskPaused -= TaskInterpreter_OnTaskPaused;
            TaskInterpreter.OnTaskStateChanged -= TaskInterpreter_OnTaskStateChanged;
            TaskInterpreter.OnTaskResumedFromSubtask -= TaskInterpreter_OnTaskResumedFromSubtask;
            TaskInterpreter.OnTaskFunctionStarted -= TaskInterpreter_OnTaskFunctionStarted;
            TaskInterpreter.OnTaskFunctionEnded -= TaskInterpreter_OnTaskFunctionEnded;
            TaskInterpreter.OnTaskFunctionResumed -= TaskInterpreter_OnTaskFunctionResumed;
            TaskInterpreter.OnDatasetCreated -= TaskInterpreter_OnDatasetCreated;
            TaskInterpreter.OnArrayCreated -= TaskInterpreter_OnArrayCreated;
            TaskInterpreter.OnStructureCreated -= TaskInterpreter_OnStructureCreated;
            TaskInterpreter.OnVariableCreated -= TaskInterpreter_OnVariableCreated;
        }

        /// <summary>
        /// Returns the interpreter's result, or an empty string when evaluation throws or
        /// TaskInterpreter is null. A null returned by the interpreter is passed through unchanged,
        /// which OnStepEnded checks for.
        /// </summary>
        private string EvaluateExpression(Uri taskUri, string expression)
        {
            string result = string.Empty;
            try
            {
                result = TaskInterpreter.EvaluateExpression(expression);
            }
            catch (Exception)
            { }
            return result;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Task view models keyed by the URI the interpreter reports. The starting task is under
        /// its temporary file URI, and tasks added by TaskLoaded are under their own corrected URI.
        /// Most handlers check ContainsKey first; the plain indexer uses throw for unknown keys.
        /// </summary>
        readonly Dictionary<Uri, TaskViewModel> m_RunningTasks = new Dictionary<Uri, TaskViewModel>();
        /// <summary>
        /// Latest StructureCreatedArgs per structure variable name. A later event for the same name
        /// replaces the earlier one. ReEvaluateStructure uses it to choose between field children
        /// and cell children.
        /// </summary>
        readonly Dictionary<string, StructureCreatedArgs> m_StructureCreatedArgs = new Dictionary<string, StructureCreatedArgs>();

        /// <summary>
        /// Name of the variable whose evaluation should stop. It is set and cleared from different
        /// threads and compared by name only.
        /// </summary>
        private string CancelRequestedVariableName { get; set; }
        
        // When true, it means that the user has requested the task to stop.  
        // We don't want to do anything OnProgressChanged when a stop is requested because the user is expecting the entire task to go back into an unexecuting state, where as if this
        // is false, it means the user is issuing a ResetBreakpoints(function), resets breakpoints.
        bool m_StopRequested = false;

		/// <summary>
		/// Expands dimension sizes into every index combination, with the first size outermost. For
		/// example, [2, 3] seeds "0" and "1", then appends ",0", ",1" and ",2" to each and removes
		/// the seeds, leaving six entries from "0,0" to "1,2". An empty list gives no names, and a
		/// zero after the first size removes every entry. The passed list is emptied, so callers
		/// hand in a copy.
		/// </summary>
		private List<string> GetArrayCellName(List<int> bounds)
		{
			List<string> elements = new List<string>();
			if (bounds.Count > 0)
			{
				int pow = bounds[0];

				for (int i = 0; i < pow; i++)
					elements.Add($"{i}");

					// The first size has seeded the list, so it is removed before the remaining
					// sizes are applied.
					bounds.RemoveAt(0);

				while (bounds.Count > 0)
				{
					pow = bounds[0];

					// Only the entries that existed before this pass are extended. Removing that
					// many from the front leaves just the longer combinations.
					int count = elements.Count;
						for (int i = 0; i < count; i++)
							for (int j = 0; j < pow; j++)
								elements.Add($"{elements[i]},{j}");
					elements.RemoveRange(0, count);
						bounds.RemoveAt(0);
				}
			}
			return elements;
		}

		/// <summary>
		/// Creates one child per field, named "parent.field". A name containing '(' is cut at the
		/// parenthesis and typed Array; for example "Items(3)" becomes "p.Items". Those Array
		/// children are also returned in arrayCreateVariables, so the caller can expand their cells
		/// afterwards. All other fields are typed ArrayCell.
		/// </summary>
		private List<CollectionItemViewModelBase> GetStructureFieldVariables(VariableViewModel parentVariable, string[] fieldNames, out List<IVariableModel> arrayCreateVariables)
        {
            arrayCreateVariables = new List<IVariableModel>();
            List <CollectionItemViewModelBase> fieldsToAdd = new List<CollectionItemViewModelBase>();
            foreach (string fieldName in fieldNames)
            {
                string fieldFinalName = fieldName;
                AMVariableType type = AMVariableType.ArrayCell;

                int index = fieldName.IndexOf('(');
                if (index >= 0)
                {
                    fieldFinalName = fieldName.Substring(0, index);
                    type = AMVariableType.Array;
                }

                IVariableModel childVariable = new VariableViewModel(parentVariable.Step, false) { Name = string.Format("{0}.{1}", parentVariable.Name, fieldFinalName), AMType = type };
                childVariable.Parent = parentVariable;
                fieldsToAdd.Add((CollectionItemViewModelBase)childVariable);

                if (childVariable.AMType == AMVariableType.Array)
                    arrayCreateVariables.Add(childVariable);
            }
            return fieldsToAdd;
        }

        /// <summary>
        /// Variant without the out list. Parenthesised names become ArrayStructure. Other fields
        /// are checked against the interpreter under "parent.field" and upgraded to ArrayStructure
        /// when it reports an array.
        /// </summary>
        private List<CollectionItemViewModelBase> GetStructureFieldVariables(VariableViewModel parentVariable, List<string> fieldNames)
        {
            List <CollectionItemViewModelBase> fieldsToAdd = new List<CollectionItemViewModelBase>();
            foreach (string fieldName in fieldNames)
            {
                string fieldFinalName = fieldName;
                AMVariableType type = AMVariableType.ArrayCell;

                int index = fieldName.IndexOf('(');
                if (index >= 0)
                {
                    fieldFinalName = fieldName.Substring(0, index);
                    type = AMVariableType.ArrayStructure;
                }
                IVariableModel childVariable = new VariableViewModel(parentVariable.Step, false) { Name = string.Format("{0}.{1}", parentVariable.Name, fieldFinalName), AMType = type };
                childVariable.Parent = parentVariable;
                fieldsToAdd.Add((CollectionItemViewModelBase)childVariable);

                if (type != AMVariableType.ArrayStructure && type != AMVariableType.Array)
                {
                    var childProps = TaskInterpreter.GetVariablePropertiesForVariableName(childVariable.Name);
                    if (childProps is AutoMateVariables.VariablePropertiesOfTypeArray)
                    {
                        childVariable.AMType = AMVariableType.ArrayStructure;
                    }
                }
            }
            return fieldsToAdd;
        }

        /// <summary>
        /// Text before the first '.', or the whole name when there is no dot.
        /// </summary>
        private string GetBaseVariableName(string variableFullName)
        {
            var elements = variableFullName.Split('.');
            return elements[0];
        }

        /// <summary>
        /// Text before the last '.', or the whole name when there is no dot. For example "a.b.c"
        /// gives "a.b".
        /// </summary>
        private string GetParentVariableName(string variableFullName)
        {
            int parentIndex = variableFullName.LastIndexOf('.');
            if (parentIndex >= 0)
                return variableFullName.Substring(0, parentIndex);
            else
                return variableFullName;
        }

        /// <summary>
        /// Text after the last '.', or the whole name when there is no dot.
        /// </summary>
        private string GetFinalVariableName(string variableFullName)
        {
			//Scope.VariableName.IndividualFieldName
            var elements = variableFullName.Split('.');
            return elements[elements.Length - 1];
        }

        private VariableViewModel GetParentVariable(string variableName, VariableViewModel baseVariable, int level)
        {
			// baseVariable is the top level variable that will be changed (if necessary)

            level++;

            //level is 0 on the first call, and so on.  This will give the record set ABCD.Pet.Names from the variable name ABCD.Pet.Names.Favorite given that baseVariableModel is the name for variable ABCD 
            //or level 1 will give ABCD.Pet from ABCD.Pet.Names if baseVariableModel is for ABCD
            List<string> elements = variableName.Split('.').ToList();
            // Keeps the first level segments after level is incremented. Starting with level 1 on
            // "ABCD.Pet.Names.Favorite", it looks for "ABCD.Pet" among ABCD's children and, if
            // that is found, looks for "ABCD.Pet.Names" under it. The descent stops at the first
            // prefix that has no matching child, and the last node found is returned.
            elements.RemoveRange(level, elements.Count - level);
            string name = string.Join(".", elements.ToArray());

            VariableViewModel temp = (VariableViewModel)baseVariable.Children.FirstOrDefault(v => ((VariableViewModel)v).Name == name);
            if (null == temp)
                return baseVariable;        //This must be the one we want to change the name on

            return GetParentVariable(variableName, temp, level);
        }

        /// <summary>
        /// Runs on a timer thread. It disarms the timer so the timeout is reported once per arming,
        /// then raises ShowTaskTimeout.
        /// </summary>
        private void StopTimerFired(object parameter)
        {
            m_StopTimer.Change(Timeout.Infinite, Timeout.Infinite);
            RaiseShowTaskTimeout();
        }

        /// <summary>
        /// Maps the starting task's workspace URI to the temporary URI it is keyed under. Every
        /// other URI, and any URI while StartingTaskUri is null, is returned unchanged.
        /// </summary>
        private Uri GetCorrectedDictionaryTaskUri(Uri uri)
        {
            if (null != StartingTaskUri && StartingTaskUri.Equals(uri))
                return StartingTempTaskUri;

            return uri;
        }

        /// <summary>
        /// Reverse of GetCorrectedDictionaryTaskUri. It expects StartingTempTaskUri to be set,
        /// because it calls Equals on it.
        /// </summary>
        private Uri GetCorrectedWorkspaceTaskUri(Uri uri)
        {
            if (StartingTempTaskUri.Equals(uri))
                return StartingTaskUri;

            return uri;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Logs every state change. A Completed state closes the debug toolbar and logs without a
        /// step number; other states log the 1-based step. On a communication failure it also logs
        /// the processor's message when there is one, logs a critical error and clears the task's
        /// execution marker. After the status-change event, such a failure disposes the
        /// interpreter.
        /// </summary>
        private void TaskInterpreter_OnTaskStateChanged(object sender, TaskStateChangedArgs args)
        {
            var logConstruct = new OutputLogEvent(OutputLogEventType.Information, args.FunctionName, 0, string.Format(R.ExecutionRunningTaskStateFormatString, args.NewState));

            if (args.NewState == TaskInterpreterState.Completed)
            {
                CleanupDebugToolbar();
                if (TaskInterpreter.Result == TaskResult.CommFail)
                {
                    if (null != TaskInterpreter.ProcessorException)
                    {
                        if (!string.IsNullOrEmpty(TaskInterpreter.ProcessorException.Message))
                        {
                            var errorEvent = new OutputLogEvent(OutputLogEventType.Error, args.FunctionName, 0, TaskInterpreter.ProcessorException.Message);
                            RaiseAddToOutputLog(new OutputLogViewModel(errorEvent, args.TaskName));
                        }
                    }

					var criticalErrorEvent = new OutputLogEvent(OutputLogEventType.Error, args.FunctionName, 0, string.Format(R.ExecutionTaskCriticalErrorNoTimeFormatString, args.TaskName));
					RaiseAddToOutputLog(new OutputLogViewModel(criticalErrorEvent, args.TaskName));
					// Uses the indexer without a ContainsKey test, so the failing task has to be
					// registered.
					m_RunningTasks[args.TaskUri].ClearExecutionFlagOnUI();
				}
            }
            else
            {
				// The interpreter's step index is 0-based, and the log shows it 1-based.
				logConstruct = new OutputLogEvent(OutputLogEventType.Information, args.FunctionName, args.StepIndex + 1, string.Format(R.ExecutionRunningTaskStateFormatString, args.NewState));
			}
 
            RaiseAddToOutputLog(new OutputLogViewModel(logConstruct, args.TaskName));
            RaiseTaskInterpreterStatusChanged();

            // Disposal comes last because the lines above still read TaskInterpreter.Result.
            if(TaskInterpreter.Result == TaskResult.CommFail)  
                DisposeTaskInterpreter();
        }

        private void TaskInterpreter_OnTaskStarted(object sender, TaskStartedArgs args)
        {
            // The temporary URI of the starting task is translated back so the UI opens the
            // workspace copy.
            RaiseOpenAndShowTask(GetCorrectedWorkspaceTaskUri(args.TaskUri));

            var logConstruct = new OutputLogEvent(OutputLogEventType.Information, args.FunctionName, 0, string.Format(R.ExecutionTaskStartedFormatString, args.TaskName));
            RaiseAddToOutputLog(new OutputLogViewModel(logConstruct, args.TaskName));
        }

        /// <summary>
        /// Logs a breakpoint message when the pause came from a breakpoint, and a plain pause
        /// message otherwise. For a registered task it then evaluates the variables of steps up to
        /// the paused step and marks that step.
        /// </summary>
        private void TaskInterpreter_OnTaskPaused(object sender, TaskPausedArgs args)
        {
            string pauseEntry = R.ExecutionTaskPausedFormatString;
            if (args.Breakpoint != null)
                pauseEntry = R.ExecutionTaskBreakpointFormatString;

            var logConstruct = new OutputLogEvent(OutputLogEventType.Information, args.FunctionName, args.StepIndex + 1, string.Format(pauseEntry, args.TaskName));
            RaiseAddToOutputLog(new OutputLogViewModel(logConstruct, args.TaskName));

            if (m_RunningTasks.ContainsKey(args.TaskUri))
            {
                EvaluateAllVariables(args.TaskUri, args.FunctionName, false, args.StepIndex);
                m_RunningTasks[args.TaskUri].SetPauseStep();
            }
        }

        /// <summary>
        /// Logs the end of a task with its result and duration. The name is the registered label
        /// when there is one. Otherwise it is the last URI segment, unescaped (for example
        /// "My%20Task.aml" becomes "My Task.aml"), or the raw string for a relative URI. Any result
        /// other than Success also re-evaluates the variables, so their values at the failure stay
        /// visible.
        /// </summary>
        private void TaskInterpreter_OnTaskEnded(object sender, TaskEndedArgs args)
        {
            OutputLogEventType type = OutputLogEventType.Information;
            string resultString;

            // Rounded to whole milliseconds. Convert.ToInt32 throws OverflowException for
            // durations beyond Int32.MaxValue milliseconds, about 24.8 days.
            int executionTimeMilliseconds = Convert.ToInt32(args.ExecutionTime.TotalMilliseconds);
            string taskName = string.Empty;
            if (m_RunningTasks.ContainsKey(args.TaskUri))
                taskName = m_RunningTasks[args.TaskUri].Label;
            else
            {
                if (args.TaskUri.IsAbsoluteUri)
                    taskName = Uri.UnescapeDataString(args.TaskUri.Segments.LastOrDefault()); //base name
                else
                    taskName = args.TaskUri.OriginalString; //filename with no path
            }

            switch (args.Result)
            {
                // Aborted and Failed are logged as errors; Stopped and Success as information.
                case TaskResult.Aborted:
                    resultString = string.Format(R.ExecutionTaskAbortedFormatString, taskName, executionTimeMilliseconds);
                    type = OutputLogEventType.Error;
                    break;
                case TaskResult.Failed:
                    resultString = string.Format(R.ExecutionTaskFailedFormatString, taskName, executionTimeMilliseconds);
                    type = OutputLogEventType.Error;
                    break;
                case TaskResult.Stopped:
                    resultString = string.Format(R.ExecutionTaskStoppedFormatString, taskName, executionTimeMilliseconds);
                    type = OutputLogEventType.Information;
                    break;
                case TaskResult.Success:
                    resultString = string.Format(R.ExecutionTaskSucceededFormatString, taskName , executionTimeMilliseconds);
                    type = OutputLogEventType.Information;
                    break;
                case TaskResult.CommFail:
					// A communication failure keeps the Information type and reads the label
					// through the indexer, so the task has to be registered.
					resultString = string.Format(R.ExecutionTaskCriticalErrorFormatString, m_RunningTasks[args.TaskUri].Label, executionTimeMilliseconds);
					break;
                case TaskResult.Unknown:
                default:
                    // Unknown and any unlisted result use the fixed resource text without a name
                    // or time.
                    resultString = R.ExecutionTaskUnknownResult;
                    break;
            }

            var logConstruct = new OutputLogEvent(type, args.FunctionName, 0, resultString);
            RaiseAddToOutputLog(new OutputLogViewModel(logConstruct, args.TaskName));

            if (m_RunningTasks.ContainsKey(args.TaskUri))
            {
                m_RunningTasks[args.TaskUri].ClearExecutionFlagOnUI();
                if (args.Result != TaskResult.Success)
                    EvaluateAllVariables(args.TaskUri, args.FunctionName, false, args.StepIndex);
			}
		}
        
        /// <summary>
        /// On return from a subtask, the parent's breakpoints are reapplied and the parent is
        /// brought forward.
        /// </summary>
        private void TaskInterpreter_OnTaskResumedFromSubtask(object sender, TaskResumedFromSubtaskArgs args)
        {
            if (m_RunningTasks.ContainsKey(args.TaskUri))
            {
                ResetBreakpoints(m_RunningTasks[args.TaskUri]);
                RaiseShowTask(m_RunningTasks[args.TaskUri]);

				if (m_StopRequested)	//This method will get fired inadvertantly when auto close main window upon run is enabled.  In this scenario a resume from subtask flag is fired, but no step index is incremented, so we need to ensure that it does not keep stopping at subtasks but will continue to the main window
					StopExecution();
            }
        }

        /// <summary>
        /// Brings the task forward, then blanks the current values of step-bound Variant variables
        /// so values from an earlier call of the function are not shown. Task-level variables keep
        /// their values. Finally the function is marked current.
        /// </summary>
        private void TaskInterpreter_OnTaskFunctionStarted(object sender, TaskFunctionStartedArgs args)
        {
            if (m_RunningTasks.ContainsKey(args.TaskUri))
            {
                RaiseShowTask(m_RunningTasks[args.TaskUri]);
                FunctionViewModel function = m_RunningTasks[args.TaskUri].GetFunction(args.FunctionName);
                if (null != function)
                {
                    //clear anything that was in a function execution variable
					foreach (IVariableModel variable in function.VariableCollection.Items)
						if (variable.AMType == AMVariableType.Variant && !(variable is TaskVariableViewModel))
							variable.CurrentValue = string.Empty;
					
                    m_RunningTasks[args.TaskUri].SetCurrentFunctionOnUI(function);
                }
            }
        }

        private void TaskInterpreter_OnTaskFunctionEnded(object sender, TaskFunctionEndedArgs args)
        {
            // isStepEvaluation is false, so this runs even when VariableInsight is off. The
            // default lastStepIndex covers every step.
            if (m_RunningTasks.ContainsKey(args.TaskUri))
                EvaluateAllVariables(args.TaskUri, args.FunctionName, false);		//Full evaluation since we are calling a function 
        }

        private void TaskInterpreter_OnTaskFunctionResumed(object sender, TaskFunctionResumedArgs args)
        {
            if (m_RunningTasks.ContainsKey(args.TaskUri))
            {
                RaiseShowTask(m_RunningTasks[args.TaskUri]);
                FunctionViewModel function = m_RunningTasks[args.TaskUri].GetFunction(args.FunctionName);
                // The function lookup may return null, and the result is passed on as is.
                m_RunningTasks[args.TaskUri].SetCurrentFunctionOnUI(function);
            }
        }

        private void TaskInterpreter_OnStepStarted(object sender, StepStartedArgs args)
        {
			if (m_RunningTasks.ContainsKey(args.TaskUri))
				m_RunningTasks[args.TaskUri].SetExecutingStepOnUI(args.FunctionName, args.StepIndex);
		}

		void TaskInterpreter_OnStepError(object sender, StepErrorArgs args)
		{
			// The error sound plays for every step error, including errors in unregistered tasks.
			App.Instance.Preferences.PlayErrorSound();

            if (m_RunningTasks.ContainsKey(args.TaskUri))
            {
                m_RunningTasks[args.TaskUri].SetErrorStepOnUI(args.FunctionName, args.StepIndex, args.ErrorMessage);
            }

            // The error is logged with a 1-based step number whether or not the task is
            // registered.
            var logConstruct = new OutputLogEvent(OutputLogEventType.Error, args.FunctionName, args.StepIndex + 1, args.ErrorMessage);
            RaiseAddToOutputLog(new OutputLogViewModel(logConstruct, args.TaskName));
        }

        /// <summary>
        /// After each step, every watch is re-evaluated. A changed value is stored, and otherwise
        /// the watch's change marker is cleared. A failed evaluation gives an empty string, which
        /// is compared like any other value. Variables are then evaluated up to this step, and only
        /// when VariableInsight is on.
        /// </summary>
        private void TaskInterpreter_OnStepEnded(object sender, StepEndedArgs args)
        {
            if (m_RunningTasks.ContainsKey(args.TaskUri))
            {
                //Does this step have any watches to evaluate??
                foreach (WatchViewModel watch in m_RunningTasks[args.TaskUri].WatchCollection.Items)
                {
                    string value = EvaluateExpression(args.TaskUri, watch.Expression);
                    if (null != value && !string.Equals(value, watch.Value))
                        watch.SetValue(value);
                    else
                        watch.ClearChangeStatus();
                }

                EvaluateAllVariables(args.TaskUri, args.FunctionName, true, args.StepIndex);       //Partial evaluation
            }
        }
  
        private void TaskInterpreter_OnProgressChanged(object sender, ProgressChangedArgs args)
        {
            if (m_RunningTasks.ContainsKey(args.TaskUri))
                m_RunningTasks[args.TaskUri].StepExecutionProgress = args.CurrentProgress;
        }

        /// <summary>
        /// Runs in the background. Global datasets match TaskVariableViewModel and local ones match
        /// VariableViewModel; other scopes are ignored. An enabled dataset variable of exactly that
        /// type and name is looked for in the current function. A local one that is missing is
        /// created on the reporting step when that step is an activity step. Its columns and rows
        /// are then rebuilt and merged into the UI.
        /// </summary>
        private void TaskInterpreter_OnDatasetCreated(object sender, DatasetCreatedArgs args)
        {
            if (m_RunningTasks.ContainsKey(args.TaskUri))
            {
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {

                    Type matchingType = null;
                    if (args.VariableProperties.Scope == AutoMateVariables.AutoMateVariableScopeType.Global)
                        matchingType = typeof(TaskVariableViewModel);
                    else if (args.VariableProperties.Scope == AutoMateVariables.AutoMateVariableScopeType.Local)
                        matchingType = typeof(VariableViewModel);

                    if (null != matchingType)
                    {
                        //See if the dataset is already there to evaluate
                        IVariableModel datasetVariable = (IVariableModel)m_RunningTasks[args.TaskUri].CurrentFunction.VariableCollection.Items.FirstOrDefault(v => !((IVariableModel)v).IsDisabled && ((IVariableModel)v).AMType == AMVariableType.Dataset && ((IVariableModel)v).GetType() == matchingType && ((IVariableModel)v).Name == args.VariableProperties.Name);
                        if (null == datasetVariable && matchingType == typeof(VariableViewModel))
                        {
                            StepModelBase step = m_RunningTasks[args.TaskUri].CurrentFunction.Steps[args.StepIndex];
                            if (step is ActivityStepModel)
                            {
                                datasetVariable = new VariableViewModel((ActivityStepModel)step, true) { AMType = AMVariableType.Dataset };
                                datasetVariable.Name = args.VariableProperties.Name;
                            }

                            m_RunningTasks[args.TaskUri].AddVariableToVariableCollectionOnUI((CollectionItemViewModelBase)datasetVariable);
                        }

                        if (null != datasetVariable)
                        {
                            var cacheVariables = ReEvaluateDatasetColumns(m_RunningTasks[args.TaskUri], datasetVariable);
                            m_RunningTasks[args.TaskUri].AddChildVariablesToVariableOnUI(cacheVariables, false);
                        }
                    }
                }
                );
            }
        }

        /// <summary>
        /// Runs synchronously. Only the first array variable in the current function whose exact
        /// type and name match is expanded; arrays that are not already listed are not created.
        /// </summary>
        private void TaskInterpreter_OnArrayCreated(object sender, ArrayCreatedArgs args)
        {
            if (m_RunningTasks.ContainsKey(args.TaskUri))
            {
                Type matchingType = null;
                if (args.VariableProperties.Scope == AutoMateVariables.AutoMateVariableScopeType.Global)
                    matchingType = typeof(TaskVariableViewModel);
                else if (args.VariableProperties.Scope == AutoMateVariables.AutoMateVariableScopeType.Local)
                    matchingType = typeof(VariableViewModel);

                if (null != matchingType)
                {
                    foreach (IVariableModel variable in m_RunningTasks[args.TaskUri].CurrentFunction.VariableCollection.Items)
                    {
                        if (variable.AMType == AMVariableType.Array && variable.GetType() == matchingType && variable.Name == args.VariableProperties.Name)
                        {
                            var cacheVariables = ReEvaluateArrayDimensions(m_RunningTasks[args.TaskUri], variable);
                            m_RunningTasks[args.TaskUri].AddChildVariablesToVariableOnUI(cacheVariables, false);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the definition, then finds the tree node for the structure. The node has to be
        /// on the reporting step and be named either the base name or the part before '(' (for
        /// example "people(1).address" gives "people(1)" and "people"). Nested names get a new node
        /// inserted below the deepest matching node. An array of structures gets one Structure cell
        /// per element, each with its fields. A plain structure gets its fields directly.
        /// Array-typed fields are expanded into cells in a second merge per group.
        /// </summary>
        private void TaskInterpreter_OnStructureCreated(object sender, StructureCreatedArgs args)
        {
            if (m_RunningTasks.ContainsKey(args.TaskUri))
            {
                // A later event for the same name replaces the stored definition, so
                // ReEvaluateStructure always sees the latest field list.
                if (m_StructureCreatedArgs.ContainsKey(args.VariableProperties.Name))
                    m_StructureCreatedArgs[args.VariableProperties.Name] = args;
                else
                    m_StructureCreatedArgs.Add(args.VariableProperties.Name, args);

                List<List<IVariableModel>> allFields = new List<List<IVariableModel>>();
                Dictionary<IVariableModel, List<CollectionItemViewModelBase>> cacheVariables = new Dictionary<IVariableModel, List<CollectionItemViewModelBase>>();

                string baseVariableName = GetBaseVariableName(args.VariableProperties.Name);
                string[] baseArrayNameFragments = baseVariableName.Split('(');

                // The parent is matched by step index as well as name, so a variable of the same
                // name on another step is not used.
                VariableViewModel parentVariable = (VariableViewModel)m_RunningTasks[args.TaskUri].CurrentFunction.VariableCollection.Items.FirstOrDefault(v => v is VariableViewModel && ((VariableViewModel)v).Step.StepIndex == args.StepIndex && (((VariableViewModel)v).Name == baseVariableName || ((VariableViewModel)v).Name == baseArrayNameFragments[0]));
                var varProps = TaskInterpreter.GetVariablePropertiesForVariableName(args.VariableProperties.Name);
              
                if (baseVariableName != args.VariableProperties.Name)
                {
                    AMVariableType parentType = AMVariableType.Structure;
                    if (varProps is AutoMateVariables.VariablePropertiesOfTypeArray)
                        parentType = AMVariableType.ArrayStructure;

                    //if the task dev reused this parent variable (name confict) the parentVariable will be the array of structure name (the array, not what is inside)
                    //so use the baseArrayNameFragment[0] instead of the parentVariable like normal, here, just for this condition
                    if (baseVariableName == baseArrayNameFragments[0])
                        parentVariable = GetParentVariable(args.VariableProperties.Name, parentVariable, 1);	//Don't want to rename it yet, because then GetParentVariable can't find what it needs
                    else
                        parentVariable = GetParentVariable(args.VariableProperties.Name, parentVariable, 0); 	//needed for trying to find structures and arrays within each array cell

                    VariableViewModel parentParentVariable = new VariableViewModel(parentVariable.Step, false)
					{ 	//it's the parent that is the actual variable name here, not the child leaf on the tree...something to keep in mind
                        Name = args.VariableProperties.Name,
                        AMType = parentType
                    };
                    parentParentVariable.Parent = parentVariable;
                    cacheVariables.Add(parentVariable, new List<CollectionItemViewModelBase>() { parentParentVariable });
                    // The true argument clears the parent's existing children before merging.
                    m_RunningTasks[args.TaskUri].AddChildVariablesToVariableOnUI(cacheVariables, true);     //Clears out all child variables, for the cases where the user re-uses the same structure definition within a loop (maybe doing repetitive structure mapping).  Otherwise we get children across iterations

                    // From here on, the inserted node is the one that receives cells or fields.
                    parentVariable = parentParentVariable;
                    cacheVariables.Clear();
                }

                if (varProps is AutoMateVariables.VariablePropertiesOfTypeArray)
                {
                    parentVariable.AMType = AMVariableType.ArrayStructure;
                    //Create Array
                    AutoMateVariables.VariablePropertiesOfTypeArray vart = (AutoMateVariables.VariablePropertiesOfTypeArray)varProps;
                    // Dimensions are reversed before building cell names. Leading zeros are
                    // dropped, and an all-zero list ends in the catch with no cells.
                    List<int> bounds = vart.Dims.Reverse().ToList();
                    try
                    {
                        while (bounds[0] == 0)
                            bounds.RemoveAt(0);

						var arrayCellNames = GetArrayCellName(bounds).ToList();
                        cacheVariables.Add(parentVariable, new List<CollectionItemViewModelBase>());

						List<VariableViewModel> arrayCellVariables = new List<VariableViewModel>();
                        foreach (var cellName in arrayCellNames)
                        {
                            var temp = new VariableViewModel(parentVariable.Step, false) { Name = string.Format("{0}({1})", parentVariable.Name, cellName), AMType = AMVariableType.Structure};
                            temp.Parent = parentVariable;

                            arrayCellVariables.Add(temp);
                            cacheVariables[parentVariable].Add((CollectionItemViewModelBase)temp);
                        }

						foreach (var arrayCellVariable in arrayCellVariables)
						{
							//Create the  Structure Cells  
							List<IVariableModel> children = new List<IVariableModel>();

							// Each cell gets its own field children. Any Array-typed fields are
							// collected so their cells can be built after this merge.
							cacheVariables.Add(arrayCellVariable, GetStructureFieldVariables(arrayCellVariable, args.FieldNames, out children));
							if (children.Count > 0)
								allFields.Add(children);
						}
                    }
                    catch { }
                }
                else
                {
                    List<IVariableModel> arrayCreateVariables = new List<IVariableModel>();
                    cacheVariables.Add(parentVariable, GetStructureFieldVariables(parentVariable, args.FieldNames, out arrayCreateVariables));

                    if (arrayCreateVariables.Count > 0)
                        allFields.Add(arrayCreateVariables);
                }

                // Fields and cells are merged first, because the array fields expanded below need
                // to exist in the UI already.
                m_RunningTasks[args.TaskUri].AddChildVariablesToVariableOnUI(cacheVariables, false);

                if (allFields.Count > 0)
                {
                    foreach (var arrayCreateVariables in allFields)
                    {
                        Dictionary<IVariableModel, List<CollectionItemViewModelBase>> arrayVariables = new Dictionary<IVariableModel, List<CollectionItemViewModelBase>>();
                        foreach (IVariableModel arrayVariable in arrayCreateVariables)
                        {
                            arrayVariables.Add(arrayVariable, new List<CollectionItemViewModelBase>());

                            // Each collected field is looked up by its full name and expanded into
                            // ArrayCell children. A field with all-zero dimensions gets no cells.
                            AutoMateVariables.VariablePropertiesOfTypeArray varProps2 = (AutoMateVariables.VariablePropertiesOfTypeArray)TaskInterpreter.GetVariablePropertiesForVariableName(arrayVariable.Name);
                            List<int> bounds = varProps2.Dims.Reverse().ToList();
                            try
                            {
                                while (bounds[0] == 0)
                                    bounds.RemoveAt(0);
							
								var arrayCellNames = GetArrayCellName(bounds).ToList();
                                foreach (var cellName in arrayCellNames)
                                {
                                    IVariableModel temp = new VariableViewModel(((VariableViewModel)arrayVariable).Step, false) { Name = string.Format("{0}({1})", arrayVariable.Name, cellName), AMType = AMVariableType.ArrayCell };
                                    temp.Parent = arrayVariable;
                                    arrayVariables[arrayVariable].Add((CollectionItemViewModelBase)temp);
                                }
                            }
                            catch { }
                        }
                        m_RunningTasks[args.TaskUri].AddChildVariablesToVariableOnUI(arrayVariables, false);
                    }
                }
            }
        }

        private void TaskInterpreter_OnVariableCreated(object sender, VariableCreatedArgs args)
        {
            if (m_RunningTasks.ContainsKey(args.TaskUri))   //This is for variables that are defined inside of function with various scopes.  The scope of a function can live for the entirety of the program, or dissapear when the function is popped off the stack
            {
                Type matchingType = null;
                if (args.VariableProperties.Scope == AutoMateVariables.AutoMateVariableScopeType.Global)
                    matchingType = typeof(TaskVariableViewModel);
                else if (args.VariableProperties.Scope == AutoMateVariables.AutoMateVariableScopeType.Local)
                    matchingType = typeof(VariableViewModel);

                //let's see if we have the variable there to evaluate
                if (null != matchingType)
                {
                    IVariableModel variable = (IVariableModel)m_RunningTasks[args.TaskUri].CurrentFunction.VariableCollection.Items.FirstOrDefault(v => !((IVariableModel)v).IsDisabled && ((IVariableModel)v).AMType == AMVariableType.Variant && ((IVariableModel)v).GetType() == matchingType && ((IVariableModel)v).Name == args.VariableProperties.Name);
                    // A local variable is created only when the step index is within the current
                    // function's steps. Only activity steps yield a new variable.
                    if (null == variable && matchingType == typeof(VariableViewModel) && args.StepIndex >= 0 && m_RunningTasks[args.TaskUri].CurrentFunction.Steps.Count > args.StepIndex)
                    {
                        StepModelBase step = m_RunningTasks[args.TaskUri].CurrentFunction.Steps[args.StepIndex];
                        if (step is ActivityStepModel)
                        {
                            variable = new VariableViewModel((ActivityStepModel)step, true) { AMType = AMVariableType.Variant };
                            // variable Name is unfortunately scopeName.VariableName.  We want to inlcude the Scope
                            variable.Name = args.VariableProperties.Name;
                        }
                        m_RunningTasks[args.TaskUri].AddVariableToVariableCollectionOnUI((CollectionItemViewModelBase)variable);
                    }
                }
            }
        }

        private void TaskInterpreter_OnWriteToOutputLog(object sender, WriteToOutputLogArgs args)
        {
            // The step number is shown 1-based.
            var logConstruct = new OutputLogEvent(args.Type, args.FunctionName, args.StepIndex + 1, args.Text);
            RaiseAddToOutputLog(new OutputLogViewModel(logConstruct, args.TaskName));
        }

		private void TaskInterpreter_OnWriteToDebugOutput(object sender, WriteToDebugOutputArgs args)
		{
			// This can be fired multiple times with lines of text.  We don't want Console.Writeline() to be sent to our console. We want to be able to roll them up into one line
			// which is why we are removing the last CRLF
			var textLine = args.Text;
			var indexOfLastLine = textLine.LastIndexOf(Environment.NewLine);
			if (indexOfLastLine >= 0)
			{
				// Only the final line break is removed, and earlier ones stay in the text. The
				// two-character removal matches the carriage return and line feed pair of
				// Environment.NewLine on Windows. For example "a\r\nb\r\n" becomes "a\r\nb".
				textLine = textLine.Remove(indexOfLastLine, 2);
			}
			
			var logConstruct = new OutputLogEvent(OutputLogEventType.Debug, args.FunctionName, args.StepIndex + 1, textLine);

			RaiseAddToOutputLog(new OutputLogViewModel(logConstruct, args.TaskName));
		}

		#endregion

		#region Managed Debug Toolbar (Hooks)

		#region Methods

		/// <summary>
		/// Hooks global key presses for the hotkeys and asks the UI to show the debug window (false
		/// means do not close).
		/// </summary>
		private void StartDebugToolbar()
        {
            HookManager.KeyDown += new KeyEventHandler(this.HookManager_KeyDown);
            RaiseShowDebugWindowChanged(false);
        }

        private void HookManager_KeyDown(object sender, KeyEventArgs eventArgs)
        {
            // Diagnostic trace only. Debug.WriteLine is compiled in only for debug builds.
            System.Diagnostics.Debug.WriteLine("Key: {1}{0}Alt Pressed: {2}{0}Crtl Pressed: {3}{0}Shift pressed: {4}{0}WinKey Pressed:{5}", Environment.NewLine, eventArgs.KeyData, eventArgs.IsAltDown, eventArgs.IsCtrlDown, eventArgs.IsShiftDown, eventArgs.IsWinDown);

            // Each hotkey is tested on its own, so a key combination configured for two actions
            // triggers both tests. Each action also runs only when the workspace allows it at that
            // moment.
            if (RunHotKey.IsMatching(eventArgs) && App.Instance.MainWorkSpace.CanRunTaskExecute())
                App.Instance.MainWorkSpace.RunTaskExecute();

            if (PauseHotKey.IsMatching(eventArgs) && App.Instance.MainWorkSpace.CanPauseExecutionExecute())
                App.Instance.MainWorkSpace.PauseExecutionExecute();

            if (StopHotKey.IsMatching(eventArgs) && App.Instance.MainWorkSpace.IsRunningState())
                App.Instance.MainWorkSpace.StopExecutionExecute();

            if (StepHotKey.IsMatching(eventArgs) && App.Instance.MainWorkSpace.CanRunTaskExecute())
                App.Instance.MainWorkSpace.StepThroughExecute();
        }

        /// <summary>
        /// Removing a newly created delegate works because delegates compare by target and method.
        /// If the handler is not attached, the removal does nothing. The UI is then asked to close
        /// the debug window.
        /// </summary>
        public void CleanupDebugToolbar()
        {
            HookManager.KeyDown -= new KeyEventHandler(HookManager_KeyDown);
            RaiseShowDebugWindowChanged(true);
        }

        /// <summary>
        /// Can be used to trigger an event from the AutoMateInterpreter for custom development purposes.  The default functionality simply evaluates the variable it was instructed to.
        /// </summary>
        public void DoYourDeveloperThing()
        {
            // Any exception, including the one thrown when there is no interpreter, is swallowed,
            // and the dataset that is read is not used.
            try
            {
                var dt = TaskInterpreter.EvaluateDataset("SampleDataset2");
                if (null != dt)
                {
                    string t = string.Empty;
                }

            }
            catch (Exception)
            { }
        }

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Looks up a session object under the amjson kind and the given name. It returns null when
        /// there is no interpreter or the object is not an IJsonClient.
        /// </summary>
        public AutoMate.Constructs.v11.Json.IJsonClient GetJsonClient(TaskViewModel taskViewModel, string name)
        {
            Uri taskUri = GetCorrectedDictionaryTaskUri(taskViewModel.TaskUri);

            AutoMate.Constructs.v11.Json.IJsonClient jsonClient = null;
            if (null != TaskInterpreter)
            {
                var session = TaskInterpreter.GetSessionObject("amjson", name);
                if (session is AutoMate.Constructs.v11.Json.IJsonClient)
                {
                    jsonClient = session as AutoMate.Constructs.v11.Json.IJsonClient;
                }
            }

            return jsonClient;
        }

        /// <summary>
        /// Step evaluations run only when VariableInsight is on; other calls always run. The named
        /// function supplies only the default step limit, while the variables come from the current
        /// function. Datasets are rebuilt first so their cells exist before evaluation. Task-level
        /// variables are always evaluated. Step variables are evaluated only when enabled and on a
        /// step at or before lastStepIndex; for example, with 4, variables of steps 0 through 4 are
        /// evaluated and step 5 is skipped.
        /// </summary>
        private void EvaluateAllVariables(Uri taskUri, string functionName, bool isStepEvaluation, int lastStepIndex = -1)
        {
            if (!isStepEvaluation || (isStepEvaluation && App.Instance.Preferences.VariableInsight))
            {
                FunctionViewModel function = m_RunningTasks[taskUri].GetFunction(functionName);
                if (null != function)
                {
                    // A negative index means "all steps", so the function's step count becomes the
                    // limit.
                    if (lastStepIndex < 0)
                        lastStepIndex = function.Steps.Count;

                    // Both loops iterate a snapshot, because rebuilding and merging can change the
                    // collection during the loop.
                    foreach (IVariableModel variable in m_RunningTasks[taskUri].CurrentFunction.VariableCollection.Items.ToList())
                    {
                        if (variable.AMType == AMVariableType.Dataset)
                        {
                            var cacheVariables = ReEvaluateDatasetColumns(m_RunningTasks[taskUri], variable);
                            m_RunningTasks[taskUri].AddChildVariablesToVariableOnUI(cacheVariables, false);
                        }
                    }

                    foreach (IVariableModel variable in m_RunningTasks[taskUri].CurrentFunction.VariableCollection.Items.ToList())
                    {
                        if (variable is TaskVariableViewModel)
                            EvaluateVariable(taskUri, variable);
                        else
                            if (!variable.IsDisabled && ((VariableViewModel)variable).Step.StepIndex <= lastStepIndex)
                                EvaluateVariable(taskUri, variable);
                    }
                }
            }
        }

        /// <summary>
        /// Only leaf kinds are evaluated: Variant, DatasetCell, ArrayCell and Undefined. Containers
        /// only refresh the inspect window. A dataset cell "ds(1).Col" becomes "ds(1).[Col]". An
        /// array cell has every segment after the first that contains a space wrapped in brackets.
        /// The scope is then prefixed. A failed evaluation stores an empty string.
        /// </summary>
        private void EvaluateVariable(Uri taskUri, IVariableModel variable)
        {
            if (variable.AMType == AMVariableType.Variant || variable.AMType == AMVariableType.DatasetCell || variable.AMType == AMVariableType.ArrayCell || variable.AMType == AMVariableType.Undefined)
            {
                string expression = variable.Name;
                try
                {
                    if (variable.AMType == AMVariableType.DatasetCell)
                    {
                        var characters = variable.Name.ToCharArray().ToList();
                        // The bracket opens right after the last dot and closes at the end, so a
                        // column name with spaces is read as one field.
                        characters.Insert(characters.LastIndexOf('.') + 1, '[');
                        characters.Add(']');
                        expression = new string(characters.ToArray());
                    }
                    else if (variable.AMType == AMVariableType.ArrayCell)
                    {
                        string[] variableFragments = variable.Name.Split('.');
                        for (int index = 1; index < variableFragments.Length; index++)
                            if (variableFragments[index].Contains(' '))
                                variableFragments[index] = string.Format("[{0}]", variableFragments[index]); 
                        expression = string.Join(".", variableFragments);
                    }
                    expression = string.Format("{0}.{1}", variable.ScopeName, expression);
                    variable.CurrentValue = EvaluateExpression(taskUri, expression);
                }
                catch (Exception) { }
            }

            // Raised even for non-leaf variables, so expanding a container still refreshes the
            // inspect window. The task has to be registered, or the indexer throws.
            RaiseUpdateInspectWindow(m_RunningTasks[taskUri], variable);
        }

        /// <summary>
        /// Evaluates the children in order and stops at the next child once a cancel names this
        /// variable. Children evaluated before the cancel keep their new values.
        /// </summary>
        private void EvaluateChildVariables(Uri taskUri, IVariableModel variable)
        {
            foreach (IVariableModel childVariable in variable.Children)
            {
                if (CancelRequestedVariableName == variable.Name)
                    break;

                EvaluateVariable(taskUri, childVariable);
            }
        }
		#endregion
	}
}
