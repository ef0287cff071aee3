/*
 * Presents an end-of-region step in the editor, reading its markup from the model and showing a
 * fixed resource description; assigning AmlMarkup here has no effect.
 */
using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.VariableEngine;

namespace AutoMate.TaskBuilder.ViewModels
{
    public class EndRegionViewModel : StepViewModelBase
    {
        public EndRegionViewModel(FunctionViewModel function, StepModelBase model) : base(function, model)
        {
        }

        public EndRegionStepModel EndRegionStepModel => this.Model as EndRegionStepModel;

        public string AmlMarkup
        {
            get => this.EndRegionStepModel.AmlMarkup;
            set { }
        }

        public string Description => R.StepDescriptionEndRegion;
    }
}
