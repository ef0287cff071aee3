using System.Windows.Forms;
using System;
using AutoMate.TaskBuilder;
using System.Windows;

namespace AutoMate.TaskBuilder.Controls
{
    partial class BasicScriptEditorUC
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BasicScriptEditorUC));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.basicScriptEditor1 = new WinWrap.Basic.Classic.BasicScriptEditor();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.GripMargin = new System.Windows.Forms.Padding(0);
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Padding = new System.Windows.Forms.Padding(2, 2, 0, 0);
            this.menuStrip1.Size = new System.Drawing.Size(150, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // basicScriptEditor1
            // 
            this.basicScriptEditor1.BackColor = System.Drawing.Color.White;
            this.basicScriptEditor1.Caption = "AutoMate BASIC";
            this.basicScriptEditor1.DefaultMacroName = "Macro";
            this.basicScriptEditor1.DefaultObjectName = "Object.obm|Object";
            this.basicScriptEditor1.DefaultProjectName = "Project.wbp|wbm";
            this.basicScriptEditor1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.basicScriptEditor1.EditTools = false;
            this.basicScriptEditor1.FileDesc = "AutoMate Basic";
            this.basicScriptEditor1.FileMenuVisible = false;
            this.basicScriptEditor1.FileTools = false;
            this.basicScriptEditor1.ForeColor = System.Drawing.Color.Black;
            this.basicScriptEditor1.FullPopupMenu = true;
            this.basicScriptEditor1.Location = new System.Drawing.Point(0, 24);
            this.basicScriptEditor1.Margin = new System.Windows.Forms.Padding(0);
            this.basicScriptEditor1.MultiSheet = false;
            this.basicScriptEditor1.Name = "basicScriptEditor1";
            this.basicScriptEditor1.NegotiateMenus = false;
            this.basicScriptEditor1.Secret = new System.Guid("00000000-0000-0000-0000-000000000000");
            this.basicScriptEditor1.SelBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(153)))), ((int)(((byte)(255)))));
            this.basicScriptEditor1.SelForeColor = System.Drawing.Color.White;
            this.basicScriptEditor1.Size = new System.Drawing.Size(150, 126);
            this.basicScriptEditor1.TabIndex = 1;
            this.basicScriptEditor1.TaskbarIconMode = WinWrap.Basic.TaskbarIconModeConstants.Display;
            // 
            // BasicScriptEditorUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.basicScriptEditor1);
            this.Controls.Add(this.menuStrip1);
            this.Name = "BasicScriptEditorUC";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private MenuStrip menuStrip1;
        private WinWrap.Basic.Classic.BasicScriptEditor basicScriptEditor1;
    }
}
