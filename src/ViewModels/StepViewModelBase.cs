using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using AutoMate.Tasks.Constructs;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.Constructs;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// A base class used by View to render different types of StepModels.
    /// </summary>
    public abstract class StepViewModelBase : ViewModelBase, IConvertibleToStepModel
    {
        #region Members
        private bool m_IsExpandedSize = false;
        private bool m_IsRepelledFromBottom = false;
        private bool m_IsRepelledFromTop = false;
        private bool m_IsFindSelected = false;
        private bool m_IsAMLEditing = false;

        private RelayCommand m_DoubleClickedCommand;
        private RelayCommand m_EndEditCommand;
        private RelayCommand m_ToggleBreakpointCommand;
        #endregion

        #region Constructors
        protected StepViewModelBase(FunctionViewModel function, StepModelBase model)
        {
            Function = function;
            Model = model;
            // Forwards the model's notifications. Dispose removes this handler so the model no
            // longer holds this view model.
            Model.PropertyChanged += ResourcePropertyChanged;
        }

        #endregion

        #region Properties

        protected FunctionViewModel Function { get; set; }
        public StepModelBase Model { get; private set; }
        public StepType StepType { get { return Model.StepType; } }

        /// <summary>
        /// Gets whether this step has any parent ActivityBlock that is selected.
        /// </summary>
        public bool IsAnyAncestorSelected
        {
            get
            {
                bool isAnyAncestorSelected = false;
                if (Model.ParentStep != null)
                {
                    IStepBlockModel parentModel = Model.ParentStep;

                    // The walk climbs ParentStep links until it reaches the FunctionViewModel at
                    // the root. Every parent below the root must be a StepModelBase, or the cast
                    // throws.
                    while (!(parentModel is FunctionViewModel))
                    {
                        StepModelBase parentStepModel = (StepModelBase)parentModel;
                        isAnyAncestorSelected = parentStepModel.IsSelected;
                        if (isAnyAncestorSelected)
                            break;

                        parentModel = parentStepModel.ParentStep;
                    }
                }
                return isAnyAncestorSelected;
            }
        }

        /// <summary>
        /// Gets whether this step has any parent ActivityBlock that is collapsed.
        /// </summary>
        public bool IsAnyAncestorCollapsed
        {
            get
            {
                bool isAnyAncestorCollapsed = false;
                if (Model.ParentStep != null)
                {
                    IStepBlockModel parentBlockModel = Model.ParentStep;

                    // This stops at the first collapsed block. A step with no parent, or only the
                    // function as its parent, returns false.
                    while (!(parentBlockModel is FunctionViewModel))
                    {
                        isAnyAncestorCollapsed = !parentBlockModel.IsExpanded;
                        if (isAnyAncestorCollapsed)
                            break;

                        parentBlockModel = ((StepModelBase)parentBlockModel).ParentStep;
                    }
                }
                return isAnyAncestorCollapsed;
            }
        }

        /// <summary>
        /// Gets whether this StepModel was newly added to the Workspace.
        /// </summary>
        public bool IsNew
        {
            get { return Model.IsNew; }
        }

        /// <summary>
        /// Gets whether this StepModel is currently waiting for User Input.
        /// </summary>
        public bool IsEditing
        {
            get { return Model.IsEditing; }
        }

        /// <summary>
        /// Gets whether this StepModel is on the ClipBoard.
        /// </summary>
        public bool IsOnClipBoard
        {
            get { return Model.IsOnClipBoard; }
        }

        /// <summary>
        /// Gets the number indentations added by parent blocks (non-expanded).
        /// </summary>
        /// <remarks>If a parent ActivityBlock exists, then this MUST equal its AddedIdentation value</remarks>
        public List<int> Indentations
        {
            get { return Model.ParentAddedIndentations; }
        }

        /// <summary>
        /// Gets or sets whether this StepModel is currently selected.
        /// </summary>
        public bool IsSelected
        {
            get { return Model.IsSelected; }
            set { Model.IsSelected = value; }
        }

        /// <summary>
        /// Gets or sets the additional number of indentations to apply to this StepModel. This property is used solely by an ActivityBlock
        /// and is only applicable when the ActivityBlock is non-expanded.
        /// </summary>
        public int AddedIndentation
        {
            get { return Model.AddedIndentation; }
            set
            {
                if (Model.AddedIndentation != value)
                {
                    Model.SendPropertyEdited(Function, "AddedIndentation", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether a breakpoint is set on this StepModel.
        /// </summary>
        public bool IsBreakpointSet
        {
            get { return Model.IsBreakpointSet; }
            // Toggling a breakpoint marks the task as having unsaved changes. A bookmark, set
            // below, does not.
            set
            {
                Model.IsBreakpointSet = value;
                Function.Task.HasUnsavedChanges = true;
            }
        }

        /// <summary>
        /// Gets or sets whether a bookmark is set on this StepModel.
        /// </summary>
        public bool IsBookmarkSet
        {
            get { return Model.IsBookmarkSet; }
            set { Model.IsBookmarkSet = value; }
        }

        /// <summary>
        /// Gets or sets whether this step is disabled for execution by the interpreter.
        /// </summary>
        public virtual bool IsDisabled
        {
            // This base returns false and ignores writes, so only steps that override it can be
            // disabled.
            get { return false; }
            set { }
        }

        /// <summary>
        /// Gets or sets the Xml content of this StepModel.
        /// </summary>
        public string AmlMarkup
        {
            get { return Model.AmlMarkup; }
            set
            {
                if (Model.AmlMarkup != value)
                {
                    Model.SendPropertyEdited(Function, "AmlMarkup", value);
                }
            }
        }

        /// <summary>
        /// Gets the index this StepModel has relative to its parent.
        /// </summary>
        public int StepIndex
        {
            get { return Model.StepIndex; }
        }

        /// <summary>
        /// Gets the 1-based number of this StepModel in its function, as the status bar and Go to step count.
        /// </summary>
        public int StepNumber
        {
            get { return StepIndex + 1; }
        }

        /// <summary>
        /// Gets or sets whether this StepModel should indicate it's being pushed from the StepModel above it (drag-and-drop).
        /// </summary>
        public bool IsRepelledFromBottom
        {
            get { return m_IsRepelledFromBottom; }
            set
            {
                if (m_IsRepelledFromBottom != value)
                {
                    m_IsRepelledFromBottom = value;
                    RaisePropertyChanged("IsRepelledFromBottom");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this StepModel should indicate it's being pushed from the StepModel below it (drag-and-drop).
        /// </summary>
        public bool IsRepelledFromTop
        {
            get { return m_IsRepelledFromTop; }
            set
            {
                if (m_IsRepelledFromTop != value)
                {
                    m_IsRepelledFromTop = value;
                    RaisePropertyChanged("IsRepelledFromTop");
                }
            }
        }

        /// <summary>
        /// Gets whether the StepModel has failed validating the interpreter requisites.
        /// </summary>
        public bool HasFailedValidation
        {
            get { return Model.HasFailedValidation; }
        }

        /// <summary>
        /// Gets whether the StepModel is marked as the step that errored.
        /// </summary>
        public bool IsErroredStep
        {
            get { return Model.IsErroredStep; }
        }

        /// <summary>
        /// Gets whether the StepModel has been paused by the Interpreter.
        /// </summary>
        public bool IsPausedStep
        {
            get { return Model.IsPausedStep; }
        }

        public bool IsExecuting
        {
            get { return Model.IsExecuting; }
        }

        public int SelectionStart
        {
            get { return Model.SelectionStart; }
            set
            {
                Model.SelectionStart = value;
                this.RaisePropertyChanged("SelectionStart");
            }
        }

        public int SelectionLength
        {
            get { return Model.SelectionLength; }
            set
            {
                Model.SelectionLength = value;
                this.RaisePropertyChanged("SelectionLength");
            }
        }

        /// <summary>
        /// This has no equality guard, unlike the repel flags. Every set raises the notification,
        /// and ResetVisualSelection relies on that.
        /// </summary>
        public bool IsFindSelected
        {
            get { return m_IsFindSelected; }
            set
            {
                m_IsFindSelected = value;
                this.RaisePropertyChanged("IsFindSelected");
            }
        }

        /// <summary>
        /// Gets or sets whether to switch the step into XML markup view.
        /// </summary>
        public bool IsAMLEditing
        {
            get { return m_IsAMLEditing; }
            set
            {
                if (m_IsAMLEditing != value)
                {
                    m_IsAMLEditing = value;
                    this.RaisePropertyChanged("IsAMLEditing");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether to expand the visuals display for selecting Find results.
        /// </summary>
        public bool IsExpandedSize
        {
            get { return m_IsExpandedSize; }
            set
            {
                m_IsExpandedSize = value;
                this.RaisePropertyChanged("IsExpandedSize");
            }
        }

        public bool IsRecordingStep
        {
            get
            {
                return Model.IsRecorderStep;
            }
        }

        public RecorderStepConstruct RecorderStepInfo
        {
            get
            {
                return Model.RecorderStepInfo;
            }
        }

        /// <summary>
        /// Gets the steps that descend from this step when it is a block.
        /// </summary>
        public virtual IList<StepViewModelBase> Children
        {
            get
            {
                // Non-block steps always return an empty list. For a block, every step in the
                // function is scanned with IsDescendentOf, so grandchildren are included.
                if (this.Model is IStepBlockModel)
                    return this.Function.StepsList.Where(x => x.IsDescendentOf(this)).ToList();
                else
                    return new List<StepViewModelBase>();
            }
        }

        public virtual void NotifyChildBlockExpansionChanged()
        {
            RaisePropertyChanged("IsAnyAncestorCollapsed");
        }

        /// <summary>
        /// Sets the selection start, length and whether to show in expanded AML context view.
        /// </summary>
        public void FocusFindSelection(int selectionStart, int selectionLength)
        {
            SelectionStart = selectionStart;
            SelectionLength = selectionLength;
            // Toggling false, true, false fires two change notifications, which the view uses as a
            // signal to show the selection in markup. The flag ends up false either way.
            if (Preferences.ShowAML)
            {
                this.IsAMLEditing = false;
                this.IsAMLEditing = true;
                this.IsAMLEditing = false;
            }
            else
            {
                // In normal view, the find result is shown with the expanded visuals.
                ResetVisualSelection(true);
            }
        }

        public void ClearSelection()
        {
            SelectionStart = 0;
            SelectionLength = 0;
            ResetVisualSelection(false);
        }

        private void ResetVisualSelection(bool showExpanded)
        {
            // IsFindSelected goes false and then true so that a notification is raised even when
            // it was already true. The view can then re-run the highlight.
            this.IsExpandedSize = showExpanded;
            this.IsFindSelected = false;
            this.IsFindSelected = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets whether this StepModel is a child or grand-child of another StepModel.
        /// </summary>
        /// <param name="ancestorStep">The possible ancestor step</param>
        public bool IsDescendentOf(StepViewModelBase ancestorStep)
        {
            bool isDescendent = false;

            if (Model.ParentStep != null)
            {
                IStepBlockModel parentBlockModel = Model.ParentStep;

                // This compares against the ancestor's model, so a step is never its own
                // descendant.
                while (!(parentBlockModel is FunctionViewModel))
                {
                    isDescendent = parentBlockModel == ancestorStep.Model;
                    if (isDescendent)
                        break;

                    parentBlockModel = ((StepModelBase)parentBlockModel).ParentStep;
                }
            }

            return isDescendent;
        }

        /// <summary>
        /// Gets the StepModel.
        /// </summary>
        public StepModelBase ToStepModel()
        {
            return Model;
        }

        #endregion

        #region Commands
        /// <summary>
        /// Gets a command to handle when a double click even has taken place in the View.
        /// </summary>
        public ICommand DoubleClickedCommand
        {
            get
            {
                if (m_DoubleClickedCommand == null)
                {
                    m_DoubleClickedCommand = new RelayCommand((param) => DoubleClickedCommandExecuted(param));
                }
                return m_DoubleClickedCommand;
            }
        }

        private void DoubleClickedCommandExecuted(object parameter)
        {
            // The clicked step is selected before the other steps are deselected. DeselectSteps
            // receives this model, apparently so it is left out.
            if (!IsSelected)
            {
                IsSelected = true;
            }

            Function.DeselectSteps(Model);

            // Nothing happens while the workspace is running.
            if (!App.Instance.MainWorkSpace.IsRunningState())
            {
                if (App.Instance.Preferences.ShowAML)
                {
                    // In markup mode, only an activity opened from the context menu is switched,
                    // and only while its function is not busy. Model.ParentStep must not be null
                    // here.
                    if (parameter != null && parameter.ToString() == "ContextMenu" && this is ActivityViewModel &&
                        !Model.ParentStep.Function.IsBusy)
                    {
                        ((ActivityViewModel) this).IsAMLEditing = false;
                        ((ActivityViewModel) this).IsAMLEditing = true;
                        ((ActivityViewModel)this).IsAMLEditing = false;
                    }
                }
                else
                {
                    // Types are applied only when the model reports that it handled the double
                    // click.
                    if (Model.HandleDoubleClick())
                    {
                        Function.ApplyTypes(Model);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a command to end the current editing session.
        /// </summary>
        public ICommand EndEditCommand
        {
            get
            {
                if (m_EndEditCommand == null)
                {
                    m_EndEditCommand = new RelayCommand((param) => EndEditCommandExecuted(param));
                }

                return m_EndEditCommand;
            }
        }

        private void EndEditCommandExecuted(object parameter)
        {
            ExitEditMode();
        }
        internal virtual void ExitEditMode()
        {
            Model.IsEditing = false;
        }

        /// <summary>
        /// Gets a command to toggle a breakpoint on the StepModel.
        /// </summary>
        public ICommand ToggleBreakpointCommand
        {
            get
            {
                if (m_ToggleBreakpointCommand == null)
                {
                    m_ToggleBreakpointCommand = new RelayCommand((param) => ToggleBreakpointCommandExecuted(param), (param) => ToggleBreakpointCommandCanExecute(param));
                }

                return m_ToggleBreakpointCommand;
            }
        }

        private void ToggleBreakpointCommandExecuted(object parameter)
        {
            IsBreakpointSet = !IsBreakpointSet;
        }

        /// <summary>
        /// Breakpoints are allowed only on activity steps other than labels. Any exception counts
        /// as "cannot execute".
        /// </summary>
        private bool ToggleBreakpointCommandCanExecute(object parameter)
        {
            try
            {
                return (this is ActivityViewModel && this.StepType != StepType.Label);
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Internal Events
        internal void ResourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);

            // An expansion change also raises IsAnyAncestorCollapsed on the children and re-raises
            // Model, so bindings on the whole model refresh.
            if (e.PropertyName == "IsExpanded")
            {
                NotifyChildBlockExpansionChanged();
                RaisePropertyChanged("Model");
            }
        }
        #endregion

        #region IDisposable Impl
        public override void Dispose()
        {
            if (Model != null)
                Model.PropertyChanged -= ResourcePropertyChanged;

            base.Dispose();
        }
        #endregion
    }
}
