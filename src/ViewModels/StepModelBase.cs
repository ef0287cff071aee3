/*
 * Wraps a task step as a bindable view-model. It converts stored IStep objects into step models,
 * classifies plugin activities into StepType values, and holds per-step editor state such as
 * breakpoints, selection, editing, recorder data and validation errors. StepsFromIStepBlock
 * flattens a block tree into one list by calling FromIStep for every node, and GetStepType maps an
 * activity's runtime type to a StepType by full name, then by namespace, then by its
 * ActivityAttribute. Edits to recorder metadata go through SendPropertyEdited when the step has a
 * parent with a function, and are written straight to the step otherwise. Derived classes supply
 * AmlMarkup, Update, Clone, CopyFrom and ToIStep.
 */
using AutoMate.Plugins;
using AutoMate.Tasks;
using AutoMate.Tasks.Constructs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Xml;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.TaskBuilder.Constructs;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// The base class for all interactive steps.
    /// </summary>
    public abstract class StepModelBase : ViewModelBase, IStepModel, IEditable, IDisposable, IConvertibleToStepModel
    {
        #region Private data
        /// <summary>
        /// Changed only through IsBreakpointSet, whose setter ignores any step that is not an
        /// ActivityStepModel or whose type is Label.
        /// </summary>
        private bool m_IsBreakpointSet;
        private bool m_IsBookmarkSet;
        private bool m_IsEditing;
        private bool m_IsOnClipBoard;
        private bool m_IsErroredStep;
        private bool m_IsPausedStep;
        private bool m_IsExecuting;
        private bool m_IsSelected;
        /// <summary>
        /// Extra indentation for this step; ParentAddedIndentations gathers these values from each
        /// enclosing StepModelBase.
        /// </summary>
        private int m_AddedIndentation;
        private bool m_IsRepelledFromBottom;
        private bool m_IsRepelledFromTop;

        /// <summary>
        /// Readonly so the CollectionChanged handler attached in the constructor stays on the one
        /// collection that ValidationErrors exposes.
        /// </summary>
        private readonly ObservableCollection<ValidationErrorViewModel> m_ValidationErrors = new ObservableCollection<ValidationErrorViewModel>();
        /// <summary>
        /// -1 means no selection start has been recorded; neither selection setter raises a change
        /// notification.
        /// </summary>
        private int m_SelectionStart = -1;
        private int m_SelectionLength = 0;
        #endregion // Private data

        /// <summary>
        /// Gets the type of this step.
        /// </summary>
        public abstract StepType StepType { get; }

        /// <summary>
        /// Gets/sets the underlying AML markup.
        /// </summary>
        public abstract string AmlMarkup { get; set; }

        /// <summary>
        /// The properties of this recorded step.
        /// </summary>        
        protected RecorderStepConstruct recorderStepInfo = null;

        #region Constructor(s)
        protected StepModelBase()
        {
            // Hooked here so every add, remove or clear of a validation error re-raises
            // HasFailedValidation for bindings.
            m_ValidationErrors.CollectionChanged += ValidationErrors_CollectionChanged;
            m_AddedIndentation = 0;
            // A freshly built step starts as new; within this class ExitEditMode is where that
            // flag is cleared.
            IsNew = true;
        }
        #endregion // Constructor(s)

        #region FromIStep
        /// <summary>
        /// Generates a new <see cref="StepModelBase"/> from an <see cref="IStep"/>.
        /// </summary>
        /// <param name="iStep"></param>
        /// <returns></returns>
        internal static StepModelBase FromIStep(IStep iStep)
        {
            // Stays null when the step matches none of the branches below, and callers get that
            // null back.
            StepModelBase s = null;

            if (iStep is Comment)
            {
                s = CommentStepModel.FromComment((Comment)iStep);
            }
            else if (iStep is Region)
            {
                s = RegionStepModel.FromRegion((Region)iStep);
            }
            else if (iStep is EndRegion)
            {
                s = EndRegionStepModel.FromEndRegion((EndRegion)iStep);
            }
            else if (iStep is ExecutableBlock)
            {
                // Tested ahead of ExecutableStep, so an object that matches both types takes this
                // block branch and becomes an ActivityBlockModel.
                s = ActivityBlockModel.FromExecutableBlock((ExecutableBlock)iStep);
            }
            else if (iStep is ExecutableStep)
            {
                s = ActivityStepModel.FromExecutableStep((ExecutableStep)iStep);
            }

            // VersionId is copied only when a model was produced, so an unrecognised step yields
            // null without further work.
            if (s != null)
                s.VersionId = iStep.VersionId;

            return s;
        }
        #endregion //FromIStep

        #region StepsFromIStepBlock
        //create a list of stepmodelbases from an IStepBlock
        /// <summary>
        /// Generates a List of <see cref="StepModelBase"/>s from an <see cref="IStep"/>.
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        internal static List<StepModelBase> StepsFromIStepBlock(IStep step)
        {
            List<StepModelBase> tempList = new List<StepModelBase>();

            // Direct cast: passing a step that is not an IStepBlock throws InvalidCastException.
            IStepBlock block = (IStepBlock)step;

            //for every step in the block
            foreach (IStep childStep in block.Steps)
            {
                // A nested block recurses, so its own block model and all its descendants are
                // spliced into the list at this position.
                if (childStep is IStepBlock)
                    tempList.AddRange(StepsFromIStepBlock(childStep));
                else
                {
                    //assure that the serializer did not produce a bad indentation value
                    if (childStep.Indentation < 0) childStep.Indentation = 0;

                    // FromIStep can return null for an unrecognised type, and that null is added
                    // to the list as it is.
                    tempList.Add(FromIStep(childStep));
                }
            }

            //assure that the serializer did not produce a bad indentation value
            if (step.Indentation < 0) step.Indentation = 0;

            //create a stepmodel model of the blockstep
            StepModelBase sm = FromIStep(step);

            //insert the blockstep at the front of the list
            tempList.Insert(0, sm);

            // The result is in pre-order, each block ahead of its contents: block B holding a,
            // block C with c1, then d, gives B, a, C, c1, d. Any negative indentation on the
            // source steps has already been clamped to zero in place.
            return tempList;
        }

        #endregion // StepsFromIStepBlock

        #region GetStepType
        /// <summary>
        /// Returns step type based on the current step.
        /// </summary>
        /// <param name="activityModel"></param>
        /// <returns>StepType</returns>
        internal static StepType GetStepType(PluginActivityModel activityModel)
        {
            if (activityModel != null)
            {
                // Classification uses the runtime type of Info, not the type of the model object.
                Type type = activityModel.Info.GetType();

                // Exact full-name matches come first; the order matters because the Loop and If
                // namespace tests further down would otherwise catch LoopEndActivity,
                // BreakActivity, ElseActivity and IfEndActivity.
                if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Variable.CreateVariableActivity"))
                {
                    return StepType.CreateVariable;
                }
                else if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Array.CreateArrayActivity"))
                {
                    return StepType.CreateArray;
                }
                else if (string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.CreateObjectActivity"))
                {
                    return StepType.CreateObject;
                }
                else if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Label.LabelActivity"))
                {
                    return StepType.Label;
                }
                else if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.If.ElseActivity"))
                {
                    return StepType.Else;
                }
                else if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Loop.LoopEndActivity"))
                {
                    return StepType.EndLoop;
                }
                else if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Loop.BreakActivity"))
                {
                    // Break sits in the Loop namespace but is treated as an ordinary executable
                    // step rather than as a loop opener.
                    return StepType.Executable;
                }
                else if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.If.IfEndActivity"))
                {
                    return StepType.EndIf;
                }
                else if (string.Equals(type.Namespace, "AutoMate.Plugins.Core.Activities.Loop"))
                {
                    // Any other type in the Loop namespace counts as a loop opener.
                    return StepType.Loop;
                }
                else if (string.Equals(type.Namespace, "AutoMate.Plugins.Core.Activities.If"))
                {
                    // Likewise any remaining type in the If namespace counts as an If opener.
                    return StepType.If;
                }
                else if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Select.SelectEndActivity"))
                {
                    return StepType.EndSelect;
                }
                else if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Select.CaseEndActivity"))
                {
                    return StepType.EndCase;
                }
                else if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Select.SelectActivity"))
                {
                    return StepType.Select;
                }
                else if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Select.CaseActivity"))
                {
                    return StepType.Case;
                }
                else if ((string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.DerivedActivity")) || string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.DefineActivity"))
                {
                    return StepType.CreateType;
                }
                else if ((string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Dataset.CreateDatasetActivity")) || string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Dataset.CloneDatasetActivity"))
                {
                    return StepType.CreateDataset;
                }
                else if (string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.JsonCreateActivity"))
                {
                    return StepType.CreateJsonObject;
                }
                else
                {
                    //BLOCKSTEPTYPES
                    List<ActivityAttribute> attributes = type.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().ToList();
                    // Default for a type with no ActivityAttribute; Command matches neither test
                    // below, so such a type ends up as Executable.
                    ActivityType activityType = ActivityType.Command;

                    if (attributes.Count > 0)
                    {
                        // Only the first attribute is read, and with inherit set to false
                        // attributes declared on base classes are not seen.
                        activityType = attributes[0].Type;
                    }

                    if (activityType == ActivityType.For)
                    {
                        return StepType.Loop;
                    }
                    else if (activityType == ActivityType.If)
                    {
                        return StepType.If;
                    }

                    // Example: a type marked with an ActivityAttribute whose Type is For returns
                    // Loop, while a type with no attribute at all returns Executable.
                    return StepType.Executable;
                }
            }

            // Only a null model reaches here; every non-null model gets some StepType above.
            return StepType.NotRecognized;
        }
        #endregion // GetStepType

        #region IsStepEditable
        /// <summary>
        /// Returns whether the step can be edited.
        /// </summary>
        /// <returns></returns>
        internal bool IsStepEditable()
        {
            // Only EndRegion steps are excluded; every other StepType, NotRecognized included,
            // counts as editable.
            return this.StepType != StepType.EndRegion;
        }
        #endregion // IsStepEditable

        #region CopyFrom
        protected abstract StepModelBase CopyFrom(StepModelBase source);
        #endregion //CopyFrom

        #region Update
        /// <summary>
        /// Called whenever the <see cref="AmlMarkup"/> variable is changed.
        /// Sets the variables within the XML markup to null.
        /// </summary>
        internal abstract void Update();
        #endregion // Update

        #region Clone
        public abstract StepModelBase Clone();
        #endregion // Clone

        #region ToIStep
        /// <summary>
        /// Converts the current <see cref="StepModelBase"/> to an <see cref="IStep"/>.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public abstract IStep ToIStep(IStepBlock parent);
        #endregion

        #region IsNew
        /// <summary>
        /// Gets a value telling whether step is new and still in EditMode
        /// </summary>
        public bool IsNew { get; protected set; }
        #endregion // IsNew

        #region VersionID
        /// <summary>
        /// Gets/sets the VersionID for this plugin
        /// </summary>
        public string VersionId { get; set; }
        #endregion // VersionId

        #region IsBreakpointSet
        /// <summary>
        /// Gets or sets the breakpoint state of the given step.
        /// </summary>
        public bool IsBreakpointSet
        {
            get
            {
                return m_IsBreakpointSet;
            }
            set
            {
                // All three conditions must hold; a request on a Label or on a step that is not an
                // ActivityStepModel is dropped with no notification.
                if (m_IsBreakpointSet != value && this is ActivityStepModel && this.StepType != StepType.Label)
                {
                    m_IsBreakpointSet = value;
                    RaisePropertyChanged("IsBreakpointSet");
                    // The owning function is told after the flag and notification change, passing
                    // this step; with no parent only the local flag changes.
                    if (ParentStep != null)
                        ParentStep.Function.ToggleBreakpoint(this);
                }
            }
        }
        #endregion //IsBreakpointSet

        #region IsBookmarkSet
        /// <summary>
        /// Gets or sets the bookmark state of the given step.
        /// </summary>
        public bool IsBookmarkSet
        {
            get
            {
                return m_IsBookmarkSet;
            }
            set
            {
                if (!(m_IsBookmarkSet == value))
                {
                    m_IsBookmarkSet = value;
                    RaisePropertyChanged("IsBookmarkSet");
                }
            }
        }
        #endregion //IsBookmarkSet

        #region IsEditing
        /// <summary>
        /// Gets or sets the editing state for a given step.
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return m_IsEditing;
            }
            set
            {
                if (!(m_IsEditing == value))
                {
                    m_IsEditing = value;
                    RaisePropertyChanged("IsEditing");
                }
            }
        }
        #endregion //IsEditing

        #region IsOnClipBoard
        /// <summary>
        /// Gets/Sets whether or not the step is on the clipboard.
        /// </summary>
        public bool IsOnClipBoard
        {
            get
            {
                return m_IsOnClipBoard;
            }
            set
            {
                if (!(m_IsOnClipBoard == value))
                {
                    m_IsOnClipBoard = value;
                    RaisePropertyChanged("IsOnClipBoard");
                }
            }
        }
        #endregion //IsOnClipBoard

        #region IsErroredStep
        /// <summary>
        /// Gets or sets the errored state of the step.
        /// </summary>
        public bool IsErroredStep
        {
            get
            {
                return m_IsErroredStep;
            }
            set
            {
                if (!(m_IsErroredStep == value))
                {
                    m_IsErroredStep = value;
                    RaisePropertyChanged("IsErroredStep");
                }
            }
        }
        #endregion //IsErroredStep

        #region IsPausedStep
        /// <summary>
        /// Gets or sets the paused state of the step.
        /// </summary>
        public bool IsPausedStep
        {
            get
            {
                return m_IsPausedStep;
            }
            set
            {
                if (!(m_IsPausedStep == value))
                {
                    m_IsPausedStep = value;
                    RaisePropertyChanged("IsPausedStep");
                }
            }
        }
        #endregion //IsPausedStep

        #region IsExecuting
        /// <summary>
        /// Gets or sets the execution state of the step.
        /// </summary>
        public bool IsExecuting
        {
            get
            {
                return m_IsExecuting;
            }
            set
            {
                if (!(m_IsExecuting == value))
                {
                    m_IsExecuting = value;
                    RaisePropertyChanged("IsExecuting");
                }
            }
        }
        #endregion //IsExecuting

        #region ParentAddedIndentations

        /// <summary>
        /// This takes the parent steps and makes a list of the added indentations
        /// Crucial for variable parent ownership
        /// </summary>
        public List<int> ParentAddedIndentations
        {
            get
            {
                // Builds the list from the outermost enclosing step down to the immediate parent.
                // Example: a step inside P (AddedIndentation 2), which sits inside G
                // (AddedIndentation 1, whose parent is not a StepModelBase), gets [1, 2].
                List<int> parentAddedIndentations = new List<int>();
                // Recursion stops at the first parent that is not a StepModelBase, such as a
                // top-level step list, which adds nothing.
                if (this.ParentStep is StepModelBase)
                {
                    StepModelBase parentStepModel = (StepModelBase)this.ParentStep;
                    // Copied into a new list so appending the parent's value leaves the list the
                    // parent returned untouched.
                    parentAddedIndentations = new List<int>(parentStepModel.ParentAddedIndentations);
                    parentAddedIndentations.Add(parentStepModel.AddedIndentation);
                }
                return parentAddedIndentations;
            }
        }
        #endregion // ParentAddedIndentations

        #region SelectionStart
        public int SelectionStart
        {
            get { return m_SelectionStart; }
            // No change notification is raised for selection values, so bindings are not told when
            // code changes them.
            set
            {
                if (!(m_SelectionStart == value))
                {
                    m_SelectionStart = value;
                }
            }
        }
        #endregion //SelectionStart

        #region SelectionLength
        public int SelectionLength
        {
            get { return m_SelectionLength; }
            set
            {
                if (!(m_SelectionLength == value))
                {
                    m_SelectionLength = value;
                }
            }
        }
        #endregion //SelectionLength

        #region IsRecorderStep
        /// <summary>
        /// Flag indicating if this step was recorded.
        /// </summary>
        public virtual bool IsRecorderStep
        {
            get
            {
                // True whenever RecorderStepInfo is non-null; that property is virtual, so an
                // override changes this result too.
                if (RecorderStepInfo == null)
                {
                    return false;
                }
                return true;
            }
        }
        #endregion // IsRecorderStep

        #region RecorderStepInfo
        /// <summary>
        /// The properties of this recorded step.
        /// </summary>
        public virtual RecorderStepConstruct RecorderStepInfo
        {
            get { return recorderStepInfo; }
            set
            {
                // The setter is unguarded and raises no notification, so bindings on
                // IsRecorderStep are not refreshed by it.
                recorderStepInfo = value;
            }
        }
        #endregion // RecorderStepInfo

        internal void SendPropertyEdited(FunctionViewModel function, string propertyName, object newValue)
        {
            // Rather than setting the property itself, the change is packaged with the target,
            // property name and new value and handed to the function's Submit.
            UndoRedoProperty undoRedoObject = new UndoRedoProperty();
            undoRedoObject.UndoRedoObject = this;
            undoRedoObject.PropertyName = propertyName;
            undoRedoObject.NewValue = newValue;
            function.Submit(undoRedoObject);
        }

        #region AddRecordingProperties
        /// <summary>
        /// Assigns a step the Recording properties link (AM_RecorderProperties attribute)
        /// </summary>
        /// <param name="recordingID">the id of the recording</param>
        public void AddRecordingProperties(string recordingID)
        {
            // Comment steps keep recorder data inside their comment text instead of in AML markup.
            if (this.StepType == StepType.Comment)
            {
                CommentStepModel comment = this as CommentStepModel;
                // A step reporting Comment that is not a CommentStepModel is left unchanged.
                if (comment != null)
                {
                    // Example: comment text Start with recording id R1 becomes Start
                    // RECORDINGID="R1".
                    string newComment = comment.Comment + " RECORDINGID=\"" + recordingID + "\"";
                    // With a parent function the edit goes through SendPropertyEdited; a detached
                    // step has SerializerComment written directly.
                    if (ParentStep != null && ParentStep.Function != null)
                    {
                        SendPropertyEdited(ParentStep.Function, "SerializerComment", newComment);
                    }
                    else
                    {
                        comment.SerializerComment = newComment;
                    }
                }
            }
            else
            {
                //get the aml markup
                XmlDocument doc = new XmlDocument();
                // AmlMarkup must hold well-formed XML with a root element, or LoadXml throws
                // before anything is changed.
                doc.LoadXml(this.AmlMarkup);

                //if there are no preexisting recording properties, creat the attribute.  
                XmlElement amlRoot = doc.DocumentElement;
                doc.PreserveWhitespace = true;

                // Region and EndRegion steps store only the recording id in a RECORDINGID
                // attribute; every other step uses AM_RECORDERPROPERTIES.
                if (this.StepType == StepType.Region || this.StepType == StepType.EndRegion)
                {
                    XmlAttribute recordingId;
                    if (amlRoot.Attributes == null || amlRoot.Attributes["RECORDINGID"] == null)
                    {
                        // Created through the root's owner document, because an attribute has to
                        // belong to the same document as the element it is appended to.
                        recordingId = amlRoot.OwnerDocument.CreateAttribute("RECORDINGID");
                        recordingId.Value = recordingID;
                        amlRoot.Attributes.Append(recordingId);
                    }
                    else
                    {
                        recordingId = amlRoot.Attributes["RECORDINGID"];
                        // An existing RECORDINGID is overwritten rather than duplicated.
                        recordingId.Value = recordingID;
                    }
                }
                else
                {
                    XmlAttribute properties;
                    if (amlRoot.Attributes == null || amlRoot.Attributes["AM_RECORDERPROPERTIES"] == null)
                    {
                        properties = amlRoot.OwnerDocument.CreateAttribute("AM_RECORDERPROPERTIES");
                        // A step with no recorder properties yet gets a fresh GUID step id and the
                        // fixed label Added Step, e.g. RecordID=R1,StepID=<new
                        // guid>,StepLabel=Added Step.
                        properties.Value = string.Format(string.Format("RecordID={0},StepID={1},StepLabel=Added Step", recordingID, Guid.NewGuid()));
                        amlRoot.Attributes.Append(properties);
                    }
                    else
                    {
                        properties = amlRoot.Attributes["AM_RECORDERPROPERTIES"];
                        // Existing properties keep the step id and label taken from
                        // RecorderStepInfo and change only the record id, so this path expects
                        // RecorderStepInfo to be non-null.
                        properties.Value = string.Format("RecordID=" + recordingID + ",StepID=" + this.RecorderStepInfo.StepID + ",StepLabel=" + this.RecorderStepInfo.StepLabel);
                    }
                }

                if (ParentStep != null && ParentStep.Function != null)
                {
                    // The root element, serialized with its new or updated attribute, replaces the
                    // whole markup.
                    SendPropertyEdited(ParentStep.Function, "AmlMarkup", amlRoot.OuterXml);
                }
                else
                {
                    this.AmlMarkup = amlRoot.OuterXml;
                }
            }
        }
        #endregion //AddRecordingProperties

        #region StripRecordingProperties
        /// <summary>
        /// Removes AM_RecorderProperties attribute for the step.
        /// </summary>
        public void StripRecordingProperties()
        {
            // Nothing is stripped unless RecorderStepInfo is set, though the field is still
            // cleared at the end in that case.
            if (this.IsRecorderStep)
            {
                if (this.StepType == StepType.Comment)
                {
                    //strip the recording id from the comment;
                    CommentStepModel comment = this as CommentStepModel;
                    if (comment != null)
                    {
                        if (ParentStep != null && ParentStep.Function != null)
                        {
                            // Sets the serialized text back to the Comment value, through the
                            // function when there is one and directly otherwise.
                            SendPropertyEdited(ParentStep.Function, "SerializerComment", comment.Comment);
                        }
                        else
                        {
                            comment.SerializerComment = comment.Comment;
                        }
                    }

                }
                else
                {
                    // Null or empty markup skips the XML work, leaving only the reset of
                    // recorderStepInfo.
                    if (!string.IsNullOrEmpty(this.AmlMarkup))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(this.AmlMarkup);

                        XmlNode amlRoot = doc.DocumentElement;

                        // At most one attribute is removed per call: AM_RECORDERPROPERTIES takes
                        // precedence, and RECORDINGID is removed only when the former is absent.
                        if (amlRoot.Attributes != null && amlRoot.Attributes["AM_RECORDERPROPERTIES"] != null)
                        {
                            amlRoot.Attributes.Remove(amlRoot.Attributes["AM_RECORDERPROPERTIES"]);
                        }
                        else if (amlRoot.Attributes != null && amlRoot.Attributes["RECORDINGID"] != null)
                        {
                            amlRoot.Attributes.Remove(amlRoot.Attributes["RECORDINGID"]);
                        }
                        else
                        {
                            // Returning here also skips the reset of recorderStepInfo at the end
                            // of the method.
                            return;
                        }

                        if (ParentStep != null && ParentStep.Function != null)
                        {
                            SendPropertyEdited(ParentStep.Function, "AmlMarkup", amlRoot.OuterXml);
                        }
                        else
                        {
                            this.AmlMarkup = amlRoot.OuterXml;
                        }
                    }
                }
            }
            // Writes the field directly, so any override of the virtual RecorderStepInfo setter is
            // not involved.
            this.recorderStepInfo = null;
        }
        #endregion //StripRecordingProperties

        #region ToStepModel
        public StepModelBase ToStepModel()
        {
            // The step already is a step model, so conversion returns the same instance.
            return this;
        }
        #endregion //ToStepModel

        #region SetNewParent
        /// <summary>
        /// Sets the parent of this step
        /// </summary>
        /// <param name="newParent"></param>
        public void SetNewParent(IStepBlockModel newParent)
        {
            // ParentStep has a private setter, so outside this class the parent changes only
            // through this method.
            if (this.ParentStep != newParent)
            {
                this.ParentStep = newParent;
            }
        }
        #endregion //SetNewParent

        #region ParentStep
        /// <summary>
        /// Gets the parent of this instance. This should be a block type or a stepblocklist if this is the top level.
        /// </summary>
        public IStepBlockModel ParentStep { get; private set; }
        #endregion //ParentStep

        #region IsSelected
        /// <summary>
        /// Gets/Sets whether this instance is selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_IsSelected;
            }
            set
            {
                if (!(m_IsSelected == value))
                {
                    m_IsSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }
        #endregion //IsSelected

        public int AddedIndentation
        {
            get { return m_AddedIndentation; }
            set
            {
                if (!(m_AddedIndentation == value))
                {
                    m_AddedIndentation = value;
                    RaisePropertyChanged("AddedIndentation");
                }

            }
        }
        #region StepIndex
        public int StepIndex
        {
            get
            {
                // Returns 0 with no parent; otherwise the position in the function's flat step
                // list, or -1 from IndexOf when the step is not in it, so 0 can mean either no
                // parent or the first step.
                int returnIndex = 0;
                if (ParentStep != null)
                {
                    // Reads ParentStep.Function without a null check, unlike
                    // AddRecordingProperties, so a parent is expected to have a function here.
                    returnIndex = ParentStep.Function.Steps.IndexOf(this);
                }
                return returnIndex;
            }

        }

        #endregion StepIndex

        #region IsRepelledFromBottom
        public bool IsRepelledFromBottom
        {
            get
            {
                return m_IsRepelledFromBottom;
            }
            set
            {
                if (!(m_IsRepelledFromBottom == value))
                {
                    m_IsRepelledFromBottom = value;
                    RaisePropertyChanged("IsRepelledFromBottom");
                }

            }
        }
        #endregion  IsRepelledFromBottom

        #region IsRepelledFromTop
        public bool IsRepelledFromTop
        {
            get
            {
                return m_IsRepelledFromTop;
            }
            set
            {
                if (!(m_IsRepelledFromTop == value))
                {
                    m_IsRepelledFromTop = value;
                    RaisePropertyChanged("IsRepelledFromTop");
                }

            }
        }
        #endregion  IsRepelledFromTop


        #region ValidationErrors

        public bool HasFailedValidation
        {
            // Kept current for bindings by ValidationErrors_CollectionChanged, which re-raises
            // this name on every collection change.
            get { return this.ValidationErrors.Count > 0; }
        }

        public ObservableCollection<ValidationErrorViewModel> ValidationErrors
        {
            get { return m_ValidationErrors; }
        }

        private void ValidationErrors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged("HasFailedValidation");
        }
        #endregion // ValidationErrors


        internal virtual bool HandleDoubleClick()
        {
            // Default double-click enters edit mode and reports the click as handled; derived
            // steps may override this.
            IsEditing = true;
            return true;
        }

        internal virtual void ExitEditMode()
        {
            IsEditing = false;
            // Leaving edit mode also ends the new state, so IsNew stays true only until the first
            // exit from editing.
            IsNew = false;
        }

    }
}
