using AutoMate.TaskBuilder.ViewModels;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.TaskBuilder.Behaviors;
using System.Windows.Interactivity;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for MyActionsToolboxView.xaml
    /// </summary>
    public partial class MyActionsToolboxView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Only loads the XAML; the mouse and key handlers below are wired from the markup.
        /// </summary>
        public MyActionsToolboxView()
        {
            InitializeComponent();
        }

        #endregion //Constructors


        /// <summary>
        /// A click outside any TreeViewItem focuses the tree itself, so clicks on items keep their
        /// own focus handling.
        /// </summary>
        void FadingTreeView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
			//Instead of assigning focus to control via xaml, just set it when clicking on blank area of treeview
			if (e.MouseDevice.DirectlyOver.GetType().Name != "TextBoxView")//Ignore clicks on an in-place text box
            if (WPFHelper.GetParentDependencyObjectFromVisualTree(e.MouseDevice.DirectlyOver as DependencyObject, typeof(TreeViewItem)) == null)
            {
                var tree = sender as Controls.FadingTreeView;
                tree.Focus();
            }
        }

        /// <summary>
        /// FrameworkElementDropBehavior reads its element's DataContext once, when it attaches,
        /// and a template element gets its entry only after it is built; so the behaviour is
        /// attached to an entry's element when the entry arrives.
        /// </summary>
        private void Item_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == null && e.NewValue is MyActionsItemViewModel)
                Interaction.GetBehaviors((DependencyObject)sender).Add(new FrameworkElementDropBehavior());
        }

        void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // F1 asks for help on the view model with the main window as the command target;
                // Handled keeps the key from reaching child controls.
                ApplicationCommands.Help.Execute(this.DataContext, (IInputElement)App.Instance.MainWindow);
                e.Handled = true;
            }
        }

        private void Menu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With nothing selected, F1 is left unhandled here.
            if (e.Key == Key.F1 && myActionTree.SelectedItem != null)
            {
                ApplicationCommands.Help.Execute(myActionTree.SelectedItem, (IInputElement)App.Instance.MainWindow);
                e.Handled = true;
            }
        }
    }
}
