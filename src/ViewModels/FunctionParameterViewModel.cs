using AutoMate.Tasks;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder.ViewModels
{
	/// <summary>
	/// Provides a view-model for a function parameter.
	/// </summary>
	public class FunctionParameterViewModel : CollectionItemViewModelBase, IFocusable
	{
		#region Private data

		private bool m_IsNameInvalid;
		private string m_ValidationErrorMessage;
		private bool m_IsFocused;

		private readonly FunctionParameter m_FunctionParameter;

		#endregion // Private data

		/// <summary>
		/// Parameterless constructor that creates a default <see cref="FunctionParameterViewModel"/>.
		/// </summary>
		public FunctionParameterViewModel()
		{
			// A new parameter starts with no name, the Assigned type, required, and no default
			// value.
			m_FunctionParameter = new FunctionParameter();
			m_FunctionParameter.Name = null;
			m_FunctionParameter.Type = AMVariableType.Assigned;
			m_FunctionParameter.IsOptional = false;
			m_FunctionParameter.DefaultValue = null;
		}

		/// <summary>
		/// Wraps the given parameter without copying it, so edits made here change that same
		/// object.
		/// </summary>
		private FunctionParameterViewModel(FunctionParameter functionParameter)
		{
			m_FunctionParameter = functionParameter;
		}

		#region Name

		/// <summary>
		/// Gets/Sets the name of the parameter.
		/// </summary>
		public string Name
		{
			get { return m_FunctionParameter.Name; }
			set
			{
				// Every setter writes straight through to the wrapped FunctionParameter and raises
				// a notice only when the value actually changes.
				if (m_FunctionParameter.Name != value)
				{
					m_FunctionParameter.Name = value;
					RaisePropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Gets/Sets whether the <see cref="Name"/> is invalid.
		/// </summary>
		public bool IsNameInvalid
		{
			get { return m_IsNameInvalid; }
			set
			{
				if (!(m_IsNameInvalid == value))
				{
					m_IsNameInvalid = value;
					RaisePropertyChanged("IsNameInvalid");
				}
			}
		}

		/// <summary>
		/// Gets/Sets the validation error message for <see cref="Name"/>.
		/// </summary>
		public string ValidationErrorMessage
		{
			get { return m_ValidationErrorMessage; }
			set
			{
				if (m_ValidationErrorMessage != value)
				{
					m_ValidationErrorMessage = value;
					RaisePropertyChanged("ValidationErrorMessage");
				}
			}
		}

		#endregion // Name

		#region AMType

		/// <summary>
		/// Gets/Sets the type of the parameter.
		/// </summary>
		public AMVariableType AMType
		{
			get { return m_FunctionParameter.Type; }
			set
			{
				if (!(m_FunctionParameter.Type == value))
				{
					m_FunctionParameter.Type = value;
					RaisePropertyChanged("AMType");
				}
			}
		}

		#endregion // AMType

		#region IsOptional

		/// <summary>
		/// Gets/Sets whether the parameter is optional.
		/// </summary>
		public bool IsOptional
		{
			get { return m_FunctionParameter.IsOptional; }
			set
			{
				if (!(m_FunctionParameter.IsOptional == value))
				{
					m_FunctionParameter.IsOptional = value;
					RaisePropertyChanged("IsOptional");
				}
			}
		}

		#endregion // IsOptional

		#region DefaultValue

		/// <summary>
		/// Gets/Sets the default value of the parameter.
		/// </summary>
		public string DefaultValue
		{
			get { return m_FunctionParameter.DefaultValue; }
			set
			{
				if (m_FunctionParameter.DefaultValue != value)
				{
					m_FunctionParameter.DefaultValue = value;
					RaisePropertyChanged("DefaultValue");
				}
			}
		}

		#endregion // DefaultValue

		#region Description

		/// <summary>
		/// Gets/Sets the description of the parameter.
		/// </summary>
		public string Description
		{
			get { return m_FunctionParameter.Description; }
			set
			{
				if (m_FunctionParameter.Description != value)
				{
					m_FunctionParameter.Description = value;
					RaisePropertyChanged("Description");
				}
			}
		}

		#endregion // Description

		#region IsFocused

		public bool IsFocused
		{
			get { return m_IsFocused; }
			set
			{
				if (!(m_IsFocused == value))
				{
					m_IsFocused = value;
					RaisePropertyChanged("IsFocused");
				}
			}
		}

		#endregion // IsFocused

		#region FunctionParameter

		/// <summary>
		/// Gets the underlying function parameter.
		/// </summary>
		public FunctionParameter FunctionParameter
		{
			get { return m_FunctionParameter; }
		}

		#endregion // FunctionParameter

		#region Static Methods

		/// <summary>
		/// Returns a <see cref="FunctionParameterViewModel"/> based on the specified undering function parameter.
		/// </summary>
		/// <param name="functionParameter"></param>
		/// <returns></returns>
		public static FunctionParameterViewModel FromFunctionParameter(FunctionParameter functionParameter)
		{
			// The view model shares the caller's FunctionParameter instance; use Clone for a
			// separate copy.
			return new FunctionParameterViewModel(functionParameter);
		}

		#endregion // Static Methods

		/// <summary>
		/// Returns a clone of the current instance.
		/// </summary>
		/// <returns></returns>
		public FunctionParameterViewModel Clone()
		{
			// Copies each field into a new FunctionParameter, so the clone can be edited without
			// changing the original.
			FunctionParameter functionParameter = new FunctionParameter();
			functionParameter.Name = this.m_FunctionParameter.Name;
			functionParameter.Type = this.m_FunctionParameter.Type;
			functionParameter.IsOptional = this.m_FunctionParameter.IsOptional;
			functionParameter.DefaultValue = this.m_FunctionParameter.DefaultValue;
			functionParameter.Description = this.m_FunctionParameter.Description;

			return new FunctionParameterViewModel(functionParameter);
		}
	}
}
