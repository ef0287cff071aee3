/*
 * Dialog that asks for a new color scheme name and accepts it only when it is non-blank, passes
 * StringManager.ValidateConstructName and does not clash with any name given at construction. The
 * caller passes the existing names, shows the dialog, and reads NewName once DialogResult is true;
 * FailedValidation, together with the validator's message, shows why OK was refused.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.Controls;
using AutoMate.Utilities.v11;

namespace AutoMate.TaskBuilder.Views;

public partial class ColorSchemeNameView
{
    #region NewName

    /// <summary>
    ///     New name to use.
    /// </summary>
    private static readonly DependencyProperty NewNameProperty = DependencyProperty.Register("NewName",
        typeof(object), typeof(ColorSchemeNameView), new FrameworkPropertyMetadata(string.Empty), null);

    /// <summary>
    ///     New name to use.
    /// </summary>
    public string NewName
    {
        get => GetValue(NewNameProperty).ToString();
        set => SetValue(NewNameProperty, value);
    }

    private List<string> m_CurrentNames;

    /// <summary>
    ///     Indicates if validation has been done.
    /// </summary>
    private static readonly DependencyProperty FailedValidationProperty =
        DependencyProperty.Register("FailedValidation", typeof(bool), typeof(ColorSchemeNameView),
            new FrameworkPropertyMetadata(false), null);

    /// <summary>
    ///     Indicates if validation has been done.
    /// </summary>
    public bool FailedValidation
    {
        get => (bool)GetValue(FailedValidationProperty);
        set => SetValue(FailedValidationProperty, value);
    }

    #endregion NewName

    /// <summary>
    ///     Constructor.
    /// </summary>
    public ColorSchemeNameView(IEnumerable<string> currentNames)
    {
        // Snapshot of the existing names; btnOK_Click checks duplicates against this list, not
        // against the caller's sequence.
        m_CurrentNames = new List<string>(currentNames);
        InitializeComponent();

        // HACK
        Task.Factory.StartNew(() =>
        {
            // Runs on a pool thread, so the 500 ms wait gives the view time to load without
            // blocking the UI thread.
            System.Threading.Thread.Sleep(500);

            // Text box calls must run on the dispatcher's thread, so the selection and focus are
            // marshalled back there.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() =>
                {
                    txtNewName.SelectAll();
                    txtNewName.Focus();
                }));
        });
    }

    /// <summary>
    ///     OK Button
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
        // Blank names are rejected first, so ValidateConstructName only sees non-blank text.
        if (string.IsNullOrWhiteSpace(NewName) || !StringManager.ValidateConstructName(NewName))
        {
            validator.ControlErrorMessage = R.ValidationProvideValidName;
            FailedValidation = true;
        }
        else if (m_CurrentNames.Contains(NewName) || m_CurrentNames.Contains(NewName.Replace(' ', '_')))
        {
            // A name also counts as taken when its underscore form exists; for example, "Dark
            // Blue" is refused if "Dark_Blue" is already listed.
            validator.ControlErrorMessage = R.ValidationProvideNotDuplicateName;
            FailedValidation = true;
        }
        else
        {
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
        ParentWindow.DialogResult = false;
        ParentWindow.Close();
    }
}
