// Stand-in for the string helpers of the AutoMate.Utilities.v11 library: the language setting,
// name validation, and the encryption of task parameters with a passphrase (AES-256 with a key
// derived from the passphrase by PBKDF2).

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace AutoMate.Utilities.v11
{
    /// <summary>
    /// Validates names, applies the language setting and encrypts strings.
    /// </summary>
    public class StringManager
    {
        #region Constants
        /// <summary>
        /// The file that holds the user interface language (a culture name such as "de-DE").
        /// </summary>
        private const string c_LanguageSettingFile = "Language.txt";

        /// <summary>
        /// Characters that a construct name may not hold (they are not allowed in file names).
        /// </summary>
        private static readonly char[] s_InvalidConstructNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        private const int c_SaltSize = 16;
        private const int c_IvSize = 16;
        private const int c_KeySize = 32;
        private const int c_Iterations = 10000;
        #endregion

        #region Language
        /// <summary>
        /// Reads the language setting file and makes its culture the user interface culture of the
        /// program. The current user's file (in the preferences folder) comes before the one beside
        /// the program; with no file, or an unknown culture name, the culture is left as it is.
        /// </summary>
        public static void ReadLanguageSettingFile()
        {
            string[] candidates =
            {
                Path.Combine(InfoManager.GetDefaultAMTADesktopUserPrefsPath(), c_LanguageSettingFile),
                Path.Combine(InfoManager.GetExePath(), c_LanguageSettingFile)
            };

            foreach (string path in candidates)
            {
                if (!File.Exists(path))
                {
                    continue;
                }

                string cultureName = FileUtilities.ReadAllLines(path).Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
                if (string.IsNullOrEmpty(cultureName))
                {
                    continue;
                }

                try
                {
                    CultureInfo culture = CultureInfo.GetCultureInfo(cultureName);
                    Thread.CurrentThread.CurrentUICulture = culture;
                    CultureInfo.DefaultThreadCurrentUICulture = culture;
                    return;
                }
                catch (CultureNotFoundException)
                {
                }
            }
        }
        #endregion

        #region Validation
        /// <summary>
        /// Tells whether a text is a valid variable name: a letter or underscore followed by
        /// letters, digits and underscores. With <paramref name="allowQualifiedName"/> the name may
        /// be made of such parts joined by dots (a structure member).
        /// </summary>
        /// <param name="name">The name to check.</param>
        /// <param name="allowQualifiedName">Whether dotted names are allowed.</param>
        public static bool IsValidVariableName(string name, bool allowQualifiedName)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            string[] parts = allowQualifiedName ? name.Split('.') : new[] { name };
            foreach (string part in parts)
            {
                if (part.Length == 0 || !(char.IsLetter(part[0]) || part[0] == '_'))
                {
                    return false;
                }

                if (!part.All(c => char.IsLetterOrDigit(c) || c == '_'))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tells whether a text is a valid construct name (for example a colour scheme name): not
        /// blank, no leading or trailing spaces, no control characters and none of \ / : * ? " &lt; &gt; |.
        /// </summary>
        /// <param name="name">The name to check.</param>
        public static bool ValidateConstructName(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name.Trim().Length != name.Length)
            {
                return false;
            }

            return name.IndexOfAny(s_InvalidConstructNameChars) < 0 && !name.Any(char.IsControl);
        }
        #endregion

        #region Encryption
        /// <summary>
        /// Encrypts a string with a passphrase. The result is Base64 text holding a random salt, a
        /// random initialisation vector and the AES-256 cipher text.
        /// </summary>
        /// <param name="plainText">The text to encrypt.</param>
        /// <param name="passPhrase">The passphrase.</param>
        /// <param name="encrypted">The encrypted text, or null on failure.</param>
        /// <returns>True when the text was encrypted.</returns>
        public bool EncryptAutoMateString(string plainText, string passPhrase, out string encrypted)
        {
            encrypted = null;
            if (plainText == null || string.IsNullOrEmpty(passPhrase))
            {
                return false;
            }

            byte[] salt = RandomNumberGenerator.GetBytes(c_SaltSize);
            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(passPhrase, salt);
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
                encrypted = Convert.ToBase64String(salt.Concat(aes.IV).Concat(cipher).ToArray());
            }

            return true;
        }

        /// <summary>
        /// Decrypts a string made by <see cref="EncryptAutoMateString"/> with the same passphrase.
        /// </summary>
        /// <param name="encrypted">The encrypted text.</param>
        /// <param name="passPhrase">The passphrase.</param>
        /// <param name="catchErrors">When true a failure (bad text, wrong passphrase) returns false;
        /// when false it throws.</param>
        /// <param name="decrypted">The decrypted text, or null on failure.</param>
        /// <returns>True when the text was decrypted.</returns>
        public bool DecryptAutoMateString(string encrypted, string passPhrase, bool catchErrors, out string decrypted)
        {
            decrypted = null;
            try
            {
                if (encrypted == null || string.IsNullOrEmpty(passPhrase))
                {
                    throw new ArgumentException("Nothing to decrypt, or no passphrase.");
                }

                byte[] data = Convert.FromBase64String(encrypted);
                if (data.Length < c_SaltSize + c_IvSize + 16)
                {
                    throw new CryptographicException("The encrypted text is too short.");
                }

                byte[] salt = data.Take(c_SaltSize).ToArray();
                byte[] iv = data.Skip(c_SaltSize).Take(c_IvSize).ToArray();
                byte[] cipher = data.Skip(c_SaltSize + c_IvSize).ToArray();
                using (Aes aes = Aes.Create())
                {
                    aes.Key = DeriveKey(passPhrase, salt);
                    decrypted = Encoding.UTF8.GetString(aes.DecryptCbc(cipher, iv));
                }

                return true;
            }
            catch (Exception) when (catchErrors)
            {
                decrypted = null;
                return false;
            }
        }

        /// <summary>
        /// Derives the AES key from the passphrase and salt (PBKDF2 with SHA-256).
        /// </summary>
        private static byte[] DeriveKey(string passPhrase, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(passPhrase, salt, c_Iterations, HashAlgorithmName.SHA256, c_KeySize);
        }
        #endregion
    }
}
