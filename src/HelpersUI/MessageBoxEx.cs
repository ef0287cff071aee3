using AutoMate.TaskBuilder.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace AutoMate.TaskBuilder.HelpersUI
{
    /// <summary>
    /// Which set of buttons a message dialog shows; the caller maps the pressed one to
    /// MessageBoxHelperResult.
    /// </summary>
    public enum MessageBoxHelperButton
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel
    }
    public enum MessageBoxHelperImage
    {
        i,
        X,
        Exclamation,
        None,
        Question,
        /// <summary>The information icon (same as i).</summary>
        Info = i,
        /// <summary>The information icon (same as i).</summary>
        info = i,
        /// <summary>The warning icon (same as Exclamation).</summary>
        Warning = Exclamation,

    }

    /// <summary>
    /// None is a member of its own, so a dialog closed without a choice can be told apart from
    /// Cancel or No.
    /// </summary>
    public enum MessageBoxHelperResult
    {
        Cancel,
        No,
        None,
        OK,
        Yes
    }

}
