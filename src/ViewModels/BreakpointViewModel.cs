/*
 * Declares a collection item type that adds no members beyond its base class.
 */
namespace AutoMate.TaskBuilder.ViewModels
{
    public class BreakpointViewModel : CollectionItemViewModelBase
    {
        public BreakpointViewModel()
        {
        }
    }
}
