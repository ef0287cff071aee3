/*
 * Groups the toolbox actions of one plugin category and shows them through the default collection
 * view of Actions, which is both filtered and sorted. RefreshFilter stores the keyword, passes it
 * to each action, then refreshes the view. The view's filter predicate scores each action against
 * the stored keyword and records that score as SearchRelevance, which the view uses as its first
 * sort key. DoesMatchFilter gathers the matching actions plus the category itself, and
 * ToggleExpandedCollapse pushes one expansion state down to every action.
 */
using AutoMate.Plugins;
using AutoMate.TaskBuilder.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// Stores the categories found in the plugin assemblies and allows viewing them in the Action tab
    /// </summary>
    public class ToolboxCategoryViewModel : ToolboxBaseViewModel
    {
        public ToolboxCategoryViewModel()
        {
            // GetDefaultView returns the same view object for the same collection, so the filter
            // and sorting set here apply to every later read of DefaultCategoryView.
            DefaultCategoryView.Filter = new System.Predicate<object>(DoesActionMatchFilter);
            SetCategoryViewSorting();
        }

        #region Properties

        public ICollectionView DefaultCategoryView
        {
            get { return CollectionViewSource.GetDefaultView((Actions)); }
        }

        private readonly ObservableCollection<ToolboxActionViewModel> m_Actions =
            new ObservableCollection<ToolboxActionViewModel>();

        public ObservableCollection<ToolboxActionViewModel> Actions
        {
            get { return m_Actions; }
        }

        public ActionCategory Category { get; set; }

        #endregion Properties

        #region Methods

        internal void SetCategoryViewSorting()
        {
            DefaultCategoryView.SortDescriptions.Clear();

            // Casts the preference to a direction: true gives 1, which is Descending, and false
            // gives 0, which is Ascending.
            ListSortDirection styler = (ListSortDirection)(Preferences.ActionsSorted ? 1 : 0);
            // Relevance is the primary key, highest first, so better matches lead. Name, in the
            // preferred direction, only orders actions that have equal relevance.
            DefaultCategoryView.SortDescriptions.Add(new SortDescription("SearchRelevance", ListSortDirection.Descending));
            DefaultCategoryView.SortDescriptions.Add(new SortDescription("Name", styler));
        }

        public override void RefreshFilter(string partialKeyword)
        {
            // Must be stored before Refresh, because the view's filter predicate reads this field
            // rather than taking a parameter.
            m_KeywordFilter = partialKeyword;

            foreach (ToolboxActionViewModel action in Actions)
            {
                action.RefreshFilter(partialKeyword);
            }
            DefaultCategoryView.Refresh();
        }

        /// <summary>
        /// Returns the matching actions followed by this category, or an empty list when none
        /// matches. The view is refreshed only when the list is not empty. Example: if two of five
        /// actions match, the list holds three items.
        /// </summary>
        internal List<ToolboxBaseViewModel> DoesMatchFilter()
        {
            List<ToolboxBaseViewModel> matchingViewModels = new List<ToolboxBaseViewModel>();

            foreach (ToolboxActionViewModel action in Actions)
            {
                if (action.DoesMatchFilter())
                {
                    matchingViewModels.Add(action);
                }
            }

            if (matchingViewModels.Count > 0)
            {
                matchingViewModels.Add(this);
                DefaultCategoryView.Refresh();
            }

            return matchingViewModels;
        }

        private bool DoesActionMatchFilter(object viewModel)
        {
            // A null, empty or whitespace keyword lets every action through.
            if (string.IsNullOrWhiteSpace(m_KeywordFilter))
            {
                return true;
            }
            else
            {
                ToolboxActionViewModel actionViewModel = viewModel as ToolboxActionViewModel;
                // The keyword is trimmed and lowercased once here, so "  Copy " reaches each
                // action as "copy".
                string lowerCaseKeyword = m_KeywordFilter.Trim().ToLowerInvariant();

                //get the relevance of the match for sorting purposes - also catches
                //matches in the alias and hidden keywords of plugins
                int relevance = actionViewModel.MatchesKeyword(lowerCaseKeyword);
                
                // Any nonzero relevance counts as a match. Only a matching action gets
                // highlighting and a new SearchRelevance; a non-matching action keeps whatever
                // score it had before.
                if (relevance != 0)
                {
                    //we have a match - try to highlight any actual string matches on the
                    //plugin name
                    actionViewModel.TryHighlight(lowerCaseKeyword);

                    //and set the search relevance as well
                    actionViewModel.SearchRelevance = relevance;

                    //only set for ones that actually matched
                }                

                return relevance != 0;
            }
        }

        #endregion Methods

        /// <summary>
        /// Sets this category first, then gives each action the same state.
        /// </summary>
        public override void ToggleExpandedCollapse(bool expand)
        {
            IsExpanded = expand;
            
            foreach (ToolboxBaseViewModel viewModel in Actions)
            {
                viewModel.ToggleExpandedCollapse(expand);
            }
        }

        #region Commands

        public ICommand ItemDoubleClickedCommand
        {
            get
            {
                if (m_ItemDoubleClickedCommand == null)
                    m_ItemDoubleClickedCommand = new RelayCommand((param) => this.ItemDoubleClickedCommandExecuted(param),
                                                                    (param) => this.ItemDoubleClickedCommandCanExecute(param));

                return m_ItemDoubleClickedCommand;
            }
        }

        private bool ItemDoubleClickedCommandCanExecute(object parameter)
        {
            //not from here
            return true;
        }

        private void ItemDoubleClickedCommandExecuted(object parameter)
        {
        }

        private RelayCommand m_ItemDoubleClickedCommand;
        #endregion

        /// <summary>
        /// Always returns null for a category, so callers converting toolbox items must handle
        /// null.
        /// </summary>
        public override StepModelBase ToStepModel() => null;
    }
}
