namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// An activity model standing as one command line of the workspace's AML view; the simulator
    /// side of ExecutionManager steps through these and keys its breakpoints by them.
    /// </summary>
    public class PluginCommandLineModel : PluginActivityModel
    {
    }
}
