/*
 * Wraps a WinWrap BasicScriptEditor in a WinForms user control. The constructor configures the
 * editor and applies a saved font. SetScript and GetScript pass script text straight through the
 * editor's Code property. CleanUp stores the font back to preferences before tearing the editor
 * down.
 */
using System.Windows.Forms;
using System;
using AutoMate.TaskBuilder;
using System.Windows;

namespace AutoMate.TaskBuilder.Controls
{
    public partial class BasicScriptEditorUC : UserControl
    {
        /// <summary>
        /// Configures the designer-built editor and merges its menus into menuStrip1. It then hides
        /// the last two entries in the drop-down of the top-level menu item at index 6.
        /// </summary>
        public BasicScriptEditorUC()
        {
            InitializeComponent();

            this.Dock = DockStyle.Fill;
            basicScriptEditor1.Secret = new Guid("{00000000-0000-0000-0000-000000000000}");
            basicScriptEditor1.CreateControl();

            basicScriptEditor1.AddExtension("$Feature WWBv9.0 True");
            basicScriptEditor1.MergeMenuStrip(menuStrip1, false);

            // A null stored font leaves the editor's own font in place.
            if (App.Instance.Preferences.BasicScriptEditorSettings.Font != null)
            {
                basicScriptEditor1.Font = App.Instance.Preferences.BasicScriptEditorSettings.Font;
            }

            basicScriptEditor1.AddExtension("", new AutoMate.ExtendedFunctions.ExtendedFunctions(null, null, null));

            ((menuStrip1.Items[6]) as WinWrap.Basic.Classic.BasicIdeToolStripMenuItem).DropDown.Items[((menuStrip1.Items[6]) as WinWrap.Basic.Classic.BasicIdeToolStripMenuItem).DropDown.Items.Count - 1].Visible = false;
            ((menuStrip1.Items[6]) as WinWrap.Basic.Classic.BasicIdeToolStripMenuItem).DropDown.Items[((menuStrip1.Items[6]) as WinWrap.Basic.Classic.BasicIdeToolStripMenuItem).DropDown.Items.Count - 2].Visible = false;
        }

        public void SetScript(string script)
        {
            basicScriptEditor1.Code = script;
        }

        public string GetScript()
        {
            return basicScriptEditor1.Code;
        }

        /// <summary>
        /// Saves the editor font, which the constructor reapplies next time, then disconnects and
        /// disposes the editor.
        /// </summary>
        public void CleanUp()
        {
            App.Instance.Preferences.BasicScriptEditorSettings.Font = basicScriptEditor1.Font;
            App.Instance.Preferences.Save();
            basicScriptEditor1.Disconnect();
            basicScriptEditor1.Dispose();
        }
    }
}
