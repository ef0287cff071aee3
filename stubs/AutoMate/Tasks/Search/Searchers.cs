// Stand-in for the search part of the AutoMate.Tasks library: finds and replaces text in a step's
// description or markup for the find-and-replace panel.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

namespace AutoMate.Tasks.Search
{
    #region ISearcher

    /// <summary>
    /// Searches one text at a time (a step's description or markup), match by match, forwards or
    /// backwards, and replaces the current match.
    /// </summary>
    public interface ISearcher
    {
        /// <summary>The text being searched, with the replacements made so far.</summary>
        string SearchText { get; }

        /// <summary>Where the current match starts in <see cref="SearchText"/>.</summary>
        int LocationIndex { get; }

        /// <summary>The length of the current match (0 when there is none).</summary>
        int MatchLength { get; }

        /// <summary>
        /// Loads a text to search, starting at its start (or its end when searching up). Returns
        /// false when the searcher cannot search the text.
        /// </summary>
        bool SetSearchText(string text, bool isSearchUp);

        /// <summary>
        /// Finds the next match after (or, searching up, before) the current position. Returns
        /// false when there is none left in the text.
        /// </summary>
        bool Find(string findText, bool useRegularExpression, bool isSearchUp, bool ignoreCase, bool wholeWord);

        /// <summary>
        /// Replaces the current match; returns false when there is no match to replace.
        /// </summary>
        bool Replace(string replaceText);

        /// <summary>
        /// Turns round: the next find goes the other way from the current match.
        /// </summary>
        void SwitchDirection();

    }

    #endregion

    #region TextSearcher

    /// <summary>
    /// Searches the whole of a plain text (a step's description).
    /// </summary>
    public class TextSearcher : SearcherBase
    {
    }

    /// <summary>
    /// What both searchers share: the text, the current match and the direction. Every place of
    /// the text is searched unless a searcher narrows it.
    /// </summary>
    public abstract class SearcherBase : ISearcher
    {
        #region Fields

        private string m_Text = string.Empty;
        private int m_Position;
        private int m_MatchIndex;
        private int m_MatchLength;
        private bool m_IsSearchUp;

        #endregion

        #region Properties

        /// <inheritdoc/>
        public string SearchText
        {
            get { return m_Text; }
        }

        /// <inheritdoc/>
        public int LocationIndex
        {
            get { return m_MatchLength > 0 ? m_MatchIndex : m_Position; }
        }

        /// <inheritdoc/>
        public int MatchLength
        {
            get { return m_MatchLength; }
        }

        #endregion

        #region Methods

        /// <inheritdoc/>
        public virtual bool SetSearchText(string text, bool isSearchUp)
        {
            m_Text = text ?? string.Empty;
            m_IsSearchUp = isSearchUp;
            m_Position = isSearchUp ? m_Text.Length : 0;
            m_MatchIndex = m_Position;
            m_MatchLength = 0;
            return true;
        }

        /// <inheritdoc/>
        public bool Find(string findText, bool useRegularExpression, bool isSearchUp, bool ignoreCase, bool wholeWord)
        {
            if (string.IsNullOrEmpty(findText))
            {
                return false;
            }
            if (isSearchUp != m_IsSearchUp)
            {
                SwitchDirection();
            }

            string pattern = useRegularExpression ? findText : Regex.Escape(findText);
            if (wholeWord)
            {
                pattern = @"\b" + pattern + @"\b";
            }
            RegexOptions options = RegexOptions.CultureInvariant | (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            Regex regex;
            try
            {
                regex = new Regex(pattern, options);
            }
            catch (ArgumentException)
            {
                return false;
            }

            Match found = null;
            foreach (Match match in regex.Matches(m_Text))
            {
                if (match.Length == 0 || !IsSearchable(match.Index, match.Length))
                {
                    continue;
                }
                if (!isSearchUp)
                {
                    if (match.Index >= m_Position)
                    {
                        found = match;
                        break;
                    }
                }
                else if (match.Index + match.Length <= m_Position)
                {
                    found = match;
                }
            }

            if (found == null)
            {
                m_MatchLength = 0;
                m_Position = isSearchUp ? 0 : m_Text.Length;
                return false;
            }
            m_MatchIndex = found.Index;
            m_MatchLength = found.Length;
            m_Position = isSearchUp ? found.Index : found.Index + found.Length;
            return true;
        }

        /// <inheritdoc/>
        public bool Replace(string replaceText)
        {
            if (m_MatchLength == 0)
            {
                return false;
            }
            replaceText = replaceText ?? string.Empty;
            string replaced = m_Text.Substring(0, m_MatchIndex) + ReplacementFor(replaceText) + m_Text.Substring(m_MatchIndex + m_MatchLength);
            if (!Accepts(replaced))
            {
                return false;
            }
            int inserted = ReplacementFor(replaceText).Length;
            m_Text = replaced;
            m_Position = m_IsSearchUp ? m_MatchIndex : m_MatchIndex + inserted;
            m_MatchLength = 0;
            OnTextChanged();
            return true;
        }

        /// <inheritdoc/>
        public void SwitchDirection()
        {
            m_IsSearchUp = !m_IsSearchUp;
            if (m_MatchLength > 0)
            {
                m_Position = m_IsSearchUp ? m_MatchIndex : m_MatchIndex + m_MatchLength;
            }
        }

        /// <summary>
        /// Forgets the text and the position.
        /// </summary>
        public void Reset()
        {
            m_Text = string.Empty;
            m_Position = 0;
            m_MatchIndex = 0;
            m_MatchLength = 0;
        }

        /// <summary>Whether a match at this place may be found (all places for plain text).</summary>
        protected virtual bool IsSearchable(int index, int length)
        {
            return true;
        }

        /// <summary>The text put in place of a match.</summary>
        protected virtual string ReplacementFor(string replaceText)
        {
            return replaceText;
        }

        /// <summary>Whether the text after a replacement is still valid.</summary>
        protected virtual bool Accepts(string text)
        {
            return true;
        }

        /// <summary>Called after a replacement changed the text.</summary>
        protected virtual void OnTextChanged()
        {
        }

        #endregion
    }

    #endregion

    #region XMLSearcher

    /// <summary>
    /// Searches step markup: only attribute values, element text and comment text are searched,
    /// never element or attribute names, and a replacement is escaped for the place it goes, so
    /// the markup stays well-formed. A text that is not markup is refused. A comment step, handed
    /// over wrapped as one markup comment, is searched as its plain text: SearchText, LocationIndex
    /// and replacements are those of the comment text itself.
    /// </summary>
    public class XMLSearcher : SearcherBase
    {
        private readonly List<KeyValuePair<int, int>> m_Ranges = new List<KeyValuePair<int, int>>();
        private readonly List<bool> m_RangeIsAttribute = new List<bool>();
        private int m_LastMatchRange = -1;
        private bool m_IsComment;

        /// <inheritdoc/>
        public override bool SetSearchText(string text, bool isSearchUp)
        {
            m_IsComment = text != null && text.Length >= 7 && text.StartsWith("<!--", StringComparison.Ordinal) && text.EndsWith("-->", StringComparison.Ordinal);
            if (m_IsComment)
            {
                return base.SetSearchText(text.Substring(4, text.Length - 7), isSearchUp);
            }
            if (!ComputeRanges(text ?? string.Empty))
            {
                base.SetSearchText(string.Empty, isSearchUp);
                return false;
            }
            return base.SetSearchText(text, isSearchUp);
        }

        /// <inheritdoc/>
        protected override bool IsSearchable(int index, int length)
        {
            if (m_IsComment)
            {
                return true;
            }
            for (int i = 0; i < m_Ranges.Count; i++)
            {
                if (index >= m_Ranges[i].Key && index + length <= m_Ranges[i].Key + m_Ranges[i].Value)
                {
                    m_LastMatchRange = i;
                    return true;
                }
            }
            return false;
        }

        /// <inheritdoc/>
        protected override string ReplacementFor(string replaceText)
        {
            bool isAttribute = m_LastMatchRange >= 0 && m_LastMatchRange < m_RangeIsAttribute.Count && m_RangeIsAttribute[m_LastMatchRange];
            return m_IsComment ? replaceText : isAttribute ? System.Security.SecurityElement.Escape(replaceText) : replaceText.Replace("<", "&lt;").Replace("--", "&#45;&#45;");
        }

        /// <inheritdoc/>
        protected override bool Accepts(string text)
        {
            return m_IsComment || ComputeRanges(text, false);
        }

        /// <inheritdoc/>
        protected override void OnTextChanged()
        {
            if (!m_IsComment)
            {
                ComputeRanges(SearchText);
            }
        }

        /// <summary>
        /// Checks that the text is markup and finds the searchable parts: attribute values,
        /// element text and comment text.
        /// </summary>
        private bool ComputeRanges(string text, bool keep = true)
        {
            List<KeyValuePair<int, int>> ranges = new List<KeyValuePair<int, int>>();
            List<bool> isAttribute = new List<bool>();
            try
            {
                using (XmlReader reader = AmlScanner.CreateReader(text))
                {
                    while (reader.Read())
                    {
                    }
                }
            }
            catch (XmlException)
            {
                return false;
            }

            int i = 0;
            while (i < text.Length)
            {
                if (string.CompareOrdinal(text, i, "<!--", 0, 4) == 0)
                {
                    int end = text.IndexOf("-->", i + 4, StringComparison.Ordinal);
                    ranges.Add(new KeyValuePair<int, int>(i + 4, end - i - 4));
                    isAttribute.Add(false);
                    i = end + 3;
                }
                else if (text[i] == '<')
                {
                    int j = i + 1;
                    while (j < text.Length && text[j] != '>')
                    {
                        if (text[j] == '"' || text[j] == '\'')
                        {
                            char quote = text[j];
                            int close = text.IndexOf(quote, j + 1);
                            ranges.Add(new KeyValuePair<int, int>(j + 1, close - j - 1));
                            isAttribute.Add(true);
                            j = close;
                        }
                        j++;
                    }
                    i = j + 1;
                }
                else
                {
                    int next = text.IndexOf('<', i);
                    if (next < 0)
                    {
                        next = text.Length;
                    }
                    ranges.Add(new KeyValuePair<int, int>(i, next - i));
                    isAttribute.Add(false);
                    i = next;
                }
            }

            if (keep)
            {
                m_Ranges.Clear();
                m_Ranges.AddRange(ranges);
                m_RangeIsAttribute.Clear();
                m_RangeIsAttribute.AddRange(isAttribute);
            }
            return true;
        }
    }

    #endregion
}
