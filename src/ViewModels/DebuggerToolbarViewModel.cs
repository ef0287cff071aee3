/*
 * Declares a view model with no members beyond what ViewModelBase supplies.
 */
namespace AutoMate.TaskBuilder.ViewModels
{
    public class DebuggerToolbarViewModel : ViewModelBase
    { }
}
