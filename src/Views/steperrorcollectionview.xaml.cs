/*
 * Code-behind for the step error list. It builds its XAML and gets shared list behaviour from
 * CollectionViewBase.
 */
using System.Windows.Controls;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for StepErrorCollectionView.xaml
    /// </summary>
    public partial class StepErrorCollectionView : CollectionViewBase
    {
        public StepErrorCollectionView()
        {
            InitializeComponent();
        }
    }
}
