/*
 * Represents one activity step in the editor as a view model that raises change notifications,
 * holding the step's parsed AML parameters and the plugin activity model that interprets them.
 * Instances come from the static factories or from a loaded ExecutableStep, and ToIStep turns them
 * back into executable steps; a step whose AML matches no known activity keeps the raw text in
 * m_OriginalAML instead. Assigning the plugin model and then the AML runs Update, which rebuilds
 * the custom, plain and bold-formatted descriptions, refreshes the dataset, structure and session
 * flags, and notifies the owning function. Markup typed into AmlMarkup is credential-sanitized and
 * reparsed, and a change between block and non-block activity kinds swaps this step for a new
 * model of the other kind.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Xml;
using AutoMate.Plugins.UI;
using AutoMate.TaskBuilder.Stubs;
using AutoMate.Constructs.v11;
using AutoMate.Plugins;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.Tasks;
using AutoMate.TaskBuilder.Commands;
using AutoMate.Resources.TaskBuilder;
using AutoMate.Tasks.Constructs;
using System.ComponentModel.Design;
using AutoMate.Utilities.v11;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// The plugin model must be set before the AML, because the Aml setter and Update read
    /// m_ActivityModel.Info.
    /// </summary>
    public class ActivityStepModel : StepModelBase
    {
        /// <summary>
        /// Above this many double quotes, UpdateDescription copies the description unchanged
        /// instead of bolding quoted values.
        /// </summary>
        private const int MAX_NUMBER_DOUBLE_QUOTATIONS = 20;
        /// <summary>
        /// Backing field for IsDisabled; it is also copied in and out of ExecutableStep by
        /// FromExecutableStep and ToIStep.
        /// </summary>
        protected  bool m_IsDisabled;
        /// <summary>
        /// Re-entrancy guard: it is true while the AmlMarkup setter shows a dialog, and the setter
        /// ignores any value pushed to it during that time.
        /// </summary>
        private bool m_IsMessageBoxOpen = false;
        /// <summary>
        /// Plain description text with any {bb}/{ii} style tags removed.
        /// </summary>
        private string m_Description;
        /// <summary>
        /// Parsed AML parameters; null for a step created by CreateUnknownStep.
        /// </summary>
        private AmlParam m_Aml;
        /// <summary>
        /// Description text with bold markers such as {bb} and {/bb} around quoted values.
        /// </summary>
        private string m_FormattedDescription;
        /// <summary>
        /// Text supplied by the activity's data binder during Update; null when there is no model
        /// or AML.
        /// </summary>
        private string m_CustomDescription;
        protected PluginActivityModel m_ActivityModel;
        /// <summary>
        /// Builds a step with the default parameters for the activity, obtained from
        /// AmPluginComponent.CreateParam on the activity info.
        /// </summary>
        public static ActivityStepModel Create(PluginActivityModel activityModel, bool markAsNew = true)
        {
            return Create(activityModel, AmPluginComponent.CreateParam(activityModel.Info), markAsNew);
        }

        /// <summary>
        /// Update sets the plugin model first and then the AML, and that assignment runs the Aml
        /// setter, which refreshes descriptions and variables before IsNew is set.
        /// </summary>
        protected static ActivityStepModel Create(PluginActivityModel activityModel, AmlParam aml,
            bool markAsNew = true)
        {
            var model = new ActivityStepModel();
            model.Update(activityModel, aml);
          
            model.IsNew = markAsNew;
            return model;
        }

        /// <summary>
        /// Parses the AML text, binds it to the activity and applies that activity's constraints
        /// before the model is built. IsNew is set again afterwards because the inner Create call
        /// uses its default of true.
        /// </summary>
        public static ActivityStepModel Create(PluginActivityModel activityModel, string aml,
            bool markAsNew = true)
        {
            var parm = AmPluginComponent.CreateParam(aml);
            parm.Activity = activityModel.Info;
            parm.ApplyActivityConstraints();
            var stepModel = Create(activityModel, parm);
            stepModel.IsNew = markAsNew;
            return stepModel;
        }

        /// <summary>
        /// Creates a placeholder for AML that matches no activity: Description becomes the
        /// unknown-step text, and the raw AML is kept so AmlMarkup and ToIStep can return it
        /// unchanged.
        /// </summary>
        public static ActivityStepModel CreateUnknownStep(string aml)
        {
            var stepModel = new ActivityStepModel();
            stepModel.UpdateDescription(null, null);
            stepModel.m_OriginalAML = aml;
            return stepModel;
        }

        /// <summary>
        /// Converts a stored executable step into a view model and picks the known or unknown form
        /// depending on whether any activity claims the AML.
        /// </summary>
        public static ActivityStepModel FromExecutableStep(ExecutableStep executableStep)
        {
            AmlParam aml = AmPluginComponent.CreateParam(executableStep.Aml);

            var info = App.Instance.GetActivityInfo(aml);
            ActivityStepModel stepModel = null;
            if (info != null)
            {
                // The false flag keeps loaded steps from being marked as new.
                stepModel = Create(App.Instance.GetActivityModel(info.GetType()), executableStep.Aml, false);
                stepModel.IsDisabled = executableStep.IsDisabled;
                // Indentation is a level count times the width unit, clamped at zero; for example
                // level 2 with a unit of 20 gives 40, and level -1 gives 0.
                stepModel.AddedIndentation = Math.Max(0, executableStep.Indentation * App.Instance.Preferences.IndentationWidthUnit);
            }
            else
            {
                stepModel = CreateUnknownStep(executableStep.Aml);
            }

            // Recorder properties are read from the AML for known and unknown steps alike, but are
            // only attached when present.
            string recorderParameters = aml.GetString("AM_RECORDERPROPERTIES");
            if (!string.IsNullOrEmpty(recorderParameters))
            {
                stepModel.recorderStepInfo = new RecorderStepConstruct(recorderParameters);
            }
            return stepModel;
        }

        /// <summary>
        /// Raw AML text kept for unknown steps; AmlMarkup and ToIStep fall back to it when Aml is
        /// null.
        /// </summary>
        protected string m_OriginalAML = string.Empty;

        /// <summary>
        /// Protected so instances are built through the factories or Clone.
        /// </summary>
        protected ActivityStepModel()
        {
            
        }

        /// <summary>
        /// Turning a step on again does not restore editing mode.
        /// </summary>
        public bool IsDisabled
        {
            get { return m_IsDisabled; }
            set
            {
                if (m_IsDisabled != value)
                {
                    m_IsDisabled = value;
                    RaisePropertyChanged(nameof(IsDisabled));
                    if (value)
                        IsEditing = false; ///Disables editing mode if the Step is disabled
                }
            }
        }

        public string Description
        {
            get { return m_Description; }
            set
            {
                if (!string.Equals(m_Description, value))
                {
                    m_Description = value;
                    RaisePropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// Assigning a different AML object can also switch the plugin model when the AML names
        /// another activity, then reruns Update. Assigning the same reference does nothing, so no
        /// Update runs.
        /// </summary>
        public AmlParam Aml
        {
            get { return m_Aml; }
            set
            {
                if (m_Aml != value)
                {
                    m_Aml = value;
                    // A null info leaves the current plugin model in place.
                    ActivityInfo info = App.Instance.GetActivityInfo(m_Aml);
                    if (info != null && info != m_ActivityModel.Info) 
                    {
                        PluginActivityModel model = App.Instance.GetActivityModel(info.GetType());
                        PluginActivityModel = model; ;
                    }
                    // Update runs after the possible model switch so the descriptions and
                    // variables are built with the matching activity.
                    Update();
                    RaisePropertyChanged(nameof(Aml));
                    RaisePropertyChanged(nameof(AmlMarkup));
                }
            }
        }

        public string FormattedDescription
        {
            get { return m_FormattedDescription; }
            set
            {
                if (!string.Equals(m_FormattedDescription, value))
                {
                    m_FormattedDescription = value;
                    RaisePropertyChanged(nameof(FormattedDescription));
                }
            }
        }

        public string CustomDescription
        {
            get { return m_CustomDescription; }
            set
            {
                if (!string.Equals(m_CustomDescription, value))
                {
                    m_CustomDescription = value;
                    RaisePropertyChanged(nameof(CustomDescription));
                }
            }
        }

        public PluginActivityModel PluginActivityModel
        {
            get { return this.m_ActivityModel; }
            set
            {
                if (this.m_ActivityModel != value)
                {
                    this.m_ActivityModel = value;
                    RaisePropertyChanged(nameof(PluginActivityModel));
                    RaisePropertyChanged(nameof(ActivityName));
                    RaisePropertyChanged(nameof(ActionName));
                    RaisePropertyChanged("Icon");
                    RaisePropertyChanged("IsActive");
                }
            }
        }

        /// <summary>
        /// Computed on each read from the current plugin model.
        /// </summary>
        public override StepType StepType { get { return GetStepType(m_ActivityModel); } }

        /// <summary>
        /// Reading returns the AML as indented XML for display; writing parses edited text back
        /// into the step.
        /// </summary>
        public override string AmlMarkup
        {
            get
            {
                if (Aml != null)
                {
                    // Whitespace is preserved so the existing whitespace nodes can be rewritten
                    // with tab indentation by GetFormedMarkup.
                    XmlDocument containerDocument = new XmlDocument() { PreserveWhitespace = true };
                    var amlMarkupNoCDATA = Aml.MarkupNoCDATA;
                
                    try
                    {
                        containerDocument.LoadXml(amlMarkupNoCDATA);
                        // Only whitespace nodes that already exist are reindented; none are
                        // inserted.
                        if (containerDocument.FirstChild.HasChildNodes)
                        {
                            GetFormedMarkup(containerDocument.FirstChild,1);
                        }
                        return containerDocument.OuterXml;
                    }
                    catch
                    {
                        // Markup that is not well-formed XML is shown as-is rather than failing.
                        return amlMarkupNoCDATA;
                    }
                }
                else
                {
                    // Unknown steps show their original text.
                    return m_OriginalAML;
                }
            }
            set
            {
                // The comparison is against the CDATA-free markup, the same form the getter starts
                // from, and the value is ignored while a dialog from this setter is open.
                if (m_Aml?.MarkupNoCDATA != value && !m_IsMessageBoxOpen)
                {
                    try
                    {
                        var sanitizedValue = value;
                        // The returned count is the number of credential references removed from
                        // the text; when it is zero the value is used unchanged.
                        var blocked = CredentialConstruct.SanitizeText(ref sanitizedValue, App.Instance.MainWorkSpace.SystemParameters.GetAMLCredentialNames());
                        if (blocked > 0)
                        {
                            m_IsMessageBoxOpen = true;
                            MessageBoxHelper.ShowMessageBox(string.Format(R.CredentialsRemovedfromEdit, value), R.CredentialUnauthorizedCaption, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
                            // After the warning, the rest of the setter works on the sanitized
                            // text.
                            value = sanitizedValue;
                            m_IsMessageBoxOpen = false;
                        }
                        // The field is assigned directly, not through the Aml setter, so Update is
                        // called explicitly further down.
                        m_Aml = AmPluginComponent.CreateParam(value);
                        var info = App.Instance.GetActivityInfo(m_Aml);
                        // Unrecognized AML shows a warning, but processing continues with the
                        // current plugin model.
                        if (info == null)
                        {
                            m_IsMessageBoxOpen = true;
                            MessageBoxHelper.ShowMessageBox(string.Format(R.DialogInvalidAMLMessageFormat, value),
                                    R.DialogInvalidAMLTitle, MessageBoxHelperButton.OK,
                                    MessageBoxHelperImage.Exclamation);
                            m_IsMessageBoxOpen = false;
                        }
                        else if(info != m_ActivityModel.Info)
                        {
                            // If, Loop, Case and Select form the block group; a change within the
                            // group, or within the non-block group, updates this model in place.
                            PluginActivityModel model = App.Instance.GetActivityModel(info.GetType());
                            var currentStepType = GetStepType(model);
                            if (this.StepType == TaskBuilder.StepType.Case || this.StepType == TaskBuilder.StepType.If || this.StepType == TaskBuilder.StepType.Loop || this.StepType == TaskBuilder.StepType.Select)
                            {
                                if (currentStepType == TaskBuilder.StepType.Case || currentStepType == TaskBuilder.StepType.If || currentStepType == TaskBuilder.StepType.Loop || currentStepType == TaskBuilder.StepType.Select)
                                {
                                    // Because m_Aml already holds the new object, the Aml
                                    // assignment inside Update(model, aml) changes nothing and
                                    // only the plugin model is switched.
                                    Update(model, m_Aml);
                                }
                                else
                                {
                                    //this step is going to convert to an activity step,
                                    //since the current step model is a block step model for if/else/loop steps
                                    ParentStep.Function.AddSteps(new List<StepModelBase>() {FromExecutableStep(new ExecutableStep(null, m_Aml.MarkupNoCDATA)) }, StepIndex,false);
                                    ParentStep.Function.RemoveSteps(new List<StepModelBase>() {this });
                                    // Returning here skips the refresh below, because this model
                                    // has been replaced by a new one at the same StepIndex.
                                    return;
                                }
                            }
                            else
                            {
                                if (currentStepType == TaskBuilder.StepType.Case || currentStepType == TaskBuilder.StepType.If || currentStepType == TaskBuilder.StepType.Loop || currentStepType == TaskBuilder.StepType.Select)
                                {
                                    // A non-block step that becomes If, Loop, Case or Select is
                                    // replaced by a block model built from the same markup at the
                                    // same index.
                                    ParentStep.Function.AddSteps(new List<StepModelBase>() { ActivityBlockModel.FromExecutableBlock(new ExecutableBlock(null, m_Aml.MarkupNoCDATA)) }, StepIndex, false);
                                    ParentStep.Function.RemoveSteps(new List<StepModelBase>() { this });
                                    return;
                                } else
                                    Update(model, m_Aml);
                            }
                        }

                        // The parameters are bound to whichever activity is current after the
                        // switch and are constrained by it.
                        m_Aml.Activity = m_ActivityModel.Info;
                        m_Aml.ApplyActivityConstraints();
                        // Needed because the field was set directly above.
                        Update();

                        // Unlike FromExecutableStep, this clears the recorder info when the edited
                        // AML no longer carries recorder properties.
                        var recorderProperties = m_Aml.GetString("AM_RECORDERPROPERTIES");
                        if (!string.IsNullOrEmpty(recorderProperties))
                        {
                            recorderStepInfo = new RecorderStepConstruct(recorderProperties);
                        }
                        else
                        {
                            recorderStepInfo = null;
                        }
                        // AmlMarkup is raised so the editor shows the reformatted text, and
                        // ImageSource because the activity may have changed.
                        RaisePropertyChanged(nameof(AmlMarkup));
                        RaisePropertyChanged(nameof(ImageSource));
                    }
                    catch (Exception err)
                    {
                        // Any parse or update failure is reported in a dialog, with the guard set
                        // so a value pushed during the dialog is ignored.
                        m_IsMessageBoxOpen = true;
                        MessageBoxHelper.ShowMessageBox(err.Message, R.DialogInvalidAMLTitle,
                                MessageBoxHelperButton.OK,
                                MessageBoxHelperImage.Exclamation);
                        m_IsMessageBoxOpen = false;
                    }
                }
              
            }
        }

        /// <summary>
        /// Shows the action's icon when the activity is available, otherwise the invalid-step icon.
        /// </summary>
        public IconBitmapDecoder ImageSource
        {
            get
            {
                if (m_ActivityModel != null && m_ActivityModel.IsAvailable)
                {
                    return m_ActivityModel.Action.ImageSource;
                }
                else
                {
                    // The resource icon is saved to a memory stream and rewound so it can be
                    // decoded from the start.
                    using (Stream ImageStream = new MemoryStream())
                    {
                        R.InvalidStepIcon.Save(ImageStream);
                        ImageStream.Position = 0;

                        // OnLoad makes the decoder read all data at once, so the stream can be
                        // disposed when the using block ends.
                        var decoder = BitmapDecoder.Create(ImageStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        return (IconBitmapDecoder)decoder;
                    };
                }
            }
        }

        /// <summary>
        /// Empty for unknown steps.
        /// </summary>
        public string ActivityName
        {
            get
            {
                if (m_ActivityModel != null)
                {
                    return m_ActivityModel.Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Falls back to the unrecognized label when there is no plugin model.
        /// </summary>
        public string ActionName
        {
            get
            {
                if (m_ActivityModel != null)
                {
                    return m_ActivityModel.Action.Name;
                }
                else
                {
                    return R.CommonUnrecognized;
                }
            }
        }
        /// <summary>
        /// Collection of the datasets that are created by this step
        /// </summary> 
        private readonly List<CollectionDatasetAttributes> m_DatasetCreated = new List<CollectionDatasetAttributes>();

        /// <summary>
        /// Collection of the structures that are created by this step
        /// </summary> 
        private readonly List<CollectionStructureAttributes> m_StructureCreated = new List<CollectionStructureAttributes>();


        ///<summary>
        /// Read only collection of datasets created by this step
        /// </summary> 
        public List<CollectionDatasetAttributes> DatasetCreated
        {
            // Returns the same list instance that UpdateVariablesSection adds to and removes from.
            get { return this.m_DatasetCreated; }
        }

        /// <summary>
        /// Read only collection of structures created by this step
        /// </summary>  
        public List<CollectionStructureAttributes> StructureCreated
        {
            get { return this.m_StructureCreated; }
        }


        /// <summary>
        /// To ensure the changes trigger an expansion section in the variablecollection only if needed
        /// </summary> 
        public bool DatasetChangeNeeded
        {
            get;
            set;
        }


        /// <summary>
        /// Indicates if the step creates a session so other activities can access the session
        /// </summary> 
        public bool IsSessionCreator
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates if the step has a SESSION parameter so that VariableCollection can identify and add a new child inside the session parent node.
        /// </summary>  
        public bool HasSessionParameter
        {
            get;
            set;
        }

        /// <summary>
        /// Both overloads clone the AML, set one parameter on the copy and send it through
        /// SendPropertyEdited on the parent function rather than assigning Aml directly. ParentStep
        /// must be set, since it is dereferenced.
        /// </summary>
        internal void ModifyAML(string parameter, bool newValue)
        {
            if(m_Aml != null)
            {
                // Cloning leaves the current parameters unchanged until the edit is applied.
                AmlParam newAml = (AmlParam)m_Aml.Clone();
                newAml.Set(parameter, newValue);
                SendPropertyEdited(ParentStep.Function, nameof(Aml), newAml);
            }
        }

        internal void ModifyAML(string parameter, string newValue)
        {
            if (m_Aml != null)
            {
                AmlParam newAml = (AmlParam)m_Aml.Clone();
                newAml.Set(parameter, newValue);
                SendPropertyEdited(ParentStep.Function, nameof(Aml), newAml);
            }
        }

        /// <summary>
        /// Rewrites existing whitespace nodes as a newline plus tabs equal to the depth. The last
        /// child, which precedes the closing tag, gets one tab less, so with a root at level 1
        /// holding A and B, the gaps before A and B become a newline and a tab and the gap before
        /// the closing tag becomes a bare newline.
        /// </summary>
        private void GetFormedMarkup(XmlNode parentNode, int level = 1)
        {

                foreach (XmlNode childNode in parentNode.ChildNodes)
                {
                if (childNode.NodeType == XmlNodeType.Whitespace)
                {
                    if (childNode == parentNode.LastChild)
                        ((XmlWhitespace)childNode).Value = GetWhiteSpaceContent(level - 1);
                    else
                        ((XmlWhitespace) childNode).Value = GetWhiteSpaceContent(level);
                       
                   
                }
                else if (childNode.NodeType == XmlNodeType.Element && childNode.HasChildNodes)
                {
                    // Only elements that have children are descended into, each one level deeper.
                    GetFormedMarkup(childNode,level + 1);
                }
            }
           
        }

        /// <summary>
        /// A tab count of zero or less gives only the newline.
        /// </summary>
        private string GetWhiteSpaceContent(int tabNumber)
        {
           var whiteSpaceValue = new StringBuilder(Environment.NewLine);
            for (int i = 0; i < tabNumber; i++)
	        {
                whiteSpaceValue.Append("\t");
	        }
           return whiteSpaceValue.ToString();
        }

        

        /// <summary>
        /// Rebuilds everything derived from the current model and AML: the binder's custom
        /// description, the descriptions, the variable flags, and the variable panel entry for this
        /// step.
        /// </summary>
        internal override void Update()
        {
            // Without a model or AML there is nothing to bind, so the custom description is
            // cleared.
            if (PluginActivityModel == null || Aml == null)
            {
                CustomDescription = null;
            }
            else
            {
               
                // A stub context carrying only the activity info is enough for the binder to load
                // the parameters.
                var context = new ContextStub();
                context.Info = PluginActivityModel.Info;
               
                IDataBinder binder = CreateBinder(this.PluginActivityModel.Info);
               
                binder.Load(Aml, context);
              
                CustomDescription = binder.CustomDescription;
               

            }
            // Runs for unknown steps too, where it sets the unknown-step text.
            UpdateDescription(PluginActivityModel, Aml);

            UpdateVariablesSection();
        
            if (ParentStep != null)
            {
                ParentStep.Function.NotifyStepChanged(this);
                // Finds the variable panel entry owned by this step; its children are cleared and
                // probed again so they match the new AML.
                var variable = ParentStep.Function.VariableCollection.Items.FirstOrDefault(v => v.Step == this) as IVariableModel;
                if (variable != null)
                {
                    ParentStep.Function.VariableCollection.ClearVariableChildItems(variable);
                    App.Instance.ExecutionManager.ProbeForChildItemsAndShallowEvaluate(ParentStep.Function.Task, variable);
                }
            }

            if (Aml != null)
            {
                try
                {
                    // Debug trace only; any exception from building the markup is swallowed here.
                    System.Diagnostics.Debug.WriteLine("M Markup updated to " + Aml.MarkupNoCDATA);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Copies the flags first, then assigns the source's plugin model and AML object through
        /// Update, which reruns the description and variable refresh.
        /// </summary>
        protected override StepModelBase CopyFrom(StepModelBase source)
        {
            ActivityStepModel sourceActivity = (ActivityStepModel)source;
            this.IsDisabled = sourceActivity.IsDisabled;
            this.IsBreakpointSet = sourceActivity.IsBreakpointSet;
            this.CustomDescription = sourceActivity.CustomDescription;
            this.IsNew = sourceActivity.IsNew;
            this.IsSelected = source.IsSelected;
         
            Update(sourceActivity.PluginActivityModel, sourceActivity.Aml);
            return this;
        }

        /// <summary>
        /// Saves the full markup, with CDATA, not the display form used by AmlMarkup.
        /// </summary>
        public override IStep ToIStep(IStepBlock parent)
        {
            string markup = m_OriginalAML;

            if (Aml != null)
            {
                markup = Aml.Markup;
            }

            var executableStep = new ExecutableStep(parent, markup);
            executableStep.IsDisabled = IsDisabled;

            // An existing VersionId is kept; otherwise this model adopts the id carried by the new
            // ExecutableStep, so later conversions reuse it.
            if (!string.IsNullOrEmpty(VersionId))
            {
                executableStep.VersionId = VersionId;
            }
            else
            {
                VersionId = executableStep.VersionId;
            }

            return executableStep;
        }

        /// <summary>
        /// Builds through the protected constructor and CopyFrom.
        /// </summary>
        public override StepModelBase Clone()
        {
            return new ActivityStepModel().CopyFrom(this);
        }
        


        /// <summary>
        /// Returns the result of the edit form, true when the step is not editable, and false when
        /// the activity is inactive.
        /// </summary>
        internal override bool HandleDoubleClick()
        {
            bool result = true;
           
            // A null model, as for an unknown step, still lets the form open.
            if (PluginActivityModel == null || PluginActivityModel.IsActive)
            {
                AmlParam aml;
                bool isEnabled = false;                        //designate if the step is enabled or disabled
                if (this.IsStepEditable() == true)            //Will not allow Edit DialogBox to appear
                {
                    // The form receives the indented markup and the current enabled state, and
                    // returns the edited AML and the new enabled state.
                    result = App.Instance.AppPluginsFactoryUI.ShowForm(App.Instance.MainWindowHandle,
                                AmlMarkup, !IsDisabled, out aml, out isEnabled);

                    if (result == true)
                    {
                        IsDisabled = !isEnabled;
                        // The model is switched to the activity of the edited AML before the AML
                        // itself is applied.
                        this.PluginActivityModel = App.Instance.GetActivityModel(App.Instance.GetActivityInfo(aml).GetType());

                        if (ParentStep != null)
                        {
                            // Inside a function the edit goes through SendPropertyEdited; a step
                            // with no parent gets the AML assigned directly.
                            SendPropertyEdited(ParentStep.Function,"Aml", aml);
                        }
                        else
                        {
                            Aml = aml;
                        }
                        IsNew = false;
                    }
                }
            }
            else
            {
                // The inactive-action dialog is shown through Invoke.
                Invoke(() =>
                {
                    MessageBoxHelper.ShowMessageBox(R.DialogActionNotActiveAddMessage,
                        R.DialogActionNotActiveAddTitle, MessageBoxHelperButton.OK,
                        MessageBoxHelperImage.Info);
                });
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Reads the help id from the current activity's metadata, so a plugin model is required.
        /// </summary>
        internal override void ShowHelp()
        {
            var helpId = this.PluginActivityModel.Info.GetMetadata().HelpId;
            HelpManager.OpenTopic(helpId);
        }

        /// <summary>
        /// Looks for ActivityAttribute declared directly on the activity info's runtime type,
        /// without inheritance, and creates its binder type through the parameterless constructor;
        /// GenericBinder is used when there is no attribute or no binder type.
        /// </summary>
        IDataBinder CreateBinder(ActivityInfo info)
        {
            IDataBinder binder;
            var bindAttrib = (ActivityAttribute)info.GetType().GetCustomAttributes(
                typeof(ActivityAttribute), false).FirstOrDefault();
            if (bindAttrib == null || bindAttrib.BinderType == null)
                binder = new GenericBinder();
            else
                binder = (IDataBinder)Activator.CreateInstance(bindAttrib.BinderType);
            return binder;
        }
        /// <summary>
        /// Matches format tags of two letters, each b or i, with an optional slash, in any case,
        /// for example {bb}, {/bb} or {ii}.
        /// </summary>
        protected static readonly Regex m_FormatStripper = new Regex(@"\{(?<closer>\/)?(?<tag>[bi]{2})\}",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Sets Description and FormattedDescription. The order of checks is: missing model or AML,
        /// then unavailable action, then inactive action, then the activity's own description.
        /// </summary>
        protected void UpdateDescription(PluginActivityModel activity, AmlParam aml)
        {

            string description;
            if (activity == null || aml == null)
            {
                description = R.UnknownStep;
                FormattedDescription = R.UnknownStep;
            }
            else if (false == activity.IsAvailable)
            {
                description = R.ActionNotAvailableMessage;
                FormattedDescription = R.ActionNotAvailableMessage;
            }
            else if (false == activity.IsActive)
            {
                description = string.Format(R.ActionNotActiveMessage, activity.Action.Name);
                FormattedDescription = string.Format(R.ActionNotActiveMessage, activity.Action.Name);
            }
            else
            {
                try
                {
                    var descriptionDetail = activity.Info.GetStepDescriptionDetail(aml);
                    description = descriptionDetail.Builder.ToString();
                    // Error descriptions are appended unless the preference is Never; the flag
                    // passed is true only for Always.
                    if (Preferences.VisualViewErrorDescription != IncludeErrorDescriptions.Never)
                    {
                        description += ErrorDescriptionHelper.GetDescriptionFromActionTemplateAttributes(
                            aml, Preferences.VisualViewErrorDescription == IncludeErrorDescriptions.Always);
                    }

                    // Pre-formatted text is kept with its tags for display and stripped for the
                    // plain Description.
                    if (descriptionDetail.IsFormatted)
                    {

                        FormattedDescription = description;
                        description = m_FormatStripper.Replace(description, "");
                    }
                    else
                    {
                        // Bold parameters
                        var unformattedDescription = description;
                        int index = 0;
                        int end = 0;
                        bool boldIsOpen = false;
                        bool foundSearchedString = false;
                        var formattedDescription = new StringBuilder();
                        if(unformattedDescription!=null){
                            // Checking for string end count greater than 20 for removing odd case issues
                            if (unformattedDescription.Count(c => c == '\"') > MAX_NUMBER_DOUBLE_QUOTATIONS)
                            {
                                // Descriptions with too many quotes are shown with no bold markup.
                                formattedDescription.Append(unformattedDescription);
                            } else {

                                // Each quoted value gets "{bb} after its opening quote and {/bb}"
                                // before its closing quote. For Set "x" to "y". the result is Set
                                // "{bb}x{/bb}" to "{bb}y{/bb}". The loop continues while a closing
                                // position is pending or another opening quote exists.
                                while ((boldIsOpen && foundSearchedString) || (!boldIsOpen && (end = unformattedDescription.IndexOf("\"", index)) >= 0))
                                {
                                    foundSearchedString = false;

                                    //Close the quote with  Bold test if out Bold is open else open it
                                    formattedDescription.Append(unformattedDescription, index, end - index);
                                    index = end + 1;
                                    if (!boldIsOpen)
                                    {
                                        // Opening: the text before the quote is copied, then the
                                        // quote and the bold start tag.
                                        formattedDescription.Append("\"{bb}");
                                    }
                                    else
                                    {
                                        formattedDescription.Append("{/bb}\"");
                                    }

                                    // When no closing quote can be found, the loop ends with bold
                                    // left open and the rest is copied without a closing tag.
                                    boldIsOpen = !boldIsOpen;
                                    if (boldIsOpen)
                                    {
                                        //Defect Fix if quotation string is having additonal quote where we can not predict the end quote
                                        //R9u4 20 Defect fix for Removed the content after the close of Closing quote
                                        //filter the content from description
                                        List<int> indexList = new List<int>();
                                        // The closing quote is preferred at the earliest quote
                                        // followed by a comma, space or period, so in Text "a"b"
                                        // here the bold covers a"b.
                                        indexList.Add(unformattedDescription.IndexOf("\",", index));
                                        indexList.Add(unformattedDescription.IndexOf("\" ", index));
                                        indexList.Add(unformattedDescription.IndexOf("\".", index));
                                        // IndexOf returns -1 when not found, so those entries are
                                        // dropped before taking the minimum.
                                        indexList.RemoveAll(n => n < 0);
                                        if (indexList.Count > 0)
                                        {
                                            end = indexList.Min();
                                            foundSearchedString = true;
                                        }
                                        else if ((end = unformattedDescription.IndexOf("\"", index)) >= 0)
                                        {
                                            // With none of those patterns, the next quote of any
                                            // kind closes the value.
                                            foundSearchedString = true;
                                        }
                                    }
                                }

                                // Copies whatever follows the last quote handled.
                                formattedDescription.Append(unformattedDescription, index, unformattedDescription.Length - index);

                            }
                        }
                        // Becomes empty when the description is null.
                        FormattedDescription = formattedDescription.ToString();
                    }
                }
                catch (Exception)
                {
                    // Only Description gets the error text; FormattedDescription is not set on
                    // this path.
                    description = R.ErrorGettingStepDescription;
                }
            }

            Description = description;
        }

        /// <summary>
        /// Does nothing when Aml is null, so the previous flags and lists remain.
        /// </summary>
        protected void UpdateVariablesSection()
        {
            //To check Dataset is needed and if so add them to the collection
            // Also to remove datasets when an aml of a step change at runtime
            if(Aml != null)
            {
                // Reset first so the flag reports only changes found by this call.
                DatasetChangeNeeded = false;
                foreach (CollectionDatasetAttributes attribute in Enum.GetValues(typeof(CollectionDatasetAttributes)))
                {
                    // Each enum value's name is read as an AML parameter: a non-empty value adds
                    // the dataset once, and an empty value removes a dataset already listed.
                    if (!string.IsNullOrEmpty(Aml.GetString(attribute.ToString())) && !DatasetCreated.Contains(attribute))
                    {
                        DatasetCreated.Add(attribute);
                        DatasetChangeNeeded = true;
                    }
                    else if (DatasetCreated.Contains(attribute) && string.IsNullOrEmpty(Aml.GetString(attribute.ToString())))
                    {
                        DatasetCreated.Remove(attribute);
                        DatasetChangeNeeded = true;
                    }
                }
                // To check structure is needed and if so add them to the collection and also to remove structures when an aml of a step changed at runtime
                if (!IsJsonEncodeStep())
                {
                    // Structures follow the same add and remove rule but do not set
                    // DatasetChangeNeeded, and are not touched at all for the JSON serialize step.
                    foreach (CollectionStructureAttributes attribute in Enum.GetValues(typeof(CollectionStructureAttributes)))
                    {
                        if (!string.IsNullOrEmpty(Aml.GetString(attribute.ToString())) && !StructureCreated.Contains(attribute))
                        {
                            StructureCreated.Add(attribute);
                        }
                        else if (StructureCreated.Contains(attribute) && string.IsNullOrEmpty(Aml.GetString(attribute.ToString())))
                        {
                            StructureCreated.Remove(attribute);
                        }
                    }
                }
                // To check session is there or created and if there modify the variables
                HasSessionParameter = !string.IsNullOrEmpty(Aml.GetString(SessionCollectionAmlAttributes.SESSION.ToString()));
                // A step creates a session only when it has a SESSION value and its activity id
                // matches a SessionActivityId name, ignoring case.
                IsSessionCreator = HasSessionParameter && Enum.GetNames(typeof(SessionActivityId)).Select(s => s.ToLower()).Contains(Aml.ActivityId.ToLower());
            }
        }

        /// <summary>
        /// The order matters: the Aml setter compares against m_ActivityModel.Info, so the model
        /// must be set first. Update reruns only when the AML reference changes.
        /// </summary>
        public void Update(PluginActivityModel activity, AmlParam aml)
        {
            PluginActivityModel = activity;
            Aml = aml;
        }

        //Check if variables Step (SetVariable, CreateVariable, IncrementVariable, DecrementVariable)

        public bool IsVariableStep()
        {

            // Matches the runtime full type name of the activity info against four fixed names;
            // there is no type reference.
            if (PluginActivityModel != null)
            {
                var type = PluginActivityModel.Info.GetType();
                if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Variable.CreateVariableActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Variable.IncrementVariableActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Variable.DecrementVariableActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Variable.SetVariableActivity")
                   )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches three fixed type names; false without a plugin model.
        /// </summary>
        public bool IsArrayStep()
        {
            if (PluginActivityModel != null)
            {
                var type = PluginActivityModel.Info.GetType();
                if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Array.CreateArrayActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Array.SetArrayActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Array.ReDimArrayActivity")
                    )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches eleven fixed type names; false without a plugin model.
        /// </summary>
        public bool IsJsonObjectStep()
        {
            if (PluginActivityModel != null)
            {
                var type = PluginActivityModel.Info.GetType();
                if (string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.JsonCreateActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.JsonSetValuesActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.JsonGetActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.JsonAddActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.JsonDeleteActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.JsonAddToActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.JsonDeleteFromActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.JsonGetSizeActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.JsonToTextActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.JsonSerializeActivity")
                    || string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.JsonDeserializeActivity")
                    )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Used to skip the structure refresh in UpdateVariablesSection.
        /// </summary>
        private bool IsJsonEncodeStep()
        {
            if (PluginActivityModel != null)
            {
                var type = PluginActivityModel.Info.GetType();
                return string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.JsonSerializeActivity");
            }
            return false;
        }

        /// <summary>
        /// True only for the object-creation activity with a ROWS value above zero; for example
        /// ROWS 3 gives true, while a missing or unreadable value gives false.
        /// </summary>
        public bool IsStructArray()
        {
            int refs = 0;
            if (PluginActivityModel != null)
            {
                var type = PluginActivityModel.Info.GetType();
                if (string.Equals(type.FullName, "AutoMate.Plugins.Advanced.Activities.Type.CreateObjectActivity"))
                {
                    // Any failure reading ROWS leaves refs at zero.
                    try { refs = Aml.GetInt("ROWS"); }
                    catch { }
                }
            }
            return refs > 0;
        }

        /// <summary>
        /// Shows an empty name in the parentheses when there is no plugin model.
        /// </summary>
        public override string ToString()
        {
            return string.Format("StepModel ({0})", PluginActivityModel?.Name);
        }
    }
}
