/*
 * Flags a view model exposes for editing and for focus state.
 */
using System.Windows;

namespace AutoMate.TaskBuilder.ViewModels
{
    public interface IEditable
    {
        bool IsEditing { get; set; }
    }
    public interface IFocusable
    {
        bool IsFocused { get; set; }


    }
}
