// Stand-in for the credential construct of the AutoMate.Constructs.v11 library: here only its
// sanitizer, which takes out of a step's markup every credential the user may not use.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AutoMate.Constructs.v11
{
    /// <summary>
    /// A credential known to the task runtime.
    /// </summary>
    public class CredentialConstruct
    {
        #region Member Variables
        /// <summary>
        /// Matches a credential attribute of a step's markup: an attribute whose name ends in
        /// CREDENTIAL or CREDENTIALNAME, such as CREDENTIAL="Admin" or RUNASCREDENTIAL="Admin".
        /// </summary>
        private static readonly Regex s_CredentialAttribute = new Regex(
            @"\s+(?<name>[A-Z_]*CREDENTIAL(NAME)?)\s*=\s*""(?<value>[^""]*)""",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        #endregion

        #region Methods
        /// <summary>
        /// Removes from the text every credential attribute that names a credential not in the
        /// allowed list (names match in any letter case). An empty list allows none; no list (null)
        /// allows all. A value holding an expression (%...%) is worked out at run time and is kept.
        /// </summary>
        /// <param name="text">The markup to clean; replaced by the cleaned markup.</param>
        /// <param name="allowedCredentialNames">The names of the credentials the user may use.</param>
        /// <returns>The number of credential attributes removed.</returns>
        public static int SanitizeText(ref string text, IEnumerable<string> allowedCredentialNames)
        {
            if (string.IsNullOrEmpty(text) || allowedCredentialNames == null)
            {
                return 0;
            }

            HashSet<string> allowed = new HashSet<string>(allowedCredentialNames.Where(n => n != null), StringComparer.OrdinalIgnoreCase);
            int removed = 0;
            text = s_CredentialAttribute.Replace(text, match =>
            {
                string name = match.Groups["value"].Value;
                if (name.Length == 0 || name.Contains("%") || allowed.Contains(name))
                {
                    return match.Value;
                }

                removed++;
                return string.Empty;
            });

            return removed;
        }
        #endregion
    }
}
