using System;
using System.Collections.Generic;
using System.Linq;
using AutoMate.ActionPlugin;
using AutoMate.Constructs.v11;

namespace AutoMate.TaskBuilder.Constructs
{
    /// <summary>
    /// The server-wide parameters the workspace offers to steps and the expression builder: the
    /// SQL connection strings (active and disabled), the constant names and the credentials, loaded
    /// from the task service's settings file by LoadServerParameters.
    /// </summary>
    public class SystemParametersConstruct
    {
        #region Private Fields
        private readonly Dictionary<string, string> m_ActiveSQLConnections = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> m_DisabledSQLConnections = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> m_ConstantNames = new List<string>();
        private readonly List<CredentialViewModel> m_CredentialList = new List<CredentialViewModel>();
        private readonly Dictionary<string, string> m_CredentialSecrets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region Public Properties
        /// <summary>
        /// The enabled SQL connection strings, keyed by name.
        /// </summary>
        public Dictionary<string, string> ActiveSQLConnections
        {
            get { return m_ActiveSQLConnections; }
        }

        /// <summary>
        /// The disabled SQL connection strings, keyed by name.
        /// </summary>
        public Dictionary<string, string> DisabledSQLConnections
        {
            get { return m_DisabledSQLConnections; }
        }

        /// <summary>
        /// The names of the server's constants.
        /// </summary>
        public List<string> ConstantNames
        {
            get { return m_ConstantNames; }
        }

        /// <summary>
        /// The credentials the current user may use.
        /// </summary>
        public List<CredentialViewModel> CredentialList
        {
            get { return m_CredentialList; }
        }

        /// <summary>
        /// The settings the parameters were last loaded from; null before the first load.
        /// </summary>
        public InterpreterSettingsConstruct Settings { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Takes the parameters from the task service's settings, replacing what was loaded before.
        /// </summary>
        public void LoadServerParameters(InterpreterSettingsConstruct settings)
        {
            Settings = settings;
            m_ActiveSQLConnections.Clear();
            m_DisabledSQLConnections.Clear();
            m_ConstantNames.Clear();
            m_CredentialList.Clear();
            m_CredentialSecrets.Clear();
            // The runtime settings carry the credentials; they name no connection strings or
            // constants, so those lists stay empty.
            foreach (InterpreterCredential credential in settings.Credentials.Where(c => !string.IsNullOrEmpty(c.Name)))
            {
                if (!m_CredentialSecrets.ContainsKey(credential.Name))
                {
                    m_CredentialList.Add(new CredentialViewModel { Name = credential.Name });
                }
                m_CredentialSecrets[credential.Name] = credential.Password ?? string.Empty;
            }
        }

        /// <summary>
        /// The names of the credentials, in the form AML steps refer to them; null while no server
        /// parameters are loaded, so that steps keep the credentials they name.
        /// </summary>
        public List<string> GetAMLCredentialNames()
        {
            if (Settings == null)
            {
                return null;
            }
            return m_CredentialSecrets.Keys.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// The secret of the named credential, or an empty string when there is no such credential.
        /// isEnterprise tells whether the program runs as the Enterprise suite; the secret is taken
        /// from the loaded parameters either way.
        /// </summary>
        public string GetCredentialSecret(string credentialName, bool isEnterprise)
        {
            string secret;
            if (credentialName != null && m_CredentialSecrets.TryGetValue(credentialName, out secret))
            {
                return secret;
            }
            return string.Empty;
        }
        #endregion
    }
}
