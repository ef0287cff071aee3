/*
 * Dialog content that collects a step number through the StepNumber dependency property, which
 * defaults to 1. OK sets the hosting window's DialogResult to true and Cancel sets it to false,
 * and both then close the window, so a confirmed number can be told from a cancelled one.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for GotoStepNumberView.xaml
    /// </summary>
    public partial class GotoStepNumberView : PresentationBase
    {
        #region Dependency Properties
        private static DependencyProperty StepNumberProperty =
            DependencyProperty.Register("StepNumber", typeof(int), typeof(GotoStepNumberView),
                new FrameworkPropertyMetadata(1), null);
        #endregion

        #region Public Properties
        public Int32 StepNumber
        {
            get { return (Int32)GetValue(StepNumberProperty); }
            set { SetValue(StepNumberProperty, value); }
        }
        #endregion

        #region Constructors
        public GotoStepNumberView()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can only be set on a window shown with ShowDialog; otherwise WPF
            // throws.
            ParentWindow.DialogResult = true;
            ParentWindow.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.DialogResult = false;
            ParentWindow.Close();
        }
        #endregion
    }
}
