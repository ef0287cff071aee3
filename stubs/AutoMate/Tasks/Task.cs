// Stand-in for the task document model of the AutoMate.Tasks library: a task (its functions,
// variables and attachments) and the parts it is made of.
using System;
using System.Collections.Generic;
using System.IO;

namespace AutoMate.Tasks
{
    #region Task

    /// <summary>
    /// A task document: functions of steps, task variables and attached files, plus the
    /// versioning and managed-task data that a server keeps with it. TaskSerializer reads and
    /// writes it.
    /// </summary>
    public class Task
    {
        #region Fields

        private readonly List<Function> m_Functions = new List<Function>();
        private readonly List<Variable> m_Variables = new List<Variable>();
        private readonly List<Attachment> m_Attachments = new List<Attachment>();

        #endregion

        #region Properties

        /// <summary>Where the task is stored.</summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// The task's name: the file name without extension, or empty when it has no location.
        /// </summary>
        public string Name
        {
            get
            {
                if (Uri == null)
                {
                    return string.Empty;
                }
                string path = Uri.IsAbsoluteUri ? Uri.LocalPath : Uri.OriginalString;
                return Path.GetFileNameWithoutExtension(path);
            }
        }

        /// <summary>The functions of the task, Main first.</summary>
        public List<Function> Functions
        {
            get { return m_Functions; }
        }

        /// <summary>The task variables.</summary>
        public List<Variable> Variables
        {
            get { return m_Variables; }
        }

        /// <summary>The files attached to the task.</summary>
        public List<Attachment> Attachments
        {
            get { return m_Attachments; }
        }

        /// <summary>
        /// True when the file the task was read from holds its content encrypted. Until
        /// ITaskReader.DecryptAML has run with the right password, the task has no functions,
        /// variables or attachments.
        /// </summary>
        public bool AMLIsEncrypted { get; set; }

        /// <summary>Whether saves of the task are versioned.</summary>
        public bool IsVersioned { get; set; }

        /// <summary>The version number, raised by <see cref="UpdateVersion"/>.</summary>
        public int Version { get; set; }

        /// <summary>When the version was last raised (UTC).</summary>
        public DateTime LastModified { get; set; }

        /// <summary>An id the editor keeps with the task.</summary>
        public string MetaGuid { get; set; }

        /// <summary>Server data of a managed task, or null for a plain task.</summary>
        public ManagedTaskProperties ManagedTaskProperties { get; set; }

        /// <summary>True when the task is a managed (server) task.</summary>
        public bool HasManagedTaskProperties
        {
            get { return ManagedTaskProperties != null; }
        }

        /// <summary>
        /// The encrypted content as read from the file (salt, nonce and cipher text), held until
        /// it is decrypted.
        /// </summary>
        internal string EncryptedContent { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Raises the version number and stamps the time; called before each save.
        /// </summary>
        public void UpdateVersion()
        {
            Version++;
            LastModified = DateTime.UtcNow;
        }

        #endregion
    }

    /// <summary>
    /// Server data of a managed task.
    /// </summary>
    public class ManagedTaskProperties
    {
        /// <summary>The task's id on the server, e.g. "{GUID}".</summary>
        public string ID { get; set; }
    }

    #endregion

    #region Function

    /// <summary>
    /// A function of a task: its signature and its steps.
    /// </summary>
    public class Function : IStepBlock
    {
        private readonly List<IStep> m_Steps = new List<IStep>();
        private readonly List<FunctionParameter> m_Parameters = new List<FunctionParameter>();

        /// <summary>
        /// Creates an empty private function without a return value.
        /// </summary>
        public Function()
        {
            Name = string.Empty;
            Accessibility = AccessLevel.Private;
            ReturnType = AMVariableType.NONE;
        }

        /// <summary>The function's name.</summary>
        public string Name { get; set; }

        /// <summary>Who may call the function.</summary>
        public AccessLevel Accessibility { get; set; }

        /// <summary>The type of the returned value.</summary>
        public AMVariableType ReturnType { get; set; }

        /// <summary>The parameters, in order.</summary>
        public List<FunctionParameter> Parameters
        {
            get { return m_Parameters; }
        }

        /// <inheritdoc/>
        public List<IStep> Steps
        {
            get { return m_Steps; }
        }
    }

    /// <summary>
    /// A parameter of a function.
    /// </summary>
    public class FunctionParameter
    {
        /// <summary>The parameter's name.</summary>
        public string Name { get; set; }

        /// <summary>What the parameter is for.</summary>
        public string Description { get; set; }

        /// <summary>The value used when the caller gives none.</summary>
        public string DefaultValue { get; set; }

        /// <summary>Whether the caller may leave the parameter out.</summary>
        public bool IsOptional { get; set; }

        /// <summary>The parameter's type.</summary>
        public AMVariableType Type { get; set; }
    }

    #endregion

    #region Variable

    /// <summary>
    /// A task variable (or a runtime value shown in the inspect window).
    /// </summary>
    public class Variable
    {
        /// <summary>
        /// Creates a private text variable.
        /// </summary>
        public Variable()
        {
            Accessibility = AccessLevel.Private;
            Type = AMVariableType.Text;
            TextType = VariableTextType.Text;
        }

        /// <summary>The variable's name.</summary>
        public string Name { get; set; }

        /// <summary>Who may see the variable.</summary>
        public AccessLevel Accessibility { get; set; }

        /// <summary>The initial value.</summary>
        public string DefaultValue { get; set; }

        /// <summary>What the variable is for.</summary>
        public string Description { get; set; }

        /// <summary>The variable's kind.</summary>
        public AMVariableType Type { get; set; }

        /// <summary>Whether a text variable holds text or a number.</summary>
        public VariableTextType TextType { get; set; }

        /// <summary>First array dimension (0 = none).</summary>
        public int XSize { get; set; }

        /// <summary>Second array dimension (0 = none).</summary>
        public int YSize { get; set; }

        /// <summary>Third array dimension (0 = none).</summary>
        public int ZSize { get; set; }
    }

    #endregion

    #region Attachment

    /// <summary>
    /// A file attached to a task, with its bytes.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// Creates an attachment with the given id (a new id when empty).
        /// </summary>
        public Attachment(string uid)
        {
            Uid = string.IsNullOrEmpty(uid) ? Guid.NewGuid().ToString() : uid;
        }

        /// <summary>The attachment's id in the task.</summary>
        public string Uid { get; private set; }

        /// <summary>The file the bytes were read from.</summary>
        public Uri SourceUri { get; set; }

        /// <summary>The shown name.</summary>
        public string Name { get; set; }

        /// <summary>A description.</summary>
        public string Description { get; set; }

        /// <summary>When the file was attached.</summary>
        public DateTimeOffset DateAttached { get; set; }

        /// <summary>The file's bytes.</summary>
        public byte[] Content { get; set; }
    }

    #endregion

    #region Bookmark / Breakpoint

    /// <summary>
    /// The bookmarked lines (1-based step numbers) of one function.
    /// </summary>
    public class Bookmark
    {
        private List<int> m_Lines = new List<int>();

        /// <summary>The function the lines belong to.</summary>
        public string FunctionName { get; set; }

        /// <summary>The 1-based step numbers.</summary>
        public List<int> Lines
        {
            get { return m_Lines; }
            set { m_Lines = value ?? new List<int>(); }
        }
    }

    /// <summary>
    /// The lines (1-based step numbers) of one function where a run pauses.
    /// </summary>
    public class Breakpoint
    {
        private List<int> m_Lines = new List<int>();

        /// <summary>The function the lines belong to.</summary>
        public string FunctionName { get; set; }

        /// <summary>The 1-based step numbers.</summary>
        public List<int> Lines
        {
            get { return m_Lines; }
            set { m_Lines = value ?? new List<int>(); }
        }
    }

    #endregion
}
