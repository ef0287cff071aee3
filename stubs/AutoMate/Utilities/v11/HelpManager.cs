// Stand-in for the help opener of the AutoMate.Utilities.v11 library: it opens a topic of the
// program's compiled help file (TORREVAN.chm beside the program) by topic number, or without that
// file the help page of the Docs folder with the topic number as its fragment.

using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace AutoMate.Utilities.v11
{
    /// <summary>
    /// Opens help topics.
    /// </summary>
    public static class HelpManager
    {
        #region Constants
        /// <summary>
        /// The help file beside the program.
        /// </summary>
        private const string c_HelpFileName = "TORREVAN.chm";

        /// <summary>
        /// The help page of the Docs folder beside the program, opened when there is no help file.
        /// </summary>
        private const string c_HelpPageName = "Help.html";
        #endregion

        #region Methods
        /// <summary>
        /// Opens a help topic; None opens the help file's contents.
        /// </summary>
        /// <param name="topic">The topic.</param>
        public static void OpenTopic(HelpTopics topic)
        {
            OpenTopic((int)topic);
        }

        /// <summary>
        /// Opens the help topic with the given number; 0 opens the help file's contents. Without a
        /// help file the help page opens through the shell, at "#" and the topic number.
        /// </summary>
        /// <param name="topicId">The topic number.</param>
        public static void OpenTopic(int topicId)
        {
            string helpFile = Path.Combine(InfoManager.GetExePath(), c_HelpFileName);
            if (!File.Exists(helpFile))
            {
                Process.Start(new ProcessStartInfo(InfoManager.GetDocumentationPage(c_HelpPageName) + "#" + topicId) { UseShellExecute = true });
                return;
            }

            if (topicId <= 0)
            {
                Help.ShowHelp(null, helpFile, HelpNavigator.TableOfContents);
            }
            else
            {
                Help.ShowHelp(null, helpFile, HelpNavigator.TopicId, topicId.ToString());
            }
        }
        #endregion
    }
}
