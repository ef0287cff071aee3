/*
 * Variable list view that refits its toggle column whenever a toggle button is checked or
 * unchecked.
 */
using System.Windows.Controls;

/// <summary>
/// Interaction logic for VariableCollectionView.xaml
/// </summary>
namespace AutoMate.TaskBuilder.Views
{
    public partial class VariableCollectionView : CollectionViewBase
    {
        public VariableCollectionView()
        {
            this.InitializeComponent();
        }
        
        private void ToggleButton_CheckChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // Fixing the width and then setting it to NaN makes the column size to its content
            // again.
            ToggleColumn.Width = ToggleColumn.ActualWidth;
            ToggleColumn.Width = double.NaN;
        }
    }

}
