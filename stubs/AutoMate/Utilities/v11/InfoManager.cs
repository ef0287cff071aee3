// Stand-in for the installation information of the AutoMate.Utilities.v11 library: where the
// program, its preferences, task folders and settings files live, all under this machine's user's
// folders (Environment.SpecialFolder), and which edition is installed.

using System;
using System.IO;

namespace AutoMate.Utilities.v11
{
    /// <summary>
    /// Answers where the program and its files are.
    /// </summary>
    public static class InfoManager
    {
        #region Constants
        /// <summary>
        /// The folder name used under the user's and the machine's application data folders.
        /// </summary>
        private const string c_ProductFolder = "TORREVAN";
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether the installed edition is the BPA edition. This build is
        /// the desktop edition.
        /// </summary>
        public static bool IsBPA
        {
            get { return false; }
        }
        #endregion

        #region Program Paths
        /// <summary>
        /// Gets the folder of the running program.
        /// </summary>
        public static string GetExePath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Gets the preferences folder of the desktop edition for the current user.
        /// </summary>
        public static string GetDefaultAMTADesktopUserPrefsPath()
        {
            return Path.Combine(GetUserDataPath(), "Desktop");
        }

        /// <summary>
        /// Gets the preferences folder of the BPA edition for the current user.
        /// </summary>
        public static string GetDefaultAMADesktopUserPrefsPath()
        {
            return Path.Combine(GetUserDataPath(), "BPA");
        }

        /// <summary>
        /// Gets the path of the current user's managed task list (ATL) file.
        /// </summary>
        public static string GetDefaultATLFilePathAndName()
        {
            return Path.Combine(GetUserDataPath(), "ManagedTasks.atl");
        }

        /// <summary>
        /// Gets the path of this machine's task service configuration file.
        /// </summary>
        public static string GetTaskServiceConfigFilePathAndName()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                c_ProductFolder,
                "TaskService.config");
        }

        /// <summary>
        /// Gets the current user's default folder for task files.
        /// </summary>
        public static string GetUsersDefaultTaskPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), c_ProductFolder + " Tasks");
        }

        /// <summary>
        /// Gets the current user's folder for temporary files.
        /// </summary>
        public static string GetUsersTempPath()
        {
            return Path.GetTempPath();
        }
        #endregion

        #region Web Pages
        /// <summary>
        /// Gets the address of the resource center page: a page of the program's documentation
        /// folder.
        /// </summary>
        public static string GetResouceCenterUrl()
        {
            return GetDocumentationPage("ResourceCenter.html");
        }

        /// <summary>
        /// Gets the address of the product information page: a page of the program's documentation
        /// folder.
        /// </summary>
        public static string GetProductInfoUrl()
        {
            return GetDocumentationPage("ProductInfo.html");
        }

        /// <summary>
        /// Gets the address of the main landing page: a page of the program's documentation folder.
        /// </summary>
        public static string GetMainLandingPage()
        {
            return GetDocumentationPage("index.html");
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Gets the current user's data folder of the program.
        /// </summary>
        private static string GetUserDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), c_ProductFolder);
        }

        /// <summary>
        /// Gets the file address of a page in the Docs folder beside the program (the help
        /// stand-in opens its help page through it too).
        /// </summary>
        internal static string GetDocumentationPage(string pageName)
        {
            return new Uri(Path.Combine(GetExePath(), "Docs", pageName)).AbsoluteUri;
        }
        #endregion
    }
}
