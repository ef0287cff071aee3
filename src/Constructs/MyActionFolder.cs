using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AutoMate.TaskBuilder.Constructs
{
    /// <summary>
    /// A user folder of the My Actions panel; its entries (items and sub-folders) are saved with it.
    /// </summary>
    [DataContract]
    public class MyActionFolder : MyActionItem
    {
        #region Private Fields
        private List<MyActionItem> m_Items = new List<MyActionItem>();
        #endregion

        #region Public Properties
        /// <summary>
        /// The entries of the folder, in the order they were added.
        /// </summary>
        [DataMember]
        public List<MyActionItem> Items
        {
            get { return m_Items; }
            set { m_Items = value ?? new List<MyActionItem>(); }
        }
        #endregion
    }
}
