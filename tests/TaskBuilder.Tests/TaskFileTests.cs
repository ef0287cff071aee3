using System;
using System.IO;
using System.Linq;
using AutoMate.TaskBuilder.Constructs;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.Tasks;
using Xunit;

namespace AutoMate.TaskBuilder.Tests
{
    /// <summary>
    /// Task files: the bookmarks, breakpoints and watches that Save writes beside a task
    /// and Open reads back before TaskViewModel.FromTask applies them.
    /// </summary>
    public class TaskFileTests : IDisposable
    {
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "tb-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_Folder))
            {
                Directory.Delete(m_Folder, true);
            }
        }

        [Fact]
        public void OpenTaskIsFoundByUriAndByNameWithoutExtension()
        {
            // The workspace finds an open task by its location (FindTaskByUri, ContainsTask) and
            // by its name (FindTaskByName), so Open shows it rather than opening it twice.
            Uri uri = new Uri(Path.Combine(Path.GetTempPath(), "Report.aml"));
            Assert.True(TaskViewModel.AreUrisEqual(uri, new Uri(uri.LocalPath)));
            Assert.True(TaskViewModel.AreUrisEqual(null, null));
            Assert.False(TaskViewModel.AreUrisEqual(uri, null));
            Assert.False(TaskViewModel.AreUrisEqual(null, uri));

            Assert.Equal("Report", TaskViewModel.GetTaskName("Report.aml"));
            Assert.Equal("Report", TaskViewModel.GetTaskName("Report"));
            Assert.Equal(string.Empty, TaskViewModel.GetTaskName(null));
        }

        [Fact]
        public void SavedPreferencesAreReadBackPerFunction()
        {
            UserTaskPreferences saved = new UserTaskPreferences();
            Bookmark bookmark = new Bookmark { FunctionName = "Main" };
            bookmark.Lines.AddRange(new[] { 1, 4 });
            Breakpoint breakpoint = new Breakpoint { FunctionName = "Cleanup" };
            breakpoint.Lines.Add(2);
            saved.Bookmarks.Add(bookmark);
            saved.Breakpoints.Add(breakpoint);
            saved.Watches.Add(new Watch { Expression = "%count% + 1" });

            // The Tasks folder does not exist before the first save.
            string path = Path.Combine(m_Folder, "Tasks", "task.xml");
            saved.Save(path);
            UserTaskPreferences read = new UserTaskPreferences();
            read.LoadFile(path);

            Assert.Equal("Main", read.Bookmarks.Single().FunctionName);
            Assert.Equal(new[] { 1, 4 }, read.Bookmarks.Single().Lines);
            Assert.Equal("Cleanup", read.Breakpoints.Single().FunctionName);
            Assert.Equal(new[] { 2 }, read.Breakpoints.Single().Lines);
            Assert.Equal("%count% + 1", read.Watches.Single().Expression);
        }

        [Fact]
        public void MissingOrDamagedFileLeavesEmptyListsAndDoesNotThrow()
        {
            // Open reads this file inside the try that cancels the whole open on any error.
            Directory.CreateDirectory(m_Folder);
            string damaged = Path.Combine(m_Folder, "damaged.xml");
            File.WriteAllText(damaged, "<UserTaskPreferences><Bookmarks><Bookmark>");

            foreach (string path in new[] { Path.Combine(m_Folder, "missing.xml"), damaged })
            {
                UserTaskPreferences read = new UserTaskPreferences();
                read.LoadFile(path);

                Assert.Empty(read.Bookmarks);
                Assert.Empty(read.Breakpoints);
                Assert.Empty(read.Watches);
            }
        }
    }
}
