/*
 * Provides an edit-a-copy workflow for list view models. A double-click flags the chosen item with
 * IsEditing and puts a clone, supplied by the derived class, into EditingItem for the user to
 * change. Save runs Validate and, if it passes, hands off to the derived SaveEditingItem. Cancel
 * clears the flag on the original and drops the clone. The per-item IsEditing flag and EditingItem
 * are the shared state that lets a derived class find the original again.
 */
using System.Linq;
using System.Windows.Input;
using AutoMate.TaskBuilder.Commands;

namespace AutoMate.TaskBuilder.ViewModels
{
    public abstract class EditableCollectionViewModelBase : CollectionViewModelBase
    {
        public EditableCollectionViewModelBase()
            : base()
        {

        }

        #region Public Properties
        public bool IsReadOnly { get; protected set; }

        private CollectionItemViewModelBase m_EditingItem;
        /// <summary>
        /// Setting this also announces IsEditing, because that property is computed from this field
        /// and has no setter of its own.
        /// </summary>
        public CollectionItemViewModelBase EditingItem
        {
            get { return m_EditingItem; }
            set
            {
                if (m_EditingItem != value)
                {
                    m_EditingItem = value;
                    RaisePropertyChanged("EditingItem");
                    RaisePropertyChanged("IsEditing");
                }
            }
        }

        public bool IsEditing
        {
            get { return (m_EditingItem != null); }
        }

        /// <summary>
        /// Public entry to the protected Validate, so callers outside the hierarchy can run the
        /// same checks the save command uses.
        /// </summary>
        public void RunValidation()
        {
            Validate();
        }

        /// <summary>
        /// Double-click editing is offered only when no edit is open, the list is writable and
        /// something is selected; any exception while checking counts as false.
        /// </summary>
        protected override bool DoubleClickItemCommandCanExecute(object parameter)
        {
            try
            {
                return !IsEditing && !this.IsReadOnly && this.SelectedItem != null;
            }
            catch
            {
                return false;
            }
        }

        public override void HandleItemDoubleClick(CollectionItemViewModelBase item)
        {
            // Nothing happens while the workspace is running. The original is flagged first so
            // cancel and save can find it in Items; the clone comes from the selected item through
            // the derived class.
            if(!App.Instance.MainWorkSpace.IsRunningState())
            {
                item.IsEditing = true;
                this.EditingItem = GetSelectedItemClone();
                this.EditingItem.IsEditing = true;
            }
        }
        #endregion

        #region Abstract Methods
        protected abstract CollectionItemViewModelBase GetSelectedItemClone();
        protected abstract void SaveEditingItem();
        #endregion

        #region Commands
        private RelayCommand m_CancelItemEditCommand;
        public ICommand CancelItemEditCommand
        {
            get
            {
                if (m_CancelItemEditCommand == null)
                {
                    m_CancelItemEditCommand = new RelayCommand(param => this.CancelItemEditCommandExecuted(param));
                }

                return m_CancelItemEditCommand;
            }
        }

        /// <summary>
        /// Executes the CancelItemEditCommand
        /// </summary>
        /// <param name="parameter">object param passed to the Execute method</param>
        private void CancelItemEditCommandExecuted(object parameter)
        {
            CollectionItemViewModelBase itemInEditOriginal = Items.FirstOrDefault(p => p.IsEditing);

            if (itemInEditOriginal != null)
            {
                itemInEditOriginal.IsEditing = false;
            }

            EditingItem = null;
        }

        private RelayCommand m_SaveItemEditCommandCommand;
        public ICommand SaveItemEditCommand
        {
            get
            {
                if (m_SaveItemEditCommandCommand == null)
                {
                    m_SaveItemEditCommandCommand = new RelayCommand(param => this.SaveItemEditCommandExecuted(param));
                }

                return m_SaveItemEditCommandCommand;
            }
        }

        /// <summary>
        /// Executes the SaveItemEditCommand
        /// </summary>
        /// <param name="parameter">object param passed to the Execute method</param>
        private void SaveItemEditCommandExecuted(object parameter)
        {
            // The base Validate always returns true, so without an override every save goes
            // straight to SaveEditingItem.
            if (Validate())
            {
                SaveEditingItem();
            }
        }
        #endregion

        #region Public Methods
        protected virtual bool Validate()
        {
            return true;
        }
        #endregion
    }
}
