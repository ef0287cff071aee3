// Stand-in for the editor context of the action plug-in host (AutoMate.Plugins): the services a
// host program gives to an activity's editor and data binder. The task builder implements it in
// src/Stubs/ContextStub.cs and hands it to binders; nothing here asks it for a service, so it
// declares none.

namespace AutoMate.Plugins
{
    /// <summary>
    /// The services a host program gives to an activity's editor and binder.
    /// </summary>
    public interface IGuiContext
    {
    }
}
