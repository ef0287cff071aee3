/*
 * Renders a markup string as WPF inlines: tokens such as {bb}...{/bb} become nested Bold, Italic
 * or plain Spans, and a selection range is painted with the find background brush. FormatSpec is
 * parsed into m_FormatSpecs, which decides the style each tag gets. A change to FormattedText,
 * CustomText or IsActive runs RebuildText, which clears Inlines and rebuilds them in one pass over
 * the tokenizer's matches. SelectionStart and SelectionLength have no change callbacks, so after
 * setting them a caller must invoke SetSelection to redraw. Every brush comes from the
 * application's preferences at build time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;

namespace AutoMate.TaskBuilder.Controls
{
    /// <summary>
    /// While active, tag tokens are never shown as text; only the text between them is emitted, so
    /// visible positions differ from FormattedText indexes.
    /// </summary>
    public class FancyTextBlock : System.Windows.Controls.TextBlock
    {
        public bool IsSelectionEnabled
        {
            get { return (bool)GetValue(IsSelectionEnabledProperty); }
            set { SetValue(IsSelectionEnabledProperty, value); }
        }

        /// <summary>
        /// When false, RebuildText shows FormattedText as one plain run, tag tokens included, and
        /// skips selection and CustomText.
        /// </summary>
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>
        /// Markup source; a null or empty value, with IsActive true and no CustomText, leaves the
        /// block empty.
        /// </summary>
        public string FormattedText
        {
            get { return (string)GetValue(FormattedTextProperty); }
            set { SetValue(FormattedTextProperty, value); }
        }

        /// <summary>
        /// While IsActive is true, any non-empty value replaces the markup entirely with a single
        /// italic run of this text, ignoring selection.
        /// </summary>
        public string CustomText
        {
            get { return (string)GetValue(CustomTextProperty); }
            set { SetValue(CustomTextProperty, value); }
        }

        /// <summary>
        /// Shared change callback of IsActive, FormattedText and CustomText; each change discards
        /// and rebuilds every inline.
        /// </summary>
        static void OnTextInlinesChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var c = (FancyTextBlock)obj;
            c.RebuildText();
        }

        /// <summary>
        /// Colon-separated entries of the form tag=spec,spec, for example "bb=bold:ii=italic".
        /// </summary>
        public string FormatSpec
        {
            get { return (string)GetValue(FormatSpecProperty); }
            set { SetValue(FormatSpecProperty, value); }
        }

        /// <summary>
        /// The spec table must be rebuilt before the text, because RebuildText looks tags up in
        /// m_FormatSpecs.
        /// </summary>
        static void OnFormatSpecChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var c = (FancyTextBlock)obj;
            c.RebuildFormatSpecList();
            c.RebuildText();
        }

        /// <summary>
        /// Offset of the highlight in visible characters, tag tokens not counted; default -1.
        /// Changing it does not redraw by itself.
        /// </summary>
        public int SelectionStart
        {
            get
            {
                return (int)GetValue(SelectionStartProperty);
            }
            set
            {
                SetValue(SelectionStartProperty, value);
            }
        }

        /// <summary>
        /// Number of visible characters to highlight; the default 0 means no highlight, since every
        /// highlighting branch needs a positive remaining length.
        /// </summary>
        public int SelectionLength
        {
            get
            {
                return (int)GetValue(SelectionLengthProperty);
            }
            set
            {
                SetValue(SelectionLengthProperty, value);
            }
        }

        /// <summary>
        /// Matches a brace token of exactly two letters, each b or i in either case, with an
        /// optional leading slash for a closer: {bi} opens tag "bi" and {/BB} closes "BB". Any
        /// other braced text stays ordinary text.
        /// </summary>
        private static readonly Regex m_FormatTokenizer = new Regex(@"\{(?<closer>\/)?(?<tag>[bi]{2})\}", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Maps tag name to style, compared case-insensitively so {BB} and {bb} share one entry;
        /// filled only by RebuildFormatSpecList.
        /// </summary>
        Dictionary<string, FormatSpecInfo> m_FormatSpecs = new Dictionary<string, FormatSpecInfo>(StringComparer.InvariantCultureIgnoreCase);

        public static readonly DependencyProperty IsSelectionEnabledProperty = DependencyProperty.Register("IsSelectionEnabled",
            typeof(bool), typeof(FancyTextBlock),
            new FrameworkPropertyMetadata(true));


        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive",
           typeof(bool), typeof(FancyTextBlock),
           new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, OnTextInlinesChanged));

        public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.Register("FormattedText",
           typeof(string), typeof(FancyTextBlock),
           new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnTextInlinesChanged));

        public static readonly DependencyProperty CustomTextProperty = DependencyProperty.Register("CustomText",
           typeof(string), typeof(FancyTextBlock),
           new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnTextInlinesChanged));

        public static readonly DependencyProperty FormatSpecProperty = DependencyProperty.Register("FormatSpec",
           typeof(string), typeof(FancyTextBlock),
           new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnFormatSpecChanged));

        public static readonly DependencyProperty SelectionStartProperty = DependencyProperty.Register("SelectionStart",
          typeof(int), typeof(FancyTextBlock),
          new FrameworkPropertyMetadata(-1));

        public static readonly DependencyProperty SelectionLengthProperty = DependencyProperty.Register("SelectionLength",
          typeof(int), typeof(FancyTextBlock),
          new FrameworkPropertyMetadata(0));

        public FancyTextBlock()
        {
            m_FormatSpecs.Clear();
        }

        /// <summary>
        /// Parses FormatSpec: "bb=bold:ii=italic,bold" yields bb as bold and ii as bold, since bold
        /// wins in CreateSpan. Only the text between the first and second '=' serves as the spec
        /// list. A repeated tag, even one differing only in case, makes Dictionary.Add throw.
        /// </summary>
        private void RebuildFormatSpecList()
        {
            m_FormatSpecs.Clear();

            // A null spec leaves the table empty, so every tag token is dropped without styling.
            if (FormatSpec == null) return;

            string[] spec_list = FormatSpec.Split(':');

            foreach (string spec_tag in spec_list)
            {
                string[] spec_array = spec_tag.Split('=');
                // An entry with no '=' is skipped.
                if (spec_array.Length < 2)
                {
                    continue;
                }

                string tag = spec_array[0];
                string[] specs = spec_array[1].Split(',');

                m_FormatSpecs.Add(tag, new FormatSpecInfo(specs));
            }
        }

        /// <summary>
        /// Walks the regex matches left to right, emitting the text before each token into the
        /// current container. Each token then either opens a Span, pushing the old container, or
        /// closes back to its opener; the text after the last token is handled last. strlen counts
        /// visible characters emitted so far, so SelectionStart, which ignores tokens, can be
        /// located.
        /// </summary>
        void RebuildText()
        {
            InlineCollection current_inlines = this.Inlines;

            current_inlines.Clear();

            if (!IsActive)
            {
                current_inlines.Add(new System.Windows.Documents.Run(FormattedText));
                return;
            }

            // CustomText takes priority over the markup whenever it is non-empty.
            if (string.IsNullOrEmpty(CustomText))
            {
                string current_value = FormattedText;

                // Each entry remembers the container to return to and the tag that opened the
                // span.
                Stack<SpanInfo> span_stack = new Stack<SpanInfo>();
                string intermediate;

                int last_start_index = 0;

                if (string.IsNullOrEmpty(current_value)) return;

                MatchCollection matches = m_FormatTokenizer.Matches(current_value);

                int strlen = 0;

                int remaining_len = SelectionLength;

                bool selected = false;

                // Example: "ab{bb}cd{/bb}ef" with SelectionStart 1, SelectionLength 2 and bb in
                // the spec. Segment "ab" gives plain "a" and highlighted "b", leaving strlen 2 and
                // one character to go. The bb span opens, and segment "cd" inside it gives
                // highlighted "c" then plain "d". The closer returns to the root, and "ef" is
                // plain.
                foreach (Match m in matches)
                {
                    bool is_closer = m.Groups["closer"].Success;
                    string tag = m.Groups["tag"].Value;

                    intermediate = current_value.Substring(last_start_index, m.Index - last_start_index);

                    if (!string.IsNullOrEmpty(intermediate))
                    {
                        // A segment joins the selection only while characters remain and its end
                        // reaches SelectionStart; segments wholly before it take the else branch.
                        if (remaining_len > 0 && strlen + intermediate.Length >= SelectionStart)
                        {
                            String pre_selection_text = string.Empty;

                            // The selection starts inside this segment: the part before it is
                            // emitted unhighlighted and counted.
                            if (SelectionStart > strlen)
                            {
                                pre_selection_text = intermediate.Substring(0, SelectionStart - strlen);

                                current_inlines.Add(new Run(pre_selection_text));

                                strlen += pre_selection_text.Length;
                            }

                            int len = remaining_len;

                            // Clamps to what is left of the segment, so a selection spanning
                            // segments is split: with "ab", start 1 and length 2, one character is
                            // taken here and one carries over.
                            if (intermediate.Length < pre_selection_text.Length + remaining_len)
                            {
                                len = intermediate.Length - pre_selection_text.Length;
                            }

                            string selected_text = intermediate.Substring(pre_selection_text.Length, len);

                            current_inlines.Add(new Run(selected_text) { Background = App.Instance.Preferences.FindBackgroundBrush });

                            remaining_len -= selected_text.Length;

                            strlen += selected_text.Length;

                            // Once the selection is used up, the rest of the segment is emitted
                            // plainly; if characters still remain, the segment ended inside the
                            // selection and nothing follows.
                            if (remaining_len <= 0 && intermediate.Length > pre_selection_text.Length + selected_text.Length)
                            {
                                string post_selection_text = intermediate.Substring(pre_selection_text.Length + selected_text.Length);
                                current_inlines.Add(new Run(post_selection_text));
                            }
                        }
                        else
                        {
                            current_inlines.Add(new Run(intermediate));
                            strlen += intermediate.Length;
                        }
                    }

                    // Moves past the token so its characters are never emitted.
                    last_start_index = m.Index + m.Length;

                    Span span = null;

                    if (!is_closer)
                    {
                        // A tag missing from the spec opens no span, so its text stays in the
                        // current container; its closer, finding no match, pops every open span.
                        if (m_FormatSpecs.ContainsKey(tag))
                        {
                            // With selected false, CreateSpan applies only the expression
                            // foreground, and the highlight comes from the runs.
                            span = m_FormatSpecs[tag].CreateSpan(selected);
                        }

                        if (span != null)
                        {
                            span_stack.Push(new SpanInfo() { ParentContainer = current_inlines, Tag = tag });

                            current_inlines.Add(span);

                            // Following text nests inside the new span until a closer restores the
                            // parent.
                            current_inlines = span.Inlines;
                        }
                    }
                    else
                    {
                        // Pops until the matching tag, case-insensitively, closing any spans
                        // opened inside it: in "{bb}x{ii}y{/bb}z" both spans close and z lands at
                        // the root.
                        while (span_stack.Count > 0)
                        {
                            SpanInfo current_span = span_stack.Pop();

                            current_inlines = current_span.ParentContainer;

                            if (string.Equals(tag, current_span.Tag, StringComparison.InvariantCultureIgnoreCase))
                            {
                                break;
                            }
                        }
                    }
                }

                // Text after the last token, or the whole string when there were no tokens.
                intermediate = current_value.Substring(last_start_index, current_value.Length - last_start_index);

                // Caps the highlight length at the trailing text's length, so a selection running
                // past the end is cut there.
                remaining_len = Math.Min(current_value.Length - last_start_index, remaining_len);

                if (!string.IsNullOrEmpty(intermediate))
                {
                    if (remaining_len > 0 && strlen + intermediate.Length >= SelectionStart)
                    {
                        String pre_selection_text = string.Empty;

                        if (SelectionStart > strlen)
                        {
                            pre_selection_text = intermediate.Substring(0, SelectionStart - strlen);

                            current_inlines.Add(new Run(pre_selection_text));

                            strlen += pre_selection_text.Length;
                        }
                        strlen += 1;

                        string selected_text = intermediate.Substring(pre_selection_text.Length, Math.Min(remaining_len, intermediate.Length - pre_selection_text.Length));

                        current_inlines.Add(new Run(selected_text) { Background = App.Instance.Preferences.FindBackgroundBrush });

                        remaining_len -= selected_text.Length;
                        strlen += selected_text.Length + 1;

                        if (remaining_len <= 0 && intermediate.Length > pre_selection_text.Length + selected_text.Length)
                        {
                            string post_selection_text = intermediate.Substring(pre_selection_text.Length + selected_text.Length);
                            current_inlines.Add(new Run(post_selection_text));
                        }
                    }
                    else
                    {
                        current_inlines.Add(new Run(intermediate));
                    }
                }
            }
            else
            {
                current_inlines.Add(new Italic(new Run(CustomText)));
            }
        }

        /// <summary>
        /// Variant of RebuildText over StringBuilder copies, with three differences. It shows
        /// FormattedText raw when that holds more than 20 double quotes. It counts each closing
        /// token as one visible character in strlen. In the trailing segment, it adds one to strlen
        /// before placing the selection start.
        /// </summary>
        void RebuildTextStringBuilder()
        {
            InlineCollection current_inlines = this.Inlines;

            current_inlines.Clear();

            // More than 20 '"' characters, e.g. 21, skips parsing and selection through the same
            // branch as IsActive false.
            if (!IsActive || (!string.IsNullOrEmpty(FormattedText) && FormattedText.Count(c => c == '"') > 20))
            {
                current_inlines.Add(new System.Windows.Documents.Run(FormattedText));
                return;
            }

            if (string.IsNullOrEmpty(CustomText))
            {
                if (string.IsNullOrEmpty(FormattedText)) return;

                StringBuilder current_value = new StringBuilder(FormattedText);

                Stack<SpanInfo> span_stack = new Stack<SpanInfo>();
                StringBuilder intermediate;

                int last_start_index = 0;

                MatchCollection matches = m_FormatTokenizer.Matches(FormattedText);

                int strlen = 0;

                int remaining_len = SelectionLength;

                bool selected = false;

                foreach (Match m in matches)
                {
                    bool is_closer = m.Groups["closer"].Success;
                    string tag = m.Groups["tag"].Value;

                    intermediate = new StringBuilder(current_value.ToString(last_start_index, m.Index - last_start_index));

                    if (intermediate.Length > 0)
                    {
                        if (remaining_len > 0 && strlen + intermediate.Length >= SelectionStart)
                        {
                            String pre_selection_text = string.Empty;

                            if (SelectionStart > strlen)
                            {
                                pre_selection_text = intermediate.ToString(0, SelectionStart - strlen);

                                current_inlines.Add(new Run(pre_selection_text));

                                strlen += pre_selection_text.Length;
                            }

                            int len = remaining_len;

                            if (intermediate.Length < pre_selection_text.Length + remaining_len)
                            {
                                len = intermediate.Length - pre_selection_text.Length;
                            }

                            string selected_text = intermediate.ToString(pre_selection_text.Length, len);

                            current_inlines.Add(new Run(selected_text) { Background = App.Instance.Preferences.FindBackgroundBrush });

                            remaining_len -= selected_text.Length;

                            strlen += selected_text.Length;

                            if (remaining_len <= 0 && intermediate.Length > pre_selection_text.Length + selected_text.Length)
                            {
                                int start_index = pre_selection_text.Length + selected_text.Length;

                                string post_selection_text = intermediate.ToString(start_index, intermediate.Length - start_index);
                                current_inlines.Add(new Run(post_selection_text));
                            }
                        }
                        else
                        {
                            current_inlines.Add(new Run(intermediate.ToString()));
                            strlen += intermediate.Length;
                        }
                    }

                    last_start_index = m.Index + m.Length;

                    Span span = null;

                    if (!is_closer)
                    {
                        if (m_FormatSpecs.ContainsKey(tag))
                        {
                            span = m_FormatSpecs[tag].CreateSpan(selected);
                        }

                        if (span != null)
                        {
                            span_stack.Push(new SpanInfo() { ParentContainer = current_inlines, Tag = tag });

                            current_inlines.Add(span);

                            current_inlines = span.Inlines;
                        }
                    }
                    else
                    {
                        // Each closing token advances strlen by one here, shifting where later
                        // SelectionStart positions fall.
                        strlen += 1;

                        while (span_stack.Count > 0)
                        {
                            SpanInfo current_span = span_stack.Pop();

                            current_inlines = current_span.ParentContainer;

                            if (string.Equals(tag, current_span.Tag, StringComparison.InvariantCultureIgnoreCase))
                            {
                                break;
                            }
                        }
                    }
                }

                intermediate = new StringBuilder(current_value.ToString(last_start_index, current_value.Length - last_start_index));

                remaining_len = Math.Min(current_value.Length - last_start_index, remaining_len);

                if (intermediate.Length > 0)
                {
                    if (remaining_len > 0 && strlen + intermediate.Length >= SelectionStart)
                    {
                        String pre_selection_text = string.Empty;

                        strlen += 1;

                        if (SelectionStart > strlen)
                        {
                            pre_selection_text = intermediate.ToString(0, SelectionStart - strlen);

                            current_inlines.Add(new Run(pre_selection_text));

                            strlen += pre_selection_text.Length;
                        }

                        string selected_text = intermediate.ToString(pre_selection_text.Length, remaining_len);

                        current_inlines.Add(new Run(selected_text) { Background = App.Instance.Preferences.FindBackgroundBrush });

                        remaining_len -= selected_text.Length;
                        strlen += selected_text.Length + 1;

                        if (remaining_len <= 0 && intermediate.Length > pre_selection_text.Length + selected_text.Length)
                        {
                            int start_index = pre_selection_text.Length + selected_text.Length;

                            string post_selection_text = intermediate.ToString(start_index, intermediate.Length - start_index);
                            current_inlines.Add(new Run(post_selection_text));
                        }
                    }
                    else
                    {
                        current_inlines.Add(new Run(intermediate.ToString()));
                    }
                }
            }
            else
            {
                current_inlines.Add(new Italic(new Run(CustomText)));
            }
        }

        /// <summary>
        /// Redraws the inlines so new SelectionStart and SelectionLength values take effect, since
        /// those properties trigger no rebuild.
        /// </summary>
        internal void SetSelection()
        {
            RebuildText();
        }

        /// <summary>
        /// Style for one tag, built from spec words; words other than bold and italic, compared
        /// case-insensitively, are ignored.
        /// </summary>
        private class FormatSpecInfo
        {
            bool Bold;
            bool Italic;

            public FormatSpecInfo() : this(null)
            {

            }

            public FormatSpecInfo(string[] specList)
            {
                if (specList != null)
                {
                    foreach (string spec in specList)
                    {
                        if (string.Equals(spec, "bold", StringComparison.InvariantCultureIgnoreCase)) Bold = true;
                        else if (string.Equals(spec, "italic", StringComparison.InvariantCultureIgnoreCase)) Italic = true;
                    }
                }
            }

            /// <summary>
            /// Bold wins over italic, so a spec of "italic,bold" still yields a Bold span, and
            /// neither word gives a plain Span. The foreground is the step expression brush unless
            /// isSelected, which swaps in the find foreground and background.
            /// </summary>
            public System.Windows.Documents.Span CreateSpan(bool isSelected = false)
            {
                Span newSpan = null;
                if (Bold) newSpan = new Bold();
                else if (Italic) newSpan = new Italic();
                else newSpan = new Span();

                newSpan.Foreground = App.Instance.Preferences.StepExpressionForegroundBrush;

                if (isSelected)
                {
                    newSpan.Background = App.Instance.Preferences.FindBackgroundBrush;
                    newSpan.Foreground = App.Instance.Preferences.FindForegroundBrush;
                }

                return newSpan;
            }
        }

        /// <summary>
        /// Stack record pairing the container to restore with the tag that must close the span.
        /// </summary>
        private class SpanInfo
        {
            public InlineCollection ParentContainer;
            public string Tag;
        }
    }
}
