/*
 * Code-behind for the session list. It builds its XAML and inherits F1 help and list mouse
 * handling from CollectionViewBase.
 */
using System.Windows.Controls;
using System.Windows;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for SessionCollectionView.xaml
    /// </summary>
    public partial class SessionCollectionView : CollectionViewBase
    {
        public SessionCollectionView()
        {
            InitializeComponent();
        }
    }
}
