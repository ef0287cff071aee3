/*
 * Shows an open-file dialog on the UI thread and returns the chosen file as a Uri, or null when
 * the dialog is cancelled or closed. When no file name is given, the dialog starts in the
 * preferences' default task location. When a name is given, no initial directory is set, and the
 * dialog works from the name alone.
 */
using System;
using Microsoft.Win32;

namespace AutoMate.TaskBuilder.HelpersUI
{
    internal class OpenFileDialogHelper
    {
        private OpenFileDialogHelper()
        {
        }

        public static Uri GetUri(string title, string defaultExtension, string filter, string fileName = null)
        {
            Uri _returnResult = null;
            string _initialDirectory = null;

            // if the filename was not given, default the dialog to the default task location
            if (fileName == null)
            {
                _initialDirectory = App.Instance.Preferences.DefaultTaskLocation;
            }

            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate ()
                {
                    var _param = new OpenFileDialog
                    {
                        Title = title,
                        Filter = filter,
                        DefaultExt = defaultExtension,
                        InitialDirectory = _initialDirectory,
                        FileName = fileName
                    };

                    var result = _param.ShowDialog();
                    // ShowDialog returns a nullable bool, so only an explicit true counts as a
                    // choice.
                    if (result == true)
                    {
                        _returnResult = new Uri(_param.FileName);
                    }
                }));

            return _returnResult;
        }
    }
}
