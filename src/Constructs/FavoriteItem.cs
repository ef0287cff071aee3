using System.Runtime.Serialization;
using System.Xml.Serialization;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder.Constructs
{
    /// <summary>
    /// A favourite action: the AML tag and activity name that identify a toolbox activity.
    /// </summary>
    [DataContract]
    public class FavoriteItem : MyActionItem
    {
        #region Public Properties
        /// <summary>
        /// The AML tag name of the action (e.g. "amrun").
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string AmlTagname { get; set; }

        /// <summary>
        /// The activity name within the action (e.g. "run").
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string AmlActivity { get; set; }

        /// <summary>
        /// The toolbox activity that the item was matched to when the My Actions panel was filled;
        /// not saved.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public ToolboxActivityViewModel Activity { get; set; }
        #endregion
    }
}
