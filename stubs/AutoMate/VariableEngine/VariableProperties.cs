// Stand-in for the AutoMate.VariableEngine library: what the task runtime tells the debugger
// about a variable it holds (name, scope, kind, and the shape of arrays, datasets and
// structures).
using System.Collections.Generic;

namespace AutoMate.VariableEngine
{
    /// <summary>
    /// Where a variable is visible.
    /// </summary>
    public enum AutoMateVariableScopeType
    {
        /// <summary>In the whole task.</summary>
        Global,

        /// <summary>In the function that declared it.</summary>
        Local
    }

    /// <summary>
    /// The kind of value a variable holds.
    /// </summary>
    public enum AutoMateVariableType
    {
        /// <summary>Text.</summary>
        Text,

        /// <summary>A number.</summary>
        Number,

        /// <summary>True or false.</summary>
        Boolean,

        /// <summary>A date and time.</summary>
        DateTime,

        /// <summary>A dataset.</summary>
        Dataset,

        /// <summary>A structure.</summary>
        Structure
    }

    /// <summary>
    /// A variable as the runtime holds it.
    /// </summary>
    public class VariableProperties
    {
        /// <summary>
        /// Name of the variable, without its scope.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Where the variable is visible.
        /// </summary>
        public AutoMateVariableScopeType Scope { get; set; }

        /// <summary>
        /// Kind of value it holds; for an array, the kind of its cells.
        /// </summary>
        public AutoMateVariableType VariableType { get; set; }
    }

    /// <summary>
    /// An array: its size in each dimension.
    /// </summary>
    public class VariablePropertiesOfTypeArray : VariableProperties
    {
        /// <summary>
        /// Size of each dimension; an unused dimension is 0.
        /// </summary>
        public int[] Dims { get; set; } = new int[0];
    }

    /// <summary>
    /// A dataset: its columns and number of rows.
    /// </summary>
    public class VariablePropertiesOfTypeDataset : VariableProperties
    {
        /// <summary>
        /// Names of the columns.
        /// </summary>
        public List<string> ColumnNames { get; set; } = new List<string>();

        /// <summary>
        /// Number of rows.
        /// </summary>
        public int TotalRows { get; set; }
    }

    /// <summary>
    /// A structure: its field names.
    /// </summary>
    public class VariablePropertiesOfTypeStructure : VariableProperties
    {
        /// <summary>
        /// Names of the fields.
        /// </summary>
        public List<string> FieldNames { get; set; } = new List<string>();
    }
}
