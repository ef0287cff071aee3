using AutoMate.Licensing;
using AutoMate.Plugins;
using System;
using System.Windows;

namespace AutoMate.TaskBuilder.Stubs
{
    /// <summary>
    /// IGuiContext with fixed answers. Crypto calls return their input unchanged and report nothing
    /// as encrypted, so all text passes through as plain text.
    /// </summary>
    public class ContextStub : IGuiContext
    {

        /// <summary>
        /// Gets the ApplicationDataPath value
        /// </summary>
        public string ApplicationDataPath
        {
            get
            { 
                // Fixed path, the same for every user and machine. Anything written under it lands
                // at the drive root.
                return "C:\\";
            }
        }

        /// <summary>
        /// Decrypts an encrypted string
        /// </summary>
        /// <param name="encrypted">The string to decrypt</param>
        /// <returns>Returns the decrypted string</returns>
        public string Decrypt(string encrypted)
        {
            // Identity: the output equals the input, and any passphrase is ignored.
            return encrypted;
        }

        /// <summary>
        /// Decrypts an encrypted string
        /// </summary>
        /// <param name="encrypted">The string to decrypt</param>
        /// <param name="passphrase">The passphrase for encryption</param>
        /// <returns>Returns the string decrypted</returns>
        public string Decrypt(string encrypted, string passphrase)
        {
            return encrypted;
        }

        /// <summary>
        /// Encrypts a decrypted string
        /// </summary>
        /// <param name="decrypted">The string to encrypt</param>
        /// <returns>Returns the Encrypted String</returns>
        public string Encrypt(string decrypted)
        {
            return decrypted;
        }

        /// <summary>
        /// Encrypts a decrypted string
        /// </summary>
        /// <param name="decrypted">The string to encrypt</param>
        /// <param name="passphrase">The passphrase for encryption</param>
        /// <returns>Returns the Encrypted String</returns>
        public string Encrypt(string decrypted, string passphrase)
        {
            return decrypted;
        }

        /// <summary>
        /// Common info for the activity.
        /// </summary>
        public ActivityInfo Info { get; set; }

        /// <summary>
        /// Gets a boolean that indicates if automated crypto functions are possible.
        /// </summary>
        public bool IsCryptoAvailable
        {
            // Always false, which matches the pass-through Encrypt and Decrypt.
            get { return false; }
        }

        /// <summary>
        /// Tells you whether the provided string is encrypted using current passphrase.
        /// </summary>
        /// <param name="str">The string to check</param>
        /// <param name="passphrase">The passphrase to use</param>
        /// <returns></returns>
        public bool IsEncrypted(string str, string passphrase)
        {
            // Always false, so callers treat every string as unencrypted.
            return false;
        }

        /// <summary>
        /// Tells you whether the provided string is encrypted using current passphrase.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool IsEncrypted(string str)
        {
            return false;
        }

        #region IGuiContext Members


        /// <summary>
        /// Shows a message and returns null, so callers get no edited script back.
        /// </summary>
        public string EditBasic(string initialScript)
        {
            MessageBox.Show("You are now editing BASIC!");
            return null;
        }


        public string GetManagedTaskId(string taskName)
        {
            // "Backup" gives "Backup_id". A null name gives "_id", because concatenating null adds
            // nothing.
            return  taskName + "_id";
        }
        #endregion

        /// <summary>
        /// Pass-through, like Encrypt.
        /// </summary>
        public string EncryptByMetaGuid(string decrypted)
        {
            return decrypted;
        }

        public string DecryptByMetaGuid(string encrypted)
        {
            return encrypted;
        }
    }
}
