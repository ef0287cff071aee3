/*
 * Provides the commands for a task-level collection panel. It raises SaveAsItem, RemoveItems and
 * JumpToItem for a listener instead of acting on the items itself. Save-as needs exactly one
 * selected item and a workspace that is not running. A jump needs a non-null item, and a
 * CallStackViewModel flagged IsTextEntryOnly cannot be jumped to. A double-click on a
 * WatchViewModel restarts its edit mode; on any other item it jumps, when the jump rule allows it.
 */
using System.Linq;
using System.Windows.Input;

using AutoMate.TaskBuilder.Commands;
using AutoMate.Tasks;

namespace AutoMate.TaskBuilder.ViewModels
{
    public class TaskCollectionViewModel : CollectionViewModelBase
    {
		 
        #region Constructor(s)

        public TaskCollectionViewModel()
            : base()
        {
        }

        #endregion
		
        #region Overrides of CollectionViewModelBase

        protected override void RemoveItemCommandExecuted(object parameter)
        {
            // The selection is passed to listeners; this class removes nothing itself.
            RaiseRemoveItems(SelectedItems);
        }

        protected override void RemoveAllCommandExecuted(object parameter)
        {
            // A copied list is sent, so listeners can change Items without enumerating the live
            // collection.
            RaiseRemoveItems(Items.ToList());
        }

        #endregion
		
        #region SaveAsItemCommand

        private RelayCommand m_SaveAsItemCommand;

        public ICommand SaveAsItemCommand
        {
            get
            {
                if (m_SaveAsItemCommand == null)
                {
                    m_SaveAsItemCommand = new RelayCommand(
                        param => SaveAsItemCommandExecuted(param),
                        param => SaveAsItemCommandCanExecute(param)
                        );
                }
                return m_SaveAsItemCommand;
            }
        }
		
        /// <summary>
        /// Both save-as methods are virtual, so subclasses can change the action or its enable
        /// rule.
        /// </summary>
        protected virtual void SaveAsItemCommandExecuted(object parameter)
        {
            RaiseSaveAsItem(SelectedItem);
        }

        protected virtual bool SaveAsItemCommandCanExecute(object parameter)
        {
            // An exception while checking the running state or the selection disables the command
            // instead of throwing.
            try
            {
                // Exactly one selected item is required, for example a single watch or call-stack
                // row.
                return !App.Instance.MainWorkSpace.IsRunningState() && SelectedItems.Count == 1;
            }
            catch
            {
                return false;
            }
        }

        public delegate void SaveAsItemDelegate(CollectionItemViewModelBase item);
        public event SaveAsItemDelegate SaveAsItem;
        protected void RaiseSaveAsItem(CollectionItemViewModelBase item)
        {
            if (SaveAsItem != null)
                SaveAsItem(item);
        }

        #endregion

        #region JumpToItemCommand

        private RelayCommand m_JumpToItemCommand;

        public ICommand JumpToItemCommand
        {
            get
            {
                if (m_JumpToItemCommand == null)
                {
                    m_JumpToItemCommand = new RelayCommand(
                        param => JumpToItemCommandExecuted(param),
                        param => JumpToItemCommandCanExecute(param)
                        );
                }
                return m_JumpToItemCommand;
            }
        }

        protected void JumpToItemCommandExecuted(object parameter)
        {
            RaiseJumpToItem(parameter as CollectionItemViewModelBase);
        }

        protected bool JumpToItemCommandCanExecute(object parameter)
        {
            // The result starts as false, so a null parameter or a caught exception both leave the
            // jump disabled.
            bool retVal = false;
            try
            {
                if (parameter != null)
                {
                    // A call-stack entry can be jumped to only when it is not text-only. Every
                    // other non-null item is allowed.
                    if (parameter is CallStackViewModel)
                    {
                        retVal = !((CallStackViewModel)parameter).IsTextEntryOnly;
                    }
                    else
                    {
                        retVal = true;
                    }
                }
            }
            catch
            {
                // we're going to do nothing
            }

            return retVal;
        }

        #endregion
        public override void HandleItemDoubleClick(CollectionItemViewModelBase item) 
        {
            if (item is WatchViewModel)
            {
                // The IsEditing setter raises only on a change. Clearing the flag first guarantees
                // that setting it to true raises a notification, even for a row already in edit
                // mode.
                item.IsEditing = false; //trick entering and exiting edit mode
                item.IsEditing = true;
            }
            else
            {
                // The same check as the command is reused, so a double-click follows the same rule
                // as the command's can-execute.
                if (JumpToItemCommandCanExecute(item))
                {
                    JumpToItemCommandExecuted(item);
                }
            }
        }
    }
}
