/*
 * Runs the standard print command for the viewer, then raises the PrintEnded routed command twice:
 * first on the nearest enclosing UserControl found in the visual tree, then on the application's
 * main window.
 */
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder;
using AutoMate.TaskBuilder.HelpersUI;
using System.Windows.Controls;

namespace BelveNex.TaskBuilder.Controls
{
    public class AMDocumentViewer : DocumentViewer
    {
        protected override void OnPrintCommand()
        {
            base.OnPrintCommand();
            UserControl parentControl = WPFHelper.GetParentDependencyObjectFromVisualTree(this, typeof(UserControl)) as UserControl;
            TaskBuilderRoutedCommands.PrintEnded.Execute(null, parentControl);
            TaskBuilderRoutedCommands.PrintEnded.Execute(null, App.Instance.MainWindow);
               
        }
    }
}
