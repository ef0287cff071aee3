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

        /// <summary>
        /// A new step of this activity: a block model for the activities that open a block (If,
        /// Loop, Select, Case), a single step model for every other one.
        /// </summary>
        public StepModelBase ToStepModel()
        {
            var type = StepModelBase.GetStepType(this);

            if (type == StepType.If || type == StepType.Loop || type == StepType.Select || type == StepType.Case)
                return ActivityBlockModel.Create(this, true);

            return ActivityStepModel.Create(this, true);
        }
    }
}
