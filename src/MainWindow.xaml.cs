using System.ComponentModel;
using System.Windows;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the editor window that App_Startup opens for a
    /// licensed user. Its DataContext is a TaskBuilderViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Constructors
        /// <summary>
        /// The ribbon captions of the WPF ApplicationCommands are registered before the markup
        /// builds the ribbon. The view model is set before App reads MainWorkSpace through this
        /// window's DataContext, and its workspace's command bindings are attached to the window.
        /// </summary>
        public MainWindow()
        {
            TaskBuilderRoutedCommands.RegisterUIProvidersForNonRibbonCommands();

            TaskBuilderViewModel model = new TaskBuilderViewModel();
            this.DataContext = model;
            this.CommandBindings.AddRange(model.MainWorkspace.CommandBindings);

            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The workspace view subscribes to the workspace's state events before the loaded command
        /// loads the saved view state through them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.workspaceView.AddModelHandlers();
            ((TaskBuilderViewModel)this.DataContext).MainWindowLoadedCommand.Execute(null);
        }

        /// <summary>
        /// The closing command takes the CancelEventArgs and may cancel the close.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ((TaskBuilderViewModel)this.DataContext).MainWindowClosingCommand.Execute(e);
        }
        #endregion
    }
}
