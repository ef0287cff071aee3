using AutoMate.Utilities.v11;
using AutoMate.Resources.TaskBuilder;
using System.ComponentModel;

namespace AutoMate.TaskBuilder
{
    #region Licensing

    public enum TORREVANLicense
    {
        Valid,
        None
    }

    #endregion Licensing

    #region Enumerations

    public enum StepChanged { Added, Deleted, Updated, Moved }

    /// <summary>
    /// Values are pinned at 0 to 3, so reordering the members does not change their numbers.
    /// </summary>
    public enum CreateVariableParameter
    {
        NAME = 0,		//R.AppAutoMateVarName
        DESCRIPTION = 1,//R.AppAutoMateVarDescription
        VALUE = 2,      //R.AppAutoMateVarText
        PRIVATE = 3		//R.AutoMateVarIsPrivate
    }

    public enum StepInsertion
    {
        CurrentSelection,
        End
    }

    public enum LabelParameter
    {
        LABELNAME = 0	//R.TaskLabelName
    }

    public enum GenericModelType { Region, Label, Comment }

    /// <summary>
    /// The member names are lowercase with underscores, and ToString returns exactly these names.
    /// </summary>
    public enum SessionActivityId { open_sql_connection, create_session, open, attach, connect_skybot, logon, connect_workbook, connect, start, define }

    /// <summary>
    /// Defines the available Color Schemes for the TaskBuilder editor.
    /// </summary>
    public enum ColorScheme
    {
        Default,

        AutoMate_10,

        AutoMate_9,

        AutoMate_6,

        AutoMate_5,

        Plain
    }

    /// <summary>
    /// Defines the paper formats available for printing.
    /// </summary>
    public enum PrintPaperSize
    {
        /// <summary>
        /// DIN A4 format (210 × 297 mm).
        /// </summary>
        A4,
        /// <summary>
        /// Letter format (215.9 mm x 279.4 mm | 8.5 in x 11 in).
        /// </summary>
        Letter,
        /// <summary>
        /// Legal format (215.9 mm × 355.6 mm | 8.5 in × 14 in).
        /// </summary>
        Legal,
        /// <summary>
        /// Client-defined format.
        /// </summary>
        Custom
    }

    public enum ScopeName { _Task, _Local }

    public enum SearchContext { Current_task, Current_function, Selected_steps, All_open_tasks }

    public enum StartupTask { New, Selected, All }

    /// <summary>
    /// Description attribute arguments must be compile-time constants, so these R members have to
    /// be const strings.
    /// </summary>
    public enum VariablesSortOrder
    {
        /// <summary>
        /// Sorts The current task variables in the same manner as Declared within the tasks.
        /// When possible, Sorted in the First,Important and Parameter variables epcially in a function task.
        /// </summary>
        [Description(R.WizardTaskBuilderVariabelDeclarationOrderDescription)]
        Declaration,

        /// <summary>
        /// Sorts the current task variables in Ascending order.
        /// </summary>
        [Description(R.WizardTaskBuilderSortVariablesAscendingDescription)]
        Ascending,

        /// <summary>
        /// Sorts the current task variables in Descending order.
        /// </summary>
        [Description(R.WizardTaskBuilderSortVariablesDescendingDescription)]
        Descending
    }

    public enum OptionCategory { General, Formatting, Fonts, Colors, Debugger, Toolbar, Layout }

    /// <summary>
    /// Do_not_show is 0, which is also default(DebuggerScreenLocation). An unset value therefore
    /// means the debugger location is not shown.
    /// </summary>
    public enum DebuggerScreenLocation
    {
        [Description(R.WizardTaskBuilderDebuggerDoNotShow)]
        Do_not_show = 0,

        [Description(R.WizardTaskBuilderDebuggerTopLeft)]
        Top_Left = 1,

        [Description(R.WizardTaskBuilderDebuggerTopRight)]
        Top_Right = 2,

        [Description(R.WizardTaskBuilderDebuggerBottomLeft)]
        Bottom_Left = 3,

        [Description(R.WizardTaskBuilderDebuggerBottomRight)]
        Bottom_Right = 4
    }

    /// <summary>
    /// Never is the first member, so it is the default value of this type.
    /// </summary>
    public enum SoundOnError
    {
        [Description(R.WizardTaskBuilderSoundOnErrorNever)]
        Never,

        [Description(R.WizardTaskBuilderSoundOnErrorDefault)]
        Default,

        [Description(R.WizardTaskBuilderSoundOnErrorCustom)]
        Custom,
    }

    /// <summary>
    /// Always is the first member, so it is the default value of this type.
    /// </summary>
    public enum IncludeErrorDescriptions
    {
        [Description(R.WizardTaskBuilderIncludeErrorDescriptions_Always)]
        Always,

        [Description(R.WizardTaskBuilderIncludeErrorDescriptions_WhenDifferent)]
        WhenDifferent,

        [Description(R.WizardTaskBuilderIncludeErrorDescriptions_Never)]
        Never,
    }

    public enum ExecutionManagerStatus { Idle, Running, Error, Paused, At_Breakpoint, Finished, Ready, Initializing, Stopped, Done }

    public enum BackStagePanel { Open, Print, Send, Options, Help }

    public enum StepEditorTab { None, Advanced, Output, Events, Description, About }

    public enum CollectionStructureAttributes { RESULTSTRUCTURE, RESULTMETADATA }

    public enum CollectionDatasetAttributes { RESULTDATASET, RESULTDATSET, FTPLONGLISTDATASET, ERRORDATASET, STATISTICSDATASET, INSTANCEIDSDATASET, DATASET }

    public enum JsonObjectAttributes { JSONOBJECT, JSONSTRING }

    public enum StepType { Executable, Label, CreateVariable, CreateType, CreateArray, CreateDataset, CreateObject, CreateJsonObject, Loop, EndLoop, Comment, Region, If, Else, EndIf, Case, EndCase, Select, EndSelect, EndRegion, NotRecognized }

    public enum SessionCollectionAmlAttributes { SESSION, ACTIVITY }

    /// <summary>
    /// AllSteps is the context used when a task is saved elsewhere on close.
    /// </summary>
    public enum TaskExecutionContext { AllSteps, SelectedSteps, FromStep }

    public enum ValidationErrorSource { LegacyEditor, OverviewEditor, DetailsEditor }

    /// <summary>
    /// Numbering starts at 1, so default(MyActionType), which is 0, matches no named member.
    /// </summary>
    public enum MyActionType
    {
        Favorites = 1,
        Snippets = 2,
        Recent = 3,
        Frequent = 4
    }

    /// <summary>
    /// Defines the ways he UI can be updated wrt the Task visibility,
    /// ie. when the Task's Steps are collapsed using visibility items
    /// </summary>
    public enum ListRefreshLevel
    {
        /// <summary>
        /// No refresh of indents or descriptions.
        /// </summary>
        None,

        /// <summary>
        /// Just update the indents for the the visible items
        /// </summary>
        Indents,

        /// <summary>
        /// Full update the indents and the descriptions
        /// </summary>
        Descriptions,

        /// <summary>
        /// From collapsing to expanding, comes a full cleanup
        /// </summary>
        All
    }

    #endregion Enumerations
}
