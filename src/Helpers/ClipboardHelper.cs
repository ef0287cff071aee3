/*
 * Moves task steps between the editor and the system clipboard as text. Copy and Cut build a
 * CutCopyPasteObject, which renders the selected steps either as indented plain descriptions or as
 * AML markup, and then place its text on the clipboard. Copy drops that object at once, while a
 * non-read-only Cut keeps it in a static cache. A later Paste of identical text can then reinsert
 * the original step models instead of parsing the text. Paste strips credentials, obtains models
 * from the cache or from GetStepsFromString, gives recorder steps fresh shared IDs and inserts
 * them at the selection.
 */
using AutoMate.Constructs.v11;
using AutoMate.Resources.TaskBuilder;
using AutoMate.Tasks;
using AutoMate.Tasks.Serializers;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.TaskBuilder.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;

namespace AutoMate.TaskBuilder.Helpers
{
    public static class ClipboardHelper
    {
        /// <summary>
        /// Snapshot of a set of steps: the function they came from (null for copies), their view
        /// models, and the clipboard text computed once in the constructor.
        /// </summary>
        private class CutCopyPasteObject
        {
            public CutCopyPasteObject(FunctionViewModel function, List<StepViewModelBase> steps, bool isDescription = false)
            {
                Function = function;
                Steps = steps;
                ClipboardText = string.Empty;

                StringBuilder textBuilder = new StringBuilder();

                // Description mode writes one human-readable line per step, indented the way the
                // editor shows it.
                if (isDescription)
                {
                    foreach (var step in steps)
                    {
                        var numIndent = step.Indentations.Count;
                        // Else and closing steps are drawn one level shallower than their
                        // Indentations count, so they line up with the step that opened the block.
                        if (step.StepType == StepType.Else ||
                            step.StepType == StepType.EndIf ||
                            step.StepType == StepType.EndLoop ||
                            step.StepType == StepType.EndSelect ||
                            step.StepType == StepType.EndCase )
                        {
                            numIndent--;
                        }

                        // The extra indentation amounts are summed and split into whole units
                        // (tabs) and a remainder (spaces); with a unit of 4, two levels and
                        // amounts totalling 10 give 2 + 10/4 = 4 tabs and 10 % 4 = 2 spaces.
                        int totalAddedIndent = 0;
                        for (int i = 0; i < step.Indentations.Count; i++)
                        {
                            totalAddedIndent = totalAddedIndent + step.Indentations[i];
                        }
                        totalAddedIndent = totalAddedIndent + step.AddedIndentation;

                        numIndent = numIndent + totalAddedIndent / App.Instance.Preferences.IndentationWidthUnit;
                        for (int i = 0; i < numIndent; i++)
                            textBuilder.Append("\t");

                        int spacesRemaining = totalAddedIndent % App.Instance.Preferences.IndentationWidthUnit;
                        for (int i = 0; i < spacesRemaining; i++)
                            textBuilder.Append(" ");

                        // Region, end-region and comment steps print their own text; every other
                        // step is cast to an activity and prints its custom description when it
                        // has one.
                        if (step.Model.StepType == StepType.Region)
                        {
                            textBuilder.Append(((RegionViewModel)step).RegionName);
                        }
                        else if (step.Model.StepType == StepType.EndRegion)
                        {
                            textBuilder.Append(((EndRegionViewModel)step).Description);
                        }
                        else if (step.Model.StepType == StepType.Comment)
                        {
                            textBuilder.Append(((CommentViewModel)step).Comment);
                        }
                        else
                        {
                            ActivityViewModel aStep = (ActivityViewModel) step;

                            if (aStep.HasCustomDescription)
                            {
                                textBuilder.Append(aStep.CustomDescription);
                            }
                            else
                            {
                                textBuilder.Append(aStep.Description);
                            }
                        }
                        textBuilder.Append(Environment.NewLine);
                        // Description copies leave IsOnClipBoard cleared, while the markup branch
                        // below sets it.
                        step.Model.IsOnClipBoard = false;
                    }
                }
                else
                {
                    // Markup mode puts each step's AML on its own line, the form
                    // GetStepsFromString reads back.
                    foreach (StepViewModelBase step in steps)
                    {

                        if (step.Model.StepType == StepType.Comment)
                        {
                            // Comment steps are wrapped in XML comment delimiters around their
                            // markup.
                            textBuilder.Append(string.Format("<!--{0}-->{1}", step.AmlMarkup, Environment.NewLine));
                        }
                        else if (step.Model.StepType == StepType.EndRegion || step.Model.StepType == StepType.Region)
                        {
                            // Region markers take their markup from the model rather than the view
                            // model.
                            textBuilder.Append(string.Format("{0}{1}", step.Model.AmlMarkup, Environment.NewLine));
                        }
                        else
                        {
                            string amlMarkup = step.AmlMarkup;
                            XmlNode stepNode = null;


                            // For a disabled activity the markup is reparsed and AM_ENABLED is
                            // added or overwritten with false, so the disabled state travels with
                            // the text.
                            if (((ActivityViewModel)step).IsDisabled)
                            {
                                XmlDocument stepDocument = new XmlDocument();
                                stepDocument.LoadXml(amlMarkup);
                                stepNode = stepDocument.DocumentElement;

                                XmlAttribute disabledAttribute = null;
                                if (stepNode.Attributes != null)
                                    disabledAttribute = stepNode.Attributes["AM_ENABLED"];

                                if (disabledAttribute == null)
                                {
                                    disabledAttribute = stepDocument.CreateAttribute("AM_ENABLED");
                                    stepNode.Attributes.Append(disabledAttribute);
                                }

                                disabledAttribute.Value = AutoMate.Tasks.AmlUtilities.StringFromBoolean(false);

                                amlMarkup = stepNode.OuterXml;
                            }

                            textBuilder.Append(string.Format("{0}{1}", amlMarkup, Environment.NewLine));
                        }
                        step.Model.IsOnClipBoard = true;
                    }
                }
                ClipboardText = textBuilder.ToString();
            }

            public FunctionViewModel Function { get; private set; }
            public List<StepViewModelBase> Steps { get; private set; }
            public string ClipboardText { get; private set; }
        }

        /// <summary>
        /// Last cut, kept between Cut and Paste; Paste compares its text with the clipboard to
        /// decide whether to reuse the original models. Copy, a failed Cut and every Paste clear
        /// it.
        /// </summary>
        private static CutCopyPasteObject m_CutCopyPasteObjectCache;

        public static void Copy(List<StepViewModelBase> steps, bool isDescription)
        {

            try
            {
                // Passing true to SetDataObject keeps the text on the clipboard after the
                // application exits; the cache is discarded afterwards, so pasting a copy always
                // parses text.
                m_CutCopyPasteObjectCache = new CutCopyPasteObject(null, steps,isDescription);
                System.Windows.Clipboard.SetDataObject(m_CutCopyPasteObjectCache.ClipboardText, true);
            }
            catch { }

            m_CutCopyPasteObjectCache = null;
        }

        public static void Cut(FunctionViewModel function, List<StepViewModelBase> steps, bool isReadOnlyTask = false)
        {
            try
            {
                // For a read-only task the clipboard receives the restricted-task message instead
                // of markup; the steps are still removed below.
                if (isReadOnlyTask)
                {
                    System.Windows.Clipboard.SetDataObject(R.RestrictedTaskMessage, false);
                }
                else
                {
                    m_CutCopyPasteObjectCache = new CutCopyPasteObject(function, steps);
                    System.Windows.Clipboard.SetDataObject(m_CutCopyPasteObjectCache.ClipboardText, false);
                }
                // Removal comes after the clipboard is set, so an exception in rendering or
                // SetDataObject skips it and the steps stay in place.
                function.RemoveSteps(steps);
            }
            catch { m_CutCopyPasteObjectCache = null; }
        }

        public static bool CanPaste()
        {
            // Only the presence of text is checked; whether it yields steps is decided in Paste.
            return System.Windows.Clipboard.ContainsText(TextDataFormat.Text);
        }

        public static void Paste(FunctionViewModel function)
        {
            string text = System.Windows.Clipboard.GetText(TextDataFormat.UnicodeText);

            // Credentials named in the system parameters are removed from the text before parsing;
            // the count drives the warning at the end.
            int credsRemovedCount = CredentialConstruct.SanitizeText(ref text, App.Instance.MainWorkSpace.SystemParameters.GetAMLCredentialNames());

            bool reassignStepIDs = text.Contains("AM_VERSIONID"); // signifies that clipboard steps were copied to clipboard, rather than black text

            List<StepModelBase> pastedSteps = null;

            if (m_CutCopyPasteObjectCache != null && text.Equals(m_CutCopyPasteObjectCache.ClipboardText))
            {
                // A cut pastes the same models, keeping their version ids, while the clipboard
                // still holds its text.
                pastedSteps = m_CutCopyPasteObjectCache.Steps.Select<StepViewModelBase, StepModelBase>(vm => vm.Model).ToList<StepModelBase>();
   
                // RemoveSteps is called with the models on the source function before they are
                // added to the target.
                m_CutCopyPasteObjectCache.Function.RemoveSteps(pastedSteps);

                // Clearing the cache means a second paste of the same text parses fresh copies
                // instead of moving the same models again.
                m_CutCopyPasteObjectCache = null;
            }
            else
            {
                m_CutCopyPasteObjectCache = null;
                pastedSteps = GetStepsFromString(text);

                // Parsed markup steps get new version GUIDs so they differ from the steps they
                // were copied from; All with a lambda returning true only serves to visit every
                // item.
                if (reassignStepIDs)
                {
                    pastedSteps.All(item =>
                    {
                        item.VersionId = Guid.NewGuid().ToString();
                        return true;
                    });
                }
            }

            Dictionary<StepModelBase, string> usernameOverrides = new Dictionary<StepModelBase, string>();
            // Recorder steps that shared an old StepID share one new ID afterwards: three steps
            // with ID A and one with B end with two fresh IDs, three steps holding the first.
            Dictionary<string, string> recorderOldNewStepIDPair = new Dictionary<string, string>(); // so the pasted step know the window it's used to perform action is in the same recorded context, should be regenerated

            foreach (var step in pastedSteps)
            {
                if (step.IsRecorderStep)
                {
                    if (!String.IsNullOrEmpty(step.RecorderStepInfo.StepID))
                    {
                        if (!recorderOldNewStepIDPair.ContainsKey(step.RecorderStepInfo.StepID))
                        {
                            recorderOldNewStepIDPair.Add(step.RecorderStepInfo.StepID, Guid.NewGuid().ToString());
                        }
                        step.RecorderStepInfo.StepID = recorderOldNewStepIDPair[step.RecorderStepInfo.StepID];
                    }
                }
            }

            // With no selection (index below zero) steps are appended; otherwise they go in at the
            // first selected step's index.
            int index = (function.FirstSelectedStepIndex < 0) ? function.Steps.Count : function.FirstSelectedStepIndex;
            function.AddSteps(pastedSteps, index, false);

            // The variable collection's sort order is reapplied after the insertion.
            function.VariableCollection.ApplySortOrder();

            // The warning appears only after the sanitized steps have been pasted.
            if (credsRemovedCount > 0)
            {
                MessageBoxHelper.ShowMessageBox(R.CredentialUnauthorizedPaste, R.CredentialUnauthorizedCaption, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
            }
        }

        /// <summary>
        /// Reads AML text with the default task reader; a block step expands into several step
        /// models through StepsFromIStepBlock, and any other step maps to one model.
        /// </summary>
        public static List<StepModelBase> GetStepsFromString(string text)
        {
            var steps = new List<StepModelBase>();
            var tempSteps = new List<Tasks.IStep>();

            using (ITaskReader taskReader = TaskSerializer.DefaultReader)
            {
                tempSteps.AddRange(taskReader.Read(text, App.Instance));
            }

            foreach (var step in tempSteps)
            {
                if (step is IStepBlock)
                {
                    steps.AddRange(StepModelBase.StepsFromIStepBlock(step));
                }
                else
                {
                    steps.Add(StepModelBase.FromIStep(step));
                }
            }

            return steps;
        }
    }
}
