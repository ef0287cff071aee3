// Stand-in for the transport helper of the AutoMate.Constructs.v11 library: it readies the runtime
// settings before they are handed to the task runtime.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AutoMate.Constructs.v11
{
    /// <summary>
    /// Readies constructs for handing to the task runtime.
    /// </summary>
    public static class TransportHelper
    {
        #region Methods
        /// <summary>
        /// Readies the runtime settings: credentials without a name are dropped, a credential named
        /// twice (in any letter case) keeps its first entry, and for a runtime on this machine the
        /// managed task folder becomes a full path.
        /// </summary>
        /// <param name="settings">The settings to ready; null is ignored.</param>
        /// <param name="isLocalRuntime">Whether the runtime runs on this machine.</param>
        public static void SecureAgentPropertiesContructForRuntime(InterpreterSettingsConstruct settings, bool isLocalRuntime)
        {
            if (settings == null)
            {
                return;
            }

            if (settings.Credentials != null)
            {
                HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                List<InterpreterCredential> kept = settings.Credentials
                    .Where(c => c != null && !string.IsNullOrWhiteSpace(c.Name) && seen.Add(c.Name.Trim()))
                    .ToList();
                settings.Credentials.Clear();
                settings.Credentials.AddRange(kept);
            }

            if (isLocalRuntime && !string.IsNullOrWhiteSpace(settings.ManagedTaskFolder))
            {
                settings.ManagedTaskFolder = Path.GetFullPath(settings.ManagedTaskFolder);
            }
        }
        #endregion
    }
}
