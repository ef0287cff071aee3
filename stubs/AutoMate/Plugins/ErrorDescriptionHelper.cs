// Stand-in for the action plug-in host: the part of a step's description that tells how the
// step handles an error, read from the error attributes of its parameter markup.
namespace AutoMate.Plugins
{
    /// <summary>
    /// Describes the error handling that a step's markup sets.
    /// </summary>
    public static class ErrorDescriptionHelper
    {
        /// <summary>
        /// The error handling of the step as text to add to its description: the AM_ONERROR
        /// attribute when the step sets one; when it does not, the default (stop the task) if
        /// always is true, else nothing.
        /// </summary>
        public static string GetDescriptionFromActionTemplateAttributes(AmlParam aml, bool always)
        {
            string onError = aml == null ? null : aml.GetString("AM_ONERROR");
            if (string.IsNullOrEmpty(onError))
            {
                return always ? " (on error: stop the task)" : string.Empty;
            }
            return " (on error: " + onError + ")";
        }
    }
}
