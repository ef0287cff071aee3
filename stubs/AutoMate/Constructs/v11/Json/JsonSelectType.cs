// Stand-in for the JSON selection kinds of the AutoMate.Constructs.v11.Json library.

namespace AutoMate.Constructs.v11.Json
{
    /// <summary>
    /// What the JSON picker lets the user select (and so what it hands back).
    /// </summary>
    public enum JsonSelectType
    {
        /// <summary>
        /// Any token of the JSON object.
        /// </summary>
        Any = 0
    }
}
