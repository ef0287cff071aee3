// Stand-in for the data types of shared variables of the AutoMate.Constructs.v11 library; a
// shared variables file names them by these names (any letter case).

namespace AutoMate.Constructs.v11
{
    /// <summary>
    /// The data type of a shared variable.
    /// </summary>
    public enum GlobalDataType
    {
        Text = 0,
        Number,
        DateTime,
        Boolean
    }
}
