/*
 * Routes F1 to the application's Help command with the main window as target. From anywhere in the
 * toolbox it passes the control's data context, and from the menu it passes the selected tree
 * item.
 */
using AutoMate.TaskBuilder.ViewModels;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for ActionsToolboxView.xaml
    /// </summary>
    public partial class ActionsToolboxView : UserControl
    {
        #region Contructors
        public ActionsToolboxView()
        {
            InitializeComponent();
        }
        #endregion

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                ApplicationCommands.Help.Execute(this.DataContext, App.Instance.MainWindow);
                e.Handled = true;
            }
        }

        private void Menu_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // Needs a selection in the actions tree. With nothing selected, this handler leaves
            // the key unhandled.
            if (e.Key == Key.F1 && this.actionsTree.SelectedItem != null)
            {
                ApplicationCommands.Help.Execute(this.actionsTree.SelectedItem, App.Instance.MainWindow);
                e.Handled = true;
            }
        }
    }
}
