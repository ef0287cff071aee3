/*
 * Holds the personal action lists as an observable collection of root nodes, one root per
 * MyActionType stored in the workspace preferences. Load walks those preferences and flattens each
 * list and its folder contents into view models, with each parent before its children. Reload then
 * links children to parents by ID and adds only parentless nodes to the collection. Favorite-style
 * entries are resolved to toolbox activities through the workspace's Actions source, and
 * UpdateFrequentNRecentLists later adds or bumps entries in the recent and frequent lists. A
 * command toggles header-only sorting of favorites and snippets and saves that choice in the
 * preferences.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using AutoMate.Plugins;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.Constructs;
using AutoMate.Utilities.v11;

namespace AutoMate.TaskBuilder.ViewModels
{
    //<remarks platform="windows" />
    public class MyActionsDataSource : ObservableCollection<MyActionsItemViewModel>
    {

        #region Private Fields

        /// <summary>
        /// Gets a collection of bindings that apply to the action view model.
        /// </summary>
        /// <value>The command bindings.</value>
        private readonly CommandBindingCollection m_CommandBindings = new CommandBindingCollection();

        /// <summary>
        /// Gets the collection of actions
        /// </summary>
        /// <value>The actions.</value>
        private readonly ObservableCollection<MyActionsItemViewModel> m_Items = new ObservableCollection<MyActionsItemViewModel>();

        private MyActionsItemViewModel m_SelectedItem;

        private RelayCommand m_ReorderMyActionFolderEntriesCommand;
        

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes an instance of the <see cref="MyActionsDataSource" /> class.
        /// </summary>
        public MyActionsDataSource(WorkspaceViewModel workspace)
        {
            // Copies the workspace's My Actions and help command bindings into this collection's
            // own bindings.
            CommandBindings.AddRange(workspace.MyActionsCommandBindings);

            CommandBindings.Add(workspace.HelpCommandBinding);
            Workspace = workspace;
        }
        #endregion

        #region Public Properties

        public CommandBindingCollection CommandBindings => m_CommandBindings;

        public MyActionsItemViewModel SelectedItem
        {
            get { return m_SelectedItem; }
            set
            {
                m_SelectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }
        #endregion

        #region ViewModelBase Overrides

        #region Public Properties

        /// <summary>
        /// Gets the definition's parent workspace.
        /// </summary>
        private WorkspaceViewModel Workspace { get; set; }

        public bool ToolWindowIsOpen { get; set; }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Shows the help.
        /// </summary>
        internal void ShowHelp()
        {
            HelpManager.OpenTopic(HelpTopics.GettingStartedFromDefinitionPanel);
        }

        #endregion
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds a flat list in which each list-type root is followed by its contents from
        /// GetMyActionsContent, then passes it to Load(data). Roots appear in the order the
        /// preference dictionary enumerates its keys.
        /// </summary>
        internal void Load() {
            List<MyActionsItemViewModel> data = new List<MyActionsItemViewModel>();
                foreach (MyActionType myActionType in Workspace.Preferences.MyActionItems.Keys) {
                    MyActionsItemViewModel item = new MyActionsItemViewModel(Workspace, myActionType);
                    data.Add(item);
                    data.AddRange(GetMyActionsContent(item, Workspace.Preferences.MyActionItems[myActionType]));
                }
                Load(data);
        }

        /// <summary>
        /// m_Items is only a staging list. It is filled, used by Reload to build the tree, and then
        /// cleared, so afterwards the tree lives only in this collection and in the nodes'
        /// Children.
        /// </summary>
        private void Load(IEnumerable<MyActionsItemViewModel> data)
        {
            foreach (MyActionsItemViewModel item in data)
            {
                m_Items.Add(item);
            }

            Reload();
            m_Items.Clear();
        }

        private void Reload()
        {
            // The visible collection is cleared before rebuilding. Entries whose Parent is null
            // become roots, and each root's SetSelectedItem is wired so its selection reaches
            // SelectedItem.
            Clear();

            IEnumerable<MyActionsItemViewModel> roots = m_Items.Where(x => x.Parent == null);
           
            foreach (MyActionsItemViewModel node in roots)
            {
                node.SetSelectedItem += Item_SetSelectedItem;
                FindChildren(node);

                Add(node);

                if (node.MyActionType == MyActionType.Recent || node.MyActionType == MyActionType.Frequent) {
                    node.SortedChildren.Filter = item => {
                        // Recent and frequent lists show only the ten children with the highest
                        // OrderIndex. For example, with 12 children, the two with the lowest
                        // OrderIndex are filtered out. The rank is recomputed for each item on
                        // every filter pass.
                        var topTen = (node.Children.OrderByDescending(myAction => myAction.OrderIndex)).ToList().IndexOf(item as MyActionsItemViewModel);
                        return topTen >= 0 && topTen < 10;
                    };
                }
                else if (node.MyActionType == MyActionType.Favorites) {
                    // Favorites and snippets take their header-only sort flag from the saved
                    // preferences before the children's sort order is set.
                    node.IsSortedByHeaderOnly = App.Instance.MainWorkSpace .Preferences.FavoritesSorted;
                }
                else if (node.MyActionType == MyActionType.Snippets) {
                    node.IsSortedByHeaderOnly = App.Instance.MainWorkSpace.Preferences.SnippetsSorted;
                }

                node.SetChildrenSortOrder();
            }
        }

        private void FindChildren(MyActionsItemViewModel item)
        {
            item.Children.Clear();
            // Recursively attaches every staged item whose Parent.ID equals this item's ID.
            // Parentless items compare as an empty ID.
            var items = m_Items.Where(x => item.ID == (x.Parent == null ? String.Empty : x.Parent.ID));
            foreach (MyActionsItemViewModel childItem in items) {
                item.Children.Add(childItem);
                FindChildren(childItem);
            }
        }

        /// <summary>
        /// Produces the flattened subtree in pre-order, with each folder followed by its contents.
        /// Entries that are neither folders nor snippets are cast to FavoriteItem, and favorites
        /// whose activity cannot be matched are dropped.
        /// </summary>
        private List<MyActionsItemViewModel> GetMyActionsContent(MyActionsItemViewModel parent, List<MyActionItem> items) {
            List<MyActionsItemViewModel> retList = new List<MyActionsItemViewModel>();
            foreach (MyActionItem item in items) {
                if (item is MyActionFolder) {
                    var child = new MyActionsItemViewModel(parent, (MyActionFolder) item);
                    retList.Add(child);
                    retList.AddRange(GetMyActionsContent(child, ((MyActionFolder)item).Items));
                }
                else if (item is SnippetItem) {
                    var child = new MyActionsItemViewModel(parent, (SnippetItem) item);
                    retList.Add(child);
                }
                else {
                    FavoriteItem fItem = (FavoriteItem) item;
                    MyActionsItemViewModel child = GetMyActionItem(parent, fItem);
                    if (child != null) {
                        retList.Add(child);
                    }
                }
            }

            return retList;
        }

        internal MyActionsItemViewModel GetMyActionItem(MyActionsItemViewModel parent, FavoriteItem item) {
            // Resolves the stored tag and activity names to an ActivityInfo, then looks it up
            // among the toolbox actions. Returns null when no toolbox activity matches.
            ActivityInfo activityInfo = App.Instance.GetActivityInfo(item.AmlTagname, item.AmlActivity);
            return Workspace.Actions.GetMatchingActivityInfo(parent, item, activityInfo);
        }

        /// <summary>
        /// For each frequent or recent root, an entry counts as present when a child has the same
        /// tag and activity name. If none does, a new frequent or recent item is created; otherwise
        /// SetOrderIndex is called on the first match. Either way the sorted view is refreshed,
        /// which also reruns the top-ten filter. Every child here is cast to FavoriteItem.
        /// </summary>
        internal void UpdateFrequentNRecentLists(string name, string tagName, string activityName) {
            foreach (MyActionsItemViewModel myAction in this) {
                if (myAction.MyActionType == MyActionType.Frequent || myAction.MyActionType == MyActionType.Recent) {
                    var duplicates = myAction.Children.Where(h => ((FavoriteItem) h.Item).AmlTagname == tagName && ((FavoriteItem) h.Item).AmlActivity == activityName).ToList();
                    if (duplicates.Count == 0) {
                        FavoriteItem fItem;
                        if (myAction.MyActionType == MyActionType.Frequent) {
                            fItem = new FrequentItem {
                                Name = name,
                                AmlTagname = tagName,
                                AmlActivity = activityName,
                                Count = 1
                            };
                            }
                        else {
                            fItem = new RecentItem {
                                Name = name,
                                AmlTagname = tagName,
                                AmlActivity = activityName,
                                TimeStamp = DateTime.Now
                            };
                        }

                        MyActionsItemViewModel newMyAction = GetMyActionItem(myAction, fItem);
                        Workspace.Preferences.MyActionItems[myAction.MyActionType].Add(fItem);
                        // The new item is stored in the preferences and shown in the panel.
                        // GetMyActionItem can return null when the activity isn't available, and
                        // such an item is left out of Children.
                        if (newMyAction != null) {
                            myAction.Children.Add(newMyAction);
                        }

                        // Expands the list when this is its first child, so the new entry is
                        // visible.
                        if (myAction.Children.Count == 1) {
                            myAction.IsExpanded = true;
                        }
                    }
                    else {
                        duplicates[0].SetOrderIndex();
                    }

                    myAction.SortedChildren.Refresh();
                }
            }
        }

        internal void FocusSelected()
        {
            if (SelectedItem != null) {
                SelectedItem.Focus();
            }
        }

        #region ReorderMyActionFolderEntriesCommand
        public ICommand ReorderMyActionFolderEntriesCommand
        {
            get
            {
                if (m_ReorderMyActionFolderEntriesCommand == null)
                {
                    m_ReorderMyActionFolderEntriesCommand = new RelayCommand(param => ReorderMyActionFolderEntriesCommandExecuted(param)
                        , param => ReorderMyActionFolderEntriesCommandCanExecute(param));
                }
                return m_ReorderMyActionFolderEntriesCommand;
            }
        }

        /// <summary>
        /// Acts on the root of the same list type as the passed item. It flips that root's
        /// header-only sorting, saves the choice for favorites or snippets, and moves focus to the
        /// root.
        /// </summary>
        protected void ReorderMyActionFolderEntriesCommandExecuted(object parameter)
        {
            MyActionsItemViewModel selectedItem = parameter as MyActionsItemViewModel;
            if (selectedItem != null)
            {
                var item = this.FirstOrDefault(i => i.MyActionType == selectedItem.MyActionType);
                item.IsSortedByHeaderOnly = !item.IsSortedByHeaderOnly;
                if (item.MyActionType == MyActionType.Favorites)
                {
                    App.Instance.MainWorkSpace.Preferences.FavoritesSorted = item.IsSortedByHeaderOnly;
                }
                else if (item.MyActionType == MyActionType.Snippets)
                {
                    App.Instance.MainWorkSpace.Preferences.SnippetsSorted = item.IsSortedByHeaderOnly;
                }

                item.Focus();
            }
        }

        /// <summary>
        /// Enabled only for favorites or snippets items. Any other parameter, including null, gives
        /// false.
        /// </summary>
        protected bool ReorderMyActionFolderEntriesCommandCanExecute(object parameter)
        {
            try {
                MyActionsItemViewModel selectedItem = parameter as MyActionsItemViewModel;
                if (selectedItem != null) {
                    return selectedItem.MyActionType == MyActionType.Favorites || selectedItem.MyActionType == MyActionType.Snippets;
                }
            }
            catch {
            }

            return false;
        }
        #endregion

        #endregion
        #region Private Methods

        /// <summary>
        /// Handler for the roots' SetSelectedItem events, attached in Reload.
        /// </summary>
        private void Item_SetSelectedItem(MyActionsItemViewModel selectedItem)
        {
            SelectedItem = selectedItem;
        }

        /// <summary>
        /// ObservableCollection raises PropertyChanged through its protected OnPropertyChanged.
        /// This wrapper lets SelectedItem raise it by name.
        /// </summary>
        protected void RaisePropertyChanged( string propertyName )
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

}
