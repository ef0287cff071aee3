using System;
using System.Runtime.Serialization;

namespace AutoMate.TaskBuilder.Constructs
{
    /// <summary>
    /// A recently used action, with the time it was last used.
    /// </summary>
    [DataContract]
    public class RecentItem : FavoriteItem
    {
        #region Public Properties
        /// <summary>
        /// When the action was last used.
        /// </summary>
        [DataMember]
        public DateTime TimeStamp { get; set; }
        #endregion
    }
}
