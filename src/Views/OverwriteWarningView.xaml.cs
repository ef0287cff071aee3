/*
 * Confirmation dialog for an overwrite that also asks whether to keep a backup; OK records the
 * checkbox in Needsbackup and sets DialogResult true, while Cancel sets it false and closes.
 */
using System.Windows;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for OverwriteWarningView.xaml
    /// </summary>
    public partial class OverwriteWarningView : PresentationBase
    {
        public bool Needsbackup { get; private set; }

        public OverwriteWarningView()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Needsbackup = chkBackup.IsChecked.Value;
            ParentWindow.DialogResult = true;
        }
        
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.DialogResult = false;
            ParentWindow.Close();
        }
    }
}
