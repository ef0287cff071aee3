/*
 * Defines the shared base for list-style views and the call stack view built on it. The base
 * constructor hooks F1 to the application Help command. The base's protected handlers serve
 * ListView events wired in a derived view's XAML. A double click on an item passes that item's
 * view model to the collection view model's DoubleClickedItemCommand. A press on blank space
 * clears the selection and focuses the list.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder.Views
{
    public abstract class CollectionViewBase : UserControl
    {
        protected CollectionViewBase()
        {
            // Subscribing here gives every derived view F1 help without any XAML of its own.
            PreviewKeyDown += CollectionViewBase_PreviewKeyDown;
        }

        private void CollectionViewBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Routing from the main window lets its command bindings handle help, with this
                // view's view model as the parameter.
                ApplicationCommands.Help.Execute(this.DataContext, (IInputElement)App.Instance.MainWindow);
                e.Handled = true;
            }
        }

        protected void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.Handled) return;
            // The item comes from the DataContext of the element actually clicked. A click on
            // blank space yields null and is ignored.
            CollectionItemViewModelBase itemVM = (e.OriginalSource as FrameworkElement).DataContext as CollectionItemViewModelBase;
            if (itemVM != null)
            {
                CollectionViewModelBase collectionVM = (sender as ListView).DataContext as CollectionViewModelBase;
                // CanExecute is asked with null, while Execute then receives the clicked item.
                if (collectionVM != null && collectionVM.DoubleClickedItemCommand.CanExecute(null))
                {
                    collectionVM.DoubleClickedItemCommand.Execute(itemVM);
                    e.Handled = true;
                }
            }
        }

        protected void ListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Handled) return;
            //Clear selection when clicking on blank
            if (e.MouseDevice.DirectlyOver.GetType().Name != "TextBoxView")//Ignore clicks on an in-place text box
            if (((e.OriginalSource as FrameworkElement).DataContext as CollectionItemViewModelBase) == null)
            {
                // This is reached only when the pressed element belongs to no item, so the press
                // fell on empty list space.
                var listview = sender as ListView;
                listview.SelectedItem = null;
                listview.Focus();
            }
        }
    }

    /// <summary>
    /// Interaction logic for CallStackView.xaml
    /// </summary>
    public partial class CallStackView : CollectionViewBase
    {
        public CallStackView()
        {
            InitializeComponent();
        }
    }
}
