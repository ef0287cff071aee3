/*
 * Wraps one task Variable for display and editing. Most properties read and write the wrapped
 * Variable directly and raise notifications for themselves and for the properties that depend on
 * them. The dataset dimension index is derived from the Y and Z sizes at construction. Sizes
 * appear as strings, with 0 shown as blank, and the displayed current value is capped. Rows form a
 * tree through Parent and Children. Expanding a row notifies the execution manager with the
 * selected task and this row. Collapsing a row collapses its children and removes them from the
 * current function's variable list. Clone copies the variable for editing and drops sizes that do
 * not apply.
 */
using System.Collections.ObjectModel;
using System.Linq;

using AutoMate.Tasks;

namespace AutoMate.TaskBuilder.ViewModels
{
    public class TaskVariableViewModel : CollectionItemViewModelBase, IVariableModel, IFocusable
    {
        #region Fields

        private bool m_IsExpanded;
        private bool m_IsInitialValueExpandedSizeInTaskVariables = false;
        private bool m_IsNameInvalid;
        private bool m_IsSelectedInTaskVariablePanel;
        private string m_CurrentValue = string.Empty;
        private Variable m_TaskVariable;
        private int m_SelectedDimensionIndex;
        private bool m_IsXSizeInvalid;
        private bool m_IsYSizeInvalid;
        private bool m_IsZSizeInvalid;
        private string m_ValidationErrorMessage;
        private bool m_IsFocused;
        /// <summary>
        /// This is the row's position in the task variable list. The collection view model
        /// renumbers it after removals.
        /// </summary>
        private int m_DeclarationOrder;

        public static TaskVariableViewModel FromVariable(Variable variable)
        {
            // The constructor is private, so instances come only from here or from Clone.
            return new TaskVariableViewModel(variable);
        }

        private TaskVariableViewModel(Variable variable)
        {
            m_TaskVariable = variable;
            
            // Get number of x,y,z datasize parts.
            // 000 = 0
            // 100 = 1
            // 110 = 2
            // 111 = 3
            m_SelectedDimensionIndex = 0;    
            // Z counts only when Y is set. With Y 5 and Z 0 the index is 1, with Y 5 and Z 2 it is
            // 2, and with Y 0 and Z 2 it stays 0.
            if (m_TaskVariable.YSize > 0)
            {
                if (m_TaskVariable.ZSize > 0)
                {
                    m_SelectedDimensionIndex++;
                }
                m_SelectedDimensionIndex++;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The collection is readonly, so the same instance is kept for the row's lifetime and only
        /// its contents change.
        /// </summary>
        private readonly ObservableCollection<CollectionItemViewModelBase> m_Children = new ObservableCollection<CollectionItemViewModelBase>();
        public ObservableCollection<CollectionItemViewModelBase> Children
        {
            get { return m_Children; }
        }

        public string Name
        {
            get { return m_TaskVariable.Name; }
            // For any other type the assignment is dropped without a notification, so a bound
            // editor keeps showing the old name.
            set
            {
                // Allow name changes except for 'child' items managed by the task and/or user defined functions
                if (AMType == AMVariableType.Text || AMType == AMVariableType.Dataset || AMType == AMVariableType.Error)
                {
                    m_TaskVariable.Name = value;
                    RaisePropertyChanged("Name");
                    // AncestorName returns this name when the row has no parent, so it must be
                    // raised as well.
                    RaisePropertyChanged("AncestorName");
                }
            }
        }

        public IVariableModel Parent { get; set; }

        public string ScopeName
        {
            // Every row here reports task scope.
            get { return AutoMate.TaskBuilder.ScopeName._Task.ToString(); }
        }

        public string AncestorName
        {
            get
            {
                // A top-level row returns its own name. A child returns its direct parent's Name,
                // not the root's name.
                if (Parent == null)
                {
                    return Name;
                }
                else
                {
                    return Parent.Name;
                }
            }
        }

        public bool IsExpanded
        {
            get { return m_IsExpanded; }
            set
            {
                // This needs to also add child items to the collections if
                // the item is expanding ( setting = true ), and remove all
                // decendants. 
                m_IsExpanded = value;
                // The setter has no change check. Setting true twice notifies the execution
                // manager twice, and setting false on a collapsed row still runs RemoveProgeny.
                if (m_IsExpanded)
                {
                    App.Instance.ExecutionManager.VariableExpanded(App.Instance.MainWorkSpace.SelectedTask, this);
                }
                else
                {
                    RemoveProgeny();
                }
                RaisePropertyChanged("IsExpanded");
            }
        }

        public bool IsInitialValueExpandedSizeInTaskVariables
        {
            get
            {
                return m_IsInitialValueExpandedSizeInTaskVariables;
            }
            set
            {
                m_IsInitialValueExpandedSizeInTaskVariables = value;
                RaisePropertyChanged("IsInitialValueExpandedSizeInTaskVariables");
            }
        }

        public bool IsDisabled
        {
            // Task variable rows are never shown as disabled.
            get { return false; }
        }

        public bool IsNameInvalid
        {
            get { return m_IsNameInvalid; }
            set
            {
                if (m_IsNameInvalid != value)
                {
                    m_IsNameInvalid = value;
                    RaisePropertyChanged("IsNameInvalid");
                }
            }
        }

        public string InitialValue
        {
            // The initial value is stored in the Variable's DefaultValue.
            get { return m_TaskVariable.DefaultValue; }
            set
            {
                m_TaskVariable.DefaultValue = value;
                RaisePropertyChanged("InitialValue");
            }
        }

        public string CurrentValue
        {
            // For example, a 2500-character value displays as the warning, two line breaks and its
            // first 2000 characters. A value of exactly 2000 characters is returned whole.
            // GetEntireCurrentValue returns the uncapped value.
            get
            {
                // Due to the WPF control being used to present this a limit of 2000 characters has been set for the CurrentValue and InspectWindowValue fields/properties.
                if (!string.IsNullOrEmpty(m_CurrentValue) && m_CurrentValue.Length > 2000)
                    return AutoMate.Resources.TaskBuilder.R.VariableTooLargeWarningMessage + System.Environment.NewLine + System.Environment.NewLine + m_CurrentValue.Substring(0, 2000);

                return m_CurrentValue;
            }
            set
            {
                m_CurrentValue = value;
                RaisePropertyChanged("CurrentValue");
                // InspectWindowValue is derived from CurrentValue, so it is raised with it.
                RaisePropertyChanged("InspectWindowValue");
            }
        }

        public string InspectWindowValue
        {
            get
            {
                // Text-like types show their value. Any other type shows its type name in angle
                // brackets, such as <Dataset>.
                if (AMType == AMVariableType.Text || AMType == AMVariableType.ClipboardContent || AMType == AMVariableType.Delimited || AMType == AMVariableType.DatasetCell)
                    return CurrentValue;
                else
                    return string.Format("<{0}>", UIType);
            }
        }

        public string Description
        {
            get { return m_TaskVariable.Description; }
            set
            {
                m_TaskVariable.Description = value;
                RaisePropertyChanged("Description");
            }
        }

        public AccessLevel Accessibility
        {
            get { return m_TaskVariable.Accessibility; }
            set
            {
                m_TaskVariable.Accessibility = value;
                RaisePropertyChanged("Accessibility");
            }
        }

        public AMVariableType AMType
        {
            get { return m_TaskVariable.Type; }
            set
            {
                m_TaskVariable.Type = value;
                RaisePropertyChanged("AMType");
                // UIType and InspectWindowValue both depend on the type, and TaskVariable is
                // raised so bindings on the wrapped object also update.
                RaisePropertyChanged("UIType");
                RaisePropertyChanged("InspectWindowValue");
                RaisePropertyChanged("TaskVariable");
            }
        }

        public string UIType
        {
            get { return m_TaskVariable.Type.ToString(); }
        }

        public VariableTextType TextType
        {
            get { return m_TaskVariable.TextType; }
            set
            {
                m_TaskVariable.TextType = value;
                RaisePropertyChanged("TextType");
                RaisePropertyChanged("TaskVariable");
            }
        }

        public bool IsSelectedInTaskVariablePanel
        {
            get { return m_IsSelectedInTaskVariablePanel; }
            set
            {
                if (m_IsSelectedInTaskVariablePanel != value)
                {
                    m_IsSelectedInTaskVariablePanel = value;
                    RaisePropertyChanged("IsSelectedInTaskVariablePanel");
                }
            }
        }

        public Variable TaskVariable
        {
            get { return m_TaskVariable; }
        }

        public int SelectedDimensionIndex
        {
            get { return m_SelectedDimensionIndex; }
            // Changing the index alone leaves the stored sizes untouched. SaveEditingItem, Clone
            // and Validate read it to decide which sizes apply.
            set
            {
                m_SelectedDimensionIndex = value;
                RaisePropertyChanged("SelectedDimensionIndex");
            }
        }

        public string XSize
        {
            // A stored 0 is shown as a blank. Only null or empty text maps back to 0; any other
            // text goes to int.Parse, which throws on non-numeric input.
            get { return m_TaskVariable.XSize == 0 ? string.Empty : m_TaskVariable.XSize.ToString(); }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    m_TaskVariable.XSize = 0;
                }
                else
                {
                    m_TaskVariable.XSize = int.Parse(value);
                }
                RaisePropertyChanged("XSize");
            }
        }

        public bool IsXSizeInvalid
        {
            get { return m_IsXSizeInvalid; }
            set
            {
                if (m_IsXSizeInvalid != value)
                {
                    m_IsXSizeInvalid = value;
                    RaisePropertyChanged("IsXSizeInvalid");
                }
            }
        }

        public string YSize
        {
            get { return m_TaskVariable.YSize == 0 ? string.Empty : m_TaskVariable.YSize.ToString(); }
            set
            {
                // Unlike XSize, whitespace-only text is also treated as blank here and in ZSize,
                // and is stored as 0.
                if (string.IsNullOrWhiteSpace(value))
                {
                    m_TaskVariable.YSize = 0;
                }
                else
                {
                    m_TaskVariable.YSize = int.Parse(value);
                }
                RaisePropertyChanged("YSize");
            }
        }

        public bool IsYSizeInvalid
        {
            get { return m_IsYSizeInvalid; }
            set
            {
                if (m_IsYSizeInvalid != value)
                {
                    m_IsYSizeInvalid = value;
                    RaisePropertyChanged("IsYSizeInvalid");
                }
            }
        }

        public string ZSize
        {
            get { return m_TaskVariable.ZSize == 0 ? string.Empty : m_TaskVariable.ZSize.ToString(); }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    m_TaskVariable.ZSize = 0;
                }
                else
                {
                    m_TaskVariable.ZSize = int.Parse(value);
                }
                RaisePropertyChanged("ZSize");
            }
        }

        public bool IsZSizeInvalid
        {
            get { return m_IsZSizeInvalid; }
            set
            {
                if (m_IsZSizeInvalid != value)
                {
                    m_IsZSizeInvalid = value;
                    RaisePropertyChanged("IsZSizeInvalid");
                }
            }
        }

        public string ValidationErrorMessage
        {
            get { return m_ValidationErrorMessage; }
            set
            {
                if (m_ValidationErrorMessage != value)
                {
                    m_ValidationErrorMessage = value;
                    RaisePropertyChanged("ValidationErrorMessage");
                }
            }
        }

        public bool IsFocused
        {
            get
            {
                return m_IsFocused;  
            }
            set
            {
                m_IsFocused = value;
                RaisePropertyChanged("IsFocused");
            }
        }

        public int DeclarationOrder
        {
            get
            {
                return m_DeclarationOrder;
            }
            set
            {
                m_DeclarationOrder = value;
                RaisePropertyChanged("DeclarationOrder");
                // StepNumber is raised along with the order, so views bound to it re-read it.
                RaisePropertyChanged("StepNumber");
            }
        }

        public string DatasetNameOrder
        {
            get 
            {
                // A dataset cell reports its parent's name, so cells share their dataset's value.
                // Any other row reports its own name.
                if (AMType == AMVariableType.DatasetCell)
                {
                    return Parent.Name;
                }
                else
                {
                    return Name;
                }
            }
        }

        public int DatasetColumnOrder
        {
            get 
            { 
                // If I'm a cell, return my order in the dataset parent
                if (AMType == AMVariableType.DatasetCell)
                {
                    // A cell returns its index among its parent's children. IndexOf gives -1 when
                    // the cell is not in that list.
                    return Parent.Children.IndexOf(this);
                }
                else
                {
                    return 0;
                }
            }
        }

        #endregion

        public override void Refresh()
        {
            // Only InitialValue is re-raised. Other bindings are not refreshed by this call.
            RaisePropertyChanged("InitialValue");
        }

        public string GetEntireCurrentValue()
        {
            // This returns the full value, without the 2000-character cap that CurrentValue
            // applies.
            return m_CurrentValue;
        }

        public TaskVariableViewModel Clone()
        {
            // A new Variable is built, so edits to the clone never reach the wrapped original.
            var clone = new Variable();
            clone.Name = m_TaskVariable.Name;
            clone.Type = m_TaskVariable.Type;
            clone.DefaultValue = m_TaskVariable.DefaultValue;
            clone.Description = m_TaskVariable.Description;
            clone.Accessibility = m_TaskVariable.Accessibility;
            clone.TextType = m_TaskVariable.TextType;

            // A dataset keeps X, plus Y and Z up to its dimension. Any other type gets all sizes
            // set to 0.
            if (clone.Type == AMVariableType.Dataset)
            {
                clone.XSize = m_TaskVariable.XSize;
                if (SelectedDimensionIndex > 0)
                {
                    clone.YSize = m_TaskVariable.YSize;
                }
                if (SelectedDimensionIndex > 1)
                {
                    clone.ZSize = m_TaskVariable.ZSize;
                }
            }
            else
            {
                clone.XSize = 0;
                clone.YSize = 0;
                clone.ZSize = 0;
            }
            
            // The constructor recomputes the index from the copied sizes. An index-1 source with Y
            // 3 and Z 4 copies only Y, so the clone's index is 1.
            return new TaskVariableViewModel(clone);
        }

        private bool RemoveProgeny()
        {
            // Each child is collapsed first, and that collapse removes its own descendants in
            // turn, before the children themselves are removed.
            Children.All(c =>
            {
                var cMC = c as TaskVariableViewModel;
                cMC.IsExpanded = false;
                return true;
            });
            // The children are removed from the current function's list only when a task is
            // selected. The Children collection itself is not cleared here.
            if (App.Instance.MainWorkSpace.SelectedTask != null)
            {
                App.Instance.MainWorkSpace.SelectedTask.CurrentFunction.VariableCollection.Items.RemoveRange(Children);
            }
            
            return true;
        }

    }
}
