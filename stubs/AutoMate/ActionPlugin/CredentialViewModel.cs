// Stand-in for the credential entry of the action plug-in host (AutoMate.ActionPlugin): one
// credential the user may pick in an activity's editor.

namespace AutoMate.ActionPlugin
{
    /// <summary>
    /// A credential offered to the activity editors.
    /// </summary>
    public class CredentialViewModel
    {
        /// <summary>
        /// The name the credential is chosen by.
        /// </summary>
        public string Name { get; set; }
    }
}
