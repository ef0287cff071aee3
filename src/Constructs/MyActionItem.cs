using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace AutoMate.TaskBuilder.Constructs
{
    /// <summary>
    /// Base of the entries of the My Actions lists (favorites, snippets, recent and frequent
    /// actions, and the folders that group them). UserPreferences saves the lists with an
    /// XmlSerializer, which writes each entry under its own type, so every kind is included here.
    /// </summary>
    [DataContract]
    [KnownType(typeof(MyActionFolder))]
    [KnownType(typeof(SnippetItem))]
    [KnownType(typeof(FavoriteItem))]
    [KnownType(typeof(RecentItem))]
    [KnownType(typeof(FrequentItem))]
    [XmlInclude(typeof(MyActionFolder))]
    [XmlInclude(typeof(SnippetItem))]
    [XmlInclude(typeof(FavoriteItem))]
    [XmlInclude(typeof(RecentItem))]
    [XmlInclude(typeof(FrequentItem))]
    public class MyActionItem
    {
        #region Public Properties
        /// <summary>
        /// The name shown in the My Actions panel.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public string Name { get; set; }
        #endregion
    }
}
