// Stand-in for the activity description of the action plug-in host (AutoMate.Plugins): one
// activity of an action (its id in the ACTIVITY attribute, its label, the parameters it takes
// and how a step of it is described). Its metadata is the ActivityMetadataAttribute on the class.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using AutoMate.PluginsFactory.UI;

namespace AutoMate.Plugins
{
    /// <summary>
    /// An activity of an action: id, label, parameters and step description.
    /// </summary>
    public abstract class ActivityInfo
    {
        #region Private Fields

        private readonly List<ActivityParameter> m_Parameters = new List<ActivityParameter>();
        private readonly List<string> m_Keywords = new List<string>();
        private string m_MarkupTag;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Creates an activity with the given id (the ACTIVITY attribute value) and label.
        /// </summary>
        protected ActivityInfo(string id, string label)
        {
            Id = id;
            Label = label;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The activity id, written in the ACTIVITY attribute of a step's markup.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// The display name of the activity in the toolbox.
        /// </summary>
        public string Label { get; private set; }

        /// <summary>
        /// The action the activity belongs to.
        /// </summary>
        public ActionInfo Action { get; internal set; }

        /// <summary>
        /// The element name of the activity's steps: the action's tag, unless the activity is
        /// stored under a tag of its own (Else, Case and Break are).
        /// </summary>
        public string MarkupTag
        {
            get { return m_MarkupTag ?? Action?.Tag; }
        }

        /// <summary>
        /// True when a step's markup carries the ACTIVITY attribute: always, but for an activity
        /// stored under its own tag whose id is that tag.
        /// </summary>
        public bool WritesActivityId
        {
            get { return !string.Equals(MarkupTag, Id, StringComparison.InvariantCultureIgnoreCase); }
        }

        /// <summary>
        /// The parameters the activity takes, with their default values.
        /// </summary>
        public ReadOnlyCollection<ActivityParameter> Parameters
        {
            get { return m_Parameters.AsReadOnly(); }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// The position of the activity in its action's toolbox list.
        /// </summary>
        internal int Order { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Extra search words for the toolbox.
        /// </summary>
        public IEnumerable<string> GetKeywords()
        {
            return m_Keywords.ToList();
        }

        /// <summary>
        /// The activity's metadata attribute; one for every suite when the class carries none.
        /// </summary>
        public ActivityMetadataAttribute GetMetadata()
        {
            ActivityMetadataAttribute attribute = GetType().GetCustomAttributes(typeof(ActivityMetadataAttribute), false)
                .FirstOrDefault() as ActivityMetadataAttribute;
            return attribute ?? new ActivityMetadataAttribute();
        }

        /// <summary>
        /// The one-line description of a step of this activity, parameter values in quotes.
        /// </summary>
        public StepDescriptionDetail GetStepDescriptionDetail(AmlParam aml)
        {
            StringBuilder builder = new StringBuilder();
            Describe(aml, builder);
            return new StepDescriptionDetail(builder, false);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Writes the description of a step with the given parameters.
        /// </summary>
        protected abstract void Describe(AmlParam aml, StringBuilder builder);

        /// <summary>
        /// The value of a parameter of the step, empty when missing.
        /// </summary>
        protected static string Value(AmlParam aml, string name)
        {
            return aml?.GetString(name) ?? string.Empty;
        }

        /// <summary>
        /// Declares a parameter of the activity with its default value.
        /// </summary>
        protected void AddParameter(string name, string defaultValue = "")
        {
            m_Parameters.Add(new ActivityParameter(name, defaultValue));
        }

        /// <summary>
        /// Adds search words for the toolbox.
        /// </summary>
        protected void AddKeywords(params string[] keywords)
        {
            m_Keywords.AddRange(keywords);
        }

        /// <summary>
        /// Stores the activity's steps under a tag of its own instead of the action's.
        /// </summary>
        protected void SetMarkupTag(string tag)
        {
            m_MarkupTag = tag;
        }

        #endregion
    }

    /// <summary>
    /// A parameter an activity takes: its attribute name and default value.
    /// </summary>
    public class ActivityParameter
    {
        /// <summary>
        /// Creates a parameter.
        /// </summary>
        public ActivityParameter(string name, string defaultValue)
        {
            Name = name;
            DefaultValue = defaultValue ?? string.Empty;
        }

        /// <summary>
        /// The attribute name in the step's markup.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The value a new step gets.
        /// </summary>
        public string DefaultValue { get; private set; }
    }

    /// <summary>
    /// A step description: the text and whether it already holds {bb}/{ii} format markers.
    /// </summary>
    public class StepDescriptionDetail
    {
        /// <summary>
        /// Creates a description.
        /// </summary>
        public StepDescriptionDetail(StringBuilder builder, bool isFormatted)
        {
            Builder = builder;
            IsFormatted = isFormatted;
        }

        /// <summary>
        /// The description text.
        /// </summary>
        public StringBuilder Builder { get; private set; }

        /// <summary>
        /// True when the text already holds format markers.
        /// </summary>
        public bool IsFormatted { get; private set; }
    }
}
