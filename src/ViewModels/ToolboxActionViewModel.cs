using System;
using AutoMate.Plugins;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.Constructs;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.ViewModels
{
	/// <summary>
	/// Toolbox entry for one action that groups its activities, with its own search highlighting
	/// and relevance used to sort and filter the toolbox.
	/// </summary>
	public class ToolboxActionViewModel : ToolboxBaseViewModel
	{
		private readonly ObservableCollection<ToolboxActivityViewModel> m_Activities = new ObservableCollection<ToolboxActivityViewModel>();

		private bool m_IsActive;
		private string m_PreMatch;
		private string m_Match;
		private string m_PostMatch;
		private int m_SearchRelevance;
		private int m_OrderIndex;
		private RelayCommand m_ItemDoubleClickedCommand;

		/// <summary>
		/// Constructor sets meta-data for a given action type.
		/// </summary>
		public ToolboxActionViewModel()
        {
            // 30 is the neutral relevance that MatchesKeyword and ResetSearch also use for an
            // empty filter, so an unsearched action sorts like a cleared one.
            SearchRelevance = ToolboxKeyword.NormalRelevance;
            Keywords = new List<ToolboxKeyword>();

			// The filter and sort are set on the shared default view of Activities, so every
			// binding to that collection sees them; activities sort by relevance first and fall
			// back to OrderIndex on ties.
			DefaultActivitiesView.Filter = new Predicate<object>(DoesActivityMatchFilter);
			DefaultActivitiesView.SortDescriptions.Add(new SortDescription("SearchRelevance", ListSortDirection.Descending));
			DefaultActivitiesView.SortDescriptions.Add(new SortDescription("OrderIndex", ListSortDirection.Ascending));
        }

		/// <summary>
		/// Used to provide a reference to the main help system
		/// </summary>
        public int HelpID { get; set; }

        /// <summary>
        /// Returns the default ICollectionView from the activities,
        /// with preconfigured sorting
        /// </summary>
        public ICollectionView DefaultActivitiesView
        {
            // GetDefaultView returns the same view for the same collection on each call, which
            // keeps the filter and sorts set in the constructor in place.
            get { return CollectionViewSource.GetDefaultView(Activities); }
        }

        /// <summary>
        /// Exposes the Activity view models associated with this action
        /// </summary>
        public ObservableCollection<ToolboxActivityViewModel> Activities { get { return m_Activities; } }

        /// <summary>
        /// Keywords for finding this action refactored to an object instead of string
        /// </summary>
        public List<ToolboxKeyword> Keywords { get; private set; }

		/// <summary>
		/// Whether the Action is Active
		/// </summary>
		public bool IsActive
		{
			get { return m_IsActive; }
			set
			{
				if (m_IsActive != value)
				{
					m_IsActive = value;
					RaisePropertyChanged("IsActive");
				}
			}
		}

		/// <summary>
		/// The name portion before the highlighted keywords
		/// </summary>
		public string PreMatch
		{
			get { return m_PreMatch; }
			set
			{
				if (!string.Equals(m_PreMatch, value))
				{
					m_PreMatch = value;
					RaisePropertyChanged("PreMatch");
				}
			}
		}

		/// <summary>
		/// Highlighted keywords in the name (if any).
		/// </summary>
		public string Match
		{
			get { return m_Match; }
			set
			{
				if (!string.Equals(m_Match, value))
				{
					m_Match = value;
					RaisePropertyChanged("Match");
				}
			}
		}

		/// <summary>
		/// The name portion after the highlighted keywords
		/// </summary>
		public string PostMatch
		{
			get { return m_PostMatch; }
			set
			{
				if (!string.Equals(m_PostMatch, value))
				{
					m_PostMatch = value;
					RaisePropertyChanged("PostMatch");
				}
			}
		}

		/// <summary>
		/// Sorting value determining the order in which the item is displayed
		/// compared to other items in the parent collection.
		/// </summary>
		public int SearchRelevance
		{
			get { return m_SearchRelevance; }
			set
			{
				if (m_SearchRelevance != value)
				{
					m_SearchRelevance = value;
					RaisePropertyChanged("SearchRelevance");
				}
			}
		}

		/// <summary>
		/// Sorting value determining the display order of the action
		/// in relation to the other actions.
		/// </summary>
		public int OrderIndex
		{
			get { return m_OrderIndex; }
			set { if (m_OrderIndex != value)
				{
					m_OrderIndex = value;
					RaisePropertyChanged("OrderIndex");
				}
			}
		}

		/// <summary>
		/// The plugin that represents the action's whole block
		/// or the root/first of a block of activities.
		/// </summary>
		public ToolboxActivityViewModel DefaultActivity { get; set; }

		/// <summary>
		/// Returns whether or not this action has more than one activity (enabling an expander).
		/// </summary>
		public bool IsMultiActivity
		{
			// Only two or more activities give a reason to expand; a single activity is reached
			// through DefaultActivity.
			get { return Activities.Count > 1; }
		}


		/// <summary>
		/// Checks all of the keywords for the best match to the given
		/// partial keyword string, and returns a score for the match.
		/// </summary>
		public int MatchesKeyword(string partialKeyword)
		{
			// An empty or whitespace term scores the neutral 30 rather than 0, so nothing is
			// hidden when there is no search.
			if (string.IsNullOrWhiteSpace(partialKeyword))
				return ToolboxKeyword.NormalRelevance;

			// The first keyword with a nonzero score wins, not the highest, so the order of
			// Keywords decides the result when several keywords match.
			foreach (var keyword in this.Keywords)
			{
				var checkResult = keyword.StartsWith(partialKeyword);
				if (checkResult != 0) return checkResult;
			}
			return 0;
		}

		/// <summary>
		/// FOR THE DEFAULT VIEW PREDICATE:
		/// ------------------------------
		/// Returns whether or not the action has an activity visible as 
		/// the result of its child activities being searched.
		/// Intended to remain lazy.
		/// </summary>
		private bool DoesActivityMatchFilter(object viewModel)
		{
			// With no filter every activity is visible; the cast below only runs when a filter is
			// set.
			if (string.IsNullOrWhiteSpace(this.m_KeywordFilter))
				return true;

			var toolBoxModel = (ToolboxActivityViewModel)viewModel;

			return toolBoxModel.DoesMatchFilter();
		}

		/// <summary>
		/// FOR THE PARENT COLLECTION'S VIEW PREDICATE:
		/// ------------------------------------------
		/// Chooses whether or not to set the SearchRelevance on it (due to name match),
		/// and processes each of the activity children's DoesMatchFilter methods.
		/// Returns whether or not the parent action should be shown.
		/// </summary>
		public bool DoesMatchFilter()
		{
			// Filtering is lazy: this runs from the parent view's predicate, so state is updated
			// as rows are evaluated.
			bool DoesAnyActivityMatch = false;

			// Clear out any filtering information so it knows to show everything (retains a predicate).
			// Happens lazily for optimization while scrolling the virtualized list.
			if (string.IsNullOrWhiteSpace(this.m_KeywordFilter))
			{
				ResetSearch();
				return true;
			}

			// Run a check on each child activity
			// and if at least 1 (or more) match this keyword, the action is shown
			foreach (ToolboxActivityViewModel activity in Activities)
				if (activity.DoesMatchFilter())
					DoesAnyActivityMatch = true;

			// The child view is refreshed only when something matched, so the activity list
			// re-sorts by the relevance values just set.
			if (DoesAnyActivityMatch)
				this.DefaultActivitiesView.Refresh();

			// The term is trimmed and lowercased before both scoring and highlighting, so "  Mov "
			// and "mov" give the same result.
			var keyword = this.m_KeywordFilter.Trim().ToLowerInvariant();
			var relevance = MatchesKeyword(keyword);

			if (relevance != 0)
			{
				// Relevance and highlighting are only written on a match; after a miss the action
				// keeps the values of an earlier search until ResetSearch runs.
				TryHighlight(keyword);
				SearchRelevance = relevance;
			}

			// The action shows only when its own keywords match and at least one activity also
			// matches; a name match alone hides it.
			return (DoesAnyActivityMatch && relevance != 0);
		}

		/// <summary>
		/// Resets the search/matching highlighting for the entire action.
		/// </summary>
		public void ResetSearch()
		{
			// Restores the neutral score and shows the whole name with no highlighted part, for
			// this action and each of its activities.
			SearchRelevance = ToolboxKeyword.NormalRelevance;

			PreMatch = this.Name;
			Match = null;
			PostMatch = null;

			foreach (ToolboxActivityViewModel activity in Activities)
				activity.ResetSearch();
		}

		/// <summary>
		/// Will attempt to highlight the first occurrence of a given keyword block.
		/// Defaults to full name (no Match highlight) if no occurrence is found.
		/// </summary>
		public void TryHighlight(string highlightString)
		{
			// The match is case-insensitive, but Match takes the text from Name, so the original
			// casing is shown. Example: Name "Move File" with "file" gives "Move ", "File", "".
			var matchIndex = Name.IndexOf(highlightString, StringComparison.InvariantCultureIgnoreCase);

			if (matchIndex < 0)
			{
				PreMatch = Name;
				Match = null;
				PostMatch = null;
			}
			else
			{
				PreMatch = Name.Substring(0, matchIndex);
				Match = Name.Substring(matchIndex, highlightString.Length);
				PostMatch = Name.Substring(matchIndex + highlightString.Length);
			}
		}

		/// <summary>
		/// Resets the filter and searching of the given action.
		/// </summary>
		public override void RefreshFilter(string partialKeyword)
		{
			// The filter is stored before anything is evaluated, because the view predicates read
			// it when the refresh below runs.
			this.m_KeywordFilter = partialKeyword;

			if (string.IsNullOrWhiteSpace(partialKeyword))
				ResetSearch();

			foreach (ToolboxActivityViewModel activity in Activities)
				activity.RefreshFilter(partialKeyword);

			// Refreshing reruns DoesActivityMatchFilter on every activity using the filter stored
			// on each one above.
			this.DefaultActivitiesView.Refresh();
		}

		public override void ToggleExpandedCollapse(bool expand)
		{
			this.IsExpanded = expand;
		}

		public ICommand ItemDoubleClickedCommand
		{
			get
			{
				if (m_ItemDoubleClickedCommand == null)
				{
					m_ItemDoubleClickedCommand = new RelayCommand(
						param => this.ItemDoubleClickedCommandExecuted(param), param => this.ItemDoubleClickedCommandCanExecute(param));
				}

				return m_ItemDoubleClickedCommand;
			}
		}

		/// <summary>
		/// Any exception, including a parameter that is not an ActionsDataSource, turns into
		/// "cannot execute" instead of an error.
		/// </summary>
		private bool ItemDoubleClickedCommandCanExecute(object parameter)
		{
			try
			{
				var actionsDataSource = parameter as ActionsDataSource;
				// Insertion needs a task that is not running, a selected task, and panel 0.
				return (!actionsDataSource.Workspace.IsRunningState()) && actionsDataSource.Workspace.SelectedTask != null && actionsDataSource.Workspace.SelectedTask.SelectedPanel == 0; ;
			}
			catch
			{
				return false; ;
			}
		}

		private void ItemDoubleClickedCommandExecuted(object parameter)
		{
			var actionsDataSource = parameter as ActionsDataSource;
			// Also requires this action to be the selected item, so a double-click on one row
			// never inserts a different action.
			if (actionsDataSource != null && !actionsDataSource.Workspace.IsRunningState() && actionsDataSource.SelectedItem != null
				 && actionsDataSource.SelectedItem == this && actionsDataSource.Workspace.SelectedTask != null) // Just to be sure...
			{
				actionsDataSource.Workspace.SelectedTask.CurrentFunction.RequestInsertNewStep(ToStepModel());
			}
		}

		public override StepModelBase ToStepModel()
		{
			// An action inserts its DefaultActivity, which must be set before the command runs.
			return this.DefaultActivity.ToStepModel();
		}
	}
}
