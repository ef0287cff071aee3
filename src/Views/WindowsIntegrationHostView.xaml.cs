/*
 * Dialog content wrapping basicControl, which is loaded with a script body on construction and
 * read back when the dialog closes. OK and Cancel both copy the control's script into ScriptBody,
 * set IsClosingProperly, set the hosting window's DialogResult and close it. So DialogResult, not
 * ScriptBody, tells a confirmed edit from a cancel.
 */
using AutoMate.TaskBuilder.Controls;
using System.Windows;
using System.Windows.Controls;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for WindowsIntegrationHostView.xaml
    /// </summary>
    public partial class WindowsIntegrationHostView : PresentationBase
    {
        #region Constructors
        static WindowsIntegrationHostView()
        {

        }

        public string ScriptBody { get; private set; }

        /// <summary>
        /// Default class constructor
        /// </summary>
        public WindowsIntegrationHostView(string scriptBody)
        {
            this.InitializeComponent();
            ScriptBody = scriptBody;

            IsClosingProperly = false;

            // A null, empty or whitespace-only script is not passed to the control, which keeps
            // its initial content.
            if (!string.IsNullOrWhiteSpace(ScriptBody))
            {
                this.basicControl.SetScript(ScriptBody);
            }
        }
        #endregion

        #region Public Properties
        public bool IsClosingProperly { get; set; }
        #endregion

        #region Event Handlers
        private void SetCloseProperties(bool dialogResult)
        {
            this.IsClosingProperly = true;
            this.ScriptBody = this.basicControl.GetScript();
            this.ParentWindow.DialogResult = dialogResult;
            this.ParentWindow.Close();
        }
        #endregion

        #region Public Methods
        public void CleanUp()
        {
            this.basicControl.CleanUp();
        }
        #endregion

        #region Private Button Handlers
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            SetCloseProperties(true);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            SetCloseProperties(false);
        }
        #endregion
    }
}
