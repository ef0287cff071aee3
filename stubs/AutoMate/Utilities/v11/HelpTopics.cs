// Stand-in for the help topic list of the AutoMate.Utilities.v11 library: the topics of the
// program's help file that the program opens, each with its topic number.

namespace AutoMate.Utilities.v11
{
    /// <summary>
    /// The help topics of the program, numbered as in its help file.
    /// </summary>
    public enum HelpTopics
    {
        None = 0,
        Help,
        BuilderBackstage,
        BuilderWorkspace,
        BuilderFunction,
        BuilderFunctionEvent,
        BuilderFavorites,
        BuilderSnippets,
        BuilderRecent,
        BuilderFrequent,
        BackstageOpen,
        BackstagePrint,
        BackstageSend,
        GettingStartedFromDefinitionPanel,
        BreakpointsPanel,
        Call_Stack,
        CommentsPanel,
        LabelsPanel,
        RegionsPanel,
        SessionsPanel,
        VariablesPanel,
        EditTaskAttachments,
        EditTaskVariables,
        EditTaskWatches,
        TB_FindAndReplace,
        TaskBuilder2_Output,
        OptionsGeneral,
        OptionsColors,
        OptionsDebugger,
        OptionsFonts,
        OptionsFormatting,
        OptionsLayout,
        OptionsToolbar
    }
}
