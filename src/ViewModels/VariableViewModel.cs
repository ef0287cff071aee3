using System;
using System.Collections.ObjectModel;
using System.Windows;
using AutoMate.Tasks;
using AutoMate.TaskBuilder;
using AutoMate.TaskBuilder.Constructs;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.Resources.TaskBuilder;
using System.Linq;

namespace AutoMate.TaskBuilder.ViewModels
{
	/// <summary>
	/// Provides a view-model for a variable.
	/// </summary>
	public class VariableViewModel : CollectionItemViewModelBase, IVariableModel
	{
		#region Private data

		private readonly ObservableCollection<CollectionItemViewModelBase> m_Children =
			new ObservableCollection<CollectionItemViewModelBase>();

		private string m_Name;
		private bool m_IsExpanded;
		private string m_CurrentValue = String.Empty;
		private string m_InitialValue;
		private AccessLevel m_Accessibility;
		private AMVariableType m_AMType = AMVariableType.None;

		#endregion // Private data

		#region Constructor(s)

		/// <param name="isDynamicallyCreated">True for variables that are created as the result of a dialog or a structured additional</param>
		/// <param name="step"></param>
		public VariableViewModel(StepModelBase step, bool isDynamicallyCreated = false)
		{
			//if the step is null or there is no Aml, proceeding will throw an error
			if (!(step is ActivityStepModel) || ((ActivityStepModel)step).Aml == null)
				throw new NotSupportedException("Trying to load a non-Activity step as a Variable step");

			//set if this variable is a component of a dynamically created variable
			//for instance: form variable are dynamically created by schema fields.
			IsDynamicallyCreated = isDynamicallyCreated;
			//default
			DatasetAttribute = CollectionDatasetAttributes.RESULTDATASET;
			// Step is set last, after the null checks, so the getters that cast it to
			// ActivityStepModel always find markup.
			Step = step;
		}
		#endregion // Constructor(s)

		#region Children

		public ObservableCollection<CollectionItemViewModelBase> Children
		{
			get { return m_Children; }
		}

		#endregion // Children

		#region Name

		public string Name
		{
			get
			{
				// Top-level variables read their name fresh from the step markup on each get;
				// child and dynamic variables use the stored name.
				if (Parent == null && !IsDynamicallyCreated)
				{
					//DATASETCOLUMNS
					if (AMType == AMVariableType.Dataset)
					{
						ActivityStepModel asm = (ActivityStepModel)Step;
						// The attribute read depends on DatasetAttribute, which the constructor
						// defaults to RESULTDATASET.
						m_Name = asm.Aml.GetString(DatasetAttribute.ToString());
					}
					//VARIABLE, CONSTANT AND ARRAY
					else if (AMType == AMVariableType.Assigned || AMType == AMVariableType.Unassigned || AMType == AMVariableType.Array)
					{
						m_Name = ((ActivityStepModel)Step).Aml.GetString(CreateVariableParameter.NAME.ToString());
					}
					//STRUCTURE, FORM
					else if (AMType == AMVariableType.Structure || AMType == AMVariableType.Table)
					{
						ActivityStepModel asm = (ActivityStepModel)Step;
						m_Name = asm.Aml.GetString(StructureAttribute.ToString());
					}

					//JsonObject
					else if (AMType == AMVariableType.JsonObject)
					{
						ActivityStepModel asm = (ActivityStepModel)Step;
						m_Name = asm.Aml.GetString(JsonObjectAttributes.JSONOBJECT.ToString());
					}
				}

				//we munge the display names so that users don't think they need to prepend 'local.' or 'assigned.' to a variable name
				if (m_Name.StartsWith(ScopeName))
				{
					// Removes the scope name and the separator after it. Example: with scope
					// "_Local", "_Local.x" is shown as "x".
					return m_Name.Substring(ScopeName.Length + 1);
				}

				return m_Name;
			}
			set
			{
				// The comparison uses the raw stored name, so it can differ from the shown name
				// when the name carries the scope prefix.
				if (!string.Equals(m_Name, value))
				{
					if (Parent == null && !IsDynamicallyCreated)
					{
						//DATASETCOLUMNS
						if (AMType == AMVariableType.Dataset)
						{
							string tempValue = value;
							// When the stored name has the scope prefix, the prefix is added back
							// before writing, so the user can edit the name without it.
							if (m_Name.StartsWith(ScopeName))
							{
								tempValue = string.Format("{0}.{1}", ScopeName, value);
							}
							ActivityStepModel asm = (ActivityStepModel)Step;
							((ActivityStepModel)Step).ModifyAML(DatasetAttribute.ToString(), tempValue);
						}

						//ASSIGNED, UNASSIGNED
						else if (AMType == AMVariableType.Assigned || AMType == AMVariableType.Unassigned)//is an assigned/unassigned variable
						{
							((ActivityStepModel)Step).ModifyAML(CreateVariableParameter.NAME.ToString(), value);
						}
						else if (AMType == AMVariableType.Structure || AMType == AMVariableType.Table)
						{
							ActivityStepModel asm = (ActivityStepModel)Step;
							((ActivityStepModel)Step).ModifyAML(StructureAttribute.ToString(), value);
						}
						else if (AMType == AMVariableType.JsonObject)
						{
							ActivityStepModel asm = (ActivityStepModel)Step;
							asm.ModifyAML(JsonObjectAttributes.JSONOBJECT.ToString(), value);
						}
						else
							m_Name = value;
					}
					else
					{
						m_Name = value;
					}

					RaisePropertyChanged("Name");
					// AncestorName is derived from Name, so it must be re-announced too.
					RaisePropertyChanged("AncestorName");

				}
			}
		}

		public IVariableModel Parent { get; set; }

		public string ScopeName
		{
			get { return AutoMate.TaskBuilder.ScopeName._Local.ToString(); }
		}

		public string AncestorName
		{
			get
			{

				// Walks up to the topmost parent and returns that variable's name.
				if (this.Parent == null)
				{
					return this.Name;
				}
				else
				{
					return this.Parent.AncestorName;
				}
			}
		}

		#endregion // Name

		#region IsExpanded

		public bool IsExpanded
		{
			get { return m_IsExpanded; }
			set
			{
				if (!(m_IsExpanded == value))
				{
					m_IsExpanded = value;
					if (m_IsExpanded)
					{
						// Expanding asks the execution manager to fill the children; this needs
						// Step to have a parent block.
						App.Instance.ExecutionManager.VariableExpanded(this.Step.ParentStep.Task, this);
					}
					else
					{
						// Collapsing collapses the children first, then removes them from the
						// function's variable list.
						RemoveProgeny();
					}
					RaisePropertyChanged("IsExpanded");
				}
			}
		}
		#endregion // IsExpanded

		#region InitialValue

		public string InitialValue
		{
			get
			{
				// Reading also refreshes the stored value that the setter compares against.
				m_InitialValue = ((ActivityStepModel)Step).Aml.GetString(CreateVariableParameter.VALUE.ToString());
				if (Preferences.ShowInitialVariableValue)
				{
					return m_InitialValue;
				}
				// When the preference hides initial values, an empty string is shown, but the
				// markup is left as it is.
				return string.Empty;
			}
			set
			{
				if (!string.Equals(m_InitialValue, value))
				{
					((ActivityStepModel)Step).ModifyAML(CreateVariableParameter.VALUE.ToString(), value);
					RaisePropertyChanged("InitialValue");
				}
			}
		}

		#endregion // InitialValue

		#region CurrentValue

		public string CurrentValue
		{
			get
			{
				// A null value is shown as an empty string.
				if (m_CurrentValue == null)
				{
					return String.Empty;
				}
				else if (m_CurrentValue.Length > 2000)
				{
					// Values over 2000 characters are cut to 2000, with a warning above them;
					// GetEntireCurrentValue returns the full text.
					return AutoMate.Resources.TaskBuilder.R.VariableTooLargeWarningMessage + Environment.NewLine + Environment.NewLine + m_CurrentValue.Substring(0, 2000);
				}
				return m_CurrentValue;

			}
			set
			{
				if (!string.Equals(m_CurrentValue, value))
				{
					m_CurrentValue = value;
					RaisePropertyChanged("CurrentValue");
					// InspectWindowValue depends on CurrentValue, so it is announced as well.
					RaisePropertyChanged("InspectWindowValue");
				}
			}
		}

		public string InspectWindowValue
		{
			get
			{
				// Only these types show their value; every other type shows its type name in angle
				// brackets.
				if ((AMType == AMVariableType.Assigned) || (AMType == AMVariableType.StructureMember) || (AMType == AMVariableType.TableColumn) || (AMType == AMVariableType.DatasetColumn))
				{
					return CurrentValue;
				}
				else
				{
					return string.Format("<{0}>", UIType);
				}
			}
		}
		#endregion // CurrentValue

		#region Description

		public string Description
		{
			get
			{
				if (AMType == AMVariableType.Unassigned || AMType == AMVariableType.Dataset || AMType == AMVariableType.Assigned)
				{
					return ((ActivityStepModel)Step).Aml.GetString(CreateVariableParameter.DESCRIPTION.ToString());
				}
				//does not carry description
				return string.Empty;
			}
			set
			{
				//only Assigned, Unassigned and Dataset create with Description
				if (AMType == AMVariableType.Unassigned || AMType == AMVariableType.Dataset || AMType == AMVariableType.Assigned)
				{
					((ActivityStepModel)Step).ModifyAML(CreateVariableParameter.DESCRIPTION.ToString(), value);
					RaisePropertyChanged("Description");
				}
			}
		}

		#endregion // Description

		#region IsDisabled

		public bool IsDisabled
		{
			get { return ((ActivityStepModel)Step).IsDisabled; }
		}

		#endregion // IsDisabled

		#region Accessibility

		public AccessLevel Accessibility
		{
			get
			{
				// The access level is worked out from the PRIVATE flag in the markup; only Private
				// and Public can come out.
				bool isPrivate = ((ActivityStepModel)Step).Aml.GetBoolean(CreateVariableParameter.PRIVATE.ToString());
				m_Accessibility = isPrivate ? AccessLevel.Private : AccessLevel.Public;
				return m_Accessibility;
			}
			set
			{
				// Compares against the value from the last read, so a set made before any get
				// checks against the default.
				if (!(m_Accessibility == value))
				{
					((ActivityStepModel)Step).ModifyAML(CreateVariableParameter.PRIVATE.ToString(), value == AccessLevel.Private);
					RaisePropertyChanged("Accessibility");
				}
			}
		}

		#endregion // Accessibility

		#region AMType

		public AMVariableType AMType
		{
			get { return m_AMType; }
			set
			{
				// There is no equality check, so every set raises both notices.
				m_AMType = value;
				RaisePropertyChanged("UIType");
				RaisePropertyChanged("InspectWindowValue");
			}
		}

		#endregion // AMType

		#region DatasetAttribute

		public CollectionDatasetAttributes DatasetAttribute { get; set; }

		#endregion  // DatasetAttribute

		#region TableAttribute

		public CollectionStructureAttributes StructureAttribute { get; set; }

		#endregion  // TableAttribute

		#region UIType
		/// <summary>
		/// Gets the type name displayed for the variable in the inspect window; underscores in the name are shown as spaces for JsonObject.
		/// </summary>
		public string UIType
		{
			get
			{
				// map the type to the one displayed in the Inspect Window
				if (this.m_AMType == AMVariableType.Table)
				{
					// The inspect window shows Table as Unassigned and Structure as
					// CloneStructure.
					return AMVariableType.Unassigned.ToString();
				}
				else if (this.m_AMType == AMVariableType.Structure)
				{
					return AMVariableType.CloneStructure.ToString();
				}
				else if (this.m_AMType == AMVariableType.JsonObject)
				{
					return AMVariableType.JsonObject.ToString().Replace('_', ' ');
				}
				return this.m_AMType.ToString();
			}
		}
		#endregion // UIType

		#region IsDynamicallyCreated

		/// <summary>
		/// True for all variables that are created by interacting with a step in the task builder interface. These variables
		/// are not created via the 'Create Variable' activity.  For example, if you open a report activity and have a schema
		/// in it, adding fields will create 'dynamic' variables.
		/// </summary>
		public bool IsDynamicallyCreated { get; set; }

		#endregion // IsDynamicallyCreated

		#region DynamicSorting

		public string DatasetNameOrder
		{
			get
			{
				if (this.AMType == AMVariableType.DatasetColumn)
				{
					// Assumes Parent is set for a DatasetColumn; if it is null this throws.
					return this.Parent.Name;
				}
				return Name;
			}
		}

		public int DatasetColumnOrder
		{
			get
			{
				if (this.AMType == AMVariableType.DatasetColumn)
				{
					// The column's position within its parent, used as the sort key.
					return this.Parent.Children.IndexOf(this);
				}
				return 0;
			}
		}



		#endregion // DynamicSorting

		#region HandleDoubleClick

		internal override void HandleDoubleClick()
		{
			this.Step.HandleDoubleClick();
		}
		#endregion // HandleDoubleClick

		#region Refresh

		public override void Refresh()
		{
			RaisePropertyChanged("Name");
			RaisePropertyChanged("IsDisabled");
			RaisePropertyChanged("InitialValue");
			RaisePropertyChanged("Accessibility");
			RaisePropertyChanged("Description");
		}

		#endregion // Refresh

		public string GetEntireCurrentValue()
		{
			return m_CurrentValue;
		}

		private bool RemoveProgeny()
		{
			//clear the list for if this is running again.
			this.m_Children.All(c =>
								{
									((VariableViewModel)c).IsExpanded = false;
									return true;
								}
			);

			// Removes the children from the variable list of the currently selected task's current
			// function, not necessarily the function that owns this variable.
			App.Instance.MainWorkSpace.SelectedTask.CurrentFunction.VariableCollection.Items.RemoveRange(m_Children);
			return true;
		}

	}
}
