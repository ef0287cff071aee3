// Stand-in for the variable value types of the AutoMate.VariableEngine library.

namespace AutoMate.VariableEngine
{
    /// <summary>
    /// The type of a runtime variable's value (for an array, the type of its cells).
    /// </summary>
    public enum AutoMateVariableType
    {
        Text = 0,
        Number,
        Boolean,
        DateTime,
        Dataset,
        Structure
    }
}
