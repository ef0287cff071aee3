using System.Runtime.Serialization;

namespace AutoMate.TaskBuilder.Constructs
{
    /// <summary>
    /// A frequently used action, with the number of times it was used.
    /// </summary>
    [DataContract]
    public class FrequentItem : FavoriteItem
    {
        #region Public Properties
        /// <summary>
        /// How many times the action was used.
        /// </summary>
        [DataMember]
        public int Count { get; set; }
        #endregion
    }
}
