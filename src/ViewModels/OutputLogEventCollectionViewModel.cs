/*
 * Holds the entries of the output log panel and the commands bound to them. Selection lives on
 * each item's IsSelected flag, while SelectedItem separately tracks one current item. Copy and
 * save write entries as lines of the form "[task name]log entry", and clearing empties the
 * collection in place. Double-click and jump raise the JumpToOutputItem event for a handler
 * elsewhere, but only while the main workspace is not running. Auto-scroll state is kept in the
 * application preferences, and each command is created on first access and then reused.
 */
namespace AutoMate.TaskBuilder.ViewModels
{
    using AutoMate.TaskBuilder.Commands;
    using AutoMate.TaskBuilder.HelpersUI;
    using AutoMate.Utilities.v11;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using R = AutoMate.Resources.TaskBuilder.R;

    public class OutputLogEventCollectionViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised through RaiseJumpToOutputItem with the item to jump to; this class itself does
        /// not move to any step.
        /// </summary>
        public delegate void JumpToOutputItemDelegate(OutputLogViewModel item);
        public event JumpToOutputItemDelegate JumpToOutputItem;

        /// <summary>
        /// The single current item, tracked apart from the per-item IsSelected flags that enable
        /// copy, save and jump.
        /// </summary>
        protected OutputLogViewModel m_SelectedItem;
        private OutputLogViewModel m_BringIntoViewItem;
        /// <summary>
        /// Created once and never replaced, so bindings to Items stay attached; clearing empties
        /// this same instance.
        /// </summary>
        private readonly ObservableCollection<OutputLogViewModel> m_Items = new ObservableCollection<OutputLogViewModel>();
        //Commands
        private RelayCommand m_ChangeScrollCommand = null;
        private RelayCommand m_CopySelectionCommand = null;
        private RelayCommand m_SelectAllCommand = null;
        private RelayCommand m_ClearSelectionCommand = null;
        private RelayCommand m_ClearItemsCommand = null;
        private RelayCommand m_SaveAsCommand = null;
        private RelayCommand m_LaunchHelpCommand = null;
        private RelayCommand m_DoubleClickedItemCommand = null;
        private RelayCommand m_JumpToOutputItemCommand = null;

        public OutputLogEventCollectionViewModel()
        {
            // Stores the output panel's help topic in a base-class field.
            this.m_HelpTopic = HelpTopics.TaskBuilder2_Output;
        }

        #region Properties

        public ObservableCollection<OutputLogViewModel> Items 
        {
            get 
            {
                return this.m_Items;
            }
        }

        public OutputLogViewModel SelectedItem
        {
            get
            {
                return m_SelectedItem;
            }
            set
            {
                if (m_SelectedItem != value)
                {
                    m_SelectedItem = value;
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// Builds a new list on every read by filtering on IsSelected, so the result is a snapshot
        /// and adding to it selects nothing.
        /// </summary>
        public List<OutputLogViewModel> SelectedItems
        {
            get
            {
                return m_Items.Where(i => i.IsSelected).ToList();
            }
        }

        /// <summary>
        /// Raises a notification on every assignment, even of the same item, so the view can be
        /// asked to bring the same item into view again.
        /// </summary>
        public OutputLogViewModel BringIntoViewItem
        {
            get
            {
                return this.m_BringIntoViewItem;
            }
            set
            {
                this.m_BringIntoViewItem = value;
                this.RaisePropertyChanged("BringIntoViewItem");
            }
        }

        public bool IsAutoScroll
        {
            get
            {
                // The value is read from and written to App.Instance.Preferences rather than held
                // in this object.
                return App.Instance.Preferences.OutputIsAutoScroll;
            }
            set
            {
                App.Instance.Preferences.OutputIsAutoScroll = value;
                RaisePropertyChanged("IsAutoScroll");
            }
        }

        #endregion

        #region Commands

        #region ChangeScrollCommand
        public ICommand ChangeScrollCommand
        {
            get
            {
                // Each command is built lazily on first read and cached in its field, so every
                // binding gets the same instance.
                if (this.m_ChangeScrollCommand == null)
                {
                    this.m_ChangeScrollCommand = new RelayCommand(
                        param => this.ChangeScrollCommandExecuted(param));
                }
                return this.m_ChangeScrollCommand;
            }
        }

        protected void ChangeScrollCommandExecuted(object parameter)
        {
            // Goes through IsAutoScroll so that the preference changes and the notification is
            // raised.
            this.IsAutoScroll = !this.IsAutoScroll;
        }
        #endregion

        #region CopySelectionCommand
        public ICommand CopySelectionCommand
        {
            get
            {
                if (this.m_CopySelectionCommand == null)
                {
                    this.m_CopySelectionCommand = new RelayCommand(
                        param => this.CopySelectionCommandExecuted(param),
                        param => this.CopySelectionCommandCanExecute(param)
                        );
                }
                return this.m_CopySelectionCommand;
            }
        }

        /// <summary>
        /// Only selected items are copied, in collection order; for a task named Backup each line
        /// looks like [Backup] followed by the entry text.
        /// </summary>
        protected void CopySelectionCommandExecuted(object parameter)
        {
            StringBuilder builder = new StringBuilder();

            foreach (OutputLogViewModel i in this.m_Items)
            {
                if (i.IsSelected)
                {
                    builder.AppendLine(string.Format("[{0}]{1}", i.TaskName, i.LogEvent.GetLogFileEntry()));
                }
            }

            // Passing true asks the clipboard to keep the text after the application exits.
            Clipboard.SetDataObject(builder.ToString(), true);
        }

        protected bool CopySelectionCommandCanExecute(object parameter)
        {
            try
            {
                // Any exception while evaluating disables the command instead of propagating; the
                // other CanExecute methods here follow the same pattern.
                return this.SelectedItems.Count > 0;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region SelectAllCommand
        public ICommand SelectAllCommand
        {
            get
            {
                if (this.m_SelectAllCommand == null)
                {
                    this.m_SelectAllCommand = new RelayCommand(
                        param => this.SelectAllCommandExecuted(param),
                        param => this.SelectAllCommandCanExecute(param)
                        );
                }
                return this.m_SelectAllCommand;
            }
        }

        protected bool SelectAllCommandCanExecute(object parameter)
        {
            try
            {
                // Enabled as soon as the list holds any item, selected or not.
                return this.Items.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        protected void SelectAllCommandExecuted(object parameter)
        {
            // All serves only as a loop: the lambda's assignment yields true, so enumeration never
            // stops early and every item gets selected.
            this.m_Items.All(ovm => ovm.IsSelected = true);
        }
        #endregion

        #region ClearSelectionCommand
        public ICommand ClearSelectionCommand
        {
            get
            {
                if (this.m_ClearSelectionCommand == null)
                {
                    this.m_ClearSelectionCommand = new RelayCommand(
                        param => this.ClearSelectionCommandExecuted(param)
                    );
                }
                return this.m_ClearSelectionCommand;
            }
        }

        protected void ClearSelectionCommandExecuted(object parameter)
        {
            foreach (OutputLogViewModel i in this.m_Items)
            {
                // Leaves only the item passed as parameter selected; a null parameter or one not
                // in the list deselects everything.
                i.IsSelected = (i == parameter);
            }
        }
        #endregion

        #region ClearItemsCommand
        public ICommand ClearItemsCommand
        {
            get
            {
                if (this.m_ClearItemsCommand == null)
                {
                    this.m_ClearItemsCommand = new RelayCommand(
                        param => this.ClearItemsCommandExecuted(param),
                        param => this.ClearItemsCommandCanExecute(param)
                        );
                }
                return this.m_ClearItemsCommand;
            }
        }

        protected void ClearItemsCommandExecuted(object parameter)
        {
            // Empties the shared collection in place; SelectedItem is not reset here.
            m_Items.Clear();
        }

        protected bool ClearItemsCommandCanExecute(object parameter)
        {
            try
            {
                return m_Items.Count > 0;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region SaveAsCommand
        public ICommand SaveAsCommand
        {
            get
            {
                if (this.m_SaveAsCommand == null)
                {
                    this.m_SaveAsCommand = new RelayCommand(
                        param => this.SaveAsCommandExecuted(param),
                        param => this.SaveAsCommandCanExecute(param)
                        );
                }
                return this.m_SaveAsCommand;
            }
        }

        protected void SaveAsCommandExecuted(object parameter)
        {
            try
            {
                // Asks for a target file with .log as the default extension; nothing is written
                // when no URI comes back.
                Uri uri = SaveFileDialogHelper.GetUri(
                    R.SaveLogFileDialogTitle, null,
                    ".log", R.SaveLogFileDialogFormat,
                    true);

                if (uri != null)
                {
                    // This StreamWriter constructor creates the file or overwrites an existing one
                    // at the local path.
                    using (StreamWriter writer = new StreamWriter(uri.LocalPath))
                    {
                        // Every item is written, selected or not, in the same bracketed format
                        // that copying uses.
                        foreach (OutputLogViewModel item in m_Items)
                        {
                            writer.WriteLine(string.Format("[{0}]{1}", item.TaskName, item.LogEvent.GetLogFileEntry()));
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        protected bool SaveAsCommandCanExecute(object parameter)
        {
            try
            {
                // Enabled only while at least one item is selected.
                return SelectedItems.Count > 0;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region LaunchHelpCommand
        /// <summary>
        /// Command that shows the help topic of the output panel.
        /// </summary>
        public ICommand LaunchHelpCommand
        {
            get
            {
                if (this.m_LaunchHelpCommand == null)
                {
                    this.m_LaunchHelpCommand = new RelayCommand(param =>
                        this.LaunchHelpCommandExecuted(param));
                }

                return this.m_LaunchHelpCommand;
            }
        }

        /// <summary>
        /// Executed by the show help command.
        /// </summary>
        /// <param name="parameter"></param>
        private void LaunchHelpCommandExecuted(object parameter)
        {
            // ShowHelp is inherited from the base class.
            ShowHelp();
        }
        #endregion

        #region DoubleClickedItemCommand
        public ICommand DoubleClickedItemCommand
        {
            get
            {
                if (this.m_DoubleClickedItemCommand == null)
                {
                    this.m_DoubleClickedItemCommand = new RelayCommand(
                        param => this.DoubleClickedItemCommandExecuted(param),
                        param => this.DoubleClickItemCommandCanExecute(param)
                        );
                }
                return this.m_DoubleClickedItemCommand;
            }
        }

        /// <summary>
        /// Enabled only for an OutputLogViewModel whose log event names a function and has a
        /// StepIndex of at least 1; an entry with StepIndex 0 stays disabled. The method is
        /// virtual, so derived classes can change the rule.
        /// </summary>
        protected virtual bool DoubleClickItemCommandCanExecute(Object parameter)
        {
            OutputLogViewModel i = parameter as OutputLogViewModel;
            if (i == null || 
                string.IsNullOrEmpty(i.LogEvent.FunctionName) || 
                i.LogEvent.StepIndex < 1)
            {
                return false;
            }
            return true;
        }

        protected void DoubleClickedItemCommandExecuted(object parameter)
        {
            // A parameter that is not an item is ignored; the running-state check is done in
            // HandleItemDoubleClick.
            OutputLogViewModel i = parameter as OutputLogViewModel;
            if (i != null)
            {
                HandleItemDoubleClick(i);
            }
        }
        #endregion

        #region JumpToOutputItemCommand
        public ICommand JumpToOutputItemCommand
        {
            get
            {
                if (this.m_JumpToOutputItemCommand == null)
                {
                    this.m_JumpToOutputItemCommand = new RelayCommand(
                        param => this.JumpToOutputItemCommandExecuted(param),
                        param => this.JumpToOutputItemCommandCanExecute(param)
                        );
                }
                return this.m_JumpToOutputItemCommand;
            }
        }

        protected void JumpToOutputItemCommandExecuted(object parameter)
        {
            // Jumps to SelectedItem rather than the parameter, while CanExecute counts items whose
            // IsSelected flag is set, which is tracked separately.
            RaiseJumpToOutputItem(SelectedItem);
        }

        protected bool JumpToOutputItemCommandCanExecute(object parameter)
        {
            try
            {
                // Disabled while the main workspace is running, and also unless exactly one item
                // is selected; for example, two selected items disable it.
                return !App.Instance.MainWorkSpace.IsRunningState() && SelectedItems.Count == 1;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Public so views can call it directly; jumps are suppressed while the workspace is
        /// running, the same rule the jump command applies.
        /// </summary>
        public void HandleItemDoubleClick(OutputLogViewModel item)
        {
            if (item != null && !App.Instance.MainWorkSpace.IsRunningState())
            {
                RaiseJumpToOutputItem(item);
            }
        }

        protected void RaiseJumpToOutputItem(OutputLogViewModel item)
        {
            // With no subscribers the call does nothing.
            if (this.JumpToOutputItem != null) this.JumpToOutputItem(item);
        }
    }
}
