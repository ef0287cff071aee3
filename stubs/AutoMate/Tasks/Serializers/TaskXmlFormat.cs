// Stand-in for the task file format of the AutoMate.Tasks library: the XML layout of a task
// file and its password encryption.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace AutoMate.Tasks.Serializers
{
    /// <summary>
    /// The task file is XML:
    /// &lt;AMTASK FORMAT="4" METAGUID ISVERSIONED VERSION LASTMODIFIED&gt;
    ///   &lt;MANAGEDTASK ID /&gt; (managed tasks only)
    ///   &lt;CONTENT&gt; VARIABLE*, ATTACHMENT*, FUNCTION* &lt;/CONTENT&gt;
    ///   or &lt;ENCRYPTED&gt;base64 of salt, nonce, tag and cipher text of the CONTENT element&lt;/ENCRYPTED&gt;
    /// &lt;/AMTASK&gt;.
    /// A FUNCTION holds PARAMETER* and STEPS; steps are STEP (activity markup as text), BLOCK
    /// (AML element plus STEPS), COMMENT, REGION (with STEPS) and ENDREGION, each with INDENT,
    /// DISABLED and VERSIONID. Encryption is AES-256-GCM with a key derived from the password by
    /// PBKDF2 (SHA-256), so a wrong password fails the tag check.
    /// </summary>
    internal static class TaskXmlFormat
    {
        #region Names

        internal const string RootName = "AMTASK";
        internal const string FormatVersion = "4";
        private const int SaltSize = 16;
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 100000;

        #endregion

        #region Task header

        internal static XElement WriteHeader(Task task)
        {
            XElement root = new XElement(RootName,
                new XAttribute("FORMAT", FormatVersion),
                new XAttribute("ISVERSIONED", AmlUtilities.StringFromBoolean(task.IsVersioned)),
                new XAttribute("VERSION", task.Version.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("LASTMODIFIED", task.LastModified.ToString("o", CultureInfo.InvariantCulture)));
            SetOptional(root, "METAGUID", task.MetaGuid);
            if (task.HasManagedTaskProperties)
            {
                XElement managed = new XElement("MANAGEDTASK");
                SetOptional(managed, "ID", task.ManagedTaskProperties.ID);
                root.Add(managed);
            }
            return root;
        }

        internal static void ReadHeader(XElement root, Task task)
        {
            if (root.Name.LocalName != RootName)
            {
                throw new FormatException("Not a task file: the root element is not " + RootName + ".");
            }
            task.IsVersioned = AmlUtilities.BooleanFromString((string)root.Attribute("ISVERSIONED"), false);
            int version;
            if (int.TryParse((string)root.Attribute("VERSION"), NumberStyles.Integer, CultureInfo.InvariantCulture, out version))
            {
                task.Version = version;
            }
            DateTime lastModified;
            if (DateTime.TryParse((string)root.Attribute("LASTMODIFIED"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastModified))
            {
                task.LastModified = lastModified;
            }
            task.MetaGuid = (string)root.Attribute("METAGUID");
            XElement managed = root.Element("MANAGEDTASK");
            task.ManagedTaskProperties = managed == null ? null : new ManagedTaskProperties { ID = (string)managed.Attribute("ID") };
        }

        #endregion

        #region Content

        internal static XElement WriteContent(Task task)
        {
            XElement content = new XElement("CONTENT");
            foreach (Variable variable in task.Variables)
            {
                XElement element = new XElement("VARIABLE",
                    new XAttribute("ACCESS", variable.Accessibility),
                    new XAttribute("TYPE", variable.Type),
                    new XAttribute("TEXTTYPE", variable.TextType),
                    new XAttribute("XSIZE", variable.XSize),
                    new XAttribute("YSIZE", variable.YSize),
                    new XAttribute("ZSIZE", variable.ZSize));
                SetOptional(element, "NAME", variable.Name);
                SetOptional(element, "DEFAULTVALUE", variable.DefaultValue);
                SetOptional(element, "DESCRIPTION", variable.Description);
                content.Add(element);
            }
            foreach (Attachment attachment in task.Attachments)
            {
                XElement element = new XElement("ATTACHMENT",
                    new XAttribute("UID", attachment.Uid),
                    new XAttribute("DATE", attachment.DateAttached.ToString("o", CultureInfo.InvariantCulture)));
                SetOptional(element, "NAME", attachment.Name);
                SetOptional(element, "DESCRIPTION", attachment.Description);
                SetOptional(element, "SOURCE", attachment.SourceUri == null ? null : attachment.SourceUri.OriginalString);
                if (attachment.Content != null)
                {
                    element.Value = Convert.ToBase64String(attachment.Content);
                }
                else
                {
                    element.Add(new XAttribute("NOCONTENT", "True"));
                }
                content.Add(element);
            }
            foreach (Function function in task.Functions)
            {
                XElement element = new XElement("FUNCTION",
                    new XAttribute("NAME", function.Name ?? string.Empty),
                    new XAttribute("ACCESS", function.Accessibility),
                    new XAttribute("RETURNTYPE", function.ReturnType));
                foreach (FunctionParameter parameter in function.Parameters)
                {
                    XElement p = new XElement("PARAMETER",
                        new XAttribute("OPTIONAL", AmlUtilities.StringFromBoolean(parameter.IsOptional)),
                        new XAttribute("TYPE", parameter.Type));
                    SetOptional(p, "NAME", parameter.Name);
                    SetOptional(p, "DESCRIPTION", parameter.Description);
                    SetOptional(p, "DEFAULTVALUE", parameter.DefaultValue);
                    element.Add(p);
                }
                element.Add(WriteSteps(function.Steps));
                content.Add(element);
            }
            return content;
        }

        internal static void ReadContent(XElement content, Task task, bool validate)
        {
            task.Variables.Clear();
            task.Attachments.Clear();
            task.Functions.Clear();
            foreach (XElement element in content.Elements("VARIABLE"))
            {
                task.Variables.Add(new Variable
                {
                    Name = (string)element.Attribute("NAME"),
                    Accessibility = ParseEnum(element, "ACCESS", AccessLevel.Private),
                    Type = ParseEnum(element, "TYPE", AMVariableType.Text),
                    TextType = ParseEnum(element, "TEXTTYPE", VariableTextType.Text),
                    XSize = (int?)element.Attribute("XSIZE") ?? 0,
                    YSize = (int?)element.Attribute("YSIZE") ?? 0,
                    ZSize = (int?)element.Attribute("ZSIZE") ?? 0,
                    DefaultValue = (string)element.Attribute("DEFAULTVALUE"),
                    Description = (string)element.Attribute("DESCRIPTION")
                });
            }
            foreach (XElement element in content.Elements("ATTACHMENT"))
            {
                string source = (string)element.Attribute("SOURCE");
                DateTimeOffset date;
                DateTimeOffset.TryParse((string)element.Attribute("DATE"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date);
                task.Attachments.Add(new Attachment((string)element.Attribute("UID"))
                {
                    Name = (string)element.Attribute("NAME"),
                    Description = (string)element.Attribute("DESCRIPTION"),
                    SourceUri = source == null ? null : new Uri(source, UriKind.RelativeOrAbsolute),
                    DateAttached = date,
                    Content = element.Attribute("NOCONTENT") != null ? null : Convert.FromBase64String(element.Value)
                });
            }
            foreach (XElement element in content.Elements("FUNCTION"))
            {
                Function function = new Function
                {
                    Name = (string)element.Attribute("NAME") ?? string.Empty,
                    Accessibility = ParseEnum(element, "ACCESS", AccessLevel.Private),
                    ReturnType = ParseEnum(element, "RETURNTYPE", AMVariableType.NONE)
                };
                foreach (XElement p in element.Elements("PARAMETER"))
                {
                    function.Parameters.Add(new FunctionParameter
                    {
                        Name = (string)p.Attribute("NAME"),
                        Description = (string)p.Attribute("DESCRIPTION"),
                        DefaultValue = (string)p.Attribute("DEFAULTVALUE"),
                        IsOptional = AmlUtilities.BooleanFromString((string)p.Attribute("OPTIONAL"), false),
                        Type = ParseEnum(p, "TYPE", AMVariableType.Assigned)
                    });
                }
                ReadSteps(element.Element("STEPS"), function, validate);
                task.Functions.Add(function);
            }
        }

        #endregion

        #region Steps

        private static XElement WriteSteps(IEnumerable<IStep> steps)
        {
            XElement container = new XElement("STEPS");
            foreach (IStep step in steps)
            {
                XElement element;
                if (step is Comment)
                {
                    element = new XElement("COMMENT", ((Comment)step).Body ?? string.Empty);
                }
                else if (step is Region)
                {
                    Region region = (Region)step;
                    element = new XElement("REGION",
                        new XAttribute("NAME", region.Description ?? string.Empty),
                        new XAttribute("EXPANDED", AmlUtilities.StringFromBoolean(region.IsExpanded)));
                    SetOptional(element, "RECORDINGID", region.RecordingId);
                    element.Add(WriteSteps(region.Steps));
                }
                else if (step is EndRegion)
                {
                    element = new XElement("ENDREGION", step.Aml);
                }
                else if (step is ExecutableBlock)
                {
                    element = new XElement("BLOCK", new XElement("AML", step.Aml), WriteSteps(((ExecutableBlock)step).Steps));
                }
                else
                {
                    element = new XElement("STEP", step.Aml ?? string.Empty);
                }
                element.Add(new XAttribute("INDENT", step.Indentation),
                    new XAttribute("DISABLED", AmlUtilities.StringFromBoolean(step.IsDisabled)));
                SetOptional(element, "VERSIONID", step.VersionId);
                container.Add(element);
            }
            return container;
        }

        private static void ReadSteps(XElement container, IStepBlock parent, bool validate)
        {
            if (container == null)
            {
                return;
            }
            foreach (XElement element in container.Elements())
            {
                BaseStep step;
                switch (element.Name.LocalName)
                {
                    case "COMMENT":
                        step = new Comment(parent) { Body = element.Value };
                        break;
                    case "REGION":
                        Region region = new Region(parent)
                        {
                            Description = (string)element.Attribute("NAME") ?? string.Empty,
                            IsExpanded = AmlUtilities.BooleanFromString((string)element.Attribute("EXPANDED"), true),
                            RecordingId = (string)element.Attribute("RECORDINGID")
                        };
                        ReadSteps(element.Element("STEPS"), region, validate);
                        step = region;
                        break;
                    case "ENDREGION":
                        step = new EndRegion(parent, element.Value);
                        break;
                    case "BLOCK":
                        ExecutableBlock block = new ExecutableBlock(parent, Validated((string)element.Element("AML"), validate));
                        ReadSteps(element.Element("STEPS"), block, validate);
                        step = block;
                        break;
                    case "STEP":
                        step = new ExecutableStep(parent, Validated(element.Value, validate));
                        break;
                    default:
                        throw new FormatException("Unknown step element " + element.Name.LocalName + ".");
                }
                step.Indentation = (int?)element.Attribute("INDENT") ?? 0;
                step.IsDisabled = AmlUtilities.BooleanFromString((string)element.Attribute("DISABLED"), false);
                string versionId = (string)element.Attribute("VERSIONID");
                if (!string.IsNullOrEmpty(versionId))
                {
                    step.VersionId = versionId;
                }
                parent.Steps.Add(step);
            }
        }

        private static string Validated(string aml, bool validate)
        {
            if (validate && string.IsNullOrEmpty(AmlScanner.GetTagName(aml)))
            {
                throw new FormatException("A step's markup is not a well-formed element: " + aml);
            }
            return aml ?? string.Empty;
        }

        #endregion

        #region Encryption

        /// <summary>
        /// Encrypts the text with a key derived from the password; the result holds salt, nonce,
        /// tag and cipher text, base64-encoded.
        /// </summary>
        internal static string Encrypt(string plainText, string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            byte[] nonce = RandomNumberGenerator.GetBytes(NonceSize);
            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            byte[] cipher = new byte[plain.Length];
            byte[] tag = new byte[TagSize];
            byte[] key = DeriveKey(password, salt);
            try
            {
                using (AesGcm aes = new AesGcm(key, TagSize))
                {
                    aes.Encrypt(nonce, plain, cipher, tag);
                }
            }
            finally
            {
                CryptographicOperations.ZeroMemory(key);
            }
            return Convert.ToBase64String(salt.Concat(nonce).Concat(tag).Concat(cipher).ToArray());
        }

        /// <summary>
        /// Decrypts text made by <see cref="Encrypt"/>; throws
        /// <see cref="TaskSerializerBadPasswordException"/> when the password is wrong.
        /// </summary>
        internal static string Decrypt(string encrypted, string password)
        {
            byte[] data = Convert.FromBase64String(encrypted);
            if (data.Length < SaltSize + NonceSize + TagSize)
            {
                throw new FormatException("The encrypted task content is truncated.");
            }
            byte[] salt = data.Take(SaltSize).ToArray();
            byte[] nonce = data.Skip(SaltSize).Take(NonceSize).ToArray();
            byte[] tag = data.Skip(SaltSize + NonceSize).Take(TagSize).ToArray();
            byte[] cipher = data.Skip(SaltSize + NonceSize + TagSize).ToArray();
            byte[] plain = new byte[cipher.Length];
            byte[] key = DeriveKey(password ?? string.Empty, salt);
            try
            {
                using (AesGcm aes = new AesGcm(key, TagSize))
                {
                    aes.Decrypt(nonce, cipher, tag, plain);
                }
            }
            catch (CryptographicException ex)
            {
                throw new TaskSerializerBadPasswordException("The password does not open this task.", ex);
            }
            finally
            {
                CryptographicOperations.ZeroMemory(key);
            }
            return Encoding.UTF8.GetString(plain);
        }

        private static byte[] DeriveKey(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, Iterations, HashAlgorithmName.SHA256, KeySize);
        }

        #endregion

        #region Helpers

        private static void SetOptional(XElement element, string name, string value)
        {
            if (value != null)
            {
                element.SetAttributeValue(name, value);
            }
        }

        private static T ParseEnum<T>(XElement element, string name, T defaultValue) where T : struct
        {
            T value;
            string text = (string)element.Attribute(name);
            return text != null && Enum.TryParse(text, false, out value) ? value : defaultValue;
        }

        #endregion
    }
}
