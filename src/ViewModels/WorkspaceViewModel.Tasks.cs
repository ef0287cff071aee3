/*
 * Keeps the workspace's set of open task tabs: it creates, opens, selects, finds and closes
 * TaskViewModel instances, and records which ones were open between sessions. CreateTask and
 * OpenTask attach the same three task event handlers, and RemoveTask detaches them before
 * disposing the task. Setting SelectedTask updates the search context, the window title and
 * keyboard focus. LoadViewState reopens tasks at startup from the command line, a managed-mode
 * context or saved preferences, and SaveViewState writes that list back. ExecutionManager
 * callbacks and the routed command handlers pass interpreter status, output, call stack and dialog
 * requests through Invoke, and enable create, open and save based on managed mode and unsaved
 * state.
 */
using AutoMate.ActionPlugin;
using AutoMate.Constructs.v11;
using AutoMate.ExpressionBuilder;
using AutoMate.ExtendedFunctions;
using AutoMate.Interpreter.API;
using AutoMate.Plugins;
using AutoMate.Plugins.Dissection;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.Constructs;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.Tasks;
using AutoMate.Utilities.v11;
using AutoMate.Utilities.WinApi;
using AutoMate.VariableEngine;
using ActiproSoftware.Windows.DocumentManagement;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;

namespace AutoMate.TaskBuilder.ViewModels
{
    public partial class WorkspaceViewModel : ViewModelBase, IActionUICallback, IActionUIEBCallback, IExpressionBuilderProvider
    {

        #region Events
        public delegate void AddToRecentDocumentsDelegate(Uri uri);
        public event AddToRecentDocumentsDelegate AddToRecentDocuments;
        /// <summary>
        /// Raises AddToRecentDocuments only when a handler is attached, so a workspace with no
        /// listener does nothing here.
        /// </summary>
        protected void RaiseAddToRecentDocuments(Uri uri)
        {
            if (AddToRecentDocuments != null) AddToRecentDocuments(uri);
        }

        public delegate void RemoveFromRecentDocumentsDelegate(Uri uri);
        public event RemoveFromRecentDocumentsDelegate RemoveFromRecentDocuments;
        protected void RaiseRemoveFromRecentDocuments(Uri uri)
        {
            if (RemoveFromRecentDocuments != null) RemoveFromRecentDocuments(uri);
        }

        public delegate void LoadStateDelegate();
        public event LoadStateDelegate LoadState;
        protected void RaiseLoadState()
        {
            if (LoadState != null) LoadState();
        }

        /// <summary>
        /// Carries the paths of tasks from the last session that could not be found at startup, so
        /// a listener can report them together.
        /// </summary>
        public delegate void ShowLostTasksMessageDelegate(List<string> paths);
        public event ShowLostTasksMessageDelegate ShowLostTasksMessage;
        protected void RaiseShowLostTasksMessage(List<string> paths)
        {
            if (ShowLostTasksMessage != null) ShowLostTasksMessage(paths);
        }

        /// <summary>
        /// The flag passed on is Options.ResetPanels at save time, letting the view decide whether
        /// to discard the saved panel layout.
        /// </summary>
        public delegate void SaveStateDelegate(bool resetPanels);
        public event SaveStateDelegate SaveState;
        protected void RaiseSaveState(bool resetPanels)
        {
            if (SaveState != null) SaveState(resetPanels);
        }
        #endregion Events

        #region Public Properties

        public string AppTitle
        {
            get
            {
                // Builds the title as the selected task's name plus a separator, then the
                // application title, then a bracketed administrator suffix when the process runs
                // elevated. With no task selected and no elevation, it is just the application
                // title.
                var Task = string.Empty;
                var Managed = string.Empty;
                if (m_SelectedTask != null) Task = $"{TaskViewModel.GetTaskName(m_SelectedTask.Label)} - ";
                if (App.Instance.IsRanElevated) Managed = $" ({Resources.TaskBuilder.R.CommonAdministrator})";
                return $"{Task}{App.Instance.AppTitle}{Managed}";
            }
        }

        internal SystemParametersConstruct SystemParameters => m_SystemParameters;

        public CommandBindingCollection DebuggerCommandBindings => m_DebuggerCommandBindings;

        public CommandBindingCollection ActionsCommandBindings => m_ActionsCommandBindings;

        public CommandBindingCollection MyActionsCommandBindings => m_MyActionsCommandBindings;

        public CommandBinding HelpCommandBinding { get; set; }

        public ObservableCollection<TaskViewModel> Tasks => m_Tasks;

        public WorkspaceCollectionViewModel CallStack => m_CallStack;

        public OutputLogEventCollectionViewModel OutputLogEventCollection => m_OutputLogEventCollection;

        public TaskViewModel SelectedTask
        {
            get { return m_SelectedTask; }
            set
            {
                // Only a real change runs the side effects, so assigning the current task again
                // does not refocus it or re-raise notifications.
                if (m_SelectedTask != value)
                {
                    m_SelectedTask = value;
                    // Refreshes search results for the current-task scope before the view learns
                    // of the new selection, so find results follow the active tab.
                    Task_SearchSelectionsChanged(SearchContext.Current_task);
                    RaisePropertyChanged(nameof(SelectedTask));
                    // AppTitle depends on the selected task's label, so it must be re-raised
                    // together with SelectedTask.
                    RaisePropertyChanged(nameof(AppTitle));
                    if (m_SelectedTask != null)
                    {
                        m_SelectedTask.Focus();
                    }
                }
            }
        }

        public ActionsDataSource Actions => m_Actions;

        public MyActionsDataSource MyActions => m_MyActions;

        public bool IsMyActionsOpen { get; set; }

        public bool IsActionsOpen { get; set; }

        public bool IsAttachmentsOpen { get; set; }

        public FindAndReplaceModel FindAndReplace => m_FindAndReplace;

        public OptionsViewModel Options => m_Options;

        public bool IsBackStageShowing
        {
            get { return m_IsBackStageShowing; }
            set
            {
                if (m_IsBackStageShowing != value)
                {
                    m_IsBackStageShowing = value;
                    // Option values are reloaded from preferences each time the backstage opens,
                    // so it shows current settings rather than values edited and abandoned
                    // earlier.
                    if (m_IsBackStageShowing)
                    {
                        Options.LoadValuesFromPreferences();
                    }
                    RaisePropertyChanged(nameof(IsBackStageShowing));
                }
            }
        }

        public BackStagePanel BackStageShowingPanel
        {
            get { return m_BackStageShowingPanel; }
            set
            {
                if (m_BackStageShowingPanel != value)
                {
                    m_BackStageShowingPanel = value;
                    RaisePropertyChanged(nameof(BackStageShowingPanel));
                }
            }
        }

        public bool IsFindPanelShowing
        {
            get { return m_IsFindPanelShowing; }
            set
            {
                if (m_IsFindPanelShowing != value)
                {
                    m_IsFindPanelShowing = value;
                    RaisePropertyChanged(nameof(IsFindPanelShowing));
                }
            }
        }

        public bool IsOutputPaneShowing
        {
            get { return m_IsOutputPaneShowing; }
            set
            {
                if (m_IsOutputPaneShowing != value)
                {
                    m_IsOutputPaneShowing = value;
                    RaisePropertyChanged(nameof(IsOutputPaneShowing));
                }
            }
        }

        public string ToggleToolWindow
        {
            get { return m_ToggleToolWindow; }
            // Unlike the other setters, this one has no equality check, so every assignment raises
            // a notification, even the same value or null.
            set
            {
                m_ToggleToolWindow = value;
                RaisePropertyChanged(nameof(ToggleToolWindow));
            }
        }

        public bool IsAttachmentsSelected
        {
            get { return m_IsAttachmentsSelected; }
            set
            {
                // Setting the property to true ends editing on every attachment of the selected
                // task, even when the panel was already selected. Setting it to false leaves the
                // editing state alone.
                if (value)
                {
                    if (SelectedTask != null)
                    {
                        foreach (CollectionItemViewModelBase attachment in SelectedTask.AttachmentCollection.Items)
                        {
                            attachment.IsEditing = false;
                        }
                    }
                }
                if (m_IsAttachmentsSelected != value)
                {
                    m_IsAttachmentsSelected = value;
                    RaisePropertyChanged(nameof(IsAttachmentsSelected));
                }
            }
        }

        public bool IsFindAndReplaceSelected
        {
            get { return m_IsFindAndReplaceSelected; }
            set
            {
                if (m_IsFindAndReplaceSelected != value)
                {
                    m_IsFindAndReplaceSelected = value;
                    RaisePropertyChanged(nameof(IsFindAndReplaceSelected));
                }
            }
        }

        public bool IsManagedMode
        {
            get { return m_IsManagedMode; }
            set
            {
                if (m_IsManagedMode != value)
                {
                    m_IsManagedMode = value;
                    RaisePropertyChanged(nameof(IsManagedMode));
                }
            }
        }

        public bool IsBusy
        {
            get { return m_IsBusy; }
            set
            {
                if (m_IsBusy != value)
                {
                    m_IsBusy = value;
                    RaisePropertyChanged(nameof(IsBusy));
                }
            }
        }

        public bool IsEnterprise => App.Instance.AppSuite == AppSuite.AutoMateEnterprise;

        public ExecutionManagerStatus Status => App.Instance.ExecutionManager.Status;

        /// <summary>
        /// The execution status as the status bar shows it, e.g. "AT BREAKPOINT".
        /// </summary>
        public string StatusText => LocalizedEnumConverter.GetLocalizedFieldName(Status);

        private WindowState SavedWindowState { get; set; }

        private Process StepRecorderProcess { get; set; }

        private IntPtr TORREVANHandle { get; set; }

        private string RecorderTempFile { get; set; }
        #endregion Public Properties

        /// <summary>
        /// Picks the first free untitled label. If the plain untitled label is taken, it tries the
        /// numbered format with 1, 2, and so on, so with both the plain and the 1 labels open the
        /// new task gets number 2.
        /// </summary>
        public TaskViewModel CreateTask()
        {
            var label = Resources.TaskBuilder.R.DocumentUntitled;
            var newNum = 0;
            while (Tasks.Any(t => t.Label == label))
            {
                newNum++;
                label = string.Format(Resources.TaskBuilder.R.DocumentUntitledN_f, newNum);
            }
            // New tasks get a relative URI made from their label, which keeps ContainsTask and
            // FindTaskByUri able to tell untitled tabs apart.
            var task = new TaskViewModel
            {
                TaskUri = new Uri(label, UriKind.Relative)
            };

            // These three subscriptions match those in OpenTask and are undone one by one in
            // RemoveTask. A task added any other way would not be detached when closed.
            task.AddToRecentDocuments += NewTask_AddToRecentDocuments;
            task.SearchSelectionsChanged += Task_SearchSelectionsChanged;
            task.UpdateMyActionPanel += Task_UpdateMyActionPanel;
            m_Tasks.Add(task);
            // Selecting the new tab runs the SelectedTask side effects: search refresh, title
            // update and focus.
            SelectedTask = task;
            return task;
        }

        private TaskViewModel OpenTask(Uri uri)
        {
            // TaskViewModel.Open may return null. In that case nothing is subscribed, added or
            // selected, and null is returned to the caller.
            var task = TaskViewModel.Open(uri);
            if (task != null)
            {
                task.SearchSelectionsChanged += Task_SearchSelectionsChanged;
                task.UpdateMyActionPanel += Task_UpdateMyActionPanel;
                task.AddToRecentDocuments += NewTask_AddToRecentDocuments;
                // Tasks that ask to skip the recent-documents update are still opened and
                // selected; only the AddToRecentDocuments event is suppressed.
                if (!task.SkipRecentDocumentsUpdate)
                {
                    UpdateRecentDocuments(uri);
                }
                m_Tasks.Add(task);
                SelectedTask = task;
            }
            return task;
        }

        public void RemoveTask(TaskViewModel removedTask)
        {
            if (removedTask != null)
            {
                // Clearing IsNew before disposal keeps a closing task out of the new-task state
                // for any code that checks it during teardown.
                removedTask.IsNew = false;
                if (removedTask == SelectedTask)
                {
                    // Focus moves to the tab before the closed one, or to the next one when the
                    // first tab is closed (index 1). When this is the last remaining task,
                    // nothing is selected. This must run while removedTask is still in m_Tasks,
                    // because IndexOf depends on it.
                    var removedIndex = m_Tasks.IndexOf(removedTask);
                    SelectedTask = m_Tasks.Count <= 1 ?
                        null : m_Tasks[removedIndex == 0 ? 1 : removedIndex - 1];
                }
                // Command bindings and event handlers are removed before the task leaves m_Tasks
                // and is disposed, so the closed task no longer reaches back into the workspace.
                removedTask.CommandBindings.Clear();
                removedTask.AddToRecentDocuments -= NewTask_AddToRecentDocuments;
                removedTask.SearchSelectionsChanged -= Task_SearchSelectionsChanged;
                removedTask.UpdateMyActionPanel -= Task_UpdateMyActionPanel;
                m_Tasks.Remove(removedTask);
                removedTask.Dispose();
            }
        }

        /// <summary>
        /// Matching uses TaskViewModel.AreUrisEqual rather than reference or string equality, so
        /// two spellings of the same task URI are treated as one open task.
        /// </summary>
        public bool ContainsTask(Uri uri)
        {
            foreach (var task in m_Tasks)
                if (TaskViewModel.AreUrisEqual(task.TaskUri, uri))
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the first open task whose URI matches, or null. Open relies on this to reuse an
        /// existing tab instead of loading the file twice.
        /// </summary>
        public TaskViewModel FindTaskByUri(Uri uri)
        {
            TaskViewModel result = null;
            foreach (var task in m_Tasks)
            {
                if (TaskViewModel.AreUrisEqual(task.TaskUri, uri))
                {
                    result = task;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Compares the name GetTaskName derives from each label, case-insensitively with invariant
        /// culture, and returns the first match or null.
        /// </summary>
        public TaskViewModel FindTaskByName(string taskName)
        {
            TaskViewModel result = null;
            foreach (var task in m_Tasks)
            {
                if (TaskViewModel.GetTaskName(task.Label).Equals(taskName, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = task;
                    break;
                }
            }
            return result;
        }

        internal void LoadSystemParameters()
        {
            //read from Path
            var fName = InfoManager.GetTaskServiceConfigFilePathAndName();

            if (App.Instance.Gtc != null)
            {
                fName = App.Instance.Gtc.ServerBinaryPath;
            }

            try
            {
                var systemParamXML = FileUtilities.ReadAllText(fName, Encoding.UTF8);
                // An empty or whitespace-only file loads nothing and leaves the current system
                // parameters untouched.
                if (!string.IsNullOrWhiteSpace(systemParamXML))
                {
                    var settings = new InterpreterSettingsConstruct();

                    var doc = XDocument.Parse(systemParamXML);
                    // The root element is renamed to the settings type's name before
                    // deserializing, so the file's own root name does not need to match
                    // InterpreterSettingsConstruct.
                    doc.Root.Name = settings.GetType().Name;
                    systemParamXML = doc.ToString();
                    settings.DeserializeFromXmlToThis(systemParamXML);

                    if (App.Instance?.Gtc != null)
                    {
                        // In the Gtc context the credential list is first filtered to the
                        // context's CredentialUsers, and the filtered settings are stored on Gtc
                        // before the workspace parameters are loaded.
                        settings.Credentials = settings.Credentials.GetCredentialsArrayListForAllowedUsers(App.Instance.Gtc?.CredentialUsers);

                        App.Instance.Gtc.InterpreterSettings = settings;
                    }

                    App.Instance.MainWorkSpace.SystemParameters.LoadServerParameters(settings);
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading, parsing or loading is wrapped with a fixed message
                // and passed to ExceptionManager instead of propagating to the caller.
                ExceptionManager.HandleException(new Exception("TORREVAN.exe encountered an error during processing.", ex));
            }
        }
        /// <summary>
        /// Returns connection names, the dictionary keys, one per line. With disabled names
        /// included, active keys come first, then a line break, then disabled keys: active A and B
        /// with disabled C give the lines A, B, C.
        /// </summary>
        private string GetServerConnectionStrings(bool includeDisabled)
        {
            var connectionStrings = string.Empty;
            if (includeDisabled)
            {
                connectionStrings =
                    $"{string.Join(Environment.NewLine, SystemParameters.ActiveSQLConnections.Keys)}"
                    + $"{Environment.NewLine}"
                    + $"{string.Join(Environment.NewLine, SystemParameters.DisabledSQLConnections.Keys)}";
            }
            else
            {
                connectionStrings = string.Join(Environment.NewLine, SystemParameters.ActiveSQLConnections.Keys);
            }
            return connectionStrings;
        }
        /// <summary>
        /// Looks up one active connection by name and returns its stored value. Disabled or unknown
        /// names give an empty string rather than an exception.
        /// </summary>
        private string GetServerConnectionStrings(string connectionStringName)
        {
            if (SystemParameters.ActiveSQLConnections.ContainsKey(connectionStringName))
            {
                return SystemParameters.ActiveSQLConnections[connectionStringName];
            }

            return string.Empty;
        }

        public void LoadViewState()
        {
            // The view restores its layout before any task is opened.
            RaiseLoadState();

            // Opening waits half a second on a background thread and then runs its work through
            // Invoke, so task loading starts only after the view state restore has had time to
            // apply.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(500);
                Invoke((() =>
                {
                    var unopenedTasks = new List<string>();
                    if (App.Instance.CommandLineTaskUri != null)
                    {
                        try
                        {
                            OpenTask(App.Instance.CommandLineTaskUri);
                        }
                        catch (FileNotFoundException)
                        {
                            MessageBoxHelper.ShowMessageBox(string.Format("File {0} couldn't be loaded", App.Instance.CommandLineTaskUri.OriginalString), App.Instance.MainWindow.Title, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
                        }
                        catch (Exception ex)
                        {
                            var a = ex.Message;
                            MessageBoxHelper.ShowMessageBox(string.Format(a, App.Instance.CommandLineTaskUri.OriginalString), App.Instance.MainWindow.Title, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
                        }

                    }
                    else if (IsManagedMode)
                    {
                        try
                        {
                            // Managed mode opens the single task given by the Gtc context and
                            // shows the context's label instead of the one from the file.
                            var task = OpenTask(App.Instance.Gtc.TaskUri);
                            if (task != null)
                            {
                                task.Label = App.Instance.Gtc.TaskLabel;
                                if (!string.IsNullOrEmpty(App.Instance.Gtc.JumpTo))
                                {
                                    var func = task.GetMainFunction();
                                    int step = 1;
                                    // JumpTo is either a step number or a function name and step
                                    // number separated by a colon. For example "Sub1:12" selects
                                    // function Sub1, step index 11, and "5" selects step index 4
                                    // of the main function. Text that does not parse leaves step
                                    // at 0, the first step.
                                    if (App.Instance.Gtc.JumpTo.Contains(':'))
                                    {
                                        var taskAndStep = App.Instance.Gtc.JumpTo.Split(new[] { ':' });
                                        int.TryParse(taskAndStep[1], out step);
                                        func = task.GetFunction(taskAndStep[0]);
                                    }
                                    else
                                    {
                                        int.TryParse(App.Instance.Gtc.JumpTo, out step);
                                    }
                                    // JumpTo is one-based; converting only positive values means
                                    // 0, from a failed parse, stays on the first step.
                                    if (step > 0)
                                    {
                                        step--; //0 Based Index
                                    }
                                    // If the named function is missing, GetFunction's result is
                                    // null and the task opens without jumping.
                                    if (func != null)
                                    {
                                        task.CurrentFunction = func;
                                        var endpointStep = task.GetStep(func.Name, step);
                                        if (endpointStep != null)
                                        {
                                            task.CurrentFunction.SelectedStep = endpointStep;
                                            task.CurrentFunction.ScrollToStep(endpointStep, true);
                                        }
                                    }
                                }
                                RaisePropertyChanged(nameof(AppTitle));
                            }
                        }
                        catch (FileNotFoundException)
                        {
                            MessageBoxHelper.ShowMessageBox(string.Format("File {0} couldn't be loaded", App.Instance.Gtc.TaskUri.OriginalString), App.Instance.MainWindow.Title, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
                        }
                        catch (Exception ex)
                        {
                            var a = ex.Message;
                            MessageBoxHelper.ShowMessageBox(string.Format(a, App.Instance.Gtc.TaskUri.OriginalString), App.Instance.MainWindow.Title, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
                        }

                    }
                    else
                    {
                        if (Preferences.StartupOpenTask == StartupTask.All)
                        {
                            // Last-session entries are opened from the end back to the start. Each
                            // Open selects its task, so the first entry, which SaveViewState
                            // reserves for the task selected at save time, is opened last and ends
                            // up selected again.
                            var i = Preferences.LastSessionTasks.Count;
                            while (i > 0)
                            {
                                try
                                {
                                    Open(new Uri(Preferences.LastSessionTasks[i - 1]));
                                }
                                catch (FileNotFoundException)
                                {
                                    // Missing files are collected rather than reported one by one.
                                    // Only FileNotFoundException is caught here.
                                    unopenedTasks.Add(Preferences.LastSessionTasks[i - 1]);
                                }
                                i--;
                            }
                        }
                        else if (Preferences.StartupOpenTask == StartupTask.Selected)
                        {
                            // In Selected mode only the first entry is opened, which is the task
                            // that was selected when the session was saved.
                            if (Preferences.LastSessionTasks.Count > 0)
                            {
                                try
                                {
                                    Open(new Uri(Preferences.LastSessionTasks[0]));
                                }
                                catch (FileNotFoundException)
                                {
                                    unopenedTasks.Add(Preferences.LastSessionTasks[0]);
                                }
                            }
                        }

                        if (unopenedTasks.Count > 0)
                        {
                            // The lost-tasks message is raised after a 3 second delay on a
                            // background thread, not through Invoke.
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                System.Threading.Thread.Sleep(3000);
                                RaiseShowLostTasksMessage(unopenedTasks);
                            });
                        }
                    }

                    // My Actions load after startup tasks have been opened, whichever branch ran.
                    MyActions.Load();

                    // Outside managed mode the workspace is never left empty: with nothing opened,
                    // a blank untitled task is created.
                    if (m_Tasks.Count == 0 && !IsManagedMode)
                    {
                        CreateTask();
                    }
                }));
            });
        }

        public void SaveViewState()
        {
            // The session list is rewritten only for normal sessions, so a command-line or
            // managed-mode run does not replace the tasks a later normal start will reopen.
            if (App.Instance.CommandLineTaskUri == null && !IsManagedMode)
            {
                Preferences.LastSessionTasks.Clear();
                foreach (var task in m_Tasks)
                {
                    // Tasks still marked new have never been saved to a file, so they have no path
                    // worth restoring and are skipped.
                    if (!task.IsNew)
                    {
                        if (SelectedTask == task)
                        {
                            // The selected task goes to index 0 and the others are appended in tab
                            // order. LoadViewState depends on this ordering in both its All and
                            // Selected modes.
                            Preferences.LastSessionTasks.Insert(0, Uri.UnescapeDataString(task.TaskUri.AbsolutePath));
                        }
                        else
                        {
                            Preferences.LastSessionTasks.Add(Uri.UnescapeDataString(task.TaskUri.AbsolutePath));
                        }
                    }
                }
            }
            // View layout is saved and inspect windows are cleaned up on every save, including
            // command-line and managed-mode sessions.
            RaiseSaveState(Options.ResetPanels);
            CustomDialogHelper.CleanUpInspectWindows();
        }

        private void OpenFindPanel(bool showReplace)
        {
            // When the panel is hidden, ToggleToolWindow is cleared and then set to the panel
            // title, which raises two notifications. When it is already showing, its tab is just
            // selected.
            if (!IsFindPanelShowing)
            {
                ToggleToolWindow = null;
                ToggleToolWindow = Resources.TaskBuilder.R.FindAndReplaceTitle;
            }
            else
            {
                IsFindAndReplaceSelected = true;
            }
            // The previous step selection is cleared and the replace mode set before focus moves
            // to the find box.
            m_FindAndReplace.ClearPreviousStepSelection();
            m_FindAndReplace.ShowReplace = showReplace;
            m_FindAndReplace.FocusFind();
        }

        private void JumpToItem(CollectionItemViewModelBase item)
        {
            // Only call stack entries that point to a real step are handled. Text-only entries and
            // other item types are ignored.
            var callStackViewModel = item as CallStackViewModel;
            if (callStackViewModel != null)
            {
                var dialogItem = callStackViewModel;
                if (!dialogItem.IsTextEntryOnly)
                {
                    if (!TaskViewModel.AreUrisEqual(SelectedTask.TaskUri, dialogItem.TaskUri))
                    {
                        var task = FindTaskByUri(dialogItem.TaskUri);
                        // If the entry belongs to a task that is no longer open, the jump is
                        // abandoned rather than reopening the file.
                        if (task == null)
                        {
                            return;
                        }
                        else
                        {
                            SelectedTask = task;
                        }
                    }
                    SelectedTask.CurrentFunction = SelectedTask.GetFunction(dialogItem.FunctionName);
                    // StepNumber is one-based while Steps is indexed from zero, so step 3 maps to
                    // Steps[2].
                    SelectedTask.CurrentFunction.JumpToStep(SelectedTask.CurrentFunction.Steps[dialogItem.StepNumber - 1]);
                }
            }
        }

        public void LaunchHelp(HelpTopics helpTopic)
        {
            HelpManager.OpenTopic(helpTopic);
        }

        private void LaunchHelp(int helpID)
        {
            HelpManager.OpenTopic(helpID);
        }

        private void ExecutionManager_TaskInterpreterStatusChanged()
        {
            // Paused and breakpoint states restore the stopped layout with true, Error and
            // Finished restore it with false, Running sets the run layout, and Idle changes
            // nothing.
            switch (App.Instance.ExecutionManager.Status)
            {
                case ExecutionManagerStatus.Paused:
                case ExecutionManagerStatus.At_Breakpoint:
                    SetCorrectStopWindowState(true);
                    break;

                case ExecutionManagerStatus.Running:
                    SetCorrectRunWindowState();
                    break;

                case ExecutionManagerStatus.Error:
                case ExecutionManagerStatus.Finished:
                    SetCorrectStopWindowState(false);
                    break;

                case ExecutionManagerStatus.Idle:

                    break;
                default:
                    break;
            }

            // Status and StatusText are read from the execution manager, so they are re-raised
            // here. Command states are requeried, and the call stack is rebuilt from a fresh
            // snapshot instead of patched.
            Invoke((() =>
            {
                RaisePropertyChanged(nameof(Status));
                RaisePropertyChanged(nameof(StatusText));
                CommandManager.InvalidateRequerySuggested();
                CallStack.Items.Clear();
                CallStack.Items.AddRange(App.Instance.ExecutionManager.GetCurrentCallStack());
            }));
        }

        private void ExecutionManager_ShowDebugWindowChanged(bool closeWindow)
        {
            // The flag chooses between closing the debug window and showing it for this workspace.
            Invoke(() =>
            {
                if (closeWindow)
                {
                    CustomDialogHelper.CloseDebugWindow();
                }
                else
                {
                    CustomDialogHelper.ShowDebugWindow(this);
                }
            });
        }

        private void ExecutionManager_AddToOutputLog(OutputLogViewModel olvm)
        {
            Invoke(() =>
            {
                //cleanup code
                if (Preferences.TrimOutputOnRun)
                {
                    if (OutputLogEventCollection.Items.Count >= Preferences.TrimOutputLimit)
                    {
                        OutputLogEventCollection.Items.RemoveAt(0);
                    }
                }
                OutputLogEventCollection.Items.Add(olvm);
                // Auto-scroll does not scroll here. It stores the newest entry on the timer's Tag
                // and lets the timer tick do the scroll.
                if (Preferences.OutputIsAutoScroll)
                {
                    m_OutputPanelScrollTimer.Tag = olvm;
                }
            });
        }

        /// <summary>
        /// A burst of log entries produces one scroll per tick, to the newest entry stored in Tag.
        /// Clearing Tag keeps later ticks from scrolling again until another entry arrives.
        /// </summary>
        private void OutputPanelScrollTimer_Tick(object sender, EventArgs e)
        {
            var timer = sender as DispatcherTimer;
            if (timer.Tag != null)
            {
                OutputLogEventCollection.BringIntoViewItem = timer.Tag as OutputLogViewModel;
                timer.Tag = null;
            }
        }

        private void ExecutionManager_OpenAndShowTask(Uri taskUri)
        {
            Invoke(() =>
            {
                // Open reuses an existing tab for the URI or loads the file, and either way leaves
                // that task selected before its first panel is shown.
                Open(taskUri);
                SelectedTask.SelectedPanel = 0;

                //remove the state of the variables showing up when launching from task builder (task variables settings we made in the editor)
                foreach (IVariableModel variable in SelectedTask.TaskVariableCollection.Items)
                {
                    if (variable.AMType == AMVariableType.input && variable is TaskVariableViewModel)
                    {
                        variable.CurrentValue = variable.InitialValue;
                    }
                }
                SelectedTask.Functions.All(f => { f.VariableCollection.ClearAllChildItems(); return true; });
            });



            // The execution manager receives whatever SelectedTask holds after the Invoke call.
            App.Instance.ExecutionManager.TaskLoaded(SelectedTask);


        }

        private void ExecutionManager_ShowTask(TaskViewModel taskViewModel)
        {
            Invoke(() =>
            {
                SelectedTask = taskViewModel;
                SelectedTask.SelectedPanel = 0;
            });
        }

        private void ExecutionManager_UpdateInspectWindow(TaskViewModel task, IVariableModel variable)
        {
            Invoke(() =>
            {
                CustomDialogHelper.UpdateInspectWindow(task, variable);
            });
        }

        private void ExecutionManager_ShowTaskTimeout()
        {
            Invoke(() =>
            {
                // Answering No disposes the running task interpreter. Any other answer resets the
                // timeout so the task keeps running.
                if (MessageBoxHelperResult.No == MessageBoxHelper.ShowMessageBox(
                    Resources.TaskBuilder.R.DialogTaskTimeoutMessage, App.Instance.AppTitle, MessageBoxHelperButton.YesNo, MessageBoxHelperImage.Question))
                {
                    App.Instance.ExecutionManager.DisposeTaskInterpreter();
                }
                else
                {
                    App.Instance.ExecutionManager.ResetTimeout();
                }
            });
        }

        public ICommand FocusTaskCommand
        {
            get
            {
                // The relay command is created on first access and reused afterwards.
                if (m_FocusTaskCommand == null)
                {
                    m_FocusTaskCommand = new RelayCommand(new Action<object>(param => FocusTaskCommandExecuted(param)));
                }
                return m_FocusTaskCommand;
            }
        }

        private void FocusTaskCommandExecuted(object parameter)
        {
            // A parameter that is not a TaskViewModel becomes null and clears the selection.
            var aVar = parameter as TaskViewModel;
            SelectedTask = aVar;
        }

        public ICommand ChangeZoomCommand
        {
            get
            {
                if (m_ChangeZoomCommand == null)
                {
                    m_ChangeZoomCommand = new RelayCommand(new Action<object>(param => ChangeZoomCommandExecuted(param)));
                }
                return m_ChangeZoomCommand;
            }
        }

        protected void ChangeZoomCommandExecuted(object parameter)
        {
            // A numeric parameter sets the magnification directly, truncated to an int, so "150"
            // gives 150 and "125.7" gives 125. A "+" or "-" steps it by 1, and any other value
            // resets it to 100.
            var s = parameter.ToString();
            double num1 = 0;
            if (double.TryParse(s, out num1))
            {
                Preferences.Magnification = (int)num1;
            }
            else if (s == "+")
            {
                Preferences.Magnification = Preferences.Magnification + 1;
            }
            else if (s == "-")
            {
                Preferences.Magnification = Preferences.Magnification - 1;
            }
            else
            {
                Preferences.Magnification = 100;
            }
        }

        private void CreateTaskCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Each routed handler in this file returns early on an already handled event and marks
            // the event handled itself, so only one handler acts on each command.
            if (e.Handled) return;

            CreateTask();
            // A task created from the backstage also closes it, so the new tab is visible.
            if (IsBackStageShowing) { IsBackStageShowing = false; }

            e.Handled = true;
        }

        private void CreateTaskCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            // Creating and opening tasks is turned off in managed mode, where the workspace is
            // limited to the task from the managed context. Any exception while checking also
            // disables the command.
            try { e.CanExecute = !IsManagedMode; }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void OpenTaskCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            IsBusy = true;
            // A parameter that is a document reference comes from a recent-documents entry and
            // opens that location directly. With no such parameter, the file dialog is shown
            // instead.
            var param = e.Parameter as IDocumentReference;

            if (param != null)
            {
                try
                {
                    IsBackStageShowing = false;
                    Open(param.Location);
                    IsBusy = false;
                }
                catch (FileNotFoundException)
                {
                    IsBusy = false;
                    // These singular word choices fill the placeholders of the localized not-found
                    // message for exactly one missing document.
                    var wasOrWere = " was";
                    var itOrThey = "It";
                    var entryOrEntries = "entry";
                    var locations = $"{Environment.NewLine}{Environment.NewLine}\t{param.Location}";
                    var message = string.Format(Resources.TaskBuilder.R.DialogRecentDocumentNotFoundStringFormat, wasOrWere, itOrThey, entryOrEntries, locations);

                    var result = MessageBoxHelper.ShowMessageBox(message, string.Format(Resources.TaskBuilder.R.DialogRecentDocumentNotFoundTitle, string.Empty), MessageBoxHelperButton.YesNo);
                    // Answering Yes removes the missing entry from the recent documents and saves
                    // preferences at once, so the removal is kept.
                    if (result == MessageBoxHelperResult.Yes)
                    {
                        RaiseRemoveFromRecentDocuments(param.Location);
                        Preferences.Save();
                    }
                }
            }
            else
            {
                Open();
                IsBusy = false;
            }

            e.Handled = true;
        }

        private void OpenTaskCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try { e.CanExecute = !IsManagedMode; }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void Open()
        {
            // The dialog filters for .aml task files. Cancelling returns null and does nothing.
            var selectedFile = OpenFileDialogHelper.GetUri(Resources.TaskBuilder.R.OpenTaskDialogTitle, ".aml", Resources.TaskBuilder.R.TaskDialogFormat);
            if (selectedFile != null)
            {
                try
                {
                    Open(selectedFile);
                    // The backstage is closed only when the file opened. On failure it stays open
                    // behind the message box.
                    IsBackStageShowing = false;
                }
                catch (FileNotFoundException)
                {
                    MessageBoxHelper.ShowMessageBox(string.Format("File {0} couldn't be loaded", selectedFile.OriginalString), App.Instance.MainWindow.Title, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
                }
                catch (Exception ex)
                {
                    var a = ex.Message;
                    MessageBoxHelper.ShowMessageBox(string.Format(a, selectedFile.OriginalString), App.Instance.MainWindow.Title, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
                }
            }
        }

        /// <summary>
        /// An already open task is selected instead of being loaded again. Otherwise OpenTask loads
        /// and selects it, and a missing file's exception reaches the caller.
        /// </summary>
        internal void Open(Uri uri)
        {
            var task = FindTaskByUri(uri);
            if (task == null)
            {
                OpenTask(uri);
            }
            else
            {
                SelectedTask = task;
            }
        }

        private void UpdateRecentDocuments(Uri uri)
        {
            RaiseAddToRecentDocuments(uri);
        }

        private void SaveTaskCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // The event is marked handled before CanExecute is worked out. With no selected
                // task, CanExecute keeps its default value of false.
                e.Handled = true;
                try
                {
                    if (m_SelectedTask != null)
                    {
                        // A "Documents" parameter enables saving for any selected task. Otherwise
                        // the command is enabled only for never-saved tasks or tasks with unsaved
                        // changes.
                        if (e.Parameter != null && e.Parameter.ToString() == "Documents")
                        {
                            e.CanExecute = true;
                        }
                        else
                        {
                            e.CanExecute = m_SelectedTask.IsNew || m_SelectedTask.HasUnsavedChanges;
                        }
                    }
                }
                catch
                {
                    e.CanExecute = false;
                }
            }
        }


    }
}
