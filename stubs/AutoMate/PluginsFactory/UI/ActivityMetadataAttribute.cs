// Stand-in for the activity metadata attribute of the plug-in factory
// (AutoMate.PluginsFactory.UI): put on an activity class, it gives the suite the activity is
// limited to (General for all) and its help topic. Read through ActivityInfo.GetMetadata.

using System;
using AutoMate.Plugins;

namespace AutoMate.PluginsFactory.UI
{
    /// <summary>
    /// Supported suite and help topic of an activity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityMetadataAttribute : Attribute
    {
        /// <summary>
        /// Metadata of an activity available in every suite.
        /// </summary>
        public ActivityMetadataAttribute()
        {
            SupportedSuite = AppSuite.General;
        }

        /// <summary>
        /// The suite the activity is limited to; General for every suite.
        /// </summary>
        public AppSuite SupportedSuite { get; set; }

        /// <summary>
        /// The help topic id of the activity.
        /// </summary>
        public int HelpId { get; set; }
    }
}
