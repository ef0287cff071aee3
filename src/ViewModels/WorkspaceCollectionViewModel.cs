using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.HelpersUI;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// Shows the workspace session history of tasks open/closed
    /// </summary>
    public class WorkspaceCollectionViewModel : CollectionViewModelBase
    {
        /// <summary>
        /// A collection of all of the workspace history in the task
        /// </summary>
        public WorkspaceCollectionViewModel()
        {
        }

        /// <summary>
        /// Items in workspace history cannot be removed, so both remove commands do nothing.
        /// </summary>
        protected override void RemoveItemCommandExecuted(object parameter)
        {
            //do nothing
        }

        protected override void RemoveAllCommandExecuted(object parameter)
        {
            //do nothing
        }

        public override void HandleItemDoubleClick(CollectionItemViewModelBase item)
        {
            if (JumpToItemCommandCanExecute(item))
            {
                JumpToItemCommandExecuted(item);
            }
        }

        #region Commands

        public ICommand JumpToItemCommand
        {
            get
            {
                if (m_JumpToItemCommand == null)
                {
                    m_JumpToItemCommand = new RelayCommand((param) => this.JumpToItemCommandExecuted(param),
                                                               (param) => this.JumpToItemCommandCanExecute(param));
                }

                return m_JumpToItemCommand;
            }
        }

        protected void JumpToItemCommandExecuted(object parameter)
        {
            RaiseJumpToItem(parameter as CollectionItemViewModelBase);
        }

        /// <summary>
        /// Items that are not CallStackViewModel instances, null, or text-only entries all return
        /// false; the failed cast is swallowed.
        /// </summary>
        protected bool JumpToItemCommandCanExecute(object parameter)
        {
            bool result = false;

            try
            {
                //need to capture off of the item we're using to handle the double click rather than
                //rely upon being the first and only item - that way we can process it
                if (parameter != null)
                {
                    // Text-only entries have no task location to jump to.
                    result = !((CallStackViewModel)parameter).IsTextEntryOnly;
                }
            }
            catch
            {
            }

            return result;
        }


        private RelayCommand m_JumpToItemCommand;

        #endregion Commands
    }
}
