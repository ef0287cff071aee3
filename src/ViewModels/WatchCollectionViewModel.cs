/*
 * Backs a watch pane in which Expression holds the text the user is entering and the add command
 * passes that text to RaiseAddItem. Each command enables itself from the state it acts on: add and
 * clear need a non-blank expression, remove needs a selection, remove-all needs items, and save-as
 * needs exactly one selected item. The expression builder dialog can replace the expression, with
 * percent signs stripped from its ends.
 */
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.HelpersUI;
using System;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.ViewModels
{
    public class WatchCollectionViewModel : TaskCollectionViewModel
    {
        public WatchCollectionViewModel()
        {
        }

        public string Expression
        {
            get { return m_Expression; }
            set
            {
                // Notifies only when the value actually changes.
                if (m_Expression != value)
                {
                    m_Expression = value;
                    RaisePropertyChanged("Expression");
                }
            }
        }

        #region Commands

        private string m_Expression;

        public ICommand LaunchExpressionBuilderCommand
        {
            get
            {
                if (m_LaunchExpressionBuilderCommand == null)
                {
                    m_LaunchExpressionBuilderCommand = new RelayCommand((param) => this.LaunchExpressionBuilderCommandExecuted(param));
                }

                return m_LaunchExpressionBuilderCommand;
            }
        }

        /// <summary>
        /// The current expression is passed in as the builder's starting text. A null or empty
        /// result leaves Expression unchanged.
        /// </summary>
        protected void LaunchExpressionBuilderCommandExecuted(object parameter)
        {
            var result = CustomDialogHelper.LaunchExpressionBuilder(this.Expression, false);

            if (!string.IsNullOrEmpty(result))
            {
                // Trims only leading and trailing '%'. For example, "%Var1%" becomes "Var1", while
                // "a%b" is kept as it is.
                this.Expression = result.Trim(new char[] { '%' });                
            }
        }

        public ICommand ClearEntryCommand
        {
            get
            {
                if (m_ClearEntryCommand == null)
                {
                    m_ClearEntryCommand = new RelayCommand((param) => this.ClearEntryCommandExecuted(param),
                                                                (param) => this.ClearEntryCommandCanExecute(param));
                }

                return m_ClearEntryCommand;
            }
        }

        protected void ClearEntryCommandExecuted(object parameter)
        {
            // Sets an empty string rather than null; either way ClearEntryCommandCanExecute then
            // returns false.
            this.Expression = string.Empty;            
        }

        protected bool ClearEntryCommandCanExecute(object parameter)
        {
            //needs to not be empty/null to support for use in the UI
            return !String.IsNullOrWhiteSpace(m_Expression);
        }

        protected override bool RemoveItemCommandCanExecute(object parameter)
        {
            // Any exception while reading the selection leaves the command disabled instead of
            // propagating.
            try
            {
                return this.SelectedItems.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        protected override bool RemoveAllCommandCanExecute(object parameter)
        {
            try
            {
                return this.Items.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        protected virtual void AddItemCommandExecuted(object parameter)
        {
            // Passes m_Expression exactly as typed, including any surrounding spaces;
            // AddItemCommandCanExecute has already rejected blank text.
            RaiseAddItem(this.m_Expression);
        }

        protected override bool AddItemCommandCanExecute(object parameter)
        {
            //watch values need to be non-empty to be effective for wrapping
            //in the action class
            return !String.IsNullOrWhiteSpace(m_Expression);
        }

        protected override void SaveAsItemCommandExecuted(object parameter)
        {
            // Setting IsEditing to false and then to true guarantees listeners see a change to
            // true, even if the item was already editing.
            this.SelectedItem.IsEditing = false;
            this.SelectedItem.IsEditing = true;
        }

        protected override bool SaveAsItemCommandCanExecute(object parameter)
        {
            try
            {
                // Save-as works on SelectedItem, so it is enabled only when exactly one item is
                // selected.
                return this.SelectedItems.Count == 1;
            }
            catch
            {
                return false;
            }
        }

        private RelayCommand m_ClearEntryCommand;
        private RelayCommand m_LaunchExpressionBuilderCommand;

        #endregion Commands
    }
}
