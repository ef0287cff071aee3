/*
 * Holds one function of a task being edited: a flat, ordered list of step models, mirrored into
 * step view models by a MirrorList that calls back into StepsCollectionChanged for undo. Side
 * panels for regions, comments, labels, variables, sessions, breakpoints and step errors are
 * filled by parsing steps (ParseStep) and trimmed when steps go (UpdateSteps). ResetStepsHierarchy
 * then recomputes each step's parent block and the tag-matching errors. Insert, add, move and
 * remove first run recorder-region checks that can refuse the change with a message box.
 * ToFunction rebuilds nested blocks from the flat list for execution, and FromFunction and
 * NewTaskFunctions create instances from a stored function or as the default Main and event
 * functions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using AutoMate.Constructs;
using AutoMate.Constructs.Collections;
using AutoMate.PluginsFactory.UI;
using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.Constructs;
using BelveNex.TaskBuilder.Constructs;
using AutoMate.TaskBuilder.Converters;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.Tasks;
using AutoMate.Utilities.v11;
using MessageBox = System.Windows.MessageBox;

namespace AutoMate.TaskBuilder.ViewModels
{
  /// <summary>
  /// Serves as its own root block, with no parent and always expanded, and as the converter the
  /// mirror list uses to turn each step model into a view model.
  /// </summary>
  public class FunctionViewModel : ViewModelBase, IStepBlockModel, INotifyPropertyChanged, IMirrorListConversor<StepViewModelBase, StepModelBase>, IFocusable
  {
    private readonly List<StepModelBase> m_LazyLoadSteps = new List<StepModelBase>();

    /// <summary>
    /// Debug-panel collections. ParseStep fills them, UpdateSteps and UpdateStepChangedStatus
    /// remove entries per step, and InitializeFunction wires their actions to this class's
    /// handlers.
    /// </summary>
    private readonly VariableCollectionViewModel m_VariableCollection = new VariableCollectionViewModel();
    private readonly FunctionCollectionViewModel m_LabelCollection = new FunctionCollectionViewModel();
    private readonly FunctionCollectionViewModel m_CommentCollection = new FunctionCollectionViewModel();
    private readonly FunctionCollectionViewModel m_SessionCollection = new FunctionCollectionViewModel();
    private readonly FunctionCollectionViewModel m_RegionCollection = new FunctionCollectionViewModel();
    private readonly BreakpointCollectionViewModel m_BreakpointCollection = new BreakpointCollectionViewModel();
    private readonly FunctionCollectionViewModel m_StepErrorCollection = new FunctionCollectionViewModel();

    private readonly FunctionParameterCollectionViewModel m_Parameters = new FunctionParameterCollectionViewModel();

    /// <summary>
    /// Flat ordered list of every step model, with nesting expressed only through each step's
    /// ParentStep as set by ResetStepsHierarchy. Both constructors replace this initial instance
    /// before InitializeFunction wraps it.
    /// </summary>
    private RangedModifyObservableCollection<StepModelBase> m_Steps = new RangedModifyObservableCollection<StepModelBase>();
    /// <summary>
    /// View-model mirror of m_Steps. Insert, move and remove go through it, and its change callback
    /// is StepsCollectionChanged.
    /// </summary>
    private MirrorList<StepViewModelBase, StepModelBase> m_StepsList;

    private StepViewModelBase m_SelectedStep;

    /// <summary>
    /// Type definitions edited in a step dialog, keyed by type name. They stay here until
    /// ApplyTypes moves them into the task's DefinedTypes against that step.
    /// </summary>
    private readonly Dictionary<string, string> m_CachedTypes = new Dictionary<string, string>();
    private StepViewModelBase m_BringIntoViewItem;
    private bool m_IsEditing;

    private bool m_IsFocused;
    private bool m_RefreshList;

    private bool m_IsNameInvalid;
    private string m_ValidationErrorMessage;

    private RelayCommand m_ValidateParameterNameCommand;

    #region "Constructors"

    /// <summary>
    /// Builds an empty function. isReadOnly marks a built-in event function whose parameters are
    /// locked.
    /// </summary>
    public FunctionViewModel(TaskViewModel parent, bool isReadOnly = false)
    {
      m_Steps = new RangedModifyObservableCollection<StepModelBase>();
      InitializeFunction(parent, isReadOnly);
    }

    /// <summary>
    /// Wraps an existing step list. A read-only function is made private by writing the field
    /// directly, so the task is not flagged as changed at this point.
    /// </summary>
    public FunctionViewModel(TaskViewModel parent, List<StepModelBase> steps, bool isReadOnly = false)
    {
      if (isReadOnly)
      {
        m_Accessibility = AccessLevel.Private;
      }
      m_Steps = new RangedModifyObservableCollection<StepModelBase>(steps);
      InitializeFunction(parent, isReadOnly);
    }

    /// <summary>
    /// Shared constructor tail. It must run after m_Steps is assigned because the MirrorList
    /// captures that instance. Dispose undoes each event hookup made here.
    /// </summary>
    private void InitializeFunction(TaskViewModel parent, bool isReadOnly)
    {
      IsReadOnly = isReadOnly;
      // Read-only functions start out as events. The Name setter clears IsEvent when the name is
      // Main, compared case-insensitively.
      IsEvent = isReadOnly;

      if (IsReadOnly)
      {
        // Read-only functions also lock their parameter list.
        Parameters.SetAsReadOnly();
      }

      Task = parent;
      // Each function keeps its own undo history. ResetSteps reports undone or redone list changes
      // so UndoRedoManagerStepReset can resync the panels.
      UndoRedoManager = new UndoRedoManager();
      UndoRedoManager.ResetSteps += UndoRedoManagerStepReset;

      //Maintains the steps list...
      m_StepsList = new MirrorList<StepViewModelBase, StepModelBase>(m_Steps, this)
      {
        SubmitUndoItemsCollectionChanged = StepsCollectionChanged
      };

      // Labels and comments support add, jump, remove and properties. Regions, breakpoints and
      // sessions get fewer actions. Breakpoint removal runs RemoveBreakpoints, which clears flags
      // instead of deleting steps.
      m_LabelCollection.AddItem += AddLabel;
      m_LabelCollection.JumpToItem += JumpToItem;
      m_LabelCollection.RemoveItems += RemoveItems;
      m_LabelCollection.ShowItemProperties += ShowItemProperties;
      m_LabelCollection.SetHelpTopic(HelpTopics.LabelsPanel);

      m_RegionCollection.JumpToItem += JumpToItem;
      m_RegionCollection.RemoveItems += RemoveItems;
      m_RegionCollection.SetHelpTopic(HelpTopics.RegionsPanel);

      m_CommentCollection.AddItem += AddComment;
      m_CommentCollection.JumpToItem += JumpToItem;
      m_CommentCollection.RemoveItems += RemoveItems;
      m_CommentCollection.ShowItemProperties += ShowItemProperties;
      m_CommentCollection.SetHelpTopic(HelpTopics.CommentsPanel);

      m_BreakpointCollection.JumpToItem += JumpToItem;
      m_BreakpointCollection.RemoveItems += RemoveBreakpoints;
      m_BreakpointCollection.SetHelpTopic(HelpTopics.BreakpointsPanel);

      // The variables panel adds a variable, array or dataset step through AddVariable(object) and
      // jumps task variables to the task-level panel.
      m_VariableCollection.ApplySortOrder();
      m_VariableCollection.JumpToItem += JumpToItem;
      m_VariableCollection.RemoveItems += RemoveItems;
      m_VariableCollection.ShowItemProperties += ShowItemProperties;
      m_VariableCollection.AddItem += AddVariable;
      m_VariableCollection.SetHelpTopic(HelpTopics.VariablesPanel);

      m_SessionCollection.JumpToItem += JumpToItem;
      m_SessionCollection.SetHelpTopic(HelpTopics.SessionsPanel);

      // The step errors panel supports only jumping to the failing step.
      m_StepErrorCollection.JumpToItem += JumpToItem;

      // Any parameter edit marks the task as having unsaved changes.
      m_Parameters.FunctionParametersChanged += NotifyTaskForChanges;
    }

    #endregion "Constructors"

    #region "Debug Panel Properties"

    public VariableCollectionViewModel VariableCollection
    {
      get
      {
        return m_VariableCollection;
      }
    }

    public FunctionCollectionViewModel LabelCollection
    {
      get
      {
        return m_LabelCollection;
      }
    }

    public FunctionCollectionViewModel CommentCollection
    {
      get
      {
        return m_CommentCollection;
      }
    }

    public FunctionCollectionViewModel SessionCollection
    {
      get
      {
        return m_SessionCollection;
      }
    }

    public FunctionCollectionViewModel RegionCollection
    {
      get
      {
        return m_RegionCollection;
      }
    }

    public BreakpointCollectionViewModel BreakpointCollection
    {
      get
      {
        return m_BreakpointCollection;
      }
    }

    /// <summary>
    /// The step errors panel: one StepErrorViewModel per validation error of a step, rebuilt by
    /// RefreshStepErrors.
    /// </summary>
    public FunctionCollectionViewModel StepErrorCollection
    {
      get
      {
        return m_StepErrorCollection;
      }
    }

    #endregion "Debug Panel Properties"

    #region "Parameters Panel Properties"

    public FunctionParameterCollectionViewModel Parameters
    {
      get
      {
        return m_Parameters;
      }
    }

    #endregion "Parameters Panel Properties"

    #region "Step Collection and Mehotds"

    public RangedModifyObservableCollection<StepModelBase> Steps
    {
      // Do not add or remove steps from this collection, use the collection wrapper
      get
      {
        return m_Steps;
      }
    }

    public MirrorList<StepViewModelBase, StepModelBase> MirrorStepsList
    {
      get
      {
        return m_StepsList;
      }
    }

    /// <summary>
    /// The same MirrorList exposed as a plain collection. RefreshStepsCollectionView refreshes the
    /// default collection view of this object.
    /// </summary>
    public ICollection<StepViewModelBase> StepsList
    {
      get
      {
        return m_StepsList;
      }
    }

    internal Dictionary<string, string> CachedTypes
    {
      // Key: Type Name, Value: Type Class to cache the latest type definitions
      get
      {
        return m_CachedTypes;
      }
    }

    /// <summary>
    /// Set to true for the length of a batch insert, move or remove, and reset to false in finally
    /// blocks.
    /// </summary>
    internal bool IsBusy { get; set; } = false;

    public StepViewModelBase SelectedStep
    {
      get
      {
        return m_SelectedStep;
      }
      set
      {
        m_SelectedStep = value;
        RaisePropertyChanged("SelectedStep");
        // Selecting a step also tells find-and-replace that the selected-steps scope has changed,
        // and it refreshes the status-bar step number.
        App.Instance.MainWorkSpace.FindAndReplace.WorkspaceChanged(SearchContext.Selected_steps);

        RefreshStatusbarStepNumber();
      }
    }

    /// <summary>
    /// One-based position of the first selected step, or a dash when nothing is selected. With no
    /// selection, FirstSelectedStepIndex is -1, which gives 0 and takes the dash branch. Index 4
    /// shows "5".
    /// </summary>
    public string StatusbarStepNumber
    {
      get
      {
        int number = FirstSelectedStepIndex + 1;
        if (number > 0)
          return number.ToString();
        else
          return "-";
      }
    }

    public StepViewModelBase BringIntoViewItem
    {
      get
      {
        return m_BringIntoViewItem;
      }
      set
      {
        m_BringIntoViewItem = value;
        RaisePropertyChanged("BringIntoViewItem");
      }
    }

    /// <summary>
    /// Index in m_Steps of the selected step with the lowest StepIndex, or -1 when no step is
    /// selected.
    /// </summary>
    public int FirstSelectedStepIndex
    {
      get
      {
        if (SelectedSteps.Count > 0)
          return m_Steps.IndexOf(SelectedSteps[0].Model);
        else
          return -1;
      }
    }

    /// <summary>
    /// Rebuilt on every read by scanning the whole mirror list, so each use of it costs a full
    /// pass. Null view models and null models are skipped.
    /// </summary>
    public List<StepViewModelBase> SelectedSteps
    {
      get
      {
        return StepsList.Where(s => s != null && s.Model != null && s.Model.IsSelected).OrderBy(s => s.StepIndex).ToList();
      }
    }

    /// <summary>
    /// The selection plus the children returned by SelectWithChildren. EncapsulateInRegion sizes a
    /// new region from this list.
    /// </summary>
    public List<StepViewModelBase> SelectedStepsWithCollapsedChildren => SelectedSteps.SelectWithChildren().ToList();

    public bool IsEditing
    {
      get
      {
        return m_IsEditing;
      }
      set
      {
        if (m_IsEditing != value)
        {
          m_IsEditing = value;
          RaisePropertyChanged("IsEditing");
        }
      }
    }

    /// <summary>
    /// Raises a change on every set, even to the same value. Focus relies on this by setting false
    /// and then true.
    /// </summary>
    public bool IsFocused
    {
      get
      {
        return m_IsFocused;
      }
      set
      {
        m_IsFocused = value;
        RaisePropertyChanged("IsFocused");
      }
    }

    /// <summary>
    /// RefreshListLayout toggles this false then true, so a bound view sees a change each time.
    /// </summary>
    public bool RefreshList
    {
      get
      {
        return m_RefreshList;
      }
      set
      {
        m_RefreshList = value;
        RaisePropertyChanged("RefreshList");
      }
    }

    public bool IsReadOnly { get; private set; }

    public bool IsEvent { get; private set; }

    /// <summary>
    /// Fixed ordering for the six built-in event functions, from 1 for OnStepStart to 6 for
    /// OnTaskEnd. Any other name, Main included, gives 0. The match is case-sensitive.
    /// </summary>
    public int EventsOrder
    {
      get
      {
        var eventOrder = 0;
        switch (m_Name)
        {
          case "OnStepStart":
            eventOrder = 1;
            break;

          case "OnStepEnd":
            eventOrder = 2;
            break;

          case "OnStepError":
            eventOrder = 3;
            break;

          case "OnTaskFailure":
            eventOrder = 4;
            break;

          case "OnTaskStart":
            eventOrder = 5;
            break;

          case "OnTaskEnd":
            eventOrder = 6;
            break;
        }

        return eventOrder;
      }
    }

    //#################################################################################//

    public FunctionViewModel Function
    {
      get
      {
        return this;
      }
    }

    #endregion "Step Collection and Mehotds"

    #region ViewModelBase overrides

    /// <summary>
    /// Owning task, set once in InitializeFunction. Setters, panel handlers and list operations
    /// dereference it.
    /// </summary>
    public TaskViewModel Task { get; private set; }

    #endregion ViewModelBase overrides

    #region Function fields and properties

    /// <summary>
    /// Starts as null, so the first Name assignment always counts as a change and runs the setter's
    /// side effects.
    /// </summary>
    private string m_Name = null;
    private AccessLevel m_Accessibility = AccessLevel.Public;
    private AMVariableType m_ReturnType = AMVariableType.NONE;

    /// <summary>
    /// A real change marks the task dirty, notifies bindings and refreshes the task's function
    /// selection view. Object initializers in FromFunction and NewTaskFunctions also go through
    /// here, after the constructor has set Task.
    /// </summary>
    public string Name
    {
      get
      {
        return m_Name;
      }
      set
      {
        if (m_Name != value)
        {
          m_Name = value;
          // Main is created read-only like the event functions, so this is where it stops counting
          // as an event.
          if (IsReadOnly && String.Equals(m_Name, "Main", StringComparison.InvariantCultureIgnoreCase))
          {
            IsEvent = false;
          }

          NotifyTaskForChanges();
          RaisePropertyChanged("Name");
          Task.FunctionSelectionView.Refresh();
        }
      }
    }

    public bool IsNameInvalid
    {
      get { return m_IsNameInvalid; }
      set
      {
        if (m_IsNameInvalid != value)
        {
          m_IsNameInvalid = value;
          RaisePropertyChanged("IsNameInvalid");
        }
      }
    }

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

    /// <summary>
    /// A change marks the task dirty before bindings are notified.
    /// </summary>
    public AccessLevel Accessibility
    {
      get
      {
        return m_Accessibility;
      }
      set
      {
        if (m_Accessibility != value)
        {
          m_Accessibility = value;
          NotifyTaskForChanges();
          RaisePropertyChanged("Accessibility");
        }
      }
    }

    /// <summary>
    /// Boolean view over Accessibility: true maps to Private and false to Public. The setter writes
    /// the field directly and raises only IsPrivate.
    /// </summary>
    public bool IsPrivate
    {
      get
      {
        return (m_Accessibility == AccessLevel.Private);
      }
      set
      {
        if (value)
        {
          m_Accessibility = AccessLevel.Private;
        }
        else
        {
          m_Accessibility = AccessLevel.Public;
        }
        RaisePropertyChanged("IsPrivate");
      }
    }

    public AMVariableType ReturnType
    {
      get
      {
        return m_ReturnType;
      }
      set
      {
        if (m_ReturnType != value)
        {
          m_ReturnType = value;
          NotifyTaskForChanges();
          RaisePropertyChanged("ReturnType");
        }
      }
    }

    public UndoRedoManager UndoRedoManager { get; private set; }

    #endregion Function fields and properties

    #region Function methods

    /// <summary>
    /// Shared by property setters and the parameter collection to set the task's unsaved-changes
    /// flag.
    /// </summary>
    private void NotifyTaskForChanges()
    {
      Task.HasUnsavedChanges = true;
    }

    /// <summary>
    /// A task variable is selected in the task-level collection after the task switches to panel
    /// index 1. Any other item jumps to its own step.
    /// </summary>
    private void JumpToItem(CollectionItemViewModelBase item)
    {
      if (item is TaskVariableViewModel) // Jump to task variable panel
      {
        Task.SelectedPanel = 1;
        ((TaskVariableViewModel)item).IsSelectedInTaskVariablePanel = true;
        Task.TaskVariableCollection.ScrollToItem(item);
      }
      else
      {
        JumpToStep(item.Step);
      }
    }

    /// <summary>
    /// Switches to panel 0, makes the given step the only selected one and scrolls its view model
    /// into view, expanding collapsed ancestors. DeselectSteps skips the target, so its selection
    /// is not cleared and then set again.
    /// </summary>
    internal void JumpToStep(StepModelBase step)
    {
      Task.SelectedPanel = 0;
      DeselectSteps(step);
      step.IsSelected = true;
      ScrollToStep(m_StepsList.FirstOrDefault(vm => vm.Model == step));
    }

    /// <summary>
    /// Delete handler for the panels. Task variables are removed from the task collection directly.
    /// Every other item becomes a step removal, and all of them are batched into one RemoveSteps
    /// call.
    /// </summary>
    private void RemoveItems(List<CollectionItemViewModelBase> items)
    {
      List<StepModelBase> itemsToRemove = new List<StepModelBase>();
      foreach (CollectionItemViewModelBase item in items)
      {
        if (item is TaskVariableViewModel)
        {
          Task.TaskVariableCollection.Items.Remove(item);
        }
        else
        {
          itemsToRemove.Add(item.Step);

          // Also remove the matching end region step.
          if (item.Step is RegionStepModel)
          {
            // A region entry refers only to the region step, so the EndRegion whose parent is that
            // region is found and removed as well. Otherwise it would be left at function level
            // and get a no-matching-start-tag error.
            var endRegion = Steps.FirstOrDefault(s => s is EndRegionStepModel && s.ParentStep == item.Step);
            if (endRegion != null)
            {
              itemsToRemove.Add(endRegion);
            }
          }
        }
      }
      // Switches back to panel 0 even when only task variables were removed. RemoveSteps does
      // nothing for an empty list.
      Task.SelectedPanel = 0;
      RemoveSteps(itemsToRemove);
    }

    /// <summary>
    /// A pending edit in the task variable panel is cancelled first, so the double-click command
    /// can open the selected variable. Other items open their step through HandleDoubleClick after
    /// the jump.
    /// </summary>
    private void ShowItemProperties(CollectionItemViewModelBase item)
    {
      if (item is TaskVariableViewModel && Task.TaskVariableCollection.IsEditing)
      {
        Task.TaskVariableCollection.CancelItemEditCommand.Execute(null);
      }
      JumpToItem(item);
      if (item is TaskVariableViewModel)
      {
        if (Task.TaskVariableCollection.DoubleClickedItemCommand.CanExecute(null))
          Task.TaskVariableCollection.DoubleClickedItemCommand.Execute(null);
      }
      else
      {
        item.HandleDoubleClick();
      }
    }

    /// <summary>
    /// Inserts a new label activity at the usual insertion point. RequestInsertNewStep opens its
    /// dialog first and inserts the step only when the dialog is confirmed.
    /// </summary>
    public void AddLabel(object param)
    {
      Task.SelectedPanel = 0;
      Task.Focus();
      var activityStepModel = ActivityStepModel.Create(App.Instance.LabelPluginActivityModel, true);
      RequestInsertNewStep(activityStepModel);
    }

    /// <summary>
    /// Comments skip the dialog: the step is added at once and put into edit mode after a delay.
    /// </summary>
    public void AddComment(object param)
    {
      Task.SelectedPanel = 0;
      Task.Focus();

      CommentStepModel comment = CommentStepModel.Create(string.Empty);
      var index = GetInsertionIndex();

      StepViewModelBase newstep = new CommentViewModel(this, comment);
      AddSteps(new List<StepViewModelBase>() { newstep }, index);

      // A pool task sleeps 510 ms and then sets IsEditing through Invoke, which lands after the
      // 500 ms scroll-into-view task that AddSteps starts. Exceptions in the task are discarded.
      System.Threading.Tasks.Task.Factory.StartNew(() =>
      {
        try
        {
          System.Threading.Thread.Sleep(510);
          Invoke(new Action(() =>
          {
            comment.IsEditing = true;
          }));
        }
        catch (System.Exception) { }
      });
    }

    /// <summary>
    /// Add handler for the variables panel. A parameter whose text is Array or Dataset picks that
    /// kind. Anything else, null included, gives a plain variable.
    /// </summary>
    private void AddVariable(object param)
    {
      Task.SelectedPanel = 0;
      Task.Focus();
      if (param != null && (param.ToString() == "Array"))
        AddVariable(AMVariableType.ARRAY.ToString());
      else if (param != null && param.ToString() == "Dataset")
        AddVariable(AMVariableType.DATASET.ToString());
      else
        AddVariable(AMVariableType.VARIABLE.ToString());
    }

    /// <summary>
    /// Maps the type name to the matching create activity and inserts it at index 0, ahead of every
    /// step, instead of at the insertion point.
    /// </summary>
    public void AddVariable(string variableType)
    {
      ActivityStepModel stepModel = null;
      if (variableType == AMVariableType.ARRAY.ToString())
        stepModel = ActivityStepModel.Create(App.Instance.CreateArrayPluginActivityModel, true);
      else if (variableType == AMVariableType.DATASET.ToString())
        stepModel = ActivityStepModel.Create(App.Instance.CreateDatasetPluginActivityModel, true);
      else
        stepModel = ActivityStepModel.Create(App.Instance.CreateVariablePluginActivityModel, true);

      RequestInsertNewStep(stepModel, 0);
    }

    /// <summary>
    /// Flattens the stored function's nested blocks into one list, builds the view model and copies
    /// its parameters. It then applies breakpoint and bookmark lines before ReparseAllSteps fills
    /// the panels and sets the parents.
    /// </summary>
    public static FunctionViewModel FromFunction(TaskViewModel parent, Bookmark bookmark, Breakpoint breakpoint, AutoMate.Tasks.Function originalFunction, bool isReadOnly = false)
    {
      var steps = new List<StepModelBase>();
      foreach (IStep step in originalFunction.Steps)
      {
        // A block step expands into itself plus all of its nested steps through
        // StepsFromIStepBlock, so the list stays flat.
        if (step is IStepBlock)
        {
          steps.AddRange(StepModelBase.StepsFromIStepBlock(step));
        }
        else
        {
          steps.Add(StepModelBase.FromIStep(step));
        }
      }

      FunctionViewModel fvm =
        new FunctionViewModel(parent, steps, isReadOnly)
        {
          Name = originalFunction.Name,
          ReturnType = originalFunction.ReturnType
        };

      // Only editable functions copy Accessibility. Read-only ones keep the Private value that the
      // constructor set.
      if (!isReadOnly)
      {
        fvm.Accessibility = originalFunction.Accessibility;
      }

      foreach (FunctionParameter functionParameter in originalFunction.Parameters)
      {
        fvm.AddParameter(FunctionParameterViewModel.FromFunctionParameter(functionParameter));
      }

      if (breakpoint.FunctionName == fvm.Name)
      {
        foreach (int groupIndex in breakpoint.Lines)
        {
          fvm.Steps[groupIndex - 1].IsBreakpointSet = true;
        }
      }

      if (bookmark.FunctionName == fvm.Name)
      {
        foreach (int groupIndex in bookmark.Lines)
        {
          fvm.Steps[groupIndex - 1].IsBookmarkSet = true;
        }
      }

      // Runs after the marks because ParseStep creates breakpoint panel entries from
      // IsBreakpointSet.
      fvm.ReparseAllSteps();
      return fvm;
    }

    /// <summary>
    /// Creates the default functions that come with every task
    /// </summary>
    /// <returns></returns>
    public static List<FunctionViewModel> NewTaskFunctions(TaskViewModel task)
    {
      var result = new List<FunctionViewModel>();

      // Every default function is read-only and private. The Name assignment clears IsEvent only
      // for Main.
      result.Add(new FunctionViewModel(task, true) { Name = "Main", Accessibility = AccessLevel.Private });

      FunctionViewModel onStepStart = new FunctionViewModel(task, true) { Name = "OnStepStart", Accessibility = AccessLevel.Private };
      // Event parameters are required and are added in a fixed order, which ToFunction copies
      // unchanged.
      onStepStart.AddParameter(new FunctionParameterViewModel() { Name = "FunctionName", IsOptional = false, Description = R.OnStepStartFunctionNameDescription });
      onStepStart.AddParameter(new FunctionParameterViewModel() { Name = "StepNumber", IsOptional = false, Description = R.OnStepStartStepNumberDescription });
      result.Add(onStepStart);

      FunctionViewModel onStepEnd = new FunctionViewModel(task, true) { Name = "OnStepEnd", Accessibility = AccessLevel.Private };
      onStepEnd.AddParameter(new FunctionParameterViewModel() { Name = "FunctionName", IsOptional = false, Description = R.OnStepEndFunctionNameDescription });
      onStepEnd.AddParameter(new FunctionParameterViewModel() { Name = "StepNumber", IsOptional = false, Description = R.OnStepEndStepNumberDescription });
      result.Add(onStepEnd);

      FunctionViewModel onStepError = new FunctionViewModel(task, true) { Name = "OnStepError", Accessibility = AccessLevel.Private };
      onStepError.AddParameter(new FunctionParameterViewModel() { Name = "FunctionName", IsOptional = false, Description = R.OnStepErrorFunctionNameDescription });
      onStepError.AddParameter(new FunctionParameterViewModel() { Name = "StepNumber", IsOptional = false, Description = R.OnStepErrorStepNumberDescription });
      onStepError.AddParameter(new FunctionParameterViewModel() { Name = "ErrorText", IsOptional = false, Description = R.OnEventErrorTextDescription });
      onStepError.AddParameter(new FunctionParameterViewModel() { Name = "ErrorCode", IsOptional = false, Description = R.OnEventErrorCodeDescription });
      result.Add(onStepError);

      FunctionViewModel onTaskFailure = new FunctionViewModel(task, true) { Name = "OnTaskFailure", Accessibility = AccessLevel.Private };
      onTaskFailure.AddParameter(new FunctionParameterViewModel() { Name = "FunctionName", IsOptional = false, Description = R.OnTaskFailureFunctionNameDescription });
      onTaskFailure.AddParameter(new FunctionParameterViewModel() { Name = "StepNumber", IsOptional = false, Description = R.OnTaskFailureStepNumberDescription });
      onTaskFailure.AddParameter(new FunctionParameterViewModel() { Name = "ErrorText", IsOptional = false, Description = R.OnEventErrorTextDescription });
      onTaskFailure.AddParameter(new FunctionParameterViewModel() { Name = "ErrorCode", IsOptional = false, Description = R.OnEventErrorCodeDescription });
      result.Add(onTaskFailure);

      FunctionViewModel onTaskStart = new FunctionViewModel(task, true) { Name = "OnTaskStart", Accessibility = AccessLevel.Private };
      onTaskStart.AddParameter(new FunctionParameterViewModel() { Name = "Reason", IsOptional = false, Description = R.OnTaskStartReasonDescription });
      result.Add(onTaskStart);

      FunctionViewModel onTaskEnd = new FunctionViewModel(task, true) { Name = "OnTaskEnd", Accessibility = AccessLevel.Private };
      onTaskEnd.AddParameter(new FunctionParameterViewModel() { Name = "Reason", IsOptional = false, Description = R.OnTaskEndReasonDescription });
      result.Add(onTaskEnd);
      return result;
    }

    /// <summary>
    /// Rebuilds nested blocks from the flat list with a stack. Each enabled block step becomes the
    /// write target until its matching end tag pops back to the enclosing block. Steps disabled by
    /// the context are still written, but they neither open nor close a block.
    /// </summary>
    internal AutoMate.Tasks.Function ToFunction(AutoMate.Tasks.Task task, TaskExecutionContext taskExecutionContext)
    {
      AutoMate.Tasks.Function function = new AutoMate.Tasks.Function() { Name = Name, Accessibility = Accessibility, ReturnType = ReturnType };

      foreach (FunctionParameterViewModel param in Parameters.Items)
      {
        function.Parameters.Add(param.FunctionParameter);
      }

      // Track the blocks being opened and corresponding block being written to
      Stack<IStepBlock> blocks = new Stack<IStepBlock>();
      Stack<StepType> stepTypes = new Stack<StepType>();
      IStepBlock activeBlock = function;
      StepType activeBlockType = StepType.NotRecognized;

      // Track the starting step if executing from a step
      int fromStepPosition = 0;

      // In the SelectedSteps context, a single selected step whose SelectedStep view model is a
      // region runs the whole region.
      var selectedStepsCount = Steps.Count(s => s.IsSelected);
      var isProcessCurrentSelectionOnly = false;
      if (selectedStepsCount == 1)
      {
        isProcessCurrentSelectionOnly = SelectedStep is RegionViewModel;
      }

      // FromStep disables every list position before the first selected step's StepIndex.
      // StepIndex 3 disables positions 0 to 2. With nothing selected the value stays 0 and
      // everything runs.
      if (taskExecutionContext == TaskExecutionContext.FromStep)
      {
        //Find the first selected step is if there are more than one, return the first selected step's index
        var selectedStep = m_Steps.FirstOrDefault(s => s.IsSelected);
        if (selectedStep != null)
        {
          fromStepPosition = selectedStep.StepIndex;
        }
      }
      List<int> parentStepIndexes = new List<int>();
      // Process steps into contexts
      for (int i = 0; i < m_Steps.Count; i++)
      {
        StepModelBase step = m_Steps[i];
        // ToIStep receives the current target block, and the step it returns is added to that
        // block below.
        IStep iStep = step.ToIStep(activeBlock);

        // Indentation levels come from AddedIndentation divided by the preference unit, so 40 with
        // a unit of 20 gives level 2. The step is skipped when the unit is 0, which avoids
        // dividing by zero.
        if (App.Instance.Preferences.IndentationWidthUnit > 0)
        {
          iStep.Indentation = (step.AddedIndentation /
                              App.Instance.Preferences.IndentationWidthUnit);
        }

        switch (taskExecutionContext)
        {
          case TaskExecutionContext.SelectedSteps:
            // Inside a single selected region, enabled descendants stay enabled. Otherwise an
            // unselected step is disabled, and a step already disabled stays disabled.
            if (isProcessCurrentSelectionOnly && m_StepsList[i].IsAnyAncestorSelected && !iStep.IsDisabled)
            {
              iStep.IsDisabled = false;
            }
            else
            {
              iStep.IsDisabled = iStep.IsDisabled || !step.IsSelected;
            }
            break;

          case TaskExecutionContext.FromStep:
            if (i < fromStepPosition)
            {
              iStep.IsDisabled = true;
            }
            break;
        }

        // Start writing to the active block
        activeBlock.Steps.Add(iStep);

        // If this step is a block and enabled, push the active block and start writing to it
        if (!iStep.IsDisabled)
        {
          // Only enabled steps change the nesting. A disabled If leaves its children in the
          // enclosing block, and a disabled EndIf closes nothing.
          if (iStep is IStepBlock)
          {
            blocks.Push(activeBlock);
            stepTypes.Push(activeBlockType);
            activeBlock = (IStepBlock)iStep;
            // The block's StepType is kept so IsMatchingEndTag can recognise the closing step, for
            // example EndIf for If.
            activeBlockType = step.StepType;
          }
          else if (IsMatchingEndTag(activeBlockType, step.StepType))
          {
            // Once end step is reached, move back to the block that opened this one
            activeBlock = blocks.Pop();
            // The end step was already added to the inner block above, so it is that block's last
            // child. The outer type starts as NotRecognized, which matches no end tag, so a stray
            // end tag at function level never pops the empty stack.
            activeBlockType = stepTypes.Pop();
          }
        }
      }

      return function;
    }

    /// <summary>
    /// Toggles IsFocused so bindings see a change even when the function is already focused.
    /// </summary>
    public void Focus()
    {
      IsFocused = false;
      IsFocused = true;
    }

    /// <summary>
    /// Expands every collapsed ancestor from the step's parent up to this function and refreshes
    /// the collection view so the revealed rows exist. It then raises BringIntoViewItem and
    /// optionally focuses.
    /// </summary>
    public void ScrollToStep(StepViewModelBase step, bool needsFocus = true)
    {
      // Loop through all parent steps up to the function while expanding collapsed steps along the way
      IStepBlockModel currentParentStep = step.Model.ParentStep;
      // The walk stops when it reaches this function. Ancestors that are neither
      // ActivityBlockModel nor RegionStepModel are passed through unchanged.
      if (step.IsAnyAncestorCollapsed)
      {
        while (currentParentStep != this)
        {
          if (currentParentStep is ActivityBlockModel)
          {
            ((ActivityBlockModel)currentParentStep).IsExpanded = true;
          }
          else if (currentParentStep is RegionStepModel)
          {
            ((RegionStepModel)currentParentStep).IsExpanded = true;
          }
          currentParentStep = currentParentStep.ParentStep;
        }
        RefreshStepsCollectionView();
      }

      // Trigger event on step to scroll to view
      BringIntoViewItem = null;
      // The value is cleared first, so the view sees it pass through null even when the same step
      // is already the current item.
      BringIntoViewItem = step;
      if (needsFocus)
      {
        Focus();
      }
    }

    private void AddParameter(FunctionParameterViewModel parameterModel)
    {
      Parameters.Items.Add(parameterModel);
    }

    #endregion Function methods

    #region View callbacks

    /// <summary>
    /// Moves types cached during a step's edit into the task's DefinedTypes. Definitions that step
    /// owned before are removed, each cached name is added with this function and step as owner,
    /// and the cache is cleared. With an empty cache only the panel views refresh.
    /// </summary>
    internal void ApplyTypes(StepModelBase step)
    {
      if (CachedTypes.Count > 0)
      {
        // Clear previously defined types from this step
        var defTypes = new List<TypeDefinitionConstruct>(Task.DefinedTypes.Values.Where(dtv => dtv.Step == step));
        // The matching definitions were copied into a list first because this loop removes from
        // the same dictionary.
        foreach (TypeDefinitionConstruct dtv in defTypes)
        {
          Task.DefinedTypes.Remove(dtv.TypeName);
        }

        // Add in edited types
        foreach (string typeName in CachedTypes.Keys)
        {
          Task.DefinedTypes.Add(typeName, new TypeDefinitionConstruct(typeName, CachedTypes[typeName], this, step));
        }

        CachedTypes.Clear();
      }

      RefreshDebugPanelView();
    }

    internal void RefreshStatusbarStepNumber()
    {
      RaisePropertyChanged("StatusbarStepNumber");
    }

    /// <summary>
    /// Goes through Invoke so it can be called from background continuations. Any exception is
    /// discarded.
    /// </summary>
    internal void RefreshStepsCollectionView()
    {
      try
      {
        Invoke(new Action(() =>
        {
          CollectionViewSource.GetDefaultView(StepsList).Refresh();
        }));
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Only a modification that reports success is recorded for undo, but the task is marked
    /// changed either way.
    /// </summary>
    internal void Submit(UndoRedoBase undoItem)
    {
      if (undoItem.DoModification())
      {
        UndoRedoManager.AddUndoItem(undoItem);
      }
      Task.HasUnsavedChanges = true;
    }

    /// <summary>
    /// Mirror-list callback. It pairs each list change with the backing m_Steps so undo and redo
    /// can replay it on the model list.
    /// </summary>
    public void StepsCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      var collectionChange = new UndoRedoCollection();
      collectionChange.UndoRedoObject = this;
      collectionChange.ChangeInfo = e;
      collectionChange.ModelList = m_Steps;
      Submit(collectionChange);
    }

    #endregion View callbacks

    #region Debug Panel methods

    /// <summary>
    /// Wraps the selection, collapsed children included, in a new region. The end index is one
    /// higher because the region insert shifts steps down: steps 2 to 4 give the region at 2 and
    /// the end region at 6, after the shifted steps 3 to 5.
    /// </summary>
    internal void EncapsulateInRegion()
    {
      if (SelectedSteps.Count > 0)
      {
        List<StepViewModelBase> orderedSteps = SelectedStepsWithCollapsedChildren.OrderBy(s => s.StepIndex).ToList();
        // Both indexes are clamped to the list bounds. The end index is figured from the selection
        // count, so it assumes a contiguous selection.
        int regionIndex = Math.Max(0, Math.Min(orderedSteps[0].StepIndex, m_Steps.Count));
        int endRegionIndex = Math.Max(0, Math.Min(regionIndex + orderedSteps.Count, m_Steps.Count)) + 1;
        InsertRegion(regionIndex, endRegionIndex);
      }
    }

    /// <summary>
    /// The region and its end region go side by side at the insertion point: index 5 gives the
    /// region at 5 and the end region at 6.
    /// </summary>
    internal void InsertEmptyRegion()
    {
      int index = GetInsertionIndex();
      InsertRegion(index, index + 1);
    }

    /// <summary>
    /// Refreshes six panel views. The step errors panel is rebuilt by RefreshStepErrors instead.
    /// </summary>
    internal void RefreshDebugPanelView()
    {
      m_RegionCollection.RefreshItemsView();
      m_BreakpointCollection.RefreshItemsView();
      m_CommentCollection.RefreshItemsView();
      m_LabelCollection.RefreshItemsView();
      m_VariableCollection.RefreshItemsView();
      m_SessionCollection.RefreshItemsView();
    }

    /// <summary>
    /// Runs after the step's IsBreakpointSet has already changed. A set flag adds a panel entry,
    /// and a cleared flag removes the last matching entry, found by searching from the end.
    /// </summary>
    public void ToggleBreakpoint(StepModelBase step)
    {
      if (step.IsBreakpointSet)
      {
        m_BreakpointCollection.Items.Add(new BreakpointViewModel { Step = step });
      }
      else
      {
        for (int i = m_BreakpointCollection.Items.Count; i > 0; i--)
        {
          if (((BreakpointViewModel)m_BreakpointCollection.Items[i - 1]).Step == step)
          {
            m_BreakpointCollection.Items.RemoveAt(i - 1);
            break;
          }
        }
      }
      Task.HasUnsavedChanges = true;

      //If engine is current paused at a breakpoint, reevalaute that breakpoint to see if we need to
      //continue running
      if (App.Instance.ExecutionManager.IsPaused && Task.IsExecuting)
      {
        App.Instance.ExecutionManager.ResetBreakpoints(Task);
      }
    }

    /// <summary>
    /// After a step edit, only the panel that step belongs to is rebuilt. Activities that create
    /// variables, arrays, JSON objects, objects or datasets are checked first and routed to the
    /// variables panel ahead of the label and session checks. Region and comment edits only refresh
    /// their existing entry.
    /// </summary>
    public void NotifyStepChanged(StepModelBase step)
    {
      if (step is ActivityStepModel)
      {
        var activityStep = (ActivityStepModel)step;
        if (activityStep.IsVariableStep() || activityStep.IsArrayStep() || activityStep.IsJsonObjectStep() ||
            activityStep.StepType == StepType.CreateObject || activityStep.StepType == StepType.CreateJsonObject ||
            activityStep.DatasetCreated.Count > 0 || activityStep.DatasetChangeNeeded)
        {
          // The flag is consumed here, so a later unrelated edit does not rebuild the variables
          // panel again.
          activityStep.DatasetChangeNeeded = false;
          UpdateStepChangedStatus(m_VariableCollection, activityStep);
        }
        else if (step.StepType == StepType.Label)
        {
          UpdateStepChangedStatus(m_LabelCollection, activityStep);
        }
        else if (activityStep.IsSessionCreator)
        {
          UpdateStepChangedStatus(m_SessionCollection, activityStep);
        }
      }
      else if (step is RegionStepModel)
      {
        UpdateGenericCollection(m_RegionCollection, step);
      }
      else if (step is CommentStepModel)
      {
        UpdateGenericCollection(m_CommentCollection, step);
      }
    }

    /// <summary>
    /// Adds a newly named region and its end region in one transaction, at final positions and with
    /// preserveRecordingInfo false. After the same delay used for comments, it starts editing the
    /// region name.
    /// </summary>
    private void InsertRegion(int regionIndex, int endregionIndex)
    {
      DeselectSteps(null);
      RegionStepModel region = RegionStepModel.Create(GenerateNewRegionName());
      EndRegionStepModel endregion = EndRegionStepModel.Create();

      List<RangedListTransactionItem> entry = new List<RangedListTransactionItem>();
      entry.Add(new RangedListTransactionItem(regionIndex, region));
      entry.Add(new RangedListTransactionItem(endregionIndex, endregion));
      try
      {
        AddSteps(entry, false);
      }
      catch (Exception ex)
      {
        Debug.WriteLine("Error adding region:" + ex.Message);
      }

      System.Threading.Tasks.Task.Factory.StartNew(() =>
      {
        try
        {
          System.Threading.Thread.Sleep(510);
          Invoke(new Action(() =>
          {
            region.IsEditing = true;
          }));
        }
        catch (System.Exception) { }
      });
    }

    /// <summary>
    /// Walks backward from the step through neighbours sharing its recorder StepID. It returns true
    /// on the first such neighbour that is not being removed or moved, because the group would be
    /// split. It returns false at a neighbour outside the group or when the step has no StepID.
    /// </summary>
    private bool HasPriorDependentSteps(StepModelBase step, List<StepModelBase> stepsToRemove)
    {
      // N.B. this code is necessary because while the Recorder XML does internally contain child steps...
      // The TaskBuilder's data model actually turns RecorderStep Nodes into steps and encloses them in
      // regions...which means that recorder step movement within the recorder region needs to be managed

      int i = step.StepIndex - 1;
      while (i > -1)
      {
        /* neither step is part of a recorder region */
        if (!(m_Steps[i].IsRecorderStep && m_Steps[i].RecorderStepInfo.StepID != null) || step.RecorderStepInfo.StepID == null)
        {
          return false;
        }

        if (!m_Steps[i].RecorderStepInfo.StepID.Equals(step.RecorderStepInfo.StepID))
        {
          return false;
        }

        if (!stepsToRemove.Contains(m_Steps[i]))
        {
          return true;
        }
        i--;
      }
      return false;
    }

    /// <summary>
    /// Same walk as HasPriorDependentSteps, going forward toward the end of the list.
    /// </summary>
    private bool HasSucceedingDependentSteps(StepModelBase step, List<StepModelBase> stepsToRemove)
    {
      // N.B. this code is necessary because while the Recorder XML does internally contain child steps...
      // The TaskBuilder's data model actually turns RecorderStep Nodes into steps and encloses them in
      // regions...which means that recorder step movement within the recorder region needs to be managed

      int i = step.StepIndex + 1;
      while (i < m_Steps.Count)
      {
        /* neither step is part of a recorder region */
        if (!(m_Steps[i].IsRecorderStep && m_Steps[i].RecorderStepInfo.StepID != null) || step.RecorderStepInfo.StepID == null)
        {
          return false;
        }

        if (!m_Steps[i].RecorderStepInfo.StepID.Equals(step.RecorderStepInfo.StepID))
        {
          return false;
        }

        if (!stepsToRemove.Contains(m_Steps[i]))
        {
          return true;
        }
        i++;
      }
      return false;
    }

    /// <summary>
    /// A non-recorder step always passes. A recorder step passes only if every adjacent step
    /// sharing its StepID is also in the list. Moving one of three consecutive steps with the same
    /// StepID fails, and moving all three passes.
    /// </summary>
    public bool VerifyRecordedStepsIntegtrity(StepModelBase step, List<StepModelBase> steps)
    {
      /* check if the record step is a child of the record step */
      if (!step.IsRecorderStep)
        return true;

      if (HasPriorDependentSteps(step, steps))
        return false;

      if (HasSucceedingDependentSteps(step, steps))
        return false;

      return true;
    }

    /// <summary>
    /// Refuses a target position that sits between two steps of the same recorder StepID. The list
    /// ends and non-recorder targets pass. Any exception, such as an index past the end, counts as
    /// passing.
    /// </summary>
    private bool VerifyRecordedStepsTargetIntegrity(int startIndex)
    {
      // N.B. this code is necessary because while the Recorder XML does internally contain child steps...
      // The TaskBuilder's data model actually turns RecorderStep Nodes into steps and encloses them in
      // regions...which means that recorder step movement within the recorder region needs to be managed
      //
      // This ensures that we don't end up with a recorer step moved to the center of the recorder region,
      //  rather it ensures the step always remains on the exterior of the region.
      try
      {
        if (startIndex == 0 || startIndex == m_Steps.Count) return true;
        if (!m_Steps[startIndex].IsRecorderStep) return true;

        // check for prior or succeeding items only

        if (m_Steps[startIndex - 1].RecorderStepInfo?.StepID != null && m_Steps[startIndex].RecorderStepInfo?.StepID != null)
        {
          if (m_Steps[startIndex - 1].RecorderStepInfo.StepID.Equals(m_Steps[startIndex].RecorderStepInfo.StepID))
          {
            return false;
          }
        }
      }
      catch { }

      return true;
    }

    public void MoveSteps(List<StepViewModelBase> steps, int startingIndex = 0)
    {
      MoveSteps(steps.Select(s => s.Model).ToList<StepModelBase>(), startingIndex);
    }

    /// <summary>
    /// Checks a move against the recorder rules, adjusts recording data on each step, expands moved
    /// blocks and performs a single MoveMany before the panels and hierarchy are refreshed. Any
    /// failed check shows a message and leaves the list untouched.
    /// </summary>
    public void MoveSteps(List<StepModelBase> steps, int startingIndex = 0)
    {
      // Determine if we are moving within a region or between regions.  This will be use to add a property to the moved steps
      // after they have been removed
      string recordID = string.Empty;
      // Decided before anything moves. A target between two steps of the same recording makes
      // every moved step join that recording.
      bool needsRecorderProperties = IsIndexInAnyRecorderRegion(startingIndex, ref recordID);

      // Allow for moving an entire set of recorder steps, for this we remove the
      // Header and Footer of any recording from the list before validating that the region does not
      // end up with child-step fragmentation.  We then validate this list for fragmentation and finally,
      // we add the header and footer into the list in the correct positions after we have cleared
      // the intgrity check
      List<StepModelBase> headerAndFooterList = steps.Where(s => (s.StepType == StepType.Region && s.IsRecorderStep) ||
                                                                        (s.StepType == StepType.EndRegion && s.IsRecorderStep)).ToList();

      List<string> recordIDsInDoubt = new List<string>();

      // When a moved region or end region is the first or last recorder step of its recording, the
      // whole recording must move with it. A partial move is refused. Recordings moved whole are
      // remembered so their steps keep their data.
      foreach (var recordingHeaderOrFooter in headerAndFooterList)
      {
        // Bounds of that recording in the current list, used to tell whether this header or footer
        // is at its edge.
        int minimumIndex = Steps.Where(s => s.IsRecorderStep && s.RecorderStepInfo.RecordID == recordingHeaderOrFooter.RecorderStepInfo.RecordID).Min(s => s.StepIndex);
        int maximumIndex = Steps.Where(s => s.IsRecorderStep && s.RecorderStepInfo.RecordID == recordingHeaderOrFooter.RecorderStepInfo.RecordID).Max(s => s.StepIndex);

        if (recordingHeaderOrFooter.StepIndex == minimumIndex ||
           recordingHeaderOrFooter.StepIndex == maximumIndex)
        {
          int numRecorderSteps = Steps.Where(s => s.IsRecorderStep && s.RecorderStepInfo.RecordID == recordingHeaderOrFooter.RecorderStepInfo.RecordID).Count();
          int numStepsInMove = steps.Where(s => s.IsRecorderStep && s.RecorderStepInfo.RecordID == recordingHeaderOrFooter.RecorderStepInfo.RecordID).Count();

          if (numRecorderSteps != numStepsInMove)
          {
            MessageBoxHelper.ShowMessageBox(R.RecorderRegionMoveViolation, R.RecorderRegionIntegrityCaption, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
            return;
          }

          if (!recordIDsInDoubt.Contains(recordingHeaderOrFooter.RecorderStepInfo.RecordID))
          {
            recordIDsInDoubt.Add(recordingHeaderOrFooter.RecorderStepInfo.RecordID);
          }
        }
      }

      foreach (var step in steps)
      {
        if (!VerifyRecordedStepsIntegtrity(step, steps))
        {
          MessageBoxHelper.ShowMessageBox(R.RecorderRegionIntegrityMoveViolation, R.RecorderRegionIntegrityCaption, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
          return;
        }
      }
      if (!VerifyRecordedStepsTargetIntegrity(startingIndex))
      {
        MessageBoxHelper.ShowMessageBox(R.RecorderRegionIntegrityMoveViolation, R.RecorderRegionIntegrityCaption, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
        return;
      }

      List<RangedListTransactionItem> entry = new List<RangedListTransactionItem>();
      foreach (var step in steps)
      {
        // For moved steps, remove or add recording properties
        bool isRecordIDInDoubt = false;
        if (step.IsRecorderStep)
        {
          isRecordIDInDoubt = recordIDsInDoubt.Contains(step.RecorderStepInfo.RecordID);
        }

        string id = string.Empty;
        // A recorder step moved out of its recording loses its recording data, unless its whole
        // recording moves with it. A step dropped inside a recording, recorder step or not, takes
        // that recording's id.
        if (step.IsRecorderStep && !isRecordIDInDoubt && !needsRecorderProperties)
        {
          step.StripRecordingProperties();
        }
        else if (needsRecorderProperties)
        {
          step.AddRecordingProperties(recordID);
        }

        // Blocks are expanded before the move, so their children stay visible at the new place.
        if (step is RegionStepModel)
        {
          ((RegionStepModel)step).IsExpanded = true;
        }
        else if (step is ActivityBlockModel)
        {
          ((ActivityBlockModel)step).IsExpanded = true;
        }
        entry.Add(new RangedListTransactionItem(step.StepIndex, step));
      }

      IsBusy = true;
      try
      {
        // Each entry carries the step's current index, and startingIndex is the target.
        MirrorStepsList.MoveMany(entry, startingIndex, true);
        // An empty list means nothing is parsed. UpdateSteps then only refreshes the panel views
        // and rebuilds the hierarchy.
        UpdateSteps(new List<StepModelBase>(), true);
      }
      catch (Exception ex)
      {
        Debug.WriteLine("Error moving steps:" + ex.Message);
      }
      finally
      {
        IsBusy = false;
      }
    }

    /// <summary>
    /// The default is the end of the list. With the current-selection preference it is the first
    /// selected step's index, so the new step goes above it, or 0 when nothing is selected.
    /// </summary>
    private int GetInsertionIndex()
    {
      var index = m_Steps.Count;
      if (Preferences.StepInsertionPoint == StepInsertion.CurrentSelection)
      {
        index = FirstSelectedStepIndex;
        if (index < 0)
        {
          index = 0;
        }
      }
      return index;
    }

    /// <summary>
    /// Handles only new activity steps; other steps are ignored. The index is fixed before the
    /// step's dialog opens. Only a confirmed dialog selects and inserts the step and merges its
    /// variable into the expression builder.
    /// </summary>
    public void RequestInsertNewStep(StepModelBase insertedNewStep, int index = -1, bool hasValidRecordingInfo = false)
    {
      if (index < 0)
      {
        index = GetInsertionIndex();
      }

      if (insertedNewStep is ActivityStepModel)
      {
        var activityStep = insertedNewStep as ActivityStepModel;
        if (insertedNewStep.IsNew)
        {
          // The dialog runs from a pool task that hands back through Invoke, so this method
          // returns before the dialog appears.
          System.Threading.Tasks.Task.Factory.StartNew(() =>
          {
            // When inserting new activities, add step and use the double-click just as if a user
            // double-clicked a new step added manually
            Invoke(new Action(() =>
            {
              if (insertedNewStep.HandleDoubleClick())
              {
                insertedNewStep.IsSelected = true;
                InsertNewStep(insertedNewStep, index, hasValidRecordingInfo);
                App.Instance.MainWorkSpace.MergeNewVariableAdditionInExpressionBuilder(activityStep);
              }
            }));
          });
        }
      }
    }

    /// <summary>
    /// Builds one transaction of final positions: the new step at index and, with auto-completion,
    /// its closing steps. An If at 4 that encloses an ordinary step gives the If at 4, the old step
    /// 4 at 5 inside the block, and the EndIf at 6.
    /// </summary>
    private void InsertNewStep(StepModelBase insertedNewStep, int index, bool hasValidRecordingInfo = false)
    {
      List<RangedListTransactionItem> entry = new List<RangedListTransactionItem>();

      // Types cached by the step's dialog are committed before the step is inserted.
      Function.ApplyTypes(insertedNewStep);

      if (index < 0)
      {
        index = GetInsertionIndex();
      }

      DeselectSteps(null);

      int trackingIndex = index;
      entry.Add(new RangedListTransactionItem(index, insertedNewStep));
      if (Preferences.StepLevelAutoCompletion)
      {
        // A Select also gets a first Case right after it, then EndCase and EndSelect, so with
        // nothing enclosed it becomes four steps at index to index plus 3.
        if (insertedNewStep.StepType == StepType.Select)
        {
          entry.Add(new RangedListTransactionItem(++trackingIndex, ActivityBlockModel.Create(App.Instance.BeginCasePluginActivityModel, true)));
        }

        // Steps[index] is still the step at the insertion point because nothing has been inserted
        // yet. Block starts and end tags are never enclosed.
        if (Preferences.EncloseProceedingStep)
          if (Steps.Count > index)
          {
            StepType type = Steps[index].StepType;
            if (!IsEndTag(type) && !IsBlockStartTag(type))
            {
              ++trackingIndex;
            }
          }

        if (insertedNewStep.StepType == StepType.Loop)
        {
          entry.Add(new RangedListTransactionItem(++trackingIndex, ActivityStepModel.Create(App.Instance.EndLoopPluginActivityModel, false)));
        }
        else if (insertedNewStep.StepType == StepType.If)
        {
          entry.Add(new RangedListTransactionItem(++trackingIndex, ActivityStepModel.Create(App.Instance.EndIfPluginActivityModel, false)));
        }
        else if (insertedNewStep.StepType == StepType.Select)
        {
          entry.Add(new RangedListTransactionItem(++trackingIndex, ActivityStepModel.Create(App.Instance.EndCasePluginActivityModel, false)));
          entry.Add(new RangedListTransactionItem(++trackingIndex, ActivityStepModel.Create(App.Instance.EndSelectPluginActivityModel, false)));
        }
        else if (insertedNewStep.StepType == StepType.Case)
        {
          entry.Add(new RangedListTransactionItem(++trackingIndex, ActivityStepModel.Create(App.Instance.EndCasePluginActivityModel, false)));
        }
      }
      try
      {
        AddSteps(entry);
      }
      catch (Exception ex)
      {
        Debug.WriteLine("Error inserting step:" + ex.Message);
      }

      // The cast relies on the step being an activity, which RequestInsertNewStep ensures. Its
      // activity and action names, tag and id go to the task's action panel entries.
      var addedActivityStep = (ActivityStepModel)insertedNewStep;
      Task.UpdateMyActionPanelEntries(string.Format("{0} ({1})", addedActivityStep.ActivityName, addedActivityStep.ActionName), addedActivityStep.Aml.ActionTag, addedActivityStep.Aml.ActivityId);
    }

    /// <summary>
    /// True when position index lies between two recorder steps of the same recording, and that
    /// recording id is returned through recordID. Index 5 compares Steps[4] and Steps[5]. Indexes 0
    /// and Count return false.
    /// </summary>
    public bool IsIndexInAnyRecorderRegion(int index, ref string recordID)
    {
      if (index > 0 && index < Steps.Count)
      {
        var priorStep = Steps[index - 1];
        var succeedingStep = Steps[index];

        if (priorStep.IsRecorderStep && succeedingStep.IsRecorderStep)
        {
          if (priorStep.RecorderStepInfo.RecordID == succeedingStep.RecorderStepInfo.RecordID)
          {
            recordID = priorStep.RecorderStepInfo.RecordID;
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Converts the view models to models and adds them without keeping their recording data.
    /// </summary>
    public void AddSteps(List<StepViewModelBase> steps, int startingIndex = -1)
    {
      List<StepModelBase> modelSteps = new List<StepModelBase>();
      foreach (var step in steps)
      {
        modelSteps.Add(step.Model);
      }
      AddSteps(modelSteps, startingIndex, false);
    }

    /// <summary>
    /// Refuses the whole batch if any recorder step would be cut off from its StepID group.
    /// Otherwise it inserts the steps one after another from startingIndex and then selects them.
    /// Selection is cleared first, so the delayed scroll to the first selected step finds a new
    /// one.
    /// </summary>
    public void AddSteps(List<StepModelBase> steps, int startingIndex = -1, bool preserveRecordingInfo = false)
    {
      if (startingIndex < 0)
      {
        startingIndex = GetInsertionIndex();
      }

      DeselectSteps(null);
      List<RangedListTransactionItem> entry = new List<RangedListTransactionItem>();
      int trackingIndex = startingIndex;

      string id = string.Empty;

      foreach (var step in steps)
      {
        // need to validate that this step is allowed to be added based on its placement in the list
        if (!VerifyRecordedStepsIntegtrity(step, steps))
        {
          MessageBoxHelper.ShowMessageBox(R.RecorderRegionIntegrityMoveViolation, R.RecorderRegionIntegrityCaption, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
          return;
        }

        // Positions are consecutive final indexes, so three steps at 7 get 7, 8 and 9.
        entry.Add(new RangedListTransactionItem(trackingIndex++, step));
      }

      try
      {
        AddSteps(entry, preserveRecordingInfo);
      }
      catch (Exception ex)
      {
        Debug.WriteLine("Error adding steps:" + ex.Message);
      }

      steps.ForEach(s => s.IsSelected = true); //Select entered steps
    }

    /// <summary>
    /// Each item's Index is its final position, so Index minus i is where it lands in the list
    /// before the batch: items at 7, 8 and 9 all map to 7. Inside a recording, a step takes that
    /// recording's id. Elsewhere its recording data is stripped unless preserveRecordingInfo is
    /// set. A failed check returns before anything is inserted.
    /// </summary>
    private void AddSteps(List<RangedListTransactionItem> steps, bool preserveRecordingInfo = false)
    {
      IsBusy = true;
      try
      {
        // set per item recording data instead of list conversion
        List<StepModelBase> modifiedSteps = new List<StepModelBase>();
        for (int i = 0; i < steps.Count; i++)
        {
          StepModelBase currentStep = steps[i].Item as StepModelBase;
          string recordID = string.Empty;

          // need to validate that this step is allowed to be added based on its placement in the list
          if (!VerifyRecordedStepsTargetIntegrity(steps[i].Index - i))
          {
            MessageBoxHelper.ShowMessageBox(R.RecorderRegionIntegrityMoveViolation, R.RecorderRegionIntegrityCaption, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
            return;
          }

          if (IsIndexInAnyRecorderRegion(steps[i].Index - i, ref recordID))
          {
            if (!VerifyRecordedStepsTargetIntegrity(steps[i].Index - i))
            {
              MessageBoxHelper.ShowMessageBox(R.RecorderRegionIntegrityMoveViolation, R.RecorderRegionIntegrityCaption, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
              return;
            }

            // only add recording info if requested or if this step is already a part of a recording
            currentStep.AddRecordingProperties(recordID);
          }
          else if (!preserveRecordingInfo)
          {
            // or if we aren't moving or adding a recording and we come across a step
            // recognized as a recording step, clear out any recording information
            currentStep.StripRecordingProperties();
          }

          modifiedSteps.Add(currentStep);
        }

        // Inserts the batch through the mirror list, then parses the inserted steps into the
        // panels and rebuilds the hierarchy.
        MirrorStepsList.InsertMany(steps);
        UpdateSteps(modifiedSteps, true);
      }
      catch
      {
        throw;
      }
      finally
      {
        IsBusy = false;
      }


      // Reached only after a successful insert. About half a second later it scrolls to the first
      // selected step.
      System.Threading.Tasks.Task.Factory.StartNew(() =>
      {
        try
        {
          System.Threading.Thread.Sleep(500);
          Invoke(new Action(() =>
          {
            StepViewModelBase newStep = StepsList.FirstOrDefault(sv => sv.IsSelected);
            if (newStep != null)
            {
              ScrollToStep(newStep);
            }
          }));
        }
        catch (System.Exception) { }
      });
    }

    public void RemoveSteps(List<StepViewModelBase> steps)
    {
      RemoveSteps(steps.Select(s => s.Model).ToList<StepModelBase>());
    }

    /// <summary>
    /// Refuses removal if any recorder step would leave part of its StepID group behind. It drops
    /// type definitions owned by removed CreateType steps, removes everything in one RemoveMany
    /// call and then clears their panel entries.
    /// </summary>
    public void RemoveSteps(List<StepModelBase> steps)
    {
      if (steps.Count > 0)
      {
        foreach (StepModelBase step in steps)
        {
          if (!VerifyRecordedStepsIntegtrity(step, steps))
          {
            MessageBoxHelper.ShowMessageBox(R.RecorderRegionIntegrityDeleteViolation, R.RecorderRegionIntegrityCaption, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
            return;
          }
        }

        List<RangedListTransactionItem> entry = new List<RangedListTransactionItem>();
        foreach (StepModelBase step in steps)
        {
          // Remove deleted custom types
          if (step.StepType == StepType.CreateType)
          {
            var defTypes = Task.DefinedTypes.Values.Where(tdc => tdc.Step == step).ToList();
            foreach (TypeDefinitionConstruct dtv in defTypes)
            {
              Task.DefinedTypes.Remove(dtv.TypeName);
            }
          }

          entry.Add(new RangedListTransactionItem(step.StepIndex, step));
        }

        IsBusy = true;

        try
        {
          var removedRecordingID = string.Empty;

          // detect if we might have fragmented a recording when we removed this step
          foreach (var item in entry)
          {
            object value = item.Item;

            RegionStepModel removedRegion = value as RegionStepModel;
            // Removing a recording's first step, its region header, breaks the recording. Its id
            // is kept so the remaining steps of that recording lose their recording data after
            // removal.
            if (removedRegion != null &&
                 removedRegion.IsRecorderStep && removedRegion.RecorderStepInfo != null)
            {
              // recording will be fragmented upon removal of this item
              var predictedMaxIndex = Steps.FirstOrDefault(s => s.RecorderStepInfo != null && s.RecorderStepInfo.RecordID == removedRegion.RecorderStepInfo.RecordID) as RegionStepModel;
              {
                if (predictedMaxIndex == removedRegion)
                {
                  removedRecordingID = removedRegion.RecorderStepInfo.RecordID;
                  break;
                }
              }
            }
          }

          MirrorStepsList.RemoveMany(entry);

          // detect if we might have fragmented a recording when we removed this step
          // AMDS-1134 .6 7/10/2015 - decided not to completely turn the remaining steps into vanilla steps -
          // while this is technically possible with the code and keeping the recording intact, it is not clear
          // it will produce the correct behaviors post Agent recording v3
          if (!string.IsNullOrWhiteSpace(removedRecordingID))
          {
            StripRecordingProperties(Steps.Where(s => s.RecorderStepInfo != null && removedRecordingID.Equals(s.RecorderStepInfo.RecordID)).ToList());
          }

          // With isAdd false, only the panel entries that point at these steps are removed,
          // without reparsing the other steps.
          UpdateSteps(steps, false);
        }
        catch (Exception ex)
        {
          Debug.WriteLine("Error removing steps:" + ex.Message);
        }
        finally
        {
          // force a total refreshList of all controls, otherwise invisible regions and collapsed nodes can cause visual data fragmentation
          RefreshListLayout();

          IsBusy = false;
        }
      }
    }

    public void MoveStepsUp(List<StepViewModelBase> steps)
    {
      MoveStepsUp(steps.Select(s => s.Model).ToList<StepModelBase>());
    }

    /// <summary>
    /// Targets the index just above the first step, so a group starting at 5 moves to 4. At the top
    /// the index becomes -1 and nothing moves. A null or empty list does nothing.
    /// </summary>
    public void MoveStepsUp(List<StepModelBase> steps)
    {
      int index = -1;
      if (steps != null && steps.Count > 0)
      {
        index = steps.First().StepIndex - 1;
      }

      if (index != -1)
        MoveSteps(steps, index);
    }

    public void MoveStepsDown(List<StepViewModelBase> steps)
    {
      MoveStepsDown(steps.Select(s => s.Model).ToList<StepModelBase>());
    }

    /// <summary>
    /// Targets two past the last step, which is just after the following step. Steps 3 and 4 get
    /// index 6, placing them after the old step 5.
    /// </summary>
    public void MoveStepsDown(List<StepModelBase> steps)
    {
      int index = -1;
      if (steps != null && steps.Count > 0)
      {
        index = steps.Last().StepIndex + 2;
      }

      if (index != -1)
        MoveSteps(steps, index);

    }

    public void AddRecordingProperties(List<StepModelBase> steps, string recordingID)
    {
      foreach (var item in steps)
      {
        item.AddRecordingProperties(recordingID);
      }
    }

    public void StripRecordingProperties(List<StepModelBase> steps)
    {
      foreach (var item in steps)
      {
        item.StripRecordingProperties();
      }
    }

    /// <summary>
    /// Clears selection on every step except exclude. A null exclude clears all of them.
    /// </summary>
    internal void DeselectSteps(StepModelBase exclude = null)
    {
      foreach (StepModelBase step in m_Steps)
      {
        if (step != exclude)
        {
          step.IsSelected = false;
        }
      }
    }

    internal void SelectAllSteps()
    {
      foreach (StepModelBase step in m_Steps)
      {
        step.IsSelected = true;
      }
    }

    #region Debug Panel Actions

    /// <summary>
    /// All is used only to run the lambda on each item, and the lambda returns true so every item
    /// is visited. Only the flags change, and the steps themselves remain.
    /// </summary>
    private void RemoveBreakpoints(List<CollectionItemViewModelBase> items)
    {
      items.All(item => { item.Step.IsBreakpointSet = false; return true; });
      Task.HasUnsavedChanges = true;
    }

    #endregion Debug Panel Actions

    #region Undo Redo

    /// <summary>
    /// info is the change as first made: undoing an Add or redoing a Remove drops the affected
    /// steps from the panels, the other two parse them back. Move only refreshes the views and
    /// the hierarchy.
    /// </summary>
    private void UndoRedoManagerStepReset(NotifyCollectionChangedEventArgs info, bool isUndo)
    {
      List<StepModelBase> updatedSteps = new List<StepModelBase>();

      switch (info.Action)
      {
        case NotifyCollectionChangedAction.Add:
          foreach (RangedListTransactionItem item in info.NewItems)
          {
            updatedSteps.Add(item.Item as StepModelBase);
          }
          UpdateSteps(updatedSteps, !isUndo);
          break;

        case NotifyCollectionChangedAction.Remove:
          foreach (RangedListTransactionItem item in info.OldItems)
          {
            updatedSteps.Add(item.Item as StepModelBase);
          }
          UpdateSteps(updatedSteps, isUndo);
          break;

        case NotifyCollectionChangedAction.Replace:
          break;

        case NotifyCollectionChangedAction.Move:
          UpdateSteps(updatedSteps, isUndo);
          break;

        case NotifyCollectionChangedAction.Reset:
          break;
      }
    }

    #endregion Undo Redo

    /// <summary>
    /// Full rebuild: panels from scratch, then parents and tag errors.
    /// </summary>
    private void ReparseAllSteps()
    {
      ResetDebugPanels();
      ResetStepsHierarchy();
    }

    /// <summary>
    /// Names of variables-panel entries created by CreateJsonObject steps, in panel order.
    /// </summary>
    internal List<string> GetDeclaredJsonObjectNames()
    {
      return m_VariableCollection.Items.Where(v => v is VariableViewModel && v.Step.StepType == StepType.CreateJsonObject).Select(v => ((IVariableModel)v).Name).ToList();
    }

    /// <summary>
    /// Reads the JSON string attribute from an activity step's settings. Non-activity steps give
    /// null.
    /// </summary>
    internal string GetDeclaredJsonString(StepModelBase step)
    {
      var blankStep = step as ActivityStepModel;

      if (blankStep != null)
        return blankStep.Aml.GetString(JsonObjectAttributes.JSONSTRING.ToString());
      else
        return null;
    }

    /// <summary>
    /// Finds a JSON object variable by exact, case-sensitive name. An unknown name gives null.
    /// </summary>
    internal string GetDeclaredJsonString(string jsonObjectName)
    {
      var itemViewModel = m_VariableCollection.Items.FirstOrDefault(v => (v is VariableViewModel) && (v.Step.StepType == StepType.CreateJsonObject) && (((VariableViewModel)v).Name == jsonObjectName)) as VariableViewModel;
      if (itemViewModel != null)
      {
        return GetDeclaredJsonString(itemViewModel.Step);
      }

      return null;
    }

    /// <summary>
    /// Incremental panel sync. Added steps are parsed, and for removed steps every panel entry
    /// pointing at them is dropped. Either way the views refresh and the hierarchy is rebuilt.
    /// Matches are gathered into lists before RemoveRange, so no collection is changed while it is
    /// being enumerated.
    /// </summary>
    private void UpdateSteps(List<StepModelBase> affectedSteps, bool isAdd)
    {
      if (affectedSteps.Count > 0)
      {
        if (isAdd)
        {
          foreach (var step in affectedSteps)
          {
            ParseStep(step);
          }
        }
        else
        {
          /* this is the removal branch... instead of parsing the entire task, we inspect what was just removed */
          var regionsToRemove = m_RegionCollection.Items.Where(ci => affectedSteps.Contains(ci.Step)).ToList();
          m_RegionCollection.Items.RemoveRange(regionsToRemove);

          var breakpointsToRemove = m_BreakpointCollection.Items.Where(ci => affectedSteps.Contains(ci.Step)).ToList();
          m_BreakpointCollection.Items.RemoveRange(breakpointsToRemove);

          var commentsToRemove = m_CommentCollection.Items.Where(ci => affectedSteps.Contains(ci.Step)).ToList();
          m_CommentCollection.Items.RemoveRange(commentsToRemove);

          var labelsToRemove = m_LabelCollection.Items.Where(ci => affectedSteps.Contains(ci.Step)).ToList();
          m_LabelCollection.Items.RemoveRange(labelsToRemove);

          var variablesToRemove = m_VariableCollection.Items.Where(ci => affectedSteps.Contains(ci.Step)).ToList();
          m_VariableCollection.Items.RemoveRange(variablesToRemove);

          var sessionsToRemove = m_SessionCollection.Items.Where(ci => affectedSteps.Contains(ci.Step)).ToList();
          m_SessionCollection.Items.RemoveRange(sessionsToRemove);
        }
      }

      RefreshDebugPanelView();
      ResetStepsHierarchy();
    }

    /// <summary>
    /// Clears every panel, including breakpoints, which ParseStep recreates from IsBreakpointSet.
    /// Task-level variables are added before any step-created entries.
    /// </summary>
    private void ResetDebugPanels()
    {
      m_RegionCollection.Items.Clear();
      m_BreakpointCollection.Items.Clear();
      m_CommentCollection.Items.Clear();
      m_LabelCollection.Items.Clear();
      m_VariableCollection.Items.Clear();
      m_SessionCollection.Items.Clear();

      foreach (CollectionItemViewModelBase item in Task.TaskVariableCollection.Items)
      {
        m_VariableCollection.Items.Add(item);
      }

      foreach (StepModelBase step in m_Steps)
      {
        ParseStep(step);
      }

      // Runs after parsing so every variable entry exists before its children are probed.
      PerformShallowEvaluate();
    }

    /// <summary>
    /// For each variable entry, clears its child items and asks the execution manager to probe and
    /// shallow-evaluate it again. It then resets the task's inspect windows.
    /// </summary>
    private void PerformShallowEvaluate()
    {
      // Get the datasets and Json objects created in steps,
      foreach (IVariableModel variableModel in VariableCollection.Items)
      {
        VariableCollection.ClearVariableChildItems(variableModel);
        App.Instance.ExecutionManager.ProbeForChildItemsAndShallowEvaluate(Task, variableModel);
      }

      CustomDialogHelper.ResetInspectWindows(Task, null);
    }

    /// <summary>
    /// Adds the panel entries that a single step produces. Regions and comments get one entry each.
    /// Activities get a breakpoint entry when flagged and, only if enabled, a label, a variable, or
    /// dataset, structure and session entries. Names containing % stay out of the variables panel.
    /// </summary>
    private void ParseStep(StepModelBase step)
    {
      // Parse for features

      // If Region Step...
      if (step is RegionStepModel)
      {
        GenericViewModel vm = new GenericViewModel(this) { Step = step };
        m_RegionCollection.Items.Add(vm);
      }
      else if (step is CommentStepModel)
      {
        // If comment step...
        GenericViewModel vm = new GenericViewModel(this) { Step = step };
        m_CommentCollection.Items.Add(vm);
      }
      else if (step is ActivityStepModel)
      {
        //Activity steps
        if (step.IsBreakpointSet)
        {
          // Breakpoints are listed even for disabled activities, unlike the entries below.
          m_BreakpointCollection.Items.Add(new BreakpointViewModel { Step = step });
        }

        // If Label Step...
        var activityStepModel = (ActivityStepModel)step;
        if (!activityStepModel.IsDisabled)
        {
          switch (step.StepType)
          {
            case StepType.Label:
              GenericViewModel vm = new GenericViewModel(this) { Step = step };
              m_LabelCollection.Items.Add(vm);
              break;

            case StepType.CreateVariable:
              VariableViewModel itemVm = new VariableViewModel(activityStepModel, false) { AMType = AMVariableType.VARIABLE };
              if (!itemVm.Name.Contains('%'))
              {
                m_VariableCollection.Items.Add(itemVm);
              }
              break;

            case StepType.CreateArray:
              VariableViewModel itemArrayVm = new VariableViewModel(activityStepModel, false) { AMType = AMVariableType.ARRAY };
              if (!itemArrayVm.Name.Contains('%'))
              {
                m_VariableCollection.Items.Add(itemArrayVm);
              }
              break;

            case StepType.CreateJsonObject:
              VariableViewModel itemCreateJsonObjectVm = new VariableViewModel(activityStepModel, false) { AMType = AMVariableType.JSON };
              if (!itemCreateJsonObjectVm.Name.Contains('%'))
              {
                m_VariableCollection.Items.Add(itemCreateJsonObjectVm);
              }
              break;

            default:
              // One step can create several datasets, one per attribute in DatasetCreated, and
              // each name is read from its attribute.
              if (activityStepModel.DatasetCreated.Count > 0)
              {
                // Found dataset step, add to datasetcollection
                foreach (CollectionDatasetAttributes attributeType in activityStepModel.DatasetCreated)
                {
                  var datasetName = activityStepModel.Aml.GetString(attributeType.ToString());
                  if (!datasetName.Contains('%'))
                  {
                    // Local-scope names are checked for duplicates, case-insensitively, only
                    // against VariableViewModel entries. Task-scope names are skipped. All other
                    // names are checked against every entry.
                    if (datasetName.StartsWith(ScopeName._Local.ToString()))
                    {
                      VariableViewModel addedDataset = new VariableViewModel(activityStepModel, false) { AMType = AMVariableType.DATASET, DatasetAttribute = attributeType };

                      if (!m_VariableCollection.Items.Any(cvm => cvm is VariableViewModel && ((IVariableModel)cvm).Name.Equals(addedDataset.Name, StringComparison.InvariantCultureIgnoreCase)))
                      {
                        m_VariableCollection.Items.Add(addedDataset);
                      }
                    }
                    else if (!datasetName.StartsWith(ScopeName._Task.ToString()))
                    {
                      // add all other datasets
                      VariableViewModel addedDataset = new VariableViewModel(activityStepModel, false) { AMType = AMVariableType.DATASET, DatasetAttribute = attributeType };
                      if (!m_VariableCollection.Items.Any(cvm => ((IVariableModel)cvm).Name.Equals(addedDataset.Name, StringComparison.InvariantCultureIgnoreCase)))
                      {
                        m_VariableCollection.Items.Add(addedDataset);
                      }
                    }
                  }
                }
              }
              if (activityStepModel.StructureCreated.Count > 0)
              {
                foreach (CollectionStructureAttributes attribute in activityStepModel.StructureCreated)
                {
                  AMVariableType sType = AMVariableType.STRUCT;
                  // Struct arrays get STRUCTARRAY. One step can create several structure entries,
                  // one per attribute, each checked for a duplicate name.
                  if (activityStepModel.IsStructArray())
                  {
                    sType = AMVariableType.STRUCTARRAY;
                  }

                  VariableViewModel addedStruct = new VariableViewModel(activityStepModel, false) { AMType = sType };
                  addedStruct.StructureAttribute = attribute;

                  // filter out any variables added created with % AMI's, these are just StructName0 and StructNam0s for meta-struct manipulation through AMI's
                  // that we don't want to confuse our customers with UI-wise
                  if (!addedStruct.Name.Contains('%'))
                  {
                    if (!m_VariableCollection.Items.Any(cvm => cvm is VariableViewModel && ((VariableViewModel)cvm).Name.Equals(addedStruct.Name, StringComparison.InvariantCultureIgnoreCase)))
                    {
                      m_VariableCollection.Items.Add(addedStruct);
                    }
                  }
                }
              }
              // A session creator also gets a sessions panel entry, whatever datasets or
              // structures the same step creates.
              if (activityStepModel.IsSessionCreator)
              {
                SessionViewModel sessionModel = new SessionViewModel(activityStepModel);
                this.SessionCollection.Items.Add(sessionModel);
              }
              break;
          }
        }
      }
    }

    /// <summary>
    /// Stops at the first step that changes the panel. Only dataset task variables have any effect.
    /// </summary>
    internal void UpdateVariablesOnTaskVariableChange(TaskVariableViewModel taskVariable, bool isAdd)
    {
      foreach (var step in Steps)
      {
        var parseDone = UpdateVariablesCollection(step, taskVariable, isAdd);
        if (parseDone)
          break;
      }
    }

    /// <summary>
    /// When a task dataset is added, the same-named dataset entry is removed from the panel. When
    /// one is removed, a step creating a dataset of exactly that name gets its entry back if no
    /// entry has that name. Returns whether the panel changed.
    /// </summary>
    private bool UpdateVariablesCollection(StepModelBase step, TaskVariableViewModel taskVariable, bool isAdd)
    {
      bool varFound = false;
      // Parse for features

      // find activity steps...
      if (step is ActivityStepModel)
      {
        //Activity steps
        var activityStepModel = (ActivityStepModel)step;
        if (!activityStepModel.IsDisabled)
        {
          if (taskVariable.AMType == AMVariableType.DATASET)
          {
            // Found dataset step, add to datasetcollection
            if (activityStepModel.DatasetCreated.Count > 0)
            {
              if (isAdd)
              {
                //Remove from the mirrored variableCollection
                var firstItem = m_VariableCollection.Items.FirstOrDefault(cvm => (cvm is VariableViewModel) &&
                                                                        ((IVariableModel)cvm).Name.Equals(taskVariable.Name, StringComparison.InvariantCultureIgnoreCase)
                                                                        && ((IVariableModel)cvm).AMType == taskVariable.AMType);
                if (firstItem != null)
                {
                  m_VariableCollection.Items.Remove(firstItem);
                  varFound = true;
                }
              }
              else
              {
                foreach (CollectionDatasetAttributes attributeType in activityStepModel.DatasetCreated)
                {
                  var datasetName = activityStepModel.Aml.GetString(attributeType.ToString());
                  if (!datasetName.Contains('%') && datasetName == taskVariable.Name)
                  {
                    VariableViewModel addedDataset = new VariableViewModel(activityStepModel, false) { AMType = AMVariableType.DATASET, DatasetAttribute = attributeType };
                    if (!m_VariableCollection.Items.Any(cvm => cvm is VariableViewModel && ((IVariableModel)cvm).Name.Equals(addedDataset.Name, StringComparison.InvariantCultureIgnoreCase)))
                    {
                      m_VariableCollection.Items.Add(addedDataset);
                      varFound = true;
                    }
                  }
                }

              }
            }
          }
        }
      }

      return varFound;

    }

    /// <summary>
    /// Order matters. All is used for its side effect, resetting each step to a direct child of the
    /// function with no errors. SetBlockBoundaries then reassigns parents and adds unmatched-start
    /// errors. SetExtraEndTagErrors depends on those parents. The error panel and list layout
    /// refresh last.
    /// </summary>
    public void ResetStepsHierarchy()
    {
      Steps.All((step) => { step.SetNewParent(this); step.ValidationErrors.Clear(); return true; });
      SetBlockBoundaries(Steps.ToList());
      SetExtraEndTagErrors();
      RefreshStepErrors();
      RefreshListLayout();
    }

    /// <summary>
    /// Lists every validation error of every step, in step order, in the step errors panel.
    /// </summary>
    internal void RefreshStepErrors()
    {
      m_StepErrorCollection.Items.Clear();
      foreach (var step in Steps)
        foreach (var error in step.ValidationErrors)
          m_StepErrorCollection.Items.Add(new StepErrorViewModel { Step = step, ValidationError = error });
    }

    internal void RefreshListLayout()
    {
      RefreshList = false;
      RefreshList = true;
    }

    /// <summary>
    /// For each enabled block start (regions always count), scans forward, counting nested starts
    /// of the same type and their end tags. The end tag met at count zero closes the block. The
    /// steps between, end tag included, get the block as parent. Scanning resumes after the end
    /// tag, and the block's children are processed recursively. A block that never closes gets an
    /// error.
    /// </summary>
    private void SetBlockBoundaries(List<StepModelBase> steps)
    {
      int startCounter = 0;
      for (int i = 0; i < steps.Count; i++)
      {
        // if block, find end, set in between are children
        if (steps[i] is IStepBlockModel)
        {
          if (steps[i] is RegionStepModel || (steps[i] is ActivityStepModel && !((ActivityStepModel)steps[i]).IsDisabled))
          {
            IStepBlockModel parentStep = (IStepBlockModel)steps[i];

            var boundaryFound = false;
            for (int j = i + 1; j < steps.Count; j++)
            {
              // A nested start of the same type raises the counter, so in If, If, EndIf, EndIf the
              // first EndIf only lowers it and the outer If pairs with the last EndIf.
              if (((steps[i] is IStepBlockModel)) && steps[j].StepType == steps[i].StepType)
              {
                if (!((steps[j] is ActivityStepModel) && ((ActivityStepModel)steps[j]).IsDisabled))
                {
                  startCounter++;
                }
              }

              if (((steps[j] is EndRegionStepModel) || ((steps[j] is ActivityStepModel) && !((ActivityStepModel)steps[j]).IsDisabled))
                  && IsMatchingEndTag(steps[i].StepType, steps[j].StepType))
              {
                if (startCounter == 0)
                {
                  boundaryFound = true;
                  // The end tag becomes a child of its block, matching ToFunction, where the end
                  // step is written inside the block. The recursion below then handles nesting
                  // among those children.
                  for (int k = i + 1; k < j + 1; k++)
                  {
                    steps[k].SetNewParent(parentStep);
                  }
                  //start at end of previous block so that nested ifs are caught as not a boundary match <If><If><EndIf>...
                  i = j;

                  // count is 0, we're on the child level, so parse for this step and all siblings for evaluation in new parent
                  SetBlockBoundaries(steps.Where(s => s.ParentStep == parentStep && s != steps[j]).ToList());

                  break;
                }
                else
                {
                  startCounter--;
                }
              }
            }

            if (!boundaryFound)
            {
              steps[i].ValidationErrors.Add(new ValidationErrorViewModel(ValidationErrorSource.OverviewEditor, @"No matching end tag found"));
            }
          }
        }
      }
    }

    /// <summary>
    /// An end tag whose parent is still the function, or a block of another kind, gets an error. An
    /// example is an EndIf that SetBlockBoundaries placed inside a Loop.
    /// </summary>
    private void SetExtraEndTagErrors()
    {
      // Set Validation error messages for extra end tag steps
      foreach (var step in Steps)
      {
        if (IsEndTag(step.StepType))
        {
          if (step.ParentStep is FunctionViewModel || (IsNonMatchingEndTag(((StepModelBase)step.ParentStep).StepType, step.StepType)))
          {
            step.ValidationErrors.Add(new ValidationErrorViewModel(ValidationErrorSource.OverviewEditor, @"No matching start tag found"));
          }
        }
      }
    }

    /// <summary>
    /// True only for one of the five end tags that does not close parentStepType.
    /// </summary>
    private bool IsNonMatchingEndTag(StepType parentStepType, StepType stepType)
    {
      // There is a mismatched endtag, or parent is not a block
      if ((stepType == StepType.EndLoop || stepType == StepType.EndIf || stepType == StepType.EndSelect ||
           stepType == StepType.EndCase || stepType == StepType.EndRegion) && (!IsMatchingEndTag(parentStepType, stepType)))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// The five closing step types. Else is not among them.
    /// </summary>
    private bool IsEndTag(StepType stepType)
    {
      if (stepType == StepType.EndLoop || stepType == StepType.EndIf || stepType == StepType.EndSelect ||
          stepType == StepType.EndCase || stepType == StepType.EndRegion)
      {
        return true;
      }
      else return false;
    }

    /// <summary>
    /// The five opening step types. InsertNewStep never encloses a step of these types or of an end
    /// type.
    /// </summary>
    private bool IsBlockStartTag(StepType stepType)
    {
      if (stepType == StepType.Loop || stepType == StepType.If || stepType == StepType.Select ||
          stepType == StepType.Case || stepType == StepType.Region)
      {
        return true;
      }
      else return false;
    }

    /// <summary>
    /// Pairs each of the five block types with its own end tag. Every other pair, including
    /// NotRecognized as parent, is false.
    /// </summary>
    private bool IsMatchingEndTag(StepType parentStepType, StepType stepType)
    {
      if (parentStepType == StepType.Loop && stepType == StepType.EndLoop)
      {
        return true;
      }
      if (parentStepType == StepType.If && stepType == StepType.EndIf)
      {
        return true;
      }
      if (parentStepType == StepType.Select && stepType == StepType.EndSelect)
      {
        return true;
      }
      if (parentStepType == StepType.Case && stepType == StepType.EndCase)
      {
        return true;
      }
      if (parentStepType == StepType.Region && stepType == StepType.EndRegion)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Created on first use and then reused. Executing it validates all parameters and ignores the
    /// command parameter.
    /// </summary>
    public ICommand ValidateParameterNameCommand
    {
      get
      {
        if (m_ValidateParameterNameCommand == null)
        {
          m_ValidateParameterNameCommand = new RelayCommand(param => ValidateParameterNameCommandExecuted(param));
        }
        return m_ValidateParameterNameCommand;
      }
    }

    private void ValidateParameterNameCommandExecuted(object parameter)
    {
      Parameters.RunValidation();
    }


    #region IStepBlockModel

    /// <summary>
    /// The function is the root: it has no parent and always counts as expanded.
    /// </summary>
    public IStepBlockModel ParentStep
    {
      get { return null; }
    }

    public bool IsExpanded
    {
      get
      {
        return true;
      }
    }

    #endregion IStepBlockModel


    #region Step Factory Methods

    /// <summary>
    /// Conversion used by the mirror list. Loop, If, Case and Select get ActivityBlockViewModel.
    /// Comments, regions and end regions get their own view models. Every other type, listed or
    /// not, gets ActivityViewModel. A null model gives null, and index is not used.
    /// </summary>
    public StepViewModelBase CreateViewItem(StepModelBase modelItem, int index)
    {
      StepViewModelBase viewItem = null;

      if (modelItem != null)
      {
        switch (modelItem.StepType)
        {
          case StepType.Loop:
          case StepType.If:
          case StepType.Case:
          case StepType.Select:
            viewItem = new ActivityBlockViewModel(this, modelItem);
            break;

          case StepType.Comment:
            viewItem = new CommentViewModel(this, modelItem);
            break;

          case StepType.Region:
            viewItem = new RegionViewModel(this, modelItem);
            break;

          case StepType.EndRegion:
            viewItem = new EndRegionViewModel(this, modelItem);
            break;

          case StepType.Executable:
          case StepType.CreateVariable:
          case StepType.CreateType:
          case StepType.CreateArray:
          case StepType.CreateDataset:
          case StepType.CreateObject:
          case StepType.CreateJsonObject:
          case StepType.EndLoop:
          case StepType.Else:
          case StepType.EndIf:
          case StepType.EndCase:
          case StepType.EndSelect:
          case StepType.NotRecognized:
          default:
            viewItem = new ActivityViewModel(this, modelItem);
            break;
        }
      }

      return viewItem;
    }

    /// <summary>
    /// Ignores the view item and returns the model at the same index, relying on the two lists
    /// staying aligned.
    /// </summary>
    public StepModelBase GetModelItem(StepViewModelBase viewItem, int index)
    {
      return Steps[index];
    }

    #endregion Step Factory Methods

    #region Function Vars Utility Methods
    /// <summary>
    /// Returns the bare prefix when no item uses it, otherwise the prefix plus one more than the
    /// highest number found. With prefix Label, entries Label and Label3 give Label4, and Label
    /// alone gives Label2. Items whose remainder is not a number are ignored, and each item is cast
    /// to GenericViewModel.
    /// </summary>
    public string GenerateNewName(FunctionCollectionViewModel collection, string prefix)
    {
      var prefixLen = prefix.Length;
      var nextAvailable = 0;
      foreach (GenericViewModel collectionItem in collection.Items)
      {
        var name = collectionItem.DisplayText;
        if (name == null)
          continue;
        //Simple enough, there's only one of them...
        if (string.Equals(name, prefix))
        {
          if (nextAvailable < 1)
            nextAvailable = 1;
        }
        else if (name.StartsWith(prefix))
        {
          var suffix = collectionItem.DisplayText.Substring(prefixLen).TrimStart();
          int result;
          //The trimmed suffix is a valid number...
          if (int.TryParse(suffix, out result))
          {
            if (result > nextAvailable)
              nextAvailable = result;
          }
        }
      }

      nextAvailable++;
      if (nextAvailable < 2)
        return prefix;
      return prefix + nextAvailable;
    }

    /// <summary>
    /// Same numbering as GenerateNewName, applied over the labels panel with the label prefix.
    /// </summary>
    public string GenerateNewLabelName()
    {
      var prefix = R.NewLabelPrefix;
      var prefixLen = prefix.Length;
      var nextAvailable = 0;
      foreach (GenericViewModel collectionItem in m_LabelCollection.Items)
      {
        var name = collectionItem.DisplayText;
        if (name == null)
          continue;
        //Simple enough, there's only one of them...
        if (string.Equals(name, prefix))
        {
          if (nextAvailable < 1)
            nextAvailable = 1;
        }
        else if (name.StartsWith(prefix))
        {
          var suffix = collectionItem.DisplayText.Substring(prefixLen).TrimStart();
          int result;
          //The trimmed suffix is a valid number...
          if (int.TryParse(suffix, out result))
          {
            if (result > nextAvailable)
              nextAvailable = result;
          }
        }
      }

      nextAvailable++;
      if (nextAvailable < 2)
        return prefix;
      return prefix + nextAvailable;
    }

    /// <summary>
    /// Same numbering over the regions panel, but with a space before the number. Region and Region
    /// 2 give Region 3, and TrimStart lets the spaced suffix parse.
    /// </summary>
    public string GenerateNewRegionName()
    {
      var prefix = R.NewRegionPrefix;
      var prefixLen = prefix.Length;
      var nextAvailable = 0;
      foreach (GenericViewModel collectionItem in m_RegionCollection.Items)
      {
        var name = collectionItem.DisplayText;
        if (name == null)
          continue;
        //Simple enough, there's only one of them...
        if (string.Equals(name, prefix))
        {
          if (nextAvailable < 1)
            nextAvailable = 1;
        }
        else if (name.StartsWith(prefix))
        {
          var suffix = collectionItem.DisplayText.Substring(prefixLen).TrimStart();
          int result;
          //The trimmed suffix is a valid number...
          if (int.TryParse(suffix, out result))
          {
            if (result > nextAvailable)
              nextAvailable = result;
          }
        }
      };
      nextAvailable++;
      if (nextAvailable < 2)
        return prefix;
      return prefix + " " + nextAvailable;
    }

    /// <summary>
    /// Refreshes the first entry bound to the step. A step with no entry is ignored.
    /// </summary>
    private void UpdateGenericCollection(FunctionCollectionViewModel collectionModel, StepModelBase step)
    {
      foreach (GenericViewModel item in collectionModel.Items)
      {
        if (step == item.Step)
        {
          item.Refresh();
          break;
        }
      }
    }

    /// <summary>
    /// Removes the step's entries from the given panel, parses the step again and refreshes all
    /// panel views.
    /// </summary>
    private void UpdateStepChangedStatus(FunctionCollectionViewModel collection, ActivityStepModel step)
    {
      var itemsToRemove = collection
                              .Items
                              .Where(lbl => step == lbl.Step)
                              .ToList();

      collection.Items.RemoveRange(itemsToRemove);

      ParseStep(step);
      RefreshDebugPanelView();
    }

    #endregion

    #endregion Debug Panel methods

    #region Dispose
    /// <summary>
    /// Detaches every handler that InitializeFunction attached, disposes each step view model
    /// before clearing the model list, and unhooks the undo callback. Afterwards UndoRedoManager is
    /// null.
    /// </summary>
    public override void Dispose()
    {
      CommandBindings.Clear();

      // Goes through the setter, so find-and-replace and the status bar are notified once more.
      SelectedStep = null;
      if (UndoRedoManager != null)
      {
        UndoRedoManager.ResetSteps -= UndoRedoManagerStepReset;
      }
      UndoRedoManager = null;

      for (int i = 0; i < m_StepsList.Count; i++)
      {
        m_StepsList[i].Dispose();
      }
      m_Steps.Clear();
      m_StepsList.SubmitUndoItemsCollectionChanged = null;

      m_LabelCollection.AddItem -= AddLabel;
      m_LabelCollection.JumpToItem -= JumpToItem;
      m_LabelCollection.RemoveItems -= RemoveItems;
      m_LabelCollection.ShowItemProperties -= ShowItemProperties; ;

      m_RegionCollection.JumpToItem -= JumpToItem;
      m_RegionCollection.RemoveItems -= RemoveItems;

      m_CommentCollection.AddItem -= AddComment;
      m_CommentCollection.JumpToItem -= JumpToItem;
      m_CommentCollection.RemoveItems -= RemoveItems;
      m_CommentCollection.ShowItemProperties -= ShowItemProperties; ;

      m_BreakpointCollection.JumpToItem -= JumpToItem;
      m_BreakpointCollection.RemoveItems -= RemoveBreakpoints;

      m_VariableCollection.JumpToItem -= JumpToItem;
      m_VariableCollection.RemoveItems -= RemoveItems;
      m_VariableCollection.ShowItemProperties -= ShowItemProperties;
      m_VariableCollection.AddItem -= AddVariable;

      m_SessionCollection.JumpToItem -= JumpToItem;

      m_Parameters.Items.Clear();
      m_Parameters.FunctionParametersChanged -= NotifyTaskForChanges;

      base.Dispose();
    }

    #endregion Dispose
  }
}
