/*
 * Provides the commands and events for a function-level collection panel. Removing items, showing
 * properties and jumping to an item are not done here. Instead they are raised as events for a
 * listener to act on. Properties can be shown only when exactly one item is selected and the
 * workspace is not running. A double-click either edits a VariableViewModel row in place or jumps
 * to the clicked item.
 */
using System.Linq;
using System.Windows.Input;

using AutoMate.TaskBuilder.Commands;

namespace AutoMate.TaskBuilder.ViewModels
{
    public class FunctionCollectionViewModel : CollectionViewModelBase
    {
		 
        #region Constructor(s)

        public FunctionCollectionViewModel()
            : base()
        {
        }

        #endregion
		
        #region Overrides of CollectionViewModelBase

        protected override void RemoveItemCommandExecuted(object parameter)
        {
            // The current selection is handed to listeners; nothing is removed from Items here.
            RaiseRemoveItems(SelectedItems);
        }

        protected override void RemoveAllCommandExecuted(object parameter)
        {
            // ToList passes a copy of Items, so a listener that removes from the collection is not
            // walking the collection it changes.
            RaiseRemoveItems(Items.ToList());
        }

        #endregion
		
        #region ShowItemPropertiesCommand

        private RelayCommand m_ShowItemPropertiesCommand;

        public ICommand ShowItemPropertiesCommand
        {
            get
            {
                if (m_ShowItemPropertiesCommand == null)
                {
                    m_ShowItemPropertiesCommand = new RelayCommand(
                        param => ShowItemPropertiesCommandExecuted(param),
                        param => ShowItemPropertiesCommandCanExecute(param)
                        );
                }
                return m_ShowItemPropertiesCommand;
            }
        }

        /// <summary>
        /// The event carries SelectedItem, which the can-execute rule restricts to the single
        /// selected item.
        /// </summary>
        protected void ShowItemPropertiesCommandExecuted(object parameter)
        {
            RaiseShowItemProperties(SelectedItem);
        }

        protected bool ShowItemPropertiesCommandCanExecute(object parameter)
        {
            // Any exception while reading the workspace state or the selection disables the
            // command instead of propagating.
            try
            {
                // Exactly one selected item is required. A selection of 0, or of 2 or more,
                // disables the command.
                return !App.Instance.MainWorkSpace.IsRunningState() && SelectedItems.Count == 1;
            }
            catch
            {
                return false;
            }
        }

        public delegate void ShowItemPropertiesDelegate(CollectionItemViewModelBase item);
        public event ShowItemPropertiesDelegate ShowItemProperties;
        protected void RaiseShowItemProperties(CollectionItemViewModelBase item)
        {
            // With no subscribers, raising the event does nothing.
            if (ShowItemProperties != null)
                ShowItemProperties(item);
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
            // A parameter that is not a CollectionItemViewModelBase reaches listeners as null
            // through the as cast.
            RaiseJumpToItem(parameter as CollectionItemViewModelBase);
        }

        protected bool JumpToItemCommandCanExecute(object parameter)
        {
            // Any non-null parameter enables the command, whatever its type.
            return (parameter != null);
        }

        #endregion

        public override void HandleItemDoubleClick(CollectionItemViewModelBase item) 
        {
            // Double-clicks are ignored on a null item and while the workspace is running.
            if (item != null && !App.Instance.MainWorkSpace.IsRunningState()) 
            {
                // Variable rows go into edit mode. Every other item type jumps to its item.
                if (item is VariableViewModel)
                {
                    item.HandleDoubleClick();
                }
                else
                {
                    JumpToItemCommandExecuted(item);
                }
            }
        }
    }
}
