// Stand-in for the task file format of the AutoMate.Tasks library: the reader and writer of
// task files and where callers get them.
using System;
using System.Collections.Generic;

namespace AutoMate.Tasks.Serializers
{
    /// <summary>
    /// Reads task files and step markup. Dispose it when done (callers use it in a using block).
    /// </summary>
    public interface ITaskReader : IDisposable
    {
        /// <summary>
        /// Reads the task file at <paramref name="path"/>. An encrypted task comes back with
        /// <see cref="Task.AMLIsEncrypted"/> set and no content until <see cref="DecryptAML"/>.
        /// </summary>
        Task Read(string path);

        /// <summary>
        /// Reads the task file at <paramref name="uri"/> and decrypts it with
        /// <paramref name="password"/> when it is encrypted.
        /// </summary>
        Task Read(Uri uri, string password);

        /// <summary>
        /// Reads the task file at <paramref name="uri"/>; with <paramref name="validate"/>, every
        /// activity step's markup must be well-formed. An encrypted task comes back with
        /// <see cref="Task.AMLIsEncrypted"/> set and no content until <see cref="DecryptAML"/>.
        /// </summary>
        Task Read(Uri uri, IPluginCoordinator coordinator, bool validate);

        /// <summary>
        /// Reads step markup text (one element or XML comment per step) into steps; blocks hold
        /// their children.
        /// </summary>
        IEnumerable<IStep> Read(string amlText, IPluginCoordinator coordinator);

        /// <summary>
        /// Decrypts the content of a task read from an encrypted file into the task. Throws
        /// <see cref="TaskSerializerBadPasswordException"/> when the password is wrong.
        /// </summary>
        void DecryptAML(Task task, string password, IPluginCoordinator coordinator);
    }

    /// <summary>
    /// Writes task files. Dispose it when done (callers use it in a using block).
    /// </summary>
    public interface ITaskWriter : IDisposable
    {
        /// <summary>
        /// Makes this writer encrypt <paramref name="task"/> with <paramref name="password"/>
        /// when it writes it; only that password will read it back.
        /// </summary>
        void EncryptAML(Task task, string password);

        /// <summary>
        /// Writes the task to the file at <paramref name="uri"/> (replacing it). The task's own
        /// Uri is not changed.
        /// </summary>
        void WriteAs(Task task, Uri uri);

        /// <summary>
        /// The task file's text.
        /// </summary>
        string Serialize(Task task);
    }

    /// <summary>
    /// Gives the reader and writer of the task file format. Each call returns a new instance.
    /// </summary>
    public static class TaskSerializer
    {
        /// <summary>A new reader of task files.</summary>
        public static ITaskReader DefaultReader
        {
            get { return new XmlTaskReader(); }
        }

        /// <summary>A new writer of task files.</summary>
        public static ITaskWriter DefaultWriter
        {
            get { return new XmlTaskWriter(); }
        }
    }

    /// <summary>
    /// Thrown when an encrypted task is decrypted with a wrong password.
    /// </summary>
    public class TaskSerializerBadPasswordException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public TaskSerializerBadPasswordException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
