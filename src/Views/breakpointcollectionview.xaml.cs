/*
 * Code-behind for the breakpoint list. It only builds its XAML, and it gets F1 help and list mouse
 * handling from CollectionViewBase.
 */
using System.Windows.Controls;
using System.Windows;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for BreakpointCollectionView.xaml
    /// </summary>
    public partial class BreakpointCollectionView : CollectionViewBase
    {
        public BreakpointCollectionView()
        {
            InitializeComponent();
        }
    }
}
