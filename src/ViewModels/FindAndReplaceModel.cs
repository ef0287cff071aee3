using AutoMate.Tasks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using AutoMate.Tasks.Search;
using System.Windows;
using System.Windows.Input;
using AutoMate.TaskBuilder.Commands;
using AutoMate.Utilities.v11;
using AutoMate.TaskBuilder.HelpersUI;
using System.Linq;
using AutoMate.Resources.TaskBuilder;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// Find and replace tool window state: walks steps by task, function and step index, and
    /// remembers where a search started so that wrap-around can stop at that point.
    /// </summary>
    public class FindAndReplaceModel : ViewModelBase, IToolWindowModel
    {
        #region Private Members

        /// <summary>
        /// Points at whichever of the two searchers below fits the active mode, and is chosen again
        /// before every find and replace.
        /// </summary>
        private ISearcher m_Searcher;
        private TextSearcher m_DescriptionSearcher;
        private XMLSearcher m_AMLSearcher;
        private SearchContext m_Context;
        /// <summary>
        /// The step that holds the current match; while it is null, replace is not ready and no
        /// selection needs clearing.
        /// </summary>
        private StepViewModelBase m_CurrentStepView = null;

        //Find properties
        private readonly ObservableCollection<string> m_FindHistoryList = new ObservableCollection<string>();
        private string m_FindString;

        //Replace properties
        private readonly ObservableCollection<string> m_ReplaceHistoryList = new ObservableCollection<string>();
        private string m_ReplaceString = string.Empty;

        //Matching properties
        private bool m_CaseMatched;
        private bool m_WholeWordMatched;
        private bool m_UseRegularExpression;
        private bool m_SearchUp;
        private bool m_WrappedSearch;

        //Main workspace
        private WorkspaceViewModel m_WorkspaceModel;

        //Index-related vars
        private int m_StartStepIndex;
        private int m_CurrentStepIndex;
        private int m_StartFunctionIndex;
        private int m_CurrentFunctionIndex;
        private int m_StartTaskIndex;
        private int m_CurrentTaskIndex;

        //Selection-related vars
        private bool m_LastFound;
        /// <summary>
        /// Set while a found step is being selected and scrolled into view, so that
        /// WorkspaceChanged ignores the selection change this search causes itself.
        /// </summary>
        private bool m_IsSwitchingContext;
        /// <summary>
        /// The direction of the last find. When a find asks for the other direction, the searchers
        /// switch direction rather than starting over.
        /// </summary>
        private bool m_IsCurrentSearchUp;
        /// <summary>
        /// Set by the replace entry points and cleared by find, so that one shared search loop
        /// either replaces at each match or only shows it.
        /// </summary>
        private bool m_IsReplace;
        private int m_FindCounter;
        private bool m_ShowReplace;
        private bool m_IsFindFocused;

       //Commands
        private RelayCommand m_CloseCommand;
        private RelayCommand m_ShowReplaceCommand;
        private RelayCommand m_ShowFindOnlyCommand;

        #endregion

        #region Public Members

        /// <summary>
        /// Setting Context here calls ResetAll, so the workspace model has to be assigned before
        /// this line.
        /// </summary>
        public FindAndReplaceModel(WorkspaceViewModel workspaceModel)
            : base()
        {
            m_HelpTopic = HelpTopics.TB_FindAndReplace;
            m_WorkspaceModel = workspaceModel;
            m_AMLSearcher = new XMLSearcher();
            m_DescriptionSearcher = new TextSearcher();
            Context = SearchContext.Current_task;
        }

        /// <summary>
        /// These two read the active searcher, which is only set once a find or replace has run;
        /// reading them before that fails on null.
        /// </summary>
        public int LocationIndex
        {
            get { return m_Searcher.LocationIndex; }
        }

        public int MatchLength
        {
            get { return m_Searcher.MatchLength; }
        }

        public int FindCounter
        {
            get { return m_FindCounter; }
        }

        public bool ShowReplace
        {
            get { return m_ShowReplace; }
            set
            {
                if (m_ShowReplace != value)
                {
                    m_ShowReplace = value;
                    RaisePropertyChanged("ShowReplace");
                }
            }
        }

        public WorkspaceViewModel MainWorkspace
        {
            get { return m_WorkspaceModel; }
        }

        public bool IsFindFocused
        {
            get { return m_IsFindFocused; }
            set
            {
                if (m_IsFindFocused != value)
                {
                    m_IsFindFocused = value;
                    RaisePropertyChanged("IsFindFocused");
                }
            }
        }

        /// <summary>
        /// Changing the scope sends the task, function and step indexes back to the selected
        /// position.
        /// </summary>
        public SearchContext Context
        {
            get { return m_Context; }
            set
            {
                if (m_Context != value)
                {
                    m_Context = value;
                    ResetAll();
                    RaisePropertyChanged("Context");
                }
            }
        }

        /// <summary>
        /// Any change to the match terms or options drops the current match and its counter, so the
        /// next find starts fresh.
        /// </summary>
        public string FindString
        {
            get { return m_FindString; }
            set
            {
                if (m_FindString != value)
                {
                    m_FindString = value;
                    ResetFocusedStep();
                    RaisePropertyChanged("FindString");
                }
            }
        }

        public string ReplaceString
        {
            get { return m_ReplaceString; }
            set
            {
                if (m_ReplaceString != value)
                {
                    m_ReplaceString = value;
                    ResetFocusedStep();
                    RaisePropertyChanged("ReplaceString");
                }
            }
        }

        public ObservableCollection<string> FindHistoryList
        {
            get { return m_FindHistoryList; }
        }

        public ObservableCollection<string> ReplaceHistoryList
        {
            get { return m_ReplaceHistoryList; }
        }

        public bool CaseMatched
        {
            get { return m_CaseMatched; }
            set
            {
                if (m_CaseMatched != value)
                {
                    m_CaseMatched = value;
                    ResetFocusedStep();
                    RaisePropertyChanged("CaseMatched");
                }
            }
        }

        public bool WholeWordMatched
        {
            get { return m_WholeWordMatched; }
            set
            {
                if (m_WholeWordMatched != value)
                {
                    m_WholeWordMatched = value;
                    ResetFocusedStep();
                    RaisePropertyChanged("WholeWordMatched");
                }
            }
        }

        public bool UseRegularExpression
        {
            get { return m_UseRegularExpression; }
            set
            {
                if (m_UseRegularExpression != value)
                {
                    m_UseRegularExpression = value;
                    ResetFocusedStep();
                    RaisePropertyChanged("UseRegularExpression");
                }
            }
        }

        /// <summary>
        /// Direction is only stored here. FindNext notices a change by comparing against the last
        /// used direction.
        /// </summary>
        public bool SearchUp
        {
            get { return m_SearchUp; }
            set
            {
                if (m_SearchUp != value)
                {
                    m_SearchUp = value;
                    RaisePropertyChanged("SearchUp");
                }
            }
        }

        /// <summary>
        /// Wrap-around changes where a search ends, so the start indexes are taken again.
        /// </summary>
        public bool WrappedSearch
        {
            get { return m_WrappedSearch; }
            set
            {
                if (m_WrappedSearch != value)
                {
                    m_WrappedSearch = value;
                    ResetAll();
                    RaisePropertyChanged("WrappedSearch");
                }
            }
        }

        /// <summary>
        /// Keeps the find history most recent first with at most 10 entries. A repeated term moves
        /// to the top and is not added twice; index 0 is already at the top.
        /// </summary>
        internal void UpdateFindList()
        {
            int index = m_FindHistoryList.IndexOf(m_FindString);
            if (index > 0)
            {
                // move to top 
                m_FindHistoryList.Move(index, 0);
            }
            else if (index < 0)
            {
                // insert new item at the beginning
                // also make sure there are no more than 10 items in the list
                if (m_FindHistoryList.Count > 9)
                {
                    // we want 9 to make room for the new item
                    m_FindHistoryList.RemoveAt(9);
                }

                m_FindHistoryList.Insert(0, m_FindString);
            }
        }

        /// <summary>
        /// A replace also records its find term, so both histories are updated.
        /// </summary>
        internal void UpdateReplaceList()
        {
            UpdateFindList();

            int index = m_ReplaceHistoryList.IndexOf(m_ReplaceString);
            if (index > 0)
            {
                // move to top 
                m_ReplaceHistoryList.Move(index, 0);
            }
            else if (index < 0)
            {
                // insert new item at the beginning
                // also make sure there are no more than 10 items in the list
                if (m_ReplaceHistoryList.Count > 9)
                {
                    // we want 9 to make room for the new item
                    m_ReplaceHistoryList.RemoveAt(9);
                }
                
                m_ReplaceHistoryList.Insert(0, m_ReplaceString);
            }
        }
        /// <summary>
        /// Focus is dropped, then set again about one second later on a background task, so the
        /// binding sees a false to true change once the window is open.
        /// </summary>
        internal void FocusFind()
        {
            IsFindFocused = false;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // wait here until the windows is open so we can refocus the control.
                System.Threading.Thread.Sleep(1000);
                IsFindFocused = true;
            });
        }
        #endregion

        #region Find and Replace Logic

        /// <summary>
        /// Returns find/replace values and state to initial settings
        /// </summary>
        private void ResetAll()
        {
            // With no selected task, indexes stay at 0 and the function and step indexes are left
            // as they were.
            m_StartTaskIndex = m_CurrentTaskIndex = 0;
            if (m_WorkspaceModel.SelectedTask != null)
            {
                m_StartTaskIndex = m_CurrentTaskIndex = Math.Max(0, m_WorkspaceModel.Tasks.IndexOf(m_WorkspaceModel.SelectedTask));
                ResetFunctionIndexForTaskChange();
            }
            ResetFocusedStep();
        }

        /// <summary>
        /// Resets function properties dependent on initial task index
        /// </summary>
        private void ResetFunctionIndexForTaskChange()
        {
            m_StartFunctionIndex = 0;
            TaskViewModel task = m_WorkspaceModel.Tasks[m_CurrentTaskIndex];
            if (m_CurrentTaskIndex == m_StartTaskIndex && task.CurrentFunction != null)
            {
                m_StartFunctionIndex = Math.Max(0, task.Functions.IndexOf(task.CurrentFunction));
            }
            m_CurrentFunctionIndex = m_StartFunctionIndex;
            ResetStepIndexForFunctionChange(m_IsCurrentSearchUp);
        }

        /// <summary>
        /// Resets step properties dependent on initial function index
        /// </summary>
        /// <param name="isSearchUp">must be set to signal if reseting is done for reverse or forward search</param>
        private void ResetStepIndexForFunctionChange(bool isSearchUp)
        {
            m_StartStepIndex = 0;
            if (isSearchUp)
            {
                // A backward search starts at the last step of the function. For an empty function
                // this gives -1, which the step loop moves back into range.
                m_StartStepIndex = m_WorkspaceModel.Tasks[m_CurrentTaskIndex].Functions[m_CurrentFunctionIndex].Steps.Count - 1;
            }
            // Only in the function where the search started, and outside the selected steps scope,
            // does the search begin at the selected step. Any other function begins at its first
            // or last step.
            if (Context != SearchContext.Selected_steps &&
                m_CurrentTaskIndex == m_StartTaskIndex &&
                m_CurrentFunctionIndex == m_StartFunctionIndex &&
                m_WorkspaceModel.Tasks[m_CurrentTaskIndex].Functions[m_CurrentFunctionIndex].SelectedStep != null)
            {
                m_StartStepIndex = m_WorkspaceModel.Tasks[m_CurrentTaskIndex].Functions[m_CurrentFunctionIndex].Steps.IndexOf(m_WorkspaceModel.Tasks[m_CurrentTaskIndex].Functions[m_CurrentFunctionIndex].SelectedStep.Model);
            }
            m_CurrentStepIndex = m_StartStepIndex;
        }

        /// <summary>
        /// Checks if there was a find done on the focused step so replace can be enabled
        /// </summary>
        internal bool ReplaceReady()
        {
            return m_CurrentStepView != null;
        }

        /// <summary>
        ///  Clears selection/focus on previous step
        /// </summary>
        internal void ClearPreviousStepSelection()
        {
            if (m_CurrentStepView != null)
            {
                m_CurrentStepView.ClearSelection();
                m_CurrentStepView = null;
            }
        }

        /// <summary>
        /// Clears selections and updates find state in case of find parameters change
        /// </summary>
        /// <param name="isDirectionOnly">must be set to signal if this is a change in find direction</param>
        internal void ResetFocusedStep(bool isDirectionOnly = false)
        {
            // A new search or a direction change restarts the hit count, which decides between the
            // no-hits and end-reached messages.
            m_FindCounter = 0;
            if (isDirectionOnly)
            {
                // This stores the old direction, which FindNext then replaces with the requested
                // one.
                m_IsCurrentSearchUp = !m_SearchUp;
                // With no match on screen, turning round starts from the selected position again.
                // With a match, the searchers reverse from inside that step.
                if (!m_LastFound)
                {
                    ResetAll();
                }
                else
                {
                    m_DescriptionSearcher.SwitchDirection();
                    m_AMLSearcher.SwitchDirection();
                }
            }
            else
            {
                m_LastFound = false;
                m_DescriptionSearcher.Reset();
                m_AMLSearcher.Reset();
                ClearPreviousStepSelection();
            }
        }

        /// <summary>
        /// General purpose message on no hits or end of search
        /// </summary>
        private void ShowEndOfSearchReached(bool isReplaceAll)
        {
            // No hits since the last reset always gives the no-hits message, even during replace
            // all.
            if (FindCounter == 0)
            {
                MessageBoxHelper.ShowMessageBox(R.FindReplaceNoHits,
                    R.DialogTaskBuilderSearchTitle, MessageBoxHelperButton.OK,
                MessageBoxHelperImage.info);
            }
            else if (!isReplaceAll)
            {
                // The count is cleared after the end message, so the next round can tell a new
                // pass that finds nothing.
                m_FindCounter = 0;
                if (WrappedSearch)
                {
                    MessageBoxHelper.ShowMessageBox(R.FindReplaceEndReachedWrap,
                        R.DialogTaskBuilderSearchTitle, MessageBoxHelperButton.OK,
                        MessageBoxHelperImage.info);
                }
                else
                {
                    MessageBoxHelper.ShowMessageBox(R.FindReplaceEndReachedNoWrap,
                        R.DialogTaskBuilderSearchTitle, MessageBoxHelperButton.OK,
                        MessageBoxHelperImage.info);
                }
            }
        }

        /// <summary>
        /// Direct find entries point from search bar on the ribbon
        /// </summary>
        internal void FindNext(bool isSearchUp)
        {
            // The searcher is picked on each call, so a change to the markup view preference takes
            // effect at the next find.
            SetSearcher();
            if (m_IsCurrentSearchUp != isSearchUp)
            {
                ResetFocusedStep(true);
            }
            FindNextInternal(isSearchUp);
        }

        internal void FindPrevious()
        {
            SetSearcher();
            // When turning to a backward search from a forward one, the same step is reversed if a
            // match is showing; otherwise the step index goes to the end.
            if (!m_IsCurrentSearchUp)
            {
                if (!m_LastFound)
                {
                    ResetStepIndexForFunctionChange(true);
                }
                else
                {
                    m_Searcher.SwitchDirection();
                }
            }
            FindNextInternal(true);
        }

        /// <summary>
        /// Separation of find entries points because find and replace dialog also calls here
        /// </summary>
        private void FindNextInternal(bool isSearchUp)
        {
            m_IsCurrentSearchUp = isSearchUp;
            m_IsReplace = false;
            Search(isSearchUp, false);
        }

        private void SetSearcher()
        {
            if (Preferences.ShowAML)
            {
                m_Searcher = m_AMLSearcher;
            }
            else
            {
                m_Searcher = m_DescriptionSearcher;
            }
        }

        /// <summary>
        /// Find/replace entry point from the middle layer
        /// </summary>
        private void Search(bool isSearchUp, bool isReplaceAll)
        {
            // The previous match highlight is cleared before a new search, whatever the outcome.
            ClearPreviousStepSelection();
            switch (Context)
            {
                case SearchContext.Selected_steps:
                    // Selected steps and current function scopes use the current function of the
                    // selected task, so a task must be selected.
                    SearchSteps(m_WorkspaceModel.SelectedTask.CurrentFunction.SelectedSteps, isSearchUp, isReplaceAll);
                    break;
                case SearchContext.Current_task:
                    SearchTask(m_WorkspaceModel.SelectedTask, isSearchUp, isReplaceAll);
                    break;
                case SearchContext.All_open_tasks:
                    SearchTasks(isSearchUp, isReplaceAll);
                    break;
                default: //SearchContext.Current_function
                    SearchFunction(m_WorkspaceModel.SelectedTask.CurrentFunction, isSearchUp, isReplaceAll);
                    break;
            }
        }

        /// <summary>
        /// List of steps search cannot be called on the workspace directly.
        /// Also used from SearchFunction to keep code common.
        /// </summary>
        /// <param name="stepsView">read-only list to search on -cast by call</param>
        /// <param name="isSeachUp">isSearchup value from call - it can vary in recursion</param>
        /// <param name="isReplaceAll">from prev values</param>
        private bool SearchSteps(List<StepViewModelBase> stepsView, bool isSeachUp, bool isReplaceAll)
        {
            // Steps are read through m_CurrentStepIndex, which persists between calls. The loop
            // ends on a match, when it reaches the start step under wrap-around, or at the end of
            // the list without it.
            bool reachedEof = false;
            if (stepsView.Count > 0)
            {
                // After a match the same step stays loaded, so the next find continues after that
                // match and does not reload the step.
                bool loadStep = !m_LastFound;
                // In description mode, a backward search sitting at offset 0 has used up the step,
                // so it moves to the previous step and loads it.
                if (m_Searcher is TextSearcher && isSeachUp && m_DescriptionSearcher.LocationIndex == 0)
                {
                    // we are at the beginning of the previous step - load it
                    loadStep = true;
                    if (m_LastFound)
                    {
                        m_CurrentStepIndex--;
                    }
                }

                m_LastFound = false;
                while (!reachedEof && !m_LastFound)
                {
                    // A negative index comes from an empty function set to search backward; it is
                    // moved to 0 and not read.
                    if (m_CurrentStepIndex >= 0)
                    {
                        if (loadStep)
                        {
                            bool stepLoaded = LoadStep(stepsView[m_CurrentStepIndex], isSeachUp);
                            // A step whose markup the searcher rejects stops this search without a
                            // match and without the end message.
                            if (!stepLoaded)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // we are trying to find next instance in the same step and we reached the limit
                            loadStep = true;
                        }

                        // searching
                        if (m_Searcher.Find(FindString, UseRegularExpression, isSeachUp, !CaseMatched, WholeWordMatched))
                        {
                            m_FindCounter++;

                            // let selection event go first
                            m_IsSwitchingContext = true;

                            m_CurrentStepView = stepsView[m_CurrentStepIndex];

                            // if this function was initially called for a replace, do it now
                            if (m_IsReplace && m_Searcher.Replace(ReplaceString))
                            {
                                // repeat loop if all replacing
                                if (isReplaceAll)
                                {
                                    // Replace all keeps going inside one step until find or
                                    // replace fails, then writes the markup back once.
                                    while (m_Searcher.Find(FindString, UseRegularExpression, isSeachUp, !CaseMatched, WholeWordMatched) && m_Searcher.Replace(ReplaceString))
                                    {
                                        m_FindCounter++;
                                    }
                                }
                                // update object view
                                m_CurrentStepView.AmlMarkup = m_Searcher.SearchText;
                            }

                            // bring the step and cursor/selection into view
                            if (!isReplaceAll)
                            {
                                m_LastFound = true;
                                m_WorkspaceModel.SelectedTask = m_WorkspaceModel.Tasks[m_CurrentTaskIndex];
                                m_WorkspaceModel.SelectedTask.CurrentFunction = m_WorkspaceModel.SelectedTask.Functions[m_CurrentFunctionIndex];
                                m_WorkspaceModel.SelectedTask.Functions[m_CurrentFunctionIndex].ScrollToStep(stepsView[m_CurrentStepIndex], true);
                                m_CurrentStepView.FocusFindSelection(m_Searcher.LocationIndex, m_Searcher.MatchLength);
                            }
                            else
                            {
                                // Replace all never stops at a match, so the loop walks on to the
                                // end of the list.
                                m_LastFound = false;
                            }

                            // reset the switching flag to resume events
                            m_IsSwitchingContext = false;
                        }
                    }
                    else
                    {
                        // first step 
                        m_CurrentStepIndex++;
                    }
                    
                    // continue search
                    if (!m_LastFound)
                    {
                        // Wraps the index at either end of the list. For example, with 5 steps
                        // going forward, index 4 moves to 0 and marks the end of the list.
                        bool eofReachedPerSE = false;
                        if (isSeachUp)
                        {
                            m_CurrentStepIndex--;
                            if (m_CurrentStepIndex < 0)
                            {
                                m_CurrentStepIndex = stepsView.Count - 1;
                                eofReachedPerSE = true;
                            }
                        }
                        else
                        {
                            m_CurrentStepIndex++;
                            if (m_CurrentStepIndex > stepsView.Count - 1)
                            {
                                m_CurrentStepIndex = 0;
                                eofReachedPerSE = true;
                            }
                        }

                        if (WrappedSearch)
                        {
                            // With wrap-around the search stops on getting back to the start step,
                            // not at the end of the list.
                            reachedEof = m_CurrentStepIndex == m_StartStepIndex;
                        }
                        else
                        {
                            reachedEof = eofReachedPerSE;
                        }
                    }
                    
                    if (reachedEof)
                    {
                        // Only the smaller scopes report the end here. Task and all-tasks scopes
                        // move on to the next function and report when they come back round.
                        if (Context == SearchContext.Selected_steps || Context == SearchContext.Current_function)
                        {
                            // in there is context another round here is pointless
                            // (in this case - if there were no wraps then this was the start step)
                            ShowEndOfSearchReached(isReplaceAll);

                            if (isReplaceAll)
                            {
                                ResetStepIndexForFunctionChange(SearchUp);
                            }
                        }
                        else
                        {
                            // Prepares the step index for the next function before the task loop
                            // advances it.
                            ResetStepIndexForFunctionChange(SearchUp);
                        }
                    }
                }
            }
            return m_LastFound;
        }

        /// <summary>
        /// Sets steps text to Searcher to prepare to do a find, regardless if it is part of a find loop or standalone
        /// </summary>
        /// <param name="stepView">the step</param>
        private bool LoadStep(StepViewModelBase stepView, bool isSearchup)
        {
            // Comment steps are wrapped as markup comments, so markup search sees them as they
            // appear in the markup view.
            if (m_Searcher is XMLSearcher)
            {
                // AML mode: get AML markup
                string stepText = stepView.AmlMarkup;
                if (stepView.StepType == StepType.Comment)
                {
                    stepText = string.Format("<!--{0}-->", stepView.AmlMarkup);
                }
                if (!m_Searcher.SetSearchText(stepText, isSearchup))
                {
                    return false;
                }
            }
            else
            {
                // Plain mode: get appropriate description

                if (stepView.StepType == StepType.Region)
                {
                    RegionViewModel myRegion = (RegionViewModel)stepView;
                    // In description mode, the text comes from the region name, comment text,
                    // custom description or default description, depending on step type. The
                    // setter's return value is not checked here.
                    m_Searcher.SetSearchText(myRegion.RegionName, isSearchup);
                }
                else if (stepView.StepType == StepType.EndRegion)
                {
                    // End-region steps have no description to search. Note that this one passes
                    // the SearchUp property and not the isSearchup argument.
                    m_Searcher.SetSearchText(string.Empty, SearchUp);
                }
                else if (stepView.StepType == StepType.Comment)
                {
                    CommentViewModel comment = (CommentViewModel)stepView;
                    m_Searcher.SetSearchText(comment.Comment, isSearchup);
                }
                else
                {
                    ActivityViewModel myActivity = (ActivityViewModel)stepView;
                    if (myActivity.HasCustomDescription)
                    {
                        m_Searcher.SetSearchText(myActivity.CustomDescription, isSearchup);
                    }
                    else
                    {
                        m_Searcher.SetSearchText(myActivity.Description, isSearchup);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Function search cannot be called on the workspace directly.
        /// </summary>
        private bool SearchFunction(FunctionViewModel function, bool isSeachUp, bool isReplaceAll)
        {
            // Copies the steps into a list so the shared step search can index them.
            if (SearchSteps(function.StepsList.ToList(), isSeachUp, isReplaceAll))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// On the subject of contextual search list 
        /// starts with the current task, wraps around all open tasks, excluding the current one, then stops
        /// </summary>
        private bool SearchTasks(bool isSeachUp, bool isReplaceAll)
        {
            // Visits each open task at most once, starting at the current task index and wrapping
            // to 0 past the last one.
            for (int i = 0; i < m_WorkspaceModel.Tasks.Count; i++)
            {
                if (SearchTask(m_WorkspaceModel.Tasks[m_CurrentTaskIndex], isSeachUp, isReplaceAll))
                {
                    return true;
                }

                m_CurrentTaskIndex++;
                if (m_CurrentTaskIndex > m_WorkspaceModel.Tasks.Count - 1)
                {
                    m_CurrentTaskIndex = 0;
                }
                if (m_CurrentTaskIndex == m_StartTaskIndex)
                {
                    // it has ran a whole cycle
                    ShowEndOfSearchReached(isReplaceAll);
                    break;
                }
                // Each new task starts from its first function.
                ResetFunctionIndexForTaskChange();
            }

            return false;
        }

        /// <summary>
        /// Task search cannot be called on the workspace directly.
        /// starts with the current funtion, wraps around all functions, excluding the current one, then stops
        /// </summary>
        private bool SearchTask(TaskViewModel task, bool isSeachUp, bool isReplaceAll)
        {
            // Visits each function at most once. Only the first function visited can search
            // backward; the ones after are searched forward.
            for (int i = 0; i < task.Functions.Count; i++)
            {
                // Functions with no steps are skipped, which keeps the step search off an empty
                // list.
                if (task.Functions[m_CurrentFunctionIndex].Steps.Count > 0)
                {
                    if (SearchFunction(task.Functions[m_CurrentFunctionIndex], isSeachUp && i == 0, isReplaceAll))
                    {
                        return true;
                    }
                }

                m_CurrentFunctionIndex++;
                if (m_CurrentFunctionIndex > task.Functions.Count - 1)
                {
                    m_CurrentFunctionIndex = 0;
                }
                if (m_CurrentFunctionIndex == m_StartFunctionIndex)
                {
                    // Only the current task scope reports the end here. In the all-tasks scope,
                    // the outer loop reports once it has been through every task.
                    if(Context == SearchContext.Current_task)
                    {
                        ShowEndOfSearchReached(isReplaceAll);
                    }
                    else
                    {
                        // reset for next task just in case - to look very similar to the current_function case
                        m_StartFunctionIndex = m_CurrentFunctionIndex = 0;
                    }
                    // it has ran a whole cycle
                    break;
                }
                ResetStepIndexForFunctionChange(SearchUp);
            }

            return false;
        }
        #endregion

        #region Replace Logic

        /// <summary>
        /// Replace the current step: called from dialog only
        /// </summary>
        internal void Replace()
        {
            // let selection event go first
            m_IsSwitchingContext = true;

            // Replaces the current match, then scrolls to the step and selects the inserted text,
            // whose length is that of ReplaceString.
            m_Searcher.Replace(ReplaceString);
            m_CurrentStepView.AmlMarkup = m_Searcher.SearchText;

            m_WorkspaceModel.SelectedTask = m_WorkspaceModel.Tasks[m_CurrentTaskIndex];
            m_WorkspaceModel.SelectedTask.CurrentFunction = m_WorkspaceModel.SelectedTask.Functions[m_CurrentFunctionIndex];
            m_WorkspaceModel.SelectedTask.Functions[m_CurrentFunctionIndex].ScrollToStep(m_CurrentStepView, true);
            m_CurrentStepView.FocusFindSelection(m_Searcher.LocationIndex, ReplaceString.Length);

            // reset the switching flag to resume events;
            m_IsSwitchingContext = false;
        }

        /// <summary>
        /// Replace next, called from dialog only
        /// </summary>
        internal void ReplaceNext()
        {
            // Treat this as a regular find entry point
            ReplaceNextInternal(SearchUp);
        }

        /// <summary>
        /// Replace separation for entry point reasons
        /// </summary>
        private void ReplaceNextInternal(bool isSearchUp)
        {
            m_IsReplace = true;
            // Replace always uses the markup searcher, whatever mode the last find used.
            m_Searcher = m_AMLSearcher; //Replace only works is AML mode 
            Search(isSearchUp, false);
        }

        /// <summary>
        /// Replace all, called from dialog only
        /// </summary>
        internal void ReplaceAll()
        {
            // Replace all always starts from the selected position and goes forward.
            ResetAll();
            m_IsReplace = true;
            m_Searcher = m_AMLSearcher; //Replace only works is AML mode 
            Search(false, true);
        }

        #endregion

        #region Workspace Change Listeners
        /// <summary>
        /// On the subject of the save layout event,
        /// in case of a toolwindow wakeup the fieldsare not reinitialized to defaults as task selection remains the same
        /// </summary>
        internal void WorkspaceChanged(SearchContext searchContext)
        {
            // Selection changes caused by the search itself are ignored. Any other workspace
            // change drops the match and positions.
            if (!m_IsSwitchingContext)
            {
                ClearPreviousStepSelection();
                ResetAll();
            }
        }
        #endregion

        #region Commands

        public ICommand CloseCommand
        {
            get
            {
                if (m_CloseCommand == null)
                {
                    m_CloseCommand = new RelayCommand((param) => CloseCommandExecuted(param));
                }
                return m_CloseCommand;
            }
        }

        private void CloseCommandExecuted(object parameter)
        {
            // The window name is set to null and then set back, so the toggle fires even when the
            // name has not changed.
            m_WorkspaceModel.ToggleToolWindow = null;
            m_WorkspaceModel.ToggleToolWindow = R.FindAndReplaceTitle;
        }

        public ICommand ShowReplaceCommand
        {
            get
            {
                if (m_ShowReplaceCommand == null)
                {
                    m_ShowReplaceCommand = new RelayCommand((param) => ShowReplaceCommandExecuted(param), (param) => ShowReplaceCommandCanExecute(param));
                }
                return m_ShowReplaceCommand;
            }
        }

        private bool ShowReplaceCommandCanExecute(object parameter)
        {
            try
            {
                // If the preference cannot be read, replace stays unavailable.
                return Preferences.ShowAML;
            }
            catch
            {
                return false;
            }
        }

        private void ShowReplaceCommandExecuted(object parameter)
        {
            ShowReplace = true;
        }

        public ICommand ShowFindOnlyCommand
        {
            get
            {
                if (m_ShowFindOnlyCommand == null)
                {
                    m_ShowFindOnlyCommand = new RelayCommand((param) => ShowFindOnlyCommandExecuted(param));
                }
                return m_ShowFindOnlyCommand;
            }
        }

        private void ShowFindOnlyCommandExecuted(object parameter)
        {
            ShowReplace = false;
        }

        #endregion

        #region Events

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
