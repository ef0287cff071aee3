// Stand-in for the task document model of the AutoMate.Tasks library: the interfaces through
// which the library reaches its host program.
namespace AutoMate.Tasks
{
    /// <summary>
    /// The host program that knows the action plug-ins; the task reader and writer are handed it
    /// so that they can resolve activities. App implements it.
    /// </summary>
    public interface IPluginCoordinator
    {
    }

    /// <summary>
    /// Marshals the work of a task run onto the host's thread; handed to the task runtime.
    /// </summary>
    public interface IDispatcher
    {
    }
}
