/*
 * Routed-command handlers and helpers for the task editor's step list. They run, step through,
 * pause and stop a task; indent, move, enable, breakpoint and bookmark steps; navigate to steps
 * and labels; and toggle view preferences and panels. Each CanExecute/Executed pair follows the
 * same pattern: return if the event is already handled, work against m_SelectedTask and its
 * CurrentFunction, then mark the event handled so no later handler acts on it. Most CanExecute
 * checks sit inside try/catch, so an exception anywhere along that property chain disables the
 * command instead of propagating. The run, step-through and stop paths call
 * ResetAllErroredAndPausedSteps so that markers left by an earlier run are cleared in every task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AutoMate.ActionPlugin;
using AutoMate.ExpressionBuilder;
using AutoMate.Plugins;
using AutoMate.Resources.TaskBuilder;
using AutoMate.Tasks;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.Utilities.v11;

namespace AutoMate.TaskBuilder.ViewModels
{
    public partial class WorkspaceViewModel : ViewModelBase, IActionUICallback, IActionUIEBCallback, IExpressionBuilderProvider
    {

        /// <summary>
        /// Window-message hook for the main window. A recorder announces new steps by posting
        /// message 1341 with a global atom handle in wParam and the atom name's length in lParam.
        /// Steps are reloaded only when the atom name equals this window's TORREVANHandle text, so
        /// atoms meant for another editor instance are ignored. The hook always returns zero and
        /// never sets handled, so the message still reaches default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            IntPtr ptr = IntPtr.Zero;

            // Check for our notification...
            if (msg == 1341)
            {
                int iAtomNameSize = lParam.ToInt32();
                // Atoms are 16-bit values, so only the low word of wParam is kept.
                ushort Atom = (ushort)wParam.ToInt32();

                // The buffer is sized exactly to the length the sender announced. The string is
                // built from the whole buffer, so its length always equals lParam, and the
                // comparison below only matches when the atom name has exactly that many
                // characters.
                char[] Buffer = new char[iAtomNameSize];
                PInvokeMethods.GlobalGetAtomName(Atom, Buffer, iAtomNameSize);
                string atomName = new string(Buffer);

                if (atomName.Equals(TORREVANHandle.ToString()))
                {
                    LoadStepsFromRecorder();
                    RestoreMainWindow(true);                    
                }
            }
            
            return ptr;
        }

        #region Commands

        #region ExecutionCommands

        /// <summary>
        /// Enables "run selected" through the shared CanRunStepsExecute gate. If that gate throws,
        /// the command is simply disabled.
        /// </summary>
        private void RunSelectedCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                e.CanExecute = CanRunStepsExecute();
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        internal bool CanRunStepsExecute()
        {
            // Two conditions must both hold. First, in managed mode the run must not be
            // restricted. Second, nothing may be running, a task must be selected and showing the
            // Functions panel, and its current function must have at least one selected step. For
            // example, with a task open on Functions and two steps selected while idle and
            // unmanaged, the result is true. CurrentFunction is not null-checked here, so callers
            // rely on their catch to turn a null into false.
            return (!IsManagedMode || !App.Instance.Gtc.IsRunRestricted) &&
                   (!IsRunningState() && m_SelectedTask != null &&
                    m_SelectedTask.SelectedPanel == Panel.Functions && m_SelectedTask.CurrentFunction.SelectedSteps.Count > 0);
        }

        private void RunSelectedCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // If the user ran the steps with an error, we want to reset the errored step UI to not errored, 
            // to acknowledge that we are running this again from the beggining. 
            ResetAllErroredAndPausedSteps();

            // The SelectedSteps context runs only the selected steps. RunFromHereCommand_Executed
            // uses FromStep for the same task instead.
            App.Instance.ExecutionManager.StartTask(m_SelectedTask, TaskExecutionContext.SelectedSteps);
            e.Handled = true;
        }

        private void RunFromHereCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                // "Run from here" uses exactly the same enabling rule as "run selected".
                e.CanExecute = CanRunStepsExecute();
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void RunFromHereCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // If the user ran the steps with an error, we want to reset the errored step UI to not errored, 
            // to acknowledge that we are running this again from the beggining. 
            ResetAllErroredAndPausedSteps();

            App.Instance.ExecutionManager.StartTask(m_SelectedTask, TaskExecutionContext.FromStep);
            e.Handled = true;
        }

        private void StepThroughCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                // Step-through uses CanRunTaskExecute, a different gate from the two run commands
                // above.
                e.CanExecute = CanRunTaskExecute();
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void StepThroughCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            StepThroughExecute();

            e.Handled = true;
        }

        internal void StepThroughExecute()
        {
            // If the user ran the steps with an error, we want to reset the errored step UI to not errored, 
            // to acknowledge that we are running this again from the beggining. 
            ResetAllErroredAndPausedSteps();

            // Markers are cleared before StepInto so that the first stepped step starts from a
            // clean state.
            App.Instance.ExecutionManager.StepInto(m_SelectedTask);
        }

        private void PauseExecutionCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                e.CanExecute = CanPauseExecutionExecute();
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        internal bool CanPauseExecutionExecute()
        {
            // Pausing is gated on IsExecuting, whereas stop uses IsRunningState. m_SelectedTask is
            // dereferenced without a null check, so a null task throws and the caller's catch
            // disables the command.
            return App.Instance.ExecutionManager.IsExecuting && m_SelectedTask.SelectedPanel == Panel.Functions;
        }

        private void PauseExecutionCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            PauseExecutionExecute();

            e.Handled = true;
        }

        internal void PauseExecutionExecute()
        {
            App.Instance.ExecutionManager.PauseExecution();
        }

        internal void StopExecutionCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                // Stop is offered whenever the execution manager reports a running state and the
                // Functions panel is showing. Step selection is not required.
                e.CanExecute = IsRunningState() && m_SelectedTask.SelectedPanel == Panel.Functions;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        internal bool IsRunningState()
        {
            return App.Instance.ExecutionManager.IsRunningState;
        }

        internal void StopExecutionCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            StopExecutionExecute();

            e.Handled = true;
        }

        internal void StopExecutionExecute()
        {
            // Execution is stopped first, then the error and pause markers are cleared. This
            // leaves no highlighted step behind after a stop.
            App.Instance.ExecutionManager.StopExecution();
            ResetAllErroredAndPausedSteps();
        }

        #region StateChangedEvents

        private void SetCorrectRunWindowState()
        {
            Invoke(new Action(() =>
            {
                // The current window state is saved before any minimizing.
                // SetCorrectStopWindowState restores this saved value, so the saving must happen
                // even when MinimizeTORREVANOnRun is off.
                SavedWindowState = App.Instance.MainWindow.WindowState;
                if (Preferences.MinimizeTORREVANOnRun)
                {
                    App.Instance.MainWindow.WindowState = WindowState.Minimized;
                }
            }));   
        }

        private void SetCorrectStopWindowState(bool focus)
        {
            // The window is restored only when RestoreTORREVANOnPause is set. Otherwise it stays
            // as the run left it. When focus is true, the window is also activated after its state
            // is restored.
            if (Preferences.RestoreTORREVANOnPause)
            {
                Invoke(new Action(() =>
                {
                    App.Instance.MainWindow.WindowState = SavedWindowState;

                    if (focus)
                    {
                        App.Instance.MainWindow.Activate();
                    }
                }));
                
            }
        }
        
       private void ResetAllErroredAndPausedSteps()
        {
            // All is used as a loop: every lambda returns true, so All never short-circuits and
            // visits every step of every function of every task, clearing both flags.
            Tasks.All(t =>
            {
                t.Functions.All(f =>
                {
                    f.Steps.All(s =>
                    {
                        s.IsErroredStep = false;
                        s.IsPausedStep = false;
                        return true;
                    });
                    return true;
                });
                return true;
            });

        }

        #endregion

        #endregion

        #region Indent

        private void IndentLeftCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                bool result = false;
                try
                {
                    // Only the current function's selected steps are checked, and only when a task
                    // is open on the Functions panel.
                    if (m_SelectedTask != null && m_SelectedTask.SelectedPanel == Panel.Functions && m_SelectedTask.CurrentFunction != null)
                    {
                        List<StepViewModelBase> steps = m_SelectedTask.CurrentFunction.SelectedSteps;

                        foreach (StepViewModelBase step in steps)
                        {
                            // Outdenting is offered as soon as any selected step has positive
                            // added indentation. For example, selected steps with indentations 0
                            // and 4 enable the command.
                            if (step.AddedIndentation > 0)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    // INTENTIONALLY BLANK
                }

                // result stays false on any exception, because the catch leaves it unchanged.
                e.CanExecute = result;
            }
        }

        private void IndentLeftCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                // The loop walks the full step list, not only the selection, so that descendants
                // of selected steps can be refreshed as well.
                foreach (StepViewModelBase step in m_SelectedTask.CurrentFunction.StepsList)
                {
                    // When AutoIndent is on, a step under a selected ancestor is not changed
                    // directly. Instead it raises a "Model" change so it can recompute its
                    // indentation from its ancestor.
                    if (step.IsAnyAncestorSelected && App.Instance.Preferences.AutoIndent)
                    {
                        step.ResourcePropertyChanged(this, new PropertyChangedEventArgs("Model"));

                    }
                    else if (step.IsSelected && step.AddedIndentation > 0)
                    {
                        // A selected step with positive indentation drops by one unit. For
                        // example, with IndentationWidthUnit 4, an indentation of 8 becomes 4.
                        // Steps already at 0 are left alone.
                        step.AddedIndentation -= App.Instance.Preferences.IndentationWidthUnit;
                    }
                }                
            }
        }

        private void IndentResetCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                try
                {
                    // Reset is enabled when at least one selected step has positive added
                    // indentation. It follows the same Functions-panel and current-function checks
                    // as outdenting.
                    e.CanExecute = m_SelectedTask != null
                                    && m_SelectedTask.SelectedPanel == Panel.Functions
                                    && m_SelectedTask.CurrentFunction != null
                                    && m_SelectedTask.CurrentFunction.SelectedSteps.Any(s => s.AddedIndentation > 0);
                }
                catch
                {
                    e.CanExecute = false;
                }
            }
        }

        private void IndentResetCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                foreach (StepViewModelBase step in m_SelectedTask.CurrentFunction.StepsList)
                {
                    // A selected step with nonzero indentation is zeroed and then raises a "Model"
                    // change so its display updates.
                    if (step.IsSelected && step.AddedIndentation != 0)
                    {
                        step.AddedIndentation = 0;
                        step.ResourcePropertyChanged(this, new PropertyChangedEventArgs("Model"));
                    }
                    // Descendants of a selected step are refreshed whatever the AutoIndent
                    // setting. A step that is both selected and under a selected ancestor is
                    // refreshed twice.
                    if (step.IsAnyAncestorSelected)
                    {
                        step.ResourcePropertyChanged(this, new PropertyChangedEventArgs("Model"));
                    }
                }
            }

        }
        private void IndentRightCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                foreach (StepViewModelBase step in m_SelectedTask.CurrentFunction.StepsList)
                {
                    // Same descendant handling as outdent: with AutoIndent on, steps under a
                    // selected ancestor only raise a "Model" change.
                    if (step.IsAnyAncestorSelected && App.Instance.Preferences.AutoIndent)
                    {
                        step.ResourcePropertyChanged(this, new PropertyChangedEventArgs("Model"));
                    }
                    else if (step.IsSelected)
                    {
                        // Indenting right has no upper bound check. Every selected step gains one
                        // IndentationWidthUnit, for example from 4 to 8 when the unit is 4.
                        step.AddedIndentation += App.Instance.Preferences.IndentationWidthUnit;
                    }
                }
            }

        }
        private void IndentRightCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                try
                {
                    // If the task, panel or function checks fail, CanExecute is never assigned and
                    // keeps its default of false.
                    if (m_SelectedTask != null && m_SelectedTask.SelectedPanel == Panel.Functions && m_SelectedTask.CurrentFunction != null)
                    {
                        e.CanExecute = m_SelectedTask.CurrentFunction.SelectedSteps.Count > 0;
                    }
                }
                catch
                {
                    e.CanExecute = false;
                }
            }
        }

        #endregion

        private void MoveUpCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                try
                {
                    // Moving up is blocked while running and when any selected step, counting
                    // collapsed children, is already at index 0. This keeps a block from moving
                    // above the first step.
                    e.CanExecute = !IsRunningState()
                                   && m_SelectedTask != null
                                   && m_SelectedTask.SelectedPanel == Panel.Functions
                                   && m_SelectedTask.CurrentFunction != null
                                   && m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren.Count > 0
                                   && !m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren.Any(s => s.StepIndex == 0);
                }
                catch
                {
                    e.CanExecute = false;
                }
            }

        }

        private void MoveUpCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                // The collapsed children are passed along with the selection so that a collapsed
                // block moves as one unit.
                m_SelectedTask.CurrentFunction.MoveStepsUp(m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren);
            }
        }

        private void MoveDownCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                try
                {
                    // Mirrors move-up at the bottom edge. For example, with 10 steps, a selection
                    // that includes the step at index 9 disables the command.
                    e.CanExecute = !IsRunningState()
                                   && m_SelectedTask != null
                                   && m_SelectedTask.SelectedPanel == Panel.Functions
                                   && m_SelectedTask.CurrentFunction != null
                                   && m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren.Count > 0
                                   && !m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren.Any(s => s.StepIndex == m_SelectedTask.CurrentFunction.Steps.Count - 1);
                }
                catch
                {
                    e.CanExecute = false;
                }
            }
        }

        private void MoveDownCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                m_SelectedTask.CurrentFunction.MoveStepsDown(m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren);
            }
        }

        private void ToggleEnabledCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                // Only the primary SelectedStep's type is checked here. Non-activity steps
                // elsewhere in the selection are skipped by the Executed handler.
                e.CanExecute = !IsRunningState()
                               && m_SelectedTask != null
                               && m_SelectedTask.SelectedPanel == Panel.Functions
                               && m_SelectedTask.CurrentFunction != null
                               && m_SelectedTask.CurrentFunction.SelectedStep != null
                               && m_SelectedTask.CurrentFunction.SelectedStep is ActivityViewModel;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void ToggleEnabledCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // The command parameter decides the direction. The new IsDisabled value is the inverse
            // of the parameter's current IsDisabled. For example, if the parameter is currently
            // enabled, every selected activity becomes disabled.
            if (e.Parameter is ActivityViewModel)
            {
                bool enabled = !((ActivityViewModel)e.Parameter).IsDisabled;

                // The loop walks a copy of the selection. Changes that NotifyStepChanged makes to
                // SelectedSteps during the loop therefore cannot affect the iteration.
                List<StepViewModelBase> steps = new List<StepViewModelBase>(m_SelectedTask.CurrentFunction.SelectedSteps);
                foreach (StepViewModelBase step in steps)
                {
                    if (step is ActivityViewModel)
                    {
                        ActivityViewModel activity = step as ActivityViewModel;
                        activity.IsDisabled = enabled;

                        // Each changed activity is announced individually. The hierarchy is then
                        // rebuilt once after all of them have changed.
                        m_SelectedTask.CurrentFunction.NotifyStepChanged(step.Model);
                    }
                }

                m_SelectedTask.CurrentFunction.ResetStepsHierarchy();
            }

            e.Handled = true;
        }

        private void ToggleBreakPointCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                // Breakpoints can only be toggled while not executing, on an activity step that is
                // not a Label.
                e.CanExecute = !App.Instance.ExecutionManager.IsExecuting
                               && m_SelectedTask != null
                               && m_SelectedTask.SelectedPanel == Panel.Functions
                               && m_SelectedTask.CurrentFunction != null
                               && m_SelectedTask.CurrentFunction.SelectedStep != null
                               && (m_SelectedTask.CurrentFunction.SelectedStep is ActivityViewModel)
                               && !(m_SelectedTask.CurrentFunction.SelectedStep.StepType == StepType.Label);
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void ToggleBreakPointCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // The first activity in the selection decides the new state, and every other activity
            // is set to match. For example, with activity A set and activity B unset, A's state
            // gives false, so both are cleared. Non-activity steps are skipped.
            bool? newBreakpointState = null;
            List<StepViewModelBase> steps = m_SelectedTask.CurrentFunction.SelectedSteps;
            foreach (StepViewModelBase step in steps)
            {
                if (step is ActivityViewModel)
                {
                    ActivityViewModel selectedActivity = step as ActivityViewModel;
                    if (newBreakpointState == null) newBreakpointState = !selectedActivity.IsBreakpointSet;
                    selectedActivity.IsBreakpointSet = newBreakpointState.Value;
                }                    
            }

            // The task is marked dirty even if the selection held no activities.
            m_SelectedTask.HasUnsavedChanges = true;
            e.Handled = true;
        }

        private void ToggleBookmarkCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                // Bookmarks apply to any step type. Unlike breakpoints, they are not blocked
                // during execution.
                e.CanExecute = m_SelectedTask != null
                               && m_SelectedTask.SelectedPanel == Panel.Functions
                               && m_SelectedTask.CurrentFunction != null
                               && m_SelectedTask.CurrentFunction.SelectedStep != null;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void ToggleBookmarkCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // As with breakpoints, the first selected step decides the state and every selected
            // step is set to match it.
            bool? newBookmarkState = null;
            List<StepViewModelBase> steps = m_SelectedTask.CurrentFunction.SelectedSteps;
            foreach (StepViewModelBase step in steps)
            {
                if (newBookmarkState == null) newBookmarkState = !step.IsBookmarkSet;
                step.IsBookmarkSet = newBookmarkState.Value;
            }

            m_SelectedTask.HasUnsavedChanges = true;
            e.Handled = true;
        }

        private void GoToNextBookmarkCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                try
                {
                    // Navigation needs exactly one selected step as its starting point. With zero
                    // or several selected, CanExecute stays false.
                    if (m_SelectedTask != null && m_SelectedTask.CurrentFunction.SelectedSteps.Count == 1)
                    {
                        e.CanExecute = m_SelectedTask.CurrentFunction.Steps.Any(s => s.IsBookmarkSet);
                    }

                }
                catch
                {
                    e.CanExecute = false;
                }
            }
        }

        private void GoToNextBookmarkCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                if (m_SelectedTask != null && m_SelectedTask.CurrentFunction.SelectedSteps.Count == 1)
                {

                    // The search starts at the step after the selection and wraps to 0 past the
                    // end.
                    int currentIndex = m_SelectedTask.CurrentFunction.SelectedStep.StepIndex + 1;
                    if (currentIndex >= m_SelectedTask.CurrentFunction.Steps.Count)
                    {
                        currentIndex = 0;
                    }

                    // The loop runs Steps.Count times, so every step is tested once and the
                    // selected step itself is tested last. For example, with 5 steps, the
                    // selection at index 3 and a bookmark only at index 1, the indices visited are
                    // 4, 0, 1, and the jump lands on 1. If only the selected step is bookmarked,
                    // the jump goes back to it.
                    for (int i = 0; i < m_SelectedTask.CurrentFunction.Steps.Count; i++)
                    {
                        if (m_SelectedTask.CurrentFunction.Steps[currentIndex].IsBookmarkSet)
                        {
                            // JumpToStep selects the bookmarked step alone and expands its parents,
                            // so a step in a collapsed region gets its row.
                            m_SelectedTask.CurrentFunction.JumpToStep(m_SelectedTask.CurrentFunction.Steps[currentIndex]);
                            break;
                        }

                        currentIndex++;
                        if (currentIndex >= m_SelectedTask.CurrentFunction.Steps.Count)
                        {
                            currentIndex = 0;

                        }
                    }
                }
            }
        }

        private void GoToPreviousBookmarkCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                try
                {
                    // Same single-selection requirement as the next-bookmark command.
                    if (m_SelectedTask != null && m_SelectedTask.CurrentFunction.SelectedSteps.Count == 1)
                    {
                        e.CanExecute = m_SelectedTask.CurrentFunction.Steps.Any(s => s.IsBookmarkSet);
                    }

                }
                catch
                {
                    e.CanExecute = false;
                }
            }
        }

        private void GoToPreviousBookmarkCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                // This searches backwards, starting one step before the selection and wrapping to
                // the last index below 0. Unlike the next-bookmark command, it does not check
                // m_SelectedTask or the selection count again.
                int currentIndex = m_SelectedTask.CurrentFunction.SelectedStep.StepIndex - 1;
                if (currentIndex < 0)
                {
                    currentIndex = m_SelectedTask.CurrentFunction.Steps.Count - 1;
                }

                // Each step is tested once, going backwards. For example, with 5 steps, the
                // selection at 1 and a bookmark at 3, the indices visited are 0, 4, 3, and the
                // jump lands on 3.
                for (int i = 0; i < m_SelectedTask.CurrentFunction.Steps.Count; i++)
                {
                    if (m_SelectedTask.CurrentFunction.Steps[currentIndex].IsBookmarkSet)
                    {
                        m_SelectedTask.CurrentFunction.JumpToStep(m_SelectedTask.CurrentFunction.Steps[currentIndex]);
                        break;
                    }

                    currentIndex--;
                    if (currentIndex < 0)
                    {
                        currentIndex = m_SelectedTask.CurrentFunction.Steps.Count - 1;
                    }
                }
            }
        }

        private void ClearBookmarksCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            // CanExecute is set to false up front so it stays false when no task is selected.
            e.CanExecute = false;

            try
            {
                if (m_SelectedTask != null)
                {
                    // Only the current function is checked. Bookmarks in other functions do not
                    // enable this command.
                    e.CanExecute = m_SelectedTask.CurrentFunction.Steps.Any(s => s.IsBookmarkSet);
                }
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void ClearBookmarksCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            if (m_SelectedTask != null)
            {
                // The user must confirm with Yes. Any other answer leaves all bookmarks in place.
                MessageBoxHelperResult result = MessageBoxHelper.ShowMessageBox(
                                                    R.DialogRemoveBookmarksMessage,
                                                    R.DialogRemoveBookmarksTitle, 
                                                    MessageBoxHelperButton.YesNo, 
                                                    MessageBoxHelperImage.Question);

                if (result == MessageBoxHelperResult.Yes)
                {
                    // All is again used as a loop, with the lambda always returning true, so every
                    // step of the current function is cleared. Unlike the toggle commands, this
                    // does not mark the task as having unsaved changes.
                    m_SelectedTask.CurrentFunction.Steps.All(s =>
                    {
                        s.IsBookmarkSet = false;
                        return true;
                    });
                }
            }

            e.Handled = true;
        }

        private void ShowAMLViewCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                e.CanExecute = m_SelectedTask != null && m_SelectedTask.SelectedPanel == Panel.Functions;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void ShowAMLViewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // Switching between the AML and visual views is a preference flip. Find-and-replace
            // then forgets its previous step selection, so it does not keep pointing at a step
            // from the other view.
            Preferences.ShowAML = true;

            m_FindAndReplace.ClearPreviousStepSelection();

            e.Handled = true;
        }

        private void ShowVisualViewCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                e.CanExecute = m_SelectedTask != null && m_SelectedTask.SelectedPanel == Panel.Functions;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void ShowVisualViewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            Preferences.ShowAML = false;

            m_FindAndReplace.ClearPreviousStepSelection();

            e.Handled = true;
        }

        private void ToggleStepNumbersCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                try
                {
                    e.CanExecute = m_SelectedTask != null
                                  && m_SelectedTask.SelectedPanel == Panel.Functions;
                }
                catch
                {
                    e.CanExecute = false;
                }
            }
        }

        private void ToggleWordWrapCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // Word wrap and step numbers are global preference toggles. Their CanExecute handlers
            // only require a task open on the Functions panel.
            Preferences.WrapStepText = !Preferences.WrapStepText;

            e.Handled = true;
        }

        private void ToggleWordWrapCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;

                try
                {
                    e.CanExecute = m_SelectedTask != null
                                   && m_SelectedTask.SelectedPanel == Panel.Functions;
                }
                catch
                {
                    e.CanExecute = false;
                }
            }
        }

        private void ToggleStepNumbersCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            Preferences.ShowStepIndices = !Preferences.ShowStepIndices;

            e.Handled = true;
        }

        private void TogglePanelsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // The parameter chooses the action. "Reset", "StatusBar" and "OutputPane" are handled
            // specially, and any other value is treated as the name of a tool window to toggle.
            string command = e.Parameter.ToString();

            // Handle reseting the panels
            if (command == "Reset")
            {
                // If a reset is already pending, the flag is cleared without a prompt. Otherwise
                // the user must confirm with OK before the flag is set.
                if (Options.ResetPanels)
                {
                    Options.ResetPanels = false;
                }
                else
                {
                    if (MessageBoxHelperResult.OK == MessageBoxHelper.ShowMessageBox(R.DialogResetLayout,
                                                                                    R.ToolsResetPanelsLayout,
                                                                                    MessageBoxHelperButton.OKCancel,
                                                                                    MessageBoxHelperImage.Question))
                    {
                        Options.ResetPanels = true;
                    }
                }

            }
            else if (command == "StatusBar")
            {
                Preferences.ShowStatusBar = !Preferences.ShowStatusBar;
            }
            else if (command == "OutputPane")
            {
                IsOutputPaneShowing = !IsOutputPaneShowing;
            }
            else
            {
                // ToggleToolWindow is set to null first, so the second assignment always differs
                // from the current value, even when the same tool window is toggled twice in a
                // row.
                ToggleToolWindow = null;
                ToggleToolWindow = command;
            }

            e.Handled = true;
        }

        private void SelectAllStepsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                // Select-all needs a current function with at least one step.
                e.CanExecute = m_SelectedTask != null
                                && m_SelectedTask.SelectedPanel == Panel.Functions
                                && m_SelectedTask.CurrentFunction != null
                                && m_SelectedTask.CurrentFunction.Steps.Count > 0;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void SelectAllStepsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            m_SelectedTask.CurrentFunction.SelectAllSteps();

            e.Handled = true;

        }

        private void SelectStepNumberCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                e.CanExecute = m_SelectedTask != null
                                && m_SelectedTask.SelectedPanel == Panel.Functions
                                && m_SelectedTask.CurrentFunction != null
                                && m_SelectedTask.CurrentFunction.Steps.Count > 0;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void SelectStepNumberCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            // The dialog is given the step count as its bound and returns a 1-based number. Only
            // values above zero trigger a jump; for example, 1 selects Steps[0].
            int stepNumber = CustomDialogHelper.GetStepNumber(m_SelectedTask.CurrentFunction.Steps.Count);
            if (stepNumber > 0)
            {
                m_SelectedTask.CurrentFunction.JumpToStep(m_SelectedTask.CurrentFunction.Steps[stepNumber - 1]);
            }

            e.Handled = true;
        }

        private void SelectLabelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled) return;

            try
            {
                // Go-to-label is offered only when the current function's label collection has at
                // least one item. The dialog then performs the navigation.
                e.CanExecute = m_SelectedTask != null
                                && m_SelectedTask.SelectedPanel == Panel.Functions
                                && m_SelectedTask.CurrentFunction != null
                                && m_SelectedTask.CurrentFunction.LabelCollection.Items.Count > 0;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void SelectLabelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            CustomDialogHelper.GoToLabel(m_SelectedTask.CurrentFunction.LabelCollection);

            e.Handled = true;
        }

        private void DeselectStepsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;

            m_SelectedTask.CurrentFunction.DeselectSteps(null);

            e.Handled = true;
        }

        private void ApplicationExitCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled) return;
            // The event is marked handled before the window closes, so no later handler acts on
            // the same exit command.
            e.Handled = true;

            // Close the main window...
            App.Instance.MainWindow.Close();
        }
        #endregion
    }
}
