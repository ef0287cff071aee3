/*
 * Handles the workspace's routed commands for help, the about panel, links, printing, email, the
 * expression builder, importing steps, regions, inserting comments, labels, attachments, variables
 * and steps, favorites, snippets, the watch list and clearing My Actions folders. Each command has
 * a CanExecute handler that decides whether it is enabled and an Executed handler that acts,
 * mostly on m_SelectedTask and its CurrentFunction, with m_Tasks, Actions and MyActions used by
 * some. Every handler returns at once if the event is already handled, and most mark it handled
 * when they finish so routing stops there. CanExecute handlers wrap their tests in try/catch, so
 * an exception while testing disables the command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;


using AutoMate.ActionPlugin;
using AutoMate.Plugins;
using AutoMate.Plugins.Dissection;
using AutoMate.TaskBuilder.Constructs;
using AutoMate.TaskBuilder.Helpers;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.TaskBuilder.Views;
using AutoMate.Tasks;
using AutoMate.Tasks.Serializers;
using AutoMate.Utilities.v11;

using Microsoft.Win32;

#pragma warning disable CA1416

namespace AutoMate.TaskBuilder.ViewModels
{
    public partial class WorkspaceViewModel : ViewModelBase, IActionUICallback, IActionUIEBCallback, AutoMate.ExpressionBuilder.IExpressionBuilderProvider
    {

        #region Commands

        /// <summary>
        /// Chooses and opens the help topic that fits what the user is looking at. With the
        /// backstage open, the topic follows the backstage panel and, for Options, the selected
        /// option category. Otherwise e.Parameter's runtime type picks the help source, and the
        /// type tests run in order with the first match winning. When no branch opens anything, the
        /// general Help topic is opened. Only that general fallback sets e.Handled; the backstage
        /// branch and the specific branches leave it unchanged.
        /// </summary>
        private void LaunchHelpCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;
            if (IsBackStageShowing)
            {
                // Default topic, kept for any backstage panel the switch does not list.
                var helptopic = HelpTopics.BuilderBackstage;

                switch (BackStageShowingPanel)
                {
                    case BackStagePanel.Open:
                        helptopic = HelpTopics.BackstageOpen;
                        break;
                    case BackStagePanel.Print:
                        helptopic = HelpTopics.BackstagePrint;
                        break;
                    case BackStagePanel.Send:
                        helptopic = HelpTopics.BackstageSend;
                        break;
                    case BackStagePanel.Options:
                        {
                            // A category not listed here keeps the general backstage topic.
                            switch (m_Options.SelectedOption)
                            {
                                case OptionCategory.General:
                                    helptopic = HelpTopics.OptionsGeneral;
                                    break;
                                case OptionCategory.Formatting:
                                    helptopic = HelpTopics.OptionsFormatting;
                                    break;
                                case OptionCategory.Fonts:
                                    helptopic = HelpTopics.OptionsFonts;
                                    break;
                                case OptionCategory.Colors:
                                    helptopic = HelpTopics.OptionsColors;
                                    break;
                                case OptionCategory.Debugger:
                                    helptopic = HelpTopics.OptionsDebugger;
                                    break;
                                case OptionCategory.Toolbar:
                                    helptopic = HelpTopics.OptionsToolbar;
                                    break;
                                case OptionCategory.Layout:
                                    helptopic = HelpTopics.OptionsLayout;
                                    break;
                            }

                            break;
                        }
                }

                HelpManager.OpenTopic(helptopic);
            }
            else
            {
                if (e.Parameter != null)
                {
                    if (e.Parameter is MyActionsItemViewModel)
                    {
                        MyActionsItemViewModel myActionsItem = e.Parameter as MyActionsItemViewModel;
                        // A favorite item shows the help of the step model its activity converts
                        // to. If that conversion does not give an ActivityStepModel, control falls
                        // past the other branches to the general Help topic.
                        if (myActionsItem.Item is FavoriteItem item)
                        {
                            ActivityStepModel stepModel = item.Activity.ToStepModel() as ActivityStepModel;

                            if (stepModel != null)
                            {
                                stepModel.ShowHelp();
                                return;
                            }
                        }
                        else
                        {
                            // A My Actions item that is not a favorite, such as a group root, maps
                            // to its list's topic, and any other MyActionType keeps the workspace
                            // topic.
                            var helptopic = HelpTopics.BuilderWorkspace;

                            switch (myActionsItem.MyActionType)
                            {
                                case MyActionType.Favorites:
                                    helptopic = HelpTopics.BuilderFavorites;
                                    break;
                                case MyActionType.Snippets:
                                    helptopic = HelpTopics.BuilderSnippets;
                                    break;
                                case MyActionType.Recent:
                                    helptopic = HelpTopics.BuilderRecent;
                                    break;
                                case MyActionType.Frequent:
                                    helptopic = HelpTopics.BuilderFrequent;
                                    break;
                            }

                            HelpManager.OpenTopic(helptopic);

                            return;
                        }
                    }
                    else if (e.Parameter is IConvertibleToStepModel)
                    {
                        // A toolbox action with a nonzero HelpID opens that topic directly. A
                        // HelpID of 0 falls through to the step model's own help below.
                        if (e.Parameter is ToolboxActionViewModel toolboxAction)
                        {
                            if (toolboxAction.HelpID != 0)
                            {
                                HelpManager.OpenTopic(toolboxAction.HelpID);

                                return;
                            }
                        }

                        // Converts the parameter to a step model only to reach its help. A
                        // conversion that is not an ActivityStepModel ends in the general Help
                        // topic.
                        ActivityStepModel stepModel = (e.Parameter as IConvertibleToStepModel).ToStepModel() as ActivityStepModel;

                        if (stepModel != null)
                        {
                            stepModel.ShowHelp();
                            return;
                        }
                    }
                    else if (e.Parameter is CollectionViewModelBase)
                    {
                        // Collection panels and the output log have their own help commands, so
                        // the request is forwarded to them with no parameter.
                        CollectionViewModelBase collection = e.Parameter as CollectionViewModelBase;
                        collection.LaunchHelpCommand.Execute(null);

                        return;
                    }
                    else if (e.Parameter is OutputLogEventCollectionViewModel)
                    {
                        OutputLogEventCollectionViewModel collection = e.Parameter as OutputLogEventCollectionViewModel;
                        collection.LaunchHelpCommand.Execute(null);

                        return;
                    }
                    else if (e.Parameter is FindAndReplaceModel)
                    {
                        FindAndReplaceModel findReplaceModel = e.Parameter as FindAndReplaceModel;
                        findReplaceModel.ShowHelp();

                        return;
                    }

                    else if (e.Parameter is MyActionsDataSource)
                    {
                        MyActionsDataSource dataSource = e.Parameter as MyActionsDataSource;
                        dataSource.ShowHelp();

                        return;
                    }

                    else if (e.Parameter is ActionsDataSource)
                    {
                        ActionsDataSource dataSource = e.Parameter as ActionsDataSource;
                        dataSource.ShowHelp();

                        return;
                    }

                    else if (e.Parameter is FunctionViewModel)
                    {
                        FunctionViewModel function = e.Parameter as FunctionViewModel;

                        // Functions and event functions have separate topics, chosen by IsEvent.
                        if (function.IsEvent)
                        {
                            HelpManager.OpenTopic(HelpTopics.BuilderFunctionEvent);
                        }
                        else
                        {
                            HelpManager.OpenTopic(HelpTopics.BuilderFunction);
                        }

                        return;
                    }
                }

                // Reached when there is no parameter, the parameter matches no branch, or a
                // step-model conversion gave nothing.
                HelpManager.OpenTopic(HelpTopics.Help);
                e.Handled = true;
            }
        }

        private void ShowAboutPanelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            CustomDialogHelper.LaunchAboutPanel();

            e.Handled = true;
        }

        private void LaunchURLCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // The command parameter's string form is passed on as the address to open.
            CustomDialogHelper.LaunchURL(e.Parameter.ToString());

            e.Handled = true;
        }

        private void PrintCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                // Printing needs only a selected task.
                e.CanExecute = m_SelectedTask != null;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void PrintCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // Tests only each function's top-level Steps list for an activity block or region that
            // is collapsed. Without such a step the preview opens at once with no question.
            if (SelectedTask.Functions.Any(f => f.Steps.Any(s => (s is ActivityBlockModel activityBlock && !activityBlock.IsExpanded) || (s is RegionStepModel regionStep && !regionStep.IsExpanded))))
            {
                if (MessageBoxHelper.ShowMessageBox(AutoMate.Resources.TaskBuilder.R.DialogPrintCollapsedSteps, AutoMate.Resources.TaskBuilder.R.DialogPrintCollapsedStepsTitle, MessageBoxHelperButton.YesNo, MessageBoxHelperImage.Question) == MessageBoxHelperResult.Yes)
                {
                    // All is used here as a loop: the lambda always returns true, so All never
                    // stops early and every top-level step of every function is reached. Blocks
                    // and regions are expanded so their children appear in the preview.
                    SelectedTask.Functions.All(f => f.Steps.All(s =>
                    {
                        if (s is ActivityBlockModel activityBlock)
                            activityBlock.IsExpanded = true;
                        else if (s is RegionStepModel regionStep)
                            regionStep.IsExpanded = true;
                        return true;
                    }));
                }
            }

            CustomDialogHelper.ShowPrintPreview(SelectedTask);

            e.Handled = true;
        }

        /// <summary>
        /// Runs when printing finishes and closes the backstage if it is showing.
        /// </summary>
        private void PrintEnded_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            if (IsBackStageShowing)
            {
                IsBackStageShowing = false;
            }

            e.Handled = true;
        }

        private void EmailCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                // Email is enabled only with a selected task whose SelectedPanel is 0.
                e.CanExecute = (m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0);
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }


        private void EmailCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // The parameter picks the mode: "Body" puts the selected task's text in the message,
            // "Attachment" attaches the selected task, and any other value attaches every open
            // task.
            string type = e.Parameter.ToString();

            // With "All", the labels of every open task are joined with ", ", so tasks labelled A
            // and B give "A, B". Every other mode uses only the selected task's label.
            string emailTo = (type == "All") ? string.Join(", ", m_Tasks.Select(task => task.Label)) : m_SelectedTask.Label;

            string emailBody = string.Empty;

            List<string> attachments = null;

            if (type == "Body")
            {
                using (ITaskWriter writer = TaskSerializer.DefaultWriter)
                {
                     // Serializes the selected task with all its steps and escapes XML special
                     // characters such as < and & through SecurityElement.Escape before it becomes
                     // the body. In this mode attachments stays null.
                     emailBody = SecurityElement.Escape(writer.Serialize(m_SelectedTask.ToTask(false, TaskExecutionContext.AllSteps)));
                }
            }
            else
            {
                try
                {
                    // Each send gets a new folder under the user's temp path, named by the current
                    // DateTime tick count.
                    string tempDirectory = Path.Combine(AutoMate.Utilities.v11.InfoManager.GetUsersTempPath(), DateTime.Now.Ticks.ToString());

                    if (!Directory.Exists(tempDirectory))
                    {
                        Directory.CreateDirectory(tempDirectory);
                    }

                    attachments = new List<string>();

                    if (type == "Attachment")
                    {
                        // SaveAsTemporaryTask writes the task into the folder and returns its Uri,
                        // whose OriginalString is the path that gets attached.
                        attachments.Add(m_SelectedTask.SaveAsTemporaryTask(tempDirectory).OriginalString);
                    }
                    else
                    {
                        // Reached for every mode that is not "Body" or "Attachment", "All"
                        // included.
                        for (int i = 0; i < m_Tasks.Count; i++)
                        {
                            attachments.Add(m_Tasks[i].SaveAsTemporaryTask(tempDirectory).OriginalString);
                        }
                    }
                }
                catch
                {
                }
            }

            // Runs even when saving threw, so the mail helper gets whatever attachments had been
            // added before the failure, or null if the list was not yet made.
            MailMessageHelper.InteropOutlook(emailTo, emailBody, attachments);

            e.Handled = true;
        }

        private void LaunchExpressionBuilderCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // The expression builder can be opened at any time.
            e.CanExecute = true;

            e.Handled = true;
        }

        private void LaunchExpressionBuilderCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // Opens the builder with an empty starting expression.
            CustomDialogHelper.LaunchExpressionBuilder(String.Empty, true);

            e.Handled = true;
        }

        private void ImportStepsCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                // Importing needs a selected task whose SelectedPanel is 0, since the steps go
                // into its current function.
                e.CanExecute = (m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0);
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void ImportStepsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // Asks for a task file with the .aml extension. A cancelled dialog returns null, and
            // then only the event is marked handled.
            Uri pathTask = OpenFileDialogHelper.GetUri(AutoMate.Resources.TaskBuilder.R.ImportTaskDialogTitle, ".aml", AutoMate.Resources.TaskBuilder.R.TaskDialogFormat, null);

            if (pathTask != null)
            {
                // The steps of the chosen task's main function are added at the selection, as a
                // paste adds them.
                string filename = pathTask.OriginalString;
                AutoMate.Tasks.Task importedTask = null;
                // As TaskViewModel.Open does: an encrypted task is decrypted with the password
                // asked for (none given imports nothing), a wrong password is reported, and a file
                // that is not a task ends in Open's message.
                string title = AutoMate.Resources.TaskBuilder.R.ErrorTaskConversionTitle;
                string message = null;
                try
                {
                    using (ITaskReader taskReader = TaskSerializer.DefaultReader)
                    {
                        // Read throws for a file it cannot parse, and that lands in the general
                        // catch below.
                        importedTask = taskReader.Read(filename);
                        if (importedTask.AMLIsEncrypted)
                        {
                            string password = CustomDialogHelper.GetEncryptedTaskPassword();
                            if (password != null)
                            {
                                // DecryptAML throws TaskSerializerBadPasswordException for a wrong
                                // password, which is caught below.
                                taskReader.DecryptAML(importedTask, password, App.Instance);
                            }
                            else
                            {
                                // Clearing the task while message stays null makes the code after
                                // the try do nothing.
                                importedTask = null;
                            }
                        }
                    }
                }
                catch (TaskSerializerBadPasswordException)
                {
                    message = AutoMate.Resources.TaskBuilder.R.CommonIncorrectPasswordMessage;
                }
                catch (Exception)
                {
                    title = AutoMate.Resources.TaskBuilder.R.ErrorTaskOpenTitle;
                    message = "Conversion of task file failed";
                }

                if (message != null)
                {
                    MessageBoxHelper.ShowMessageBox(message, title, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
                }
                else if (importedTask != null)
                {
                    // Only the first function of the imported task is read.
                    List<StepModelBase> importedSteps = new List<StepModelBase>();
                    foreach (IStep step in importedTask.Functions[0].Steps)
                    {
                        if (step is IStepBlock)
                        {
                            // A step block is expanded by StepsFromIStepBlock into a list of step
                            // models, which is added whole; other steps map one to one.
                            importedSteps.AddRange(StepModelBase.StepsFromIStepBlock(step));
                        }
                        else
                        {
                            importedSteps.Add(StepModelBase.FromIStep(step));
                        }
                    }
                    FunctionViewModel function = m_SelectedTask.CurrentFunction;
                    // With no selected step, FirstSelectedStepIndex is below zero and the steps
                    // are appended: a function of 10 steps gets them from index 10. With the step
                    // at index 3 selected, they go in at 3. The last argument is false.
                    function.AddSteps(importedSteps, function.FirstSelectedStepIndex < 0 ? function.Steps.Count : function.FirstSelectedStepIndex, false);
                }
            }

            e.Handled = true;
        }

        private void EncapsulateInRegionCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                // Needs at least one selected step, and the selection must form one unbroken run,
                // taking its first and last entries: indexes 3, 4 and 5 give 5 - 3 + 1 = 3, equal
                // to the count, so it is enabled. Indexes 3 and 5 give 3 against a count of 2, so
                // it is disabled. Collapsed children are counted with their parents.
                e.CanExecute = !IsRunningState() && m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0 && m_SelectedTask.CurrentFunction != null &&
                    m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren.Count > 0 && (m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren[m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren.Count - 1].StepIndex - m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren[0].StepIndex + 1) == m_SelectedTask.CurrentFunction.SelectedStepsWithCollapsedChildren.Count;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void EncapsulateInRegionCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            SelectedTask.CurrentFunction.EncapsulateInRegion();

            e.Handled = true;
        }


        private void CreateRegionCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                // An empty region can be inserted whenever a function is shown in a SelectedPanel
                // of 0 and nothing is running.
                e.CanExecute = !IsRunningState() && m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0 && m_SelectedTask.CurrentFunction != null;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void CreateRegionCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            SelectedTask.CurrentFunction.InsertEmptyRegion();

            e.Handled = true;
        }

        private void RenameRegionCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                // Renaming needs exactly one selected step and it must be a region.
                e.CanExecute = !IsRunningState() && m_SelectedTask != null && m_SelectedTask.CurrentFunction != null && m_SelectedTask.CurrentFunction.SelectedSteps.Count == 1 && m_SelectedTask.CurrentFunction.SelectedStep is RegionViewModel;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void RenameRegionCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // Sets the region model's IsEditing flag, which is how the rename is started.
            SelectedTask.CurrentFunction.SelectedStep.Model.IsEditing = true;

            e.Handled = true;
        }

        private void ClearRegionCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                e.CanExecute = !IsRunningState() && m_SelectedTask != null && m_SelectedTask.CurrentFunction != null && m_SelectedTask.CurrentFunction.SelectedSteps.Count == 1 && m_SelectedTask.CurrentFunction.SelectedStep is RegionViewModel;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void ClearRegionCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // The as-cast returns null if the selection is no longer a region, and then nothing is
            // removed.
            RegionViewModel regionVM = m_SelectedTask.CurrentFunction.SelectedStep as RegionViewModel;

            if (regionVM != null)
            {
                // Finds the end marker whose ParentStep is this region's model. The list holds
                // only the two markers, so the steps between them are not part of the removal.
                List<StepModelBase> steps = m_SelectedTask.CurrentFunction.Steps.Where<StepModelBase>((s) => s is EndRegionStepModel && s.ParentStep == regionVM.Model).ToList();

                steps.Add(regionVM.Model);

                // The start and end markers are removed together in a single RemoveSteps call.
                SelectedTask.CurrentFunction.RemoveSteps(steps);
            }

            e.Handled = true;
        }

        private void ClearRegionsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                // Enabled when the current function has at least one region start step.
                e.CanExecute = !IsRunningState() && m_SelectedTask != null && m_SelectedTask.CurrentFunction != null && m_SelectedTask.CurrentFunction.Steps.Any<StepModelBase>(s => s is RegionStepModel);
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void ClearRegionsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // Removes every region start and end marker in the current function at once. The steps
            // inside the regions are not in the list.
            SelectedTask.CurrentFunction.RemoveSteps(SelectedTask.CurrentFunction.Steps.Where<StepModelBase>((s) => s is RegionStepModel || s is EndRegionStepModel).ToList());

            e.Handled = true;
        }

        private void ExpandRegionsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                // Enabled when any region in the region collection is collapsed. An item whose
                // Step is not a RegionStepModel makes the cast null and throws, and the catch then
                // disables the command.
                e.CanExecute = m_SelectedTask != null && m_SelectedTask.CurrentFunction != null && m_SelectedTask.CurrentFunction.RegionCollection.Items.Any<CollectionItemViewModelBase>(s => !(s.Step as RegionStepModel).IsExpanded);
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void ExpandRegionsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // Expands regions in ascending StepIndex order, working from a copied list rather than
            // the live Items collection.
            List<CollectionItemViewModelBase> itemsList = SelectedTask.CurrentFunction.RegionCollection.Items.OrderBy(item => item.Step.StepIndex).ToList();

            foreach (CollectionItemViewModelBase item in itemsList)
            {
                RegionStepModel regionStep = item.Step as RegionStepModel;
                regionStep.IsExpanded = true;
            }

            // The steps view is refreshed once, after all flags are set, so the shown list matches
            // the new expansion state.
            SelectedTask.CurrentFunction.RefreshStepsCollectionView();

            e.Handled = true;
        }

        private void CollapseRegionsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                // Enabled when any region in the collection is expanded.
                e.CanExecute = m_SelectedTask != null && m_SelectedTask.CurrentFunction != null && m_SelectedTask.CurrentFunction.RegionCollection.Items.Any<CollectionItemViewModelBase>(s => (s.Step as RegionStepModel).IsExpanded);
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void CollapseRegionsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // As in printing, All serves as a loop: the lambda returns true after each assignment,
            // so every region is collapsed.
            SelectedTask.CurrentFunction.RegionCollection.Items.All(s => { (s.Step as RegionStepModel).IsExpanded = false; return true; });

            SelectedTask.CurrentFunction.RefreshStepsCollectionView();

            e.Handled = true;
        }

        private void AddCommentCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                e.CanExecute = !IsRunningState() && m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void AddCommentCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // Passes null to AddComment and AddLabel below, and AddAttachment takes null the same
            // way.
            m_SelectedTask.CurrentFunction.AddComment(null);

            e.Handled = true;
        }

        private void AddLabelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                e.CanExecute = !IsRunningState() && m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void AddLabelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            m_SelectedTask.CurrentFunction.AddLabel(null);

            e.Handled = true;
        }

        private void AddAttachmentCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                e.CanExecute = !IsRunningState() && m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void AddAttachmentCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            m_SelectedTask.AddAttachment(null);

            e.Handled = true;
        }

        private void AddVariableCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                e.CanExecute = !IsRunningState() && m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void AddVariableCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // A new variable is added with the string type, passed as the enum member's name.
            m_SelectedTask.CurrentFunction.AddVariable(AMVariableType.string_type.ToString());

            e.Handled = true;
        }

        private void EditStepCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                // Editing needs exactly one selected step that is not null and that its model
                // reports as editable.
                e.CanExecute = !IsRunningState() && m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0 && m_SelectedTask.CurrentFunction.SelectedSteps.Count == 1 && m_SelectedTask.CurrentFunction.SelectedStep != null && m_SelectedTask.CurrentFunction.SelectedStep.Model.IsStepEditable();
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void EditStepCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // Editing reuses the step's double-click command, with the command parameter passed on
            // unchanged.
            m_SelectedTask.CurrentFunction.SelectedStep.DoubleClickedCommand.Execute(e.Parameter);

            e.Handled = true;
        }

        private void AddStepCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                // AddStep and InsertStep share one test, applied to the item selected in the
                // actions panel.
                e.CanExecute = CanExecuteAddStepOnAction(Actions.SelectedItem);
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void AddStepCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            ExecuteAddStepOnActions(Actions.SelectedItem);

            e.Handled = true;
        }

        /// <summary>
        /// Used by both step commands in this file and reachable from elsewhere in the assembly. A
        /// null or other item fails both type tests, so only toolbox activities and toolbox actions
        /// can be added.
        /// </summary>
        internal bool CanExecuteAddStepOnAction(IConvertibleToStepModel selectedActivity)
        {
            return !IsRunningState() && m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0 && (selectedActivity is ToolboxActivityViewModel || selectedActivity is ToolboxActionViewModel);
        }

        internal void ExecuteAddStepOnActions(IConvertibleToStepModel selectedActivity)
        {
            // Sets SelectedPanel to 0 first, then asks the current function to insert the
            // converted step. Index -1 adds it without using a selected position.
            m_SelectedTask.SelectedPanel = 0;

            SelectedTask.CurrentFunction.RequestInsertNewStep(selectedActivity.ToStepModel(), -1, false);
        }

        private void InsertStepCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                e.CanExecute = CanExecuteAddStepOnAction(Actions.SelectedItem);
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void InsertStepCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            m_SelectedTask.SelectedPanel = 0;

            // Unlike AddStep, the step goes in at the first selected step's index.
            SelectedTask.CurrentFunction.RequestInsertNewStep(Actions.SelectedItem.ToStepModel(), SelectedTask.CurrentFunction.FirstSelectedStepIndex, false);

            e.Handled = true;
        }

        private void AddStepToFavoritesCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // Starts from having a selected task; each branch below can only narrow this.
            e.CanExecute = m_SelectedTask != null;

            try
            {
                // The parameter "Actions" means the request came from the actions panel, which
                // must be open and have a selected item. Any other parameter, or none, means the
                // selected steps of the current function, at least one of which must be an
                // ActivityViewModel.
                if (e.Parameter != null && e.Parameter.ToString() == "Actions")
                {
                    e.CanExecute = e.CanExecute && IsActionsOpen && Actions.SelectedItem != null;
                }
                else
                {
                    e.CanExecute = e.CanExecute && m_SelectedTask.SelectedPanel == 0 && m_SelectedTask.CurrentFunction.StepsList.Any(svmb => svmb is ActivityViewModel && svmb.IsSelected);
                }
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void AddStepToFavoritesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // Finds the Favorites root among the My Actions roots; each item is dropped on it with
            // position -1.
            MyActionsItemViewModel favoritesRoot = MyActions.FirstOrDefault(maht => maht.MyActionType == MyActionType.Favorites);

            if (e.Parameter != null && e.Parameter.ToString() == "Actions")
            {
                favoritesRoot.Drop(Actions.SelectedItem, -1);
            }
            else
            {
                // Only activity steps in the selection become favorites, and other selected steps
                // are skipped.
                foreach (StepViewModelBase stepVM in m_SelectedTask.CurrentFunction.SelectedSteps)
                {
                    if (stepVM is ActivityViewModel)
                    {
                        favoritesRoot.Drop(stepVM, -1);
                    }
                }
            }

            e.Handled = true;
        }

        private void AddToWatchListCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                // Needs exactly one selected step that is an activity whose model reports
                // IsVariableStep.
                e.CanExecute = m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0 && m_SelectedTask.CurrentFunction.SelectedSteps.Count == 1 &&
                       m_SelectedTask.CurrentFunction.SelectedStep is ActivityViewModel && (m_SelectedTask.CurrentFunction.SelectedStep.Model as ActivityStepModel).IsVariableStep();
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void AddToWatchListCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            // The AML field that holds the variable name depends on the activity: "ResultVariable"
            // by default, "Name" for the create-variable activity and "VariableName" for the
            // set-variable activity, told apart by the full type name of the plugin activity's
            // Info.
            string fieldName = "ResultVariable";

            if ((m_SelectedTask.CurrentFunction.SelectedStep.Model as ActivityStepModel).PluginActivityModel != null)
            {
                Type type = (m_SelectedTask.CurrentFunction.SelectedStep.Model as ActivityStepModel).PluginActivityModel.Info.GetType();
                if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Variable.CreateVariableActivity"))
                {
                    fieldName = "Name";
                }
                else if (string.Equals(type.FullName, "AutoMate.Plugins.Core.Activities.Variable.SetVariableActivity"))
                {
                    fieldName = "VariableName";
                }
            }

            // The variable name read from the step's AML is handed to the watch collection's add
            // command.
            m_SelectedTask.WatchCollection.AddItemCommand.Execute((m_SelectedTask.CurrentFunction.SelectedStep.Model as ActivityStepModel).Aml.GetString(fieldName));

            e.Handled = true;
        }

        private void AddAsSnippetCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                // A snippet needs at least one selected step in a SelectedPanel of 0.
                e.CanExecute = m_SelectedTask != null && m_SelectedTask.SelectedPanel == 0 && m_SelectedTask.CurrentFunction.SelectedSteps.Count > 0;
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }

        private void AddAsSnippetCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            MyActionsItemViewModel snippetts = MyActions.FirstOrDefault(maht => maht.MyActionType == MyActionType.Snippets);

            // The whole current selection is dropped on the Snippets root as one snippet, at
            // position -1.
            snippetts.Drop(m_SelectedTask.CurrentFunction.SelectedSteps, -1);

            e.Handled = true;
        }

        private void ClearMyActionsFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Handled)
                return;

            try
            {
                // With the whole data source as parameter, the command is enabled if any My
                // Actions root has children.
                if (e.Parameter is MyActionsDataSource)
                {
                    e.CanExecute = MyActions.Any(ma => ma.Children.Count > 0);
                }
                else
                {
                    MyActionsItemViewModel myActionsItem = e.Parameter as MyActionsItemViewModel;

                    if (myActionsItem != null)
                    {
                        // A single item must be a folder, or a root whose Item is null, and must
                        // have children. For any other parameter CanExecute keeps its default
                        // value.
                        e.CanExecute = (myActionsItem.Item is MyActionFolder || myActionsItem.Item == null) && myActionsItem.Children.Count > 0;
                    }
                }
            }
            catch
            {
                e.CanExecute = false;
            }

            e.Handled = true;
        }
        #endregion
    }
}

#pragma warning restore CA1416
