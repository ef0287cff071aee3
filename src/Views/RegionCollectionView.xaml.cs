/// <summary>
/// Interaction logic for RegionCollectionView.xaml
/// </summary>
namespace AutoMate.TaskBuilder.Views
{
    public partial class RegionCollectionView : CollectionViewBase
    {
        /// <summary>
        /// InitializeComponent hooks the XAML list's double-click and mouse-down events.
        /// </summary>
        public RegionCollectionView()
        {
            this.InitializeComponent();
        }
    }
}
