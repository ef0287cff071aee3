// Stand-in for the theme names of the shared controls library (ActiproSoftware.Windows.Themes.ThemeName).
namespace ActiproSoftware.Windows.Themes
{
    /// <summary>
    /// Names of the available themes.
    /// </summary>
    public enum ThemeName
    {
        /// <summary>
        /// The theme that follows the library's version styling.
        /// </summary>
        Versioned
    }
}
