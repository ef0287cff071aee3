/*
 * Keeps a list of item view models with one current item and any number of items flagged as
 * selected. It exposes lazily built add, remove, remove-all, double-click and help commands.
 * Setting SelectedItem clears the flag on every other item, while SelectedItems is recomputed from
 * the flags on each read. The add, remove and remove-all commands are disabled while the main
 * workspace reports a running state. Add is forwarded to subscribers through the AddItem event,
 * and derived classes supply removal and double-click handling.
 */
using AutoMate.Plugins;
using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.HelpersUI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.ViewModels
{
    public abstract class CollectionViewModelBase : ViewModelBase
    {
        #region Private members

        /// <summary>
        /// Readonly so bindings keep the same instance for the object's lifetime; derived classes
        /// change its contents instead of replacing it.
        /// </summary>
        protected readonly ObservableCollection<CollectionItemViewModelBase> m_Items = new ObservableCollection<CollectionItemViewModelBase>();
        /// <summary>
        /// Protected so derived classes can assign it directly, which skips the deselection pass
        /// and change notification of the SelectedItem setter.
        /// </summary>
        protected CollectionItemViewModelBase m_SelectedItem;
        private CollectionItemViewModelBase m_BringIntoViewItem;

        #endregion

        #region Commands
        private RelayCommand m_AddItemCommand;
        private RelayCommand m_RemoveItemCommand;
        private RelayCommand m_RemoveAllCommand;
        private RelayCommand m_DoubleClickedItemCommand;
        private RelayCommand m_LaunchHelpCommand;
        #endregion

        #region Constructors

        public CollectionViewModelBase()
        {
        }

        public void SetHelpTopic(AutoMate.Utilities.v11.HelpTopics helpTopic)
        {
            m_HelpTopic = helpTopic;
        }

        #endregion

        #region Public Members

        public CollectionItemViewModelBase SelectedItem
        {
            get
            {
                return m_SelectedItem;
            }
            set
            {
                // Assigning the current item again does nothing, so other items keep their
                // selected flags.
                if (m_SelectedItem != value)
                {
                    m_SelectedItem = value;
                    // Only clears the other items; the new item's IsSelected is not set here, and
                    // assigning null clears the flag on all items.
                    DeselectItems(m_SelectedItem);
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }

        // the collection view will reflect the any changes in selection
        public virtual List<CollectionItemViewModelBase> SelectedItems
        {
            get
            {
                // A new list is built on every read, in Items order, so removing from it does not
                // touch Items; it is empty when nothing is flagged.
                return Items.Where(i => i.IsSelected).ToList();
            }
        }

        public ObservableCollection<CollectionItemViewModelBase> Items
        {
            get
            {
                return m_Items;
            }
        }

        public CollectionItemViewModelBase BringIntoViewItem
        {
            get
            {
                return m_BringIntoViewItem;
            }
            set
            {
                // There is no equality check, so every assignment raises a notification.
                m_BringIntoViewItem = value;
                RaisePropertyChanged("BringIntoViewItem");
            }
        }

        public bool ToolWindowIsOpen
        {
            get;
            set;
        }

        public void ScrollToItem(CollectionItemViewModelBase item)
        {
            // Going through null first makes the view see two changes even when the item equals
            // the previous value, so it scrolls again.
            BringIntoViewItem = null;
            BringIntoViewItem = item;
            // This also clears the selected flag on all other items through the SelectedItem
            // setter.
            SelectedItem = item;

            if (item is IFocusable)
            {
                // change the focused flag for the item if it can take focus 
                ((IFocusable)item).IsFocused = false;
                ((IFocusable)item).IsFocused = true;
            }
        }

        internal void DeselectItems(CollectionItemViewModelBase exclude)
        {
            foreach (CollectionItemViewModelBase i in this.Items)
            {
                if (i != exclude)
                {
                    i.IsSelected = false;
                }
            }
        }

        internal void RefreshItemsView()
        {
            // Makes the default collection view re-run its sorting and filtering, which an item's
            // own property changes do not trigger.
            CollectionViewSource.GetDefaultView(this.Items).Refresh();
        }

        #endregion

        #region Commands

        public ICommand AddItemCommand
        {
            get
            {
                // Built once and cached, so every binding gets the same command instance.
                if (m_AddItemCommand == null)
                {
                    m_AddItemCommand = new RelayCommand((param) => AddItemCommandExecuted(param), (param) => AddItemCommandCanExecute(param));
                }
                return m_AddItemCommand;
            }
        }

        protected virtual void AddItemCommandExecuted(object parameter)
        {
            RaiseAddItem(parameter);
        }

        protected virtual bool AddItemCommandCanExecute(object parameter)
        {
            try
            {
                // Any exception while reading the workspace state disables the command instead of
                // propagating out of CanExecute.
                return !App.Instance.MainWorkSpace.IsRunningState();
            }
            catch { return false; }
        }

        public ICommand RemoveItemCommand
        {
            get
            {
                if (m_RemoveItemCommand == null)
                {
                    m_RemoveItemCommand = new RelayCommand((param) => RemoveItemCommandExecuted(param), (param) => RemoveItemCommandCanExecute(param));
                }
                return m_RemoveItemCommand;
            }
        }

        protected abstract void RemoveItemCommandExecuted(object parameter);

        protected virtual bool RemoveItemCommandCanExecute(object parameter)
        {
            try
            {
                // Also needs at least one flagged item; for example, three items with none flagged
                // leaves Remove disabled.
                return !App.Instance.MainWorkSpace.IsRunningState() && SelectedItems.Count > 0;
            }
            catch { return false; }
        }

        public ICommand RemoveAllCommand
        {
            get
            {
                if (m_RemoveAllCommand == null)
                {
                    m_RemoveAllCommand = new RelayCommand((param) => RemoveAllCommandExecuted(param), (param) => RemoveAllCommandCanExecute(param));
                }
                return m_RemoveAllCommand;
            }
        }

        protected abstract void RemoveAllCommandExecuted(object parameter);

        protected virtual bool RemoveAllCommandCanExecute(object parameter)
        {
            try
            {
                // Needs at least one item in Items, flagged or not.
                return !App.Instance.MainWorkSpace.IsRunningState() && Items.Count > 0;
            }
            catch { return false; }
        }

        public ICommand DoubleClickedItemCommand
        {
            get
            {
                if (m_DoubleClickedItemCommand == null)
                {
                    m_DoubleClickedItemCommand = new RelayCommand((param) => DoubleClickedItemCommandExecuted(param), (param) => DoubleClickItemCommandCanExecute(param));
                }
                return m_DoubleClickedItemCommand;
            }
        }

        protected virtual bool DoubleClickItemCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// A parameter that is null or not an item falls back to SelectedItem, which can itself be
        /// null, so HandleItemDoubleClick receives whatever results.
        /// </summary>
        protected void DoubleClickedItemCommandExecuted(object parameter)
        {
            // this command is used with a keyboard focused object, a mouse clicked object or the selected item
            CollectionItemViewModelBase item = parameter as CollectionItemViewModelBase;
            if (item == null)
            {
                item = SelectedItem;
            }
            HandleItemDoubleClick(item);
        }

        public abstract void HandleItemDoubleClick(CollectionItemViewModelBase item);

        public ICommand LaunchHelpCommand
        {
            get
            {
                if (m_LaunchHelpCommand == null)
                {
                    // Created without a can-execute delegate, unlike the other commands here.
                    m_LaunchHelpCommand = new RelayCommand((param) => LaunchHelpCommandExecuted(param));
                }
                return m_LaunchHelpCommand;
            }
        }

        private void LaunchHelpCommandExecuted(object parameter)
        {
            this.ShowHelp();
        }

        #endregion

        #region Events

        /// <summary>
        /// Add an item to the view model
        /// </summary>
        public event AddItemDelegate AddItem;
        public delegate void AddItemDelegate(object param);
        /// <summary>
        /// Does nothing when no handler is attached; the parameter is passed through unchanged.
        /// </summary>
        protected void RaiseAddItem(object param)
        {
            if (AddItem != null) AddItem(param);
        }

        /// <summary>
        /// Jump to the step in the workspace
        /// </summary>
        public event JumpToItemDelegate JumpToItem;
        public delegate void JumpToItemDelegate(CollectionItemViewModelBase item);
        /// <summary>
        /// Not called within this class; derived classes raise it to ask the owner to move to an
        /// item.
        /// </summary>
        protected void RaiseJumpToItem(CollectionItemViewModelBase item)
        {
            if (JumpToItem != null) JumpToItem(item);
        }

        /// <summary>
        /// Removes items in collection
        /// </summary>
        public event RemoveItemDelegate RemoveItems;
        public delegate void RemoveItemDelegate(List<CollectionItemViewModelBase> items);
        /// <summary>
        /// Handlers receive the list as given; removing the items from Items is left to them.
        /// </summary>
        protected void RaiseRemoveItems(List<CollectionItemViewModelBase> items)
        {
            if (RemoveItems != null) RemoveItems(items);
        }
        #endregion
    }
}
