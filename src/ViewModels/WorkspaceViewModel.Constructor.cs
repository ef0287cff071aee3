/*
 * Builds the workspace view model's command table and event wiring when it is constructed, and
 * handles the command that opens the Options page. Each routed command the workspace answers is
 * tied to an Executed handler and, for most, a CanExecute handler. The MyActions, Actions and
 * Debugger bindings are first gathered in their own group collections and then copied into the
 * main collection. The constructor then subscribes to the task list, output log, call stack,
 * execution manager, options and preferences events. It then picks the opening backstage panel
 * from whether App.Instance.Gtc is set, creates the helper models that take this instance, and
 * starts a recurring timer for the Output panel.
 */
using AutoMate.ActionPlugin;
using AutoMate.ExpressionBuilder;
using AutoMate.Interpreter;
using AutoMate.Licensing;
using AutoMate.PluginsFactory;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.Constructs;
using AutoMate.TaskBuilder.Execution;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.TaskBuilder.Views;
using AutoMate.Utilities.v11;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace AutoMate.TaskBuilder.ViewModels
{
    public partial class WorkspaceViewModel
        : ViewModelBase, IActionUICallback, IActionUIEBCallback, IExpressionBuilderProvider
    {
        #region Private/Protected Fields

        /// <summary>
        /// Created by a field initializer, so it belongs to the dispatcher of the thread that
        /// constructs the view model, and its Tick handler runs on that same thread. The
        /// constructor sets its interval and starts it.
        /// </summary>
        private DispatcherTimer m_OutputPanelScrollTimer = new DispatcherTimer();
        private SystemParametersConstruct m_SystemParameters = new SystemParametersConstruct();
        /// <summary>
        /// The three group collections are readonly and created before the constructor body runs,
        /// because field initializers execute first. The body can therefore add to them at once.
        /// </summary>
        private readonly CommandBindingCollection m_DebuggerCommandBindings = new CommandBindingCollection();
        private readonly CommandBindingCollection m_ActionsCommandBindings = new CommandBindingCollection();
        private readonly CommandBindingCollection m_MyActionsCommandBindings = new CommandBindingCollection();
        /// <summary>
        /// Holds the open tasks; the constructor subscribes to CollectionChanged through the Tasks
        /// property, so adding or removing a task raises Tasks_CollectionChanged.
        /// </summary>
        private readonly ObservableCollection<TaskViewModel> m_Tasks = new ObservableCollection<TaskViewModel>();
        /// <summary>
        /// Call stack list; the constructor gives it a help topic and routes its JumpToItem event
        /// to JumpToItem.
        /// </summary>
        private readonly WorkspaceCollectionViewModel m_CallStack = new WorkspaceCollectionViewModel();
        /// <summary>
        /// The constructor routes this log's JumpToOutputItem event to JumpToOutputItem.
        /// </summary>
        private readonly OutputLogEventCollectionViewModel m_OutputLogEventCollection = new OutputLogEventCollectionViewModel();
        /// <summary>
        /// Starts at -1, a value no real process ID takes, so it reads as no recorder process
        /// recorded yet.
        /// </summary>
        public int LastRecorderProcessID = -1;

        private bool IsRecorderAbortMessageDisplayed = false;

        #endregion

        #region Public Constructor/Destructor/Methods

        /// <summary>
        /// Command bindings are registered first and event subscriptions after them. The helper
        /// models and the timer come last, so anything they trigger finds the command table already
        /// in place.
        /// </summary>
        public WorkspaceViewModel()
        {
            // My Actions commands and bindings
            MyActionsCommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ClearMyActionsFolder, ClearMyActionsFolder_Executed, ClearMyActionsFolder_CanExecute));
            MyActionsCommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.CreateMyActionsFolder, CreateMyActionsFolder_Executed, CreateMyActionsFolder_CanExecute));
            MyActionsCommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.RemoveMyActionsItem, RemoveMyActionsItem_Executed, RemoveMyActionsItem_CanExecute));
            CommandBindings.AddRange(MyActionsCommandBindings);

            // Actions commands and bindings
            ActionsCommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.AddStep, AddStepCommand_Executed, AddStepCommand_CanExecute));
            ActionsCommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ActionExpandCollapse, ActionExpandCollapse_Executed, ActionExpandCollapse_CanExecute));
            ActionsCommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.FocusActionsSearch, FocusActionsSearchCommand_Executed, FocusActionsSearchCommand_CanExecute));
            ActionsCommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.AddStepToFavorites, AddStepToFavoritesCommand_Executed, AddStepToFavoritesCommand_CanExecute));
            // This binding and the next have no CanExecute handler, so WPF treats these commands
            // as available whenever the binding is reached.
            ActionsCommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ActionAddRemoveGrouping, ActionAddRemoveGrouping_Executed));
            ActionsCommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ActionSort, ActionSort_Executed));
            CommandBindings.AddRange(ActionsCommandBindings);

            // Help command
            HelpCommandBinding = new CommandBinding(ApplicationCommands.Help, LaunchHelpCommand_Executed);
            CommandBindings.Add(HelpCommandBinding);

            // Debugger execution commands and bindings
            DebuggerCommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.StopDebugger, StopExecutionCommand_Executed, StopExecutionCommand_CanExecute));
            DebuggerCommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.PauseDebugger, PauseExecutionCommand_Executed, PauseExecutionCommand_CanExecute));
            DebuggerCommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.StepDebugger, StepThroughCommand_Executed, StepThroughCommand_CanExecute));
            DebuggerCommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.RunDebugger, RunTaskCommand_Executed, RunTaskCommand_CanExecute));
            CommandBindings.AddRange(DebuggerCommandBindings);

            // Execution commands and bindings
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.RunTask, RunTaskCommand_Executed, RunTaskCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.RunSelected, RunSelectedCommand_Executed, RunSelectedCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.RunFromHere, RunFromHereCommand_Executed, RunFromHereCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.StepThrough, StepThroughCommand_Executed, StepThroughCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.PauseExecution, PauseExecutionCommand_Executed, PauseExecutionCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.StopExecution, StopExecutionCommand_Executed, StopExecutionCommand_CanExecute));

            // Surface commands and bindings
            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, CreateTaskCommand_Executed, CreateTaskCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, OpenTaskCommand_Executed, OpenTaskCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Find, FindCommand_Executed, FindCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.FindNext, FindNextCommand_Executed, FindNextCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.FindPrevious, FindPreviousCommand_Executed, FindPreviousCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ReplaceSelection, ReplaceSelectionCommand_Executed, ReplaceSelectionCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseTaskCommand_Executed, CloseTaskCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Replace, ReplaceCommand_Executed, ReplaceCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.CloseAllTasks, CloseAllTasksCommand_Executed, CloseAllTasksCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, SaveTaskCommand_Executed, SaveTaskCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, SaveTaskAsCommand_Executed, SaveTaskAsCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.SaveAllTasks, SaveAllTasksCommand_Executed, SaveAllTasksCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.SaveTaskAndClose, SaveTaskAndCloseCommand_Executed, SaveTaskAndCloseCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, RedoCommand_Executed, RedoCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, UndoCommand_Executed, UndoCommand_CanExecute));

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CopyCommand_Executed, CopyCommand_CanExecute));
            // CopyDescription has its own Executed handler but reuses Copy's CanExecute, so it is
            // enabled exactly when Copy is.
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.CopyDescription, CopyDescriptionCommand_Executed, CopyCommand_CanExecute));
            // Cut and Delete share CutDeleteCommand_CanExecute, so either one is available only
            // when the other is.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, CutCommand_Executed, CutDeleteCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, PasteCommand_Executed, PasteCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, DeleteCommand_Executed, CutDeleteCommand_CanExecute));

            CommandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, SelectAllStepsCommand_Executed, SelectAllStepsCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.SelectStepNumber, SelectStepNumberCommand_Executed, SelectStepNumberCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.SelectLabel, SelectLabelCommand_Executed, SelectLabelCommand_CanExecute));
            // DeselectSteps has no CanExecute handler and is therefore always offered when routed
            // here.
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.DeselectSteps, DeselectStepsCommand_Executed));

            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.AddComment, AddCommentCommand_Executed, AddCommentCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.AddLabel, AddLabelCommand_Executed, AddLabelCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.AddAttachment, AddAttachmentCommand_Executed, AddAttachmentCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.AddVariable, AddVariableCommand_Executed, AddVariableCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.InsertStep, InsertStepCommand_Executed, InsertStepCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.EditStep, EditStepCommand_Executed, EditStepCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.AddToWatchList, AddToWatchListCommand_Executed, AddToWatchListCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.AddAsSnippet, AddAsSnippetCommand_Executed, AddAsSnippetCommand_CanExecute));

            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.IndentLeft, IndentLeftCommand_Executed, IndentLeftCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.IndentReset, IndentResetCommand_Executed, IndentResetCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.IndentRight, IndentRightCommand_Executed, IndentRightCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.MoveUp, MoveUpCommand_Executed, MoveUpCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.MoveDown, MoveDownCommand_Executed, MoveDownCommand_CanExecute));
            // The DisableStep command is served by the ToggleEnabled handler pair.
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.DisableStep, ToggleEnabledCommand_Executed, ToggleEnabledCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ToggleBreakPoint, ToggleBreakPointCommand_Executed, ToggleBreakPointCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ToggleBookmark, ToggleBookmarkCommand_Executed, ToggleBookmarkCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.GoToNextBookmark, GoToNextBookmarkCommand_Executed, GoToNextBookmarkCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.GoToPreviousBookmark, GoToPreviousBookmarkCommand_Executed, GoToPreviousBookmarkCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ClearBookmarks, ClearBookmarksCommand_Executed, ClearBookmarksCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.CreateRegion, CreateRegionCommand_Executed, CreateRegionCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.EncapsulateInRegion, EncapsulateInRegionCommand_Executed, EncapsulateInRegionCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.RenameRegion, RenameRegionCommand_Executed, RenameRegionCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ClearRegion, ClearRegionCommand_Executed, ClearRegionCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ClearRegions, ClearRegionsCommand_Executed, ClearRegionsCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ExpandRegions, ExpandRegionsCommand_Executed, ExpandRegionsCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.CollapseRegions, CollapseRegionsCommand_Executed, CollapseRegionsCommand_CanExecute));

            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ShowAMLView, ShowAMLViewCommand_Executed, ShowAMLViewCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ShowVisualView, ShowVisualViewCommand_Executed, ShowVisualViewCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ToggleWordWrap, ToggleWordWrapCommand_Executed, ToggleWordWrapCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ToggleStepNumbers, ToggleStepNumbersCommand_Executed, ToggleStepNumbersCommand_CanExecute));

            // TogglePanels, ApplicationExit and ApplicationOptions bind only an Executed handler,
            // so they are never disabled by this view model.
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.TogglePanels, TogglePanelsCommand_Executed));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ApplicationExit, ApplicationExitCommand_Executed));
            // ApplicationOptions opens the backstage on its Options page (OptionsView).
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ApplicationOptions, ApplicationOptionsCommand_Executed));
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.Email, EmailCommand_Executed, EmailCommand_CanExecute));

            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.LaunchExpressionBuilder, LaunchExpressionBuilderCommand_Executed, LaunchExpressionBuilderCommand_CanExecute));

            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.ImportSteps, ImportStepsCommand_Executed, ImportStepsCommand_CanExecute));

            // need to add a command handler to the ApplicationCommands.Print otherwise the key bindings will not work.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Print,
                                                   PrintCommand_Executed,
                                                   PrintCommand_CanExecute));

            // PrintEnded binds only an Executed handler, with no CanExecute check.
            CommandBindings.Add(new CommandBinding(TaskBuilderRoutedCommands.PrintEnded, PrintEnded_Executed));

            CommandBindings.Add(
                new CommandBinding(TaskBuilderRoutedCommands.ShowAboutPanel, ShowAboutPanelCommand_Executed));

            CommandBindings.Add(
                new CommandBinding(TaskBuilderRoutedCommands.LaunchURL, LaunchURLCommand_Executed));

            // StepRecorder runs NewRecording_Executed, gated by NewRecording_CanExecute.
            CommandBindings.Add(
                new CommandBinding(TaskBuilderRoutedCommands.StepRecorder, NewRecording_Executed, NewRecording_CanExecute));

            CommandBindings.Add(
                new CommandBinding(TaskBuilderRoutedCommands.SplitRecording, SplitRecording_Executed, SplitRecording_CanExecute));

            // EditRecording reuses SplitRecording_CanExecute, so editing and splitting a recording
            // are enabled under the same condition.
            CommandBindings.Add(
                new CommandBinding(TaskBuilderRoutedCommands.EditRecording, EditRecording_Executed, SplitRecording_CanExecute));

            CommandBindings.Add(
                new CommandBinding(TaskBuilderRoutedCommands.DeveloperDebuggerCommand, DeveloperDebuggerCommand_Executed, DeveloperDebuggerCommand_CanExecute));

            // Subscribed after the fields exist, so the handler is attached before any task is
            // added through this instance.
            this.Tasks.CollectionChanged += new NotifyCollectionChangedEventHandler(Tasks_CollectionChanged);
            OutputLogEventCollection.JumpToOutputItem += new OutputLogEventCollectionViewModel.JumpToOutputItemDelegate(JumpToOutputItem);

            // The execution manager reports interpreter status, debug-window changes, task opening
            // and showing, output log entries, inspect updates and task timeouts through these
            // events. Holding the handlers keeps this view model reachable for as long as the
            // manager is.
            App.Instance.ExecutionManager.TaskInterpreterStatusChanged += new ExecutionManager.TaskInterpreterStatusChangedDelegate(ExecutionManager_TaskInterpreterStatusChanged);
            App.Instance.ExecutionManager.ShowDebugWindowChanged += new ExecutionManager.ShowDebugWindowChangedDelegate(ExecutionManager_ShowDebugWindowChanged);
            App.Instance.ExecutionManager.OpenAndShowTask += new ExecutionManager.OpenAndShowTaskDelegate(ExecutionManager_OpenAndShowTask);
            App.Instance.ExecutionManager.ShowTask += new ExecutionManager.ShowTaskDelegate(ExecutionManager_ShowTask);
            App.Instance.ExecutionManager.AddToOutputLog += new ExecutionManager.AddToOutputLogDelegate(ExecutionManager_AddToOutputLog);
            App.Instance.ExecutionManager.UpdateInspectWindow += new ExecutionManager.UpdateInspectWindowDelegate(ExecutionManager_UpdateInspectWindow);
            App.Instance.ExecutionManager.ShowTaskTimeout += new ExecutionManager.ShowTaskTimeoutDelegate(ExecutionManager_ShowTaskTimeout);

            // Managed mode is true exactly when App.Instance.Gtc is non-null. It must be set
            // before the backstage panel choice below, which reads it.
            IsManagedMode = (App.Instance.Gtc != null);

            m_CallStack.SetHelpTopic(HelpTopics.Call_Stack);
            m_CallStack.JumpToItem += new CollectionViewModelBase.JumpToItemDelegate(JumpToItem);

            // In managed mode the backstage opens on Options; otherwise it opens on the Open page.
            if (IsManagedMode)
            {
                BackStageShowingPanel = BackStagePanel.Options;
            }
            else
            {
                BackStageShowingPanel = BackStagePanel.Open;
            }

            // SelectedTask starts as a newly constructed TaskViewModel rather than null.
            m_SelectedTask = new TaskViewModel();

            // These helpers receive this instance while the constructor is still running. At that
            // point the options model, the preference subscription and the scroll timer are not
            // yet set up.
            m_Actions = new ActionsDataSource(this);
            m_MyActions = new MyActionsDataSource(this);

            m_FindAndReplace = new FindAndReplaceModel(this);

            // The options model reports leaving the Options page through ExitOptions and asks for
            // variable initial values to be reset through ResetVariablesInitialValue.
            m_Options = new OptionsViewModel();
            m_Options.ExitOptions += new OptionsViewModel.ExitOptionsDelegate(ExitOptions);
            m_Options.ResetVariablesInitialValue += new OptionsViewModel.ResetVariablesInitialValueDelegate(Options_ResetVariablesInitialValue);

            // Preferences.VisualViewToggled is routed to Preferences_VisualViewToggled, so
            // toggling the visual view preference reaches this view model.
            Preferences.VisualViewToggled += new UserPreferences.VisualViewToggledDelegate(Preferences_VisualViewToggled);

            // Set up a timer for scrolling the Output panel
            m_OutputPanelScrollTimer.Interval = new TimeSpan(0, 0, 0, 0, OUTPUT_PANEL_DELAY);
            m_OutputPanelScrollTimer.Tick += new EventHandler(OutputPanelScrollTimer_Tick);
            // Started unconditionally, so the timer ticks from construction onward whether or not
            // any output exists.
            m_OutputPanelScrollTimer.Start();
        }

        #endregion

        #region Command Handlers

        /// <summary>
        /// Returns at once if another handler already handled the command. Otherwise it selects the
        /// Options panel, shows the backstage, and marks the event handled so it stops routing.
        /// </summary>
        private void ApplicationOptionsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // The panel is set before the backstage is made visible, so the backstage is already
            // on Options when it appears.
            BackStageShowingPanel = BackStagePanel.Options;
            IsBackStageShowing = true;

            e.Handled = true;
        }

        #endregion
    }
}
