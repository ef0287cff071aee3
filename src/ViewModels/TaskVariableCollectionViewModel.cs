/*
 * Manages the editable list of task variables. It adds, edits, removes and validates
 * TaskVariableViewModel rows in Items and keeps each row's DeclarationOrder equal to its position.
 * After each add, edit or removal it raises TaskVariablesChanged. An add puts a new Text variable
 * with a generated name into EditingItem. SaveEditingItem then either appends a copy of it or
 * copies its fields onto the row currently in edit mode. Validate checks the name and the dataset
 * sizes. Selection comes from each row's panel flag, sorting acts on the default collection view,
 * and step actions raise events carrying the selected item's Step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using AutoMate.TaskBuilder.Commands;
using AutoMate.Tasks;

namespace AutoMate.TaskBuilder.ViewModels
{
    public class TaskVariableCollectionViewModel : EditableCollectionViewModelBase
    {
        public TaskVariableCollectionViewModel()
            : base()
        {
            // Variables in this panel can be edited.
            IsReadOnly = false;
        }

        #region Properties

        public System.ComponentModel.ICollectionView VariablesView
        {
            // GetDefaultView returns the shared default view of Items. Sorting applied to it
            // therefore affects every binding that uses that default view.
            get { return System.Windows.Data.CollectionViewSource.GetDefaultView(Items); }
        }

        public override List<CollectionItemViewModelBase> SelectedItems
        {
            get
            {
                // Selection comes from each row's IsSelectedInTaskVariablePanel flag, not from any
                // other selection state. The list is rebuilt on every read.
                return Items.Where(i => (i as TaskVariableViewModel).IsSelectedInTaskVariablePanel == true).ToList();
            }
        }

        #endregion

        internal void ApplySortOrder()
        {
            // Sort descriptions are cleared first so repeated calls do not stack. A preference
            // other than Ascending or Descending leaves the view in Items order.
            VariablesView.SortDescriptions.Clear();

            switch (Preferences.TaskVariablesSort)
            {
                case VariablesSortOrder.Ascending:
                    VariablesView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    break;
                case VariablesSortOrder.Descending:
                    VariablesView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Descending));
                    break;
                default:
                    break;
            }

            // Refresh re-sorts the view with the descriptions just set.
            VariablesView.Refresh();
        }

        #region GetTempVariableName

        /// <summary>
        /// Will return the variable name "NewTaskVariablen" where n is a whole number with the smallest numerical value
        /// that results in a unique name - unique compared to what's in the collection.
        /// </summary>
        public string GetTempVariableName()
        {
            // Only names that are the prefix followed by an integer count toward the result. For
            // example, with the names prefix1, prefix3 and prefixA, max becomes 2 and then 4,
            // prefixA is skipped, and the result is prefix4. With no matching names the result is
            // prefix1. The bare prefix fails TryParse and is ignored.
            int max = 1;
            string namePrefix = AutoMate.Resources.TaskBuilder.R.NewTaskVariable;

            foreach (TaskVariableViewModel item in Items)
            {
                if (item.Name.StartsWith(namePrefix))
                {
                    int nameEnd;

                    if (int.TryParse(item.Name.Substring(namePrefix.Length), out nameEnd))
                    {
                        if (nameEnd >= max)
                            max = nameEnd + 1;
                    }
                }
            }

            return namePrefix + max;
        }

        #endregion

        public void ClearChildItems()
        {
            // All is used only as a loop. The lambda returns true, so every item is visited,
            // collapsed, and has its children cleared.
            Items.All(i =>
            {
                var itemVM = (IVariableModel)i;
                itemVM.IsExpanded = false;
                itemVM.Children.Clear();
                return true;
            });
        }

        #region Overrides

        protected override void AddItemCommandExecuted(object parameter)
        {
            string tempName = GetTempVariableName();
            // The new public Text variable lives only in EditingItem. It is not added to Items
            // until it is saved.
            EditingItem = TaskVariableViewModel.FromVariable(new Variable { Name = tempName, Accessibility = AccessLevel.Public, Type = AMVariableType.Text });
        }

        protected override void RemoveItemCommandExecuted(object parameter)
        {
            // SelectedItems builds a new list, so RemoveRange is not enumerating the collection it
            // removes from.
            Items.RemoveRange(SelectedItems);
            SelectedItem = null;

            // We need to reset the declaration orders for all remaining task variables.
            foreach (var item in Items)
            {
                var vm = item as TaskVariableViewModel;
                vm.DeclarationOrder = Items.IndexOf(vm);
            }
            // Listeners are told about the removal only after the orders have been renumbered.
            RaiseTaskVariablesChanged();
        }

        protected override void RemoveAllCommandExecuted(object parameter)
        {
            // Removed one by one, so TaskViewModel sees each removal and takes the variable out of
            // the current function's Variables panel (a Clear would raise only a Reset).
            Items.RemoveRange(Items);
            SelectedItem = null;
            // Unlike a single removal, no renumbering is needed, because no rows remain.
            RaiseTaskVariablesChanged();
        }

        protected override CollectionItemViewModelBase GetSelectedItemClone()
        {
            // A clone is edited, so the listed row is unchanged until SaveEditingItem copies the
            // values back.
            return (SelectedItem as TaskVariableViewModel).Clone();
        }

        protected override void SaveEditingItem()
        {
            // A row already in edit mode means an existing variable is being edited. When no row
            // is in edit mode, the save is an add.
            var editingExistingItem = (CollectionItemViewModelBase)Items.FirstOrDefault(p => p.IsEditing == true);
            // A clone is stored or copied, so Items never holds the EditingItem instance itself.
            TaskVariableViewModel theItem = ((TaskVariableViewModel)EditingItem).Clone();
            
            if (editingExistingItem == null)
            {
                // The new row goes at the end. With 3 existing rows its order is 3.
                theItem.DeclarationOrder = Items.Count;
                // Sizes beyond the chosen dimension are dropped. Index 0 clears Y and Z, and index
                // 1 clears Z. Null goes through the setters and is stored as 0.
                if (theItem.AMType == AMVariableType.Dataset)
                {
                    if (theItem.SelectedDimensionIndex < 2)
                        theItem.ZSize = null;
                    if (theItem.SelectedDimensionIndex < 1)
                        theItem.YSize = null;
                }
                Items.Add(theItem);
                ScrollToItem(theItem);
            }
            else
            {
                var itemToEdit = (TaskVariableViewModel)editingExistingItem;
                // Fields are copied onto the existing instance, so the row keeps its identity and
                // its place in Items. Name is assigned before AMType, so the Name setter's type
                // check sees the row's previous type.
                itemToEdit.Name = theItem.Name;
                itemToEdit.SelectedDimensionIndex = theItem.SelectedDimensionIndex;
                itemToEdit.Description = theItem.Description;
                itemToEdit.Accessibility = theItem.Accessibility;
                itemToEdit.AMType = theItem.AMType;
                itemToEdit.TextType = theItem.TextType;
                
                // Text keeps its initial value and has no sizes. Dataset keeps X, plus Y and Z up
                // to its dimension, and has no initial value. Every other type keeps neither.
                if (itemToEdit.AMType == AMVariableType.Text)
                {
                    itemToEdit.InitialValue = theItem.InitialValue;
                    itemToEdit.XSize = null;
                    itemToEdit.YSize = null;
                    itemToEdit.ZSize = null;
                }
                else if (itemToEdit.AMType == AMVariableType.Dataset)
                {
                    itemToEdit.XSize = theItem.XSize;
                    if (theItem.SelectedDimensionIndex > 0)
                        itemToEdit.YSize = theItem.YSize;
                    else
                        itemToEdit.YSize = null;
                    if (theItem.SelectedDimensionIndex > 1)
                        itemToEdit.ZSize = theItem.ZSize;
                    else
                        itemToEdit.ZSize = null;
                    itemToEdit.InitialValue = null;
                }
                else
                {
                    itemToEdit.InitialValue = null;
                    itemToEdit.XSize = null;
                    itemToEdit.YSize = null;
                    itemToEdit.ZSize = null;
                }


                // The row leaves edit mode only after all values have been copied.
                itemToEdit.IsEditing = false;
                ScrollToItem(itemToEdit);
            }
            // EditingItem is cleared before listeners are told, so they do not see a save still in
            // progress.
            EditingItem = null;
            RaiseTaskVariablesChanged();
        }

        protected override bool Validate()
        {
            var taskVariable = EditingItem as TaskVariableViewModel;
            // The checks run in this order: empty name, invalid name, duplicate name, then dataset
            // sizes. The first failure sets its field flag and message and returns false. Passing
            // checks do not reset flags set earlier.
            if (string.IsNullOrWhiteSpace(taskVariable.Name))
            {
                taskVariable.IsNameInvalid = true;
                taskVariable.ValidationErrorMessage = AutoMate.Resources.TaskBuilder.R.ValidationProvideNonEmptyName;
                return false;
            }
            
            if (!AutoMate.Utilities.v11.StringManager.IsValidVariableName(taskVariable.Name, false)) 
            {
                taskVariable.IsNameInvalid = true;
                taskVariable.ValidationErrorMessage = AutoMate.Resources.TaskBuilder.R.ValidationProvideValidName;
                return false;
            }
            
            // The item being edited is left out of the duplicate check, so keeping a
            // variable's own name is not rejected.
            foreach (TaskVariableViewModel tvVM in Items)
            {
                if (tvVM.IsEditing == true)
                    continue;
                // The comparison ignores case, so a name that differs from an existing one only in
                // letter case is rejected.
                if (taskVariable.Name.Equals(tvVM.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    taskVariable.IsNameInvalid = true;
                    taskVariable.ValidationErrorMessage = AutoMate.Resources.TaskBuilder.R.ValidationExistingName;
                    return false;
                }
            }

            // Dataset verification
            // If the dataset is being defined, fail validation if the size(s) is 0
            if (taskVariable.AMType == AMVariableType.Dataset)
            {
                // The raw integer sizes are read here. A blank size field is stored as 0 and so
                // fails the check. Dimension index 0 checks X only, 1 checks X and Y, and 2 checks
                // all three.
                if (taskVariable.TaskVariable.XSize < 1)
                {
                    taskVariable.IsXSizeInvalid = true;
                    taskVariable.ValidationErrorMessage = AutoMate.Resources.TaskBuilder.R.ValidationProvideGreaterThanZeroFirst;
                    return false;
                }
                if (taskVariable.SelectedDimensionIndex > 0)
                {
                    if (taskVariable.TaskVariable.YSize < 1)
                    {
                        taskVariable.IsYSizeInvalid = true;
                        taskVariable.ValidationErrorMessage = AutoMate.Resources.TaskBuilder.R.ValidationProvideGreaterThanZeroSecond;
                        return false;
                    }
                }
                if (taskVariable.SelectedDimensionIndex > 1)
                {
                    if (taskVariable.TaskVariable.ZSize < 1)
                    {
                        taskVariable.IsZSizeInvalid = true;
                        taskVariable.ValidationErrorMessage = AutoMate.Resources.TaskBuilder.R.ValidationProvideGreaterThanZeroThird;
                        return false;
                    }
                }
            }

            return true;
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

        protected void ShowItemPropertiesCommandExecuted(object parameter)
        {
            // Listeners receive the step of the selected variable, not the row itself.
            RaiseShowItemProperties(SelectedItem.Step);
        }

        protected bool ShowItemPropertiesCommandCanExecute(object parameter)
        {
            try
            {
                return !App.Instance.MainWorkSpace.IsRunningState() && SelectedItems.Count == 1;
            }
            catch
            {
                return false;
            }
        }

        public delegate void ShowItemPropertiesDelegate(StepModelBase step);
        public event ShowItemPropertiesDelegate ShowItemProperties;
        protected void RaiseShowItemProperties(StepModelBase step)
        {
            if (ShowItemProperties != null)
                ShowItemProperties(step);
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
            // The parameter is ignored. The jump always targets the step of SelectedItem.
            RaiseJumpToItemStep(SelectedItem.Step);
        }

        protected bool JumpToItemCommandCanExecute(object parameter)
        {
            try
            {
                // Exactly one selected row is required. Unlike the properties command, this
                // command does not check the running state.
                return SelectedItems.Count == 1;
            }
            catch
            {
                return false;
            }
        }

        public delegate void JumpToItemStepDelegate(StepModelBase step);
        public event JumpToItemStepDelegate JumpToItemStep;
        protected void RaiseJumpToItemStep(StepModelBase step)
        {
            if (JumpToItemStep != null)
                JumpToItemStep(step);
        }

        #endregion

        #region RemoveItemsCommand

        public delegate void RemoveItemDelegate(List<StepModelBase> steps);
        public event RemoveItemDelegate RemoveItems;
        /// <summary>
        /// Listeners receive the steps to remove as a list.
        /// </summary>
        protected void RaiseRemoveItems(List<StepModelBase> steps)
        {
            if (RemoveItems != null)
                RemoveItems(steps);
        }

        #endregion

        #region SortItemsCommand

        private RelayCommand m_SortItemsCommand;

        public ICommand SortItemsCommand
        {
            get 
            {
                if (m_SortItemsCommand == null)
                {
                    // No can-execute delegate is passed, so sorting is always available.
                    m_SortItemsCommand = new RelayCommand(
                        param => SortItemsCommandExecuted(param)
                        );
                }
                return m_SortItemsCommand;
            }
        }

        protected void SortItemsCommandExecuted(object parameter)
        {
            // Sorting re-reads the saved preference each time, so it follows any change to that
            // preference.
            ApplySortOrder();
        }

        #endregion

        #region TaskVariablesChanged

        public delegate void TaskVariablesChangedDelegate();
        public event TaskVariablesChangedDelegate TaskVariablesChanged;
        protected void RaiseTaskVariablesChanged()
        {
            // The event carries no data. Listeners must re-read Items to see what changed.
            if (TaskVariablesChanged != null)
                TaskVariablesChanged();
        }

        #endregion

    }
}
