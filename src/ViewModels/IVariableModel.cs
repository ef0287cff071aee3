/*
 * A variable's editable fields (name, initial and current value, description, access level, type)
 * along with its read-only scope, UI type and dataset ordering. It also carries a tree of
 * CollectionItemViewModelBase children linked through Parent, plus the GetEntireCurrentValue and
 * Refresh operations.
 */
using sys = System;
using System.Collections.ObjectModel;
using AM = AutoMate.Tasks;

namespace AutoMate.TaskBuilder.ViewModels
{
    public interface IVariableModel
    {
        string Name { get; set; }
        string InitialValue { get; set; }
        string CurrentValue { get; set; }
        string InspectWindowValue { get; }
        string Description { get; set; }
        AM.AccessLevel Accessibility { get; set; }
        AM.AMVariableType AMType { get; set; }
        string ScopeName { get; }
        string UIType { get;  }

        ObservableCollection<CollectionItemViewModelBase> Children { get; }
        bool IsExpanded { get; set; }
        bool IsDisabled { get; }
        IVariableModel Parent { get; set; }
        string AncestorName { get; }
        string DatasetNameOrder { get; }
        int DatasetColumnOrder { get; }

        string GetEntireCurrentValue();
        void Refresh();
    }
}
