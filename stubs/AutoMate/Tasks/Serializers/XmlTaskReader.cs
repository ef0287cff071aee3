// Stand-in for the task file format of the AutoMate.Tasks library: reads task files and step
// markup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace AutoMate.Tasks.Serializers
{
    /// <summary>
    /// Reads the XML task file that <see cref="XmlTaskWriter"/> writes (see
    /// <see cref="TaskXmlFormat"/>).
    /// </summary>
    internal class XmlTaskReader : ITaskReader
    {
        #region ITaskReader

        /// <inheritdoc/>
        public Task Read(string path)
        {
            return Read(new Uri(Path.GetFullPath(path)), null, false);
        }

        /// <inheritdoc/>
        public Task Read(Uri uri, string password)
        {
            Task task = Read(uri, null, false);
            if (task.AMLIsEncrypted)
            {
                DecryptAML(task, password, null);
            }
            return task;
        }

        /// <inheritdoc/>
        public Task Read(Uri uri, IPluginCoordinator coordinator, bool validate)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            string path = uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString;
            XDocument document;
            using (FileStream stream = File.OpenRead(path))
            {
                document = XDocument.Load(stream, LoadOptions.PreserveWhitespace);
            }

            Task task = new Task { Uri = uri };
            TaskXmlFormat.ReadHeader(document.Root, task);
            XElement encrypted = document.Root.Element("ENCRYPTED");
            if (encrypted != null)
            {
                task.AMLIsEncrypted = true;
                task.EncryptedContent = encrypted.Value.Trim();
            }
            else
            {
                XElement content = document.Root.Element("CONTENT");
                if (content != null)
                {
                    TaskXmlFormat.ReadContent(content, task, validate);
                }
            }
            return task;
        }

        /// <inheritdoc/>
        public IEnumerable<IStep> Read(string amlText, IPluginCoordinator coordinator)
        {
            return AmlScanner.ParseSteps(amlText);
        }

        /// <inheritdoc/>
        public void DecryptAML(Task task, string password, IPluginCoordinator coordinator)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }
            if (task.EncryptedContent == null)
            {
                return;
            }
            string contentXml = TaskXmlFormat.Decrypt(task.EncryptedContent, password);
            TaskXmlFormat.ReadContent(XElement.Parse(contentXml, LoadOptions.PreserveWhitespace), task, false);
            task.EncryptedContent = null;
        }

        #endregion

        #region IDisposable

        /// <inheritdoc/>
        public void Dispose()
        {
        }

        #endregion
    }
}
