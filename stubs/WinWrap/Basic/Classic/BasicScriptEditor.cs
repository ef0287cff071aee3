// Stand-in for the script editor control of the script editor library
// (WinWrap.Basic.Classic.BasicScriptEditor), built on a Windows Forms TextBox: a plain-text editor
// for BASIC scripts (Code) with fixed-width text, tabs, and the editor's menus (File, Edit,
// Search, View, Format, Insert, Help) that MergeMenuStrip adds to a host's menu strip. It
// records the extensions added to it; it does not run scripts.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace WinWrap.Basic.Classic
{
    /// <summary>
    /// A BASIC script editor.
    /// </summary>
    public class BasicScriptEditor : TextBox
    {
        #region Fields

        private readonly List<KeyValuePair<string, object>> m_Extensions = new List<KeyValuePair<string, object>>();
        private readonly List<BasicIdeToolStripMenuItem> m_Menus = new List<BasicIdeToolStripMenuItem>();
        private BasicIdeToolStripMenuItem m_FileMenu;
        private ToolStripTextBox m_FindText;
        private ToolStripMenuItem m_WordWrapItem;
        private bool m_FileMenuVisible = true;
        private bool m_FullPopupMenu;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an empty editor with a fixed-width font.
        /// </summary>
        public BasicScriptEditor()
        {
            this.Multiline = true;
            this.AcceptsTab = true;
            this.AcceptsReturn = true;
            this.WordWrap = false;
            this.ScrollBars = ScrollBars.Both;
            this.HideSelection = false;
            this.MaxLength = 0;
            this.Font = new Font(FontFamily.GenericMonospace, 10f);
            this.Caption = "BASIC";
            this.FileDesc = "BASIC";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the script text.
        /// </summary>
        public string Code
        {
            get { return this.Text; }
            set { this.Text = (value ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\r\n"); }
        }

        /// <summary>
        /// Gets or sets the editor's name, used as the title of its messages.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the name given to a new macro.
        /// </summary>
        public string DefaultMacroName { get; set; }

        /// <summary>
        /// Gets or sets the name (and "file|name" form) of a new object module.
        /// </summary>
        public string DefaultObjectName { get; set; }

        /// <summary>
        /// Gets or sets the name (and "file|extension" form) of a new project.
        /// </summary>
        public string DefaultProjectName { get; set; }

        /// <summary>
        /// Gets or sets the description of script files in the open and save dialogs.
        /// </summary>
        public string FileDesc { get; set; }

        /// <summary>
        /// Gets or sets whether the File menu shows.
        /// </summary>
        public bool FileMenuVisible
        {
            get { return m_FileMenuVisible; }
            set
            {
                m_FileMenuVisible = value;
                if (m_FileMenu != null)
                {
                    m_FileMenu.Visible = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the edit toolbar shows (this editor has no toolbars).
        /// </summary>
        public bool EditTools { get; set; }

        /// <summary>
        /// Gets or sets whether the file toolbar shows (this editor has no toolbars).
        /// </summary>
        public bool FileTools { get; set; }

        /// <summary>
        /// Gets or sets whether the right-click menu offers the full Edit menu.
        /// </summary>
        public bool FullPopupMenu
        {
            get { return m_FullPopupMenu; }
            set
            {
                m_FullPopupMenu = value;
                this.ContextMenuStrip = value ? this.CreatePopupMenu() : null;
            }
        }

        /// <summary>
        /// Gets or sets whether several scripts can be open in sheets (this editor holds one).
        /// </summary>
        public bool MultiSheet { get; set; }

        /// <summary>
        /// Gets or sets whether the editor negotiates menus with its host form.
        /// </summary>
        public bool NegotiateMenus { get; set; }

        /// <summary>
        /// Gets or sets the key that unlocks the editor's licensed features.
        /// </summary>
        public Guid Secret { get; set; }

        /// <summary>
        /// Gets or sets the background colour of selected text (the system colour is used).
        /// </summary>
        public Color SelBackColor { get; set; }

        /// <summary>
        /// Gets or sets the text colour of selected text (the system colour is used).
        /// </summary>
        public Color SelForeColor { get; set; }

        /// <summary>
        /// Gets or sets how the editor shows on the taskbar.
        /// </summary>
        public TaskbarIconModeConstants TaskbarIconMode { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a language extension given as text (e.g. "$Feature name True").
        /// </summary>
        /// <param name="extension">The extension text.</param>
        public void AddExtension(string extension)
        {
            this.AddExtension(extension, null);
        }

        /// <summary>
        /// Adds a language extension with an object whose members scripts may call.
        /// </summary>
        /// <param name="extension">The extension text, or empty.</param>
        /// <param name="extensionObject">The object, or null.</param>
        public void AddExtension(string extension, object extensionObject)
        {
            m_Extensions.Add(new KeyValuePair<string, object>(extension ?? string.Empty, extensionObject));
        }

        /// <summary>
        /// Adds the editor's menus (File, Edit, Search, View, Format, Insert, Help, in this order)
        /// to a host's menu strip.
        /// </summary>
        /// <param name="menuStrip">The host's menu strip.</param>
        /// <param name="replace">Whether the strip's own items are removed first.</param>
        public void MergeMenuStrip(MenuStrip menuStrip, bool replace)
        {
            if (menuStrip == null)
            {
                throw new ArgumentNullException("menuStrip");
            }
            if (m_Menus.Count == 0)
            {
                this.CreateMenus();
            }
            if (replace)
            {
                menuStrip.Items.Clear();
            }
            foreach (BasicIdeToolStripMenuItem menu in m_Menus)
            {
                menuStrip.Items.Add(menu);
            }
        }

        /// <summary>
        /// Detaches the editor from its menus and extensions before it is disposed.
        /// </summary>
        public void Disconnect()
        {
            foreach (BasicIdeToolStripMenuItem menu in m_Menus)
            {
                if (menu.Owner != null)
                {
                    menu.Owner.Items.Remove(menu);
                }
            }
            m_Menus.Clear();
            m_Extensions.Clear();
        }

        /// <summary>
        /// Builds the editor's menus.
        /// </summary>
        private void CreateMenus()
        {
            m_FileMenu = new BasicIdeToolStripMenuItem("&File") { Visible = m_FileMenuVisible };
            m_FileMenu.DropDownItems.Add(new ToolStripMenuItem("&Open...", null, (s, e) => this.OpenFile(), Keys.Control | Keys.O));
            m_FileMenu.DropDownItems.Add(new ToolStripMenuItem("Save &As...", null, (s, e) => this.SaveFileAs()));

            var edit = new BasicIdeToolStripMenuItem("&Edit");
            edit.DropDownItems.AddRange(this.CreateEditItems());

            var search = new BasicIdeToolStripMenuItem("&Search");
            m_FindText = new ToolStripTextBox { ToolTipText = "Text to find" };
            search.DropDownItems.Add(m_FindText);
            search.DropDownItems.Add(new ToolStripMenuItem("Find &Next", null, (s, e) => this.FindNext(), Keys.F3));

            var view = new BasicIdeToolStripMenuItem("&View");
            m_WordWrapItem = new ToolStripMenuItem("&Word Wrap", null, (s, e) => this.ToggleWordWrap()) { Checked = this.WordWrap };
            view.DropDownItems.Add(m_WordWrapItem);
            view.DropDownItems.Add(new ToolStripMenuItem("&Font...", null, (s, e) => this.ChooseFont()));

            var format = new BasicIdeToolStripMenuItem("F&ormat");
            format.DropDownItems.Add(new ToolStripMenuItem("&Indent", null, (s, e) => this.ChangeSelectedLines(line => "\t" + line)));
            format.DropDownItems.Add(new ToolStripMenuItem("&Outdent", null, (s, e) => this.ChangeSelectedLines(Outdent)));
            format.DropDownItems.Add(new ToolStripMenuItem("&Comment", null, (s, e) => this.ChangeSelectedLines(line => "'" + line)));
            format.DropDownItems.Add(new ToolStripMenuItem("&Uncomment", null, (s, e) => this.ChangeSelectedLines(line => line.TrimStart().StartsWith("'") ? line.Remove(line.IndexOf('\''), 1) : line)));

            var insert = new BasicIdeToolStripMenuItem("&Insert");
            insert.DropDownItems.Add(new ToolStripMenuItem("&Sub", null, (s, e) => this.InsertText("Sub " + (this.DefaultMacroName ?? "Main") + "()\r\n\t\r\nEnd Sub\r\n")));
            insert.DropDownItems.Add(new ToolStripMenuItem("&Function", null, (s, e) => this.InsertText("Function " + (this.DefaultMacroName ?? "Main") + "() As Variant\r\n\t\r\nEnd Function\r\n")));

            var help = new BasicIdeToolStripMenuItem("&Help");
            help.DropDownItems.Add(new ToolStripMenuItem("&Keywords", null, (s, e) => MessageBox.Show(this, "Sub, Function, End, Dim, As, If, Then, Else, ElseIf, Select Case, For, To, Step, Next, Do, Loop, While, Wend, Exit, Return, Call, Set, Const, On Error, Resume", this.Caption)));
            help.DropDownItems.Add(new ToolStripSeparator());
            help.DropDownItems.Add(new ToolStripMenuItem("&About " + this.Caption, null, (s, e) => MessageBox.Show(this, this.Caption, this.Caption)));

            m_Menus.AddRange(new[] { m_FileMenu, edit, search, view, format, insert, help });
        }

        /// <summary>
        /// The Undo, Cut, Copy, Paste, Delete and Select All items.
        /// </summary>
        private ToolStripItem[] CreateEditItems()
        {
            return new ToolStripItem[]
            {
                new ToolStripMenuItem("&Undo", null, (s, e) => this.Undo()),
                new ToolStripSeparator(),
                new ToolStripMenuItem("Cu&t", null, (s, e) => this.Cut()),
                new ToolStripMenuItem("&Copy", null, (s, e) => this.Copy()),
                new ToolStripMenuItem("&Paste", null, (s, e) => this.Paste()),
                new ToolStripMenuItem("&Delete", null, (s, e) => this.SelectedText = string.Empty),
                new ToolStripSeparator(),
                new ToolStripMenuItem("Select &All", null, (s, e) => this.SelectAll())
            };
        }

        private ContextMenuStrip CreatePopupMenu()
        {
            var menu = new ContextMenuStrip();
            menu.Items.AddRange(this.CreateEditItems());
            return menu;
        }

        private string FileFilter
        {
            get { return string.Format("{0} (*.bas)|*.bas|All files (*.*)|*.*", this.FileDesc); }
        }

        private void OpenFile()
        {
            using (var dialog = new OpenFileDialog { Filter = this.FileFilter })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.Code = File.ReadAllText(dialog.FileName);
                }
            }
        }

        private void SaveFileAs()
        {
            using (var dialog = new SaveFileDialog { Filter = this.FileFilter })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    File.WriteAllText(dialog.FileName, this.Code);
                }
            }
        }

        /// <summary>
        /// Selects the next match of the Search menu's text after the caret, wrapping around.
        /// </summary>
        private void FindNext()
        {
            string text = m_FindText != null ? m_FindText.Text : null;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            int start = this.SelectionStart + this.SelectionLength;
            int index = this.Text.IndexOf(text, Math.Min(start, this.Text.Length), StringComparison.CurrentCultureIgnoreCase);
            if (index < 0)
            {
                index = this.Text.IndexOf(text, StringComparison.CurrentCultureIgnoreCase);
            }
            if (index >= 0)
            {
                this.Select(index, text.Length);
                this.ScrollToCaret();
            }
        }

        private void ToggleWordWrap()
        {
            this.WordWrap = !this.WordWrap;
            m_WordWrapItem.Checked = this.WordWrap;
        }

        private void ChooseFont()
        {
            using (var dialog = new FontDialog { Font = this.Font, FixedPitchOnly = false })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.Font = dialog.Font;
                }
            }
        }

        private void InsertText(string text)
        {
            this.SelectedText = text;
            this.Focus();
        }

        private static string Outdent(string line)
        {
            if (line.StartsWith("\t"))
            {
                return line.Substring(1);
            }
            int spaces = line.TakeWhile(c => c == ' ').Count();
            return line.Substring(Math.Min(spaces, 4));
        }

        /// <summary>
        /// Rewrites each line touched by the selection and selects the rewritten lines.
        /// </summary>
        private void ChangeSelectedLines(Func<string, string> change)
        {
            int firstLine = this.GetLineFromCharIndex(this.SelectionStart);
            int lastLine = this.GetLineFromCharIndex(this.SelectionStart + Math.Max(0, this.SelectionLength - 1));
            string[] lines = this.Lines;
            if (lines.Length == 0)
            {
                return;
            }
            lastLine = Math.Min(lastLine, lines.Length - 1);
            for (int i = firstLine; i <= lastLine; i++)
            {
                lines[i] = change(lines[i]);
            }
            this.Lines = lines;
            int start = this.GetFirstCharIndexFromLine(firstLine);
            int end = lastLine + 1 < lines.Length ? this.GetFirstCharIndexFromLine(lastLine + 1) : this.TextLength;
            this.Select(start, Math.Max(0, end - start));
        }

        #endregion
    }
}
