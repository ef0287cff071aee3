/*
 * Wraps the task builder's dialogs in static calls. Most methods build a view, host it in a modal
 * window owned by the main window, and turn the dialog result into a plain value: the entered data
 * on OK, or a value such as -1, null, false or an empty string otherwise. Variable inspect windows
 * and JSON viewer windows are modeless instead. They are kept in two static lists that are filled
 * when a window opens and emptied by its Closed handler, and the update, reset and clean-up
 * methods walk those lists to reach them. The debugger toolbar is the one other modeless window,
 * held in a single static field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Shell;
using AutoMate.Constructs.v11.Json;
using AutoMate.ExpressionBuilder;
using AutoMate.Plugins.UI.WPF.Dialogs;
using AutoMate.Plugins.UI.WPF.Dialogs.Json;
using AutoMate.Plugins.UI.WPF.Dialogs.Json.ViewModels;
using AutoMate.TaskBuilder.Constructs;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.TaskBuilder.Views;
using AutoMate.Utilities.v11;
using AutoMate.Tasks;
using R = AutoMate.Resources.TaskBuilder.R;
using PresentationWindow = AutoMate.TaskBuilder.Views.PresentationWindow;
using JsonPresentationWindow = AutoMate.Plugins.UI.WPF.Dialogs.PresentationWindow;
using AutoMate.ActionPlugin;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;

namespace AutoMate.TaskBuilder.HelpersUI
{
    /// <summary>
    /// A helper class for wrapping dialog invocations to create a shorter, more-readable problem domain specific API.
    /// </summary>
    internal class CustomDialogHelper
    {
        //Window shown when switched to custom toolbar stay on top
        //This is done to allow functionality like dragging/dropping to work but still have the tool bar always active.
        private static PresentationWindow m_DebugWindow;

        /// <summary>
        /// Modeless inspect windows for non-JSON variables that are still open. ShowInspectWindow
        /// adds to this list and InspectWindow_Closed removes from it, so it always mirrors the
        /// windows on screen; a window's Title is the variable name, which is how the update and
        /// reset methods find it.
        /// </summary>
        private static readonly List<ExpandingPresentationWindow> m_OpenInspectionWindows = new List<ExpandingPresentationWindow>();

        /// <summary>
        /// Modeless JSON viewer windows that are still open. Context_RefreshJsonClientRequested
        /// finds its target here by window handle and title, and JsonViewerWindow_Closed removes
        /// each entry.
        /// </summary>
        private static readonly List<JsonPresentationWindow> m_OpenJsonViewerWindows = new List<JsonPresentationWindow>();

        private CustomDialogHelper()
        {
            //Do not construct...static helper method only.
        }

        /// <summary>
        /// Asks the user for a step number and returns it on OK, or -1 on cancel or close. For
        /// example, with stepCount 40, typing 12 and pressing OK returns 12.
        /// </summary>
        public static int GetStepNumber(int stepCount)
        {
            // The view itself reads the step count from its DataContext, so no extra property is
            // needed to pass it in.
            GotoStepNumberView window = new GotoStepNumberView
            {
                //We can bind this easier by setting the step count as the overall data context.
                DataContext = stepCount
            };

            PresentationWindow pdw = new PresentationWindow(window, false) { Title = R.DialogGetStepNumberTitle, Owner = App.Current.MainWindow };
            var result = pdw.ShowDialog();

            // -1 is the cancel marker that callers must check before using the result.
            int stepnum = -1;
            if (result.HasValue && result.Value)
            {
                stepnum = window.StepNumber;
            }

            return stepnum;
        }

        /// <summary>
        /// Shows the label picker modally; any navigation is done by the view against the
        /// collection, and nothing is returned here.
        /// </summary>
        public static void GoToLabel(FunctionCollectionViewModel labelCollection)
        {
            GotoLabelView window = new GotoLabelView(labelCollection);

            PresentationWindow pdw = new PresentationWindow(window, false) { Title = R.DialogGoToLabelTitle, Owner = App.Current.MainWindow };
            pdw.ShowDialog();
        }

        #region Inspection Windows
        /// <summary>
        /// Launches a new window to inspect the current task variable.
        /// </summary>
        /// <param name="task">The current <see cref="TaskViewModel"/> of the opening task.</param>
        /// <param name="variable">The <see cref="IVariableModel"/> to be evaluated and inspected.</param>
        /// <param name="owner">The <see cref="Window"/> to be considered as the owner.</param>
        public static void ShowInspectWindow(TaskViewModel task, IVariableModel variable, Window owner)
        {
            // JSON variables get a live viewer bound to the workspace's JSON client, and every
            // other variable gets an evaluated snapshot in an expanding window.
            if (variable.AMType == AMVariableType.JSON)
            {
                JsonViewerView inspectWindowView = new();
                (IJsonClient, bool) client = App.Instance.MainWorkSpace.GetJsonClient(variable.Name);
                // The second tuple item from GetJsonClient is passed to the view model together
                // with the client; the same pair is fetched again on each refresh.
                JsonViewerViewModel context = new JsonViewerViewModel(client.Item1, client.Item2);
                // The view model raises this event to ask for fresh client data; the handler is
                // removed again in JsonViewerWindow_Closed so closed viewers are not kept alive by
                // the static subscription.
                context.RefreshJsonClientRequested += Context_RefreshJsonClientRequested;
                inspectWindowView.DataContext = context;

                JsonPresentationWindow presentationWindow = new JsonPresentationWindow(inspectWindowView)
                {
                    Title = variable.Name,
                    ResizeMode = ResizeMode.CanResize,
                };

                presentationWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                // Opens the window offset 20 units right and down from the owner, so an owner at
                // Left 100, Top 50 gives a window at 120, 70.
                presentationWindow.Left = owner.Left + 20;
                presentationWindow.Top = owner.Top + 20;
                presentationWindow.Height = 400;
                presentationWindow.Width = 400;
                presentationWindow.Closed += JsonViewerWindow_Closed;
                m_OpenJsonViewerWindows.Add(presentationWindow);

                presentationWindow.Show();
                // The handle is read only after Show, because WPF creates the native window handle
                // at that point and it would be zero before. The refresh handler matches on this
                // handle, so it has to be set here.
                context.WindowHandle = new WindowInteropHelper(presentationWindow).Handle;
            }
            else
            {
                InspectWindowView inspectWindowView = new InspectWindowView();

                ExpandingPresentationWindow presentationWindow = new ExpandingPresentationWindow(inspectWindowView)
                {
                    Title = variable.Name,
                    ResizeMode = ResizeMode.CanResize
                };
                presentationWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                presentationWindow.Left = owner.Left + 20;
                presentationWindow.Top = owner.Top + 20;

                // The Closed handler keeps m_OpenInspectionWindows in step with the windows on
                // screen.
                presentationWindow.Closed += InspectWindow_Closed;
                m_OpenInspectionWindows.Add(presentationWindow);

                presentationWindow.Show();
                // The window is shown first and filled afterwards, so it appears at once while the
                // evaluation runs inside LoadInspectWindowData.
                LoadInspectWindowData(presentationWindow, new InspectWindowViewModel(task, variable));
            }
        }

        /// <summary>
        /// Serves a JSON viewer's refresh request by finding its window from both the handle and
        /// the title, then reloading the view model with fresh client data. An empty name or an
        /// unmatched window is ignored.
        /// </summary>
        private static void Context_RefreshJsonClientRequested(string jsonObjectName, IntPtr windowHandle)
        {
            if (!string.IsNullOrEmpty(jsonObjectName))
            {
                // Matching on the handle as well as the title tells apart two viewers opened for
                // the same variable name.
                JsonPresentationWindow pw = m_OpenJsonViewerWindows.FirstOrDefault(
                    epw => new WindowInteropHelper(epw).Handle == windowHandle && epw.Title == jsonObjectName);

                if (pw != null)
                {
                    (IJsonClient, bool) clientData = App.Instance.MainWorkSpace.GetJsonClient(jsonObjectName);
                    JsonViewerViewModel context = pw.DialogContent.DataContext as JsonViewerViewModel;
                    context?.LoadContext(clientData.Item1, clientData.Item2);
                }
            }
        }

        /// <summary>
        /// Unsubscribes and drops the closed window from the tracking list; senders of any other
        /// type are ignored.
        /// </summary>
        private static void InspectWindow_Closed(object sender, EventArgs e)
        {
            ExpandingPresentationWindow window = sender as ExpandingPresentationWindow;

            if (window != null)
            {
                window.Closed -= InspectWindow_Closed;
                m_OpenInspectionWindows.Remove(window);
            }
        }

        /// <summary>
        /// Detaches both the refresh event and the Closed handler before removing the window, so
        /// the static lists and events hold no reference to a closed viewer.
        /// </summary>
        private static void JsonViewerWindow_Closed(object sender, EventArgs e)
        {
            JsonPresentationWindow window = sender as JsonPresentationWindow;

            if (window != null)
            {
                JsonViewerViewModel context = window.DialogContent.DataContext as JsonViewerViewModel;

                if (context != null)
                {
                    context.RefreshJsonClientRequested -= Context_RefreshJsonClientRequested;
                }

                window.Closed -= JsonViewerWindow_Closed;
                m_OpenJsonViewerWindows.Remove(window);
            }
        }

        /// <summary>
        /// Evaluates the variable into the view model, then resizes the view to fit the data. The
        /// application's busy state is switched on for the whole load and switched off inside the
        /// dispatcher call, after the resize.
        /// </summary>
        private static void LoadInspectWindowData(ExpandingPresentationWindow dialog, InspectWindowViewModel context)
        {
            App.Instance.ToggleBusyState(true);
            // The cast assumes the dialog hosts an InspectWindowView, which holds for every window
            // ShowInspectWindow puts in the list.
            InspectWindowView windowView = (InspectWindowView)dialog.DialogContent;
            windowView.LoadContext(context);

            // Load runs the evaluation synchronously on the calling thread before the busy flag is
            // cleared.
            context.Load();
            context.IsBusy = false;

            //Dont take all resources away from file reader.
            Thread.Sleep(500);
            //Send the resize action to the window.
            App.Instance.MainWindow.Dispatcher.Invoke(() =>
            {
                // Resize runs on the main window's dispatcher, because it touches the view's
                // layout.
                windowView.Resize();
                App.Instance.ToggleBusyState(false);
            }
            );
        }

        /// <summary>
        /// Refreshes any existing inspect windows that contain the variable.
        /// </summary>
        /// <param name="task">The <see cref="TaskViewModel"/> of the task.</param>
        /// <param name="variable">The IVariableModel to find in the open windows.</param>
        public static void UpdateInspectWindow(TaskViewModel task, IVariableModel variable)
        {
            // JSON variables are skipped here, because their viewers refresh only through their
            // own refresh request.
            if (variable.AMType != AMVariableType.JSON)
            {
                // First looks for a window showing exactly this variable, by title.
                ExpandingPresentationWindow epw = m_OpenInspectionWindows.FirstOrDefault(
                    epw => epw.Title == variable.Name);

                if (epw != null)
                {
                    InspectWindowViewModel context = epw.DialogContent.DataContext as InspectWindowViewModel;

                    // A window of the same name opened for another task is left untouched.
                    if (task == context.Task)
                    {
                        // A new view model is built so that the variable is evaluated again from
                        // scratch.
                        LoadInspectWindowData(epw, new InspectWindowViewModel(context.Task, variable));
                    }
                }
                else
                {
                    // With no exact match, a collapsed variable that has children may be the
                    // parent of open child windows, so those are refreshed instead.
                    if (variable.Children.Count > 0 && !variable.IsExpanded)
                    {
                        //Find all open inspect windows that start with teh menu name, orderd by the menu name to avoid updating the child windows first.
                        List<ExpandingPresentationWindow> epws =
                            m_OpenInspectionWindows.Where(epw => epw.Title.StartsWith(variable.Name))
                                        .OrderBy(epw => epw.Title.Length)
                                        .ToList();

                        // Tracks the variables already reloaded, so a variable shown in several
                        // matching windows is evaluated only once.
                        List<IVariableModel> loadedVariables = [];

                        // For a variable "Rec" with windows titled "Rec.A" and "Rec.A.B", the
                        // ordering by title length visits "Rec.A" (5 characters) before "Rec.A.B"
                        // (7 characters).
                        for (int i = 0; i < epws.Count; i++)
                        {
                            InspectWindowViewModel context = epws[i].DialogContent.DataContext as InspectWindowViewModel;

                            if (task == context.Task && !loadedVariables.Contains(context.Variable))
                            {
                                // Only reload the first hit for a variable so if there is
                                // a name collision we dont reload the inspect closest to the start of the list
                                // (the value hit first in the evaluation).
                                loadedVariables.Add(context.Variable);
                                LoadInspectWindowData(epws[i], new InspectWindowViewModel(context.Task, context.Variable));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the loaded/evaluated inspect windows.
        /// </summary>
        /// <param name="task">The <see cref="TaskViewModel"/> of the task.</param>
        /// <param name="variable">The optional variable to be reset, if not variable is provided then no variables are evaluated.</param>
        internal static void ResetInspectWindows(TaskViewModel task, IVariableModel variable = null)
        {
            // Cannot Refresh a JSON variable on demand, must be done by using the JSON GUI.
            if (variable != null && variable.AMType == AMVariableType.JSON)
                return;

            // Only m_OpenInspectionWindows is walked, so JSON viewers are never cleared here.
            foreach (ExpandingPresentationWindow epw in m_OpenInspectionWindows)
            {
                InspectWindowViewModel context = epw.DialogContent.DataContext as InspectWindowViewModel;
                if (task == context.Task)
                {
                    if (variable == null || variable.Name == context.Variable.Name)
                    {
                        context.ClearData();
                    }
                }
            }
        }

        /// <summary>
        /// Disposing of all open windows that were left lingering.
        /// </summary>
        public static void CleanUpInspectWindows()
        {
            // Walks backwards because each Close raises the Closed handler, which removes that
            // window from the list. Counting down keeps the indexes below the current one valid
            // while the list shrinks.
            for (int i = m_OpenInspectionWindows.Count; i > 0; i--)
            {
                m_OpenInspectionWindows[i - 1].Close();
            }

            // Same reverse walk for the JSON viewers, whose Closed handler also removes them from
            // their list.
            for (int i = m_OpenJsonViewerWindows.Count; i > 0; i--)
            {
                m_OpenJsonViewerWindows[i - 1].Close();
            }
        }

        /// <summary>
        /// Shows the set of available JSON values, shinks to the given set if a filter has been provided.
        /// </summary>
        /// <param name="jsonObjectName">The name of the registered json object to evaluate.</param>
        /// <param name="selectionType">The setting for the real time json viewer to enable both the appropriate interactions as well as intended return values.</param>
        /// <param name="pickerMode">The setting for the json getter setter to open in the proper mode.</param>
        /// <param name="currentSetValues">The key,value pair list of already previously saved setting values to be evaluated during search and setter if present.</param>
        /// <param name="owner">The window which owns this popup.</param>
        /// <param name="iActionUIEBCallback">The callback to be used for variable selection from Automate.</param>
        public static (string SelectedJTokenPath, List<KeyValuePair<string, string>> GetSetCollection) LaunchJSONPickerDialog(string jsonObjectName, JsonSelectType selectionType, JsonPickerMode pickerMode, List<KeyValuePair<string, string>> currentSetValues, Window owner, IActionUIEBCallback iActionUIEBCallback)
        {
            // An empty or null name skips the dialog and falls through to the empty result at the
            // end.
            if (!string.IsNullOrEmpty(jsonObjectName))
            {
                (IJsonClient, bool) clientData = App.Instance.MainWorkSpace.GetJsonClient(jsonObjectName);

                JsonViewerViewModel context = new JsonViewerViewModel(clientData.Item1, clientData.Item2);

                JsonViewerView inspectWindowView = new JsonViewerView();
                context.IActionUIEBCallback = iActionUIEBCallback;

                context.SelectType = selectionType;
                context.PickerMode = pickerMode;

                // Only Basic mode is seeded with the values saved earlier. Other modes start
                // without them.
                if(pickerMode == JsonPickerMode.Basic)
                {
                    context.SetEditedValuesCollection(currentSetValues);
                }

                inspectWindowView.DataContext = context;

                JsonPresentationWindow presentationWindow = new JsonPresentationWindow(inspectWindowView);
                presentationWindow.Owner = owner;
                presentationWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                presentationWindow.Height = 400;
                presentationWindow.Width = 400;

                presentationWindow.Title = jsonObjectName;

                // Modal and centred on the given owner, unlike the modeless viewers opened by
                // ShowInspectWindow.
                bool? result = presentationWindow.ShowDialog();

                if (result.HasValue && result.Value)
                {
                    // On OK the result holds the selected token path and the collected get/set
                    // pairs from the view model.
                    return (context.SelectedJTokenPath, context.GetSetValueCollection());
                }
            }

            // Cancel, close or an empty name all give a null path and a new empty list, never a
            // null list.
            return (null, new List<KeyValuePair<string, string>>());
        }
        #endregion

        /// <summary>
        /// Prompts the user for the new colorscheme name.
        /// </summary>
        /// <param name="selectedName">The selected name from the colorscheme manager treeview as this will be the base for the new name.</param>
        /// <returns>The new colorscheme name to use in save.  String.Empty if cancelled.</returns>
        public static string GetNewColorSchemeName(string selectedName, IEnumerable<string> currentNames)
        {
            // The view receives the existing names, so the check for duplicate names is done by
            // the view.
            ColorSchemeNameView nameView = new ColorSchemeNameView(currentNames);
            // Proposes the selected name followed by the localized copy text in brackets, so
            // "Blue" becomes "Blue (" + R.CommonCopy + ")".
            nameView.NewName = string.Format("{0} ({1})", selectedName, R.CommonCopy);

            PresentationWindow pdw = new PresentationWindow(nameView, false) { Title = R.DialogColorSchemeTitle, Owner = App.Current.MainWindow };
            var result = pdw.ShowDialog();

            string name = string.Empty;
            if (result.HasValue && result.Value)
            {
                name = nameView.NewName;
            }
            return name;
        }

        /// <summary>
        /// Opens a dialog to modify the given attachments data.
        /// </summary>
        /// <param name="attachment">The <see cref="AttachmentViewModel"/> to be modified.</param>
        /// <returns></returns>
        public static bool InsertNewAttachment(AttachmentViewModel attachment)
        {
            // The dialog is filled from the attachment, and the attachment is changed only when OK
            // is pressed.
            AttachmentView view = new AttachmentView
            {
                AttachmentName = attachment.Name,
                AttachmentPath = attachment.SourceUri.OriginalString,
                Description = attachment.Description
            };

            PresentationWindow pdw = new(view, false) { Title = R.CommonAttachment, Owner = App.Current.MainWindow };
            var result = pdw.ShowDialog();

            try
            {
                if (result.HasValue && result.Value)
                {
                    // Name and Description are assigned before the URI step, so if the Uri
                    // constructor or ChangeUri throws, those two values have already been written.
                    attachment.Name = view.AttachmentName;
                    attachment.Description = view.Description;
                    // An invalid path makes the Uri constructor throw, and the general catch below
                    // reports that case.
                    attachment.ChangeUri(new Uri(view.AttachmentPath));
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file gets its own message. Every other failure gets the generic
                // contents message, and both paths return false.
                MessageBoxHelper.ShowMessageBox(R.ErrorReadingAttachmentNoFile, R.CommonAddAttachment, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
            }
            catch (Exception)
            {
                MessageBoxHelper.ShowMessageBox(R.ErrorReadingAttachmentContents, R.CommonAddAttachment, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
            }

            return false;
        }

        public static string LaunchExpressionBuilder(string incomingExpression, bool isTestMode = false)
        {
            // The view model works against the main workspace; isTestMode is passed straight
            // through to it.
            ExpressionBuilderViewModel ebvm = new (App.Instance.MainWorkSpace, incomingExpression, isTestMode);

            ExpressionBuilderView ebv = new ExpressionBuilderView(ebvm)
            {
                Width = 600,
                Height = 500
            };

            PresentationWindow pdw = new PresentationWindow(ebv) { Title = R.DialogLaunchExpressionBuilderTitle, Owner = App.Current.MainWindow };
            var result = pdw.ShowDialog();

            string returnString = null;
            if (result.HasValue && result.Value)
            {
                // Wraps the built expression in percent signs, so "x + 1" is returned as "%x +
                // 1%". Cancel returns null.
                returnString = string.Format("%{0}%", ebvm.ExpressionText);
            }

            return returnString;
        }

        /// <summary>
        /// Edits the script in place: on OK the ref argument is replaced with the editor's body and
        /// true is returned, while on cancel it is left unchanged and false is returned.
        /// </summary>
        public static bool LaunchBasicScriptEditor(ref string incomingExpression)
        {
            bool indicator = false;
            WindowsIntegrationHostView wsip = new WindowsIntegrationHostView(incomingExpression);

            // SizeToContent is set to Manual so the editor keeps a fixed size rather than growing
            // with its content.
            ExpandingPresentationWindow pdw = new ExpandingPresentationWindow(wsip) { Title = R.DialogLaunchBasicScriptEditorTitle, Owner = App.Current.MainWindow, SizeToContent = SizeToContent.Manual };
            var result = pdw.ShowDialog();

            if (result.HasValue && result.Value)
            {
                incomingExpression = wsip.ScriptBody;
                indicator = true;
            }

            return indicator;
        }

        public static void LaunchAboutPanel()
        {
            AboutView  aboutview = new AboutView();
            // The About panel is shown without a title bar or border and its dialog result is not
            // used.
            PresentationWindow pw = new PresentationWindow(aboutview, false) { Owner = App.Current.MainWindow, WindowStyle = WindowStyle.None };
            var result = pw.ShowDialog();
        }

        /// <summary>
        /// Maps the target "urc" to the resource centre URL and "info" to the product info URL. Any
        /// other value, including null, opens the main landing page.
        /// </summary>
        public static void LaunchURL(string target)
        {
            try
            {
                string url;
                switch (target)
                {
                    case "urc":
                        url = InfoManager.GetResouceCenterUrl();
                        break;

                    case "info":
                        url = InfoManager.GetProductInfoUrl();
                        break;

                    default:
                        url = InfoManager.GetMainLandingPage();
                        break;
                }

                // UseShellExecute lets the system's default handler open the URL. Any exception
                // from the lookup or the launch is discarded, so the call returns with no sign of
                // failure.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch { }
        }

        /// <summary>
        /// Builds one FlowDocument for each function that has steps, or for every function when
        /// PrintEmptyFunctions is set. Each step is rendered with the view used in the editor, and
        /// the result is shown in a modal print preview.
        /// </summary>
        public static void ShowPrintPreview(TaskViewModel task)
        {
            PrintPreViewModel pmodel = null;
            TaskPrintConstruct tpc = new TaskPrintConstruct(TaskViewModel.GetTaskName(task.Label));
            try
            {
                foreach (FunctionViewModel functionViewModel in task.Functions)
                {
                    if (functionViewModel.Steps.Count > 0 || functionViewModel.Preferences.PrintEmptyFunctions)
                    {
                        FlowDocument doc = new FlowDocument();

                        foreach (StepViewModelBase step in functionViewModel.StepsList)
                        {
                            StepViewBase stepView;
                            // Loop, If, Case and Select share the block view, comment and region
                            // markers get their own views, and every other step type uses the
                            // plain activity view.
                            switch (step.Model.StepType)
                            {
                                case StepType.Loop:
                                case StepType.If:
                                case StepType.Case:
                                case StepType.Select:
                                    stepView = new ActivityBlockView();
                                    break;
                                case StepType.Comment:
                                    stepView = new CommentView();
                                    break;
                                case StepType.Region:
                                    stepView = new RegionView();
                                    break;
                                case StepType.EndRegion:
                                    stepView = new EndRegionView();
                                    break;
                                default:
                                    stepView = new ActivityView();
                                    break;
                            }

                            stepView.DataContext = step;
                            //So we cant click any buttons while looking at preview
                            stepView.IsHitTestVisible = false;
                            // Forces a layout pass so the view is measured before it goes into the
                            // document.
                            stepView.UpdateLayout();

                            // BlockUIContainer lets a live WPF control sit inside the FlowDocument
                            // as a block.
                            doc.Blocks.Add(new BlockUIContainer(stepView));
                        }

                        tpc.FunctionDocuments.Add(doc, functionViewModel.Name);
                    }
                }

                pmodel = new PrintPreViewModel(tpc);
                PrintPreView view = new PrintPreView() { DataContext = pmodel };
                ExpandingPresentationWindow previewWindow = new ExpandingPresentationWindow(view) { Title = R.DialogShowPrintPreviewTitle, Owner = App.Current.MainWindow, ResizeMode = ResizeMode.CanResize };

                previewWindow.ShowDialog();
            }
            catch (Exception e)
            {
                // Any failure while building or showing the preview is reported in a message box
                // and not thrown on.
                MessageBox.Show(e.Message);
            }
            finally
            {
                if (pmodel != null)
                {
                    // CleanUp runs whenever the view model was created, whether the preview closed
                    // normally or threw.
                    pmodel.CleanUp();
                }
            }
        }

        /// <summary>
        /// Show the debug window.
        /// </summary>
        /// <param name="workSpace">The workspacemodel for the given shortcuts.</param>
        public static void ShowDebugWindow(WorkspaceViewModel workSpace)
        {
            // With Do_not_show nothing is created and m_DebugWindow keeps its previous value.
            if (workSpace.Preferences.ToolbarScreenLocation != DebuggerScreenLocation.Do_not_show)
            {
                DebuggerToolbarViewModel viewModel = new DebuggerToolbarViewModel();

                //Keyboard shortcuts
                viewModel.CommandBindings.AddRange(workSpace.DebuggerCommandBindings);

                DebuggerToolbarView view = new DebuggerToolbarView()
                {
                    DataContext = viewModel,
                };

                //Commands bound to window key mapping service.
                m_DebugWindow = new PresentationWindow(view, workSpace.Preferences.DebugToolbarOnTop)
                {
                    Title = R.DialogShowDebugWindowTitle,
                    ShowInTaskbar = false,
                    ShowActivated = workSpace.Preferences.DebugToolbarOnTop,
                    WindowStartupLocation = WindowStartupLocation.Manual
                };

                switch (workSpace.Preferences.ToolbarScreenLocation)
                {
                    case DebuggerScreenLocation.Top_Left:
                        m_DebugWindow.Top = 20;
                        m_DebugWindow.Left = 20;
                        break;
                    case DebuggerScreenLocation.Top_Right:
                        m_DebugWindow.Top = 20; ;
                        // Positions are fixed offsets from the maximized primary screen area: on a
                        // 1920-wide area the right-hand positions put Left at 1740, and on a
                        // 1040-high area the bottom positions put Top at 920.
                        m_DebugWindow.Left = SystemParameters.MaximizedPrimaryScreenWidth - 180;
                        break;
                    case DebuggerScreenLocation.Bottom_Left:
                        m_DebugWindow.Top = SystemParameters.MaximizedPrimaryScreenHeight - 120;
                        m_DebugWindow.Left = 20;
                        break;
                    case DebuggerScreenLocation.Do_not_show:
                    case DebuggerScreenLocation.Bottom_Right:
                    default:
                        m_DebugWindow.Top = SystemParameters.MaximizedPrimaryScreenHeight - 120;
                        m_DebugWindow.Left = SystemParameters.MaximizedPrimaryScreenWidth - 180;
                        break;

                }

                //In mdi mode we always want to show the toolbar not activated.
                m_DebugWindow.ShowActivated = workSpace.Preferences.DebugToolbarOnTop;

                m_DebugWindow.Show();

                if (!workSpace.Preferences.DebugToolbarOnTop)
                {
                    // When the toolbar is not set to stay on top, focus goes back to the main
                    // window after showing it.
                    App.Instance.MainWindow.Activate();
                }
            }
        }

        public static void CloseDebugWindow()
        {
            if (m_DebugWindow != null)
            {
                m_DebugWindow.Close();
            }
        }

        /// <summary>
        /// Returns the raw dialog result, so callers can tell OK (true) from cancel (false) and
        /// from a null result. A backup is made only on OK with the backup option checked.
        /// </summary>
        public static bool? OverwriteTaskFile(TaskViewModel taskViewModel)
        {
            OverwriteWarningView view = new OverwriteWarningView();

            PresentationWindow pdw = new PresentationWindow(view, false) { Title = R.DialogOverwriteWarningTitle, Owner = App.Current.MainWindow };

            var result = pdw.ShowDialog();

            if (result.HasValue && result.Value)
            {
                if (view.Needsbackup)
                {
                    taskViewModel.CreateAutoBackup();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the dialog's ApplyAll choice on OK and null on cancel, so null means cancel and
        /// true or false is the user's apply-to-all choice.
        /// </summary>
        public static bool? DeleteVariables(string title, string mainMessage, string applyMessage = null)
        {
            WarningView window = new WarningView(mainMessage, applyMessage);
            PresentationWindow pdw = new PresentationWindow(window, false) { Title = title, Owner = App.Current.MainWindow };

            var result = pdw.ShowDialog();

            if (result.HasValue && result.Value)
            {
                return window.ApplyAll;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the entered password on OK and null otherwise. The dialog is shown without an
        /// owner being set.
        /// </summary>
        public static string GetEncryptedTaskPassword()
        {
            PasswordDialog window = new PasswordDialog();
            bool? result = window.ShowDialog();
            string password = null;
            if (result.HasValue && result.Value)
            {
                password = window.Password;
            }
            return password;
        }
    }
}
