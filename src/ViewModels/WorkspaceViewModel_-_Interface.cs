/*
 * Handles the workspace's routed commands and answers callbacks from action editors. Each
 * CanExecute handler decides whether a menu or toolbar command is enabled. It does this from the
 * selected task, that task's current function, the running state and Preferences, and the matching
 * Executed handler then acts on that same selection. Nearly every handler returns at once when the
 * event is already handled and marks it handled itself, which stops the command from bubbling
 * further. Executed handlers reach m_SelectedTask.CurrentFunction without their own null checks,
 * so they depend on their CanExecute gate having passed. MyActions handlers change both the
 * view-model tree and Preferences.MyActionItems before saving Preferences, and the find and
 * replace handlers drive m_FindAndReplace.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using AM = AutoMate.Interpreter;
using AMConstructsv11 = AutoMate.Constructs.v11;
using AMInterpreter = AutoMate.Interpreter;
using AMInterpreterApi = AutoMate.Interpreter.API;
using AMPlugins = AutoMate.Plugins;
using AMPluginsUI = AutoMate.Plugins.UI;
using AMTasks = AutoMate.Tasks;
using TORREVAN = AutoMate.TaskBuilder;
using TORREVANConstructs = AutoMate.TaskBuilder.Constructs;
using TORREVANViewModels = AutoMate.TaskBuilder.ViewModels;
using AMUtilities = AutoMate.Utilities;
using AMUtilitiesv11 = AutoMate.Utilities.v11;
using AMUtilitiesWinApi = AutoMate.Utilities.WinApi;
using AutoMate.ActionPlugin;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.TaskBuilder.Helpers;
using AutoMate.Resources.TaskBuilder;
using AutoMate.ExpressionBuilder;

namespace AutoMate.TaskBuilder.ViewModels
{
    public partial class WorkspaceViewModel
        : ViewModelBase, IActionUICallback, IActionUIEBCallback, IExpressionBuilderProvider
    {
        #region Private Fields


        #endregion

        #region Commands and event handlers

        /// <summary>
        /// Asks for confirmation and then empties a MyActions folder. The parameter sets the scope:
        /// null means every root and every stored list, a root view model (Item null) means one
        /// whole category, and a view model with an Item means a user folder.
        /// </summary>
        private void ClearMyActionsFolder_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Another handler on the route already took this command, so nothing is shown or
            // cleared twice.
            if (e.Handled) return;

            // Generic message
            var messageBoxTitle = String.Format(R.MyActionClearFolderTitleFormat, R.MyActivitiesToolbox);
            var messageBoxText = String.Format(R.MyActionClearFolderMessageFormat, R.MyActivitiesToolbox);
            // A parameter that is not a MyActionsItemViewModel becomes null here and is treated as
            // "clear all" below.
            var command = e.Parameter as MyActionsItemViewModel;

            if (command != null)
            {
                if (command.Item == null)
                {
                    // Roots carry no Item, so their category chooses the wording; a category not
                    // listed falls through to the favorites text.
                    switch (command.MyActionType)
                    {
                        case MyActionType.Snippets:
                            messageBoxTitle = String.Format(R.MyActionClearFolderTitleFormat, R.MyActionSnippets);
                            messageBoxText = String.Format(R.MyActionClearFolderMessageFormat, R.MyActionRemoveMessageSnippet);
                            break;
                        case MyActionType.Recent:
                            messageBoxTitle = String.Format(R.MyActionClearFolderTitleFormat, R.MyActionRecentActions);
                            messageBoxText = String.Format(R.MyActionClearFolderMessageFormat, R.MyActionRemoveMessageRecent);
                            break;
                        case MyActionType.Frequent:
                            messageBoxTitle = String.Format(R.MyActionClearFolderTitleFormat, R.MyActionFrequentActions);
                            messageBoxText = String.Format(R.MyActionClearFolderMessageFormat, R.MyActionRemoveMessageFrequent);
                            break;
                        case MyActionType.Favorites:
                        default:
                            messageBoxTitle = String.Format(R.MyActionClearFolderTitleFormat, R.MyActionFavorites);
                            messageBoxText = String.Format(R.MyActionClearFolderMessageFormat, R.MyActionRemoveMessageFavorite);
                            break;
                    }
                }
                else
                {
                    messageBoxTitle = String.Format(R.MyActionClearFolderTitleFormat, R.MyActionFolder);
                    messageBoxText = String.Format(R.MyActionClearFolderMessageFormat, R.MyActionRemoveMessageFolder);
                }
            }

            // Nothing changes unless the user answers OK; Cancel only marks the command handled.
            var messageBoxResult = MessageBoxHelper.ShowMessageBox(messageBoxText, messageBoxTitle, MessageBoxHelperButton.OKCancel, MessageBoxHelperImage.Question);

            if (messageBoxResult == MessageBoxHelperResult.OK)
            {
                if (command == null)
                {
                    // Command is null, the user right clicked the MyActions panel and
                    // chose "Clear all".  IE, all root folders & items are to be removed.
                    foreach (MyActionsItemViewModel rooFolder in MyActions)
                        rooFolder.Children.Clear();

                    //clear all dictionaries
                    foreach (MyActionType type in Preferences.MyActionItems.Keys)
                        Preferences.MyActionItems[type].Clear();
                }
                else
                {
                    // Command was not null, the user right clicked a folder and
                    // chose "Clear folder's contents"
                    command.Children.Clear();
                    // A user folder keeps its entries in its own Items; a root's entries are the
                    // whole list of its type.
                    if (command.Item is TORREVANConstructs.MyActionFolder)
                        ((TORREVANConstructs.MyActionFolder)command.Item).Items.Clear();
                    else
                        Preferences.MyActionItems[command.MyActionType].Clear();
                }

                // Persist user preferences 
                Preferences.Save();
            }


            // Marked handled whether or not the user confirmed, so the command stops bubbling in
            // both cases.
            e.Handled = true;
        }

        /// <summary>
        /// Folders can be made only in the Favorites and Snippets categories, and only under a root
        /// (Item null) or an existing user folder. For example, a Recent root or a single favorite
        /// action gives false.
        /// </summary>
        private void CreateMyActionsFolder_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            // Any exception while inspecting the parameter disables the command instead of
            // escaping into the command system.
            try
            {
                MyActionsItemViewModel command = e.Parameter as MyActionsItemViewModel;

                // With no usable parameter, CanExecute keeps its default value of false.
                if (command != null)
                {
                    e.CanExecute = ((command.MyActionType == MyActionType.Favorites
                        || command.MyActionType == MyActionType.Snippets)
                        && (command.Item as TORREVANConstructs.MyActionFolder != null
                        || command.Item == null));
                }
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void CreateMyActionsFolder_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            var parameter = e.Parameter as MyActionsItemViewModel;
            if (parameter != null)
                parameter.AddNewFolder(-1);

            e.Handled = true;
        }

        /// <summary>
        /// Only concrete entries can be removed: roots (Item null) are excluded, and so are
        /// RecentItem and FrequentItem entries.
        /// </summary>
        private void RemoveMyActionsItem_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                var command = e.Parameter as MyActionsItemViewModel;

                if (command != null)
                {
                    e.CanExecute = (command.Item != null && !(command.Item is TORREVANConstructs.RecentItem) && !(command.Item is TORREVANConstructs.FrequentItem));
                }
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void RemoveMyActionsItem_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            var parameter = e.Parameter as MyActionsItemViewModel;
            if (parameter != null)
            {
                // A Yes/No dialog; only Yes removes the entry.
                var messageBoxResult = MessageBoxHelper.ShowMessageBox(R.MyActionRemoveItemMessage,
                                                                        R.MyActionRemoveItemTitle,
                                                                        MessageBoxHelperButton.YesNo,
                                                                        MessageBoxHelperImage.Question);


                if (messageBoxResult == MessageBoxHelperResult.Yes)
                {
                    // The view model detaches itself from its parent, and Preferences.Save then
                    // writes the changed lists, so the save has to follow the removal.
                    parameter.RemoveFromParent();

                    Preferences.Save();

                    //re-select beginning root node after remove
                    //    view selected node's root.
                    MyActions.FocusSelected();
                }

            }

            e.Handled = true;
        }

        /// <summary>
        /// Enablement needs the Actions panel open. The parameter "Collapse" also needs some node
        /// expanded, and "Expand" needs some node collapsed; any other parameter leaves only the
        /// open check.
        /// </summary>
        private void ActionExpandCollapse_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                e.CanExecute = IsActionsOpen;

                if (IsActionsOpen && e.Parameter != null)
                {
                    String parameterString = e.Parameter.ToString();

                    switch (parameterString)
                    {
                        case "Collapse":
                            // For example, an open panel with nothing expanded gives false, so
                            // Collapse is greyed out.
                            e.CanExecute = (e.CanExecute ? Actions.IsAnyExpanded() : false);
                            break;
                        case "Expand":
                            e.CanExecute = (e.CanExecute ? Actions.IsAnyCollapsed() : false);
                            break;
                    }
                }
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void ActionExpandCollapse_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            if (e.Parameter != null)
            {
                String parameter = e.Parameter.ToString();

                switch (parameter)
                {
                    case "Collapse":
                        // The flag picks the direction: false collapses and true expands.
                        Actions.ToggleExpandedCollapse(false);
                        break;
                    case "Expand":
                        Actions.ToggleExpandedCollapse(true);
                        break;
                }

                // The tree view is refreshed even when the parameter matches neither case.
                Actions.DefaultTreeView.Refresh();
            }

            e.Handled = true;
        }

        private void ActionAddRemoveGrouping_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // Grouping is a toggle stored in Preferences. SetActionGrouping applies that stored
            // value, so the flip must come first, and Refresh then redraws the tree.
            Preferences.ActionsGrouped = !Preferences.ActionsGrouped;
            Actions.SetActionGrouping();
            Actions.DefaultTreeView.Refresh();

            e.Handled = true;
        }

        private void ActionSort_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // Same toggle pattern as grouping: flip the preference, apply it, then refresh.
            Preferences.ActionsSorted = (!Preferences.ActionsSorted);
            Actions.SetTreeViewSorting();
            Actions.DefaultTreeView.Refresh();

            e.Handled = true;
        }

        /// <summary>
        /// The search box can be focused only while the Actions panel is open.
        /// </summary>
        private void FocusActionsSearchCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled == false)
            {
                try
                {
                    e.CanExecute = IsActionsOpen;
                }
                catch
                {
                    e.CanExecute = false;
                }

                e.Handled = true;
            }
        }

        private void FocusActionsSearchCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled == false)
            {
                Actions.FocusSearch();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Undo needs no run in progress, a selected task showing panel index 0, a current
        /// function, and that function's UndoRedoManager having something to undo.
        /// </summary>
        private void UndoCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                // Short-circuiting keeps each null check ahead of the member access that follows
                // it; anything that still throws is caught and disables the command.
                e.CanExecute = (!IsRunningState()) && m_SelectedTask != null &&
                                        m_SelectedTask.SelectedPanel == 0 && m_SelectedTask.CurrentFunction != null &&
                                        m_SelectedTask.CurrentFunction.UndoRedoManager.CanUndo;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void UndoCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // Triggers the actual undo
            m_SelectedTask.CurrentFunction.UndoRedoManager.Undo();
            // The task is flagged unsaved after every undo, because its steps were changed through
            // the current function's history.
            m_SelectedTask.HasUnsavedChanges = true;

            e.Handled = true;
        }

        private void RedoCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                // Mirrors the undo gate but tests CanRedo.
                e.CanExecute = (!IsRunningState()) && (m_SelectedTask != null &&
                                        m_SelectedTask.SelectedPanel == 0 && m_SelectedTask.CurrentFunction != null &&
                                        m_SelectedTask.CurrentFunction.UndoRedoManager.CanRedo);
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void RedoCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // Triggers the actual redo
            m_SelectedTask.CurrentFunction.UndoRedoManager.Redo();
            // Flagged unsaved for the same reason as after an undo.
            m_SelectedTask.HasUnsavedChanges = true;

            e.Handled = true;
        }

        /// <summary>
        /// Find is available outside the backstage view whenever panel 0 of a selected task is
        /// shown. Unlike Replace, it stays available during a run and without ShowAML.
        /// </summary>
        private void FindCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled == false)
            {
                // Handled is set before the check, so even a check that throws ends the route
                // here.
                e.Handled = true;

                try
                {
                    e.CanExecute = (!IsBackStageShowing) && (m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0);
                }
                catch
                {
                    e.CanExecute = false;
                }
            }
        }

        private void FindCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled == false)
            {
                e.Handled = true;
                // false opens the panel for finding only; ReplaceCommand_Executed passes true to
                // open it for replacing.
                OpenFindPanel(false);
            }
        }

        private void FindNextCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled == false)
            {
                e.Handled = true;

                try
                {
                    // Shares its gate with Find Previous: enabled only when there is text to find
                    // and the current search context holds steps.
                    e.CanExecute = FindContextStepCheckerPasses();
                }
                catch
                {
                    e.CanExecute = false;
                }
            }
        }

        private void FindNextCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled == false)
            {
                // The find list is updated before each move, so the search walks the current
                // context's steps.
                m_FindAndReplace.UpdateFindList();

                //e.Parameter will be JumpToNext
                bool JumpToNext = false;
                // "True" or "False" in any letter case parses. A missing or unparsable parameter
                // leaves JumpToNext false, because TryParse writes false when it fails.
                if (e.Parameter != null) bool.TryParse(e.Parameter.ToString(), out JumpToNext);

                m_FindAndReplace.FindNext(JumpToNext);
            }
        }

        private void FindPreviousCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled == false)
            {
                e.Handled = true;

                try
                {
                    e.CanExecute = FindContextStepCheckerPasses();
                }
                catch
                {
                    e.CanExecute = false;
                }
            }
        }

        private void FindPreviousCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled == false)
            {
                e.Handled = true;
                m_FindAndReplace.FindPrevious();
            }
        }

        private void ReplaceCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled == false)
            {
                e.Handled = true;

                try
                {
                    // Replacing edits steps, so unlike Find it is also blocked during a run and
                    // requires Preferences.ShowAML.
                    e.CanExecute = (!IsBackStageShowing) && (!IsRunningState())
                        && (m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0)
                            && Preferences.ShowAML;
                }
                catch
                {
                    e.CanExecute = false;
                }
            }
        }

        private void ReplaceCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled == false)
            {
                e.Handled = true;
                OpenFindPanel(true);
            }
        }

        private void ReplaceSelectionCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                // This is the base gate shared by every replace button. For the "Replace"
                // parameter, the model is also asked whether the current match can be replaced.
                e.CanExecute = (!IsRunningState()) && Preferences.ShowAML && FindContextStepCheckerPasses();

                //can we replace? could be invalid AML state from user
                if (e.Parameter != null && e.Parameter.ToString() == "Replace")
                {
                    e.CanExecute = e.CanExecute && m_FindAndReplace.ReplaceReady();
                }
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void ReplaceSelectionCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled == false)
            {
                e.Handled = true;
                // The replace list is updated before any of the three modes acts.
                m_FindAndReplace.UpdateReplaceList();

                //e.Parameter: null, "Replace", or "All"
                if (e.Parameter != null && e.Parameter.ToString() == "Replace")
                {
                    // ReplaceReady is checked again at execution, so a Replace that is no longer
                    // ready does nothing.
                    if (m_FindAndReplace.ReplaceReady())
                    {
                        m_FindAndReplace.Replace();
                    }
                }
                else if (e.Parameter != null && e.Parameter.ToString() == "All")
                {
                    m_FindAndReplace.ReplaceAll();

                    //output number of replacements
                    if (m_FindAndReplace.FindCounter > 0)
                    {
                        // Logged as a Search event with an empty task name and index 0. With a
                        // FindCounter of 3, the description is the resource format filled in with
                        // 3.
                        ExecutionManager_AddToOutputLog(new OutputLogViewModel(
                            new AMTasks.OutputLogEvent(AMTasks.OutputLogEventType.Search, string.Empty, 0, 
                            string.Format(R.DialogTaskBuilderSearchDescriptionStringFormat, m_FindAndReplace.FindCounter)), 
                            string.Empty));
                    }
                }
                else //they clicked 'Replace Next'
                {
                    // Any other parameter, null included, takes the Replace Next path.
                    m_FindAndReplace.ReplaceNext();
                }
            }
        }

        /// <summary>
        /// Returns true only when panel 0 of a selected task is showing, FindString is non-empty
        /// and the chosen SearchContext has at least one step to walk. For example, the
        /// Selected_steps context with nothing selected gives false.
        /// </summary>
        private bool FindContextStepCheckerPasses()
        {
            //does our context's selected steps have any avail to loop?
            //   keeps our find next, previous, replace* buttons from 
            //   being enabled unless context has steps to iterate.
            var ret = m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0
                            && !string.IsNullOrEmpty(m_FindAndReplace.FindString);

            // ret is combined with &&, so a false base check skips the context lookups that would
            // otherwise dereference m_SelectedTask.
            switch (m_FindAndReplace.Context)
            {
                case SearchContext.Current_task:
                    //looped in FindAndReplaceModel.CurrentTaskStepsList
                    ret = ret && m_SelectedTask.Functions.Any(f => f.Steps.Count > 0);
                    break;
                case SearchContext.Selected_steps:
                    //looped in FindAndReplaceModel.SelectedStepsList
                    ret = ret && m_SelectedTask.CurrentFunction.SelectedSteps.Count > 0;
                    break;
                case SearchContext.All_open_tasks:
                    //FindAndReplaceModel.AllOpenTasksList
                    ret = ret && Tasks.Count > 0
                            && Tasks.Any(t => t.Functions.Any(f => f.Steps.Count > 0));
                    break;
                // Any other context falls back to the current function's own steps.
                default:
                    //looped in FindAndReplaceModel.CurrentStepFolderList
                    ret = ret && m_SelectedTask.CurrentFunction.Steps.Count > 0;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Text boxes keep cut and delete available for their own text. Otherwise the command needs
        /// a task that is not running, showing panel 0, with at least one selected step in its
        /// current function.
        /// </summary>
        private void CutDeleteCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                // Compares the simple name of the runtime type, so only a control whose class is
                // named exactly TextBox matches.
                if (e.OriginalSource.GetType().Name == "TextBox") //same name in WPF/Silverlight
                {
                    e.CanExecute = true;
                }
                else if ((!IsRunningState()) && (m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0) && m_SelectedTask.CurrentFunction != null)
                {
                    e.CanExecute = m_SelectedTask.CurrentFunction.SelectedSteps.Count > 0;
                }
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Copy is allowed while a task runs; in managed mode it also needs the Gtc to be writable.
        /// </summary>
        private void CopyCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                if ((!this.IsManagedMode || !App.Instance.Gtc.IsReadOnly)
                    && (m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0) && m_SelectedTask.CurrentFunction != null)
                {
                    e.CanExecute = m_SelectedTask.CurrentFunction.SelectedSteps.Count > 0;
                }
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void CopyCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // false copies the steps; CopyDescriptionCommand_Executed passes true for the same
            // step set. Copy, cut and delete all take SelectedStepsWithCollapsedChildren, so the
            // three act on identical steps.
            ClipboardHelper.Copy(m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren, false);
            e.Handled = true;
        }

        private void CopyDescriptionCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            ClipboardHelper.Copy(m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren, true);
            e.Handled = true;
        }

        private void CutCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // The last argument is true only in managed mode with a read-only Gtc, and it is
            // handed to Cut unchanged.
            Helpers.ClipboardHelper.Cut(m_SelectedTask.CurrentFunction, m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren, this.IsManagedMode && App.Instance.Gtc.IsReadOnly);
            e.Handled = true;
        }

        private void DeleteCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // The same step set used by copy and cut is removed. SelectedStep is then cleared,
            // since it may point at a removed step.
            m_SelectedTask.CurrentFunction.RemoveSteps(m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren);
            m_SelectedTask.CurrentFunction.SelectedStep = null;

            e.Handled = true;
        }

        private void PasteCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                // Whether there is anything to paste is decided by ClipboardHelper.CanPaste.
                if ((!IsRunningState()) && (m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0))
                {
                    e.CanExecute = ClipboardHelper.CanPaste();
                }
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void PasteCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // Pasted steps go into the current function of the selected task.
            ClipboardHelper.Paste(m_SelectedTask.CurrentFunction);

            e.Handled = true;
        }

        private void DeveloperDebuggerCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                // Disabled while the execution manager is executing.
                e.CanExecute = !App.Instance.ExecutionManager.IsExecuting;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void DeveloperDebuggerCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            App.Instance.ExecutionManager.DoYourDeveloperThing();
            e.Handled = true;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Any change to the collection of open tasks refreshes the find model for the
        /// All_open_tasks context.
        /// </summary>
        private void Tasks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Task_SearchSelectionsChanged(SearchContext.All_open_tasks);
        }

        private void NewTask_AddToRecentDocuments(System.Uri uri)
        {
            UpdateRecentDocuments(uri);
        }

        private void Task_SearchSelectionsChanged(SearchContext searchContext)
        {
            m_FindAndReplace.WorkspaceChanged(searchContext);
        }

        private void Preferences_VisualViewToggled()
        {
            m_FindAndReplace.ResetFocusedStep(false);
        }

        private void Task_UpdateMyActionPanel(String name, string tagName, string activityName)
        {
            MyActions.UpdateFrequentNRecentLists(name, tagName, activityName);
        }

        /// <summary>
        /// Closes the backstage view and refreshes step lists by level. Indents lays out only the
        /// selected task's current function again, and Descriptions updates every step in every
        /// open task. All also resets every function's step hierarchy; any other level only closes
        /// the backstage view.
        /// </summary>
        private void ExitOptions(ListRefreshLevel refreshLevel)
        {
            IsBackStageShowing = false;

            // With no selected task nothing is refreshed, not even in other open tasks.
            if (m_SelectedTask != null)
            {
                if (refreshLevel == ListRefreshLevel.Indents)
                {
                    SelectedTask.CurrentFunction.RefreshListLayout();
                }
                else
                {
                    if (refreshLevel == ListRefreshLevel.Descriptions || refreshLevel == ListRefreshLevel.All)
                    {
                        // All serves as a loop here: each lambda returns true, so All never stops
                        // early and visits every function and every step.
                        foreach (var task in Tasks)
                            task.Functions.All(fn => fn.Steps.All(s => { s.Update(); return true; }));

                        if (refreshLevel == ListRefreshLevel.All)
                        {
                            // Hierarchies are reset only after all step descriptions have been
                            // updated.
                            foreach (var task in Tasks)
                                task.Functions.All(fn => { fn.ResetStepsHierarchy(); return true; });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes only the current function's variables. The lock keeps other code that locks
        /// the same collection out during the refresh.
        /// </summary>
        private void Options_ResetVariablesInitialValue()
        {
            if (m_SelectedTask != null)
            {
                lock (m_SelectedTask.CurrentFunction.VariableCollection)
                {
                    m_SelectedTask.CurrentFunction.VariableCollection.RefreshInitialValueShowing();
                }
            }
        }

        /// <summary>
        /// Selects the task, function and step named by an output log entry and scrolls to that
        /// step. Each First throws InvalidOperationException when nothing matches.
        /// </summary>
        private void JumpToOutputItem(OutputLogViewModel item)
        {
            // The log may name a task with or without ".aml", so a name such as "Job" matches the
            // label "Job" or "Job.aml".
            SelectedTask = Tasks.First(task => task.Label == item.TaskName || task.Label == item.TaskName + ".aml");
            SelectedTask.CurrentFunction = SelectedTask.Functions.First(func => func.Name == item.LogEvent.FunctionName);
            // Log step indexes are one higher than StepIndex: a log entry with 5 selects the step
            // whose StepIndex is 4.
            SelectedTask.CurrentFunction.SelectedStep = SelectedTask.CurrentFunction.StepsList.First(step => step.StepIndex == (item.LogEvent.StepIndex - 1));
            SelectedTask.CurrentFunction.ScrollToStep(SelectedTask.CurrentFunction.SelectedStep, true);
        }

        #endregion

        #region IActionUICallback Methods

        public int AutoMateVersion => 22010064;

        public bool DecryptParameter(string strEncrypted, out string strDecrypted, string strPassPhrase)
        {
            // The success flag comes from StringManager, and the plain text comes back through the
            // out parameter.
            return new AMUtilitiesv11.StringManager().DecryptAutoMateString(strEncrypted, strPassPhrase, true, out strDecrypted);
        }

        public bool EncryptParameter(string strToEncrypt, string strPassPhrase, out string strEncrypted)
        {
            return new AMUtilitiesv11.StringManager().EncryptAutoMateString(strToEncrypt, strPassPhrase, out strEncrypted);
        }

        /// <summary>
        /// The task's MetaGuid serves as the passphrase; it is created on first use and reused
        /// afterwards, so every parameter of a task is encrypted with the same key.
        /// </summary>
        public bool EncryptParameterByMetaGuid(string decrypted, out string encrypted)
        {
            // This ensures a task always has an encryoption guid
            if (string.IsNullOrEmpty(m_SelectedTask.MetaGuid))
            {
                m_SelectedTask.MetaGuid = Guid.NewGuid().ToString();
            }

            return EncryptParameter(decrypted, m_SelectedTask.MetaGuid, out encrypted);
        }

        public bool DecryptParameterByMetaGuid(string encrypted, out string decrypted)
        {
            // Unlike encryption, decryption never creates a MetaGuid: without one it returns false
            // and an empty string.
            if (string.IsNullOrEmpty(m_SelectedTask.MetaGuid))
            {
                decrypted = string.Empty;
                return false;
            }

            return DecryptParameter(encrypted, out decrypted, m_SelectedTask.MetaGuid);
        }

        /// <summary>
        /// Reports the sizes of the first array variable named ArrayName in the current function's
        /// collection; all three sizes stay 0 when no variable matches.
        /// </summary>
        public void GetArrayDefinition(string ArrayName, out int X, out int Y, out int Z)
        {
            X = 0; Y = 0; Z = 0;
            foreach (IVariableModel variable in m_SelectedTask.CurrentFunction.VariableCollection.Items)
            {
                if (variable.AMType == AMTasks.AMVariableType.Array && variable.Name == ArrayName)
                {
                    // was added via Task or Function
                    if (variable is TaskVariableViewModel variableViewModel)
                    {
                        // Task and function variables hold their sizes as text, and text that
                        // fails to parse gives 0. For example, XSize "10" gives X = 10, and an
                        // empty YSize gives Y = 0.
                        int.TryParse(variableViewModel.XSize, out X);
                        int.TryParse(variableViewModel.YSize, out Y);
                        int.TryParse(variableViewModel.ZSize, out Z);
                    }
                    else if (((VariableViewModel)variable).Step is ActivityStepModel activityStep)
                    {
                        // Sizes come from the declaring step's AML, and a failed read is
                        // swallowed. If reading COLUMNS throws, X keeps the ROWS value while Y and
                        // Z stay 0.
                        try
                        {
                            X = activityStep.Aml.GetInt("ROWS");
                            Y = activityStep.Aml.GetInt("COLUMNS");
                            Z = activityStep.Aml.GetInt("DEPTH");
                        }
                        catch
                        {
                        }
                    }
                    // Only the first name match is used.
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the array variable names, one per line. The current function's collection is
        /// used whenever one exists; otherwise the task-level collection is used.
        /// </summary>
        public string GetArrayList()
        {
            // first check for function variables
            if (m_SelectedTask.CurrentFunction != null)
            {
                return string.Join(Environment.NewLine, m_SelectedTask.CurrentFunction.VariableCollection.Items.Where(vm => ((IVariableModel)vm).AMType == AMTasks.AMVariableType.Array).Select(vm => ((IVariableModel)vm).Name));
            }
            else
            {
                return string.Join(Environment.NewLine, m_SelectedTask.TaskVariableCollection.Items.Where(vm => ((IVariableModel)vm).AMType == AMTasks.AMVariableType.Array).Select(vm => ((IVariableModel)vm).Name));
            }
        }

        public AMInterpreterApi.AutoMateProductTypes GetAutoMateProductType()
        {
            // Any positive AM_Premium count gives Premium; zero or less gives Server.
            if (App.Instance.License.AM_Premium > 0)
            {
                return AMInterpreterApi.AutoMateProductTypes.Premium;
            }
            else
            {
                return AMInterpreterApi.AutoMateProductTypes.Server;
            }
        }

        public AMInterpreterApi.BPAProductTypes GetBPAProductType()
        {
            // Any positive BPA_Enterprise_Management count gives Activity; otherwise the result is
            // Process_Management.
            if (App.Instance.License.BPA_Enterprise_Management > 0)
            {
                return AMInterpreterApi.BPAProductTypes.Activity;
            }
            else
            {
                return AMInterpreterApi.BPAProductTypes.Process_Management;
            }
        }

        public string GetConnectionStringValue(string ConnectionStringName)
        {
            // Passes the name to the GetServerConnectionStrings overload that takes a name;
            // GetConnectionStrings below uses the overload that takes a bool.
            return GetServerConnectionStrings(ConnectionStringName);
        }

        public List<AutoMate.ActionPlugin.CredentialViewModel> GetCredentialsListForUser()
        {
            return SystemParameters.CredentialList;
        }

        public string GetCredentialSecret(string credentialName)
        {
            // The second argument is true only when the app suite is Enterprise.
            return SystemParameters.GetCredentialSecret(credentialName, App.Instance.AppSuite == AMPlugins.AppSuite.Enterprise);
        }

        public string GetConnectionStrings(bool IncludeDisabled)
        {
            return GetServerConnectionStrings(IncludeDisabled);
        }

        public IEnumerable<string> GetDatasetColumns(string strDatasetName, bool isSortedByName = true)
        {
            // Sorting uses the default string comparer and runs lazily, when the caller enumerates
            // the result.
            if (isSortedByName)
            {
                return App.Instance.ExecutionManager.GetDatasetColumns(m_SelectedTask, strDatasetName).OrderBy(s => s);
            }
            else
            {
                return App.Instance.ExecutionManager.GetDatasetColumns(m_SelectedTask, strDatasetName);
            }
        }

        public string GetDatasetList()
        {
            // Follows the same scoping rule as GetArrayList, here for DataSet variables.
            if (m_SelectedTask.CurrentFunction != null)
            {
                return string.Join(Environment.NewLine, m_SelectedTask.CurrentFunction.VariableCollection.Items.Where(vm => ((IVariableModel)vm).AMType == AMTasks.AMVariableType.DataSet).Select(vm => ((IVariableModel)vm).Name));
            }
            else
            {
                return string.Join(Environment.NewLine, m_SelectedTask.TaskVariableCollection.Items.Where(vm => ((IVariableModel)vm).AMType == AMTasks.AMVariableType.DataSet).Select(vm => ((IVariableModel)vm).Name));
            }
        }

        public string GetLabelList()
        {
            // Labels come only from the current function, joined one per line from each label's
            // DisplayText.
            return string.Join(Environment.NewLine, m_SelectedTask.CurrentFunction.LabelCollection.Items.Select(label => ((GenericViewModel)label).DisplayText));
        }

        public string GetManagedTaskList()
        {
            // Any failure while locating or reading the default ATL file returns an empty string
            // instead of throwing.
            try
            {
                string strAtlPath = AMUtilitiesv11.InfoManager.GetDefaultATLFilePathAndName();
                return string.Join(Environment.NewLine, AMInterpreter.AtlFileInterrogator.GetManagedTaskNames(strAtlPath, true));
            }
            catch
            {
                return string.Empty;
            }
        }

        #endregion
    }
}
