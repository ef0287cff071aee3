// Stand-in for the task document model of the AutoMate.Tasks library: the steps of a function
// (activity steps and blocks, comments, regions) and the interfaces they share.
using System;
using System.Collections.Generic;
using System.Xml;

namespace AutoMate.Tasks
{
    #region Interfaces

    /// <summary>
    /// One step of a function.
    /// </summary>
    public interface IStep
    {
        /// <summary>Extra indentation levels the user gave the step.</summary>
        int Indentation { get; set; }

        /// <summary>True when the step is skipped at run time.</summary>
        bool IsDisabled { get; set; }

        /// <summary>The identity of the step, kept across saves.</summary>
        string VersionId { get; set; }

        /// <summary>The markup (AML) text of the step.</summary>
        string Aml { get; }
    }

    /// <summary>
    /// A step or function that holds steps. A block's own closing step is its last child.
    /// </summary>
    public interface IStepBlock
    {
        /// <summary>The steps in the block, in order.</summary>
        List<IStep> Steps { get; }
    }

    #endregion

    #region BaseStep

    /// <summary>
    /// What every step has: indentation, disabled flag and version id. A new step
    /// gets a fresh version id.
    /// </summary>
    public abstract class BaseStep : IStep
    {
        /// <summary>
        /// Creates a step for <paramref name="parent"/> (null for a step not yet placed). The
        /// step is not added to the parent's steps; the caller does that.
        /// </summary>
        protected BaseStep(IStepBlock parent)
        {
            VersionId = Guid.NewGuid().ToString();
        }

        /// <inheritdoc/>
        public int Indentation { get; set; }

        /// <inheritdoc/>
        public bool IsDisabled { get; set; }

        /// <inheritdoc/>
        public string VersionId { get; set; }

        /// <inheritdoc/>
        public abstract string Aml { get; }
    }

    #endregion

    #region ExecutableStep / ExecutableBlock

    /// <summary>
    /// A step that runs an activity, given by its markup, e.g. &lt;AMSHOWDIALOG MESSAGE="Hi" /&gt;.
    /// The markup attributes AM_ENABLED="False" and AM_VERSIONID, when present, set
    /// <see cref="BaseStep.IsDisabled"/> and <see cref="BaseStep.VersionId"/>.
    /// </summary>
    public class ExecutableStep : BaseStep
    {
        private string m_Aml;

        /// <summary>
        /// Creates an activity step from its markup.
        /// </summary>
        public ExecutableStep(IStepBlock parent, string aml)
            : base(parent)
        {
            m_Aml = aml ?? string.Empty;
            ReadMarkupAttributes();
        }

        /// <summary>The activity markup of the step.</summary>
        public override string Aml
        {
            get { return m_Aml; }
        }

        private void ReadMarkupAttributes()
        {
            Dictionary<string, string> attributes = AmlScanner.GetAttributes(m_Aml);
            string value;
            if (attributes.TryGetValue("AM_ENABLED", out value))
            {
                IsDisabled = !AmlUtilities.BooleanFromString(value, true);
            }
            if (attributes.TryGetValue("AM_VERSIONID", out value) && !string.IsNullOrEmpty(value))
            {
                VersionId = value;
            }
        }
    }

    /// <summary>
    /// An activity step that opens a block (If, Loop, Select, Case): the steps up to and
    /// including its closing step are its children.
    /// </summary>
    public class ExecutableBlock : ExecutableStep, IStepBlock
    {
        private readonly List<IStep> m_Steps = new List<IStep>();

        /// <summary>
        /// Creates a block step from the markup of its opening activity.
        /// </summary>
        public ExecutableBlock(IStepBlock parent, string aml)
            : base(parent, aml)
        {
        }

        /// <inheritdoc/>
        public List<IStep> Steps
        {
            get { return m_Steps; }
        }
    }

    #endregion

    #region Comment

    /// <summary>
    /// A comment line; its markup is an XML comment.
    /// </summary>
    public class Comment : BaseStep
    {
        /// <summary>
        /// Creates an empty comment.
        /// </summary>
        public Comment(IStepBlock parent)
            : base(parent)
        {
            Body = string.Empty;
        }

        /// <summary>The comment text.</summary>
        public string Body { get; set; }

        /// <summary>The comment as markup: &lt;!--Body--&gt;.</summary>
        public override string Aml
        {
            get { return "<!--" + (Body ?? string.Empty) + "-->"; }
        }
    }

    #endregion

    #region Region / EndRegion

    /// <summary>
    /// A named, collapsible group of steps; the <see cref="EndRegion"/> that closes it is its
    /// last child.
    /// </summary>
    public class Region : BaseStep, IStepBlock
    {
        /// <summary>The element name of region markup.</summary>
        public const string TagName = "AMREGION";

        private readonly List<IStep> m_Steps = new List<IStep>();

        /// <summary>
        /// Creates an empty, expanded region.
        /// </summary>
        public Region(IStepBlock parent)
            : base(parent)
        {
            Description = string.Empty;
            IsExpanded = true;
        }

        /// <summary>The region's name.</summary>
        public string Description { get; set; }

        /// <summary>Whether the region is shown expanded.</summary>
        public bool IsExpanded { get; set; }

        /// <summary>The step recorder's id of the region, or null.</summary>
        public string RecordingId { get; set; }

        /// <inheritdoc/>
        public List<IStep> Steps
        {
            get { return m_Steps; }
        }

        /// <summary>The region as markup.</summary>
        public override string Aml
        {
            get { return GenerateAml(System.Security.SecurityElement.Escape(Description ?? string.Empty), IsExpanded, RecordingId); }
        }

        /// <summary>
        /// Builds region markup. <paramref name="escapedName"/> must already be XML-escaped;
        /// the recording id is left out when empty.
        /// </summary>
        public static string GenerateAml(string escapedName, bool isExpanded, string recordingId)
        {
            string aml = string.Format("<{0} NAME=\"{1}\" EXPANDED=\"{2}\"", TagName, escapedName ?? string.Empty, AmlUtilities.StringFromBoolean(isExpanded));
            if (!string.IsNullOrEmpty(recordingId))
            {
                aml += string.Format(" RECORDINGID=\"{0}\"", System.Security.SecurityElement.Escape(recordingId));
            }
            return aml + " />";
        }

        /// <summary>
        /// Reads region markup into its name (unescaped), expanded flag and recording id (null
        /// when absent). Throws <see cref="XmlException"/> when the markup is not a region element.
        /// </summary>
        public static (string, bool, string) ParseAml(string aml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(aml);
            XmlElement element = document.DocumentElement;
            if (!string.Equals(element.Name, TagName, StringComparison.OrdinalIgnoreCase))
            {
                throw new XmlException(string.Format("Region markup must be a {0} element.", TagName));
            }
            string recordingId = element.HasAttribute("RECORDINGID") ? element.GetAttribute("RECORDINGID") : null;
            return (element.GetAttribute("NAME"), AmlUtilities.BooleanFromString(element.GetAttribute("EXPANDED"), true), recordingId);
        }
    }

    /// <summary>
    /// The step that closes a <see cref="Region"/>.
    /// </summary>
    public class EndRegion : BaseStep
    {
        /// <summary>The element name of end-region markup.</summary>
        public const string TagName = "AMENDREGION";

        private readonly string m_Aml;

        /// <summary>
        /// Creates an end of region from its markup (generated when empty).
        /// </summary>
        public EndRegion(IStepBlock parent, string aml)
            : base(parent)
        {
            m_Aml = string.IsNullOrEmpty(aml) ? GenerateAml(null) : aml;
        }

        /// <inheritdoc/>
        public override string Aml
        {
            get { return m_Aml; }
        }

        /// <summary>
        /// Builds end-region markup; the recording id is left out when empty.
        /// </summary>
        public static string GenerateAml(string recordingId)
        {
            if (string.IsNullOrEmpty(recordingId))
            {
                return string.Format("<{0} />", TagName);
            }
            return string.Format("<{0} RECORDINGID=\"{1}\" />", TagName, System.Security.SecurityElement.Escape(recordingId));
        }
    }

    #endregion
}
