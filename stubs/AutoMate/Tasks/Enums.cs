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
    /// Several names are spellings that different parts of the program use for one kind.
    /// </summary>
    public enum AMVariableType
    {
        NONE, None, Undefined, Unassigned, Assigned, Normal, VARIABLE, Variant, Text, String, string_type, input,
        Number, Integer, Boolean, Date, DateTime, Error,
        ARRAY, Array, ArrayCell, ArrayStructure,
        DATASET, DataSet, Dataset, DatasetCell, DatasetColumn, DatasetRow, Datasource, Table, TableColumn, CsvFile, Delimited,
        STRUCT, STRUCTARRAY, Structure, StructureMember, NestedStructure, CloneStructure,
        JSON, JsonObject, CFModel, ClipboardContent, MessageBox, MessageBoxResult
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
