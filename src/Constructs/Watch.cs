using System.Runtime.Serialization;

namespace AutoMate.TaskBuilder.Constructs
{
    /// <summary>
    /// An expression on a task's watch list, saved with the task's user preferences.
    /// </summary>
    [DataContract]
    public class Watch
    {
        #region Public Properties
        /// <summary>
        /// The expression that is evaluated while the task is debugged.
        /// </summary>
        [DataMember]
        public string Expression { get; set; }
        #endregion
    }
}
