/*
 * Code-behind for a single comment step. It derives from StepViewBase and only builds its XAML in
 * the constructor.
 */
using System.Windows.Controls;
using System.Windows;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for CommentView.xaml
    /// </summary>
    public partial class CommentView : StepViewBase
    {
        #region Constructors

        public CommentView()
        {
            InitializeComponent();
        }

        #endregion //Constructors
    }
}
