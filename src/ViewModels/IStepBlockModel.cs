/*
 * A step that holds child steps, with its owning task and function, its enclosing block, its
 * expansion state and change notifications.
 */
using AM = AutoMate.Tasks;
using System.Windows;
using System.ComponentModel;


namespace AutoMate.TaskBuilder.ViewModels
{
    public interface IStepBlockModel : INotifyPropertyChanged
    {
        TaskViewModel Task { get; }
        FunctionViewModel Function { get; }
        IStepBlockModel ParentStep { get; }
        bool IsExpanded { get; }
        
    }
}
