using System;
using AutoMate.TaskBuilder.Constructs;

namespace AutoMate.TaskBuilder.ViewModels
{
	/// <summary>
	/// One debugger watch row: an expression, its latest value, and a flag for whether that value
	/// has changed.
	/// </summary>
	public class WatchViewModel : CollectionItemViewModelBase
	{
		private string m_Expression;
		private string m_Value;
		private bool m_HasChanged;
		public WatchViewModel()
		{
		}

		/// <summary>
		/// Only the expression is carried over; the value and HasChanged start empty and are set
		/// when the watch is evaluated.
		/// </summary>
		public static WatchViewModel FromWatch(Watch watch)
		{
			var watchViewModel = new WatchViewModel
			{
				Expression = watch.Expression
			};
			return watchViewModel;
		}

		public Watch ToWatch()
		{
			var watch = new Watch
			{
				Expression = Expression
			};
			return watch;
		}


		/// <summary>
		/// Gets or sets the watch variable.
		/// </summary>
		public string Expression 
		{
			get
			{
				return m_Expression;
			}
			set
			{
				if (m_Expression != value)
				{
					m_Expression = value;
					RaisePropertyChanged("Expression");
				}
			}
		}

		/// <summary>
		/// Gets the watch value.
		/// </summary>
		public string Value 
		{
			get
			{
				return m_Value;
			}
		}

		/// <summary>
		/// Gets or sets whether the watch variable (expression and value) value has been changed since its last evaluation.
		/// </summary>
		public bool HasChanged
		{
			get
			{
				return m_HasChanged;
			}
			private set
			{
				if (m_HasChanged != value)
				{
					m_HasChanged = value;
					RaisePropertyChanged("HasChanged");
				}
			}
		}

		/// <summary>
		/// Only a real change of value raises events and sets HasChanged; setting the same value
		/// again leaves the flag unchanged.
		/// </summary>
		public void SetValue(string value)
		{
			if (!string.Equals(m_Value, value))
			{
				m_Value = value;
				RaisePropertyChanged("Value");
				HasChanged = true;
			}
		}

		/// <summary>
		/// Clears only the HasChanged status on the Watch object.
		/// </summary>
		public void ClearChangeStatus()
		{
			// HasChanged stays true until this is called, even if later evaluations give the same
			// value.
			HasChanged = false;
		}

		/// <summary>
		/// Same as calling <see cref="SetValue"/> with a null value parameter.
		/// </summary>
		public void ResetValue()
		{
			// Clearing a value that was not null counts as a change and sets HasChanged.
			SetValue(null);
		}
	}
}
