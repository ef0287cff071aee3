using System.Runtime.Serialization;

namespace AutoMate.TaskBuilder.Constructs
{
    /// <summary>
    /// A saved group of steps, kept as their AML markup, that can be inserted into a task again.
    /// </summary>
    [DataContract]
    public class SnippetItem : MyActionItem
    {
        #region Public Properties
        /// <summary>
        /// The AML markup of the snippet's steps, one step a line.
        /// </summary>
        [DataMember]
        public string AmlMarkup { get; set; }
        #endregion
    }
}
