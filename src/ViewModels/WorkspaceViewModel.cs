/*
 * Holds the workspace view model's state: the selected task, action and "my actions" data sources,
 * find-and-replace and options models, visibility flags for the backstage, find panel and output
 * pane, a busy flag and two relay commands.
 */
using System.Windows;
using AutoMate.TaskBuilder.Commands;
using AutoMate.Plugins.UI;
using AutoMate.Plugins;
using System.Windows.Interop;
using AutoMate.ActionPlugin;
using Microsoft.Win32;
using AutoMate.TaskBuilder.Views;
using System.Windows.Forms.Integration;
using AutoMate.Importing;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using AutoMate.VariableEngine;
using AutoMate.Resources.TaskBuilder;

namespace AutoMate.TaskBuilder.ViewModels
{
    public partial class WorkspaceViewModel : ViewModelBase, IActionUICallback, IActionUIEBCallback,
        AutoMate.ExpressionBuilder.IExpressionBuilderProvider
    {
        /// <summary>
        /// Interval in milliseconds of the output panel's scroll timer.
        /// </summary>
        private const int OUTPUT_PANEL_DELAY = 200;

        /// <summary>
        /// Starts as null, so no task is selected when the view model is created.
        /// </summary>
        private TaskViewModel m_SelectedTask = null;
        private ActionsDataSource m_Actions = null;
        private MyActionsDataSource m_MyActions = null;
        private FindAndReplaceModel m_FindAndReplace;
        private OptionsViewModel m_Options = null;
        private bool m_IsBackStageShowing = false;
        /// <summary>
        /// The recorded backstage panel starts as Options while the backstage itself starts hidden.
        /// </summary>
        private BackStagePanel m_BackStageShowingPanel = BackStagePanel.Options;
        private bool m_IsFindPanelShowing;
        private bool m_IsOutputPaneShowing = false;
        /// <summary>
        /// Unlike the other fields this one is public, and it starts with the output-message text
        /// from the project resources.
        /// </summary>
        public string m_ToggleToolWindow = Properties.Resources.ToggleOutputWindow_OutputMessage;
        private bool m_IsAttachmentsSelected;
        private bool m_IsFindAndReplaceSelected;
        private bool m_IsManagedMode;
        private bool m_IsBusy;

        /// <summary>
        /// Neither command is assigned here, so both start as null.
        /// </summary>
        private RelayCommand m_FocusTaskCommand;
        private RelayCommand m_ChangeZoomCommand;
    }
}
