namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for LabelCollectionView.xaml
    /// </summary>
    public partial class LabelCollectionView : CollectionViewBase
    {
        /// <summary>
        /// InitializeComponent wires the list's double-click and mouse-down handlers from the XAML.
        /// </summary>
        public LabelCollectionView()
        {
            this.InitializeComponent();
        }

    }
}
