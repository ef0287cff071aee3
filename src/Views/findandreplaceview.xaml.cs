/*
 * Code-behind for the find-and-replace panel. It builds its XAML and answers F1 by asking the main
 * window for help on its current view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// This control allows the user to search for and replace values
    /// </summary>
    public partial class FindAndReplaceView : UserControl
    {
        #region Constructors

        public FindAndReplaceView()
        {
            InitializeComponent();
        }

        #endregion //Constructors


        /// <summary>
        /// This handler is not subscribed in this code, so XAML must attach it. It mirrors the
        /// collection views' F1 handling and marks the key handled.
        /// </summary>
        void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                ApplicationCommands.Help.Execute(this.DataContext, (IInputElement)App.Instance.MainWindow);
                e.Handled = true;
            }
        }
    }
}
