using System;
using AutoMate.Plugins;

namespace AutoMate.TaskBuilder.ViewModels
{
    public partial class PluginActivityModel : IConvertibleToStepModel
    {
        public PluginActivityModel()
        {
        }

        public string? Name { get; set; }
        public ActivityInfo? Info { get; set; }

        /// <summary>
        /// The owning action, so an activity can reach its action's name, category and icon.
        /// </summary>
        public PluginActionModel? Action { get; set; }

        public bool IsActive { get; set; }
        public bool IsAvailable { get; set; }
    }
}
