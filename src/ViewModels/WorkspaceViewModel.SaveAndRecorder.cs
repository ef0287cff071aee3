/*
 * Handles the workspace's routed commands for saving, closing and running tasks, and drives an
 * external step-recorder process. Each CanExecute handler returns early when the event is already
 * handled, computes CanExecute inside a try that falls back to false, and marks the event handled.
 * Each Executed handler acts only while the event is still unhandled. The save paths share one
 * recovery flow: after Save, a task that reports a lost connection lets the user write it to a
 * local file, and declining or a failed write leaves the task flagged as having unsaved changes.
 * Recording writes temporary step, variable and expression-builder files, passes their paths to
 * the recorder, hooks the main window's messages, and keeps the window minimized and disabled
 * until the recorder exits or is killed, sharing StepRecorderProcess, LastRecorderProcessID,
 * TORREVANHandle, RecorderTempFile and SavedWindowState across those calls.
 */
using System.Runtime.InteropServices;
using System.Linq;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml;
using AutoMate.ActionPlugin;
using AutoMate.ExpressionBuilder;
using AutoMate.Interpreter;
using AutoMate.Interpreter.API;
using AutoMate.Plugins.UI;
using AutoMate.TaskBuilder.Helpers;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.TaskBuilder.Views;
using AutoMate.Utilities.v11;
using AutoMate.Tasks;
using AutoMate.Tasks.Serializers;
using System.Data;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using AutoMate.VariableEngine;

namespace AutoMate.TaskBuilder.ViewModels
{
    public partial class WorkspaceViewModel : ViewModelBase, IActionUICallback, IActionUIEBCallback, IExpressionBuilderProvider
    {

        #region Private functions

        /// <summary>
        /// Saves the selected task; m_SelectedTask is used without a null check, so a task must be
        /// selected. When the command parameter's text is "Documents" and the save succeeded, the
        /// main window closes and nothing else runs. Otherwise the title is refreshed and a lost
        /// connection triggers the local-file recovery prompt.
        /// </summary>
        private void SaveTaskCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                bool isSaved = m_SelectedTask.Save();
                // Both conditions must hold. A failed save with the "Documents" parameter falls
                // into the else branch, so a lost connection still gets the recovery prompt there.
                if ((e.Parameter != null && e.Parameter.ToString() == "Documents") && isSaved)
                {
                    App.Instance.MainWindow.Close();
                }
                else
                {
                    // Raised so that anything bound to AppTitle re-reads it after the save.
                    RaisePropertyChanged("AppTitle");
                    if (m_SelectedTask.IsConnectionLost)
                    {
                        // The resource text is a format string whose {0} receives the task label.
                        var msg = string.Format(AutoMate.Resources.TaskBuilder.R.WizardTaskBuilderSaveErrorMessage, m_SelectedTask.Label);
                        var response = MessageBox.Show(msg, AutoMate.Resources.TaskBuilder.R.WizardTaskBuilderSaveErrorTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);

                        if (response == MessageBoxResult.Yes)
                        {
                            // ValidateNames rejects invalid file names, and DereferenceLinks makes
                            // a chosen shortcut resolve to its target. The suggested file name
                            // starts as the task label.
                            var dlg = new Microsoft.Win32.SaveFileDialog();
                            dlg.ValidateNames = true;
                            dlg.DereferenceLinks = true;
                            dlg.Title = AutoMate.Resources.TaskBuilder.R.WizardTaskSaveAsTitle;
                            dlg.Filter = AutoMate.Resources.TaskBuilder.R.WizardTaskSaveAsFilter;
                            dlg.FileName = m_SelectedTask.Label;

                            bool? result = dlg.ShowDialog();

                            // ShowDialog returns a nullable bool, and only an explicit true means
                            // a file was confirmed. Cancelling skips the write and leaves
                            // HasUnsavedChanges as it was.
                            if (result.HasValue && result.Value)
                            {
                                try
                                {
                                    // The task is rebuilt with TaskExecutionContext.AllSteps and
                                    // written to the chosen path as a Uri. The using block
                                    // disposes the writer even when the write throws.
                                    using (var writer = TaskSerializer.DefaultWriter)
                                    {
                                        var task = m_SelectedTask.ToTask(false, TaskExecutionContext.AllSteps);
                                        writer.WriteAs(task, new Uri(dlg.FileName));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed local write marks the task dirty and passes the
                                    // exception to the shared handler instead of letting it escape
                                    // the command handler.
                                    m_SelectedTask.HasUnsavedChanges = true;
                                    ExceptionManager.HandleException("Automate Task Builder 2022", ex);
                                }
                            }
                        }
                        else
                        {
                            // Declining the local copy keeps the task flagged as having unsaved
                            // changes.
                            m_SelectedTask.HasUnsavedChanges = true;
                        }
                    }
                }
                // Marking the event handled stops the routed command from being processed again by
                // handlers further along its route.
                e.Handled = true;
            }
        }

        private void CloseTaskCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled == true)
                return;

            try
            {
                // Only a TaskViewModel parameter enables closing; a null or any other parameter
                // disables the command.
                e.CanExecute = e.Parameter is TaskViewModel;
            }
            catch
            {
                e.CanExecute = false;
            }
            e.Handled = true;

        }

        private void CloseTaskCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                var selectedTaskWelcomeView = e.Parameter as TaskViewModel;
                // The as-cast turns a non-task parameter into null, so nothing is closed. CanClose
                // must also return true; if it returns false, the task stays open.
                if (selectedTaskWelcomeView != null && selectedTaskWelcomeView.CanClose())
                {
                    RemoveTask(selectedTaskWelcomeView);
                }
                e.Handled = true;
            }
        }

        private void CloseAllTasksCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled == true)
                return;

            try
            {
                // Enabled as soon as at least one task is open.
                e.CanExecute = (m_Tasks.Count > 0);
            }
            catch
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        private void CloseAllTasksCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // Walks from the last task to the first, so removing the task at i - 1 leaves the
                // lower indices still to be visited unchanged. With three tasks, i runs 3, 2, 1
                // and touches indices 2, 1 and 0.
                for (int i = m_Tasks.Count; i > 0; i--)
                {
                    if (m_Tasks[i - 1].CanClose())
                    {
                        RemoveTask(m_Tasks[i - 1]);
                    }
                    else
                    {
                        // The first task that refuses to close stops the loop. Tasks earlier in
                        // the list stay open even if they could have closed.
                        break;
                    }
                }
                e.Handled = true;
            }
        }

        private void SaveTaskAsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled == true)
                return;

            try
            {
                // Disabled when no task is selected. In managed mode it is also disabled when
                // Gtc.IsReadOnly is true; outside managed mode the read-only flag is not checked.
                e.CanExecute = (!IsManagedMode || !App.Instance.Gtc.IsReadOnly) && m_SelectedTask != null;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void SaveTaskAsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // Managed mode saves through SaveAsDocument; otherwise SaveAs(false) runs. The
                // title is refreshed in both cases.
                if (IsManagedMode)
                {
                    m_SelectedTask.SaveAsDocument();
                }
                else
                {
                    m_SelectedTask.SaveAs(false);
                }
                RaisePropertyChanged("AppTitle");
                e.Handled = true;
            }
        }

        private void SaveAllTasksCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled == true)
                return;

            try
            {
                //Assume that if task is new, it likely has unsaved changes
                e.CanExecute = m_Tasks.Any(t => t.IsNew || t.HasUnsavedChanges);
            }
            catch
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        private void SaveAllTasksCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // Saves every new or dirty task, then refreshes the title once for the whole
                // batch.
                SaveAllTasks();
                RaisePropertyChanged("AppTitle");
                e.Handled = true;
            }
        }
        /// <summary>
        /// Saves each open task that is new or flagged as changed. Save's return value is ignored,
        /// and the lost-connection prompt is not run here.
        /// </summary>
        private void SaveAllTasks()
        {
            //Assume that if task is new, it likely has unsaved changes
            foreach (var task in m_Tasks)
            {
                if (task.IsNew || task.HasUnsavedChanges)
                {
                    task.Save();
                }
            }
        }

        /// <summary>
        /// Saves each task in the list and returns true if any Save returned false. A failure does
        /// not stop the loop, so every task is attempted. After each save, successful or not, a
        /// lost connection triggers the local-file recovery prompt. For example, with three tasks
        /// where only the second fails, all three are saved in turn and the result is true.
        /// </summary>
        internal bool SaveTasks(List<TaskViewModel> tasks)
        {
            //Handle the outcome of the save as appropriate
            bool hasErrors = false;
            foreach (var task in tasks)
            {
                if (!task.Save())
                {
                    hasErrors = true;
                }

                // This check runs even when Save returned false. SaveTasksAutoSave, by contrast,
                // checks it only after a successful save.
                if (task.IsConnectionLost)
                {
                    var msg = string.Format(AutoMate.Resources.TaskBuilder.R.WizardTaskBuilderSaveErrorMessage, task.Label);
                    var response = MessageBox.Show(msg, AutoMate.Resources.TaskBuilder.R.WizardTaskBuilderSaveErrorTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (response == MessageBoxResult.Yes)
                    {
                        var dlg = new Microsoft.Win32.SaveFileDialog();
                        dlg.ValidateNames = true;
                        dlg.DereferenceLinks = true;
                        dlg.Title = AutoMate.Resources.TaskBuilder.R.WizardTaskSaveAsTitle;
                        dlg.Filter = AutoMate.Resources.TaskBuilder.R.WizardTaskSaveAsFilter;
                        dlg.FileName = task.Label;

                        bool? result = dlg.ShowDialog();

                        if (result.HasValue && result.Value)
                        {
                            try
                            {
                                using (var writer = TaskSerializer.DefaultWriter)
                                {
                                    // Each task the user confirms is written to its own chosen
                                    // file.
                                    var desktopStep = task.ToTask(false, TaskExecutionContext.AllSteps);
                                    writer.WriteAs(desktopStep, new Uri(dlg.FileName));
                                }
                            }
                            catch (Exception ex)
                            {
                                task.HasUnsavedChanges = true;
                                ExceptionManager.HandleException("Automate Task Builder 2022", ex);
                            }
                        }
                    }
                    else
                    {
                        task.HasUnsavedChanges = true;
                    }
                }
            }
            return hasErrors;
        }
        /// <summary>
        /// Like SaveTasks, but returns nothing. The lost-connection prompt runs only for tasks
        /// whose Save returned true, so a failed save here is neither reported nor prompted.
        /// </summary>
        internal void SaveTasksAutoSave(List<TaskViewModel> tasks)
        {
            //Handle the outcome of the save as appropriate
            foreach (var task in tasks)
            {
                if (task.Save())
                {
                    if (task.IsConnectionLost)
                    {
                        var msg = string.Format(AutoMate.Resources.TaskBuilder.R.WizardTaskBuilderSaveErrorMessage, task.Label);
                        var response = MessageBox.Show(msg, AutoMate.Resources.TaskBuilder.R.WizardTaskBuilderSaveErrorTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);

                        if (response == MessageBoxResult.Yes)
                        {
                            var dlg = new Microsoft.Win32.SaveFileDialog();
                            dlg.ValidateNames = true;
                            dlg.DereferenceLinks = true;
                            dlg.Title = AutoMate.Resources.TaskBuilder.R.WizardTaskSaveAsTitle;
                            dlg.Filter = AutoMate.Resources.TaskBuilder.R.WizardTaskSaveAsFilter;
                            dlg.FileName = task.Label;

                            bool? result = dlg.ShowDialog();

                            if (result.HasValue && result.Value)
                            {
                                try
                                {
                                    using (var writer = TaskSerializer.DefaultWriter)
                                    {
                                        var desktopStep = task.ToTask(false, TaskExecutionContext.AllSteps);
                                        writer.WriteAs(desktopStep, new Uri(dlg.FileName));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    task.HasUnsavedChanges = true;
                                    ExceptionManager.HandleException("Automate Task Builder 2022", ex);
                                }
                            }
                        }
                        else
                        {
                            task.HasUnsavedChanges = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only in managed mode with a selected task. This handler sets Handled before
        /// evaluating, so the event is marked handled even if evaluation throws.
        /// </summary>
        private void SaveTaskAndCloseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                try
                {
                    e.CanExecute = IsManagedMode && m_SelectedTask != null;
                }
                catch
                {
                    e.CanExecute = false;
                }
            }
        }

        /// <summary>
        /// Saves the selected task and closes the main window once the work is kept. A failed Save
        /// leaves the window open with no message. After a successful save with a lost connection,
        /// the user can write a local copy, and the window closes only if that write succeeds.
        /// Declining leads to a second question that either closes anyway or keeps the task marked
        /// unsaved.
        /// </summary>
        private void SaveTaskAndCloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                if (m_SelectedTask.Save())
                {
                    if (m_SelectedTask.IsConnectionLost)
                    {
                        var msg = string.Format(AutoMate.Resources.TaskBuilder.R.WizardTaskBuilderSaveErrorMessage, m_SelectedTask.Label);
                        var response = MessageBox.Show(msg, AutoMate.Resources.TaskBuilder.R.WizardTaskBuilderSaveErrorTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);

                        if (response == MessageBoxResult.Yes)
                        {
                            var dlg = new Microsoft.Win32.SaveFileDialog();
                            dlg.ValidateNames = true;
                            dlg.DereferenceLinks = true;
                            dlg.Title = AutoMate.Resources.TaskBuilder.R.WizardTaskSaveAsTitle;
                            dlg.Filter = AutoMate.Resources.TaskBuilder.R.WizardTaskSaveAsFilter;
                            dlg.FileName = m_SelectedTask.Label;

                            bool? result = dlg.ShowDialog();

                            // Cancelling the file dialog leaves the window open and does not
                            // change HasUnsavedChanges.
                            if (result.HasValue && result.Value)
                            {
                                try
                                {
                                    using (var writer = TaskSerializer.DefaultWriter)
                                    {
                                        var desktopStep = m_SelectedTask.ToTask(false, TaskExecutionContext.AllSteps);
                                        writer.WriteAs(desktopStep, new Uri(dlg.FileName));
                                    }
                                    // Close sits inside the try, after the writer is disposed, so
                                    // a write exception skips it and the window stays open.
                                    App.Instance.MainWindow.Close();
                                }
                                catch (Exception ex)
                                {
                                    m_SelectedTask.HasUnsavedChanges = true;
                                    ExceptionManager.HandleException("Automate Task Builder 2022", ex);
                                }
                            }
                        }
                        else
                        {
                            // Second question after the local copy is declined. Yes closes the
                            // main window; No keeps it open and flags the task as unsaved.
                            var result = MessageBox.Show(AutoMate.Resources.TaskBuilder.R.WizardTaskBuilderSaveErrorCloseMessage, AutoMate.Resources.TaskBuilder.R.AppAutoMateTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (result == MessageBoxResult.No)
                            {
                                m_SelectedTask.HasUnsavedChanges = true;
                            }
                            else
                            {
                                App.Instance.MainWindow.Close();
                            }
                        }
                    }
                    else
                    {
                        // With the connection intact, a successful save closes the window at once.
                        App.Instance.MainWindow.Close();
                    }
                }

                e.Handled = true;
            }
        }

        private void RunTaskCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled == true)
                return;

            try
            {
                e.CanExecute = CanRunTaskExecute();
            }
            catch
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Running is allowed only when every check passes: not a run-restricted managed session,
        /// no task already executing, a selected task with SelectedPanel equal to 0, and a main
        /// function with at least one step. The checks run in order, so a missing task is caught
        /// before GetMainFunction is called. For example, an empty main function returns false even
        /// when nothing else blocks the run.
        /// </summary>
        internal bool CanRunTaskExecute()
        {
            if (IsManagedMode && App.Instance.Gtc.IsRunRestricted)
                return false;

            if (App.Instance.ExecutionManager.IsExecuting)
                return false;

            if (m_SelectedTask == null || m_SelectedTask.SelectedPanel != 0)
                return false;

            return m_SelectedTask.GetMainFunction().Steps.Count > 0;
        }

        private void RunTaskCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                RunTaskExecute();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Errored and paused step state is reset before the selected task goes to the execution
        /// manager, which runs all of its steps.
        /// </summary>
        internal void RunTaskExecute()
        {
            ResetAllErroredAndPausedSteps();
            App.Instance.ExecutionManager.StartTask(m_SelectedTask, TaskExecutionContext.AllSteps);
        }
        #region StepRecorderPlugin

        /// <summary>
        /// Determine which and if new StepRecorder Recordings can be inserted.
        /// The key criteria is that a new recording is don't insert a new recording into an existing recording
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewRecording_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled == true)
                return;

            try
            {
                // Needs a license with the step recorder enabled, a non-running state, a selected
                // task on panel 0 and an allowed insertion point. The && chain stops at the first
                // false term, so IsNewRecordingInsertionAllowed is never reached without a
                // selected task.
                e.CanExecute = App.Instance.License.StepRecorderEnabled &&
                                !IsRunningState() &&
                                (m_SelectedTask != null &&
                                m_SelectedTask.SelectedPanel == 0 &&
                                IsNewRecordingInsertionAllowed());
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;

        }

        /// <summary>
        /// Decides whether a new recording may go at the current insertion point. Inserting at the
        /// end is always allowed. Otherwise, insertion is refused only when the selected step is a
        /// recording step past index 0 and the step just above it is a recorder step with the same
        /// RecordID, meaning the selection is inside one recording. For example, if steps 3 and 4
        /// share RecordID "A" and step 4 is selected, the result is false; if step 3 had "B", it
        /// would be true.
        /// </summary>
        private bool IsNewRecordingInsertionAllowed()
        {
            if (Preferences.StepInsertionPoint == StepInsertion.End)
                return true;

            var currentSelectedStep = m_SelectedTask.CurrentFunction.SelectedStep;

            //If there is no selected recorded step or the selected step is the first step, it is ok to add step
            if (currentSelectedStep == null || !currentSelectedStep.IsRecordingStep || currentSelectedStep.StepIndex == 0)
                return true;            

            // Index 0 returned earlier, so insertionPoint - 1 is never negative here.
            var insertionPoint = m_SelectedTask.CurrentFunction.SelectedStep.StepIndex;

            //Can't add a recording in the middle of other recording
            //Check the corresponding step before the selected step
            if (m_SelectedTask.CurrentFunction.Steps[insertionPoint - 1].IsRecorderStep == false)
                return true;

            // The selected step and the one above it belong to different recordings, so the
            // insertion point lies between them rather than inside one.
            if (m_SelectedTask.CurrentFunction.SelectedStep.RecorderStepInfo.RecordID != m_SelectedTask.CurrentFunction.Steps[insertionPoint - 1].RecorderStepInfo.RecordID)
                return true;

            return false;
        }

        private void NewRecording_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                // New and edit recordings share LaunchStepRecorder. The flag only decides whether
                // the temporary step file is filled with the selected recording's existing steps.
                LaunchStepRecorder(isNewRecording: true);
                e.Handled = true;
            }
        }

        private void EditRecording_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                LaunchStepRecorder(isNewRecording: false);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Starts the external recorder and locks the main window while it runs. If a temporary
        /// file fails, its path comes back null and its argument is left out, so the recorder
        /// starts without that input. The process raises Exited, which StepRecorder_Exited handles.
        /// Meanwhile the window's Activated handler lets the user abort the recording.
        /// </summary>
        internal void LaunchStepRecorder(bool isNewRecording)
        {
            // Hooks WndProc on the main window so the recorder can send messages back to this
            // handle. The same handle is passed to the recorder as "-h". TORREVANHandle keeps it so
            // StepRecorder_Exited can remove the hook.
            var torrevanHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            HwndSource hwndSource = HwndSource.FromHwnd(torrevanHandle);
            hwndSource.AddHook(WndProc);
            TORREVANHandle = torrevanHandle;

            var tempFile = CreateTemporaryStepRecorderFile(isNewRecording);
            // Kept so LoadStepsFromRecorder can later read back and delete whatever the recorder
            // writes to the same path.
            RecorderTempFile = tempFile;

            var variableFile = CreateTemporaryVariableFile();
            var expressionBuilderFile = CreateTemporaryExpressionBuilderFile();

            // A missing value gives an empty argument. Paths are wrapped in quotes, so a path
            // containing spaces stays one argument after its flag.
            var tempFileArgument = string.IsNullOrEmpty(tempFile) ? string.Empty : "-o \"" + tempFile + "\"";
            // IntPtr.ToString always yields digits, so the -h flag with the decimal handle value
            // is always passed.
            var torrevanHandleArgument = string.IsNullOrEmpty(torrevanHandle.ToString()) ? string.Empty : "-h " + torrevanHandle.ToString();
            var licenseArgument = string.IsNullOrEmpty(App.Instance.LicensePath) ? string.Empty : "-l \"" + App.Instance.LicensePath + "\"";
            var variableFileArgument = string.IsNullOrEmpty(variableFile) ? string.Empty : "-v \"" + variableFile + "\"";
            var expressionBuilderFileArgument = string.IsNullOrEmpty(expressionBuilderFile) ? string.Empty : "-e \"" + expressionBuilderFile + "\"";

            // Missing pieces leave only extra spaces. The remaining flags keep the fixed order -o,
            // -h, -l, -v, -e.
            string arguments = string.Format("{0} {1} {2} {3} {4}", tempFileArgument, torrevanHandleArgument, licenseArgument, variableFileArgument, expressionBuilderFileArgument);
            // The recorder executable is expected in the application's own exe folder.
            var recorderPath = System.IO.Path.Combine(InfoManager.GetExePath(), "AMRecorder.exe");
            var procStartInfo = new ProcessStartInfo(recorderPath, arguments);
            procStartInfo.UseShellExecute = true;
            // EnableRaisingEvents must be true for the Exited event to fire. The handler is
            // attached before Start, so an early exit is not missed.
            StepRecorderProcess = new Process() { EnableRaisingEvents = true, StartInfo = procStartInfo };
            StepRecorderProcess.Exited += StepRecorder_Exited;
            StepRecorderProcess.Start();
            // Stored so StepRecorder_Exited acts only on the exit of the current recorder process.
            LastRecorderProcessID = StepRecorderProcess.Id;

            Invoke(new Action(() =>
            {
                if (App.Instance.MainWindow != null)
                {
                    // The window state from before minimizing is kept so RestoreMainWindow can put
                    // it back as it was.
                    SavedWindowState = App.Instance.MainWindow.WindowState;
                    App.Instance.MainWindow.WindowState = WindowState.Minimized;
                    // Disabling the window blocks input to the task while the recorder is working.
                    App.Instance.MainWindow.IsEnabled = false;
                    // Activating the minimized window during recording runs MainWindow_Activated,
                    // which offers to abort.
                    App.Instance.MainWindow.Activated += new EventHandler(MainWindow_Activated);
                }
            }));
        }
        /// <summary>
        /// Undoes LaunchStepRecorder's window changes. The Activated handler is detached first, so
        /// restoring the window does not raise the abort prompt. The window is then re-enabled and
        /// SavedWindowState is reapplied. The activate flag also brings the window forward, but the
        /// callers shown here leave it false.
        /// </summary>
        private void RestoreMainWindow(bool activate = false)
        {
            Invoke(new Action(() =>
            {
                if (App.Instance.MainWindow != null)
                {
                    App.Instance.MainWindow.Activated -= MainWindow_Activated;
                    App.Instance.MainWindow.IsEnabled = true;
                    App.Instance.MainWindow.WindowState = SavedWindowState;
                    if (activate)
                    {
                        App.Instance.MainWindow.Activate();
                    }
                }
            }));
        }

        /// <summary>
        /// Handles the recorder process's exit. Process raises Exited on a thread-pool thread when
        /// no SynchronizingObject is set, which is why window work goes through RestoreMainWindow's
        /// Invoke. Only the exit of the process stored in LastRecorderProcessID is acted on.
        /// </summary>
        private void StepRecorder_Exited(object sender, EventArgs e)
        {
            
            Process exitedProcess = sender as Process;
            if (exitedProcess != null)
            {
                if (exitedProcess.Id == LastRecorderProcessID)
                {
                    
                    RestoreMainWindow();
                    // DisposeRecorderProcess resets LastRecorderProcessID to -1, so a later exit
                    // notification for the same process no longer matches.
                    DisposeRecorderProcess();
                    // Removes the message hook only once. Clearing TORREVANHandle makes a later call
                    // skip this block.
                    if (TORREVANHandle != IntPtr.Zero)
                    {
                        HwndSource hwndSource = HwndSource.FromHwnd(TORREVANHandle);
                        // The null-conditional guards against a handle that no longer has an
                        // HwndSource, such as after the window is gone.
                        hwndSource?.RemoveHook(WndProc);
                        TORREVANHandle = IntPtr.Zero;
                    }
                }
            }
        }

        private void SplitRecording_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled == true)
                return;

            try
            {
                // Needs the same license, idle state, task and panel as a new recording, plus a
                // selected step, and every selected step must be a recording step. All returns
                // true for an empty collection, so the SelectedStep null check is what actually
                // requires a selection.
                e.CanExecute = App.Instance.License.StepRecorderEnabled &&
                                !IsRunningState() &&
                                m_SelectedTask != null &&
                                m_SelectedTask.SelectedPanel == 0 &&
								m_SelectedTask.CurrentFunction.SelectedStep != null &&
                                m_SelectedTask.CurrentFunction.SelectedSteps.All(s => s.IsRecordingStep);

            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void SplitRecording_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                SplitRecording();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Splits the recording that holds the selected step. That recording's ordinary steps at or
        /// after the selected index move into a new region with a fresh RecordID, while the
        /// original region markers stay in place. The new region reuses the original region's name
        /// when the recording begins with a region step; otherwise it is named after the new GUID.
        /// For example, with Region at index 2, EndRegion at 8 and step 5 selected, steps 5, 6 and
        /// 7 move.
        /// </summary>
        internal void SplitRecording()
        {
            var selectedStepIndex = SelectedTask.CurrentFunction.SelectedStep.StepIndex;
            var recorderID = SelectedTask.CurrentFunction.SelectedStep.RecorderStepInfo.RecordID;
            // Collected in the order of Steps, so element 0 is the earliest step carrying this
            // RecordID.
            var stepsToBeSplit = SelectedTask.CurrentFunction.Steps.Where(smb => smb.RecorderStepInfo != null && smb.RecorderStepInfo.RecordID == recorderID).ToArray().ToList();
            if (SelectedTask.CurrentFunction.SelectedStep.StepType == StepType.Region)
            {
                // When the selection is the region's start marker, the selection jumps to this
                // recording's EndRegion step. No ordinary step then sits at or after the split
                // point, so the new region holds only its own two markers. First throws if no
                // matching EndRegion exists.
                var startRegionStep = SelectedTask.CurrentFunction.StepsList.Where(smb => smb.RecorderStepInfo != null && smb.RecorderStepInfo.RecordID == recorderID && smb.StepType == StepType.EndRegion).First();
                SelectedTask.CurrentFunction.SelectedStep = startRegionStep;
                selectedStepIndex = SelectedTask.CurrentFunction.SelectedStep.StepIndex;
            }

            var newRecordID = Guid.NewGuid().ToString();
            var regionName = newRecordID;
            if (stepsToBeSplit[0].StepType == StepType.Region)
            {
                regionName = ((RegionStepModel)stepsToBeSplit[0]).RegionName;
            }
            var regionStartStep = RegionStepModel.Create(regionName);
            regionStartStep.IsExpanded = true;
            var endRegionStep = EndRegionStepModel.Create();

            // Leaving out Region and EndRegion keeps the original markers where they are, so the
            // original recording stays a closed region around the steps before the split point.
            var stepsBehindSelectedStep = stepsToBeSplit.Where(smb => smb.RecorderStepInfo != null && smb.RecorderStepInfo.RecordID == recorderID && smb.StepIndex >= selectedStepIndex && smb.StepType != StepType.Region && smb.StepType != StepType.EndRegion).ToList();
            List<StepModelBase> stepsNewRegion = new List<StepModelBase>() { regionStartStep };
            if (stepsBehindSelectedStep.Any())
            {
                foreach (var step in stepsBehindSelectedStep)
                {
                    // Each step to be moved is checked against the whole set being moved. The
                    // first inconsistency shows a warning and returns before any step is removed,
                    // leaving the function unchanged.
                    var isConsistentSplit = SelectedTask.CurrentFunction.VerifyRecordedStepsIntegtrity(step, stepsBehindSelectedStep);
                    if (!isConsistentSplit)
                    {
                        MessageBoxHelper.ShowMessageBox(AutoMate.Resources.TaskBuilder.R.RecorderRegionIntegritySplitViolation, AutoMate.Resources.TaskBuilder.R.RecorderRegionIntegrityCaption, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
                        return;
                    }
                }

                // The steps are removed from their old place before being added back, so each
                // appears only once.
                SelectedTask.CurrentFunction.RemoveSteps(stepsBehindSelectedStep);
                stepsNewRegion.AddRange(stepsBehindSelectedStep);
            }
            stepsNewRegion.Add(endRegionStep);

            foreach (var stepModel in stepsNewRegion)
            {
                // Every step in the new region, both markers included, gets newRecordID. That
                // shared ID marks them as a separate recording for later splits, edits and
                // insertion checks.
                stepModel.AddRecordingProperties(newRecordID);
            }

            // selectedStepIndex was read before the removal above, so the insertion index refers
            // to the position the selection had before the moved steps were taken out.
            SelectedTask.CurrentFunction.AddSteps(stepsNewRegion, selectedStepIndex + 1, true);
            SelectedTask.CurrentFunction.RefreshListLayout();

            // The new start marker is left in editing mode, holding the name chosen above.
            regionStartStep.IsEditing = true;
        }

        /// <summary>
        /// Runs whenever the main window is activated while a recorder process exists.
        /// IsRecorderAbortMessageDisplayed keeps a second activation from stacking another prompt;
        /// it just minimizes the window again. OK kills the recorder and restores the window.
        /// Cancel minimizes the window so recording continues.
        /// </summary>
        void MainWindow_Activated(object sender, EventArgs e)
        {
            if (StepRecorderProcess != null) //If Step recorder is running
            {
                if (IsRecorderAbortMessageDisplayed == true)
                {
                    App.Instance.MainWindow.WindowState = System.Windows.WindowState.Minimized;
                    return;
                }

                IsRecorderAbortMessageDisplayed = true;
                MessageBoxHelperResult ExitResult = MessageBoxHelper.ShowMessageBox(string.Format(AutoMate.Resources.TaskBuilder.R.StepRecorderAbortMessage, Environment.NewLine),
                                                                                    AutoMate.Resources.TaskBuilder.R.RecordingInProgress,
                                                                                    AutoMate.TaskBuilder.HelpersUI.MessageBoxHelperButton.OKCancel,
                                                                                    AutoMate.TaskBuilder.HelpersUI.MessageBoxHelperImage.Exclamation);
                if (ExitResult == AutoMate.TaskBuilder.HelpersUI.MessageBoxHelperResult.OK)
                {
                    if (StepRecorderProcess != null)
                    {
                        // DisposeRecorderProcess runs right after Kill. It detaches
                        // StepRecorder_Exited and sets LastRecorderProcessID to -1, so that
                        // handler does not act on this exit, and the window is restored here
                        // instead.
                        StepRecorderProcess.Kill();
                        DisposeRecorderProcess();
                    }

                    RestoreMainWindow();
                    
                }
                else
                {
                    App.Instance.MainWindow.WindowState = System.Windows.WindowState.Minimized;
                }
                // Cleared after either answer, so the next activation prompts again.
                IsRecorderAbortMessageDisplayed = false;
            }
        }

        /// <summary>
        /// Detaches the exit handler before disposing the process, then clears the reference, so a
        /// null StepRecorderProcess means no recorder is tracked. LastRecorderProcessID is reset
        /// even when there was no process. A second call finds null and only resets the ID.
        /// </summary>
        public void DisposeRecorderProcess()
        {
            if (StepRecorderProcess != null) //unlink events and dispose process object
            {
                StepRecorderProcess.Exited -= StepRecorder_Exited;
                StepRecorderProcess.Dispose();
                StepRecorderProcess = null;
            }
            LastRecorderProcessID = -1;
        }

        /// <summary>
        /// Reads the steps the recorder wrote to RecorderTempFile and merges them into the current
        /// function through Invoke. Only content whose first step is a RegionStepModel is inserted;
        /// other content is parsed but dropped. If steps with that region's RecordID already exist,
        /// they are replaced at the first one's index; otherwise AddSteps is called with index -1.
        /// The file is deleted whenever it existed.
        /// </summary>
        private void LoadStepsFromRecorder()
        {
            Invoke(new Action(() =>
            {
                //Insert steps
                var sb = new StringBuilder();
                // If the recorder left no file, nothing is loaded and nothing is deleted.
                if (File.Exists(RecorderTempFile))
                {
                    string steps = File.ReadAllText(RecorderTempFile);
                    sb.AppendLine(steps);
                    var insertionSteps = ClipboardHelper.GetStepsFromString(steps);

                    //In case of edition, must replace steps in the grid
                    if (insertionSteps.Count > 0 && insertionSteps[0] is RegionStepModel)
                    {
                        // The leading region step's RecordID identifies which existing recording,
                        // if any, is being edited.
                        var recorderID = insertionSteps[0].RecorderStepInfo.RecordID;
                        var existingSteps = SelectedTask.CurrentFunction.Steps.Where(smb => smb.RecorderStepInfo != null && smb.RecorderStepInfo.RecordID == recorderID).ToList();
                        if (existingSteps.Count > 0)
                        {
                            // Removal comes first, then insertion at the old first index, so the
                            // edited recording keeps its place. For example, a recording that
                            // occupied indices 4 to 9 is rebuilt starting at 4.
                            var insertionIndex = existingSteps[0].StepIndex;
                            SelectedTask.CurrentFunction.RemoveSteps(existingSteps.ToList());
                            SelectedTask.CurrentFunction.AddSteps(insertionSteps, insertionIndex, true);
                        }
                        else  //normal insertion
                        {
                            SelectedTask.CurrentFunction.AddSteps(insertionSteps, -1, true);
                        }
                    }
                    File.Delete(RecorderTempFile);
                }

            }));
        }

        /// <summary>
        /// Creates the .aml temp file that the recorder writes its output to. For an edit whose
        /// selected step is a recording step with a RecordID, every step in the current function
        /// sharing that ID is serialized in order through GetCorrectedStepAML and written as UTF-8.
        /// Otherwise the file stays empty. Any exception is reported and returns null, which leaves
        /// out LaunchStepRecorder's -o argument.
        /// </summary>
        string CreateTemporaryStepRecorderFile(bool isNewRecording)
        {
            string tempFilePath = GetTemporaryFileName("aml");

            try
            {
                //Create temporary file and keep its open stream
                using (FileStream fs = File.Create(tempFilePath))
                {
                    // Add the step if it was an edit recording operation
                    if (isNewRecording == false)
                    {
                        //Retrieve the recorded steps and write them
                        var currentFunction = SelectedTask.CurrentFunction;
                        if (currentFunction.SelectedStep != null)
                        {
                            var selectedStep = currentFunction.SelectedStep;
                            string selectedStepRecId = null;
                            if (selectedStep.IsRecordingStep)
                            {
                                selectedStepRecId = selectedStep.RecorderStepInfo?.RecordID;
                            }

                            if (selectedStepRecId != null)
                            {
                                var recordedSteps = new List<StepModelBase>();
                                //Get previously recorded steps
                                foreach (var step in currentFunction.Steps)
                                {
                                    // Equals is called on the non-null selected ID, so steps
                                    // without RecorderStepInfo pass null and simply don't match.
                                    if (selectedStepRecId.Equals(step.RecorderStepInfo?.RecordID))
                                    {
                                        recordedSteps.Add(step);
                                    }
                                }

                                //Write it to the StepRecorder file
                                string fileContent = null;
                                // fileContent stays null only when recordedSteps is empty. After
                                // one pass, string concatenation makes it at least an empty
                                // string.
                                recordedSteps.ForEach(s => { fileContent += GetCorrectedStepAML(s); });
                                if (fileContent != null)
                                {
                                    // Disposing the StreamWriter also closes the FileStream it
                                    // wraps. The outer using then disposes that stream a second
                                    // time, which FileStream tolerates.
                                    using (var writer = new StreamWriter(fs, Encoding.UTF8))
                                    {
                                        writer.Write(fileContent);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Automate Task Builder 2022", ex);
                return null;
            }

            return tempFilePath;
        }

        /// <summary>
        /// Parses GetExpressionBuilderXML into an XmlDocument before saving it as a temp .xml file.
        /// Malformed XML throws in LoadXml, before Save, so no file is written and the method
        /// returns null, which leaves out the -e argument.
        /// </summary>
        string CreateTemporaryExpressionBuilderFile()
        {
            string tempFilePath = GetTemporaryFileName("xml");

            try
            {
                //write the data to the file, if there is error, handle it but don't
                //dont break the application. Multi variable will not have access to intellisense
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(GetExpressionBuilderXML());

                xmlDoc.Save(tempFilePath);
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Automate Task Builder 2022", ex);
                return null;
            }

            return tempFilePath;
        }

        /// <summary>
        /// Writes GetVariableList to a temp .txt file using Encoding.Unicode (UTF-16), unlike the
        /// UTF-8 step file. A failure is reported and returns null, so the recorder starts without
        /// -v.
        /// </summary>
        string CreateTemporaryVariableFile()
        {
            string tempFilePath = GetTemporaryFileName("txt");
            try
            {
                //appending the string to the file, if there is error, handle it but don't
                //dont break the application. Multi variable will not have access to intellisense
                string variableFileContent = GetVariableList();

                using (FileStream fs = File.Create(tempFilePath))
                {
                    using (var writer = new StreamWriter(fs, Encoding.Unicode))
                    {
                        writer.Write(variableFileContent);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.HandleException("Automate Task Builder 2022", ex);
                return null;
            }

            return tempFilePath;
        }

        /// <summary>
        /// Workaround functionality that will set the VersionId attribute in the AML
        /// This will need to be refactored when the new step recorder is created.
        /// the AML for the step is getting lost during the serialization when even with
        /// the AM_VERSIONID
        /// </summary>
        /// <param name="stepModel"></param>
        /// <returns></returns>
        string GetCorrectedStepAML(StepModelBase stepModel)
        {
            // The result starts as the step's stored AML and is rewritten in up to two passes. The
            // first sets the version ID; the second marks disabled non-comment steps as not
            // enabled. The second pass parses the first pass's output, so both attributes end up
            // on the same element.
            var amlRetuned = stepModel.AmlMarkup;

            var stepIStep = stepModel.ToIStep(null);
            // Steps without a VersionId keep their stored AML through the first pass.
            if (!string.IsNullOrEmpty(stepIStep.VersionId))
            {
                //Create Aml document
                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;

                if (stepIStep is Comment comment)
                {
                    // Hyphens are swapped for the character reference text before the comment is
                    // built, because XML comment text may not contain "--" or end with "-".
                    var xmlComment = doc.CreateComment(comment.Body.Replace("-", "&#45;"));
                    // Text from an existing AM_VERSIONID= marker onward is dropped before
                    // a new marker is appended, so the comment carries a single marker.
                    if (xmlComment.InnerText.Contains("AM_VERSIONID") == true)
                    {
                        var commentArray = xmlComment.InnerText.Split(new[] { "AM_VERSIONID=" }, StringSplitOptions.None);
                        xmlComment.InnerText = commentArray[0];
                    }

                    // For example, a body "Click OK AM_VERSIONID=old" is cut to "Click OK " and
                    // then gets "AM_VERSIONID=" plus the current VersionId. A body without a
                    // marker has the marker appended directly, with no separator.
                    xmlComment.InnerText += string.Format("{0}={1}", "AM_VERSIONID", ((BaseStep)comment).VersionId);
                    amlRetuned = xmlComment.OuterXml;
                }
                else
                {
                    //load from original AML
                    doc.LoadXml(stepModel.AmlMarkup);

                    // For other steps, the stored AML is parsed and the root element's
                    // AM_VERSIONID is updated if present or created if not, so repeated calls
                    // never duplicate it. Returning the root's OuterXml drops any XML declaration.
                    XmlElement element = doc.DocumentElement;
                    XmlAttribute attribute = null;
                    if (element.Attributes != null)
                    {
                        attribute = element.Attributes["AM_VERSIONID"];
                    }
                    if (attribute == null)
                    {
                        attribute = element.OwnerDocument.CreateAttribute("AM_VERSIONID");
                        element.Attributes.Append(attribute);
                    }
                    attribute.Value = stepIStep.VersionId;
                    amlRetuned = element.OuterXml;
                }
            }

            // Comment steps never get AM_ENABLED, so their disabled state is not written into the
            // AML here.
            if (!(stepIStep is Comment))
            {
                if (stepIStep.IsDisabled == true)
                {
                    //Create Aml document
                    XmlDocument doc = new XmlDocument();
                    doc.PreserveWhitespace = true;

                    //load from current AML
                    doc.LoadXml(amlRetuned);

                    XmlElement element = doc.DocumentElement;
                    XmlAttribute attribute = null;
                    if (element.Attributes != null)
                    {
                        attribute = element.Attributes["AM_ENABLED"];
                    }
                    if (attribute == null)
                    {
                        attribute = doc.CreateAttribute("AM_ENABLED");
                        element.Attributes.Append(attribute);
                    }
                    // The false value comes from AmlUtilities.StringFromBoolean, so it matches the
                    // text form used elsewhere in AML.
                    attribute.Value = AmlUtilities.StringFromBoolean(false);
                    amlRetuned = element.OuterXml;
                }
            }

            return amlRetuned;
        }

        /// <summary>
        /// Get the Temporary FileName for StepRecorder, Expression Builder, Variable Configuration, etc
        /// </summary>
        /// <example>"c:\Users\{userid}\AppData\Local\Temp\{GUID}.{fileextension}"></example>
        /// <param name="fileExtension">File extension without the "."</param>
        /// <returns>formated temp file name</returns>
        protected virtual string GetTemporaryFileName(string fileExtension)
        {
            // The file is not created here; each caller creates the file at the returned path
            // itself. Being virtual, this can be overridden to choose another location.
            var tempPath = InfoManager.GetUsersTempPath();

            string tempFilePath = System.IO.Path.Combine(tempPath, string.Format("{0}.{1}", Guid.NewGuid(), fileExtension));
            // New GUID names are drawn until one is unused in the temp folder, so a leftover file
            // with the same name is never overwritten.
            while (File.Exists(tempFilePath) == true)
                tempFilePath = System.IO.Path.Combine(tempPath, string.Format("{0}.{1}", Guid.NewGuid(), fileExtension));

            return tempFilePath;
        }
        #endregion
        #endregion
    }
}
