// Stand-in for the variable construct of the AutoMate.Constructs.v11 library: a variable shared
// with a task (its name, data type, kind, values and description).

namespace AutoMate.Constructs.v11
{
    /// <summary>
    /// A variable handed to a task from outside (a shared variable).
    /// </summary>
    public class VariableConstruct : ObjectConstruct
    {
        /// <summary>
        /// Gets or sets the data type of the variable.
        /// </summary>
        public GlobalDataType DataType { get; set; }

        /// <summary>
        /// Gets or sets the kind of the variable.
        /// </summary>
        public VariableType VariableType { get; set; }

        /// <summary>
        /// Gets or sets the initial value (the name keeps the library's spelling).
        /// </summary>
        public string InitalValue { get; set; }

        /// <summary>
        /// Gets or sets the current value.
        /// </summary>
        public string CurrentValue { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }
    }
}
