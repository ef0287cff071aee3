using System;
using System.Data;
using System.Linq;
using AutoMate.Plugins.Dissection;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.VariableEngine;
using System.Collections.Generic;
using System.Windows.Data;
using AutoMate.Utilities.v11;
using AutoMate.Resources.TaskBuilder;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using AutoMate.Resources.Plugins;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// View model for the variables list; every item is treated as an IVariableModel, so items of
    /// any other type would fail the casts below.
    /// </summary>
    public class VariableCollectionViewModel : FunctionCollectionViewModel
    {
        /// <summary>
        /// -1 means no column is waiting to be resized.
        /// </summary>
        private int m_AutoResizedColumn = -1; // index of column in DataGrid that must be resize to fit contents/headers

        #region Constructor
        public VariableCollectionViewModel() : base()
        {
        }
        #endregion

        #region Public Properties
        public int AutoResizedColumn
        {
            get { return m_AutoResizedColumn; }
            set
            {
                if (m_AutoResizedColumn != value)
                {
                    m_AutoResizedColumn = value;
                    RaisePropertyChanged("AutoResizedColumn");
                }
            }
        }

        /// <summary>
        /// Gets collection view for sorting, filtering and grouping variable collection items
        /// </summary>
        public ICollectionView VariablesView
        {
            get { return CollectionViewSource.GetDefaultView(this.Items); }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Both sort and group descriptions are cleared first, so switching orders never stacks the
        /// previous order's criteria on top of the new one.
        /// </summary>
        internal void ApplySortOrder()
        {
            VariablesView.SortDescriptions.Clear();
            VariablesView.GroupDescriptions.Clear();

            switch (AutoMate.TaskBuilder.Preferences.VariablesSortBy)
            {
                // Both name orders group by AncestorName, and only the group order changes; names
                // inside a group stay ascending either way.
                case VariablesSortOrder.Ascending:
                    VariablesView.GroupDescriptions.Add(new PropertyGroupDescription("AncestorName"));
                    VariablesView.SortDescriptions.Add(new SortDescription("AncestorName", ListSortDirection.Ascending));
                    VariablesView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    break;
                case VariablesSortOrder.Descending:
                    VariablesView.GroupDescriptions.Add(new PropertyGroupDescription("AncestorName"));
                    VariablesView.SortDescriptions.Add(new SortDescription("AncestorName", ListSortDirection.Descending));
                    VariablesView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    break;
                // Any other preference falls back to declaration order, grouped by
                // DatasetNameOrder and sorted by step, declaration, type, dataset and then column.
                default:
                    VariablesView.GroupDescriptions.Add(new PropertyGroupDescription("DatasetNameOrder"));
                    VariablesView.SortDescriptions.Add(new SortDescription("StepNumber", ListSortDirection.Ascending));
                    VariablesView.SortDescriptions.Add(new SortDescription("DeclarationOrder", ListSortDirection.Ascending));
                    VariablesView.SortDescriptions.Add(new SortDescription("AMType", ListSortDirection.Ascending));
                    VariablesView.SortDescriptions.Add(new SortDescription("DatasetNameOrder", ListSortDirection.Ascending));
                    VariablesView.SortDescriptions.Add(new SortDescription("DatasetColumnOrder", ListSortDirection.Ascending));
                    break;
            }

            // Refresh re-sorts the items already in the view, not just items added afterwards.
            VariablesView.Refresh();
        }

        /// <summary>
        /// Clears all nested items from other Collections that are being tracked with Items collection
        /// </summary>
        public void ClearAllChildItems()
        {
            // Collected into a separate list before anything is changed, so the Items enumeration
            // is not walked while expansion state is being altered.
            List<CollectionItemViewModelBase> expandedItems = new List<CollectionItemViewModelBase>(); //get expanded variables
            foreach (CollectionItemViewModelBase basis in Items)
            {
                if (((IVariableModel)basis).IsExpanded)
                    expandedItems.Add(basis);
            }

            //set expanded items to collapse in order to not change display in pb
            expandedItems.All(i =>
            {
                ((IVariableModel)i).IsExpanded = false;
                return true;
            });

            //clear all childrens
            Items.All(i =>
            {
                ((IVariableModel)i).Children.Clear();
                return true;
            });
        }

        /// <summary>
        /// Clears children from a MultiDimensionalVariable (Array, Dataset, Object)
        /// </summary>
        /// <param name="variable"></param>
        public void ClearVariableChildItems(IVariableModel variable)
        {
            // A null variable is ignored. It is collapsed and refreshed before its children are
            // cleared.
            if (variable != null)
            {
                variable.IsExpanded = false;
                variable.Refresh();
                variable.Children.Clear();
            }
        }

        /// <summary>
        /// Refresh display of current values
        /// </summary>
        public void RefreshInitialValueShowing()
        {
            foreach (var item in Items)
            {
                ((IVariableModel)item).Refresh();
            }
        }

        /// <summary>
        /// Automatically resizes column the the width of its largest value.
        /// </summary>
        /// <param name="index"></param>
        public void AutoResizeColumnAtIndex(int index)
        {
            // Setting the index and then resetting it to -1 raises two change notifications, so a
            // binding sees the index once, and asking again for the same column still triggers a
            // resize.
            AutoResizedColumn = index;
            AutoResizedColumn = -1;
        }

        /// <summary>
        /// True only for variables declared by an explicit create step; variables that arise any
        /// other way are excluded.
        /// </summary>
        private bool IsExplicitVariableCreationStep(CollectionItemViewModelBase variable)
        {
            if (variable is VariableViewModel)
            {
                switch (((VariableViewModel)variable).Step.StepType)
                {
                    case StepType.CreateVariable:
                    case StepType.CreateArray:
                    case StepType.CreateObject:
                    case StepType.CreateDataset:
                    case StepType.CreateJsonObject:
                        return true;
                    default:
                        return false;
                }
            }

            return false;
        }
        #endregion

        #region Override Properties

        /// <summary>
        /// Task variables cannot be removed one at a time, and nothing can be removed while a task
        /// is running. If the running-state check throws, the command is simply disabled.
        /// </summary>
        protected override bool RemoveItemCommandCanExecute(object parameter)
        {
            try
            {
                return !App.Instance.MainWorkSpace.IsRunningState() && (this.SelectedItem != null) && !(this.SelectedItem is TaskVariableViewModel);
            }
            catch
            {
                return false;
            }
        }

        protected override void RemoveAllCommandExecuted(object parameter)
        {
            // With "Locals", the dialog's third answer chooses scope: true removes every local
            // VariableViewModel, false removes only those from explicit create steps, and null
            // (cancel) removes nothing.
            if (parameter != null && parameter.ToString() == "Locals")
            {
                bool? result = CustomDialogHelper.DeleteVariables(R.DialogDeleteLocalVariablesTitle, R.DialogDeleteLocalVariablesMessage, R.DialogDeleteLocalVariablesIncludeMessage);
                if (result != null)
                {
                    if (result == true)
                        base.RaiseRemoveItems(this.Items.Where(v => v is VariableViewModel).ToList());
                    else
                        base.RaiseRemoveItems(this.Items.Where(v => IsExplicitVariableCreationStep(v)).ToList());
                }
            }
            else // Remove All Variables
            {
                // Without "Locals", any non-null answer removes every item, task variables
                // included.
                bool? result = CustomDialogHelper.DeleteVariables(R.DialogDeleteVariablesTitle, R.DialogDeleteVariablesMessage, null);
                if (result != null)
                    base.RaiseRemoveItems(this.Items.ToList());
            }
        }

        protected override bool RemoveAllCommandCanExecute(object parameter)
        {
            if (!App.Instance.MainWorkSpace.IsRunningState())
            {
                if (parameter != null && parameter.ToString() == "Locals")
                {
                    // "Locals" is enabled only when at least one item is not a task variable.
                    return Items.Count(v => !(v is TaskVariableViewModel)) > 0;
                }
                return Items.Count > 0;
            }
            return false;
        }
        #endregion

        #region Commands
        private RelayCommand m_CopyNameCommand;

        /// <summary>
        /// Gets the command to copies seleceted variable name to Clipboard
        /// </summary>
        public ICommand CopyNameCommand
        {
            get
            {
                if (m_CopyNameCommand == null)
                {
                    m_CopyNameCommand = new RelayCommand(param => this.CopyNameCommandExecuted(param), param => this.SelectedItem is IVariableModel);
                }

                return m_CopyNameCommand;
            }
        }

        /// <summary>
        /// Executes the CopyNameCommand
        /// </summary>
        /// <param name="parameter">object param passed to the Execute method</param>
        protected void CopyNameCommandExecuted(object parameter)
        {
            // Assumes SelectedItem is set; the can-execute guard disables this command otherwise.
            Clipboard.SetText(((IVariableModel)SelectedItem).Name);
        }

        private RelayCommand m_CopyValueCommand;
        /// <summary>
        /// Gets the command to copy selected variable value to Clipboard
        /// </summary>
        public ICommand CopyValueCommand
        {
            get
            {
                // An empty or whitespace current value disables copying, but the full value is
                // taken from GetEntireCurrentValue, not from CurrentValue.
                return m_CopyValueCommand ?? (m_CopyValueCommand = new RelayCommand(param => this.CopyValueCommandExecuted(param), param => this.CopyValueCommandCanExecute(param)));
            }
        }

        /// <summary>
        /// Executes the CopyValueCommand
        /// </summary>
        /// <param name="parameter">object param passed to the Execute method</param>
        protected void CopyValueCommandExecuted(object parameter)
        {
            Clipboard.SetText(((IVariableModel)SelectedItem).GetEntireCurrentValue());
        }

        /// <summary>
        /// Returns Boolean determining whether CopyValueCommand can be executed
        /// </summary>
        /// <param name="param">object param passed to the CanExecute method></param>
        protected bool CopyValueCommandCanExecute(object parameter)
        {
            try
            {
                // A failing cast or a null selection yields false instead of an exception.
                return SelectedItems.Count == 1 && !string.IsNullOrWhiteSpace(((IVariableModel)SelectedItem).CurrentValue);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Double-click opens the properties of the item, not an inline edit, and does nothing
        /// while a task is running.
        /// </summary>
        public override void HandleItemDoubleClick(CollectionItemViewModelBase item)
        {
            if (item != null && !App.Instance.MainWorkSpace.IsRunningState())
            {
                base.RaiseShowItemProperties(item);
            }
        }

        private RelayCommand m_SortItemsCommand;
        /// <summary>
        /// Gets the command to sort items uniformly
        /// </summary>
        public ICommand SortItemsCommand
        {
            get
            {
                if (m_SortItemsCommand == null)
                    m_SortItemsCommand = new RelayCommand(param => this.SortItemsCommandExecuted(param));

                return m_SortItemsCommand;
            }
        }
        protected void SortItemsCommandExecuted(object parameter)
        {
            ApplySortOrder();
        }

        private RelayCommand m_InspectItemCommand;
        /// <summary>
        /// Gets the comand to open Indispector window with seleceted item as value
        /// </summary>
        public ICommand InspectItemCommand
        {
            get
            {
                if (m_InspectItemCommand == null)
                    m_InspectItemCommand = new RelayCommand(param => this.InspectItemCommandExecuted(param), param => InspectItemCommandCanExecute(param));
                return m_InspectItemCommand;
            }
        }

        /// <summary>
        /// Executes InspectItemCommand
        /// </summary>
        /// <param name="parameter">object param passed to the Execute method</param>
        protected void InspectItemCommandExecuted(object parameter)
        {
            // Collapsed before the inspect window opens, so the grid does not keep showing
            // expanded children for the variable being inspected.
            Invoke(() =>
            {
                var variable = (SelectedItem as IVariableModel);
                if (variable != null)
                {
                    variable.IsExpanded = false;
                    CustomDialogHelper.ShowInspectWindow(
                        App.Instance.MainWorkSpace.SelectedTask,
                        variable,
                        Application.Current.MainWindow);
                }
            });
        }

        /// <summary>
        /// Returns Boolean determining whether InspectItemCommand can be executed
        /// </summary>
        /// <param name="param">object param passed to the CanExecute method></param>
        protected bool InspectItemCommandCanExecute(object parameter)
        {
            return SelectedItems.Count == 1;
        }

        private RelayCommand m_AddToWatchListCommand;
        /// <summary>
        /// Gets the command to add seleceted variable to watch list
        /// </summary>
        public ICommand AddToWatchListCommand
        {
            get
            {
                if (m_AddToWatchListCommand == null)
                    m_AddToWatchListCommand = new RelayCommand(param => this.AddToWatchListCommandExecuted(param), param => AddToWatchListCommandCanExecute(param));
                return m_AddToWatchListCommand;
            }
        }

        /// <summary>
        /// Executes AddToWatchListCommand
        /// </summary>
        /// <param name="parameter">object param passed to the Execute method</param>
        protected void AddToWatchListCommandExecuted(object parameter)
        {
            // The name is read before Invoke, so the item selected at the time of the command is
            // used even if the selection changes before the delegate runs.
            var name = ((IVariableModel)SelectedItem).Name;
            Invoke(() =>
            {
                App.Instance.MainWorkSpace.SelectedTask.WatchCollection.AddItemCommand.Execute(name);

            });
        }

        /// <summary>
        /// Returns Boolean determining whether AddToWatchListCommand can be executed
        /// </summary>
        /// <param name="param">object param passed to the CanExecute method></param>
        protected bool AddToWatchListCommandCanExecute(object parameter)
        {
            try
            {
                return SelectedItems.Count == 1;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
