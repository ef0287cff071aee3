using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.HelpersUI;
using System.Windows.Interop;

namespace AutoMate.TaskBuilder.Views;

/// <summary>
///     Expanding presentation window to contain the user control
/// </summary>
public partial class ExpandingPresentationWindow
{
    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="usercontrol">The user control to use</param>
    public ExpandingPresentationWindow(PresentationBase usercontrol)
    {
        InitializeComponent();

        // ParentWindow is assigned before the content is shown, so the content can set
        // DialogResult on this window or close it.
        usercontrol.ParentWindow = this;
        pnlPresentation.Children.Add(usercontrol);

        DialogContent = usercontrol;

        if (DialogContent is WindowsIntegrationHostView)
        {
            // The script editor restores its saved size, with a minimum of 300 high and 500 wide.
            // For example, a saved height of 200 opens at 300.
            Height = Math.Max(App.Instance.Preferences.BasicScriptEditorSettings.Height, 300);
            Width = Math.Max(App.Instance.Preferences.BasicScriptEditorSettings.Width, 500);
            WindowState = App.Instance.Preferences.BasicScriptEditorSettings.WindowState;
            // The script editor always opens at screen position 100,100.
            Left = 100;
            Top = 100;
        }
    }

    /// <summary>
    ///     The contents of this window
    /// </summary>
    public UserControl DialogContent { get; private set; }

    /// <summary>
    ///     On closing, there are some cleanup events to do for the InspectWindow.
    /// </summary>
    /// <param name="sender">Sender of the event.</param>
    /// <param name="e">Cancel the closing event</param>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
        if (DialogContent is InspectWindowView)
        {
            var context = DialogContent.DataContext as InspectWindowViewModel;
            // Closing the inspect window stops any evaluation it started.
            context.StopEvaluationCommand.Execute(null);
        }
        else if (DialogContent is WindowsIntegrationHostView)
        {
            var view = (WindowsIntegrationHostView)DialogContent;

            if (!view.IsClosingProperly)
            {
                // When the host view did not request the close, the user is asked. Answering No
                // cancels the close and skips saving and cleanup.
                e.Cancel = MessageBoxHelperResult.No == MessageBoxHelper.ShowMessageBox(
                    R.BasicScriptAlert,
                    R.BasicScriptEditorCaption,
                    MessageBoxHelperButton.YesNo,
                    MessageBoxHelperImage.Question);

                if (e.Cancel)
                    return;
            }

            // Size and state are saved only when the close goes ahead, and before cleanup runs.
            App.Instance.Preferences.BasicScriptEditorSettings.Height = Height;
            App.Instance.Preferences.BasicScriptEditorSettings.Width = Width;
            App.Instance.Preferences.BasicScriptEditorSettings.WindowState = WindowState;
            App.Instance.Preferences.Save();

            ((WindowsIntegrationHostView)DialogContent).CleanUp();
        }
    }
}
