// Stand-in for the task document model of the AutoMate.Tasks library: the binder through which
// a step's parameter markup is bound to its activity.
using AutoMate.Plugins;

namespace AutoMate.Tasks
{
    /// <summary>
    /// Binds a step's parameters to its activity and may give the step a description of its own.
    /// </summary>
    public interface IDataBinder
    {
        /// <summary>
        /// Binds the step's parameter markup in the given plug-in context.
        /// </summary>
        void Load(AmlParam aml, IGuiContext context);

        /// <summary>
        /// The step's own description, or null when the activity's standard description applies.
        /// </summary>
        string CustomDescription { get; }
    }
}
