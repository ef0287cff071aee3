/*
 * Tests how GuardedTaskConstruct reads the files named on a command line: a shared-variables file
 * with one "||"-separated variable per line (name, data type, variable type, initial value,
 * current value, description), and a task path whose folder may hold a MetaData.txt. xUnit builds
 * a new instance for each test, so each test gets its own empty temporary folder, created in the
 * constructor and deleted in Dispose.
 */
using System;
using System.IO;
using AutoMate.Constructs.v11;
using BelveNex.TaskBuilder.Constructs;
using Xunit;

namespace AutoMate.TaskBuilder.Tests
{
    /// <summary>
    /// The files that a /paramsfilename command line names with /sharedvars and /serverbin.
    /// </summary>
    public class CommandLineTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests that run side by side from reading each other's
        /// files.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "tb-cmdline-" + Guid.NewGuid().ToString("N"));

        public CommandLineTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        public void Dispose()
        {
            // Recursive delete, because the folder still holds the files that Write created.
            Directory.Delete(m_Folder, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(m_Folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void SharedVariablesFileGivesOneVariablePerLine()
        {
            var gtc = new GuardedTaskConstruct();
            // Type words are given in mixed case ("number", "TEXT", "Array") and the second line
            // has empty fields, yet both lines load, as the asserts show.
            gtc.LoadSharedVariables(Write("vars.txt", "count||number||variable||1||5||the count\nnames||TEXT||Array||||x||\n"));

            Assert.Equal(2, gtc.SharedVariables.Count);
            VariableConstruct count = gtc.SharedVariables[0];
            Assert.Equal(new object[] { "count", GlobalDataType.Number, VariableType.Variable, "1", "5", "the count" },
                new object[] { count.Name, count.DataType, count.VariableType, count.InitalValue, count.CurrentValue, count.Description });
            Assert.Equal(VariableType.Array, gtc.SharedVariables[1].VariableType);
        }

        [Fact]
        public void SharedVariablesLoadReplacesTheListAndStopsQuietlyAtABadLine()
        {
            var gtc = new GuardedTaskConstruct();
            gtc.LoadSharedVariables(Write("old.txt", "old||Text||Variable||||||\n"));

            // "Colour" on the second line is not a data type; only "first" survives, so the old
            // list is replaced and loading ends at the bad line without throwing.
            gtc.LoadSharedVariables(Write("new.txt", "first||Text||Variable||a||b||c\nsecond||Colour||Variable||a||b||c\nthird||Text||Variable||a||b||c\n"));

            Assert.Equal("first", Assert.Single(gtc.SharedVariables).Name);
        }

        [Fact]
        public void ServerBinaryReadsTheMetaDataBesideIt()
        {
            // Lines are the remote task ID, the workflow item ID and the new flag; task.aml itself
            // is never written.
            Write("MetaData.txt", "task-7\nitem-9\ntrue");
            var gtc = new GuardedTaskConstruct();
            string task = Path.Combine(m_Folder, "task.aml");

            gtc.LoadServerBinaries(task);

            Assert.Equal(new object[] { task, "task-7", "item-9", true },
                new object[] { gtc.ServerBinaryPath, gtc.RemoteTaskID, gtc.WorkflowItemID, gtc.IsNew });
        }

        [Fact]
        public void ServerBinaryWithoutMetaDataKeepsOnlyThePath()
        {
            var gtc = new GuardedTaskConstruct();
            string task = Path.Combine(m_Folder, "task.aml");

            gtc.LoadServerBinaries(task);

            Assert.Equal(task, gtc.ServerBinaryPath);
            Assert.Null(gtc.RemoteTaskID);
            Assert.False(gtc.IsNew);
        }

        [Fact]
        public void ServerBinaryMetaDataWithABadNewFlagThrowsToTheCommandLineParser()
        {
            Write("MetaData.txt", "task-7\nitem-9\nmaybe");
            var gtc = new GuardedTaskConstruct();
            string task = Path.Combine(m_Folder, "task.aml");

            // "maybe" is not a boolean, yet the path is still set, so it is stored before the
            // metadata is parsed.
            Assert.Throws<FormatException>(() => gtc.LoadServerBinaries(task));
            Assert.Equal(task, gtc.ServerBinaryPath);
        }
    }
}
