// Stand-in for the editor context of the action plug-in host (AutoMate.Plugins): what an
// activity's editor and data binder may ask of the program that hosts them (crypto, paths,
// script editing, managed task ids). The task builder implements it in Stubs/ContextStub.cs.

namespace AutoMate.Plugins
{
    /// <summary>
    /// The services a host program gives to an activity's editor and binder.
    /// </summary>
    public interface IGuiContext
    {
        /// <summary>
        /// The folder where the host keeps its application data.
        /// </summary>
        string ApplicationDataPath { get; }

        /// <summary>
        /// The activity being edited.
        /// </summary>
        ActivityInfo Info { get; set; }

        /// <summary>
        /// True when the host can encrypt and decrypt parameters.
        /// </summary>
        bool IsCryptoAvailable { get; }

        /// <summary>
        /// Decrypts a parameter with the host's passphrase.
        /// </summary>
        string Decrypt(string encrypted);

        /// <summary>
        /// Decrypts a parameter with the given passphrase.
        /// </summary>
        string Decrypt(string encrypted, string passphrase);

        /// <summary>
        /// Encrypts a parameter with the host's passphrase.
        /// </summary>
        string Encrypt(string decrypted);

        /// <summary>
        /// Encrypts a parameter with the given passphrase.
        /// </summary>
        string Encrypt(string decrypted, string passphrase);

        /// <summary>
        /// Encrypts a parameter with the task's meta key.
        /// </summary>
        string EncryptByMetaGuid(string decrypted);

        /// <summary>
        /// Decrypts a parameter with the task's meta key.
        /// </summary>
        string DecryptByMetaGuid(string encrypted);

        /// <summary>
        /// True when the string is encrypted with the host's passphrase.
        /// </summary>
        bool IsEncrypted(string str);

        /// <summary>
        /// True when the string is encrypted with the given passphrase.
        /// </summary>
        bool IsEncrypted(string str, string passphrase);

        /// <summary>
        /// Opens the host's script editor on the script; returns the edited script, or null when
        /// cancelled.
        /// </summary>
        string EditBasic(string initialScript);

        /// <summary>
        /// The id under which the host manages the named task.
        /// </summary>
        string GetManagedTaskId(string taskName);
    }
}
