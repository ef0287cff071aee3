/*
 * Backs a window that shows the current value of one variable from a running task. The constructor
 * decides what is listed. Integer, Date, CsvFile and Boolean variables are shown as a single item.
 * Data sets and arrays get their child variables rebuilt from the execution manager, and any other
 * type shows its existing children. Load then asks the execution manager to inspect the variable.
 * The commands copy the selected item's name or value, cancel the evaluation, or write the items
 * to a CSV file. The view writes SelectedItem, and the copy commands read it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.Tasks;
using R = AutoMate.Resources.TaskBuilder.R;

namespace AutoMate.TaskBuilder.ViewModels
{
    public class InspectWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds what the window lists; it is filled in the constructor and emptied only by
        /// ClearData.
        /// </summary>
        private readonly ObservableCollection<IVariableModel> m_Items = new ObservableCollection<IVariableModel>();
        private IVariableModel m_Variable;
        private bool m_IsSingularItem = false;
        /// <summary>
        /// Starts true, so the window begins in its busy state until something sets IsBusy to
        /// false.
        /// </summary>
        private bool m_IsBusy = true;
        private string m_CurrentDatasetRow = string.Empty;
        private IVariableModel m_SelectedItem;
        private RelayCommand m_StopEvaluationCommand;
        private RelayCommand m_CopyNameCommand;
        private RelayCommand m_CopyValueCommand;
        private RelayCommand m_ExportTableCommand;

        public TaskViewModel Task { get; private set; }

        public IVariableModel Variable
        {
            get => m_Variable;
        }

        /// <summary>
        /// Write-only: the selection is stored for the copy commands, whose CanExecute checks
        /// depend on it being non-null.
        /// </summary>
        public IVariableModel SelectedItem
        {
            set
            {
                if (m_SelectedItem != value)
                {
                    m_SelectedItem = value;
                }
            }
        }

        public bool IsSingularItem
        {
            get => m_IsSingularItem;
        }

        public bool IsBusy
        {
            get => m_IsBusy;
            set
            {
                if (m_IsBusy != value)
                {
                    m_IsBusy = value;
                    this.RaisePropertyChanged(nameof(this.IsBusy));
                }
            }
        }

        public string CurrentDatasetRow
        {
            get => m_CurrentDatasetRow;
            set
            {
                if (m_CurrentDatasetRow != value)
                {
                    m_CurrentDatasetRow = value;
                    this.RaisePropertyChanged(nameof(this.CurrentDatasetRow));
                }
            }
        }

        public ObservableCollection<IVariableModel> Items
        {
            get => m_Items;
        }

        public InspectWindowViewModel(TaskViewModel task, IVariableModel variable)
        {
            m_Variable = variable;
            this.Task = task;

            if ((variable.AMType == AMVariableType.Integer) || (variable.AMType == AMVariableType.Date) || (variable.AMType == AMVariableType.CsvFile) || (variable.AMType == AMVariableType.Boolean))
            {
                m_IsSingularItem = true;
                m_Items.Add(variable);
            }
            else
            {
                if (variable.AMType == AMVariableType.DataSet)
                {
                    variable.IsExpanded = false;
                    ReEvaluateDatasetColumns();
                }
                else if (variable.AMType == AMVariableType.Array)
                {
                    // Existing children are dropped first because AddChildVariables only appends
                    // to Children.
                    variable.Children.Clear();
                    ReEvaluateArrayDimensions();
                }
                // For data sets and arrays these are the children just rebuilt; for other types,
                // such as String, they are whatever children the variable already had.
                m_Items.AddRange(variable.Children.Cast<IVariableModel>());
            }
        }

        public void ReEvaluateArrayDimensions()
        {
            // The execution manager returns a map from each parent variable to its child items,
            // and AddChildVariables walks it starting at the inspected variable.
            var variablesDictionary = App.Instance.ExecutionManager.ReEvaluateArrayDimensions(this.Task, m_Variable);
            AddChildVariables(m_Variable, variablesDictionary);
        }

        private void ReEvaluateDatasetColumns()
        {
            var variablesDictionary = App.Instance.ExecutionManager.ReEvaluateDatasetColumns(this.Task, m_Variable);
            AddChildVariables(m_Variable, variablesDictionary);
        }

        private void AddChildVariables(IVariableModel variable, System.Collections.Generic.Dictionary<IVariableModel, System.Collections.Generic.List<CollectionItemViewModelBase>> variablesDictionary)
        {
            // A variable with no entry in the map gets no children, which is also where the
            // recursion stops.
            if (variablesDictionary.ContainsKey(variable))
            {
                foreach (var item in variablesDictionary[variable])
                {
                    var childVariable = item as IVariableModel;
                    // CsvFile children are left out, and since the recursive call is skipped with
                    // them, none of their descendants are added either.
                    if (childVariable.AMType != AMVariableType.CsvFile)
                    {
                        variable.Children.Add(item);
                        AddChildVariables(childVariable, variablesDictionary);
                    }
                }
            }
        }

        /// <summary>
        /// Data sets first record their current row, looked up by variable name; then every type is
        /// passed to InspectVariable.
        /// </summary>
        public void Load()
        {
            if (m_Variable.AMType == AMVariableType.DataSet)
            {
                this.CurrentDatasetRow = App.Instance.ExecutionManager.GetDatasetCurrentRow(this.Task, m_Variable.Name);
            }
            else if (m_Variable.AMType == AMVariableType.String)
            {
                // wait for 50ms to allow the AdornerDecorator to be rendered if the adorner has been
                // added to the AdornerLayer. This is used to create the progress indicator.
                Thread.Sleep(50);
            }

            App.Instance.ExecutionManager.InspectVariable(this.Task, m_Variable);
        }

        public void ClearData()
        {
            m_Items.Clear();
        }

        public ICommand StopEvaluationCommand
        {
            get
            {
                if (m_StopEvaluationCommand == null)
                {
                    m_StopEvaluationCommand = new RelayCommand(param => StopEvaluationCommandExecuted(param));
                }
                return m_StopEvaluationCommand;
            }
        }

        private void StopEvaluationCommandExecuted(object parameter)
        {
            // Cancellation is keyed by the variable's name, not by the model instance.
            App.Instance.ExecutionManager.CancelVariableEvaluation(m_Variable.Name);
        }

        public ICommand CopyNameCommand
        {
            get
            {
                if (m_CopyNameCommand == null)
                {
                    m_CopyNameCommand = new RelayCommand(param => CopyNameCommandExecuted(param), param => CopyNameCommandCanExecute(param));
                }
                return m_CopyNameCommand;
            }
        }

        protected void CopyNameCommandExecuted(object parameter)
        {
            Clipboard.SetText(m_SelectedItem.Name);
        }

        protected bool CopyNameCommandCanExecute(object parameter)
        {
            // Keeps the copy commands disabled until the view has set a selection.
            return m_SelectedItem != null;
        }

        public ICommand CopyValueCommand
        {
            get
            {
                if (m_CopyValueCommand == null)
                {
                    m_CopyValueCommand = new RelayCommand(param => CopyValueCommandExecuted(param), param => CopyValueCommandCanExecute(param));
                }
                return m_CopyValueCommand;
            }
        }

        protected void CopyValueCommandExecuted(object parameter)
        {
            Clipboard.SetText(m_SelectedItem.GetEntireCurrentValue());
        }

        protected bool CopyValueCommandCanExecute(object parameter)
        {
            return m_SelectedItem != null;
        }

        public ICommand ExportTableCommand
        {
            get
            {
                if (m_ExportTableCommand == null)
                {
                    m_ExportTableCommand = new RelayCommand(param => ExportTableCommandExecuted(param));
                }
                return m_ExportTableCommand;
            }
        }

        protected void ExportTableCommandExecuted(object parameter)
        {
            // A null path makes the dialog open in the default task location with an empty name;
            // when the user cancels, null comes back and nothing is written.
            var outputFile = SaveFileDialogHelper.GetUri(R.SaveDatatableFileDialogTitle, null, ".csv", R.SaveDatatableFileDialogFilter, true);
            if (outputFile != null)
            {
                // Header names come from the first item's children, with every occurrence of the
                // parent's name removed and leading dots trimmed: parent "ds" and child
                // "ds.Amount" give ".Amount", then "Amount".
                string parentName = m_Items[0].Name;
                // StreamWriter on a path replaces any existing file, which the dialog has already
                // asked about since overwritePrompt is true.
                using (var sw = new System.IO.StreamWriter(outputFile.LocalPath))
                {
                    // Every field is wrapped in double quotes with inner quotes doubled, the usual
                    // CSV escaping, so commas and quotes in names or values stay inside one field.
                    sw.WriteLine(string.Join(",", m_Items[0].Children.Select(t => $"\"{((IVariableModel)t).Name.Replace(parentName, string.Empty).TrimStart('.').Replace("\"", "\"\"")}\"")));
                    foreach (IVariableModel child in m_Items)
                    {
                        // Writes one line per item, each field being a child's full value; a null
                        // value becomes an empty quoted field through the ?. operator.
                        sw.WriteLine(string.Join(",", child.Children.Select(t => $"\"{((IVariableModel)t).GetEntireCurrentValue()?.Replace("\"", "\"\"")}\"")));
                    }
                }
            }
        }
    }
}
