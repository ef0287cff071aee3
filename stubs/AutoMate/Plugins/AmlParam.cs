// Stand-in for the step parameters of the action plug-in host (AutoMate.Plugins): a step is kept
// in the task file as one XML element, e.g. <AMVARIABLE ACTIVITY="create" NAME="x" VALUE="1" />;
// the element name is the action tag, the attributes are the parameters (ACTIVITY names the
// activity), and long text may sit in the element as CDATA. AmlParam reads and writes that
// markup.

using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace AutoMate.Plugins
{
    /// <summary>
    /// The parameters of one step, parsed from and written back to its markup.
    /// </summary>
    public class AmlParam : ICloneable
    {
        #region Constants

        /// <summary>
        /// The attribute that names the activity.
        /// </summary>
        public const string ActivityAttributeName = "ACTIVITY";

        #endregion

        #region Private Fields

        private readonly XElement m_Element;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Creates the parameters of a step with the given action tag and no parameters.
        /// </summary>
        public AmlParam(string actionTag)
        {
            m_Element = new XElement(actionTag);
        }

        private AmlParam(XElement element)
        {
            m_Element = element;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The action tag: the element name of the markup.
        /// </summary>
        public string ActionTag
        {
            get { return m_Element.Name.LocalName; }
        }

        /// <summary>
        /// The activity id: the ACTIVITY attribute, empty when the markup has none.
        /// </summary>
        public string ActivityId
        {
            get { return GetString(ActivityAttributeName) ?? string.Empty; }
        }

        /// <summary>
        /// The activity the parameters belong to, once a caller has bound them.
        /// </summary>
        public ActivityInfo Activity { get; set; }

        /// <summary>
        /// The markup as stored in the task file (CDATA sections kept).
        /// </summary>
        public string Markup
        {
            get { return m_Element.ToString(SaveOptions.DisableFormatting); }
        }

        /// <summary>
        /// The markup with every CDATA section written as escaped text.
        /// </summary>
        public string MarkupNoCDATA
        {
            get
            {
                XElement copy = new XElement(m_Element);
                foreach (XCData cdata in copy.DescendantNodes().OfType<XCData>().ToList())
                {
                    cdata.ReplaceWith(new XText(cdata.Value));
                }
                return copy.ToString(SaveOptions.DisableFormatting);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Parses step markup; throws a FormatException when it is not one XML element.
        /// </summary>
        public static AmlParam Parse(string markup)
        {
            if (string.IsNullOrWhiteSpace(markup))
            {
                throw new FormatException("The step markup is empty.");
            }

            try
            {
                return new AmlParam(XElement.Parse(markup.Trim(), LoadOptions.PreserveWhitespace));
            }
            catch (XmlException ex)
            {
                throw new FormatException("The step markup is not valid: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The value of a parameter (an attribute, or else a child element, by name ignoring
        /// case); null when the step has no such parameter.
        /// </summary>
        public string GetString(string name)
        {
            XAttribute attribute = FindAttribute(name);
            if (attribute != null)
            {
                return attribute.Value;
            }

            XElement child = FindChild(name);
            return child?.Value;
        }

        /// <summary>
        /// The value of a parameter as a number; 0 when missing or empty. Throws a
        /// FormatException when the value is not a number.
        /// </summary>
        public int GetInt(string name)
        {
            string value = GetString(name);
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }
            return int.Parse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value of a parameter as a flag: true for "true", "yes" or "1" (ignoring case),
        /// false otherwise.
        /// </summary>
        public bool GetBoolean(string name)
        {
            string value = (GetString(name) ?? string.Empty).Trim();
            return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase)
                || value == "1";
        }

        /// <summary>
        /// Sets a parameter; a null value removes it. An existing parameter keeps its place and
        /// the letter case of its name.
        /// </summary>
        public void Set(string name, string value)
        {
            XAttribute attribute = FindAttribute(name);
            XElement child = attribute == null ? FindChild(name) : null;

            if (value == null)
            {
                attribute?.Remove();
                child?.Remove();
            }
            else if (attribute != null)
            {
                attribute.Value = value;
            }
            else if (child != null)
            {
                child.ReplaceNodes(new XCData(value));
            }
            else
            {
                m_Element.Add(new XAttribute(name, value));
            }
        }

        /// <summary>
        /// Sets a flag parameter, written as True or False.
        /// </summary>
        public void Set(string name, bool value)
        {
            Set(name, value ? bool.TrueString : bool.FalseString);
        }

        /// <summary>
        /// The names of the attribute parameters, in markup order.
        /// </summary>
        public string[] GetParameterNames()
        {
            return m_Element.Attributes().Select(attribute => attribute.Name.LocalName).ToArray();
        }

        /// <summary>
        /// Fits the markup to the bound activity: the element gets the activity's tag and the
        /// ACTIVITY attribute its id (first, or removed for an activity whose tag names it).
        /// </summary>
        public void ApplyActivityConstraints()
        {
            ApplyActivityConstraints(null);
        }

        /// <summary>
        /// Fits the markup to the given activity, or to the bound one when null; the given
        /// activity becomes the bound one.
        /// </summary>
        public void ApplyActivityConstraints(ActivityInfo activity)
        {
            if (activity != null)
            {
                Activity = activity;
            }
            if (Activity == null || string.IsNullOrEmpty(Activity.MarkupTag))
            {
                return;
            }

            m_Element.Name = Activity.MarkupTag;

            XAttribute[] others = m_Element.Attributes()
                .Where(attribute => !string.Equals(attribute.Name.LocalName, ActivityAttributeName, StringComparison.OrdinalIgnoreCase))
                .ToArray();
            m_Element.RemoveAttributes();
            if (Activity.WritesActivityId)
            {
                m_Element.Add(new XAttribute(ActivityAttributeName, Activity.Id));
            }
            m_Element.Add(others);
        }

        /// <summary>
        /// A copy of the parameters, bound to the same activity.
        /// </summary>
        public object Clone()
        {
            return new AmlParam(new XElement(m_Element)) { Activity = Activity };
        }

        /// <summary>
        /// The markup.
        /// </summary>
        public override string ToString()
        {
            return Markup;
        }

        #endregion

        #region Private Methods

        private XAttribute FindAttribute(string name)
        {
            return m_Element.Attributes().FirstOrDefault(
                attribute => string.Equals(attribute.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
        }

        private XElement FindChild(string name)
        {
            return m_Element.Elements().FirstOrDefault(
                element => string.Equals(element.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion
    }
}
