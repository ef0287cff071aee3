// Stand-in for the expression builder callback of the action plug-in host
// (AutoMate.ActionPlugin): through it an editor (or the JSON picker) reaches the host's
// expression builder.

namespace AutoMate.ActionPlugin
{
    /// <summary>
    /// The host's expression builder, as the activity editors see it.
    /// </summary>
    public interface IActionUIEBCallback
    {
    }
}
