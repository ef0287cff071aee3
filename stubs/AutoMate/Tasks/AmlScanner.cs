// Stand-in for the task document model of the AutoMate.Tasks library: reads step markup (AML)
// text, one element or XML comment per step, into steps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace AutoMate.Tasks
{
    /// <summary>
    /// Reads step markup. Blocks are rebuilt from the element names: AMIF, AMLOOP, AMSELECTCASE
    /// and AMCASE open a block unless their ACTIVITY attribute names an end ("end...",
    /// "...end"); such an end, or any element whose name starts with AMEND (AMENDIF,
    /// AMENDLOOP, ...), closes the innermost open block and becomes its last child. AMREGION
    /// opens a region and AMENDREGION closes it. A disabled step (AM_ENABLED="False") neither
    /// opens nor closes a block, as when a function is built from its steps.
    /// </summary>
    internal static class AmlScanner
    {
        #region Fields

        private static readonly string[] s_BlockTags = { "AMIF", "AMLOOP", "AMSELECTCASE", "AMCASE" };

        private const string VersionIdMarker = "AM_VERSIONID=";

        #endregion

        #region Markup helpers

        /// <summary>
        /// The name of the first element in the markup, or empty when there is none or the markup
        /// cannot be read.
        /// </summary>
        internal static string GetTagName(string aml)
        {
            try
            {
                using (XmlReader reader = CreateReader(aml))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            return reader.Name;
                        }
                    }
                }
            }
            catch (XmlException)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// The attributes of the first element in the markup (names compared without case);
        /// empty when the markup cannot be read.
        /// </summary>
        internal static Dictionary<string, string> GetAttributes(string aml)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using (XmlReader reader = CreateReader(aml))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            while (reader.MoveToNextAttribute())
                            {
                                attributes[reader.Name] = reader.Value;
                            }
                            break;
                        }
                    }
                }
            }
            catch (XmlException)
            {
            }
            return attributes;
        }

        /// <summary>
        /// A reader for markup that may hold several top-level nodes.
        /// </summary>
        internal static XmlReader CreateReader(string text)
        {
            XmlReaderSettings settings = new XmlReaderSettings
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                IgnoreWhitespace = true,
                DtdProcessing = DtdProcessing.Prohibit
            };
            return XmlReader.Create(new StringReader(text ?? string.Empty), settings);
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Reads markup text into top-level steps (blocks hold their children). Throws
        /// <see cref="XmlException"/> when the text is not markup.
        /// </summary>
        internal static List<IStep> ParseSteps(string text)
        {
            List<IStep> topLevel = new List<IStep>();
            Stack<IStepBlock> openBlocks = new Stack<IStepBlock>();

            using (XmlReader reader = CreateReader(text))
            {
                reader.Read();
                while (!reader.EOF)
                {
                    IStepBlock parent = openBlocks.Count > 0 ? openBlocks.Peek() : null;
                    List<IStep> target = parent != null ? parent.Steps : topLevel;

                    if (reader.NodeType == XmlNodeType.Comment)
                    {
                        target.Add(CreateComment(parent, reader.Value));
                        reader.Read();
                    }
                    else if (reader.NodeType == XmlNodeType.Element)
                    {
                        string name = reader.Name;
                        string aml = reader.ReadOuterXml();
                        IStep step = CreateStep(parent, name, aml);
                        target.Add(step);

                        if (!step.IsDisabled)
                        {
                            if (step is IStepBlock)
                            {
                                openBlocks.Push((IStepBlock)step);
                            }
                            else if (IsBlockEnd(step, name) && openBlocks.Count > 0)
                            {
                                openBlocks.Pop();
                            }
                        }
                    }
                    else
                    {
                        reader.Read();
                    }
                }
            }
            return topLevel;
        }

        private static Comment CreateComment(IStepBlock parent, string text)
        {
            Comment comment = new Comment(parent);
            text = (text ?? string.Empty).Replace("&#45;", "-");
            int marker = text.LastIndexOf(VersionIdMarker, StringComparison.Ordinal);
            if (marker >= 0)
            {
                string versionId = text.Substring(marker + VersionIdMarker.Length).Trim();
                if (versionId.Length > 0)
                {
                    comment.VersionId = versionId;
                }
                text = text.Substring(0, marker);
            }
            comment.Body = text;
            return comment;
        }

        private static IStep CreateStep(IStepBlock parent, string name, string aml)
        {
            if (string.Equals(name, Region.TagName, StringComparison.OrdinalIgnoreCase))
            {
                var (description, isExpanded, recordingId) = Region.ParseAml(aml);
                Region region = new Region(parent) { Description = description, IsExpanded = isExpanded, RecordingId = recordingId };
                ApplyCommonAttributes(region, aml);
                return region;
            }
            if (string.Equals(name, EndRegion.TagName, StringComparison.OrdinalIgnoreCase))
            {
                EndRegion endRegion = new EndRegion(parent, aml);
                ApplyCommonAttributes(endRegion, aml);
                return endRegion;
            }
            if (IsBlockStart(name, aml))
            {
                return new ExecutableBlock(parent, aml);
            }
            return new ExecutableStep(parent, aml);
        }

        private static void ApplyCommonAttributes(BaseStep step, string aml)
        {
            Dictionary<string, string> attributes = GetAttributes(aml);
            string value;
            if (attributes.TryGetValue("AM_VERSIONID", out value) && !string.IsNullOrEmpty(value))
            {
                step.VersionId = value;
            }
            if (attributes.TryGetValue("AM_ENABLED", out value))
            {
                step.IsDisabled = !AmlUtilities.BooleanFromString(value, true);
            }
        }

        /// <summary>
        /// True when an element with this name and markup opens an activity block.
        /// </summary>
        internal static bool IsBlockStart(string name, string aml)
        {
            if (Array.FindIndex(s_BlockTags, t => string.Equals(t, name, StringComparison.OrdinalIgnoreCase)) < 0)
            {
                return false;
            }
            return !NamesEnd(GetActivity(aml));
        }

        private static bool IsBlockEnd(IStep step, string name)
        {
            if (step is EndRegion)
            {
                return true;
            }
            if (name.StartsWith("AMEND", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return Array.FindIndex(s_BlockTags, t => string.Equals(t, name, StringComparison.OrdinalIgnoreCase)) >= 0
                && NamesEnd(GetActivity(step.Aml));
        }

        private static string GetActivity(string aml)
        {
            string activity;
            return GetAttributes(aml).TryGetValue("ACTIVITY", out activity) ? activity : string.Empty;
        }

        private static bool NamesEnd(string activity)
        {
            return !string.IsNullOrEmpty(activity)
                && (activity.StartsWith("end", StringComparison.OrdinalIgnoreCase) || activity.EndsWith("end", StringComparison.OrdinalIgnoreCase));
        }

        #endregion
    }
}
