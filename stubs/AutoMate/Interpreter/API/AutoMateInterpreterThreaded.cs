// Stand-in for the AutoMate.Interpreter.API task runtime. The real runtime performs every action of
// a task; this one is plain: it reads the task file with the task model (AutoMate.Tasks), walks
// the steps of the entry function in order on its own thread and raises the events the debugger
// listens to (task started, each step started and ended, paused at a breakpoint, on request or
// after one step, resumed, ended, output written). It keeps the variables that the task declares
// and that Create Variable, Create Array and Create Dataset steps declare, with their initial
// values, and answers expressions and variable look-ups from them. Every other action is passed
// over as done.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using AutoMate.Constructs.v11;
using AutoMate.Interpreter.EventArguments;
using AutoMate.Licensing;
using AutoMate.Tasks;
using AutoMate.Tasks.Serializers;
using AutoMate.VariableEngine;

namespace AutoMate.Interpreter.API
{
    /// <summary>
    /// Runs one task file on a thread of its own and reports the run through its events. Events
    /// are raised on the run's thread; no lock is held while they are raised, so handlers may call
    /// back into the runtime.
    /// </summary>
    public class AutoMateInterpreterThreaded
    {
        #region Private Fields

        private const string MainFunctionName = "Main";
        private static readonly string[] ScopePrefixes = { "_Task.", "_Local." };

        private readonly object m_Lock = new object();
        /// <summary>
        /// One-based step numbers with a breakpoint, by function name.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, RuntimeBreakpoint>> m_Breakpoints = new Dictionary<string, Dictionary<int, RuntimeBreakpoint>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The variables of the run by name, without scope.
        /// </summary>
        private readonly Dictionary<string, RuntimeVariable> m_Variables = new Dictionary<string, RuntimeVariable>(StringComparer.OrdinalIgnoreCase);
        private readonly List<RuntimeStackItem> m_Stack = new List<RuntimeStackItem>();
        private Task m_Task;
        private Uri m_TaskUri;
        private Thread m_Thread;
        private bool m_StopRequested;
        private bool m_PauseRequested;
        private bool m_StepRequested;
        private bool m_ResumeSignalled;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a runtime. The dispatcher is the host's (unused: events are raised on the run's
        /// thread); the flags say whether the run is debugged and whether it runs for the task
        /// service.
        /// </summary>
        public AutoMateInterpreterThreaded(IDispatcher dispatcher, bool isDebugging, bool isServiceRun)
        {
            State = TaskInterpreterState.Initialized;
            Result = TaskResult.Unknown;
        }

        #endregion

        #region Events

        /// <summary>A step wrote to the output log.</summary>
        public event EventHandler<WriteToOutputLogArgs> OnWriteToOutputLog;
        /// <summary>A step wrote to the debug output.</summary>
        public event EventHandler<WriteToDebugOutputArgs> OnWriteToDebugOutput;
        /// <summary>The progress of the current step changed.</summary>
        public event EventHandler<ProgressChangedArgs> OnProgressChanged;
        /// <summary>A step failed.</summary>
        public event EventHandler<StepErrorArgs> OnStepError;
        /// <summary>A step is about to run.</summary>
        public event EventHandler<StepStartedArgs> OnStepStarted;
        /// <summary>A step has run.</summary>
        public event EventHandler<StepEndedArgs> OnStepEnded;
        /// <summary>The run started.</summary>
        public event EventHandler<TaskStartedArgs> OnTaskStarted;
        /// <summary>The run ended.</summary>
        public event EventHandler<TaskEndedArgs> OnTaskEnded;
        /// <summary>The run paused.</summary>
        public event EventHandler<TaskPausedArgs> OnTaskPaused;
        /// <summary>The runtime went into another state (also when a paused run goes on).</summary>
        public event EventHandler<TaskStateChangedArgs> OnTaskStateChanged;
        /// <summary>A task went on after a sub-task; this runtime runs no sub-tasks.</summary>
        public event EventHandler<TaskResumedFromSubtaskArgs> OnTaskResumedFromSubtask;
        /// <summary>A function started.</summary>
        public event EventHandler<TaskFunctionStartedArgs> OnTaskFunctionStarted;
        /// <summary>A function ended.</summary>
        public event EventHandler<TaskFunctionEndedArgs> OnTaskFunctionEnded;
        /// <summary>A function went on after a call; this runtime makes no calls.</summary>
        public event EventHandler<TaskFunctionResumedArgs> OnTaskFunctionResumed;
        /// <summary>A dataset was declared.</summary>
        public event EventHandler<DatasetCreatedArgs> OnDatasetCreated;
        /// <summary>An array was declared.</summary>
        public event EventHandler<ArrayCreatedArgs> OnArrayCreated;
        /// <summary>A structure was declared; this runtime declares none.</summary>
        public event EventHandler<StructureCreatedArgs> OnStructureCreated;
        /// <summary>A variable was declared.</summary>
        public event EventHandler<VariableCreatedArgs> OnVariableCreated;

        #endregion

        #region Properties

        /// <summary>
        /// Where the runtime is in the life of the run.
        /// </summary>
        public TaskInterpreterState State { get; private set; }

        /// <summary>
        /// How the run ended; Unknown until it has.
        /// </summary>
        public TaskResult Result { get; private set; }

        /// <summary>
        /// True once the run is over.
        /// </summary>
        public bool HasCompleted
        {
            get { return State == TaskInterpreterState.Completed; }
        }

        /// <summary>
        /// The exception that broke off the run, if any.
        /// </summary>
        public Exception ProcessorException { get; private set; }

        /// <summary>
        /// The error a failed run ended with; null otherwise.
        /// </summary>
        public RuntimeErrorStack ErrorStack { get; private set; }

        /// <summary>
        /// The call stack of the run, innermost first.
        /// </summary>
        public List<RuntimeStackItem> TaskStack
        {
            get
            {
                lock (m_Lock)
                {
                    return new List<RuntimeStackItem>(m_Stack);
                }
            }
        }

        /// <summary>
        /// Name of the task, as the events report it.
        /// </summary>
        public string TaskName { get; set; }

        /// <summary>
        /// Function the run starts in; Main when not set.
        /// </summary>
        public string EntrypointFunctionName { get; set; }

        /// <summary>
        /// Settings the run is made with.
        /// </summary>
        public InterpreterSettingsConstruct TaskSettings { get; set; }

        /// <summary>
        /// Licence the run is made under.
        /// </summary>
        public LicenseKeyInfo License { get; set; }

        #endregion

        #region Loading

        /// <summary>
        /// Loads the task file to run.
        /// </summary>
        public void InitializeWithFile(string path)
        {
            InitializeWithFile(path, null);
        }

        /// <summary>
        /// Loads the task file to run, decrypting it with the password when it is encrypted.
        /// </summary>
        public void InitializeWithFile(string path, string password)
        {
            Uri uri = new Uri(path);
            using (ITaskReader reader = TaskSerializer.DefaultReader)
            {
                m_Task = reader.Read(uri, password);
            }

            m_TaskUri = uri;
            if (string.IsNullOrEmpty(TaskName))
            {
                TaskName = m_Task.Name;
            }

            State = TaskInterpreterState.Initialized;
            Result = TaskResult.Unknown;
        }

        #endregion

        #region Run Control

        /// <summary>
        /// Starts the loaded task, or lets a paused run go on to its next breakpoint.
        /// </summary>
        public void StartTask()
        {
            Run(false);
        }

        /// <summary>
        /// Starts the loaded task paused before its first step, or lets a paused run do one step
        /// and pause again.
        /// </summary>
        public void StepInto()
        {
            Run(true);
        }

        /// <summary>
        /// Pauses a running task before its next step.
        /// </summary>
        public void PauseTask()
        {
            lock (m_Lock)
            {
                if (State == TaskInterpreterState.Running || State == TaskInterpreterState.Starting)
                {
                    m_PauseRequested = true;
                }
            }
        }

        /// <summary>
        /// Stops the run before its next step; returns without waiting for it.
        /// </summary>
        public void StopTask()
        {
            lock (m_Lock)
            {
                m_StopRequested = true;
                m_ResumeSignalled = true;
                Monitor.PulseAll(m_Lock);
            }
        }

        /// <summary>
        /// Stops the run and lets go of the task.
        /// </summary>
        public void Shutdown()
        {
            StopTask();
        }

        /// <summary>
        /// Sets a breakpoint on a one-based step number of a function.
        /// </summary>
        public void SetBreakpoint(string functionName, int lineNumber, RuntimeBreakpoint breakpoint)
        {
            lock (m_Lock)
            {
                Dictionary<int, RuntimeBreakpoint> lines;
                if (!m_Breakpoints.TryGetValue(functionName, out lines))
                {
                    lines = new Dictionary<int, RuntimeBreakpoint>();
                    m_Breakpoints.Add(functionName, lines);
                }

                lines[lineNumber] = breakpoint;
            }
        }

        /// <summary>
        /// Removes every breakpoint of a function.
        /// </summary>
        public void RemoveAllBreakpoints(string functionName)
        {
            lock (m_Lock)
            {
                m_Breakpoints.Remove(functionName);
            }
        }

        private void Run(bool step)
        {
            lock (m_Lock)
            {
                if (State == TaskInterpreterState.Initialized && m_Task != null && m_Thread == null)
                {
                    m_StepRequested = step;
                    m_Thread = new Thread(RunTask) { IsBackground = true, Name = "Task runtime" };
                    m_Thread.Start();
                }
                else if (State == TaskInterpreterState.Paused || State == TaskInterpreterState.AtBreakpoint)
                {
                    m_StepRequested = step;
                    m_ResumeSignalled = true;
                    Monitor.PulseAll(m_Lock);
                }
            }
        }

        #endregion

        #region Evaluation

        /// <summary>
        /// The value of an expression: a variable (with or without its scope and % signs), an
        /// array cell such as list(0,1), a dataset property such as table.TotalRows, a quoted text
        /// or a number. Anything else throws.
        /// </summary>
        public string EvaluateExpression(string expression)
        {
            string text = (expression ?? string.Empty).Trim();
            if (text.Length > 1 && text.StartsWith("%") && text.EndsWith("%"))
            {
                text = text.Substring(1, text.Length - 2).Trim();
            }

            if (text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\""))
            {
                return text.Substring(1, text.Length - 2);
            }

            double number;
            if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
            {
                return text;
            }

            text = StripScope(text);
            lock (m_Lock)
            {
                RuntimeVariable variable;
                if (m_Variables.TryGetValue(text, out variable))
                {
                    return variable.Value;
                }

                int open = text.IndexOf('(');
                if (open > 0 && text.EndsWith(")") && m_Variables.TryGetValue(text.Substring(0, open), out variable) && variable.Properties is VariablePropertiesOfTypeArray)
                {
                    string cell = text.Substring(open + 1, text.Length - open - 2).Replace(" ", string.Empty);
                    string value;
                    return variable.Cells.TryGetValue(cell, out value) ? value : string.Empty;
                }

                int dot = text.LastIndexOf('.');
                if (dot > 0 && m_Variables.TryGetValue(text.Substring(0, dot), out variable) && variable.Table != null)
                {
                    string property = text.Substring(dot + 1);
                    switch (property.ToLowerInvariant())
                    {
                        case "totalrows":
                            return variable.Table.Rows.Count.ToString();
                        case "totalcolumns":
                            return variable.Table.Columns.Count.ToString();
                        case "columnnames":
                            return string.Join(",", variable.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                        case "currentrow":
                            return variable.Table.Rows.Count > 0 ? "1" : "0";
                    }
                }
            }

            throw new ArgumentException(string.Format("'{0}' cannot be evaluated.", expression));
        }

        /// <summary>
        /// A copy of the table of a dataset, or null when there is no dataset of that name.
        /// </summary>
        public DataTable EvaluateDataset(string datasetName)
        {
            lock (m_Lock)
            {
                RuntimeVariable variable;
                if (m_Variables.TryGetValue(StripScope(datasetName ?? string.Empty), out variable) && variable.Table != null)
                {
                    return variable.Table.Copy();
                }
            }

            return null;
        }

        /// <summary>
        /// What the runtime holds about a variable, with or without its scope; null when it holds
        /// no variable of that name.
        /// </summary>
        public VariableProperties GetVariablePropertiesForVariableName(string variableName)
        {
            lock (m_Lock)
            {
                RuntimeVariable variable;
                return m_Variables.TryGetValue(StripScope(variableName ?? string.Empty), out variable) ? variable.Properties : null;
            }
        }

        /// <summary>
        /// A session object (a connection an action opened) of a kind and name; this runtime opens
        /// no sessions, so there is none.
        /// </summary>
        public object GetSessionObject(string sessionType, string sessionName)
        {
            return null;
        }

        private static string StripScope(string name)
        {
            foreach (string prefix in ScopePrefixes)
            {
                if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return name.Substring(prefix.Length);
                }
            }

            return name;
        }

        #endregion

        #region The Run

        /// <summary>
        /// The run's thread: declares the task variables, then walks the entry function's steps
        /// (a block, then its children, as the editor lists them) and ends the run.
        /// </summary>
        private void RunTask()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            Function function = m_Task.Functions.FirstOrDefault(f => string.Equals(f.Name, EntrypointFunctionName ?? MainFunctionName, StringComparison.OrdinalIgnoreCase))
                ?? m_Task.Functions.FirstOrDefault();
            string functionName = function != null ? function.Name : EntrypointFunctionName ?? MainFunctionName;
            int lastStepIndex = 0;
            TaskResult result = TaskResult.Success;

            try
            {
                ChangeState(TaskInterpreterState.Starting, functionName, 0);
                Raise(OnTaskStarted, new TaskStartedArgs { FunctionName = functionName, TaskName = TaskName, TaskUri = m_TaskUri });

                foreach (Variable variable in m_Task.Variables)
                {
                    DeclareTaskVariable(variable);
                }

                ChangeState(TaskInterpreterState.Running, functionName, 0);
                Raise(OnTaskFunctionStarted, new TaskFunctionStartedArgs { FunctionName = functionName, TaskUri = m_TaskUri });

                List<IStep> steps = function != null ? Flatten(function).ToList() : new List<IStep>();
                for (int stepIndex = 0; stepIndex < steps.Count; stepIndex++)
                {
                    IStep step = steps[stepIndex];
                    if (step.IsDisabled || !(step is ExecutableStep))
                    {
                        continue;
                    }

                    lastStepIndex = stepIndex;
                    SetStackItem(functionName, stepIndex);
                    Raise(OnStepStarted, new StepStartedArgs { FunctionName = functionName, StepIndex = stepIndex, TaskUri = m_TaskUri });

                    if (!WaitIfPausing(functionName, stepIndex))
                    {
                        result = TaskResult.Stopped;
                        break;
                    }

                    Raise(OnProgressChanged, new ProgressChangedArgs { CurrentProgress = 0, TaskUri = m_TaskUri });
                    try
                    {
                        PerformStep((ExecutableStep)step, functionName, stepIndex);
                    }
                    catch (Exception e)
                    {
                        result = TaskResult.Failed;
                        ErrorStack = new RuntimeErrorStack { ErrorCode = 1, ErrorText = e.Message, StackItems = TaskStack };
                        Raise(OnStepError, new StepErrorArgs { ErrorMessage = e.Message, FunctionName = functionName, StepIndex = stepIndex, TaskName = TaskName, TaskUri = m_TaskUri });
                        break;
                    }

                    Raise(OnProgressChanged, new ProgressChangedArgs { CurrentProgress = 100, TaskUri = m_TaskUri });
                    Raise(OnStepEnded, new StepEndedArgs { FunctionName = functionName, StepIndex = stepIndex, TaskUri = m_TaskUri });
                }

                if (result == TaskResult.Success && IsStopRequested())
                {
                    result = TaskResult.Stopped;
                }

                Raise(OnTaskFunctionEnded, new TaskFunctionEndedArgs { FunctionName = functionName, TaskUri = m_TaskUri });
            }
            catch (Exception e)
            {
                ProcessorException = e;
                result = TaskResult.Aborted;
            }

            lock (m_Lock)
            {
                m_Stack.Clear();
                Result = result;
            }

            Raise(OnTaskEnded, new TaskEndedArgs { ExecutionTime = stopwatch.Elapsed, FunctionName = functionName, Result = result, StepIndex = lastStepIndex, TaskName = TaskName, TaskUri = m_TaskUri });
            ChangeState(TaskInterpreterState.Completed, functionName, lastStepIndex);
        }

        /// <summary>
        /// Pauses before the step when a stop, pause or step was asked for or the step has a
        /// breakpoint, and waits until the run is let go on. False when the run is to stop.
        /// </summary>
        private bool WaitIfPausing(string functionName, int stepIndex)
        {
            RuntimeBreakpoint breakpoint = null;
            TaskInterpreterState pausedState;
            lock (m_Lock)
            {
                if (m_StopRequested)
                {
                    return false;
                }

                Dictionary<int, RuntimeBreakpoint> lines;
                if (m_Breakpoints.TryGetValue(functionName, out lines))
                {
                    lines.TryGetValue(stepIndex + 1, out breakpoint);
                }

                if (breakpoint == null && !m_PauseRequested && !m_StepRequested)
                {
                    return true;
                }

                m_PauseRequested = false;
                m_StepRequested = false;
                m_ResumeSignalled = false;
                pausedState = breakpoint != null ? TaskInterpreterState.AtBreakpoint : TaskInterpreterState.Paused;
            }

            ChangeState(pausedState, functionName, stepIndex);
            Raise(OnTaskPaused, new TaskPausedArgs { Breakpoint = breakpoint, FunctionName = functionName, StepIndex = stepIndex, TaskName = TaskName, TaskUri = m_TaskUri });

            lock (m_Lock)
            {
                while (!m_ResumeSignalled)
                {
                    Monitor.Wait(m_Lock);
                }

                if (m_StopRequested)
                {
                    return false;
                }
            }

            ChangeState(TaskInterpreterState.Running, functionName, stepIndex);
            return true;
        }

        /// <summary>
        /// Declares what a Create Variable, Create Array or Create Dataset step declares; any other
        /// action is passed over as done, with a line in the debug output.
        /// </summary>
        private void PerformStep(ExecutableStep step, string functionName, int stepIndex)
        {
            XElement markup = ParseMarkup(step.Aml);
            string tag = markup != null ? markup.Name.LocalName.ToUpperInvariant() : string.Empty;
            bool isCreate = markup != null && string.Equals(GetAttribute(markup, "ACTIVITY") ?? "create", "create", StringComparison.OrdinalIgnoreCase);

            if (isCreate && tag == "AMVARIABLE" && !string.IsNullOrEmpty(GetAttribute(markup, "NAME")))
            {
                RuntimeVariable variable = Declare(new VariableProperties { Name = GetAttribute(markup, "NAME"), Scope = AutoMateVariableScopeType.Local, VariableType = AutoMateVariableType.Text });
                variable.Value = GetAttribute(markup, "VALUE") ?? string.Empty;
                Raise(OnVariableCreated, new VariableCreatedArgs { StepIndex = stepIndex, TaskUri = m_TaskUri, VariableProperties = variable.Properties });
                WriteOutput(functionName, stepIndex, string.Format("Variable '{0}' created with the value '{1}'.", variable.Properties.Name, variable.Value));
            }
            else if (isCreate && tag == "AMARRAY" && !string.IsNullOrEmpty(GetAttribute(markup, "NAME")))
            {
                int[] dims = ReportedDims(ParseInt(GetAttribute(markup, "ROWS")), ParseInt(GetAttribute(markup, "COLUMNS")), ParseInt(GetAttribute(markup, "DEPTH")));
                RuntimeVariable variable = Declare(new VariablePropertiesOfTypeArray { Name = GetAttribute(markup, "NAME"), Scope = AutoMateVariableScopeType.Local, VariableType = AutoMateVariableType.Text, Dims = dims });
                Raise(OnArrayCreated, new ArrayCreatedArgs { TaskUri = m_TaskUri, VariableProperties = variable.Properties });
                WriteOutput(functionName, stepIndex, string.Format("Array '{0}' created.", variable.Properties.Name));
            }
            else if (isCreate && tag == "AMDATASET" && !string.IsNullOrEmpty(GetAttribute(markup, "DATASET")))
            {
                List<string> columns = (GetAttribute(markup, "COLUMNS") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).Where(c => c.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                RuntimeVariable variable = DeclareDataset(GetAttribute(markup, "DATASET"), AutoMateVariableScopeType.Local, columns);
                Raise(OnDatasetCreated, new DatasetCreatedArgs { StepIndex = stepIndex, TaskUri = m_TaskUri, VariableProperties = variable.Properties });
                WriteOutput(functionName, stepIndex, string.Format("Dataset '{0}' created.", variable.Properties.Name));
            }
            else
            {
                string action = string.IsNullOrEmpty(tag) ? "step" : tag;
                Raise(OnWriteToDebugOutput, new WriteToDebugOutputArgs { FunctionName = functionName, StepIndex = stepIndex, TaskName = TaskName, Text = string.Format("{0} is not performed here; passed over as done.{1}", action, Environment.NewLine) });
            }
        }

        /// <summary>
        /// Declares a variable of the task (global scope): arrays and datasets with their shape,
        /// any other kind with its default value.
        /// </summary>
        private void DeclareTaskVariable(Variable taskVariable)
        {
            if (string.IsNullOrEmpty(taskVariable.Name))
            {
                return;
            }

            switch (taskVariable.Type)
            {
                case AMVariableType.Array:
                    RuntimeVariable array = Declare(new VariablePropertiesOfTypeArray { Name = taskVariable.Name, Scope = AutoMateVariableScopeType.Global, VariableType = AutoMateVariableType.Text, Dims = ReportedDims(taskVariable.XSize, taskVariable.YSize, taskVariable.ZSize) });
                    Raise(OnArrayCreated, new ArrayCreatedArgs { TaskUri = m_TaskUri, VariableProperties = array.Properties });
                    break;
                case AMVariableType.Dataset:
                    RuntimeVariable dataset = DeclareDataset(taskVariable.Name, AutoMateVariableScopeType.Global, new List<string>());
                    Raise(OnDatasetCreated, new DatasetCreatedArgs { StepIndex = -1, TaskUri = m_TaskUri, VariableProperties = dataset.Properties });
                    break;
                default:
                    AutoMateVariableType type = taskVariable.Type == AMVariableType.Number || taskVariable.Type == AMVariableType.Integer ? AutoMateVariableType.Number
                        : taskVariable.Type == AMVariableType.Boolean ? AutoMateVariableType.Boolean
                        : taskVariable.Type == AMVariableType.Date || taskVariable.Type == AMVariableType.DateTime ? AutoMateVariableType.DateTime
                        : AutoMateVariableType.Text;
                    RuntimeVariable variable = Declare(new VariableProperties { Name = taskVariable.Name, Scope = AutoMateVariableScopeType.Global, VariableType = type });
                    variable.Value = taskVariable.DefaultValue ?? string.Empty;
                    Raise(OnVariableCreated, new VariableCreatedArgs { StepIndex = -1, TaskUri = m_TaskUri, VariableProperties = variable.Properties });
                    break;
            }
        }

        private RuntimeVariable DeclareDataset(string name, AutoMateVariableScopeType scope, List<string> columns)
        {
            DataTable table = new DataTable(name);
            foreach (string column in columns)
            {
                table.Columns.Add(column, typeof(string));
            }

            RuntimeVariable variable = Declare(new VariablePropertiesOfTypeDataset { Name = name, Scope = scope, VariableType = AutoMateVariableType.Dataset, ColumnNames = columns, TotalRows = 0 });
            variable.Table = table;
            return variable;
        }

        /// <summary>
        /// Adds a variable, replacing one of the same name.
        /// </summary>
        private RuntimeVariable Declare(VariableProperties properties)
        {
            RuntimeVariable variable = new RuntimeVariable { Properties = properties, Value = string.Empty };
            lock (m_Lock)
            {
                m_Variables[properties.Name] = variable;
            }

            return variable;
        }

        private void WriteOutput(string functionName, int stepIndex, string text)
        {
            Raise(OnWriteToOutputLog, new WriteToOutputLogArgs { FunctionName = functionName, StepIndex = stepIndex, TaskName = TaskName, Text = text, Type = OutputLogEventType.Information });
        }

        private void ChangeState(TaskInterpreterState state, string functionName, int stepIndex)
        {
            lock (m_Lock)
            {
                State = state;
            }

            Raise(OnTaskStateChanged, new TaskStateChangedArgs { FunctionName = functionName, NewState = state, StepIndex = stepIndex, TaskName = TaskName, TaskUri = m_TaskUri });
        }

        private void SetStackItem(string functionName, int stepIndex)
        {
            lock (m_Lock)
            {
                m_Stack.Clear();
                m_Stack.Add(new RuntimeStackItem { TaskFile = m_TaskUri, TaskName = TaskName, TaskFunctionName = functionName, StepNumber = stepIndex + 1 });
            }
        }

        private bool IsStopRequested()
        {
            lock (m_Lock)
            {
                return m_StopRequested;
            }
        }

        private void Raise<T>(EventHandler<T> handler, T args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// The steps of a block in the order the editor lists them: each step, and after a block
        /// step the steps it holds.
        /// </summary>
        private static IEnumerable<IStep> Flatten(IStepBlock block)
        {
            foreach (IStep step in block.Steps)
            {
                yield return step;
                IStepBlock inner = step as IStepBlock;
                if (inner != null)
                {
                    foreach (IStep child in Flatten(inner))
                    {
                        yield return child;
                    }
                }
            }
        }

        private static XElement ParseMarkup(string aml)
        {
            try
            {
                return string.IsNullOrWhiteSpace(aml) ? null : XElement.Parse(aml);
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        private static string GetAttribute(XElement element, string name)
        {
            XAttribute attribute = element.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
            return attribute != null ? attribute.Value : null;
        }

        private static int ParseInt(string text)
        {
            int value;
            return int.TryParse(text, out value) && value > 0 ? value : 0;
        }

        /// <summary>
        /// The sizes of an array as the debugger reads them: the sizes in use in order (rows,
        /// columns, depth), each unused one as a leading zero, since the debugger drops leading
        /// zeros only and reads the first size left as the leftmost index (3 rows: 0,0,3).
        /// </summary>
        private static int[] ReportedDims(int rows, int columns, int depth)
        {
            return columns == 0 ? new[] { 0, 0, rows } : depth == 0 ? new[] { 0, rows, columns } : new[] { rows, columns, depth };
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// A variable as the run holds it: what is known about it and its value, its array cells
        /// by index text ("0,1") or its dataset table.
        /// </summary>
        private class RuntimeVariable
        {
            public VariableProperties Properties;
            public string Value;
            public DataTable Table;
            public readonly Dictionary<string, string> Cells = new Dictionary<string, string>();
        }

        #endregion
    }
}
