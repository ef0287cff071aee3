// Stand-in for the command line model of the plug-in factory (AutoMate.PluginsFactory.Core): the
// debugger keys its breakpoints by these models, one per root step line of the workspace.

namespace AutoMate.PluginsFactory.Core
{
    /// <summary>
    /// One root command line (step) of a task, as the debugger sees it.
    /// </summary>
    public class PluginCommandLineModel
    {
    }
}
