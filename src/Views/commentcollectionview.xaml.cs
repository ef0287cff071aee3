/*
 * Code-behind for the comment list. It builds its XAML and relies on CollectionViewBase for F1
 * help and list mouse handling.
 */
using System.Windows.Controls;
using System.Windows;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for CommentCollectionView.xaml
    /// </summary>
    public partial class CommentCollectionView : CollectionViewBase
    {
        public CommentCollectionView()
        {
            InitializeComponent();
        }
    }
}
