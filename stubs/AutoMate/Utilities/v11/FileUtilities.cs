// Stand-in for the file helpers of the AutoMate.Utilities.v11 library: reading, writing and
// deleting files. A file that another process briefly holds open is tried again a few times.

using System;
using System.IO;
using System.Text;
using System.Threading;

namespace AutoMate.Utilities.v11
{
    /// <summary>
    /// Reads, writes and deletes files.
    /// </summary>
    public static class FileUtilities
    {
        #region Constants
        /// <summary>
        /// How many times a file operation that meets a sharing violation is tried.
        /// </summary>
        private const int c_Attempts = 3;

        /// <summary>
        /// The pause between two attempts, in milliseconds.
        /// </summary>
        private const int c_RetryDelay = 100;
        #endregion

        #region Reading
        /// <summary>
        /// Reads all lines of a text file.
        /// </summary>
        /// <param name="path">The file path.</param>
        public static string[] ReadAllLines(string path)
        {
            return Retry(() => File.ReadAllLines(path));
        }

        /// <summary>
        /// Reads all text of a file, detecting its encoding.
        /// </summary>
        /// <param name="path">The file path.</param>
        public static string ReadAllText(string path)
        {
            return Retry(() => File.ReadAllText(path));
        }

        /// <summary>
        /// Reads all text of a file in the given encoding.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="encoding">The encoding of the file.</param>
        public static string ReadAllText(string path, Encoding encoding)
        {
            return Retry(() => File.ReadAllText(path, encoding));
        }

        /// <summary>
        /// Reads all bytes of a file.
        /// </summary>
        /// <param name="path">The file path.</param>
        public static byte[] ReadAllBytes(string path)
        {
            return Retry(() => File.ReadAllBytes(path));
        }

        /// <summary>
        /// Opens a file for reading; other processes may still read it.
        /// </summary>
        /// <param name="path">The file path.</param>
        public static FileStream OpenRead(string path)
        {
            return Retry(() => new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read));
        }
        #endregion

        #region Writing
        /// <summary>
        /// Writes the bytes to a file, replacing it when it exists.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="bytes">The content.</param>
        public static void WriteAllBytes(string path, byte[] bytes)
        {
            Retry(() =>
            {
                File.WriteAllBytes(path, bytes);
                return true;
            });
        }

        /// <summary>
        /// Deletes a file; a missing file is not an error.
        /// </summary>
        /// <param name="path">The file path.</param>
        public static void Delete(string path)
        {
            Retry(() =>
            {
                File.Delete(path);
                return true;
            });
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Runs a file operation, trying again after a short pause when the file is in use. Other
        /// errors (a missing file, no access) are thrown at once.
        /// </summary>
        private static T Retry<T>(Func<T> operation)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return operation();
                }
                catch (IOException ex) when (attempt < c_Attempts && !(ex is FileNotFoundException) && !(ex is DirectoryNotFoundException))
                {
                    Thread.Sleep(c_RetryDelay);
                }
            }
        }
        #endregion
    }
}
