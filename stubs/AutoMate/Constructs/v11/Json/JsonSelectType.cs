// Stand-in for the JSON selection kinds of the AutoMate.Constructs.v11.Json library.

namespace AutoMate.Constructs.v11.Json
{
    /// <summary>
    /// What the JSON picker lets the user select (and so what it hands back). The program only
    /// passes a kind on, so none is named here.
    /// </summary>
    public enum JsonSelectType
    {
    }
}
