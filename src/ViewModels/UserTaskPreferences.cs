using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using AutoMate.Tasks;
using AutoMate.TaskBuilder.Constructs;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// The user's own data about one task that is not saved in the task file: the bookmarks,
    /// breakpoints and watches, kept in a file of the user's preferences folder.
    /// </summary>
    public class UserTaskPreferences
    {
        #region Data
        private List<Bookmark> m_Bookmarks = new List<Bookmark>();
        private List<Breakpoint> m_Breakpoints = new List<Breakpoint>();
        private List<Watch> m_Watches = new List<Watch>();
        #endregion

        #region Public Properties
        /// <summary>
        /// The bookmarked step numbers of each function.
        /// </summary>
        public List<Bookmark> Bookmarks
        {
            get { return m_Bookmarks; }
            set { m_Bookmarks = value ?? new List<Bookmark>(); }
        }

        /// <summary>
        /// The step numbers of each function that have a breakpoint.
        /// </summary>
        public List<Breakpoint> Breakpoints
        {
            get { return m_Breakpoints; }
            set { m_Breakpoints = value ?? new List<Breakpoint>(); }
        }

        /// <summary>
        /// The expressions of the task's watch list.
        /// </summary>
        public List<Watch> Watches
        {
            get { return m_Watches; }
            set { m_Watches = value ?? new List<Watch>(); }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the file that holds the preferences of the task with the given managed id.
        /// </summary>
        public static string GetFilePath(string taskId)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(taskId ?? string.Empty));
                string name = BitConverter.ToString(hash).Replace("-", string.Empty) + ".xml";
                return Path.Combine(App.Instance.TORREVANUserPreferencesPath, "Tasks", name);
            }
        }

        /// <summary>
        /// Gets the file that holds the preferences of the task at the given location.
        /// </summary>
        public static string GetFilePath(Uri taskUri)
        {
            return GetFilePath(taskUri == null ? null : taskUri.AbsoluteUri.ToLowerInvariant());
        }

        /// <summary>
        /// Takes the bookmarks, breakpoints and watches as the task view model holds them now.
        /// </summary>
        public void GetLatestChanges(TaskViewModel task)
        {
            m_Bookmarks = new List<Bookmark>();
            m_Breakpoints = new List<Breakpoint>();
            foreach (FunctionViewModel function in task.Functions)
            {
                Bookmark bookmark = new Bookmark { FunctionName = function.Name };
                Breakpoint breakpoint = new Breakpoint { FunctionName = function.Name };
                for (int i = 0; i < function.Steps.Count; i++)
                {
                    // Step numbers are 1-based, as FunctionViewModel.FromFunction reads them.
                    if (function.Steps[i].IsBookmarkSet)
                    {
                        bookmark.Lines.Add(i + 1);
                    }
                    if (function.Steps[i].IsBreakpointSet)
                    {
                        breakpoint.Lines.Add(i + 1);
                    }
                }
                m_Bookmarks.Add(bookmark);
                m_Breakpoints.Add(breakpoint);
            }
            m_Watches = task.WatchCollection.Items.OfType<WatchViewModel>().Select(w => w.ToWatch()).ToList();
        }

        /// <summary>
        /// Reads the preferences from the given file; a task without a file, or with a damaged one,
        /// keeps empty lists, so the task itself still opens.
        /// </summary>
        public void LoadFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            using (FileStream stream = File.OpenRead(path))
            {
                UserTaskPreferences read;
                try
                {
                    read = (UserTaskPreferences)new XmlSerializer(typeof(UserTaskPreferences)).Deserialize(stream);
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                Bookmarks = read.Bookmarks;
                Breakpoints = read.Breakpoints;
                Watches = read.Watches;
            }
        }

        /// <summary>
        /// Writes the preferences to the given file.
        /// </summary>
        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(UserTaskPreferences)).Serialize(stream, this);
            }
        }
        #endregion
    }
}
