// Stand-in for the action metadata attribute of the plug-in factory (AutoMate.PluginsFactory.UI):
// put on an action class, it gives the toolbox category, the help topic and the licence
// component of the action. The task builder reads it through ActionInfo.GetMetadata.

using System;
using AutoMate.Plugins;

namespace AutoMate.PluginsFactory.UI
{
    /// <summary>
    /// Category, help topic and licence component of an action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActionMetadataAttribute : Attribute
    {
        /// <summary>
        /// Metadata of an action listed under the given category.
        /// </summary>
        public ActionMetadataAttribute(ActionCategory category)
        {
            Category = category;
            LicenseId = string.Empty;
        }

        /// <summary>
        /// The toolbox category.
        /// </summary>
        public ActionCategory Category { get; private set; }

        /// <summary>
        /// The help topic id of the action.
        /// </summary>
        public int HelpId { get; set; }

        /// <summary>
        /// The licence component that must be active for the action to be usable.
        /// </summary>
        public string LicenseId { get; set; }
    }
}
