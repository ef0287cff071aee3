// Stand-in for the task document model of the AutoMate.Tasks library: the enumerations that a
// task, its variables and the output log use.
namespace AutoMate.Tasks
{
    /// <summary>
    /// Who can see a function or a variable: the task only, or callers of the task as well.
    /// </summary>
    public enum AccessLevel
    {
        /// <summary>Visible inside the task only.</summary>
        Private,

        /// <summary>Visible to callers of the task too.</summary>
        Public
    }

    /// <summary>
    /// The kind of a task variable, function parameter, return value or watched runtime value.
    /// Several names are spellings that different parts of the program use for one kind: the
    /// last line gives each such spelling the value of the kind's other name (e.g. the step
    /// panel sets VARIABLE where the variable view model reads Assigned). A plain variable is one
    /// kind whether a step declares it (Assigned), the task holds it (Text) or the debugger looks
    /// it up (Variant), so those share a value too (its name reads as Text).
    /// </summary>
    public enum AMVariableType
    {
        NONE, None, Undefined, Unassigned, Assigned, Variant = Assigned, Text = Assigned, Normal, String, string_type, input,
        Number, Integer, Boolean, Date, DateTime, Error,
        Array, ArrayCell, ArrayStructure,
        Dataset, DatasetCell, DatasetColumn, DatasetRow, Datasource, Table, TableColumn, CsvFile, Delimited,
        STRUCTARRAY, Structure, StructureMember, NestedStructure, CloneStructure,
        JsonObject, CFModel, ClipboardContent, MessageBox, MessageBoxResult,
        VARIABLE = Assigned, ARRAY = Array, DATASET = Dataset, DataSet = Dataset, STRUCT = Structure, JSON = JsonObject
    }

    /// <summary>
    /// Whether a text variable holds text or a number.
    /// </summary>
    public enum VariableTextType
    {
        /// <summary>Plain text.</summary>
        Text,

        /// <summary>A number held as text.</summary>
        Number
    }

    /// <summary>
    /// The kind of an entry in the output log of a task run.
    /// </summary>
    public enum OutputLogEventType
    {
        Information, Success, Warning, Error, Failure, Debug, Detail, Status, Search
    }
}
