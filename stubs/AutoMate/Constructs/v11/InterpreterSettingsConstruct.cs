// Stand-in for the runtime settings construct of the AutoMate.Constructs.v11 library: the
// settings the task runtime is started with (the managed task folder and the credentials a task
// may run as), read from their XML form.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace AutoMate.Constructs.v11
{
    /// <summary>
    /// Settings the task runtime is started with.
    /// </summary>
    public class InterpreterSettingsConstruct
    {
        /// <summary>
        /// Folder of the tasks managed by the task service.
        /// </summary>
        public string ManagedTaskFolder { get; set; }

        /// <summary>
        /// Credentials a task may run as.
        /// </summary>
        public InterpreterCredentialList Credentials { get; set; } = new InterpreterCredentialList();

        /// <summary>
        /// Reads the settings from XML whose root element is named InterpreterSettingsConstruct,
        /// replacing the current ones. Elements that are missing leave their setting empty.
        /// </summary>
        public void DeserializeFromXmlToThis(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(InterpreterSettingsConstruct));
            using (StringReader reader = new StringReader(xml))
            {
                InterpreterSettingsConstruct read = (InterpreterSettingsConstruct)serializer.Deserialize(reader);
                ManagedTaskFolder = read.ManagedTaskFolder;
                Credentials = read.Credentials ?? new InterpreterCredentialList();
            }
        }
    }

    /// <summary>
    /// The credentials a task may run as.
    /// </summary>
    public class InterpreterCredentialList : List<InterpreterCredential>
    {
        /// <summary>
        /// The credentials whose names are in the given list (separated by commas or semicolons,
        /// any letter case). No list keeps them all.
        /// </summary>
        public InterpreterCredentialList GetCredentialsArrayListForAllowedUsers(string allowedUsers)
        {
            InterpreterCredentialList allowed = new InterpreterCredentialList();
            if (string.IsNullOrWhiteSpace(allowedUsers))
            {
                allowed.AddRange(this);
                return allowed;
            }

            HashSet<string> names = new HashSet<string>(allowedUsers.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()), StringComparer.OrdinalIgnoreCase);
            allowed.AddRange(this.Where(c => c.Name != null && names.Contains(c.Name)));
            return allowed;
        }
    }

    /// <summary>
    /// A credential a task may run as.
    /// </summary>
    public class InterpreterCredential
    {
        /// <summary>
        /// Name the credential is chosen by.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Password of the credential's user account.
        /// </summary>
        public string Password { get; set; }
    }
}
