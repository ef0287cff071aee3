/// <summary>
/// Interaction logic for WatchCollectionView.xaml
/// </summary>
namespace AutoMate.TaskBuilder.Views
{
    public partial class WatchCollectionView : CollectionViewBase
    {
        /// <summary>
        /// InitializeComponent connects the list's mouse handlers declared in the XAML.
        /// </summary>
        public WatchCollectionView()
        {
            this.InitializeComponent();
        }
    }
        

}
