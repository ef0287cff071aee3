using System.Collections.Generic;
using System.Windows.Documents;

namespace AutoMate.TaskBuilder.Constructs
{
    /// <summary>
    /// A print job of one task: a flow document for each function that is printed, with the
    /// function's name, and the task's name for the page header and footer.
    /// </summary>
    public class TaskPrintConstruct
    {
        #region Private Fields
        private readonly Dictionary<FlowDocument, string> m_FunctionDocuments = new Dictionary<FlowDocument, string>();
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an empty print job for the named task.
        /// </summary>
        public TaskPrintConstruct(string taskName)
        {
            TaskName = taskName;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The name of the task that is printed.
        /// </summary>
        public string TaskName { get; private set; }

        /// <summary>
        /// The document of each function still to print, keyed to the function's name.
        /// </summary>
        public Dictionary<FlowDocument, string> FunctionDocuments
        {
            get { return m_FunctionDocuments; }
        }
        #endregion
    }
}
