/*
 * Wires document-management handling into a docking site through an attached boolean property:
 * setting it true subscribes handlers for window opening, activation, registration, closing and
 * closed events and for file drag and drop, and setting it false removes them. The handlers read
 * the site's DataContext as a WorkspaceViewModel and keep its panel-open flags, focused task and
 * task list in line with the docking windows. Closing a task window can be vetoed while the
 * workspace is running or when the task refuses to close, and a task that lost its connection is
 * offered a save-as. Dropping .aml files onto the workspace opens each of them through the
 * workspace view model on the UI thread.
 */
using ActiproSoftware.Windows.Controls.Docking;
using AutoMate.Resources.TaskBuilder;
using AutoMate.Tasks.Serializers;
using AutoMate.TaskBuilder.Helpers;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.TaskBuilder.Views;
using AutoMate.Utilities.v11;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace AutoMate.TaskBuilder.Behaviors
{
    /// <summary>
    /// Holds no per-site state, so every enabled DockSite shares the same static handlers and
    /// reaches its own workspace through its DataContext.
    /// </summary>
    public static class DocumentManagerBehavior
    {
        #region Fields

        /// <summary>
        /// The IsEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(DocumentManagerBehavior), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IsEnabledPropertyValueChanged)));

        #endregion Fields

        #region Methods

        /// <summary>
        /// Gets whether the document manager behavior is enabled on the element.
        /// </summary>
        /// <param name="obj">The element to get the information from.</param>
        /// <returns><see langword="True"/> if the document manager behavior is enabled on the element; otherwise, <see langword="False"/>.</returns>
        public static bool GetIsEnabled(DockSite obj) => (bool)obj.GetValue(IsEnabledProperty);

        /// <summary>
        /// Sets whether the document manager behavior is enabled on the element.
        /// </summary>
        /// <param name="obj">The element to set the information on.</param>
        /// <param name="value">
        /// <see langword="True"/> if the document manager behavior is enabled on the element;
        /// otherwise, <see langword="False"/>.
        /// </param>
        public static void SetIsEnabled(DockSite obj, bool value) => obj.SetValue(IsEnabledProperty, value);

        /// <summary>
        /// Non-DockSite targets are ignored.
        /// </summary>
        private static void IsEnabledPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dockSite = d as DockSite;
            if (dockSite == null)
                return;

            // True subscribes and false unsubscribes the same seven handlers, so both branches
            // must list the same set.
            if ((bool)e.NewValue)
            {
                dockSite.WindowActivated += OnDockSiteWindowActivated;
                dockSite.WindowsClosing += OnDockSiteWindowClosing;
                dockSite.WindowsClosed += OnDockSiteWindowClosed;
                dockSite.WindowRegistered += OnDockSiteWindowRegistered;
                dockSite.WindowsOpened += dockSite_WindowOpened;

                dockSite.Drop += OnDockSiteDrop;
                dockSite.DragOver += OnDockSiteDragOver;
            }
            else
            {
                dockSite.WindowActivated -= OnDockSiteWindowActivated;
                dockSite.WindowsClosing -= OnDockSiteWindowClosing;
                dockSite.WindowsClosed -= OnDockSiteWindowClosed;
                dockSite.WindowRegistered -= OnDockSiteWindowRegistered;
                dockSite.WindowsOpened -= dockSite_WindowOpened;

                dockSite.Drop -= OnDockSiteDrop;
                dockSite.DragOver -= OnDockSiteDragOver;
            }
        }

        /// <summary>
        /// For each opened window whose content is one of four tool panel views, sets the matching
        /// open flag on the workspace view model; other windows are skipped.
        /// </summary>
        private static void dockSite_WindowOpened(object sender, DockingWindowsEventArgs e)
        {
            foreach (var dockingwindow in e.Windows)
            {
                var workspaceView = ((DockSite)sender).DataContext as WorkspaceViewModel;

                // The type checks stop at the first match, so each window sets at most one flag.
                if (dockingwindow.Content is AttachmentCollectionView) workspaceView.IsAttachmentsOpen = true;
                else if (dockingwindow.Content is FindAndReplaceView) workspaceView.IsFindPanelShowing = true;
                else if (dockingwindow.Content is MyActionsToolboxView) workspaceView.IsMyActionsOpen = true;
                else if (dockingwindow.Content is ActionsToolboxView) workspaceView.IsActionsOpen = true;
            }
        }

        /// <summary>
        /// Decides across all closing windows whether the close is cancelled. Only windows whose
        /// DataContext is a TaskViewModel are examined; cancelAny starts from the incoming Cancel
        /// and ORs in each task window's outcome, so one vetoed task cancels the whole batch.
        /// </summary>
        private static void OnDockSiteWindowClosing(object sender, DockingWindowsEventArgs e)
        {
            WorkspaceViewModel ws = (sender as DockSite).DataContext as WorkspaceViewModel;
            bool cancelAny = e.Cancel;

            foreach (DockingWindow w in e.Windows)
            {
                var taskView = w.DataContext as TaskViewModel;
                if (taskView != null)
                {
                    // A running workspace vetoes closing any task window, and CanClose is then not
                    // asked.
                    e.Cancel = ws.IsRunningState();

                    if (!e.Cancel)
                    {
                        TaskViewModel tview1 = w.DataContext as TaskViewModel;
                        // CanClose sets the outcome, but the connection-lost branch below can
                        // override it.
                        var result = tview1.CanClose();
                        e.Cancel = !result;
                        // When the task's connection was lost, the user is asked whether to save
                        // it to a file.
                        if (tview1.IsConnectionLost)
                        {
                            string s1 = string.Format(AutoMate.Resources.TaskBuilder.R.WizardTaskBuilderSaveErrorMessage, tview1.Label);

                            MessageBoxResult dialogResult1 = MessageBox.Show(s1, AutoMate.Resources.TaskBuilder.R.WizardTaskBuilderSaveErrorTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (dialogResult1 == MessageBoxResult.Yes)  // Ask for a location to save to.
                            {
                                SaveFileDialog sfd1 = new SaveFileDialog()
                                {
                                    ValidateNames = true,
                                    DereferenceLinks = true,
                                    Title = AutoMate.Resources.TaskBuilder.R.WizardTaskSaveAsTitle,
                                    Filter = R.WizardTaskSaveAsFilter,
                                    FileName = tview1.Label
                                };
                                var dr1 = sfd1.ShowDialog();
                                // ShowDialog gives null or false when dismissed; Cancel then keeps
                                // the value from CanClose.
                                if (dr1.HasValue && dr1.Value)
                                {
                                    try
                                    {
                                        // Writes all steps of the task to the chosen file through
                                        // the default writer, which is disposed afterwards.
                                        using (ITaskWriter writer = TaskSerializer.DefaultWriter)
                                        {
                                            var t1 = tview1.ToTask(false, TaskExecutionContext.AllSteps);
                                            writer.WriteAs(t1, new Uri(sfd1.FileName));
                                        }
                                        // A successful save lets the window close even if CanClose
                                        // refused.
                                        e.Cancel = false;
                                    }
                                    catch (Exception ex1)
                                    {
                                        // On a write failure the task is flagged as unsaved, the
                                        // close is vetoed and the exception is passed to
                                        // ExceptionManager.
                                        tview1.HasUnsavedChanges = true;
                                        e.Cancel = true;
                                        ExceptionManager.HandleException("Automate Task Builder 2022", ex1);
                                    }
                                }
                            }
                            else
                            {
                                // Declining the save asks whether to close anyway: No keeps the
                                // tab open and flags unsaved changes, Yes allows the close.
                                MessageBoxResult dialogResult2 = MessageBox.Show(R.WizardTaskBuilderSaveErrorCloseTabMessage, R.AppAutoMateTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                                if (dialogResult2 == MessageBoxResult.No)
                                {
                                    tview1.HasUnsavedChanges = true;
                                    e.Cancel = true;
                                }
                                else
                                {
                                    e.Cancel = false;
                                }
                            }
                        }
                    }
                    e.Handled = true;
                    cancelAny |= e.Cancel;
                }
            }
            // Writes back the combined result, because Cancel was overwritten for each window
            // inside the loop.
            e.Cancel = cancelAny;
        }

        /// <summary>
        /// After closing, removes each task window's view model from the workspace and clears the
        /// matching open flag for each closed tool panel.
        /// </summary>
        private static void OnDockSiteWindowClosed(object sender, DockingWindowsEventArgs e)
        {
            foreach (DockingWindow w in e.Windows)
            {
                WorkspaceViewModel ws = (sender as DockSite).DataContext as WorkspaceViewModel;
                var taskView = w.DataContext as TaskViewModel;
                if (taskView != null)
                {
                    try
                    {
                        // Exceptions from RemoveTask are swallowed so the remaining windows are
                        // still processed.
                        ws.RemoveTask(w.DataContext as TaskViewModel);
                    }
                    catch { }
                    // Forces a garbage collection and waits for pending finalizers after each
                    // removed task window.
                    GC.Collect(3, GCCollectionMode.Optimized);
                    GC.WaitForPendingFinalizers();
                }
                else if (w.Content is AttachmentCollectionView) ws.IsAttachmentsOpen = false;
                else if (w.Content is FindAndReplaceView) ws.IsFindPanelShowing = false;
                else if (w.Content is MyActionsToolboxView) ws.IsMyActionsOpen = false;
                else if (w.Content is ActionsToolboxView) ws.IsActionsOpen = false;
            }
        }

        /// <summary>
        /// Activating a task window runs the workspace's focus command with that window's
        /// TaskViewModel; other windows are ignored.
        /// </summary>
        private static void OnDockSiteWindowActivated(object sender, DockingWindowEventArgs e)
        {
            if (e.Window.DataContext is TaskViewModel)
            {
                WorkspaceViewModel ws = (sender as DockSite).DataContext as WorkspaceViewModel;
                ws.FocusTaskCommand.Execute(e.Window.DataContext);
            }
        }

        private static void OnDockSiteWindowRegistered(object sender, DockingWindowEventArgs e)
        {
            // If a newly registered window is created by an item and is not
            // open yet, activate it.
            DockingWindow dockingWindow = e.Window;
            if ((dockingWindow != null) && (dockingWindow.IsContainerForItem))
            {
                if (!dockingWindow.IsOpen)
                {
                    dockingWindow.Activate(true);
                }
            }
        }

        /// <summary>
        /// Acts only when the drop lands inside a Workspace in the visual tree, was not already
        /// handled and App.Instance.Gtc is null.
        /// </summary>
        private static void OnDockSiteDrop(object sender, DragEventArgs e)
        {
            Workspace workspace = WPFHelper.GetParentDependencyObjectFromVisualTree(e.OriginalSource as DependencyObject, typeof(Workspace)) as Workspace;
            if (!e.Handled && (workspace != null) && (App.Instance.Gtc == null))
            {
                if (IsValidData(e.Data) == false)
                    return;

                WorkspaceViewModel ws = (workspace).DataContext as WorkspaceViewModel;
                string[] files = e.Data.GetData(DataFormats.FileDrop, false) as string[];
                // The path is lowercased before its extension is taken, so .AML and .Aml also
                // match.
                IEnumerable<string> amlFiles = files.Where((path) => Path.GetExtension(path.ToLower()) == ".aml");

                if (amlFiles.Count() > 0)
                {
                    // A background task posts one open request per file to the workspace
                    // dispatcher, 200 ms apart, and the drop handler returns without waiting for
                    // it.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        foreach (string path in amlFiles)
                        {
                            // The foreach variable is captured fresh on each iteration, so every
                            // posted request opens its own path.
                            workspace.Dispatcher.BeginInvoke(new Action(() => ws.Open(new Uri(path))), DispatcherPriority.Normal);
                            Thread.Sleep(200);
                        }
                    });
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shows the Move effect only over a Workspace when App.Instance.Gtc is null and the data
        /// holds an .aml file; otherwise the effect stays None.
        /// </summary>
        private static void OnDockSiteDragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;

            DependencyObject workspace = WPFHelper.GetParentDependencyObjectFromVisualTree(e.OriginalSource as DependencyObject, typeof(Workspace)) as Workspace;
            if ((workspace != null) && (App.Instance.Gtc == null))
            {
                if (IsValidData(e.Data) == false)
                    return;

                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns true only when the data carries a file-drop string array with at least one .aml
        /// path; a missing format or a null array gives false.
        /// </summary>
        private static bool IsValidData(IDataObject data)
        {
            bool isValid = false;
            if (data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = data.GetData(DataFormats.FileDrop, false) as string[];
                if (files != null)
                {
                    // For example, {"a.txt", "B.AML"} is valid, because "b.aml" has the extension
                    // ".aml".
                    IEnumerable<string> amlFiles = files.Where((path) => Path.GetExtension(path.ToLower()) == ".aml");
                    if (amlFiles.Count() > 0)
                    {
                        isValid = true;
                    }
                }
            }

            return isValid;
        }

        #endregion Methods
    }
}
