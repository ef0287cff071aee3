/*
 * Manages a function's parameter list on top of the edit-a-copy workflow of
 * EditableCollectionViewModelBase. Adding creates an unsaved parameter with a generated name as
 * EditingItem. Saving validates the name, then either appends the parameter or copies the edited
 * fields onto the flagged original, moves optional parameters toward the end and raises
 * FunctionParametersChanged. Removing one or all parameters raises the same event. Adding and
 * removing are disabled while the workspace runs, while an edit is open, or after SetAsReadOnly.
 */
using System;
using System.Linq;
using AutoMate.TaskBuilder.Commands;
using AutoMate.Utilities.v11;
using AutoMate.Resources.TaskBuilder;

namespace AutoMate.TaskBuilder.ViewModels
{
    public class FunctionParameterCollectionViewModel : EditableCollectionViewModelBase
    {
        public FunctionParameterCollectionViewModel() : base()
        {
            IsReadOnly = false;
        }

        #region Public Methods
        /// <summary>
        /// Finds the highest number suffixed to the base name among existing names and returns one
        /// more. For example, with base name B and names B1, B3 and Bx, the suffixes 1 and 3 parse,
        /// numberMax ends at 4 and the result is B4; with no numbered match it is B1.
        /// </summary>
        public string GetTempParameterName()
        {
            int numberMax = 1;
            string baseName = R.NewFunctionParameter;

            foreach (FunctionParameterViewModel parameter in Items)
            {
                if (parameter.Name.StartsWith(baseName))
                {
                    int number;
                    if (int.TryParse(parameter.Name.Substring(baseName.Length), out number))
                    {
                        if (number >= numberMax)
                            numberMax = (number + 1);
                    }
                }
            }

            return string.Concat(baseName, numberMax);
        }
        #endregion

        #region Override Methods
        protected override bool AddItemCommandCanExecute(object parameter)
        {
            try
            {
                return App.Instance.MainWorkSpace != null &&
                    !App.Instance.MainWorkSpace.IsRunningState() &&
                    !this.IsEditing &&
                    !this.IsReadOnly;
            }
            catch
            {
                return false;
            }
        }
        protected override void AddItemCommandExecuted(object parameter)
        {
            // The new parameter is not put in Items yet. SaveEditingItem adds it because no list
            // item is flagged as editing, and cancelling simply discards it.
            FunctionParameterViewModel parameterEdit = new FunctionParameterViewModel() { Name = GetTempParameterName() };
            this.EditingItem = parameterEdit;
        }
        protected override bool RemoveItemCommandCanExecute(object parameter)
        {
            try
            {
                return !App.Instance.MainWorkSpace.IsRunningState() && !this.IsEditing && !this.IsReadOnly && this.SelectedItem != null;
            }
            catch
            {
                return false;
            }
        }
        protected override void RemoveItemCommandExecuted(object parameter)
        {
            this.Items.Remove(this.SelectedItem);
            this.SelectedItem = null;
            RaiseFunctionParametersChanged();
        }
        protected override void RemoveAllCommandExecuted(object parameter)
        {
            // Every parameter is removed and listeners are told the list changed.
            Items.Clear();

            RaiseFunctionParametersChanged();

            this.SelectedItem = null;
        }

        protected override bool RemoveAllCommandCanExecute(object parameter)
        {
            try
            {
                return !App.Instance.MainWorkSpace.IsRunningState() &&
                    !this.IsEditing &&
                    !this.IsReadOnly &&
                    this.Items.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        protected override CollectionItemViewModelBase GetSelectedItemClone()
        {
            return ((FunctionParameterViewModel)this.SelectedItem).Clone();
        }
        protected override void SaveEditingItem()
        {
            // A flagged original marks this as an edit of an existing parameter rather than a new
            // one; the list receives a clone of EditingItem, not EditingItem itself.
            FunctionParameterViewModel parameter = (Items.FirstOrDefault(p => p.IsEditing)) as FunctionParameterViewModel;
            FunctionParameterViewModel parameterEdit = ((FunctionParameterViewModel)EditingItem).Clone();

            if (parameter == null)
            {
                parameter = parameterEdit;
                Items.Add(parameter);
            }
            else
            {
                // The original keeps its position in the list; only these five fields are copied
                // from the edit.
                parameter.Name = parameterEdit.Name;
                parameter.AMType = parameterEdit.AMType;
                parameter.IsOptional = parameterEdit.IsOptional;
                parameter.DefaultValue = parameterEdit.DefaultValue;
                parameter.Description = parameterEdit.Description;

                parameter.IsEditing = false;
            }

            // Ordering is settled before scrolling, so the view scrolls to the parameter's final
            // position. Clearing EditingItem afterwards also turns IsEditing off, which re-enables
            // the add and remove commands.
            VerifyOptionalParameterAtEnd();
            ScrollToItem(parameter);
            this.EditingItem = null;
            RaiseFunctionParametersChanged();
        }

        private void VerifyOptionalParameterAtEnd()
        {
            System.Collections.Generic.List<FunctionParameterViewModel> optionalParameters = new System.Collections.Generic.List<FunctionParameterViewModel>(Items.Where(p => ((FunctionParameterViewModel)p).IsOptional).Cast<FunctionParameterViewModel>());
            // The target is the first slot of a trailing block sized to the number of optional
            // parameters. For example, in A (optional), B, C the count is 3 with one optional, so
            // the target is 2 and A moves from 0 to 2, giving B, C, A. Items already at or past
            // the target stay in place.
            int index = Items.Count - (optionalParameters.Count());

            foreach (FunctionParameterViewModel parameter in optionalParameters)
            {
                int oldIndex = Items.IndexOf(parameter);
                if (oldIndex < index)
                {
                    Items.Move(oldIndex, index);
                }
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which marks the edited copy's name
        /// invalid and sets its message: a blank name, then a name rejected by IsValidVariableName,
        /// then a name already used by another parameter.
        /// </summary>
        protected override bool Validate()
        {
            FunctionParameterViewModel param = EditingItem as FunctionParameterViewModel;

            if (string.IsNullOrWhiteSpace(param.Name))
            {
                param.IsNameInvalid = true;
                param.ValidationErrorMessage = R.ValidationProvideNonEmptyName;
                return false;
            }
            else if (!param.Name.IsValidVariableName(false))
            {
                param.IsNameInvalid = true;
                param.ValidationErrorMessage = R.ValidationProvideValidName;
                return false;
            }
            else
            {
                // The list still holds the original of an edited parameter, flagged as editing;
                // it is skipped, and every other name is compared, ignoring case.
                foreach (FunctionParameterViewModel item in Items)
                {
                    if (!item.IsEditing &&//don't check itself
                        param.Name.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        param.IsNameInvalid = true;
                        param.ValidationErrorMessage = R.ValidationExistingName;
                        return false;
                    }
                }
            }

            return true;
        }
        #endregion

        #region Commands
        /// <summary>
        /// Nothing in this class sets IsReadOnly back to false after this.
        /// </summary>
        public void SetAsReadOnly()
        {
            IsReadOnly = true;
        }
        #endregion

        #region Events
        public delegate void FunctionParametersChangedDelegate();
        public event FunctionParametersChangedDelegate FunctionParametersChanged;

        protected void RaiseFunctionParametersChanged()
        {
            if (FunctionParametersChanged != null)
                FunctionParametersChanged();
        }
        #endregion
    }
}
