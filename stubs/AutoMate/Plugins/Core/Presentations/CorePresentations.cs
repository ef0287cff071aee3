// Stand-in for the editors of the core activities of the action plug-in host
// (AutoMate.Plugins.Core.Presentations): each is the plain parameter editor, marked with the
// activity it presents; PluginsFactoryUI.ShowForm opens it to edit a step.

using AutoMate.Plugins.UI;

namespace AutoMate.Plugins.Core.Presentations
{
    /// <summary>
    /// The editor of the Label activity.
    /// </summary>
    [ActivityPresentation(typeof(Activities.Label.LabelActivity))]
    public class LabelPresentation : ActivityEditorPanel
    {
    }

    /// <summary>
    /// The editor of the If Expression activity.
    /// </summary>
    [ActivityPresentation(typeof(Activities.If.IfExpressionActivity))]
    public class IfExpressionPresentation : ActivityEditorPanel
    {
    }

    /// <summary>
    /// The editor of the Else activity.
    /// </summary>
    [ActivityPresentation(typeof(Activities.If.ElseActivity))]
    public class ElsePresentation : ActivityEditorPanel
    {
    }

    /// <summary>
    /// The editor of the End If activity.
    /// </summary>
    [ActivityPresentation(typeof(Activities.If.IfEndActivity))]
    public class IfEndPresentation : ActivityEditorPanel
    {
    }

    /// <summary>
    /// The editor of the Loop Range activity.
    /// </summary>
    [ActivityPresentation(typeof(Activities.Loop.LoopRangeActivity))]
    public class LoopRangePresentation : ActivityEditorPanel
    {
    }

    /// <summary>
    /// The editor of the Break activity.
    /// </summary>
    [ActivityPresentation(typeof(Activities.Loop.BreakActivity))]
    public class BreakPresentation : ActivityEditorPanel
    {
    }

    /// <summary>
    /// The editor of the End Loop activity.
    /// </summary>
    [ActivityPresentation(typeof(Activities.Loop.LoopEndActivity))]
    public class LoopEndPresentation : ActivityEditorPanel
    {
    }

    /// <summary>
    /// The editor of the Select Case activity.
    /// </summary>
    [ActivityPresentation(typeof(Activities.Select.SelectActivity))]
    public class SelectPresentation : ActivityEditorPanel
    {
    }

    /// <summary>
    /// The editor of the Case activity.
    /// </summary>
    [ActivityPresentation(typeof(Activities.Select.CaseActivity))]
    public class CasePresentation : ActivityEditorPanel
    {
    }

    /// <summary>
    /// The editor of the End Case activity.
    /// </summary>
    [ActivityPresentation(typeof(Activities.Select.CaseEndActivity))]
    public class CaseEndPresentation : ActivityEditorPanel
    {
    }

    /// <summary>
    /// The editor of the End Select activity.
    /// </summary>
    [ActivityPresentation(typeof(Activities.Select.SelectEndActivity))]
    public class SelectEndPresentation : ActivityEditorPanel
    {
    }

    /// <summary>
    /// The editor of the Create Variable activity.
    /// </summary>
    [ActivityPresentation(typeof(Activities.Variable.CreateVariableActivity))]
    public class CreateVariablePresentation : ActivityEditorPanel
    {
    }

    /// <summary>
    /// The editor of the Create Array activity.
    /// </summary>
    [ActivityPresentation(typeof(Activities.Array.CreateArrayActivity))]
    public class CreateArrayPresentation : ActivityEditorPanel
    {
    }

    /// <summary>
    /// The editor of the Create Dataset activity.
    /// </summary>
    [ActivityPresentation(typeof(Activities.Dataset.CreateDatasetActivity))]
    public class CreateDatasetPresentation : ActivityEditorPanel
    {
    }
}
