/*
 * Builds and filters the action toolbox. Load turns the available plugin actions and activities
 * into view models with weighted search keywords, and collects them both as a flat list and under
 * category nodes. SetActionGrouping then points TreeItems, and so the default collection view, at
 * one of those two collections and reapplies the sorting and the filter predicate. Each change to
 * KeywordFilter restarts a short timer. The timer's tick pushes the text into every tree item,
 * refreshes the view so DoesEntryMatchFilter runs, and expands the entries the filter collected.
 * The Enter key command adds a step for the first visible match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using AutoMate.Plugins;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.Constructs;
using AutoMate.Utilities.v11;

namespace AutoMate.TaskBuilder.ViewModels
{
    //<remarks platform="windows" />
    public class ActionsDataSource : ViewModelBase
    {

        #region Private Fields

        /// <summary>
        /// Entries that matched the current search and are to be expanded.
        /// </summary>
        private readonly List<ToolboxBaseViewModel> m_SearchRelevantToolboxBaseViewModels = new List<ToolboxBaseViewModel>();

        /// <summary>
        /// Gets the collection of actions
        /// </summary>
        /// <value>The actions.</value>
        private readonly ObservableCollection<ToolboxBaseViewModel> m_AllActions = new ObservableCollection<ToolboxBaseViewModel>();

        /// <summary>
        /// Gets the collection of actions
        /// </summary>
        /// <value>The actions.</value>
        private readonly ObservableCollection<ToolboxBaseViewModel> m_CategorizedActions = new ObservableCollection<ToolboxBaseViewModel>();

        /// <summary>
        /// Debounce timer. Each KeywordFilter change restarts it, and its single tick 0.25 s later
        /// applies the search, so fast typing filters once rather than on every keystroke.
        /// </summary>
        private DispatcherTimer m_RefreshTimer;

        private IConvertibleToStepModel m_SelectedItem;

        private bool m_IsSearchFocused;

        private string m_KeywordFilter;

        /// <summary>
        /// Refers either to m_AllActions or to m_CategorizedActions, as chosen by
        /// SetActionGrouping. It is never a separate copy of them.
        /// </summary>
        private ObservableCollection<ToolboxBaseViewModel> m_TreeItems;

        private RelayCommand m_SortCommand;

        private RelayCommand m_SearchEnterKeyCommand;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes an instance of the <see cref="ActionsDataSource" /> class.
        /// </summary>
        internal ActionsDataSource(WorkspaceViewModel workspace) {
            // Copies the workspace's action and help command bindings into this view model's own
            // CommandBindings collection.
            CommandBindings.AddRange(workspace.ActionsCommandBindings);

            CommandBindings.Add(workspace.HelpCommandBinding);
            Workspace = workspace;

            m_RefreshTimer = new DispatcherTimer();
            m_KeywordFilter = null;
            // The timer starts disabled and only the KeywordFilter setter starts it. It must exist
            // before Load runs, because Load calls SetActionGrouping, which sets KeywordFilter and
            // so stops and starts this timer.
            m_RefreshTimer = new DispatcherTimer() { IsEnabled = false, Interval = TimeSpan.FromSeconds(0.25) };
            m_RefreshTimer.Tick += RefreshTimer_Tick;

            // Load needs Workspace and the timer, so it comes last.
            Load();
        }

        #endregion

        #region Public Properties

        public IConvertibleToStepModel SelectedItem {
            get => m_SelectedItem;
            set {
                m_SelectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        public bool IsSearchFocused
        {
            get => m_IsSearchFocused;
            set
            {
                m_IsSearchFocused = value;
                RaisePropertyChanged(nameof(IsSearchFocused));
            } }

        /// <summary>
        /// WPF keeps one default view per collection, so this returns a different view once
        /// TreeItems is swapped. Sorting and the Filter predicate must then be applied to that view
        /// again, as SetActionGrouping does.
        /// </summary>
        public ICollectionView DefaultTreeView => CollectionViewSource.GetDefaultView(TreeItems);

        /// <summary>
        /// FilterText bound to SearchBox.
        /// </summary>
        public string KeywordFilter
        {
            get
            {
                return m_KeywordFilter;
            }

            set
            {
                // Only a real change clears the selection and restarts the timer. Null and the
                // empty string count as different, so going from null to empty does restart it.
                if (m_KeywordFilter != value)
                {
                    m_KeywordFilter = value;
                    RaisePropertyChanged(nameof(KeywordFilter));
                    SelectedItem = null;

                    // Stopping before starting restarts the interval, so the tick comes 0.25 s
                    // after the last change rather than after the first.
                    m_RefreshTimer.Stop();
                    m_RefreshTimer.Start();
                }
            }
        }
        #endregion

        #region ViewModelBase Overrides

        #region Public Properties

        /// <summary>
        /// Gets the definition's parent workspace.
        /// </summary>
        public WorkspaceViewModel Workspace { get; private set; }

        /// <summary>
        /// Gets the action models.
        /// </summary>
        /// <value>The action models.</value>
        public ObservableCollection<ToolboxBaseViewModel> TreeItems { get => m_TreeItems; 
            private set {
                m_TreeItems = value;
                RaisePropertyChanged(nameof(TreeItems));
            } }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Shows the help.
        /// </summary>
        internal override void ShowHelp()
        {
            HelpManager.OpenTopic(HelpTopics.GettingStartedFromDefinitionPanel);
        }

        #endregion
        #endregion

        #region Public Methods
        /// <summary>
        /// Runs once, from the constructor. Neither collection is cleared first, so each call
        /// appends every available action again. Unavailable actions and activities get no view
        /// model at all.
        /// </summary>
        private void Load() {
            // build the data source.
            Dictionary<ActionCategory, ToolboxCategoryViewModel> cat = new Dictionary<ActionCategory, ToolboxCategoryViewModel>();
            foreach (PluginActionModel actionModel in App.Instance.ActionModels) {
                if (actionModel.IsAvailable) {
                    ToolboxActionViewModel actionViewModel = new ToolboxActionViewModel {
                        ImageSource = actionModel.ImageSource,
                        Name = actionModel.Name,
                        HelpID = actionModel.HelpID,
                        IsActive = actionModel.IsActive
                    };

                    // OrderIndex counts only available activities, so they are numbered 0, 1, 2
                    // and so on without gaps, even when some activities are skipped.
                    int orderIndex = 0;
                    foreach (PluginActivityModel activityModel in actionModel.Activities) {
                        if (activityModel.IsAvailable) {
                            ToolboxActivityViewModel activityViewModel = new ToolboxActivityViewModel {
                                Name = activityModel.Name,
                                Action = actionViewModel,
                                Activity = activityModel,
                                IsActive = actionModel.IsActive,
                                OrderIndex = orderIndex++
                            };

                            if (actionModel.DefaultActivity == activityModel) 
                                actionViewModel.DefaultActivity = activityViewModel;

                            actionViewModel.Activities.Add(activityViewModel);
                        }
                    }

                    // Action-level keywords are the full action name at high relevance and each
                    // space-separated word of it at normal relevance. onlyUnqKeywords gathers
                    // every activity's own keywords so they can be added to the action's list
                    // afterwards.
                    List<ToolboxKeyword> addtlNKeywords = new List<ToolboxKeyword>();
                    List<ToolboxKeyword> onlyUnqKeywords = new List<ToolboxKeyword>();
                    addtlNKeywords.Add(new ToolboxKeyword(actionViewModel.Name, ToolboxKeyword.HighRelevance));
                    addtlNKeywords.AddRange(actionViewModel.Name.Split(' ').Select(keyword => new ToolboxKeyword(keyword, ToolboxKeyword.NormalRelevance)));
                    foreach (ToolboxActivityViewModel activityViewModel in actionViewModel.Activities) {
                        // relevance => activity info keywords = 20, activity name = 50, activity name in pieces = 40, action name in pieces = 30
                        List<ToolboxKeyword> activityKeywords = activityViewModel.Activity.Info.GetKeywords().Select(keyword => new ToolboxKeyword(keyword, ToolboxKeyword.LowRelevance)).ToList();
                        activityKeywords.Add(new ToolboxKeyword(activityViewModel.Name, ToolboxKeyword.VeryHighRelevance));
                        activityKeywords.AddRange(activityViewModel.Name.Split(' ').Select(keyword => new ToolboxKeyword(keyword, ToolboxKeyword.HighRelevance)));
                        // This copy is taken before the action keywords are appended, so
                        // onlyUnqKeywords holds only activity keywords and the action's words are
                        // not added to the action twice.
                        onlyUnqKeywords.AddRange(activityKeywords);
                        activityKeywords.AddRange(addtlNKeywords);
                        activityViewModel.Keywords.Clear();

                        // duplicate keywords happen especially for Name level, so first group by keywords
                        // and then get rid of duplicate level by choosing the highest relevance points
                        activityViewModel.Keywords.AddRange(NormalizeKeywords(activityKeywords));
                    }

                    // go add all the possibilities assigned for all of its activities
                    addtlNKeywords.AddRange(onlyUnqKeywords);
                    actionViewModel.Keywords.Clear();
                    // Example: an action "Send Mail" with one activity "Send". The list holds
                    // "Send Mail" (high), "Send" (normal), "Mail" (normal), plus "Send" at very
                    // high and at high from the activity. If none is discarded as garbage,
                    // normalizing keeps one "Send", at very high relevance.
                    actionViewModel.Keywords.AddRange(NormalizeKeywords(addtlNKeywords));

                    // Refreshes the action's default-activities view so it reflects the activities
                    // and the default activity set above.
                    actionViewModel.DefaultActivitiesView.Refresh();

                    // A category is created the first time one of its available actions appears,
                    // so every category node has at least one action.
                    if (!cat.ContainsKey(actionModel.Category)) {
                        cat.Add(actionModel.Category, new ToolboxCategoryViewModel {
                            Name = Enumerations.GetDisplayString(actionModel.Category)
                        });
                    }

                    cat[ actionModel.Category].Actions.Add(actionViewModel);
                    m_AllActions.Add(actionViewModel);
                }
            }

            foreach (ToolboxCategoryViewModel category in cat.Values) {
                m_CategorizedActions.Add(category);
            }

            // SetActionGrouping chooses the tree collection and installs the filter. The Refresh
            // afterwards makes the view apply them.
            SetActionGrouping();
            DefaultTreeView.Refresh();
        }

        /// <summary>
        /// Setting false first guarantees a change notification even when the value is already
        /// true, so anything bound to the true state reacts again.
        /// </summary>
        internal void FocusSearch() {
            IsSearchFocused = false;
            IsSearchFocused = true;
        }

        // normalize keywords by keeping only the relevant different keywords removing dups based on relevance
        private IEnumerable<ToolboxKeyword> NormalizeKeywords(IEnumerable<ToolboxKeyword> keywords) {
            // join the same keywords into one and keep the highest relevance point to keep the list short.
            string lastKeyword = null;
            // Sorting by keyword and then by descending relevance puts the strongest copy of each
            // keyword first. The stateful Where keeps that first copy and drops later equal ones.
            // The comparison is ordinal and case-sensitive, so "Send" and "send" both stay.
            // lastKeyword is local to this call, and the result comes out ordered by descending
            // relevance.
            return keywords.Where(keyword => !keyword.IsGarbage())
                .OrderBy(tk => tk.Keyword).ThenByDescending(tk => tk.Relevance)
                .Where(tk => {
                    if (String.Equals(tk.Keyword, lastKeyword)) {
                        return false;
                    }

                    lastKeyword = tk.Keyword;
                    return true;
                })
                .OrderByDescending(keyword => keyword.Relevance);
        }

        /// <summary>
        /// Filter predicate for DefaultTreeView. While the search text is not blank, it also
        /// records which entries to expand after the refresh. An action adds itself. A category
        /// adds its matching children and shows only when at least one child matches. Any other
        /// type is hidden.
        /// </summary>
        private bool DoesEntryMatchFilter(object viewModel) {
            bool matches = false;
            if (viewModel is ToolboxActionViewModel) {
                ToolboxActionViewModel toolboxAction = viewModel as ToolboxActionViewModel;
                matches = toolboxAction.DoesMatchFilter();
                if (matches && !String.IsNullOrWhiteSpace(KeywordFilter)) {
                    m_SearchRelevantToolboxBaseViewModels.Add(toolboxAction);
                }
            }
            else if (viewModel is ToolboxCategoryViewModel) {
                ToolboxCategoryViewModel toolboxCategory = viewModel as ToolboxCategoryViewModel;
                var matchingChildren = toolboxCategory.DoesMatchFilter();
                matches = matchingChildren.Count > 0;
                if (matches && !String.IsNullOrWhiteSpace(KeywordFilter)) {
                    m_SearchRelevantToolboxBaseViewModels.AddRange(matchingChildren);
                }
            }

            return matches;
        }

        /// <summary>
        /// ActionsSorted true means descending by Name, and false means ascending. With grouping
        /// on, each category also sorts its own actions, and the top-level Name sort then orders
        /// the categories themselves.
        /// </summary>
        internal void SetTreeViewSorting() {
            DefaultTreeView.SortDescriptions.Clear();
            ListSortDirection sorting = Workspace.Preferences.ActionsSorted ? ListSortDirection.Descending : ListSortDirection.Ascending;

            if (Preferences.ActionsGrouped) {
                foreach (ToolboxCategoryViewModel category in m_CategorizedActions) {
                    category.SetCategoryViewSorting();
                }
            }

            DefaultTreeView.SortDescriptions.Add(new SortDescription($"{nameof(ToolboxActionViewModel.Name)}", sorting));
        }

        /// <summary>
        /// Checks the top-level items and, for categories, only their direct children. It returns
        /// true at the first expanded one and false for an empty tree.
        /// </summary>
        internal bool IsAnyExpanded() {
            foreach (ToolboxBaseViewModel item in TreeItems) {
                if (item.IsExpanded) {
                    return true;
                }

                if (item is ToolboxCategoryViewModel) {
                    ToolboxCategoryViewModel cat = item as ToolboxCategoryViewModel;
                    foreach (ToolboxBaseViewModel action in cat.Actions) {
                        if (action.IsExpanded) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Mirrors IsAnyExpanded: it returns true at the first collapsed item or category child,
        /// and false for an empty tree.
        /// </summary>
        internal bool IsAnyCollapsed() {
            foreach (ToolboxBaseViewModel item in TreeItems) {
                if (!item.IsExpanded) {
                    return true;
                }

                if (item is ToolboxCategoryViewModel) {
                    ToolboxCategoryViewModel cat = item as ToolboxCategoryViewModel;
                    foreach (ToolboxBaseViewModel action in cat.Actions) {
                        if (!action.IsExpanded) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Each category's children are toggled before the category itself.
        /// </summary>
        internal void ToggleExpandedCollapse(bool expand) {
            foreach (ToolboxBaseViewModel item in TreeItems) {
                if (item is ToolboxCategoryViewModel) {
                    ToolboxCategoryViewModel cat = item as ToolboxCategoryViewModel;
                    foreach (ToolboxBaseViewModel action in cat.Actions) {
                        action.ToggleExpandedCollapse(expand);
                    }
                }
                item.ToggleExpandedCollapse(expand);
            }
        }

        /// <summary>
        /// The filter text is cleared before TreeItems is swapped and restored afterwards. Each
        /// change restarts the debounce timer, so the search is reapplied to the new collection on
        /// the next tick. Filter is assigned last because the new collection's default view has its
        /// own predicate, not the old view's.
        /// </summary>
        internal void SetActionGrouping() {
            // to handle sorting issue, clear filter..
            string orgFilter = KeywordFilter;
            KeywordFilter = string.Empty;
            
            if (Preferences.ActionsGrouped) {
                TreeItems = m_CategorizedActions;
            }
            else {
                TreeItems = m_AllActions;
            }

            SetTreeViewSorting();

            KeywordFilter = orgFilter;
            DefaultTreeView.Filter = DoesEntryMatchFilter;
        }

        /// <summary>
        /// Linear search over every action's activities for one whose Info equals activityInfo
        /// under ==. On a match it sets item.Activity as a side effect and builds the view model
        /// with the image of the action that owns the activity. Returns null when nothing matches.
        /// </summary>
        public MyActionsItemViewModel GetMatchingActivityInfo(MyActionsItemViewModel parent, FavoriteItem item, ActivityInfo activityInfo) {
            foreach (ToolboxActionViewModel action in m_AllActions) {
                foreach (ToolboxActivityViewModel activity in action.Activities) {
                    if (activity.Activity.Info == activityInfo) {
                        PluginActivityModel activityModel = App.Instance.GetActivityModel(activityInfo.GetType());
                        item.Activity = activity;
                        return new MyActionsItemViewModel(parent, item, activityModel.Action.ImageSource);
                    }
                }
            }

            return null;
        }

        #region SortCommand

        public ICommand SortCommand {
            get {
                // Created on first access and reused after that.
                if (m_SortCommand == null) {
                    m_SortCommand = new RelayCommand(param => SortCommandExecuted(param));
                }
                return m_SortCommand;
            }
        }

        protected void SortCommandExecuted(object parameter) {
            // Flips the stored sort preference, then reapplies sorting to the current view.
            Workspace.Preferences.ActionsSorted = !Workspace.Preferences.ActionsSorted;
            SetTreeViewSorting();
        }

        #endregion

        #region SearchEnterKeyCommand

        public ICommand SearchEnterKeyCommand {
            get {
                if (m_SearchEnterKeyCommand == null) {
                    m_SearchEnterKeyCommand = new RelayCommand(param => SearchEnterKeyCommandExecuted(param));
                }
                return m_SearchEnterKeyCommand;
            }
        }

        protected void SearchEnterKeyCommandExecuted(object parameter) {
            // Searches the flat action list whatever the grouping, and takes the first entry that
            // FirstShowing yields.
            ToolboxActionViewModel frstAction = m_AllActions.FirstShowing() as ToolboxActionViewModel;
            if (frstAction != null) {
                IConvertibleToStepModel toExec = frstAction;
                
                if (frstAction.SearchRelevance == 0) {
                    // means its matching through the name, which means it is at parent level => DefaultView
                    ToolboxActivityViewModel frstActivity = frstAction.Activities.FirstShowing() as ToolboxActivityViewModel;
                    if (frstActivity != null) {
                        toExec = frstActivity;
                    }
                }

                // The step is added only when the workspace allows it; otherwise Enter does
                // nothing.
                if (Workspace.CanExecuteAddStepOnAction(toExec)) {
                    Workspace.ExecuteAddStepOnActions(toExec);
                }
            }
        }
        #endregion
        #endregion
        #region Private Methods

        /// <summary>
        /// Stopping first makes the timer fire once per burst of changes. The list is cleared
        /// before the refresh because DoesEntryMatchFilter fills it during Refresh, and expansion
        /// comes only after the list is complete.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            m_RefreshTimer.Stop();
            m_SearchRelevantToolboxBaseViewModels.Clear();
            
            foreach (ToolboxBaseViewModel item in TreeItems)
            {
                item.RefreshFilter(KeywordFilter);
            }

            DefaultTreeView.Refresh();

            // if there is something to expand
            m_SearchRelevantToolboxBaseViewModels.All(tavm => {
                // All is used here only to visit every entry. The lambda always returns true, so
                // no entry is skipped.
                tavm.IsExpanded = true;
                return true;
            });
        }
        #endregion
    }
}
