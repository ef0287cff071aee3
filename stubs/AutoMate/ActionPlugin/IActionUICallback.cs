// Stand-in for the editor callback of the action plug-in host (AutoMate.ActionPlugin): the
// program that hosts the activity editors hands itself to them through this interface (the task
// builder's WorkspaceViewModel, set as PluginsFactoryUI.pCallbackGUI) so that an editor can ask
// for the task's variables, sessions, type definitions and credentials.

namespace AutoMate.ActionPlugin
{
    /// <summary>
    /// The host program, as the activity editors see it.
    /// </summary>
    public interface IActionUICallback
    {
    }
}
