// Stand-in for the theme manager of the shared controls library
// (ActiproSoftware.Windows.Themes.ThemeManager): it records the theme the application chooses and
// whether native (system) themes apply; the plain WPF controls of these stand-ins use the system
// theme in any case.

namespace ActiproSoftware.Windows.Themes
{
    /// <summary>
    /// The application's current theme.
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>
        /// Gets or sets whether controls follow the operating system's theme.
        /// </summary>
        public static bool AreNativeThemesEnabled { get; set; }

        /// <summary>
        /// Gets or sets the name of the current theme (a <see cref="ThemeName"/> value's name).
        /// </summary>
        public static string CurrentTheme { get; set; } = ThemeName.Versioned.ToString();
    }
}
