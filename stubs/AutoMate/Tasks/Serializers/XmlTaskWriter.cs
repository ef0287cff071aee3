// Stand-in for the task file format of the AutoMate.Tasks library: writes task files, encrypted
// when a password was given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace AutoMate.Tasks.Serializers
{
    /// <summary>
    /// Writes the XML task file (see <see cref="TaskXmlFormat"/>). A task given to
    /// <see cref="EncryptAML"/> is written with its content encrypted; a task read encrypted and
    /// never decrypted keeps its encrypted content.
    /// </summary>
    internal class XmlTaskWriter : ITaskWriter
    {
        #region Fields

        private readonly Dictionary<Task, string> m_Passwords = new Dictionary<Task, string>();

        #endregion

        #region ITaskWriter

        /// <inheritdoc/>
        public void EncryptAML(Task task, string password)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }
            m_Passwords[task] = password;
        }

        /// <inheritdoc/>
        public void WriteAs(Task task, Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            string path = uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString;
            string directory = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Written to a temporary file first, so a failed write leaves the old file whole.
            string temporaryPath = path + ".tmp";
            File.WriteAllText(temporaryPath, Serialize(task), new UTF8Encoding(false));
            File.Move(temporaryPath, path, true);
        }

        /// <inheritdoc/>
        public string Serialize(Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }
            XElement root = TaskXmlFormat.WriteHeader(task);
            string password;
            if (m_Passwords.TryGetValue(task, out password))
            {
                string content = TaskXmlFormat.WriteContent(task).ToString(SaveOptions.DisableFormatting);
                root.Add(new XElement("ENCRYPTED", TaskXmlFormat.Encrypt(content, password)));
            }
            else if (task.EncryptedContent != null)
            {
                root.Add(new XElement("ENCRYPTED", task.EncryptedContent));
            }
            else
            {
                root.Add(TaskXmlFormat.WriteContent(task));
            }

            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        #endregion

        #region IDisposable

        /// <inheritdoc/>
        public void Dispose()
        {
            m_Passwords.Clear();
        }

        #endregion
    }
}
