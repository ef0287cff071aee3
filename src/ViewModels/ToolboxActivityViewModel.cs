using System;
using System.Collections.Generic;
using System.Windows.Input;
using AutoMate.Plugins;
using AutoMate.TaskBuilder.Commands;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// This represents one of the actions that may be performed in a library (the leaf nodes of the tree).
    /// </summary>
    public class ToolboxActivityViewModel : ToolboxBaseViewModel
    {
        private string m_PreMatch;
        private string m_Match;
        private string m_PostMatch;
        private bool m_IsActive;
        private int _SearchRelevance;
        private int m_OrderIndex;

        private RelayCommand m_ItemDoubleClickedCommand;

        /// <summary>
        /// Starts at the neutral relevance of 30, the same value ResetSearch restores.
        /// </summary>
        public ToolboxActivityViewModel()
        {
            Keywords = new List<ToolboxKeyword>();
            _SearchRelevance = ToolboxKeyword.NormalRelevance;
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
		/// Activities do not contain children
		/// so they cannot be "expanded"
		/// </summary>
		public bool IsExpanded
		{
			// Always false and the setter does nothing, so a binding that writes it has no effect.
			get { return false; }
			set { }
		}

		/// <summary>
		/// Sorting value determining the order in which the item is displayed
		/// compared to other items in the parent collection.
		/// </summary>
		public int SearchRelevance
		{
			get { return this._SearchRelevance; }
			set
			{
				if (this._SearchRelevance != value)
				{
					this._SearchRelevance = value;
					RaisePropertyChanged("SearchRelevance");
				}
			}
		}

		/// <summary>
		/// Sorting value determining the display order of the activity
		/// in relation to the other activities.
		/// </summary>
		public int OrderIndex
        {
            get { return m_OrderIndex; }
            set
            {
                if (m_OrderIndex != value)
                {
                    m_OrderIndex = value;
                    RaisePropertyChanged("OrderIndex");
                }
            }
        }

        public ToolboxActionViewModel Action { get; set; }
        public PluginActivityModel Activity { get; set; }

        public List<ToolboxKeyword> Keywords { get; private set; }


		/// <summary>
		/// Checks all of the keywords for the best match to the given
		/// partial keyword string, and returns a score for the match.
		/// </summary>
		public int MatchesKeyword(string partialKeyword)
		{
			// An empty term scores the neutral 30; otherwise the first keyword with a nonzero
			// score is returned, so keyword order matters.
			if (string.IsNullOrWhiteSpace(partialKeyword))
				return ToolboxKeyword.NormalRelevance;

			foreach(var keyword in this.Keywords)
			{
				var checkResult = keyword.StartsWith(partialKeyword);
				if (checkResult != 0) return checkResult;
			}
			return 0;
		}

		/// <summary>
		/// Resets the search/matching highlighting for the activity.
		/// </summary>
		public void ResetSearch()
		{
			SearchRelevance = ToolboxKeyword.NormalRelevance;

			PreMatch = this.Name;
			Match = null;
			PostMatch = null;
		}

		/// <summary>
		/// Will attempt to highlight the first occurrence of a given keyword block.
		/// Defaults to full name (no Match highlight) if no occurrence is found.
		/// </summary>
		public void TryHighlight(string highlightString)
		{
			// Case-insensitive search; Match keeps the casing from Name. Example: Name "Read Text"
			// with "text" gives "Read ", "Text", "".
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
		/// Resets the filter and searching of the given activity.
		/// </summary>
		public override void RefreshFilter(string partialKeyword)
		{
			// Only stores the term; scoring and highlighting happen later, when the parent's view
			// calls DoesMatchFilter.
			this.m_KeywordFilter = partialKeyword;
		}

		/// <summary>
		/// Returns whether or not the activity matches the
		/// most recent filter, and updates match highlighting.
		/// Used in filtering the parent activity list.
		/// </summary>
		public bool DoesMatchFilter()
		{
			// Assumes the filter is not null; the parent only calls this after checking for an
			// empty filter.
			var keyword = this.m_KeywordFilter.Trim().ToLowerInvariant();
			var relevance = this.MatchesKeyword(keyword);

			if (relevance != 0)
			{
				// Highlighting and relevance change only on a match; a miss leaves the previous
				// values, and the row is hidden anyway.
				TryHighlight(keyword);
				this.SearchRelevance = relevance;
			}

			return (relevance != 0);
		}

		public override void ToggleExpandedCollapse(bool expand)
		{
			// nothing to do here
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

		private bool ItemDoubleClickedCommandCanExecute(object parameter)
		{
			try
			{
				var actionsDataSource = parameter as ActionsDataSource;
				// Any exception, such as a missing parameter, makes the command unavailable
				// instead of failing.
				return (!actionsDataSource.Workspace.IsRunningState()) && actionsDataSource.Workspace.SelectedTask != null && actionsDataSource.Workspace.SelectedTask.SelectedPanel == 0;
			}
			catch
			{
				return false; ;
			}
        }

		private void ItemDoubleClickedCommandExecuted(object parameter)
		{
			var actionsDataSource = parameter as ActionsDataSource;

            // Unlike the action's command, this does not check the selected item, so any activity
            // row can insert itself.
            if (actionsDataSource != null && !actionsDataSource.Workspace.IsRunningState()
                && actionsDataSource.Workspace.SelectedTask != null) // Just to be sure...
            {
                actionsDataSource.Workspace.SelectedTask.CurrentFunction.RequestInsertNewStep(ToStepModel());
            }
        }

		public override StepModelBase ToStepModel()
		{
			// If, Loop, Select and Case start blocks, so they are built as block models; every
			// other type becomes a single step.
			var type = StepModelBase.GetStepType(this.Activity);

			if (type == StepType.If || type == StepType.Loop || type == StepType.Select || type == StepType.Case)
				return ActivityBlockModel.Create(this.Activity, true);

			return ActivityStepModel.Create(this.Activity, true);
		}
    }
}
