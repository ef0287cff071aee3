/*
 * Backs the editor for one open task document. It holds the task's functions, task variables,
 * attachments, watches and defined types in observable collections, and FromTask and ToTask
 * convert between them and a serializable Task. Open reads or upgrades a file, builds the view
 * model, then sanitizes step markup against the credential names the system parameters supply.
 * Save and SaveAs pass through SaveContents, which runs the same credential check before writing
 * and then stores per-user breakpoints, bookmarks and watches in a separate preferences file. A
 * run goes through InitializeRunInstance, which claims a lock-guarded executing flag, writes a
 * temporary copy and hands it to the execution manager. The manager's ...OnUI callbacks then
 * report step progress, errors and variable values back through Invoke.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using AutoMate.Constructs.v11;
using AutoMate.ExpressionBuilder;
using AutoMate.Importing;
using AutoMate.Interpreter.API;
using AutoMate.Plugins;
using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.Constructs;
using BelveNex.TaskBuilder.Constructs;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.Tasks;
using AutoMate.Tasks.Serializers;
using AutoMate.Utilities.v11;
using AutoMate.VariableEngine;

namespace AutoMate.TaskBuilder.ViewModels
{
	/// <summary>
	/// Represents a task
	/// </summary>
	public class TaskViewModel : ViewModelBase, IFocusable
	{
		/// <summary>
		/// Lock object for every read and write of IsExecuting in InitializeRunInstance and
		/// SetTaskExecution. The check and the set happen under one lock, so two run requests
		/// cannot both see the flag as false and both start.
		/// </summary>
		private readonly object m_ExecutionFlagLock = new object();
		/// <summary>
		/// Holds the Int32 result of the SendMessage call in SaveAs(Uri, bool). CanClose and SaveAs
		/// reset it to 0.
		/// </summary>
		private int communicationInfo = 0;
		/// <summary>
		/// True only when the last message result stored in communicationInfo was exactly 1.
		/// </summary>
		public bool IsConnectionLost
		{
			get { return communicationInfo.Equals(1); }
		}

		/// <summary>
		/// m_PreviouslySelectedFunction is where RemoveFunction goes when the current function is
		/// deleted. The other two remember the last non-event function and the last event, so
		/// ChangeMainViewCommand can switch back to each of them.
		/// </summary>
		private FunctionViewModel m_PreviouslySelectedFunction;
		private FunctionViewModel m_CurrentlySelectedFunction;
		private FunctionViewModel m_CurrentlySelectedEvent;

		/// <summary>
		/// Backing field for IsConverted. Open sets it when an upgraded file's bytes differ from
		/// the original, and Save uses it to ask before overwriting.
		/// </summary>
		private bool m_IsConverted = false;

		/// <summary>
		/// Set when the user cancels the credential dialog in SaveContents. Save, SaveAs(bool) and
		/// SaveAs(Uri, bool) read it to report a failed save, and the two parameterless paths clear
		/// it so the next save asks again.
		/// </summary>
		private bool hasInappropriateCredentials;

		/// <summary>
		/// Per-user preferences: breakpoints, bookmarks and watches. GetLatestChanges fills it from
		/// this view model, and SaveContents writes it to a file keyed by the remote task ID, the
		/// managed task ID or the task URI.
		/// </summary>
		private readonly UserTaskPreferences m_TaskMetaData = new UserTaskPreferences();
		/// <summary>
		/// The task-level variables. The CurrentFunction setter and
		/// TaskVariableCollection_CollectionChanged keep them mirrored into the current function's
		/// VariableCollection, so they appear in whichever function is selected.
		/// </summary>
		private readonly TaskVariableCollectionViewModel m_TaskVariableCollection = new TaskVariableCollectionViewModel();
		private readonly AttachmentCollectionViewModel m_AttachmentCollection = new AttachmentCollectionViewModel();
		private readonly WatchCollectionViewModel m_WatchCollection = new WatchCollectionViewModel();
		private readonly ObservableCollection<FunctionViewModel> m_Functions = new ObservableCollection<FunctionViewModel>();
		/// <summary>
		/// Type definitions keyed by type name. RemoveFunction drops every entry whose Function is
		/// the function being removed.
		/// </summary>
		private readonly Dictionary<string, TypeDefinitionConstruct> m_DefinedTypes = 
			new Dictionary<string, TypeDefinitionConstruct>();

		#region ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="TaskViewModel"/> class.
		/// </summary>
		public TaskViewModel()
		{   
			// A fresh instance counts as new and unbuilt. FromTask and Open overwrite both flags
			// for a loaded file.
			IsNew = true;
            IsUnbuilt = true;

			m_ExecutingStep = null;

			// Subscribed before the default functions are added, so those additions already raise
			// a task-wide search selection change.
			Functions.CollectionChanged += Functions_CollectionChanged;

			m_TaskVariableCollection.TaskVariablesChanged += TaskVariableCollection_TaskVariablesChanged;
			// Adding or removing task variables copies the change into the current function's
			// variable list.
			m_TaskVariableCollection.Items.CollectionChanged += TaskVariableCollection_CollectionChanged;
			m_TaskVariableCollection.ShowItemProperties += TaskVariableCollection_ShowItemProperties;
			m_TaskVariableCollection.SetHelpTopic(HelpTopics.EditTaskVariables);
			m_TaskVariableCollection.ApplySortOrder();

			// Default functions for a new task. FromTask later removes any of these whose name
			// matches a loaded function.
			List<FunctionViewModel> taskFunctions = FunctionViewModel.NewTaskFunctions(this);
			Functions.AddRange(taskFunctions);

			// Must follow the AddRange above, since SetDefaultFunctions looks up "Main" in
			// Functions and selecting it copies the task variables into its list.
			SetDefaultFunctions();

			m_AttachmentCollection.AddItem += AddAttachment;
			m_AttachmentCollection.JumpToItem += EditAttachment;
			m_AttachmentCollection.RemoveItems += RemoveAttachments;
			m_AttachmentCollection.SaveAsItem += SaveAttachment;
			m_AttachmentCollection.SetHelpTopic(HelpTopics.EditTaskAttachments);

			m_WatchCollection.AddItem += AddWatch;
			m_WatchCollection.RemoveItems += RemoveWatches;
			m_WatchCollection.SetHelpTopic(HelpTopics.EditTaskWatches);

			// this gets set differently on different task openings, need reset
			HasUnsavedChanges = false;
			// Starts with no pending credential cancellation, so the first save is not blocked.
			hasInappropriateCredentials = false;

            // Sorts the shared default view by EventsOrder, then Name. SetFunctionListFilter later
            // filters this same view.
            FunctionSelectionView.SortDescriptions.Add(new SortDescription("EventsOrder",
			   		                                                       ListSortDirection.Ascending));
			FunctionSelectionView.SortDescriptions.Add(new SortDescription("Name",
						                                                   ListSortDirection.Ascending));
        }

		#endregion ctor

		#region Task Properties

		private Uri m_TaskUri;
		/// <summary>
		/// Gets or sets the Task Uri.
		/// </summary>
		/// <value>The Task Uri.</value>
		public Uri TaskUri
		{
			get { return m_TaskUri; }
			set
			{
				// AreUrisEqual treats two nulls as equal, so assigning the current value again
				// raises nothing and leaves Label alone.
				if (!AreUrisEqual(m_TaskUri, value))
				{
					m_TaskUri = value;
					RaisePropertyChanged("TaskUri");

					// Label is derived from the URI, so every real change of the URI also renames
					// the task as the UI shows it.
					UpdateLabel();
				}
			}
		}

		/// <summary>
		/// Open sets this for tasks opened while App.Instance.Gtc is present. SaveAs(Uri, bool)
		/// then skips AddToRecentDocuments and may send a message to the AMTAHandle window instead.
		/// </summary>
		public bool SkipRecentDocumentsUpdate { get; set; }

		bool m_IsFocused = false;
		/// <summary>
		/// Gets or sets whether instance has the current focus.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has focus, <c>false</c> otherwise.
		/// </value>
		public bool IsFocused
		{
			get { return m_IsFocused; }
			set
			{
				if (m_IsFocused != value)
				{
					m_IsFocused = value;
					RaisePropertyChanged("IsFocused");
				}
			}
		}

		/// <summary>
		/// Index 0 shows the function or event editor and 1 shows the variables, as
		/// ChangeMainViewCommandExecuted assigns them.
		/// </summary>
		private int m_SelectedPanel = 0;
		/// <summary>
		/// The selected item of the Left hand UI panel
		/// </summary>
		/// <value>The selected panel index.</value>
		public int SelectedPanel
		{
			get { return m_SelectedPanel; }
			set
			{
				if (m_SelectedPanel != value)
				{
					m_SelectedPanel = value;
					RaisePropertyChanged("SelectedPanel");
				}
			}
		}

		private string m_Label;
		/// <summary>
		/// Gets or sets the task label.
		/// </summary>
		/// <value>The label.</value>
		public string Label
		{
			get { return m_Label; }
			set
			{
				if (m_Label != value)
				{
					m_Label = value;
					RaisePropertyChanged("Label");
				}
			}
		}


		private bool m_HasUnsavedChanges;
		/// <summary>
		/// Gets or sets whether instance has unsaved changes.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has unsaved changes; otherwise, <c>false</c>.
		/// </value>
		public bool HasUnsavedChanges
		{
			get { return m_HasUnsavedChanges; }
			set
			{
				if (m_HasUnsavedChanges != value)
				{
					m_HasUnsavedChanges = value;
					RaisePropertyChanged("HasUnsavedChanges");
				}
			}
		}

		/// <summary>
		/// Writing true also sets the unsaved-changes field directly, so no HasUnsavedChanges
		/// notification is raised. Writing false leaves that field unchanged.
		/// </summary>
		public bool IsConverted 
		{
			get { return m_IsConverted; }
			set { 
				m_IsConverted = value;
				if (m_IsConverted) { 
					m_HasUnsavedChanges = true;	// Setting the task to having unsaved changes will guarantee that the converted task is re-saved at some point
				}
			}
		}

		/// <summary>
		/// Gets whether the task is currently executing.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if task is executing; otherwise, <c>false</c>.
		/// </value>
		public bool IsExecuting { get; private set; }

		/// <summary>
		/// Gets whether the task is encrypted.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if task is encrypted; otherwise, <c>false</c>.
		/// </value>
		public bool IsEncrypted { get; private set; }

		/// <summary>
		/// Gets the decryption password; null if not encrypted
		/// </summary>
		/// <value>The 'decrypt' password.</value>
		internal string EncryptionPassword { get; set; }

        /// <summary>
        /// Gets whether the task is currently unbuilt.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if task is unbuilt; otherwise, <c>false</c>.
        /// </value>
        internal bool IsUnbuilt { get; set; }

        /// <summary>
        /// Backing field for IsNew. Equals, Save and SaveAs(bool) read it directly: a new task is
        /// never equal to another and always saves through the file dialog.
        /// </summary>
        private bool m_IsNew;
        /// <summary>
        /// Gets or sets whether the task is new.
        /// </summary>
        /// <value><c>true</c> if instance is new; otherwise, <c>false</c>.</value>
        public bool IsNew
		{
			get { return m_IsNew; }
			set
			{
				if (m_IsNew != value)
				{
					m_IsNew = value;
					RaisePropertyChanged("IsNew");
				}
			}
		}

		private StepViewModelBase m_ExecutingStep;
		/// <summary>
		/// Marks the step the interpreter is running. The step models' IsExecuting flags follow the
		/// value, so at most one step is flagged by this property.
		/// </summary>
		public StepViewModelBase ExecutingStep
		{
			get { return m_ExecutingStep; }
			set
			{
				if (m_ExecutingStep != value)
				{
					// The incoming step is flagged and the progress reset to 0 before the previous
					// step is unflagged.
					if (value != null)
					{
						StepExecutionProgress = 0;
						value.Model.IsExecuting = true;
					}

					StepViewModelBase steptToUnflag = m_ExecutingStep;
					m_ExecutingStep = value;

					if (steptToUnflag != null)
					{
						steptToUnflag.Model.IsExecuting = false;
						// The previous step's error mark is cleared only when moving to another
						// step. Setting null at the end of a run leaves an errored step marked.
						if (value != null)
							steptToUnflag.Model.IsErroredStep = false;
					}
				}

				// Notification is raised even when the value did not change, so bound views
				// refresh on every assignment.
				RaisePropertyChanged("ExecutingStep");
			}
		}

		/// <summary>
		/// Private accessor used by SaveContents and GetBreakPoints on this or another instance.
		/// </summary>
		UserTaskPreferences TaskMetaData { get { return m_TaskMetaData; } }

		private int m_StepExecutionProgress;
		public int StepExecutionProgress
		{
			get { return m_StepExecutionProgress; }
			set 
			{
				if (m_StepExecutionProgress != value)
				{
					m_StepExecutionProgress = value;
					RaisePropertyChanged("StepExecutionProgress");
				}
			}
		}

		FunctionViewModel m_CurrentFunction;
		/// <summary>
		/// The current function in the editor. Task variables live in only one function's
		/// VariableCollection at a time, and this setter moves them.
		/// </summary>
		public FunctionViewModel CurrentFunction
		{
			get { return m_CurrentFunction; }
			set
			{
				// A null value, or the value already current, is ignored and leaves the current
				// function in place.
				if (value != null && m_CurrentFunction != value)
				{
					if (m_CurrentFunction != null)
					{
						// clear expanded states so they dont carryover to new context
						List<CollectionItemViewModelBase> childVariables =
							m_CurrentFunction.VariableCollection.Items.Where(c => ((IVariableModel) c).Children.Count > 0).ToList();
						// All with an always-true predicate is used only to visit each item,
						// collapsing expanded variables so the tree opens collapsed when the
						// function is shown again.
						childVariables.All(c => { ((IVariableModel) c).IsExpanded = false; return true; });

						// remove function task variables from old function variable list
						m_CurrentFunction.VariableCollection.Items.RemoveRange(m_TaskVariableCollection.Items);
					}

					// add function task variables to new function variable list
					value.VariableCollection.Items.AddRange(m_TaskVariableCollection.Items);

					// Selecting an event leaves m_CurrentlySelectedFunction untouched, copies the
					// edit state from the old function, and switches the list filter only when
					// coming from a non-event.
					if (value.IsEvent)
					{
						value.IsEditing = m_CurrentFunction.IsEditing;

						if (m_CurrentFunction != null && !m_CurrentFunction.IsEvent)
							SetFunctionListFilter(value.IsEvent);

						m_CurrentlySelectedEvent = value;
					}
					else
					{
						if (m_CurrentFunction != null)
						{
							value.IsEditing = m_CurrentFunction.IsEditing;

							if (m_CurrentFunction.IsEditing)
							{
								// Leaving a function that was being edited deletes it if it has no
								// name and no steps. Otherwise it removes a selected parameter
								// that has an empty name, when the remove command allows it.
								if (string.IsNullOrEmpty(m_CurrentFunction.Name) &&
									m_CurrentFunction.Steps.Count < 1)
									RemoveFunction(m_CurrentFunction);
								else if (m_CurrentFunction.Parameters.RemoveItemCommand.CanExecute(null) &&
									string.IsNullOrEmpty(((FunctionParameterViewModel) m_CurrentFunction.Parameters.SelectedItem).Name))
									m_CurrentFunction.Parameters.RemoveItemCommand.Execute(null);
							}
							if (m_CurrentFunction.IsEvent)
								SetFunctionListFilter(value.IsEvent);
						}

						// Remembered so RemoveFunction and the line below can reach the function
						// that was current before this one.
						m_PreviouslySelectedFunction = m_CurrentFunction;
						m_CurrentlySelectedFunction = value;
					}
				
					m_CurrentFunction = value;

					RaiseSearchSelectionsChanged(SearchContext.Current_function);
					RaisePropertyChanged("CurrentFunction");

					// Switching between two ordinary functions takes the one just left out of edit
					// mode. Switching to an event keeps it.
					if (!m_CurrentFunction.IsEvent && m_PreviouslySelectedFunction != null)
						m_PreviouslySelectedFunction.IsEditing = false;

					// Re-sorts after the task variables were added, so they take their place in
					// the sort order.
					m_CurrentFunction.VariableCollection.ApplySortOrder();
				}
			}
		}

		/// <summary>
		/// The task-level variables, exposed so the Variables panel and FromTask can add to them.
		/// </summary>
		public TaskVariableCollectionViewModel TaskVariableCollection
		{
			get { return m_TaskVariableCollection; }
		}

		public AttachmentCollectionViewModel AttachmentCollection
		{
			get { return m_AttachmentCollection; }
		}

		public WatchCollectionViewModel WatchCollection
		{
			get { return m_WatchCollection; }
		}

		

		public ObservableCollection<FunctionViewModel> Functions
		{
			get { return m_Functions; }
		}

		/// <summary>
		/// Store of usable TypeDefinitions
		/// </summary>
		/// <value>The defined types.</value>
		public Dictionary<string, TypeDefinitionConstruct> DefinedTypes
		{
			get { return m_DefinedTypes; }
		}

		private int m_FunctionParamatersSelectedIndex;
		public int FunctionParamatersSelectedIndex
		{
			get{ return m_FunctionParamatersSelectedIndex; }
			set
			{
				if (m_FunctionParamatersSelectedIndex != value)
				{
					m_FunctionParamatersSelectedIndex = value;
					RaisePropertyChanged("FunctionParamatersSelectedIndex");
				}
			}
		}

		public ICollectionView FunctionSelectionView
		{
			// CollectionViewSource.GetDefaultView returns the same view object for the same
			// collection. The sort descriptions from the constructor and the filter from
			// SetFunctionListFilter therefore persist between calls.
			get { return CollectionViewSource.GetDefaultView(Functions);}
		}

		/// <summary>
		/// Gets or sets the task this instance was built from.
		/// </summary>
		public Task OriginalTask { get; set; }

		/// <summary>
		/// Gets or sets the task meta guid.
		/// </summary>
		public string MetaGuid { get; set; }
		#endregion properties

		#region Events

		/// <summary>
		/// Raised by SaveAs(Uri, bool) with the saved URI unless SkipRecentDocumentsUpdate is set.
		/// </summary>
		public delegate void AddToRecentDocumentsDelegate(Uri uri);
		public event AddToRecentDocumentsDelegate AddToRecentDocuments;
		protected void RaiseAddToRecentDocuments(Uri uri)
		{
			if (AddToRecentDocuments != null)
				AddToRecentDocuments(uri);
		}

		public delegate void SearchSelectionsChangedDelegate(SearchContext searchContext);
		public event SearchSelectionsChangedDelegate SearchSelectionsChanged;
		protected void RaiseSearchSelectionsChanged(SearchContext searchContext)
		{
			if (SearchSelectionsChanged != null)
				SearchSelectionsChanged(searchContext);
		}


		public delegate void UpdateMyActionPanelDelegate(string name, string tagName, string activityID);
		public event UpdateMyActionPanelDelegate UpdateMyActionPanel;
		protected void RaiseUpdateMyActionPanel(string name, string tagName, string activityID)
		{
			if (UpdateMyActionPanel != null)
				UpdateMyActionPanel(name, tagName, activityID);
		}

		/// <summary>
		/// Any change to the function list refreshes search results for the whole task.
		/// </summary>
		void Functions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaiseSearchSelectionsChanged(SearchContext.Current_task);
		}

		/// <summary>
		/// Only Add and Remove are mirrored into the current function. Other actions, such as
		/// Reset, reach only ResetTaskVariables, and nothing happens at all while no function is
		/// current.
		/// </summary>
		void TaskVariableCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (CurrentFunction != null)
			{
				if (e.Action == NotifyCollectionChangedAction.Add)
				{
					foreach (CollectionItemViewModelBase newItem in e.NewItems)
					{
						CurrentFunction.VariableCollection.Items.Add(newItem);
						CurrentFunction.UpdateVariablesOnTaskVariableChange((TaskVariableViewModel) newItem, true);
					}
				}
				else if (e.Action == NotifyCollectionChangedAction.Remove)
				{
					foreach (var oldItem in e.OldItems)
					{
						CurrentFunction.VariableCollection.Items.Remove((CollectionItemViewModelBase) oldItem);
						CurrentFunction.UpdateVariablesOnTaskVariableChange((TaskVariableViewModel) oldItem, false);
					}
				}
				// Runs after the mirroring, so inspect windows and the debug panel see the updated
				// list.
				ResetTaskVariables();				
			}
		}

		/// <summary>
		/// Raised for edits to existing task variables. It refreshes their display and marks the
		/// task dirty.
		/// </summary>
		void TaskVariableCollection_TaskVariablesChanged()
		{
			ResetTaskVariables();
			HasUnsavedChanges = true;
		}

		/// <summary>
		/// A task variable has no step (the step passed is null): its properties are the editor
		/// that a double-click opens, as the Variables panel opens it for a task variable.
		/// </summary>
		void TaskVariableCollection_ShowItemProperties(StepModelBase step)
		{
			// A task variable has no step, so the step argument is not used. The collection's
			// double-click command opens its properties.
			if (m_TaskVariableCollection.DoubleClickedItemCommand.CanExecute(null))
				m_TaskVariableCollection.DoubleClickedItemCommand.Execute(null);
		}

		/// <summary>
		/// A non-null parameter means the item was already added by the caller, so only the dirty
		/// flag is set. Null opens a file dialog and builds the attachment here.
		/// </summary>
		public void AddAttachment(object param)
		{
            if (param != null)
            {
                HasUnsavedChanges = true;
            }
            else
            {
				// A cancelled dialog gives null and nothing else happens.
				Uri selectedFile = OpenFileDialogHelper.GetUri(R.DialogGetAttachmentTitle, "*.*", R.DialogFilterAllFiles);

				if (selectedFile != null)
				{
					try
					{
						AttachmentViewModel newAttachment = AttachmentViewModel.FromUri(selectedFile);
						// The proposed name can be changed in the dialog that follows.
						newAttachment.Name = GetTempAttachmentName();

						if (CustomDialogHelper.InsertNewAttachment(newAttachment))
						{
							AttachmentCollection.Items.Add(newAttachment);
							// Scrolling and focus happen only when the attachments panel is open.
							if (App.Instance.MainWorkSpace.IsAttachmentsOpen)
							{
								AttachmentCollection.ScrollToItem(newAttachment);
								App.Instance.MainWorkSpace.IsAttachmentsSelected = true;
								AttachmentCollection.Focus();
							}
							HasUnsavedChanges = true;
						}
					}
					catch (FileNotFoundException)
					{
						// A missing file gets its own message. Any other failure while reading the
						// contents gets a general read-error message, and no attachment is added.
						MessageBoxHelper.ShowMessageBox(
							R.ErrorReadingAttachmentNoFile,
							R.CommonAddAttachment,
							MessageBoxHelperButton.OK,
							MessageBoxHelperImage.Exclamation);
					}
					catch (Exception)
					{
						// Throw this because it could not get the attachment contents
						MessageBoxHelper.ShowMessageBox(
							R.ErrorReadingAttachmentContents,
							R.CommonAddAttachment,
							MessageBoxHelperButton.OK,
							MessageBoxHelperImage.Exclamation);
					}
				}
			}
		}

		/// <summary>
		/// The name is the attachment-source header text plus one more than the largest numeric
		/// suffix in use. With "&lt;header&gt;1" and "&lt;header&gt;3" present it returns
		/// "&lt;header&gt;4", so gaps are not reused. With none present it returns
		/// "&lt;header&gt;1".
		/// </summary>
		string GetTempAttachmentName()
		{
			int highestChild = 1;
			string startString = R.HeaderAttachmentSource;

			foreach (AttachmentViewModel attachment in AttachmentCollection.Items)
			{
				// Names whose remainder is not an integer, such as "<header>X", are ignored.
				if (attachment.Name.StartsWith(startString))
				{
					int suffix;
					if (int.TryParse(attachment.Name.Substring(startString.Length), out suffix))
					{
						if (suffix >= highestChild)
							highestChild = suffix + 1;
					}
				}
			}

			return startString + highestChild;
		}

		void EditAttachment(CollectionItemViewModelBase item)
		{
			// The dialog edits a duplicate, so cancelling leaves the original untouched. On
			// confirm, name, description and source are copied back and the date is set to now.
			AttachmentViewModel originalAttachment = item as AttachmentViewModel;
			AttachmentViewModel duplicateAttachment = originalAttachment.Duplicate();

			if (CustomDialogHelper.InsertNewAttachment(duplicateAttachment))
			{
				originalAttachment.Name = duplicateAttachment.Name;
				originalAttachment.Description = duplicateAttachment.Description;
				originalAttachment.ChangeUri(duplicateAttachment.SourceUri);
				originalAttachment.Date = DateTimeOffset.Now;

				HasUnsavedChanges = true;
			}
		}

		/// <summary>
		/// Any exception from RemoveRange is swallowed. The dirty flag is then not set.
		/// </summary>
		void RemoveAttachments(List<CollectionItemViewModelBase> attachments)
		{
			try
			{
				AttachmentCollection.Items.RemoveRange(attachments);
				HasUnsavedChanges = true;
			}
			catch
			{ }
		}

		/// <summary>
		/// Writes the attachment's bytes to a chosen path, creating the directory first. A negative
		/// ContentSize writes an empty file. Write errors are rethrown to the caller.
		/// </summary>
		void SaveAttachment(CollectionItemViewModelBase item)
		{
			AttachmentViewModel attachment = (AttachmentViewModel)item;
			Uri outputFile = SaveFileDialogHelper.GetUri(R.DialogGetAttachmentTitle, attachment.FileName, "*.*", R.DialogFilterAllFiles);

			if (outputFile != null)
			{
				try
				{
                    //make sure directory exists
                    if (!Directory.Exists(Path.GetDirectoryName(outputFile.LocalPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(outputFile.LocalPath));
                    }

					// Only a ContentSize of zero or more writes Content. A negative size means no
					// content is used.
					if (attachment.ContentSize >= 0)
					{
						FileUtilities.WriteAllBytes(outputFile.LocalPath, attachment.Content);
					}
					else
					{
						FileUtilities.WriteAllBytes(outputFile.LocalPath, new byte[0]);
					}
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		void RemoveWatches(List<CollectionItemViewModelBase> watches)
		{
			try
			{
				WatchCollection.Items.RemoveRange(watches);
				HasUnsavedChanges = true;
			}
			catch
			{ }
		}

		/// <summary>
		/// The parameter's ToString text becomes the watch expression. A null parameter adds
		/// nothing.
		/// </summary>
		void AddWatch(object param)
		{
			if (param != null)
			{
				Watch newWatch = new Watch
				{
                    Expression = param.ToString()
				};

				WatchViewModel watch = WatchViewModel.FromWatch(newWatch);
				WatchCollection.Items.Add(watch);
				HasUnsavedChanges = true;
			}
		}
		#endregion Events

		#region Methods

		/// <summary>
		/// Creates a TaskViewModel instance from a Task.
		/// </summary>
		/// <returns></returns>
		public static TaskViewModel FromTask(Task task, UserTaskPreferences userTaskPreferences)
		{
			// Assigning TaskUri in the initializer goes through its setter, so Label is set from
			// the URI at once.
			TaskViewModel v = new TaskViewModel{ TaskUri = task.Uri };
            // A task with no functions counts as unbuilt. Open uses this to decide whether to save
            // a versioned copy.
            v.IsUnbuilt = task.Functions.Count == 0;
            v.MetaGuid = task.MetaGuid;
			// Watches come from the user's preference file, not from the task itself.
			foreach (var watch in userTaskPreferences.Watches)
			{
				v.WatchCollection.Items.Add(WatchViewModel.FromWatch(watch));
			}

			foreach (var attachment in task.Attachments)
			{
				v.AttachmentCollection.Items.Add(AttachmentViewModel.FromAttachment(attachment));
			}

			// Each addition fires TaskVariableCollection_CollectionChanged, which also copies the
			// variable into the current function, at this point the constructor's Main.
			foreach (var variable in task.Variables)
			{
				v.TaskVariableCollection.Items.Add(TaskVariableViewModel.FromVariable(variable));
			}

			// For each loaded function, a default function with the same name is replaced, and
			// breakpoints and bookmarks are attached from the preferences.
			foreach (var function in task.Functions)
			{
				bool mainFunctionFlag = false;

				// The name match ignores case, so a loaded "main" replaces the default "Main".
				// mainFunctionFlag tells FromFunction that a default was replaced.
				for (int i = 0; i < v.Functions.Count; i++)
				{
					if (string.Equals(v.Functions[i].Name, function.Name, StringComparison.InvariantCultureIgnoreCase))
					{
						v.Functions.Remove(v.Functions[i]);
						mainFunctionFlag = true;
						break;
					}
				}

				// load breakpoint states from local preferences files
				Breakpoint breakpoint = new Breakpoint();
				// There is no break here, so the last matching breakpoint entry wins. The bookmark
				// loop below stops at the first match. Both compare names case-sensitively and
				// fall back to an empty instance.
				foreach (var item in userTaskPreferences.Breakpoints)
				{
					if (item.FunctionName == function.Name)
					{
						breakpoint = item;
					}
				}

				// load bookmark states from local preferences files
				Bookmark bookmark = new Bookmark();
				foreach (var item in userTaskPreferences.Bookmarks)
				{
					if (item.FunctionName == function.Name)
					{
						bookmark = item;
						break;
					}
				}

				// The function is created with its breakpoint, bookmark and default flag, then
				// appended after the remaining defaults.
				FunctionViewModel funcVM = FunctionViewModel.FromFunction(v, bookmark, breakpoint, function, mainFunctionFlag);
				v.Functions.Add(funcVM);
				// Task variables are removed from each loaded function's list. The CurrentFunction
				// setter adds them back only to the function being shown.
				funcVM.VariableCollection.Items.RemoveRange(v.TaskVariableCollection.Items);
			}

			// Loading finishes clean, whatever the additions above did to the flag.
			v.HasUnsavedChanges = false;
			// Main is selected again among the loaded functions, because the constructor's Main
			// may have been removed above.
			v.SetDefaultFunctions();
			v.OriginalTask = task;
			return v;
		}

		/// <summary>
		/// Two nulls are equal and one null is unequal. Otherwise Uri.Equals decides.
		/// </summary>
		public static bool AreUrisEqual(Uri one, Uri two)
		{
			if (one == null || two == null)
				return one == two;

			return one.Equals(two);
		}

		/// <summary>
		/// Returns the number of steps changed, not the number of credentials replaced within them.
		/// </summary>
		public int ReplaceInappropriateCredentials()
		{
			return SanitizeTaskCredentials(true).Count;
		}

		/// <summary>
		/// Writes each record's sanitized markup into the step found by function name and step
		/// index. The count returned is the number of records.
		/// </summary>
		protected int ReplaceInappropriateCredentials(List<CredentialReplacement> credentialReplacements)
		{
			Int16 replacementCount = 0;
			foreach (var task in credentialReplacements)
			{
				var step = GetStep(task.FunctionName, task.StepIndex);
				step.AmlMarkup = task.SanitizedAML;
				replacementCount++;
			}
			return replacementCount;
		}

		/// <summary>
		/// Constructs a total replacement strategy record of what steps are going to be replaced if credentials do not match
		/// </summary>
		/// <param name="replaceInappropriateCredentials">If true, go ahead and replace any inappropriate credentials</param>
		/// <returns>details about which steps get changed</returns>
		private List<CredentialReplacement> SanitizeTaskCredentials(bool replaceInappropriateCredentials)
		{
			// Walks every step of every function. SanitizeText rewrites a copy of the markup by
			// ref and returns how many replacements it made, and each step with at least one gets
			// a record holding the before and after markup.
			var replacementColl = new List<CredentialReplacement>();
			string replacementAML;
			// The credential names the system parameters allow. SanitizeText compares the markup
			// against these.
			var listOfNames = App.Instance.MainWorkSpace.SystemParameters.GetAMLCredentialNames();
			foreach (var FunctionForReplacement in this.Functions)
			{
				foreach (var step in FunctionForReplacement.Steps)
				{
					replacementAML = step.AmlMarkup;
					var numberReplaced = CredentialConstruct.SanitizeText(ref replacementAML, listOfNames);
					if (numberReplaced > 0)
					{
						replacementColl.Add(new CredentialReplacement()
						{
							TaskName = this.Label,
							FunctionName = FunctionForReplacement.Name,
							StepIndex = step.StepIndex,
							ReplacementCount = (int)numberReplaced,
							OriginalAML = step.AmlMarkup,
							SanitizedAML = replacementAML
						});

						// With false this is a dry run: records are built but no step changes,
						// which lets SaveContents ask first.
						if (replaceInappropriateCredentials)
						{
							step.AmlMarkup = replacementAML;
						}
					}
				}
			}
			return replacementColl;
		}

		/// <summary>
		/// Checks credentials, converts to a Task, sets versioning, writes (encrypted if needed)
		/// and then saves user metadata. It returns false only when the credential dialog is
		/// cancelled.
		/// </summary>
		private bool SaveContents(TaskViewModel taskViewModel, Uri newUri, bool needsIdChange, 
			bool isTempRunTask, TaskExecutionContext taskExecutionContext = TaskExecutionContext.AllSteps)
		{
			// The dry run comes first, so a cancelled dialog leaves the steps exactly as they
			// were.
			var credentialReplacements = taskViewModel.SanitizeTaskCredentials(false);
			if (credentialReplacements.Any())
			{
				// Captured so a cancel can put the flag back as it was before the save attempt.
				bool currentTaskHasUnsavedChanges = HasUnsavedChanges;
				int totalReplacementCount = credentialReplacements.Count;
				// A full copy is taken before the list is trimmed for display, so OK still applies
				// every replacement.
				var allCredentialReplacements = new List<CredentialReplacement>(credentialReplacements);
				StringBuilder dialogMessage = new StringBuilder();
				dialogMessage.AppendLine(R.CredentialsRemovedFromSave);
				dialogMessage.AppendLine();
				// The dialog lists at most 15 steps. With 20 affected steps it lists the first 15
				// and adds a line that reports 20.
				if (totalReplacementCount > 15)
				{
					credentialReplacements.RemoveRange(15, credentialReplacements.Count - 15);
					dialogMessage.AppendLine(string.Format(R.CredentialsReplacementListTooLong, totalReplacementCount));
					dialogMessage.AppendLine();
				}
				dialogMessage.AppendLine(R.CredentialsRemovedFromSaveLine2);
				foreach (var replacement in credentialReplacements)
				{
					// StepIndex is zero-based, so one is added for display: index 0 shows as step
					// 1.
					dialogMessage.AppendLine(string.Format(R.CredentialReplacementList,
						replacement.FunctionName, (replacement.StepIndex + 1), replacement.ReplacementCount));
				}
				dialogMessage.AppendLine();
				dialogMessage.AppendLine(R.CredentialSaveWarning);

                MessageBoxHelperResult unauthorizedResult = MessageBoxHelper.ShowMessageBox(string.Format(dialogMessage.ToString()),
                    R.CredentialUnauthorizedCaption, MessageBoxHelperButton.OKCancel, MessageBoxHelperImage.Exclamation);

				// Cancel restores the dirty flag and sets hasInappropriateCredentials, which the
				// Save and SaveAs callers read to report failure.
				if (unauthorizedResult == MessageBoxHelperResult.Cancel)
				{
					HasUnsavedChanges = currentTaskHasUnsavedChanges;
					hasInappropriateCredentials = true;
					return false;
				}
				else
				{
					if (credentialReplacements.Count > 15)
					{
						credentialReplacements = credentialReplacements.Where(x => x.StepIndex <= 10).Select(x => x).ToList();
					}

					// Applies every replacement, not only the ones listed in the dialog.
					ReplaceInappropriateCredentials(allCredentialReplacements);
					hasInappropriateCredentials = false;
				}
			}

			// ToTask updates and returns OriginalTask itself, so the task written is the one this
			// view model keeps.
			Task task = taskViewModel.ToTask(needsIdChange, taskExecutionContext);

			// save the version
			bool currentVersionedState = task.IsVersioned;
			// A task is written as versioned only for the AppSuite.Orchestrator suite when Gtc is
			// present, this is not a temporary run copy, and the ID is kept. It must also already
			// be versioned or Gtc must be.
			task.IsVersioned = App.Instance.AppSuite == AppSuite.Orchestrator &&
							   !isTempRunTask &&
							   App.Instance.Gtc != null &&
							   !needsIdChange &&
						       (task.IsVersioned || App.Instance.Gtc.IsVersioned);

			using (ITaskWriter writer = TaskSerializer.DefaultWriter)
			{
				// Encryption uses the password captured when the task was opened.
				if (taskViewModel.IsEncrypted)
				{
					writer.EncryptAML(task, taskViewModel.EncryptionPassword);
				}
				writer.WriteAs(task, newUri);
			}

			// save task metadata
			if (!isTempRunTask)
			{
				taskViewModel.TaskMetaData.GetLatestChanges(taskViewModel);

				// The metadata file is chosen by Gtc's remote task ID first, then the managed task
				// ID, then the new URI. Open loads with the same keys.
				if (App.Instance.Gtc != null)
				{
					taskViewModel.TaskMetaData.Save(UserTaskPreferences.GetFilePath(App.Instance.Gtc.RemoteTaskID));
				}
				else
				{
					if (taskViewModel.OriginalTask.HasManagedTaskProperties)
					{
						taskViewModel.TaskMetaData.Save(
							UserTaskPreferences.GetFilePath(taskViewModel.OriginalTask.ManagedTaskProperties.ID));
					}
					else
					{
						taskViewModel.TaskMetaData.Save(UserTaskPreferences.GetFilePath(newUri));
					}
				}
			}

			return true;
		}

		/// <summary>
		/// The task's name as messages show it: the label without its ".aml" extension.
		/// </summary>
		internal string VMLabel
		{
			get { return GetTaskName(Label); }
		}

		/// <summary>
		/// Strips a trailing ".aml" from the label: "Report.aml" gives "Report", and "a.aml.aml"
		/// gives "a.aml". "Report.AML" is returned unchanged because the comparison is
		/// case-sensitive. Null or blank gives an empty string.
		/// </summary>
		internal static string GetTaskName(string label)
		{
			if (!string.IsNullOrWhiteSpace(label))
			{
				return label.EndsWith(".aml") ? label.Remove(label.LastIndexOf(".aml")) : label;
			}

			return string.Empty;
		}

		public Task ToTask(bool needsIdChange = false, 
			TaskExecutionContext taskExecutionContext = 
			TaskExecutionContext.AllSteps)
		{
			// The previous OriginalTask is reused, so its other properties, such as managed task
			// properties, carry over. Only attachments, functions, variables, MetaGuid and the
			// version are rebuilt, and the same instance is returned.
			if (OriginalTask == null)
			{
				OriginalTask = new Task{ Uri = m_TaskUri };
			}
            // The version is updated on every conversion, including temporary run copies.
            OriginalTask.UpdateVersion();
			OriginalTask.MetaGuid = MetaGuid;

			// clear and add attachments
			OriginalTask.Attachments.Clear();
			foreach (AttachmentViewModel a in m_AttachmentCollection.Items)
			{
				OriginalTask.Attachments.Add(a.ToAttachment());
			}

			// clear and add functions

			OriginalTask.Functions.Clear();

			var mainFunction = GetMainFunction();
			foreach (FunctionViewModel f in Functions)
			{
				// Only the current function is converted with the requested execution context.
				// Every other function always includes all steps.
				if (f == CurrentFunction)
				{
					OriginalTask.Functions.Add(f.ToFunction(OriginalTask, taskExecutionContext));
				}
				else
				{
					OriginalTask.Functions.Add(f.ToFunction(OriginalTask, TaskExecutionContext.AllSteps));
				}
			}

			//clear and add variables
			OriginalTask.Variables.Clear();
			foreach (TaskVariableViewModel tv in TaskVariableCollection.Items)
			{
				OriginalTask.Variables.Add(tv.TaskVariable);
			}

			// A copy saved under a new ID gets a fresh GUID in braces, as in "{guid}", and only if
			// the task has managed properties.
			if (needsIdChange && OriginalTask.HasManagedTaskProperties)
			{
				OriginalTask.ManagedTaskProperties.ID = string.Format("{{{0}}}", Guid.NewGuid());
			}

			return OriginalTask;
		}

		/// <summary>
		/// The metadata is refreshed from this view model first, so the list reflects the current
		/// breakpoint states.
		/// </summary>
		internal List<Breakpoint> GetBreakPoints()
		{
			TaskMetaData.GetLatestChanges(this);
			return TaskMetaData.Breakpoints;
		}

		/// <summary>
		/// If no function is named "Main", the selected function is null and the CurrentFunction
		/// assignment is ignored, leaving the current function unchanged. The list filter is still
		/// set to non-events.
		/// </summary>
		public void SetDefaultFunctions()
		{
			m_CurrentlySelectedFunction = GetMainFunction();
			m_CurrentlySelectedEvent = Functions.FirstOrDefault(f => f.IsEvent);
			CurrentFunction = m_CurrentlySelectedFunction;
			SetFunctionListFilter(false);
		}

		/// <summary>
		/// Sets the pause step.
		/// </summary>
		public void SetPauseStep()
		{
			// Requires ExecutingStep to be set. It marks that step's model as paused.
			m_ExecutingStep.Model.IsPausedStep = true;
		}

		#region add/remove/get
		/// <summary>
		/// Adds the function.
		/// </summary>
		/// <param name="functionName">Name of the function.</param>
		public void AddFunction(string functionName)
		{
			// A null name gets the next free generated name, such as the new-function text plus a
			// number.
			if (functionName == null)
				functionName = GetTempFunctionName();

			FunctionViewModel function = new FunctionViewModel(this, false){ Name = functionName };
			m_Functions.Add(function);

			// Making it current runs the CurrentFunction setter, which may delete the function
			// left behind if it was being edited with no name and no steps.
			CurrentFunction = function;
			CurrentFunction.IsEditing = true;

			HasUnsavedChanges = true;
		}

		/// <summary>
		/// Removes the function.
		/// </summary>
		/// <param name="function">The function.</param>
		public bool RemoveFunction(FunctionViewModel function)
		{
			// Null or read-only functions are refused and false is returned. Otherwise the
			// function is removed and true is returned, even if it was not in the list.
			if (function == null || function.IsReadOnly)
				return false;

			// Before removal a replacement is made current. It is the previously selected function
			// if that one is still listed.
			int index = m_Functions.IndexOf(function);
			if (index >= 0)
			{
				if (m_Functions.Count > 0)
				{
					if (m_PreviouslySelectedFunction == null ||
						m_Functions.IndexOf(m_PreviouslySelectedFunction) < 0)
					{
						// Otherwise the code walks backward from the removed index, wrapping to
						// the end, to the first non-event. For [Main, A, B], removing B at index 2
						// selects A, and removing Main at index 0 wraps to B.
						for (int i = 0; i < m_Functions.Count; i++)
						{
							index--;
							if (index< 0)
								index = m_Functions.Count - 1;

							if (!m_Functions[index].IsEvent)
								break;
						}
						m_PreviouslySelectedFunction = m_Functions[index];
					}
			
					// The replacement takes over the edit state of the removed function.
					m_PreviouslySelectedFunction.IsEditing = function.IsEditing;
					CurrentFunction = m_PreviouslySelectedFunction;
				}
				else
					CurrentFunction = null;
			}
			// remove types defined by function
			List<TypeDefinitionConstruct> definedTypes = m_DefinedTypes.Values.Where(tdc => (tdc.Function == function)).ToList();
			foreach (var tdc in definedTypes)
			{
				m_DefinedTypes.Remove(tdc.TypeName);
			}

			// Removal happens last, so the CurrentFunction setter ran while the function was still
			// in the list.
			m_Functions.Remove(function);
			HasUnsavedChanges = true;

			return true;
		}

		/// <summary>
		/// Same numbering as GetTempAttachmentName, using the new-function text. With functions
		/// ending in 1 and 2 it returns the text followed by 3.
		/// </summary>
		public string GetTempFunctionName()
		{
			int highestChild = 1;
			string startString = R.NewFunction;

			foreach (FunctionViewModel function in Functions)
			{
				if (function.Name.StartsWith(startString))
				{
					int suffix;
					if (int.TryParse(function.Name.Substring(startString.Length), out suffix))
					{
						if (suffix >= highestChild)
							highestChild = suffix + 1;
					}
				}
			}

			return startString + highestChild;
		}
		/// <summary>
		/// Gets the function with the specifed name
		/// </summary>
		/// <param name="name">The function name</param>
		/// <returns>The function</returns>
		public FunctionViewModel GetFunction(string name)
		{ 
			// Returns the first function whose name matches ignoring case, or null.
			foreach (FunctionViewModel function in Functions)
			{
				if (string.Equals(function.Name, name, StringComparison.InvariantCultureIgnoreCase))
				{
					return function;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the "Main" function.
		/// </summary>
		/// <returns>The 'Main' function</returns>
		public FunctionViewModel GetMainFunction()
		{
			return GetFunction("Main");
		}

		/// <summary>
		/// Gets a step from the task
		/// </summary>
		/// <param name="functionName">Name of the parent function.</param>
		/// <param name="stepIndex">Index of the step.</param>
		/// <returns></returns>
		public StepViewModelBase GetStep(string functionName, int stepIndex)
		{
			// Steps are matched on their model's StepIndex, not their position in the list. A
			// missing function or step gives null.
			FunctionViewModel function = GetFunction(functionName);
			if (function != null)
				return function.StepsList.FirstOrDefault(s => s.Model.StepIndex == stepIndex);
			return null;
		}
		#endregion add/remove/get

		/// <summary>
		/// Determines whether this instance can close.
		/// </summary>
		/// <returns><c>true</c> if this instance can close; otherwise, <c>false</c>.</returns>
		public bool CanClose()
		{   
			// ask to save if there are unsaved changes
			if (HasUnsavedChanges)
			{
				// Yes returns the result of Save. No discards the changes by clearing the dirty
				// flag and IsNew. Cancel keeps the task open.
				string message = string.Format(R.UnsavedChangesDialogMessageFormat, Label);
                MessageBoxHelperResult result = MessageBoxHelper.ShowMessageBox(message,
                    App.Instance.AppTitle, 
                    MessageBoxHelperButton.YesNoCancel, 
                    MessageBoxHelperImage.Question);

				// The message result is reset whatever button is chosen.
				communicationInfo = 0;
				if (result == MessageBoxHelperResult.Cancel)
				{
					return false;
				}
				else if (result == MessageBoxHelperResult.Yes)
				{
					return Save();
				}
				else
				{
					HasUnsavedChanges = false;
					IsNew = false;
				}
			}

			// otherwise, allow close
			return true;
		}

		/// <summary>
		/// Commits the edits for functions and function steps,
		/// and sets their IsEditing property to false.
		/// </summary>
		public void CommitEdits()
		{
			// Only the step models are taken out of edit mode. The functions' own IsEditing values
			// are left as they are.
			foreach (FunctionViewModel function in Functions)
			{
				foreach (IStepModel step in function.Steps)
				{
					step.IsEditing = false;
				}
			}
		}

		public void ResetWatches()
		{
			foreach (WatchViewModel watch in m_WatchCollection.Items)
			{
				watch.ResetValue();
			}
		}

		/// <summary>
		/// Before a run, the child items of the task variables and of every function's variables
		/// are cleared and the inspect windows are reset, so no values from the last run remain.
		/// </summary>
		private void ResetVariablesForRun()
		{
			TaskVariableCollection.ClearChildItems();
			
			Functions.All(f => { f.VariableCollection.ClearAllChildItems(); return true; });

			CustomDialogHelper.ResetInspectWindows(this);
		}

		/// <summary>
		/// clear child items on the variable collection level
		/// necessary when navigating between different function selections
		/// such variables that were updated are cleared of any updates when navigating away
		/// and clear when navigating back
		/// also, handles window updates
		/// </summary>
		private void ResetTaskVariables()
		{
			// Uses CurrentFunction without a null check, so it must only run while a function is
			// current.
			TaskVariableCollection.ClearChildItems();

			List<IVariableModel> unloadChildren = TaskVariableCollection.Items.OfType<IVariableModel>().ToList();
			foreach (var child in unloadChildren)
			{   
				CustomDialogHelper.ResetInspectWindows(this, child);
			}

			// Redraws the debug panel after the inspect windows were reset for each task variable.
			CurrentFunction.RefreshDebugPanelView();
		}

		#endregion Methods

		#region Task Execution Methods

		/// <summary>
		/// Writes the task to a folder under its label without the credential check or metadata
		/// that SaveContents adds. A relative URI always gets ".aml" appended, so a new task "x"
		/// becomes "x.aml".
		/// </summary>
		public Uri SaveAsTemporaryTask(string directory)
		{
			string label = Label;

			// Label "Untitled" on a new task gives "Untitled.aml". For an absolute URI, ".aml" is
			// appended only when the label lacks it.
			if (!TaskUri.IsAbsoluteUri || !label.EndsWith(".aml"))
			{
				label += ".aml";
			}

			Uri temporaryTaskName = new Uri(Path.Combine(directory, label));

			// The writer is disposed after writing, and encryption is applied first when the task
			// was opened encrypted.
			using (ITaskWriter writer = TaskSerializer.DefaultWriter)
			{
				Task task = ToTask();
				
				if (IsEncrypted)
				{
					writer.EncryptAML(task, EncryptionPassword);
				}
				writer.WriteAs(task, temporaryTaskName);
			}

			return temporaryTaskName;
		}

		/// <summary>
		/// Marshals the updates of the 'My Comands' panel.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="tagName"></param>
		/// <param name="activityID"></param>
		public void UpdateMyActionPanelEntries(string name, string tagName, string activityID)
		{
			// The preferences are saved right after listeners update, so the panel entries
			// persist.
			RaiseUpdateMyActionPanel(name, tagName, activityID);

			//save user preferences
			Preferences.Save();
		}

		/// <summary>
		/// Sets the function list filter for the combobox. Currently only has two states.
		/// </summary>
		/// <param name="isEvent"></param>
		private void SetFunctionListFilter(bool isEvent = false)
		{
			// Both filters act on the shared default view, so the combo box shows either only
			// events or only non-events.
			ICollectionView view = FunctionSelectionView;

			if (isEvent)
			{
				view.Filter = EventFilter;
			}
			else
			{
				view.Filter = FunctionFilter;
			}
		}

		/// <summary>
		/// Filters out functions that are events
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		private bool FunctionFilter(object item)
		{
			return !((FunctionViewModel) item).IsEvent;
		}

		/// <summary>
		/// Filters out all functions that are not events.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		private bool EventFilter(object item)
		{
			return ((FunctionViewModel) item).IsEvent;
		}

		void UpdateLabel()
		{
			if (m_TaskUri.IsAbsoluteUri)
			{
				Label = Uri.UnescapeDataString(m_TaskUri.Segments.LastOrDefault());
			}
			else
			{
				Label = m_TaskUri.OriginalString;
			}
		}

		public void Focus()
		{
			// Resetting to false first makes the setter raise a change even when the task already
			// had focus, so bound views react again.
			if (IsFocused)
			{
				IsFocused = false;
			}
			IsFocused = true;
		}

		/// <summary>
		/// Called from FunctionViewModel when the step selection changes
		/// </summary>
		public void FunctionStepSelectionModified()
		{
			// Lets search results follow the current step selection.
			RaiseSearchSelectionsChanged(SearchContext.Selected_steps);
		}
		#endregion

		#region IExecutionContext

		/// <summary>
		/// Order: claim the flag, commit step edits, save if preferred, clear output, reset
		/// variables, write a temporary copy, start the interpreter. Every failure releases the
		/// flag. On success it stays set until ClearExecutionFlagOnUI.
		/// </summary>
		internal bool InitializeRunInstance(TaskExecutionContext taskExecutionContext = TaskExecutionContext.AllSteps)
		{
			// A second request while running returns false without side effects.
			lock (m_ExecutionFlagLock)
			{
				if (IsExecuting)
				{
					Debug.WriteLine("! TaskModel: Already executing; ignoring request");
					return false;
				}
				else
				{
					IsExecuting = true;
				}
			}

			// A failing commit releases the flag before the exception moves on, so later runs are
			// not blocked.
			try
			{
				CommitEdits();
			}
			catch
			{
				SetTaskExecution(false);
				throw;
			}

			Debug.WriteLine("+ TaskModel: IExecutionContext listeners");
			try
			{
				// save task if necessary
				if (HasUnsavedChanges && Preferences.SaveTaskOnRun)
				{
					// A declined save aborts the run and releases the executing flag.
					if (!Save())
					{
						// Save returns false when the dialog or credential check is cancelled, and
						// the run stops here.
						SetTaskExecution(false);
						return false;
					}
				}

				// clear task output
				if (Preferences.ClearOutputOnRun)
				{
					App.Instance.MainWorkSpace.OutputLogEventCollection.Items.Clear();
				}

				// reset variables for run
				ResetVariablesForRun();

				// save a temp task file
				string tempName = Path.ChangeExtension(Path.GetTempFileName(), ".aml");
				// A temporary run copy still goes through the credential dialog, whose cancel ends
				// the run, but it skips versioning and the preferences file.
				if (SaveContents(this, new Uri(tempName), false, true, taskExecutionContext))
				{
					// begin executing the task
					App.Instance.ExecutionManager.InitializeTaskInterpreter(this, tempName, null);
					return true;
				}
				else
				{
					SetTaskExecution(false);
					return false;
				}
			}
			catch (Exception ex)
			{
				// Any exception clears the debug toolbar, shows the message and releases the flag.
				App.Instance.ExecutionManager.CleanupDebugToolbar();
				MessageBox.Show(ex.Message, R.DialogAMEngineExceptionTitle);
				SetTaskExecution(false);
                return false;
			}
			finally
			{
				Debug.WriteLine("- TaskModel: IExecutionContext listeners");
				// Runs on every path, including success, so no step is shown as executing when the
				// interpreter starts.
				ExecutingStep = null;
			}
		}

		private void SetTaskExecution(bool flag)
		{
			// Same lock as the check in InitializeRunInstance.
			lock (m_ExecutionFlagLock)
			{
				IsExecuting = flag;
			}
		}

		/// <summary>
		/// Sets the current function on UI if necessary.
		/// </summary>
		/// <param name="function">The function.</param>
		internal void SetCurrentFunctionOnUI(FunctionViewModel function)
		{
			// Like the other ...OnUI methods, the work goes through Invoke, so the setter's
			// collection changes run inside it.
			Invoke(() => { CurrentFunction = function; });
		}

		/// <summary>
		///  Supports the updation of the variable's children on UI
		/// </summary>
		/// <param name="updatedChildVariables"></param>
		internal void AddChildVariablesToVariableOnUI(Dictionary<IVariableModel, List<CollectionItemViewModelBase>> updatedChildVariables, bool isDynamicType = false)
		{
			// Replaces each variable's children with the new list. Dynamic types append to the
			// existing children instead.
			Invoke(() =>
			{
				foreach (IVariableModel variable in updatedChildVariables.Keys)
				{
					if (!isDynamicType)
					{
						variable.Children.Clear();
					}
					variable.Children.AddRange(updatedChildVariables[variable]);
				}
				// Uses CurrentFunction, which must be set while a run reports values.
				CurrentFunction.VariableCollection.AutoResizeColumnAtIndex(0);
			});
		}

		/// <summary>
		/// Updates the VariableCollection on UI for the variable passed along
		/// </summary>
		/// <param name="variable"></param>
		internal void AddChildVariablesToVariableCollectionOnUI(IVariableModel variable)
		{
			Invoke(() =>
			{
				CurrentFunction.VariableCollection.Items.AddRange(variable.Children);
			});
		}

		/// <summary>
		/// Adds a variable to task VariableCollection on the UI
		/// </summary>
		/// <param name="variable"></param>
		internal void AddVariableToVariableCollectionOnUI(CollectionItemViewModelBase variable)
		{
			Invoke(() =>
			{
				CurrentFunction.VariableCollection.Items.Add(variable);
			});
		}

		/// <summary>
		/// Clears the execution flag on UI if necessary.
		/// </summary>
		internal void ClearExecutionFlagOnUI()
		{
			// Not wrapped in Invoke. InvalidateRequerySuggested makes WPF re-query command
			// CanExecute, so run-related buttons refresh once the flag drops.
			ExecutingStep = null;
			SetTaskExecution(false);
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Sets the executing step on UI if necessary.
		/// </summary>
		/// <param name="functionName">The function name.</param>
		/// <param name="stepIndex">The step index.</param>
		internal void SetExecutingStepOnUI(string functionName, int stepIndex)
		{
            Invoke(() =>
			{
				// An unknown function or step gives null here, which clears the executing mark.
				ExecutingStep = GetStep(functionName, stepIndex);
				CurrentFunction.ScrollToStep(ExecutingStep);
			});
		}


		internal void SetErrorStepOnUI(string functionName, int stepIndex, string errorMessage)
		{
			Invoke(() =>
			{
				StepViewModelBase step = GetStep(functionName, stepIndex);
				// Errors for steps that cannot be found are dropped. Otherwise the message is
				// added and the function's error display refreshed.
				if (step != null)
				{
					step.Model.ValidationErrors.Add(new ValidationErrorViewModel { Message = errorMessage });
					step.Model.IsErroredStep = true;
					GetFunction(functionName).RefreshStepErrors();
				}
			});

		}
		#endregion IExecutionContext

		#region Commands
		
		private RelayCommand m_AddFunctionCommand;
		private RelayCommand m_RemoveFunctionCommand;
		private RelayCommand m_ToggleFunctionEditorCommand;
		private RelayCommand m_ChangeMainViewCommand;
		private RelayCommand m_ValidateFunctionNameCommand;

		public ICommand AddFunctionCommand
		{
			get
			{
				// Each command is created once on first access and then reused.
				if (m_AddFunctionCommand == null)
				{
					m_AddFunctionCommand = new RelayCommand((param) => this.AddFunctionCommandExecuted(param),
			                                                (param) => this.AddFunctionCommandCanExecute(param));
				}
				return m_AddFunctionCommand;
			}
		}

		private bool AddFunctionCommandCanExecute(object parameter)
		{
			return true;
		}

		private void AddFunctionCommandExecuted(object parameter)
		{
			// A new function is added only when the current one's name passes validation. A
			// failure leaves it in edit mode with the message shown.
			if (ValidateFunctionName(m_CurrentFunction))
				AddFunction(null);
		}

		public ICommand RemoveFunctionCommand
		{
			get
			{
				if (m_RemoveFunctionCommand == null)
				{
					m_RemoveFunctionCommand = new RelayCommand((param) => this.RemoveFunctionCommandExecuted(param),
						                                       (param) => this.RemoveFunctionCommandCanExecute(param));
				}
				return m_RemoveFunctionCommand;
			}
		}

		private bool RemoveFunctionCommandCanExecute(object parameter)
		{
			try
            {
                // Any exception while checking gives false.
                return m_CurrentFunction != null && !m_CurrentFunction.IsReadOnly && !m_CurrentFunction.IsNameInvalid;
			}
			catch { return false; }
		}

		private void RemoveFunctionCommandExecuted(object parameter)
		{
			// Asks for confirmation naming the current function. Only Yes removes it.
			if (MessageBoxHelper.ShowMessageBox(string.Format(R.DialogDeleteFunctionStringFormat, m_CurrentFunction.Name),
				R.DialogDeleteFunctionTitle, MessageBoxHelperButton.YesNo, MessageBoxHelperImage.Question) ==
				MessageBoxHelperResult.Yes)
				RemoveFunction(m_CurrentFunction);
		}

		public ICommand ToggleFunctionEditorCommand
		{
			get
			{
				if (m_ToggleFunctionEditorCommand == null)
				{
					m_ToggleFunctionEditorCommand = new RelayCommand((param) => this.ToggleFunctionEditorCommandExecuted(param),
						                                             (param) => this.ToggleFunctionEditorCommandCanExecute(param));

				}
				return m_ToggleFunctionEditorCommand;
			}
		}

		private bool ToggleFunctionEditorCommandCanExecute(object parameter)
		{
			return true;
		}

		private void ToggleFunctionEditorCommandExecuted(object parameter)
		{
			// Edit mode is toggled only for a valid name, so an invalid name cannot be left by
			// toggling.
			if (ValidateFunctionName(CurrentFunction))
				CurrentFunction.IsEditing = !CurrentFunction.IsEditing;
		}

		private bool ValidateFunctionName(FunctionViewModel function)
		{
			// Three checks run in order: blank names, names that are not valid variable names, and
			// duplicates that ignore case. "main" fails the third when "Main" exists.
			if (string.IsNullOrWhiteSpace(function.Name))
			{
				function.IsNameInvalid = true;
				function.ValidationErrorMessage = R.ValidationProvideNonEmptyName;
				function.IsEditing = true;
				RaisePropertyChanged("CurrentFunction");

				return false;
			}
			else if (!StringManager.IsValidVariableName(function.Name, false))
			{
				// Every failure marks the name invalid, sets the message, forces edit mode and
				// re-raises CurrentFunction so bindings show the error.
				function.IsNameInvalid = true;
				function.ValidationErrorMessage = R.ValidationProvideValidName;
				function.IsEditing = true;
				RaisePropertyChanged("CurrentFunction");
				return false;
			}
			else
			{
				// The function itself is skipped so it is not counted as its own duplicate.
				foreach (FunctionViewModel fvm in Functions)
				{
					if (fvm != function && function.Name.Equals(fvm.Name, StringComparison.InvariantCultureIgnoreCase))
					{
						function.IsNameInvalid = true;
						function.ValidationErrorMessage = R.ValidationExistingName;
						function.IsEditing = true;
						RaisePropertyChanged("CurrentFunction");
						return false;
					}
				}
			}

			function.IsNameInvalid = false;
			return true;
		}

		public ICommand ChangeMainViewCommand
		{
			get
			{
				if (m_ChangeMainViewCommand == null)
				{
					m_ChangeMainViewCommand = new RelayCommand((param) => this.ChangeMainViewCommandExecuted(param));
				}
				return m_ChangeMainViewCommand;
			}
		}

		private void ChangeMainViewCommandExecuted(object parameter)
		{
			// Validation runs only when the function panel is shown and the current function is
			// being edited. Otherwise the view changes at once.
			if ((m_SelectedPanel != 0 || !m_CurrentFunction.IsEditing) || ValidateFunctionName(m_CurrentFunction))
			{
				string param = parameter.ToString();
				switch (param)
				{
					case "Functions":
					// An unknown parameter falls to the Functions case: the last non-event
					// function on panel 0.
					default:
						CurrentFunction = m_CurrentlySelectedFunction;
						SelectedPanel = 0;
						break;
					case "Variables":
						SelectedPanel = 1;
						break;
					case "Events":
						CurrentFunction = m_CurrentlySelectedEvent;
						SelectedPanel = 0;
						break;
				}
			}
		}

		public ICommand ValidateFunctionNameCommand
		{
			get
			{
				if (m_ValidateFunctionNameCommand == null)
				{
					m_ValidateFunctionNameCommand = new RelayCommand((param) => this.ValidateFunctionNameCommandExecuted(param));
				}
				return m_ValidateFunctionNameCommand;
			}
		}

		private void ValidateFunctionNameCommandExecuted(object parameter)
		{
			ValidateFunctionName(m_CurrentFunction);
		}
		#endregion

		#region Save/Load

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			TaskViewModel tvm = obj as TaskViewModel;
			if (tvm == null)
				return false;

			// A new task is never equal to anything, not even itself. Saved tasks are equal when
			// their URIs are.
			if (m_IsNew || tvm.IsNew)
				return false;

			return AreUrisEqual(tvm.m_TaskUri, m_TaskUri); 
		}

		public static TaskViewModel Open(Uri uri)
		{
			// Set only on a wrong password when Gtc's task label matches the task name. It closes
			// the main window after the message.
			var isSameTaskAsDesignerModeTask = false;

			Task task = new Task { Uri = uri };
			UserTaskPreferences taskMetaData = new UserTaskPreferences();
			TaskViewModel taskViewModel = null;
			bool cancelOpen = true;
			string title = R.ErrorTaskConversionTitle;
			string message = "Conversion of task file failed";
			string temporaryTaskPath = null;
			bool isChecksumEqual = false;

			try
			{
				if (!File.Exists(uri.LocalPath))
				{
					throw new FileNotFoundException();
				}

				// Without Gtc the file is passed to the upgrade step. With Gtc it is read directly
				// and may ask for a password.
				if (App.Instance.Gtc == null)
				{
					// startup mode!
					// Executed in startup mode... try to convert or just deserialize
					string randomFile = Path.GetTempFileName();
					// GetTempFileName creates a file. The upgrade target path only swaps its
					// extension, and the created file is deleted.
					temporaryTaskPath = Path.ChangeExtension(randomFile, "aml");
					FileUtilities.Delete(randomFile);

					// Only Converted builds a view model. Cancelled clears cancelOpen and returns
					// null silently. FileNotFound is rethrown, and every other result shows the
					// dialog.
					var convertResult = App.Instance.GetUpgradeResultFor(uri.LocalPath, temporaryTaskPath);
					switch (convertResult)
					{
						case AML3ConversionResult.Converted:
							// incorporated opening of "AML3" task if detected
							var originalTaskHash = new byte[0];
							// MD5 hashes of the original and upgraded files are compared.
							// Identical bytes mean nothing was converted, so IsConverted stays
							// false.
							using (var md5 = System.Security.Cryptography.MD5.Create())
							{
								using (var stream = FileUtilities.OpenRead(uri.LocalPath))
								{
									originalTaskHash = md5.ComputeHash(stream);
								}
								using (var stream = FileUtilities.OpenRead(temporaryTaskPath))
								{
									isChecksumEqual = md5.ComputeHash(stream).SequenceEqual(originalTaskHash);
								}
							}

							Boolean isTaskEncrypted = false;
							using (ITaskReader reader = TaskSerializer.DefaultReader)
							{
								// The temporary copy is decrypted with the last password the
								// import utility used.
								task = reader.Read(new Uri(temporaryTaskPath), App.Instance, false);

								isTaskEncrypted = task.AMLIsEncrypted;
								if (task.AMLIsEncrypted)
								{
									reader.DecryptAML(task, App.Instance.GetImportUtilLastPassword(),
													  App.Instance);
								}
							}

							//cleanup
							FileInfo fileInfo = new FileInfo(temporaryTaskPath);
							// The read-only flag is cleared so the delete succeeds. The task's Uri
							// is then pointed back at the original file.
							fileInfo.IsReadOnly = false;
							fileInfo.Delete();
                            task.Uri = uri;

                            // set task id so we can read the correct task meta data
                            if (task.HasManagedTaskProperties)
                            {
                                // Metadata is keyed by managed task ID when present, otherwise by
                                // URI, matching the keys SaveContents writes.
                                taskMetaData.LoadFile(UserTaskPreferences.GetFilePath(task.ManagedTaskProperties.ID));
                            }
                            else
                            {
                                taskMetaData.LoadFile(UserTaskPreferences.GetFilePath(uri));
                            }
                            
                            //set this after the task is loaded, or it will be reset to null
                            try
							{
                                taskViewModel = TaskViewModel.FromTask(task, taskMetaData);
								// A differing upgrade marks the task converted, which also marks
								// it unsaved and makes Save ask before overwriting.
								taskViewModel.IsConverted = !isChecksumEqual;
								taskViewModel.IsEncrypted = isTaskEncrypted;
								taskViewModel.EncryptionPassword = App.Instance.GetImportUtilLastPassword();
								taskViewModel.IsNew = false;
								cancelOpen = false;
							}
							catch (Exception)
							{
								cancelOpen = true;
								title = R.ErrorTaskOpenTitle;
								message = "Task document did not parse correctly.";
							}
							break;
						case AML3ConversionResult.AlreadyAML4:
							break;
						case AML3ConversionResult.FileNotFound:
							throw new FileNotFoundException();
						case AML3ConversionResult.BadPassword:
							message = R.CommonIncorrectPasswordMessage;
							break;
						// Cancelling the upgrade opens nothing and shows no message.
						case AML3ConversionResult.Cancelled:
							cancelOpen = false;
							break;
						case AML3ConversionResult.BadFormat:
							message = "Not a valid task file.";
							break;
						case AML3ConversionResult.UnknownFormat:
							break;
						case AML3ConversionResult.UnsupportedVersion:
							break;
						case AML3ConversionResult.BadAccess:
							break;
						default:
							break;
					}
				}
				else
				{
					// With Gtc the task is read in place. An encrypted task asks for a password,
					// and a cancelled prompt opens nothing.
					bool passwordCancelled = false;
					bool isTaskEncrypted = false;
					string taskOpenPassword = null;

					using (ITaskReader reader = TaskSerializer.DefaultReader)
					{
						task = reader.Read(uri, App.Instance, false);

						// check if task needs a password
						isTaskEncrypted = task.AMLIsEncrypted;
						if (task.AMLIsEncrypted)
						{
							taskOpenPassword = CustomDialogHelper.GetEncryptedTaskPassword();
							if (taskOpenPassword != null)
							{
								reader.DecryptAML(task, taskOpenPassword, App.Instance);
							}
							else
							{
								passwordCancelled = true;
								cancelOpen = false;
							}
						}
					}

					if (passwordCancelled)
					{
						// After a cancelled password, the main window closes when Gtc is
						// versioned, the task has steps and it is not versioned yet.
						if (App.Instance.Gtc.IsVersioned &&
						    task.Functions.Any(f => f.Steps.Count > 0) &&
						    !task.IsVersioned)
						{
							App.Instance.MainWindow.Close();
						}
					}
					else
					{
						// set task id so we can read the correct task meta data
						if (App.Instance.Gtc.TaskUri == uri)
						{
							// The task Gtc names uses Gtc's remote ID for its metadata. Others use
							// the URI.
							taskMetaData.LoadFile(UserTaskPreferences.GetFilePath(App.Instance.Gtc.RemoteTaskID));
						}
						else
						{
							taskMetaData.LoadFile(UserTaskPreferences.GetFilePath(uri));
						}

						try
						{
							taskViewModel = FromTask(task, taskMetaData);
							taskViewModel.IsEncrypted = isTaskEncrypted;
							taskViewModel.EncryptionPassword = taskOpenPassword;
							taskViewModel.IsNew = false;
							taskViewModel.SkipRecentDocumentsUpdate = true;
							cancelOpen = false;

							// A built, unversioned task opened under versioned Gtc is saved right
							// away, then marked unbuilt again.
							if (App.Instance.Gtc.IsVersioned && !taskViewModel.IsUnbuilt && !taskViewModel.OriginalTask.IsVersioned)
							{
								taskViewModel.Save();

								// if no irregularities, proceed as normal
								taskViewModel.IsUnbuilt = true;
							}
						}
						catch
						{
							cancelOpen = true;
							title = R.ErrorTaskOpenTitle;
							message = R.ErrorTaskConversionMessage;
						}
					}
				}
			}
			catch (TaskSerializerBadPasswordException)
			{
				// A wrong password shows the password message. If this is Gtc's own task, by
				// label, the window closes after it.
				message = R.CommonIncorrectPasswordMessage;
				isSameTaskAsDesignerModeTask = App.Instance.Gtc != null &&
				                               App.Instance.Gtc.TaskLabel.Equals(task.Name,
				                                                                 StringComparison.
					                                                               InvariantCultureIgnoreCase);
			}
			catch (FileNotFoundException)
			{
				// A missing file goes to the caller without a dialog. The finally block still
				// clears the busy state.
				throw;
			}
			catch (Exception)
			{   
				title = R.ErrorTaskOpenTitle;
			}
			finally
			{
				// Runs on every path, so the busy state ends even when an exception leaves the
				// method.
				App.Instance.ToggleBusyState(false);
			}

			// show dialog if it didnt open
			if (cancelOpen)
			{
				// Shown for every open that failed without the user cancelling.
				MessageBoxHelper.ShowMessageBox(message, title, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
				if (isSameTaskAsDesignerModeTask)
				{
					App.Instance.MainWindow.Close();
				}
			}

			if (taskViewModel != null)
			{
				// Credentials are sanitized on load with the changes written into the steps, so an
				// affected task opens already marked unsaved.
				List<CredentialReplacement> credentialReplacements = taskViewModel.SanitizeTaskCredentials(true);
				int totalReplacementCount = credentialReplacements.Count;
				// As in SaveContents, at most 15 steps are listed. totalReplacementCount keeps the
				// full count for the notice.
				if (totalReplacementCount > 15)
				{
					credentialReplacements.RemoveRange(15, totalReplacementCount - 15);
				}
				if (credentialReplacements.Count > 0)
				{
					taskViewModel.HasUnsavedChanges = true;
					// The notice runs on a background task, so Open returns the view model without
					// waiting for the message box.
					System.Threading.Tasks.Task.Factory.StartNew(() =>
						{
							StringBuilder dialogMessage = new StringBuilder();
							dialogMessage.AppendLine(R.CredentialsRemovedonLoad);
							dialogMessage.AppendLine();
							if (totalReplacementCount > 15)
							{
								dialogMessage.AppendLine(string.Format(R.CredentialsReplacementListTooLong, totalReplacementCount));
								dialogMessage.AppendLine();
							}
							dialogMessage.AppendLine(R.CredentialsRemovedOnLoad2);
							foreach (var replacement in credentialReplacements)
							{
								dialogMessage.AppendLine(string.Format(R.CredentialReplacementList,
																	   replacement.FunctionName, (replacement.StepIndex + 1),
																	   replacement.ReplacementCount));
							}
							dialogMessage.AppendLine();
							dialogMessage.AppendLine(R.CredentialsOverwriteWarning);
							MessageBoxHelper.ShowMessageBox(dialogMessage.ToString(),
															R.CredentialUnauthorizedCaption, MessageBoxHelperButton.OK,
															MessageBoxHelperImage.Exclamation);
						});
				}
			}

			return taskViewModel;
		}


		/// <summary>
		/// Saves this instance using the Save As dialog.
		/// </summary>
		public void SaveAsDocument()
		{
			// Saves under a new ID, suggesting the label as the file name. TaskUri, flags and
			// recent documents are not updated here.
			Uri selectedFile = SaveFileDialogHelper.GetUri(R.SaveTaskDialogTitle, m_Label, ".aml", R.TaskDialogFormat);
			
			// save contents
			if (selectedFile != null)
			{
				SaveContents(this, selectedFile, true, false);
			}
		}

		public void SaveAs(Uri uri, bool needsIdChange)
		{
			// Nothing is written while a cancelled credential check is pending. The dirty flag
			// clears only after a write.
			if (!hasInappropriateCredentials && SaveContents(this, uri, needsIdChange, false))
				HasUnsavedChanges = false;

			// TaskUri, IsNew and IsConverted are updated whether or not the write above ran.
			TaskUri = uri;
            IsNew = false;
            IsConverted = false;
			communicationInfo = 0;

			// The usual path adds the URI to recent documents. With SkipRecentDocumentsUpdate set,
			// a message may be sent to the AMTAHandle window instead.
			if (!SkipRecentDocumentsUpdate)
			{
				if (!hasInappropriateCredentials)
					HasUnsavedChanges = false;
				TaskUri = uri;
				IsNew = false;
				IsConverted = false;
				if (!SkipRecentDocumentsUpdate)
				{
					RaiseAddToRecentDocuments(TaskUri);
				}
			}
			else
			{
				var handle = App.Instance.Gtc.AMTAHandle;
				if (App.Instance.Gtc.AMTAHandle != IntPtr.Zero &&
					App.Instance.Gtc.TaskUri == uri)
				{
					var instanceID = App.Instance.Gtc.InstanceID;
					// GlobalAddAtom registers the instance ID string. The atom goes in wParam and
					// the string length in lParam.
					var atomID = PInvokeMethods.GlobalAddAtom(instanceID);
					IntPtr wParam = (IntPtr)atomID;
					IntPtr lParam = (IntPtr)instanceID.Length;
					var saveSynchRes =
						(PInvokeMethods.SendMessage(App.Instance.Gtc.AMTAHandle,
							1329u,
							wParam, lParam));
					// A result of 1 makes IsConnectionLost true.
					communicationInfo = saveSynchRes.ToInt32();
				}
			}
		}

		/// <summary>
		/// Saves the task with a new file name
		/// </summary>
		public bool SaveAs(bool savingBeforeClose = false)
		{
			// A new task suggests its label. A saved one suggests its current local path.
			string saveFilePath = m_IsNew ? m_Label : m_TaskUri.LocalPath;
			Uri selectedFile = SaveFileDialogHelper.GetUri(R.SaveTaskDialogTitle, saveFilePath, ".aml", R.TaskDialogFormat);

			// save contents
			if (selectedFile != null && !hasInappropriateCredentials)
			{
				// Returns false if the dialog is cancelled, a credential cancel was pending,
				// SaveAs throws, or the credential check is cancelled now.
				try
				{
					SaveAs(selectedFile, true);
					// A cancel inside this save is consumed and cleared, so the next save asks
					// again.
					if (hasInappropriateCredentials)
					{
						hasInappropriateCredentials = false;
						return false;
					}
					return true;
				}
				catch
				{
					return false;
				}
			}
			else
				return false;
		}

		/// <summary>
		/// Saves the task with the current file name
		/// </summary>
		public bool Save()
		{
			//  For all new tasks, the file name needs to be requested first before saving
			if (m_IsNew)
			{
				// New tasks have no path yet, so they always go through the dialog.
				return SaveAs();
			}
			else
			{
				try
				{
					bool writeToFile = true;

					// A converted task asks before overwriting. Closing the dialog counts as No.
					if (IsConverted)
					{
						bool? dialogResult = CustomDialogHelper.OverwriteTaskFile(this);
						if (dialogResult.HasValue)
						{
							writeToFile = dialogResult.Value;
						}
						else
						{
							// Dialog was canceled
							writeToFile = false;
						}
					}

					if (writeToFile)
					{
						// An existing task keeps its ID when saved in place.
						SaveAs(m_TaskUri, false);
						if (hasInappropriateCredentials)
						{
							writeToFile = false;
							hasInappropriateCredentials = false;
						}
					}

					return writeToFile;
				}
				catch (DirectoryNotFoundException)
				{
					// A missing folder falls back to the Save As dialog.
					return SaveAs(false);
				}
				catch (Exception ex)
				{
					// Any other error is shown and the save reports false.
					MessageBoxHelper.ShowMessageBox(ex.Message, App.Instance.AppTitle, MessageBoxHelperButton.OK);
				}
				return false;
			}
		}

		/// <summary>
		/// Creates an automatic backup of the task file being auto-converted from AML3 to AML4
		/// Ensures that no two backup tasks have matching names by adding a number at the end of the filename to diferentiate them
		/// </summary>
		internal void CreateAutoBackup()
		{
			// Moves the task file aside as a backup instead of copying it.
			String auto_number = String.Empty;
			int current_number = 0;
			String save_path = Path.GetDirectoryName(this.TaskUri.OriginalString);
			String save_file_name = Path.GetFileNameWithoutExtension(this.TaskUri.OriginalString);
			String save_file_extension = Path.GetExtension(this.TaskUri.OriginalString);

			// The first free name wins: "Report.aml" becomes "Report.backup.aml", then
			// "Report.backup1.aml", "Report.backup2.aml" and so on.
			while(File.Exists(Path.Combine(save_path, save_file_name + ".backup" + auto_number + save_file_extension)))
			{
				current_number += 1;
				auto_number = current_number.ToString();
			}

			String fileToMove = Path.Combine(save_path, save_file_name + ".backup" + auto_number + save_file_extension);

			// The task's own path no longer holds a file after the move.
			File.Move(this.TaskUri.OriginalString, fileToMove);
		}
		#endregion

		#region IDisposable

		/// <summary>
		/// Disposes the interpreter, unhooks every handler the constructor attached, disposes each
		/// function and then the base class.
		/// </summary>
		public override void Dispose()
		{
			// clear run instance
			App.Instance.ExecutionManager.DisposeTaskInterpreter();

			//reset current function
			CurrentFunction = null;
			// The command bindings are cleared before the handlers are detached.
			CommandBindings.Clear();

			// Shutdown events
			Functions.CollectionChanged -= Functions_CollectionChanged;

			// These detach exactly the task-variable, attachment and watch handlers the
			// constructor attached.
			m_TaskVariableCollection.TaskVariablesChanged -= TaskVariableCollection_TaskVariablesChanged;
			m_TaskVariableCollection.Items.CollectionChanged -= TaskVariableCollection_CollectionChanged;
			m_TaskVariableCollection.ShowItemProperties -= TaskVariableCollection_ShowItemProperties;

			m_AttachmentCollection.AddItem -= AddAttachment;
			m_AttachmentCollection.JumpToItem -= EditAttachment;
			m_AttachmentCollection.RemoveItems -= RemoveAttachments;
			m_AttachmentCollection.SaveAsItem -= SaveAttachment;

			m_WatchCollection.AddItem -= AddWatch;
			m_WatchCollection.RemoveItems -= RemoveWatches;

			// dispose functions
			foreach (FunctionViewModel function in Functions)
			{
				// Each function is disposed before the base class.
				function.Dispose();
			}
			// dispose base class
			base.Dispose();
		}

		#endregion

		#region utility class to pretty print credential replacements

		/// <summary>
		/// One record per sanitized step. StepIndex is zero-based, and dialogs show it plus one.
		/// ReplacementCount is the number of replacements in that step, and OriginalAML and
		/// SanitizedAML hold the markup before and after.
		/// </summary>
		protected class CredentialReplacement
		{
			public string TaskName { get; set; }
			public string FunctionName { get; set; }
			public int StepIndex { get; set; }
			public int ReplacementCount { get; set; }
			public string OriginalAML { get; set; }
			public string SanitizedAML { get; set; }
		}

		#endregion

	}
}
