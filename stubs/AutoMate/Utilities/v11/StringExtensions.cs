// Stand-in for the string extension methods of the AutoMate.Utilities.v11 library.

namespace AutoMate.Utilities.v11
{
    /// <summary>
    /// Extension methods on strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Tells whether the text is a valid variable name (see
        /// <see cref="StringManager.IsValidVariableName"/>).
        /// </summary>
        /// <param name="name">The name to check.</param>
        /// <param name="allowQualifiedName">Whether dotted names are allowed.</param>
        public static bool IsValidVariableName(this string name, bool allowQualifiedName)
        {
            return StringManager.IsValidVariableName(name, allowQualifiedName);
        }
    }
}
