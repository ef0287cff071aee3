// Stand-in for the constructs library's generic binder: the binder of every activity that names
// no binder type of its own.
using AutoMate.Plugins;
using AutoMate.Tasks;

namespace AutoMate.Constructs.v11
{
    /// <summary>
    /// Keeps the bound parameters as they are; an activity bound this way shows its standard
    /// description.
    /// </summary>
    public class GenericBinder : IDataBinder
    {
        #region IDataBinder
        /// <summary>
        /// Binds the step's parameter markup; a generic binding keeps the parameters as they are,
        /// so there is nothing to hold.
        /// </summary>
        public void Load(AmlParam aml, IGuiContext context)
        {
        }

        /// <summary>
        /// Always null: a generic binding adds no description of its own.
        /// </summary>
        public string CustomDescription
        {
            get { return null; }
        }
        #endregion
    }
}
