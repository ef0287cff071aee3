// Stand-in for the kinds of shared variables of the AutoMate.Constructs.v11 library; a shared
// variables file names them by these names (any letter case).

namespace AutoMate.Constructs.v11
{
    /// <summary>
    /// The kind of a shared variable.
    /// </summary>
    public enum VariableType
    {
        Variable = 0,
        Array,
        Dataset
    }
}
