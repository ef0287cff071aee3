/*
 * Warning dialog showing a message with an optional apply-to-all checkbox; the caller reads
 * ApplyAll after the dialog returns true from OK.
 */
using System.Windows;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for WarningView.xaml
    /// </summary>
    public partial class WarningView : PresentationBase
    {
        public bool ApplyAll { get; private set; }

        public WarningView(string mainMessage, string applyAllMessage = null)
        {
            InitializeComponent();

            // Starts unchecked, so ApplyAll stays false unless the user ticks the box.
            chkApplyAll.IsChecked = false;
            txtmain.Text = mainMessage;

            if (!string.IsNullOrEmpty(applyAllMessage))
            {
                chkApplyAll.Content = applyAllMessage;
            }
            else
            {
                // With no apply-all text the checkbox is hidden, and since it stays unchecked, OK
                // then yields ApplyAll false.
                chkApplyAll.Visibility = Visibility.Collapsed;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ApplyAll = chkApplyAll.IsChecked.Value;
            ParentWindow.DialogResult = true;
        }
        
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.DialogResult = false;
            ParentWindow.Close();
        }
    }
}
