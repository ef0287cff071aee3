/*
 * Shows a folder picker on the application's UI thread and returns the chosen folder as a Uri, or
 * null if the user cancels.
 */
namespace AutoMate.TaskBuilder.HelpersUI
{
    using System;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Interop;
    using System.Windows.Threading;

    using AutoMate.Tasks;

    /// <summary>
    /// A helper class for wrapping dialog invocations to create a shorter, more-readable problem domain specific API.
    /// </summary>
    internal class OpenFolderDialogHelper
    {
        private OpenFolderDialogHelper()
        {
            //Do not construct...static helper method only.
        }

        public static Uri GetUri(string startingPath = null)
        {
            Uri folderLocation = null;

            // Invoke runs synchronously on the dispatcher, so folderLocation has already been
            // assigned when the method returns, even when it is called from another thread.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                using (var openFolderDialog = new FolderBrowserDialog())
                {
                    // Only null falls back to the preferred default task location. An empty string
                    // is passed to the dialog as it stands.
                    if (startingPath == null)
                    {
                        openFolderDialog.SelectedPath = App.Instance.Preferences.DefaultTaskLocation;
                    }
                    else
                    {
                        openFolderDialog.SelectedPath = startingPath;
                    }

                    if (openFolderDialog.ShowDialog() == DialogResult.OK)
                    {
                        folderLocation = new Uri(openFolderDialog.SelectedPath);
                    }
                }
            }
            ));

            return folderLocation;
        }
    }
}
