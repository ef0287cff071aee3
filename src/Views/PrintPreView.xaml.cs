using AutoMate.TaskBuilder.Commands;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for PrintPreView.xaml
    /// </summary>
    public partial class PrintPreView : PresentationBase
    {
        /// <summary>
        /// Default class constructor
        /// </summary>
        public PrintPreView()
        {
            InitializeComponent();
            // The binding lets a PrintEnded command raised inside the preview close the window
            // that hosts it.
            this.CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.PrintEnded, PrintEnded_Executed));
        }

        #region Command Event Handlers
        /// <summary>
        /// Executed event handler for the print ended routed command
        /// </summary>
        private void PrintEnded_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // If an earlier handler already took the command, the window is left open. Otherwise
            // it is closed and the command is marked handled.
            if (e.Handled == true)
                return;

            ParentWindow.Close();
            e.Handled = true;
        }
        #endregion
    }
}
