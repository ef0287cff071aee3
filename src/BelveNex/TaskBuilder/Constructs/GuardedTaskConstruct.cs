using System;
using System.Collections.Generic;
using System.IO;
using AutoMate.Constructs.v11;
using AutoMate.Utilities.v11;
using VariableType = AutoMate.Constructs.v11.VariableType;

namespace BelveNex.TaskBuilder.Constructs
{
    /// <summary>
    /// A construct for guarding a task builder task with source control.
    /// </summary>
    internal class GuardedTaskConstruct
    {
        #region Member Variables
        /// <summary>
        /// The list instance is readonly and exposed directly, so callers can edit its contents
        /// while loading always reuses the same list.
        /// </summary>
        private readonly List<VariableConstruct> m_SharedVariables = new List<VariableConstruct>();
        private InterpreterSettingsConstruct m_Settings = new InterpreterSettingsConstruct();
        #endregion

        //##########################################################################################################
        #region Properties
        /// <summary>
        /// Gets or sets the task URI.
        /// </summary>
        public Uri TaskUri { get; set; }

        /// <summary>
        /// Gets or sets the task LABEL.
        /// </summary>
        public string TaskLabel { get; set; }

        /// <summary>
        /// Gets or sets the amta handle value.
        /// </summary>
        public IntPtr AMTAHandle { get; set; }

        /// <summary>
        /// Gets or sets the name of the remote host.
        /// </summary>
        public string RemoteHostName { get; set; }

        /// <summary>
        /// Gets or sets the remote task ID.
        /// </summary>
        public string RemoteTaskID { get; set; }

        /// <summary>
        /// Gets or sets the workflow item ID.
        /// </summary>
        public string WorkflowItemID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is new.
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is versioned.
        /// </summary>
        public bool IsVersioned { get; set; }

        /// <summary>
        /// Gets or sets the credential users.
        /// </summary>
        public string CredentialUsers { get; set; }

        /// <summary>
        /// Gets the path to guarded task file.
        /// </summary>
        public string ServerBinaryPath { get; private set; }

        /// <summary>
        /// Gets the shared variables.
        /// </summary>
        public List<VariableConstruct> SharedVariables
        {
            get { return m_SharedVariables; }
        }
        /// <summary>
        /// Gets or sets to step.
        /// </summary>
        public string JumpTo { get; set; }

        /// <summary>
        /// Gets or sets the instance ID.
        /// </summary>
        public string InstanceID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="GuardedTaskConstruct"/> is read only.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="GuardedTaskConstruct"/> is run restricted.
        /// </summary>
        public bool IsRunRestricted { get; set; }

        /// <summary>
        /// Gets or sets interpreter settings.
        /// </summary>
        public InterpreterSettingsConstruct InterpreterSettings
        {
            get { return m_Settings; }
            set { m_Settings = value; }
        }

        #endregion

        //##########################################################################################################
        #region Methods
        /// <summary>
        /// Loads the shared variables.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public void LoadSharedVariables(string filePath)
        {
            // The list is cleared before reading, so a failed load leaves it empty or only partly
            // filled rather than keeping the earlier variables.
            m_SharedVariables.Clear();
            try
            {
                var variableData = FileUtilities.ReadAllLines(filePath);
                var seperator = new string[] { "||" };

                foreach (string variableLine in variableData)
                {
                    // Each line must have at least six "||"-separated fields in this order: name,
                    // data type, variable type, initial value, current value, description. Fields
                    // after the sixth are ignored.
                    string[] variableItems = variableLine.Split(seperator, StringSplitOptions.None);

                    var variable = new VariableConstruct();

                    ((ObjectConstruct)variable).Name = variableItems[0];
                    // Enum names are matched without regard to case; an unknown name throws, which
                    // ends the loop.
                    variable.DataType = (GlobalDataType)Enum.Parse(typeof(GlobalDataType), variableItems[1], true);
                    variable.VariableType = (VariableType)Enum.Parse(typeof(VariableType), variableItems[2], true);
                    variable.InitalValue = variableItems[3];
                    variable.CurrentValue = variableItems[4];
                    variable.Description = variableItems[5];
                    m_SharedVariables.Add(variable);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the server binaries.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public void LoadServerBinaries(string filePath)
        {
            try
            {
                // The path is recorded before anything else, so it stays set even when reading the
                // metadata then throws.
                ServerBinaryPath = filePath;
                var taskFileInfo = new FileInfo(filePath);

                // The metadata file is expected next to the task file, in the same directory.
                string historyFilePath = Path.Combine(taskFileInfo.DirectoryName, "MetaData.txt");

                if (File.Exists(historyFilePath))
                {
                    var fileLines = FileUtilities.ReadAllText(historyFilePath);

                    // The file is split only on '\n', so with CRLF line endings each value keeps a
                    // trailing '\r'. Boolean.Parse allows surrounding whitespace, but the two ID
                    // strings keep the '\r'.
                    string[] taskInfo = fileLines.Split('\n');

                    // String.Split always returns at least one element, so this check always
                    // passes; an empty file sets RemoteTaskID to an empty string.
                    if (taskInfo.Length > 0)
                    {
                        RemoteTaskID = taskInfo[0];
                    }

                    if (taskInfo.Length > 1)
                    {
                        WorkflowItemID = taskInfo[1];
                    }

                    if (taskInfo.Length > 2)
                    {
                        // A third line that is not "true" or "false" throws FormatException, and
                        // the catch below rethrows it.
                        IsNew = Boolean.Parse(taskInfo[2]);
                    }
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows the exception with its original stack trace, so any
                // failure here still reaches the caller.
                throw;
            }
        }
        #endregion
    }
}
