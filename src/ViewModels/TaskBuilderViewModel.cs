/*
 * Top-level view model of the builder window, owning the main WorkspaceViewModel and two timers. A
 * 30-second timer forces a garbage collection, and when autosave is enabled at construction, a
 * two-minute dispatcher timer saves changed tasks that are not new. On window load it registers
 * the workspace as the plugin GUI callback and restores view state. On window closing it asks
 * whether to stop a running task and offers to save unsaved tasks. Only when closing is not
 * cancelled does it save view state, clear the callback, notify AMTA in managed mode and dispose
 * itself.
 */
namespace AutoMate.TaskBuilder.ViewModels
{
    using AutoMate.ActionPlugin;
    using AutoMate.Plugins;
    using AutoMate.TaskBuilder.Commands;
    using AutoMate.TaskBuilder.HelpersUI;
    using AutoMate.Utilities.v11;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Timers;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    using am = AutoMate.Plugins.AmPluginComponent;
    using R = AutoMate.Resources.TaskBuilder.R;

    class TaskBuilderViewModel : ViewModelBase
    {
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI thread.
        /// </summary>
        private Timer m_GCTimer = new Timer(30 * 1000); // 30 seconds
        /// <summary>
        /// DispatcherTimer ticks on the dispatcher thread, so the tick handler can use workspace
        /// tasks the way UI code does.
        /// </summary>
        private DispatcherTimer autoSaveTimer = new DispatcherTimer();

        private WorkspaceViewModel m_MainWorkspace = new WorkspaceViewModel();
        private RelayCommand m_MainWindowLoadedCommand = null;
        private RelayCommand m_MainWindowClosingCommand = null;

        #region Constructor
        public TaskBuilderViewModel()
        {
            this.m_GCTimer.Elapsed += GcTimer_Elapsed;
            this.m_GCTimer.Start();
            // The preference is read only here; changing it later neither starts nor stops the
            // timer for this instance.
            if (Preferences.AutosaveEnabled)
            {
                // Arguments are days, hours, minutes and seconds, giving a tick every two minutes.
                this.autoSaveTimer.Interval = new TimeSpan(0, 0, 2, 0);
                this.autoSaveTimer.Tick += new EventHandler(this.AutoSaveTimer_Tick);
                this.autoSaveTimer.Start();
            }
        }

        private void AutoSaveTimer_Tick(object sender, EventArgs e)
        {
            // Only tasks that are not new and have unsaved changes qualify; when none do,
            // SaveTasksAutoSave is not called.
            var tasksToSave = MainWorkspace.Tasks.Where(t => !t.IsNew && t.HasUnsavedChanges).ToList();
            if (tasksToSave.Any())
            {
                MainWorkspace.SaveTasksAutoSave(tasksToSave);
            }
        }

        private void GcTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Optimized mode lets the runtime skip the collection if it judges it unproductive;
            // the wait then lets pending finalizers finish.
            GC.Collect(3, GCCollectionMode.Optimized);
            GC.WaitForPendingFinalizers();
        }
        #endregion

        #region Properties

        public WorkspaceViewModel MainWorkspace
        {
            get { return this.m_MainWorkspace; }
            set 
            {
                this.m_MainWorkspace = value;
                this.RaisePropertyChanged("MainWorkspace");
            }
        }

        #endregion

        #region Commands

        #region MainWindowLoadedCommand
        public ICommand MainWindowLoadedCommand
        {
            get
            {
                if (this.m_MainWindowLoadedCommand == null)
                {
                    this.m_MainWindowLoadedCommand = new RelayCommand(
                        param => this.MainWindowLoadedCommandExecuted(param)
                        );
                }
                return this.m_MainWindowLoadedCommand;
            }
        }

        private void MainWindowLoadedCommandExecuted(object parameter)
        {
            // The workspace is registered as the plugin GUI callback before its view state is
            // loaded; a completed close clears it again.
            App.Instance.AppPluginsFactoryUI.pCallbackGUI = m_MainWorkspace;
            this.MainWorkspace.LoadViewState();
        }
        #endregion

        #region MainWindowClosingCommand
        public ICommand MainWindowClosingCommand
        {
            get
            {
                if (this.m_MainWindowClosingCommand == null)
                {
                    this.m_MainWindowClosingCommand = new RelayCommand(
                        param => this.MainWindowClosingCommandExecuted(param)
                        );
                }
                return this.m_MainWindowClosingCommand;
            }
        }

        private void MainWindowClosingCommandExecuted(object parameter)
        {
            // The parameter must be the window's CancelEventArgs; setting its Cancel flag keeps
            // the window open.
            CancelEventArgs cancelArgs = (CancelEventArgs)parameter;
            if (this.MainWorkspace.IsRunningState()) 
            {
                MessageBoxHelperResult result = MessageBoxHelper.ShowMessageBox(
                        R.DialogStopTask,
                        App.Instance.AppTitle,
                        MessageBoxHelperButton.YesNo
                    );

                // Any answer other than Yes cancels closing while a task is running.
                cancelArgs.Cancel = result != MessageBoxHelperResult.Yes;
            }           

            if(!cancelArgs.Cancel)
            {
                //Stopping whatever happening while you exit the builder
                App.Instance.ExecutionManager.StopExecution();

                // Execution has already been told to stop before unsaved tasks are gathered for
                // the prompt.
                var unsavedTasks = MainWorkspace.Tasks.Where(t => t.HasUnsavedChanges).ToList();
                if(unsavedTasks.Count > 0)
                {
                    // The list begins with a newline, and each task goes on its own line indented
                    // by six spaces.
                    StringBuilder builder = new StringBuilder(Environment.NewLine);

                    foreach (TaskViewModel task in unsavedTasks)
                    {
                        builder.Append(Environment.NewLine + "      ");
                        if (MainWorkspace.IsManagedMode)
                        {
                            builder.Append(task.Label);
                        }
                        else if(task.TaskUri.IsAbsoluteUri)
                        {
                            builder.Append(Uri.UnescapeDataString(task.TaskUri.Segments.LastOrDefault()));
                        }
                        else
                        {
                            builder.Append(task.TaskUri.OriginalString);
                        }
                    }

                    string message = string.Format(
                        R.DialogSaveChangesToTasksStringFormat, builder); ;
                    
                    MessageBoxHelperResult result = MessageBoxHelper.ShowMessageBox(
                        message,
                        App.Instance.AppTitle,
                        MessageBoxHelperButton.YesNoCancel
                        );

                    // Cancel keeps the window open, No closes without saving, and Yes saves first.
                    if (result == MessageBoxHelperResult.Cancel)
                    {
                        cancelArgs.Cancel = true;
                    }
                    else
                    {
                        if (result == MessageBoxHelperResult.Yes)
                        {
                            // Whatever SaveTasks returns becomes the cancel flag.
                            cancelArgs.Cancel = MainWorkspace.SaveTasks(unsavedTasks);

                            // Tasks still unsaved after saving trigger a second prompt; No cancels
                            // closing, while Yes closes anyway without those changes.
                            unsavedTasks = MainWorkspace.Tasks.Where( t => t.HasUnsavedChanges ).ToList();
                            if (unsavedTasks.Count > 0)
                            {
                                var dialogResult = MessageBox.Show(
                                    R.WizardTaskBuilderSaveErrorCloseMessage, R.AppAutoMateTitle,
                                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                                cancelArgs.Cancel = dialogResult == MessageBoxResult.No;
                            }
                        }
                    }
                }

                //Saving the Window preferences.
                if (!cancelArgs.Cancel)
                {
                    // View state is saved only once closing proceeds, after every prompt has been
                    // answered.
                    MainWorkspace.SaveViewState();

                    App.Instance.AppPluginsFactoryUI.pCallbackGUI = null;

                    // AMTA is notified only in managed mode and only with a non-zero handle.
                    if (m_MainWorkspace.IsManagedMode && App.Instance.Gtc.AMTAHandle != IntPtr.Zero)
                    {
                        // Managed tasks lifetime is controlled by AMTA
                        string stringAtomValue = App.Instance.Gtc.InstanceID;
                        ushort atomValue = PInvokeMethods.GlobalAddAtom(stringAtomValue); // NOTE: This leaks an atom!
                        IntPtr value = new IntPtr(atomValue);
                        IntPtr stringLength = new IntPtr(stringAtomValue.Length);
                        // The atom for the instance id and the length of that id are posted as the
                        // message parameters.
                        PInvokeMethods.PostMessage(App.Instance.Gtc.AMTAHandle, 1340u, value, stringLength);
                    }

                    // Disposing here also disposes the workspace and stops the GC timer.
                    this.Dispose();
                }
                else
                {
                    // When closing is cancelled, ResetPanels is cleared on the workspace options.
                    this.MainWorkspace.Options.ResetPanels = false;
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// The GC timer is stopped and its handler detached before it is disposed; the workspace is
        /// disposed before the base class.
        /// </summary>
        public override void Dispose()
        {
            if (this.m_GCTimer != null)
            {
                this.m_GCTimer.Stop();
                this.m_GCTimer.Elapsed -= this.GcTimer_Elapsed;
                this.m_GCTimer.Dispose();
            }
            m_MainWorkspace.Dispose();
            base.Dispose();
        }
    }
}
