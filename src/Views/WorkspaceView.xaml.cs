/*
 * Connects the workspace window to its WorkspaceViewModel. The view model raises events, and this
 * view answers them by saving and restoring the recent-documents list, the dock layout and the
 * window bounds in the model's Preferences. It also reports tasks that could not be reopened,
 * hides some entries from ribbon context menus and routes F1 to the Help command. The handlers are
 * attached by AddModelHandlers and detached by RemoveHandlers, and SaveState detaches them itself
 * once it finishes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml;
using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.TaskBuilder.HelpersUI;
using ActiproSoftware.Windows.Controls.Docking.Serialization;
using ActiproSoftware.Windows.DocumentManagement;
using AutoMate.TaskBuilder.Controls;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.Views 
{
    /// <summary>
    /// Interaction logic for WorkspaceView.xaml
    /// </summary>
    public partial class WorkspaceView : UserControl 
    {
        public WorkspaceView() 
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Does nothing unless DataContext is a WorkspaceViewModel, so call it only after the
        /// DataContext has been set.
        /// </summary>
        public void AddModelHandlers() 
        {
            WorkspaceViewModel model = this.DataContext as WorkspaceViewModel;

            if (model != null) 
            {
                model.SaveState += new WorkspaceViewModel.SaveStateDelegate(this.Workspace_SaveState);
                model.LoadState += new WorkspaceViewModel.LoadStateDelegate(this.Workspace_LoadState);
                model.ShowLostTasksMessage += new WorkspaceViewModel.ShowLostTasksMessageDelegate(this.workspaceModel_ShowLostTasksMessage);
                model.AddToRecentDocuments += new WorkspaceViewModel.AddToRecentDocumentsDelegate(this.Workspace_AddToRecentDocuments);
                model.RemoveFromRecentDocuments += new WorkspaceViewModel.RemoveFromRecentDocumentsDelegate(this.WorkspaceModel_RemoveFromRecentDocuments);
            }
        }

        /// <summary>
        /// This only detaches the handlers if DataContext is still the same model that
        /// AddModelHandlers subscribed to.
        /// </summary>
        public void RemoveHandlers() 
        {
            WorkspaceViewModel model = this.DataContext as WorkspaceViewModel;

            if (model != null) 
            {
                // Unsubscribing with a new delegate instance still works, because delegates
                // compare equal when they share the same target and method.
                model.SaveState -= new WorkspaceViewModel.SaveStateDelegate(this.Workspace_SaveState);
                model.LoadState -= new WorkspaceViewModel.LoadStateDelegate(this.Workspace_LoadState);
                model.ShowLostTasksMessage -= new WorkspaceViewModel.ShowLostTasksMessageDelegate(this.workspaceModel_ShowLostTasksMessage);
                model.AddToRecentDocuments -= new WorkspaceViewModel.AddToRecentDocumentsDelegate(this.Workspace_AddToRecentDocuments);
                model.RemoveFromRecentDocuments -= new WorkspaceViewModel.RemoveFromRecentDocumentsDelegate(this.WorkspaceModel_RemoveFromRecentDocuments);
            }
        }

        /// <summary>
        /// A URI that is new gets a fresh reference and is saved to Preferences at once. A URI that
        /// is already known only has its opened time updated, and that change is persisted by the
        /// next SaveState.
        /// </summary>
        private void Workspace_AddToRecentDocuments(Uri uri) 
        {
            var doc = this.recentDocManager.GetDocumentReference(uri);
            if (doc == null) 
            {
                doc = new DocumentReference(uri) 
                { 
                    LastOpenedDateTime = DateTime.Now, 
                    IsPinnedRecentDocument = false,
                    ImageSourceSmall = new BitmapImage(new Uri("/TORREVAN;component/Resources/Icons/task_16.png", UriKind.Relative)),
                    ImageSourceLarge = new BitmapImage(new Uri("/TORREVAN;component/Resources/Icons/task_32.png", UriKind.Relative)),
                    Description = R.AutoMateTaskFile
                };
                // The document must be added before Serialize below, so that the saved XML
                // includes it.
                this.recentDocManager.Documents.Add(doc);
                var workspaceModel = this.DataContext as WorkspaceViewModel;
                if (workspaceModel != null) 
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // The manager's serialized XML is parsed so that its root element can be
                    // stored in Preferences.
                    xmlDoc.LoadXml(this.recentDocManager.Serialize());
                    workspaceModel.Preferences.RecentDocuments = xmlDoc.DocumentElement;      
                    workspaceModel.Preferences.Save();
                }
            } 
            else 
            {
                // The existing entry is updated through the manager instead of being added a
                // second time.
                this.recentDocManager.NotifyDocumentOpened(uri);
            }
        }

        /// <summary>
        /// The entry is only removed from the in-memory list. Preferences are not saved here, so
        /// the change persists at the next SaveState.
        /// </summary>
        private void WorkspaceModel_RemoveFromRecentDocuments(Uri uri) 
        {
            IDocumentReference doc = this.recentDocManager.GetDocumentReference(uri);
            if (doc != null) 
            {
                this.recentDocManager.Documents.Remove(doc);
            }
        }

        /// <summary>
        /// Asks whether missing tasks should be dropped from the recent list. Each entry must be an
        /// absolute URI string, or new Uri throws when the user answers Yes.
        /// </summary>
        private void workspaceModel_ShowLostTasksMessage(List<string> unopenedTasks)
        {
            // Invoke runs synchronously on the UI thread at Loaded priority, so the dialog can be
            // raised from another thread.
            Dispatcher.Invoke(() =>
            {
                string was = " was";
                string verb = "It";
                string entry = "entry";
                string siffix = string.Empty;
                // The wording fragments switch to plural for more than one task. One task gives "
                // was", "It", "entry" and ""; two give "s were", "They", "entries" and "s".
                if (unopenedTasks.Count > 1)
                {
                    was = "s were";
                    siffix = "s";
                    verb = "They";
                    entry = "entries";
                }
                // The text starts with one newline, and each task adds a newline plus a tab. Two
                // tasks therefore produce a blank line followed by two indented lines.
                var tasks = new StringBuilder(Environment.NewLine);
                foreach (string task in unopenedTasks)
                {
                    tasks.AppendFormat("{0}\t{1}", Environment.NewLine, task);
                }

                // The four fragments fill placeholders in the localized format string in this
                // order: was, verb, entry, tasks.
                string messageText = string.Format(R.DialogRecentDocumentNotFoundStringFormat, was, verb, entry, tasks);

                var result = MessageBox.Show(messageText, string.Format(R.DialogRecentDocumentNotFoundTitle, siffix), MessageBoxButton.YesNo);

                if (result == MessageBoxResult.Yes)
                {
                    foreach (string task in unopenedTasks)
                    {
                        // The same removal path is reused for each listed task.
                        this.WorkspaceModel_RemoveFromRecentDocuments(new Uri(task));
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Restores recent documents first and the dock layout second. Any exception, including a
        /// DataContext that isn't a WorkspaceViewModel, is swallowed, which leaves whatever had
        /// loaded before the failure.
        /// </summary>
        private void Workspace_LoadState() 
        {
            try 
            {
                WorkspaceViewModel model = this.DataContext as WorkspaceViewModel;

                // first load recent documents
                string recentDocs = model.Preferences.GetRecentDocumentsSerializationString();
                // An empty string means nothing has been saved yet, so the default recent list is
                // kept.
                if (!string.IsNullOrEmpty(recentDocs)) 
                {
                    recentDocManager.Deserialize(recentDocs);
                }

                // Load dock settings
                string dockSiteState = model.Preferences.GetDocksiteSerializationString();

                // With no saved layout, the default panel arrangement is applied below.
                if (!string.IsNullOrEmpty(dockSiteState)) 
                {
                    new DockSiteLayoutSerializer().LoadFromString(dockSiteState, this.dockSite);
                } else 
                {
                    //open the attachments panel
                    model.IsAttachmentsOpen = true;
                    // These panel flags set the default arrangement used the first time the
                    // workspace opens.
                    model.IsFindPanelShowing = true;    
                    model.IsMyActionsOpen = true;
                    model.IsActionsOpen = true; 

                    //close the find panel
                    twFind.Close();
                }
            } 
            catch (Exception) 
            {
            }
        }

        /// <summary>
        /// Writes the recent documents, the dock layout and the main window bounds into
        /// Preferences, saves them, and then detaches the model handlers. This requires DataContext
        /// to be a WorkspaceViewModel.
        /// </summary>
        private void Workspace_SaveState(bool resetPanels) 
        {
            WorkspaceViewModel workspaceModel = this.DataContext as WorkspaceViewModel;

            //save recent docs
            XmlDocument docDocument = new XmlDocument();
            docDocument.LoadXml(this.recentDocManager.Serialize());
            workspaceModel.Preferences.RecentDocuments = docDocument.DocumentElement;

            XmlDocument dockDocument = new XmlDocument();
            // Resetting stores no layout and turns the status bar back on, so the next load falls
            // back to the default panels.
            if (resetPanels) 
            {
                workspaceModel.Preferences.WorkspaceLayout = null;
                workspaceModel.Preferences.ShowStatusBar = true;
            } else 
            {
                dockDocument.LoadXml(new DockSiteLayoutSerializer().SaveToString(this.dockSite));
                workspaceModel.Preferences.WorkspaceLayout = dockDocument.DocumentElement;
            }

            // The bounds and state are read from the application's main window, not from this
            // control.
            workspaceModel.Preferences.TaskBuilderTop = App.Instance.MainWindow.Top;
            workspaceModel.Preferences.TaskBuilderLeft = App.Instance.MainWindow.Left;
            workspaceModel.Preferences.TaskBuilderHeight = App.Instance.MainWindow.Height;
            workspaceModel.Preferences.TaskBuilderWidth = App.Instance.MainWindow.Width;
            workspaceModel.Preferences.TaskBuilderWindowState = App.Instance.MainWindow.WindowState;

            // One Save call persists every value set above.
            workspaceModel.Preferences.Save();

            // Once a save has run, this view no longer responds to model events until
            // AddModelHandlers is called again.
            this.RemoveHandlers();
        }

        /// <summary>
        /// Finds the nearest ribbon Button, then SplitButton, then Group above the click source,
        /// and hides some entries of that control's context menu.
        /// </summary>
        private void ribbon_ContextMenuOpening(object sender, ContextMenuEventArgs e) 
        {
            //remove the Insert menu from system-generated menus
            Control ctrl = WPFHelper.GetParentDependencyObjectFromVisualTree(e.Source as DependencyObject, typeof(ActiproSoftware.Windows.Controls.Ribbon.Controls.Button)) as Control;
            if (ctrl == null) 
            {
                ctrl = WPFHelper.GetParentDependencyObjectFromVisualTree(e.Source as DependencyObject, typeof(ActiproSoftware.Windows.Controls.Ribbon.Controls.SplitButton)) as Control;
            }
            if (ctrl == null) 
            {
                ctrl = WPFHelper.GetParentDependencyObjectFromVisualTree(e.Source as DependencyObject, typeof(ActiproSoftware.Windows.Controls.Ribbon.Controls.Group)) as Control;
            }

            if (ctrl != null && ctrl.ContextMenu != null && ctrl.ContextMenu.Items.Count > 0) 
            {
                // This assumes the first menu item is a ribbon Menu whose items are Buttons at
                // index 0 and 4 and Separators at index 1 and 3. Item 2 is the one left visible.
                var theMenu = ctrl.ContextMenu.Items[0] as ActiproSoftware.Windows.Controls.Ribbon.Controls.Menu;
                if (theMenu != null) 
                {
                    (theMenu.Items[0] as ActiproSoftware.Windows.Controls.Ribbon.Controls.Button).Visibility = Visibility.Collapsed;
                    (theMenu.Items[4] as ActiproSoftware.Windows.Controls.Ribbon.Controls.Button).Visibility = Visibility.Collapsed;
                    (theMenu.Items[1] as ActiproSoftware.Windows.Controls.Ribbon.Controls.Separator).Visibility = Visibility.Collapsed;
                    (theMenu.Items[3] as ActiproSoftware.Windows.Controls.Ribbon.Controls.Separator).Visibility = Visibility.Collapsed;
                }
            }
        }

        private void WorkspaceView_PreviewKeyDown(object sender, KeyEventArgs e) 
        {
            // Only F1 is handled, and only when the focused element is a Control. Any other key
            // passes through.
            if (e.Key == Key.F1)
            {
                var focusedElement = Keyboard.FocusedElement as Control;
                if (focusedElement != null)
                {
                    // The focused control's DataContext is passed as the Help command's parameter,
                    // and marking the event handled keeps F1 from reaching other handlers.
                    ApplicationCommands.Help.Execute(focusedElement.DataContext, this);
                    e.Handled = true;
                }
            }
        }
    }
}
