// Stand-in for the error reporting of the AutoMate.Utilities.v11 library: an error is written to
// the trace and to the current user's error log, and shown to the user when asked.

using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace AutoMate.Utilities.v11
{
    /// <summary>
    /// Records errors and, when asked, tells the user about them.
    /// </summary>
    public static class ExceptionManager
    {
        #region Constants
        /// <summary>
        /// The name of the error log in the current user's preferences folder.
        /// </summary>
        private const string c_LogFileName = "Errors.log";

        /// <summary>
        /// The source name used when the caller gives none.
        /// </summary>
        private const string c_DefaultSource = "TORREVAN";
        #endregion

        #region Methods
        /// <summary>
        /// Records an error.
        /// </summary>
        /// <param name="exception">The error.</param>
        public static void HandleException(Exception exception)
        {
            HandleException(c_DefaultSource, exception, false);
        }

        /// <summary>
        /// Records an error that happened in the given part of the program.
        /// </summary>
        /// <param name="source">The part of the program, used as the log entry's source and the
        /// message box title.</param>
        /// <param name="exception">The error.</param>
        /// <param name="notifyUser">Whether the user is shown the error's message.</param>
        public static void HandleException(string source, Exception exception, bool notifyUser = false)
        {
            if (exception == null)
            {
                return;
            }

            source = string.IsNullOrEmpty(source) ? c_DefaultSource : source;
            string entry = string.Format("{0:u} [{1}] {2}", DateTime.Now, source, exception);
            Trace.TraceError(entry);

            try
            {
                string folder = InfoManager.GetDefaultAMTADesktopUserPrefsPath();
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, c_LogFileName), entry + Environment.NewLine);
            }
            catch (Exception logException)
            {
                // The log is only a record; a log that cannot be written must not hide the error.
                Trace.TraceError("The error log could not be written: {0}", logException.Message);
            }

            if (notifyUser)
            {
                MessageBox.Show(exception.Message, source, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
