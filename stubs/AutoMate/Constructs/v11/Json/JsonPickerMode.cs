// Stand-in for the JSON picker modes of the AutoMate.Constructs.v11.Json library.

namespace AutoMate.Constructs.v11.Json
{
    /// <summary>
    /// How the JSON picker opens.
    /// </summary>
    public enum JsonPickerMode
    {
        /// <summary>
        /// The getter/setter mode, which loads the values already set.
        /// </summary>
        Basic = 0
    }
}
