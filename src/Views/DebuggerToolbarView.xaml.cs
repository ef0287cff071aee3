using System.Windows;
using System.Windows.Controls;
using AutoMate.Utilities.v11;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for DebuggerToolbarView.xaml
    /// </summary>
    public partial class DebuggerToolbarView : PresentationBase
    {
        #region Public Properties
        /// <summary>
        /// This is a plain CLR property, so unlike the dependency properties in sibling views it
        /// raises no change notification for bindings.
        /// </summary>
        public bool NeedsPreferencesSet { get; set; }
        #endregion

        #region Constructors
        public DebuggerToolbarView()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The view model carries the workspace's debugger command bindings; attaching them here
        /// lets the toolbar's buttons and shortcuts reach them from this separate window.
        /// </summary>
        private void PresentationBase_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AutoMate.TaskBuilder.ViewModels.ViewModelBase viewModel = e.NewValue as AutoMate.TaskBuilder.ViewModels.ViewModelBase;
            if (viewModel != null)
            {
                this.CommandBindings.AddRange(viewModel.CommandBindings);
            }
        }
        #endregion
    }
}
