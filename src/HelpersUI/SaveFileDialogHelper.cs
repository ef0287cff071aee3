/*
 * Shows a save-file dialog on the UI thread and returns the chosen path as a Uri, or null on
 * cancel. Before the dialog opens, a relative path passed in is moved into the preferences'
 * default task location. A rooted path is used as it is.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace AutoMate.TaskBuilder.HelpersUI
{
    internal class SaveFileDialogHelper
    {
        private SaveFileDialogHelper()
        {
        }

        public static Uri GetUri(string title, string filepath, string defaultExtension, string filter, bool overwritePrompt = true)
        {
            Uri _returnResult = null;

            // if the filepath was not given, default the dialog to the default task location.

            if ((filepath != null) && (Path.IsPathRooted(filepath) == false))
            {
                // Only the file-name part survives: "sub\report" becomes
                // DefaultTaskLocation\report.aml, while "report.txt" becomes
                // DefaultTaskLocation\report.txt.
                var _extension = Path.GetExtension(filepath);
                if (string.IsNullOrEmpty(_extension))
                {
                    _extension = ".aml";
                    filepath = Path.Combine(App.Instance.Preferences.DefaultTaskLocation, Path.GetFileName(filepath) + _extension);
                }
                else
                {
                    filepath = Path.Combine(App.Instance.Preferences.DefaultTaskLocation, Path.GetFileName(filepath));
                }
            }

            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate ()
                {
                    var _param = new SaveFileDialog();
                    var _filename = Path.GetFileName(filepath);
                    var _directory = Path.GetDirectoryName(filepath);
                    // A null filepath leaves both name and directory null here, so the dialog
                    // opens in the default task location with no name filled in.
                    if (string.IsNullOrEmpty(_directory))
                    {
                        _directory = App.Instance.Preferences.DefaultTaskLocation;
                    }

                    _param.Title = title;
                    _param.FileName = _filename;
                    _param.InitialDirectory = _directory;
                    _param.DefaultExt = defaultExtension;
                    _param.Filter = filter;
                    // With overwritePrompt false, the dialog accepts an existing file without
                    // asking.
                    _param.OverwritePrompt = overwritePrompt;

                    var result = _param.ShowDialog();
                    if (result == true)
                    {
                        _returnResult = new Uri(_param.FileName);
                    }
                }));

            return _returnResult;
        }
    }
}
