// Stand-in for the runtime variable descriptions of the AutoMate.VariableEngine library: what the
// task runtime reports about a variable (name, scope, type, and the shape of arrays, datasets and
// structures).

using System.Collections.Generic;

namespace AutoMate.VariableEngine
{
    /// <summary>
    /// Describes a runtime variable.
    /// </summary>
    public class VariableProperties
    {
        /// <summary>
        /// Gets or sets the variable's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets where the variable is visible.
        /// </summary>
        public AutoMateVariableScopeType Scope { get; set; }

        /// <summary>
        /// Gets or sets the type of the variable's value (of its cells, for an array).
        /// </summary>
        public AutoMateVariableType VariableType { get; set; }
    }

    /// <summary>
    /// Describes a runtime array.
    /// </summary>
    public class VariablePropertiesOfTypeArray : VariableProperties
    {
        /// <summary>
        /// Gets or sets the size of each dimension, first dimension first, after a leading 0 for
        /// each unused one.
        /// </summary>
        public IList<int> Dims { get; set; } = new List<int>();
    }

    /// <summary>
    /// Describes a runtime dataset.
    /// </summary>
    public class VariablePropertiesOfTypeDataset : VariableProperties
    {
        /// <summary>
        /// Gets or sets the names of the dataset's columns.
        /// </summary>
        public List<string> ColumnNames { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the number of rows.
        /// </summary>
        public int TotalRows { get; set; }
    }

    /// <summary>
    /// Describes a runtime structure.
    /// </summary>
    public class VariablePropertiesOfTypeStructure : VariableProperties
    {
        /// <summary>
        /// Gets or sets the names of the structure's fields.
        /// </summary>
        public List<string> FieldNames { get; set; } = new List<string>();
    }
}
