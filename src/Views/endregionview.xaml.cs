/*
 * Code-behind for the end-of-region step. It derives from StepViewBase and only builds its XAML
 * when constructed.
 */
using System.Windows.Controls;
using System.Windows;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for EndRegionView.xaml
    /// </summary>
    public partial class EndRegionView : StepViewBase
    {
        #region Constructors

        public EndRegionView()
        {
            InitializeComponent();
        }

        #endregion //Constructors
    }
}
