/*
 * Serves action editors and the expression builder with data read from the selected task: function
 * signatures, variable and session names, JSON clients, type definitions, and dialogs launched
 * through CustomDialogHelper. Most list members join their names with Environment.NewLine, so an
 * empty source yields an empty string. The session, JSON and type-registration members read
 * m_SelectedTask.CurrentFunction directly, so callers need a current function set.
 * GetExpressionBuilderXML parses a template chosen by AppSuite and fills each ExpressionGroup by
 * ID through the private ExpressionBuilderAdd helpers. MergeNewVariableAdditionInExpressionBuilder
 * instead raises DataMergeNeeded with a fresh template that holds only one new variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using AutoMate.ActionPlugin;
using AutoMate.Constructs.v11;
using AutoMate.Constructs.v11.Json;
using AutoMate.ExpressionBuilder;
using AutoMate.Plugins;
using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.Execution;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.TaskBuilder.Constructs;
using BelveNex.TaskBuilder.Constructs;
using AutoMate.Utilities.v11;
using AutoMate.Tasks;

namespace AutoMate.TaskBuilder.ViewModels
{
    public partial class WorkspaceViewModel : ViewModelBase, IActionUICallback, IActionUIEBCallback, IExpressionBuilderProvider
    {
        #region Task Information


        #endregion

        #region IActionUICallback

        /// <summary>
        /// Emits one line per task function in the form Name(p1, p2); a function Sum with
        /// parameters a and b gives "Sum(a, b)", and one with no parameters gives "Sum()". Every
        /// parameter item is cast to FunctionParameterViewModel, so an item of another type throws
        /// InvalidCastException.
        /// </summary>
        public string GetTaskFunctionNames()
        {
            return string.Join(
                Environment.NewLine,
                m_SelectedTask.Functions.Select(
                    functionModel => string.Format(
                        "{0}({1})",
                        functionModel.Name,
                        string.Join(
                            ", ",
                            functionModel.Parameters.Items.Select(
                                fpm => ((FunctionParameterViewModel) fpm).Name)))));
        }

        /// <summary>
        /// Lists only variables whose AMType is Normal, taken from the current function when one is
        /// set and otherwise from the task-level collection; the two sources are never merged.
        /// </summary>
        public string GetVariableList()
        {
            // For now, this action uses the current function.
            if (m_SelectedTask.CurrentFunction != null)
            {
                return
                    string.Join(
                        Environment.NewLine,
                        m_SelectedTask.CurrentFunction.VariableCollection.Items.Where(
                            vm=>((IVariableModel) vm).AMType == AMVariableType.Normal

                            ).Select(vm => ((IVariableModel) vm).Name));
            }
            return
                string.Join(
                    Environment.NewLine,
                    m_SelectedTask.TaskVariableCollection.Items.Where(
                            vm => ((IVariableModel) vm).AMType == AMVariableType.Normal).Select(vm => ((IVariableModel) vm).Name));
        }

        /// <summary>
        /// Unlike GetVariableList, this returns an empty string when no function is current instead
        /// of falling back to task variables.
        /// </summary>
        public string GetLocalVariableList()
        {
            // For now, this action uses the current function.
            if (m_SelectedTask.CurrentFunction != null)
            {
                // The is-check runs first in the && so non-VariableViewModel items are skipped
                // before the IVariableModel cast can fail on them.
                IEnumerable<CollectionItemViewModelBase> mappedVariables =
                    m_SelectedTask.CurrentFunction.VariableCollection.Items.Where(vm =>
                        vm is VariableViewModel && ((IVariableModel) vm).AMType == AMVariableType.Normal);
                return
                    string.Join(
                        Environment.NewLine,
                        mappedVariables.Select(vm => ((IVariableModel) vm).Name));
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same source choice as GetVariableList but applies no AMType filter, so
        /// datasets, JSON objects and other special variables are listed too.
        /// </summary>
        public string GetAllVariables()
        {
            if (m_SelectedTask.CurrentFunction != null)
            {
                return
                    string.Join(
                        Environment.NewLine,
                        m_SelectedTask.CurrentFunction.VariableCollection.Items.Select(vm => ((IVariableModel) vm).Name));
            }
            return
                string.Join(
                    Environment.NewLine,
                    m_SelectedTask.TaskVariableCollection.Items.Select(vm => ((IVariableModel) vm).Name));
        }


        /// <summary>
        /// ParentHwnd is not read; the dialog edits ScriptBody through the ref parameter, and its
        /// bool result is passed back unchanged.
        /// </summary>
        public bool ShowBASICScriptEditor(int ParentHwnd, ref string ScriptBody)
        {
            var result = CustomDialogHelper.LaunchBasicScriptEditor(ref ScriptBody);
            return result;
        }

        public bool DoesSessionNameExist(string sessionName)
        {
            // Checks only the current function's sessions, compares names case-sensitively and
            // ignores ActionTag, so a name used by any action counts as existing.
            return
                m_SelectedTask.CurrentFunction.SessionCollection.Items.Any(
                    cvmb => ((SessionViewModel) cvmb).Name == sessionName);
        }

        public string GetSessionNames(string ActionName)
        {
            // The action tag is matched ignoring case by lowering both sides, while Distinct on
            // the names is case-sensitive, so "Conn" and "conn" both appear. A null ActionName or
            // ActionTag throws on ToLower.
            return
                string.Join(
                    Environment.NewLine,
                    m_SelectedTask.CurrentFunction.SessionCollection.Items.Where(
                        sm => ((SessionViewModel) sm).ActionTag.ToLower() == ActionName.ToLower()).Select(sm => ((SessionViewModel) sm).Name).Distinct());
        }

        /// <summary>
        /// Collects the AML markup of every session with exactly this name across all actions, so
        /// several entries come back when different actions share a name, and an empty list when
        /// none do.
        /// </summary>
        public List<string> GetSessionDefinitions(string SessionName)
        {
            List<string> sessionDefinitions = new List<string>();
            foreach (SessionViewModel sessionVM in m_SelectedTask.CurrentFunction.SessionCollection.Items)
            {
                if (sessionVM.Name == SessionName)
                {
                    sessionDefinitions.Add(sessionVM.ActionAMLMarkup);
                }
            }
            return sessionDefinitions;
        }

        /// <summary>
        /// Narrower than GetSessionDefinitions: sessions are first filtered by action tag ignoring
        /// case, then by exact session name.
        /// </summary>
        public List<string> GetActionSessionDefinitions(string actionTag, string sessionName)
        {
            List<string> sessionDefinitions = new List<string>();
            IEnumerable<CollectionItemViewModelBase> sessionVMItems =
                m_SelectedTask.CurrentFunction.SessionCollection.Items.Where(
                    sm => ((SessionViewModel) sm).ActionTag.ToLower() == actionTag.ToLower());
            foreach (SessionViewModel sessionVMItem in sessionVMItems)
            {
                if (sessionVMItem.Name == sessionName)
                {
                    sessionDefinitions.Add(sessionVMItem.ActionAMLMarkup);
                }
            }
            return sessionDefinitions;
        }

        public bool DoesActionSessionNameExist(string actionTag, string sessionName)
        {
            // Where is lazy, so the tag filter and the Any test run together and stop at the first
            // matching session.
            var collection = m_SelectedTask.CurrentFunction.SessionCollection.Items.Where(
                    sm => ((SessionViewModel) sm).ActionTag.ToLower() == actionTag.ToLower());

            return
                collection.Any(
                    s => ((SessionViewModel) s).Name == sessionName);
        }

        public string GetJsonObjectNames()
        {
            return string.Join(
                Environment.NewLine,
                m_SelectedTask.CurrentFunction.GetDeclaredJsonObjectNames());
        }

        /// <summary>
        /// Passes this as the provider so the picker can call back into members such as
        /// GetJsonClient; the dialog's tuple is returned as is.
        /// </summary>
        public (string newJsonValue, List<KeyValuePair<string, string>> changes) LaunchJsonPicker(
            string jsonObjectName, 
            JsonSelectType selectionType, 
            JsonPickerMode pickerMode, 
            List<KeyValuePair<string, string>> currentSetValues, 
            Window owner)
        {
            var result = CustomDialogHelper.LaunchJSONPickerDialog(jsonObjectName, selectionType, pickerMode, currentSetValues, owner, this);
            return result;
        }

        /// <summary>
        /// Returns (null, true) when the name is not declared in the current function. For a
        /// declared name newClient is false, and the client comes from the execution manager's
        /// instance for this task if it has one, else is built from the declared JSON text.
        /// </summary>
        public (IJsonClient jsonClient, bool newClient) GetJsonClient(string name)
        {
            IJsonClient client = null;
            bool newClient = true;
            var jsonObjectNames = m_SelectedTask.CurrentFunction.GetDeclaredJsonObjectNames();
            if (jsonObjectNames.Contains(name))
            {
                newClient = false;
                client = App.Instance.ExecutionManager.GetJsonClient(m_SelectedTask, name);
                if (client == null)
                {
                    // Any exception while building the client from the declared JSON is caught and
                    // ignored, so a caller can receive a null client with newClient false and has
                    // to handle that pair.
                    try
                    {
                        client = new JsonClient(m_SelectedTask.CurrentFunction.GetDeclaredJsonString(name)) { ObjectName = name };
                    }
                    catch { }
                }
            }
            return (client, newClient);
        }

        public void RegisterTypeDefinition(string TypeName, string DefinitionText)
        {
            // Stores into the current function's CachedTypes, not into
            // m_SelectedTask.DefinedTypes, which DoesTypeDefinitionExist and GetTypeDefinition
            // read.
            m_SelectedTask.CurrentFunction.CachedTypes.Add(TypeName, DefinitionText);
        }

        public bool DoesTypeDefinitionExist(string Name)
        {
            return m_SelectedTask.DefinedTypes.ContainsKey(Name);
        }

        public string GetTypeDefinition(string TypeName)
        {
            // Reads DefinedTypes by indexer with no existence check; callers can test the name
            // with DoesTypeDefinitionExist first.
            return m_SelectedTask.DefinedTypes[TypeName].DefinitionText;
        }

        public string GetTypeDefinitionNames()
        {
            // Both fills and reads DefinedTypes: every CreateType step in every function is
            // scanned, new type names are registered, and then all keys are returned, including
            // entries added earlier by other means.
            var stepsWithCreateTypes = m_SelectedTask.Functions.Where(x => x.Steps.Any(y => y.StepType == StepType.CreateType));
            foreach (FunctionViewModel function in stepsWithCreateTypes)
            {
                var createTypeSteps = function.Steps.Where(x => x.StepType == StepType.CreateType);
                foreach (StepModelBase step in createTypeSteps)
                {
                    // For markup containing CUSTOMTYPENAME="Person" followed by more attributes,
                    // element 1 of this split starts with Person" and the quote split below yields
                    // "Person".
                    var type = step.AmlMarkup.Split(
                        new[] { "CUSTOMTYPENAME=\"" },
                        StringSplitOptions.RemoveEmptyEntries);
                    // Steps whose markup lacks the CUSTOMTYPENAME attribute give a single element
                    // and are skipped.
                    if (type.Length > 1)
                    {
                        string typeName = type[1].Split('\"')[0];
                        // Blank names are skipped and the first definition wins; a later step
                        // declaring an already known name is ignored, so the stored step and
                        // function stay those of the earlier one.
                        if (!string.IsNullOrWhiteSpace(typeName) && !m_SelectedTask.DefinedTypes.ContainsKey(typeName))
                        {
                            m_SelectedTask.DefinedTypes.Add(
                                typeName,
                                new TypeDefinitionConstruct(typeName, step.AmlMarkup, function, step));
                        }
                    }
                }
            }
            string definitions = string.Join(Environment.NewLine, m_SelectedTask.DefinedTypes.Keys);
            return definitions;
        }

        public void UnregisterTypeDefinition(string TypeName)
        {
            // Removes only from DefinedTypes; the next GetTypeDefinitionNames call re-adds the
            // name if a CreateType step still declares it.
            m_SelectedTask.DefinedTypes.Remove(TypeName);
        }

        public string LaunchExpressionBuilder(string incomingText)
        {
            // The second argument is passed as false, and whatever text the dialog returns is
            // handed back to the caller.
            string result = CustomDialogHelper.LaunchExpressionBuilder(incomingText, false);
            return result;
        }

        public bool RegisterSessionName(string ActionName, string SessionName)
        {
            MessageBoxHelper.ShowMessageBox("Not Implemented - RegisterSessionName");
            return true;
        }

        public bool UnregisterSessionName(string ActionName, string SessionName)
        {
            MessageBoxHelper.ShowMessageBox("Not Implemented - UnregisterSessionName");
            return true;
        }

        #endregion

        #region IActionUIEBCallback

        /// <summary>
        /// Declared as a plain EventHandler, so handlers receive the DataMergeEventArgs from
        /// RaiseDataMergeNeeded typed as EventArgs and must cast it to read Data.
        /// </summary>
        public event EventHandler DataMergeNeeded;
        protected void RaiseDataMergeNeeded(DataMergeEventArgs e)
        {
            DataMergeNeeded?.Invoke(this, e);
        }

        public string GetExpressionBuilderXML()
        {
            // Each call parses a fresh copy of the template, the General suite using the AM
            // resource and any other suite the BPA one, so groups filled here never carry over
            // between calls.
            XDocument ebXML;
            if (App.Instance.AppSuite == AppSuite.General)
            {
                ebXML = XDocument.Parse(R.ExpressionBuilderAMXML);
            }
            else
            {
                ebXML = XDocument.Parse(R.ExpressionBuilderBPAXML);
            }

            // The groups are copied with ToList because the loop may call Remove on a group, and
            // removing from the live Elements sequence while enumerating it would cut the loop
            // short.
            List<XElement> expressionGroups = ebXML.Root.Elements("ExpressionGroup").ToList();
            foreach (XElement expressionGroup in expressionGroups)
            {
                if (expressionGroup.Attribute("ID") != null)
                {
                    string attributeValue = expressionGroup.Attribute("ID").Value;
                    // With a task selected, groups with a known ID are filled and any other ID is
                    // left as in the template. With no task nothing is filled, and only the
                    // InsertVariable and InsertArray groups are dropped.
                    if (m_SelectedTask != null)
                    {
                        if (attributeValue == "TaskFunctions")
                        {
                            ExpressionBuilderAddTaskFunctions(expressionGroup);
                        }
                        else if (attributeValue == "Constants")
                        {
                            ExpressionBuilderAddConstants(expressionGroup);
                        }
                        else if (attributeValue == "Datasets")
                        {
                            ExpressionBuilderAddDatasets(expressionGroup);
                        }
                        else if (attributeValue == "LocalVariables")
                        {
                            ExpressionBuilderAddVariables(expressionGroup);
                        }
                        else if (attributeValue == "TaskVariables")
                        {
                            ExpressionBuilderAddTaskVariables(expressionGroup);
                        }
                        else if (attributeValue == "Attachments")
                        {
                            ExpressionBuilderAddAttachments(expressionGroup);
                        }
                        else if (attributeValue == "JSONObjects")
                        {
                            ExpressionBuilderAddJSONObjects(expressionGroup);
                        }
                    }
                    else if (attributeValue == "InsertVariable" || attributeValue == "InsertArray")
                    {
                        expressionGroup.Remove();
                    }
                }
            }

            return ebXML.ToString();
        }

        public void ExecuteExpressionBuilderCommand(string command)
        {
            // The command text is handed straight to the current function's AddVariable; this
            // reads the SelectedTask property rather than the m_SelectedTask field.
            if (SelectedTask != null)
            {
                SelectedTask.CurrentFunction.AddVariable(command);
            }
        }

        public void MergeNewVariableAdditionInExpressionBuilder(ActivityStepModel addedStep)
        {
            if (addedStep != null)
            {
                // Finds the variable created by the added step by matching each item's Step to it;
                // a step that produced no variable skips the merge but still closes the backstage
                // below.
                IVariableModel variable = (IVariableModel) SelectedTask.CurrentFunction.VariableCollection.Items.FirstOrDefault(v => v.Step == addedStep);

                if (variable != null)
                {
                    // Parses a fresh template rather than calling GetExpressionBuilderXML, so the
                    // merge data holds the template plus this single name under LocalVariables,
                    // and listeners merge it into what they already show.
                    XDocument ebXML;
                    if (App.Instance.AppSuite == AppSuite.General)
                    {
                        ebXML = XDocument.Parse(R.ExpressionBuilderAMXML);
                    }
                    else
                    {
                        ebXML = XDocument.Parse(R.ExpressionBuilderBPAXML);
                    }

                    List<XElement> expressionGroups = ebXML.Root.Elements("ExpressionGroup").ToList();
                    foreach (XElement expressionGroup in expressionGroups)
                    {
                        if (expressionGroup.Attribute("ID") != null)
                        {
                            if (expressionGroup.Attribute("ID").Value == "LocalVariables")
                            {
                                expressionGroup.Add(new XElement("Expression", variable.Name));
                                // Only the first LocalVariables group receives the new name.
                                break;
                            }
                        }
                    }
                    RaiseDataMergeNeeded(new DataMergeEventArgs() { Data = ebXML.ToString() });
                }

                // Runs whenever addedStep is non-null, whether or not a matching variable was
                // found.
                if (IsBackStageShowing)
                {
                    IsBackStageShowing = false;
                }
            }
        }

        /// <summary>
        /// Text that parses as an int goes to the numeric LaunchHelp overload, so "42" calls
        /// LaunchHelp(42). Other text is parsed as a HelpTopics name, and null or empty text calls
        /// LaunchHelp(HelpTopics.None).
        /// </summary>
        public void LaunchHelp(string helpTopicString)
        {
            HelpTopics t = HelpTopics.None;

            int numericHelpTopics = 0;
            if (!string.IsNullOrEmpty(helpTopicString))
            {
                if (Int32.TryParse(helpTopicString, out numericHelpTopics))
                {
                    LaunchHelp(numericHelpTopics);
                    return;
                }

                // When no enum name matches, TryParse sets t to default(HelpTopics), replacing the
                // None it was initialised with.
                Enum.TryParse<HelpTopics>(helpTopicString, out t);
            }

            LaunchHelp(t);
        }

        public void EvaluateExpression(string arg, bool isSyntaxOnly)
        {
        }

        #endregion

        #region Expression Builder

        /// <summary>
        /// Uses the same Name(p1, p2) format as GetTaskFunctionNames but adds each signature as an
        /// Expression element.
        /// </summary>
        private void ExpressionBuilderAddTaskFunctions(XElement parent)
        {
            foreach (FunctionViewModel funcVM in m_SelectedTask.Functions)
            {
                parent.Add(
                    new XElement(
                        "Expression",
                        string.Format(
                            "{0}({1})",
                            funcVM.Name,
                            string.Join(", ", funcVM.Parameters.Items.Select(fpm => ((FunctionParameterViewModel)fpm).Name)))));
            }
        }

        /// <summary>
        /// Only VariableViewModel items of the current function are used, sorted by name. Datasets
        /// get the full dataset expansion, message box, JSON and CFModel variables are left out
        /// (JSON objects have their own group), and every other type gets its name plus child
        /// paths.
        /// </summary>
        private void ExpressionBuilderAddVariables(XElement parent)
        {
            if (m_SelectedTask.CurrentFunction != null)
            {
                IOrderedEnumerable<CollectionItemViewModelBase> variableCVMBs =
                    m_SelectedTask.CurrentFunction.VariableCollection.Items.Where(v => v is VariableViewModel).
                        OrderBy(v => ((IVariableModel)v).Name);
                foreach (IVariableModel variableModel in variableCVMBs)
                {
                    switch (variableModel.AMType)
                    {
                        case AMVariableType.Datasource:
                            {
                                var dataSetChildEntries = GetDatasetChildEntires(variableModel);
                                foreach (XElement entry in dataSetChildEntries)
                                {
                                    parent.Add(entry);
                                }
                                break;
                            }
                        case AMVariableType.MessageBox:
                        case AMVariableType.MessageBoxResult:
                        case AMVariableType.JsonObject:
                        case AMVariableType.CFModel:
                            break;
                        default:
                            {
                                var childEntries = GetChildEntires(variableModel);
                                foreach (XElement xElement in childEntries)
                                {
                                    parent.Add(xElement);
                                }
                                break;
                            }
                    }
                }
            }
        }

        private void ExpressionBuilderAddJSONObjects(XElement parent)
        {
            if (m_SelectedTask.CurrentFunction != null)
            {
                IOrderedEnumerable<CollectionItemViewModelBase> variableCVMBs =
                    m_SelectedTask.CurrentFunction.VariableCollection.Items.Where(v => v is VariableViewModel).OrderBy(v => ((IVariableModel)v).Name);
                foreach (IVariableModel variableModel in variableCVMBs)
                {
                    if (variableModel.AMType == AMVariableType.JsonObject)
                    {
                        var childEntries = GetChildEntires(variableModel);
                        foreach (XElement xElement in childEntries)
                        {
                            parent.Add(xElement);
                        }
                    }
                }

            }
        }


        /// <summary>
        /// Brackets each dot-separated segment after the first that contains a space; the first
        /// segment is left as is, so "Cust.First Name.Len" becomes "Cust.[First Name].Len".
        /// </summary>
        private string ExpressionBuilderVariableCorrected(string entry)
        {

            string[] vars = entry.Split('.');
            for (int i = 1; i < vars.Length; i++)
            {
                if (vars[i].Contains(' '))
                {
                    vars[i] = string.Format("[{0}]", vars[i]);
                }
            }
            entry = string.Join(".", vars);

            return entry;
        }

        /// <summary>
        /// Yields Name, then Name(row), then Name(row).column for each sorted column, then
        /// Name.column for the same list, where row is R.CommonRowNumber. When InspectEntireDataset
        /// is set, the dataset property names are added to that second list and everything is
        /// re-sorted together.
        /// </summary>
        private List<XElement> GetDatasetChildEntires(IVariableModel variableModel)
        {
            List<XElement> childElements = new List<XElement>();
            //The main node
            childElements.Add(new XElement("Expression", variableModel.Name));
            childElements.Add(new XElement("Expression", string.Format("{0}({1})", variableModel.Name, R.CommonRowNumber)));
            //Add columns
            string[] columnNames = GetDatasetColumns($"{variableModel.ScopeName}.{variableModel.Name}", true).ToArray();
            List<string> columns = new List<string>();
            if (columnNames.Length > 0)
            {
                columns.AddRange(ExpressionBuilderDatasetColumnnameCorrected(columnNames));
            }
            columns.Sort();
            foreach (string column in columns)
            {
                childElements.Add(new XElement("Expression", string.Format("{0}({1}).{2}", variableModel.Name, R.CommonRowNumber, column)));
            }
            //Add row methods
            if (Preferences.InspectEntireDataset)
            {
                columns.AddRange(ExecutionManager.GetDatasetPropertiesNames());
                columns.Sort();
            }
            foreach (string column in columns)
            {
                childElements.Add(new XElement("Expression", string.Format("{0}.{1}", variableModel.Name, column)));
            }

            return childElements;
        }

        /// <summary>
        /// Changes the passed array in place and returns it; a name containing a space, period,
        /// double quote or apostrophe is wrapped in brackets, so "Unit Price" becomes "[Unit
        /// Price]".
        /// </summary>
        private string[] ExpressionBuilderDatasetColumnnameCorrected(string[] columnNames)
        {
            for (int i = 0; i < columnNames.Length; i++)
            {
                if (columnNames[i].Contains(" ") || columnNames[i].Contains(".") || columnNames[i].Contains("\"") || columnNames[i].Contains("'"))
                {
                    columnNames[i] = string.Format("[{0}]", columnNames[i]);
                }
            }
            return columnNames;
        }

        /// <summary>
        /// Unlike ExpressionBuilderAddVariables there is no VariableViewModel filter, so every item
        /// is cast to IVariableModel. Only dataset variables produce entries, each as Name.column
        /// with no row index.
        /// </summary>
        private void ExpressionBuilderAddDatasets(XElement parent)
        {
            if (m_SelectedTask.CurrentFunction != null)
            {
                IOrderedEnumerable<CollectionItemViewModelBase> variableCVMBs =
                    m_SelectedTask.CurrentFunction.VariableCollection.Items.OrderBy(v => ((IVariableModel)v).Name);
                foreach (IVariableModel variableModel in variableCVMBs)
                {

                    if (variableModel.AMType == AMVariableType.Datasource)
                    {
                        List<string> columns = new List<string>();
                        if (Preferences.InspectEntireDataset)
                        {
                            columns.AddRange(ExecutionManager.GetDatasetPropertiesNames());
                        }
                        string[] columnNames = GetDatasetColumns($"{variableModel.ScopeName}.{variableModel.Name}", true).ToArray();
                        if (columnNames.Length > 0)
                        {
                            columns.AddRange(ExpressionBuilderDatasetColumnnameCorrected(columnNames));
                        }
                        // Property names were added before the columns, but this sort interleaves
                        // the two alphabetically.
                        columns.Sort();
                        foreach (string column in columns)
                        {
                            parent.Add(new XElement("Expression", string.Format("{0}.{1}", variableModel.Name, column)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the bracket-corrected name, then, when the variable has children and IsExpanded is
        /// false, recurses into the children sorted by name, giving a depth-first list with each
        /// parent before its descendants.
        /// </summary>
        private List<XElement> GetChildEntires(IVariableModel variableModel)
        {
            List<XElement> childElements = new List<XElement>();
            //The main node
            childElements.Add(new XElement("Expression", ExpressionBuilderVariableCorrected(variableModel.Name)));


            if (variableModel.Children.Count > 0 && !variableModel.IsExpanded)
            {
                IOrderedEnumerable<CollectionItemViewModelBase> childVariableCvmbs = variableModel.Children.OrderBy(v => ((IVariableModel)v).Name);
                foreach (IVariableModel childVariableModel in childVariableCvmbs)
                {
                    childElements.AddRange(GetChildEntires(childVariableModel));
                }
            }

            return childElements;
        }

        private void ExpressionBuilderAddTaskVariables(XElement parent)
        {
            // Task-level variables follow the same switch as local ones except that JsonObject is
            // not excluded here, so JSON task variables fall to the default branch and get name
            // and child entries.
            IOrderedEnumerable<CollectionItemViewModelBase> variableCVMBs =
                m_SelectedTask.TaskVariableCollection.Items.OrderBy(v => ((IVariableModel)v).Name);
            foreach (IVariableModel variableModel in variableCVMBs)
            {
                switch (variableModel.AMType)
                {
                    case AMVariableType.Datasource:
                        {
                            var dataSetChildEntries = GetDatasetChildEntires(variableModel);
                            foreach (XElement entry in dataSetChildEntries)
                            {
                                parent.Add(entry);
                            }
                            break;
                        }
                    case AMVariableType.MessageBox:
                    case AMVariableType.MessageBoxResult:
                    case AMVariableType.CFModel:
                        break;
                    default:
                        {
                            var childEntries = GetChildEntires(variableModel);
                            foreach (XElement xElement in childEntries)
                            {
                                parent.Add(xElement);
                            }
                            break;
                        }
                }
            }

            // In managed mode with a Gtc present, shared variable names are appended after the
            // sorted task variables, unsorted and without bracket correction.
            if (IsManagedMode)
            {
                
                if(App.Instance.Gtc!=null)
                    foreach (VariableConstruct var in App.Instance.Gtc.SharedVariables)
                    {
                        parent.Add(new XElement("Expression", var.Name));
                    }
            }
        }

        private void ExpressionBuilderAddAttachments(XElement parent)
        {
            // Attachment names are added sorted and as is, with no bracket correction.
            IOrderedEnumerable<CollectionItemViewModelBase> variableCVMBs =
                m_SelectedTask.AttachmentCollection.Items.OrderBy(v => ((AttachmentViewModel)v).Name);
            foreach (AttachmentViewModel attachmentModel in variableCVMBs)
            {
                parent.Add(new XElement("Expression", attachmentModel.Name));
            }
        }

        private void ExpressionBuilderAddConstants(XElement parent)
        {
            // OrderBy with the default string comparer sorts the constant names
            // culture-sensitively.
            IOrderedEnumerable<string> constantsCVMBs =
                SystemParameters.ConstantNames.OrderBy(s => s);
            foreach (string name in constantsCVMBs)
            {
                parent.Add(new XElement("Expression", name));
            }
        }

        #endregion

        public override void Dispose()
        {
            // The selected task reference is cleared before each task in m_Tasks is disposed, and
            // base cleanup runs last.
            m_SelectedTask = null;

            foreach (ViewModelBase vmb in m_Tasks)
            {
                ((ViewModelBase)vmb).Dispose();
            }

            base.Dispose();
        }

        public delegate void DataMergeNeededHandler(object sender, DataMergeEventArgs e);
    }
}
