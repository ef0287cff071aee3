// Stand-in for the variable scopes of the AutoMate.VariableEngine library.

namespace AutoMate.VariableEngine
{
    /// <summary>
    /// Where a runtime variable is visible.
    /// </summary>
    public enum AutoMateVariableScopeType
    {
        /// <summary>
        /// Visible in the function that declares it.
        /// </summary>
        Local = 0,

        /// <summary>
        /// Visible in the whole task.
        /// </summary>
        Global
    }
}
