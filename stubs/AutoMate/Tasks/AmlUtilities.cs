// Stand-in for the task document model of the AutoMate.Tasks library: helpers for values in
// step markup (AML).
using System;

namespace AutoMate.Tasks
{
    /// <summary>
    /// Conversions between values and their text in step markup.
    /// </summary>
    public static class AmlUtilities
    {
        /// <summary>
        /// The markup text of a boolean: "True" or "False".
        /// </summary>
        public static string StringFromBoolean(bool value)
        {
            return value ? "True" : "False";
        }

        /// <summary>
        /// Reads a boolean from markup text ("true", "yes", "1" in any case); anything else, or
        /// no text, gives <paramref name="defaultValue"/>.
        /// </summary>
        public static bool BooleanFromString(string text, bool defaultValue)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return defaultValue;
            }
            text = text.Trim();
            if (string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "yes", StringComparison.OrdinalIgnoreCase) || text == "1")
            {
                return true;
            }
            if (string.Equals(text, "false", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "no", StringComparison.OrdinalIgnoreCase) || text == "0")
            {
                return false;
            }
            return defaultValue;
        }
    }
}
