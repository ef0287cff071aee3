/*
 * Code-behind for the activity step view. It only loads its XAML layout; everything else comes
 * from StepViewBase.
 */
using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.Helpers;
using AutoMate.TaskBuilder.Stubs;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.TaskBuilder.HelpersUI;
using System.Windows;

namespace AutoMate.TaskBuilder.Views 
{
    public partial class ActivityView : StepViewBase 
    {
        public ActivityView() 
        {
            this.InitializeComponent();
        }
    }
}
