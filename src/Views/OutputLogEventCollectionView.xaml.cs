/*
 * Sends interactions with the output log event list to commands on the
 * OutputLogEventCollectionViewModel in DataContext. Those interactions are a single selection,
 * Ctrl+A and a double-click on an item. Each handler reads the view model from DataContext when
 * the event fires, so that view model must be set before the user interacts.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for OutputLogEventCollectionView.xaml
    /// </summary>
    public partial class OutputLogEventCollectionView : System.Windows.Controls.UserControl
    {
        readonly List<object> m_SelectedItems = new List<object>();
        
        public OutputLogEventCollectionView()
        {
            this.InitializeComponent();
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            // Zero or one selected item reaches this branch, and only an existing item is passed
            // to ClearSelectionCommand. Selections of two or more items are not forwarded.
            if (listView.SelectedItems.Count < 2)
            {
                var vm = this.DataContext as ViewModels.OutputLogEventCollectionViewModel;
                if (listView.SelectedItem != null)
                {
                    vm.ClearSelectionCommand.Execute(listView.SelectedItem);
                }
            }
        }

        private void ListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var keyboard = e.KeyboardDevice;
            var modifiers = keyboard.Modifiers;
            // Modifiers must equal Control exactly, so Ctrl+Shift+A does not match. The event is
            // marked handled in the preview phase only when the command can run, which keeps the
            // ListView's own KeyDown handling from seeing the key.
            if (modifiers == ModifierKeys.Control && e.Key == Key.A)
            {
                if (this.DataContext is ViewModels.OutputLogEventCollectionViewModel containerViewModel)
                {
                    if (containerViewModel.SelectAllCommand.CanExecute(null))
                    {
                        containerViewModel.SelectAllCommand.Execute(null);
                        e.Handled = true;
                    }
                }
            }
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.Handled)
                return;
            
            // The element under the pointer carries the row's view model as its DataContext.
            // Clicks that land elsewhere give no OutputLogViewModel and are ignored.
            var viewModel = (e.OriginalSource as System.Windows.FrameworkElement).DataContext as ViewModels.OutputLogViewModel;
            if (viewModel != null)
            {
                var handlingContainer = (sender as ListView).DataContext as ViewModels.OutputLogEventCollectionViewModel;
                if (handlingContainer != null)
                {
                    if (handlingContainer.DoubleClickedItemCommand.CanExecute(viewModel))
                    {
                        handlingContainer.DoubleClickedItemCommand.Execute(viewModel);
                        e.Handled = true;
                    }
                }
            }
        }

    }
}
