using System;
using System.Windows;
using System.Windows.Threading;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.Utilities.v11;

namespace AutoMate.TaskBuilder.Views;

/// <summary>
///     Interaction logic for AttachmentView.xaml
/// </summary>
public partial class AttachmentView
{
    #region Attachment

    /// <summary>
    ///     Regular Name of the attachment.
    /// </summary>
    private static readonly DependencyProperty AttachmentNameProperty = DependencyProperty.Register("AttachmentName",
        typeof(object), typeof(AttachmentView), new FrameworkPropertyMetadata(string.Empty), null);

    /// <summary>
    ///     Name of the attachment for this attachment view.
    /// </summary>
    public string AttachmentName
    {
        // The property is registered as object, so "as string" returns null for any non-string
        // value. The default is an empty string, not null.
        get => GetValue(AttachmentNameProperty) as string;
        set => SetValue(AttachmentNameProperty, value);
    }

    /// <summary>
    ///     URI of the Attachment File.
    /// </summary>
    private static readonly DependencyProperty AttachmentPathProperty = DependencyProperty.Register("AttachmentPath",
        typeof(object), typeof(AttachmentView), new FrameworkPropertyMetadata(string.Empty), null);

    /// <summary>
    ///     Attachment URI for this attachment view.
    /// </summary>
    public string AttachmentPath
    {
        get => GetValue(AttachmentPathProperty) as string;
        set => SetValue(AttachmentPathProperty, value);
    }

    /// <summary>
    ///     Description of the attachment.
    /// </summary>
    private static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description",
        typeof(object), typeof(AttachmentView), new FrameworkPropertyMetadata(null), null);

    /// <summary>
    ///     Gets the description of the attachment.
    /// </summary>
    public string Description
    {
        // Unlike the name and path, the description defaults to null.
        get => GetValue(DescriptionProperty) as string;
        set => SetValue(DescriptionProperty, value);
    }

    /// <summary>
    ///     Check name validation.
    /// </summary>
    private static readonly DependencyProperty FailedNameValidationProperty =
        DependencyProperty.Register("FailedNameValidation", typeof(bool), typeof(AttachmentView),
            new FrameworkPropertyMetadata(false), null);

    /// <summary>
    ///     Check name validation.
    /// </summary>
    public bool FailedNameValidation
    {
        get => (bool)GetValue(FailedNameValidationProperty);
        set => SetValue(FailedNameValidationProperty, value);
    }

    /// <summary>
    ///     Check URI validation.
    /// </summary>
    private static readonly DependencyProperty FailedUriValidationProperty =
        DependencyProperty.Register("FailedUriValidation", typeof(bool), typeof(AttachmentView),
            new FrameworkPropertyMetadata(false), null);

    /// <summary>
    ///     Check URI validation.
    /// </summary>
    public bool FailedUriValidation
    {
        get => (bool)GetValue(FailedUriValidationProperty);
        set => SetValue(FailedUriValidationProperty, value);
    }

    #endregion Attachment

    /// <summary>
    ///     Constructor.
    /// </summary>
    public AttachmentView()
    {
        InitializeComponent();
    }

    /// <summary>
    ///     If the user clicks on the textblocks instead of the textboxes, the text won't be highlighted. This
    ///     hack will Set focus on text and allow it to be edited.
    /// </summary>
    /// <param name="sender">The sender of the event</param>
    /// <param name="e">The event args</param>
    private void PresentationBase_Loaded(object sender, RoutedEventArgs e)
    {
        // The 200 ms timer delays selection until the boxes hold their bound text. Selecting any
        // earlier would select nothing.
        var selectionTimer = new DispatcherTimer();
        selectionTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
        selectionTimer.Tick += selectionTimer_Tick;
        selectionTimer.Start();
    }

    /// <summary>
    ///     The timer to select the text after the control gets the data context.
    /// </summary>
    /// <param name="sender">The DispatcherTimer.</param>
    /// <param name="e">The event args</param>
    private void selectionTimer_Tick(object sender, EventArgs e)
    {
        var dispatcherTimer = (DispatcherTimer)sender;
        // The timer stops on its first tick, so the selection and focus run only once per load.
        dispatcherTimer.Stop();
        dispatcherTimer = null;
        // Only one box can hold keyboard focus. The name box is selected and focused last, so
        // typing starts there.
        txtFile.SelectAll();
        txtDescription.SelectAll();
        txtName.SelectAll();
        txtName.Focus();
    }

    /// <summary>
    ///     Gets an attachment file.
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">The routed events.</param>
    private void btnBrowse_Click(object sender, RoutedEventArgs e)
    {
        // The current path is passed to the helper. A null result leaves AttachmentPath unchanged.
        Uri uri = OpenFileDialogHelper.GetUri("Attachment", "*.*", "All files (*.*)|*.*", AttachmentPath);

        if (uri != null)
        {
            // OriginalString keeps the text the Uri was created from, rather than an escaped form.
            AttachmentPath = uri.OriginalString;
        }
    }

    /// <summary>
    ///     OK Button execution.
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">The routed events.</param>
    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
        // Both flags are computed before testing, so name and path errors can be reported
        // together.
        FailedNameValidation = !StringManager.IsValidVariableName(AttachmentName, false);
        // The path is only checked for being non-blank; the file itself is not checked.
        FailedUriValidation = string.IsNullOrWhiteSpace(AttachmentPath);

        if (!FailedNameValidation && !FailedUriValidation)
        {
            // DialogResult becomes true only when both checks pass. On failure the window stays
            // open with the flags set.
            ParentWindow.DialogResult = true;
            ParentWindow.Close();
        }
    }

    /// <summary>
    ///     The Cancel button execution.
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">The routed events.</param>
    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        // Closing without setting DialogResult makes ShowDialog return false.
        ParentWindow.Close();
    }
}
