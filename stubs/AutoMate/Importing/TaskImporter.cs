// Stand-in for the task importer of the AutoMate.Importing library: brings task files of other
// formats into the current task file format.
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using AutoMate.Plugins.UI.WPF.Dialogs;
using AutoMate.Tasks;
using AutoMate.Tasks.Serializers;

namespace AutoMate.Importing
{
    /// <summary>
    /// What <see cref="TaskImporter.UpgradeAmlFormat"/> did with a file.
    /// </summary>
    public enum AML3ConversionResult
    {
        /// <summary>The file was converted and written to the output path.</summary>
        Converted,

        /// <summary>The file already has the current format; nothing was written.</summary>
        AlreadyAML4,

        /// <summary>The input file does not exist.</summary>
        FileNotFound,

        /// <summary>The file could not be read (access denied or in use).</summary>
        BadAccess,

        /// <summary>The file is not a task.</summary>
        BadFormat,

        /// <summary>The file is a task of a format this importer does not know.</summary>
        UnknownFormat,

        /// <summary>The file is a task of a format version this importer does not convert.</summary>
        UnsupportedVersion,

        /// <summary>The file needs a password that was not given.</summary>
        BadPassword,

        /// <summary>The user cancelled.</summary>
        Cancelled
    }

    /// <summary>
    /// Converts older task files. The older format it knows is a file of plain step markup (one
    /// element or XML comment per step, optionally inside an AMFUNCTION element per function):
    /// its steps become the Main function (or the named functions) of a new task.
    /// </summary>
    public static class TaskImporter
    {
        /// <summary>
        /// The password that opened the last encrypted file converted, or null. The converted
        /// copy keeps the encryption, so the caller decrypts it with this password.
        /// </summary>
        public static string LastPasswordUsed { get; private set; }

        /// <summary>
        /// Converts the task file at <paramref name="inputPath"/> into the current format at
        /// <paramref name="outputPath"/>. A file already in the current format is copied there
        /// unchanged and reported as converted (the caller compares the two files to see whether
        /// anything changed).
        /// </summary>
        public static AML3ConversionResult UpgradeAmlFormat(string inputPath, string outputPath)
        {
            LastPasswordUsed = null;
            if (!File.Exists(inputPath))
            {
                return AML3ConversionResult.FileNotFound;
            }

            string text;
            try
            {
                text = File.ReadAllText(inputPath);
            }
            catch (IOException)
            {
                return AML3ConversionResult.BadAccess;
            }
            catch (UnauthorizedAccessException)
            {
                return AML3ConversionResult.BadAccess;
            }

            XElement root;
            try
            {
                root = XElement.Parse(text, LoadOptions.PreserveWhitespace);
            }
            catch (XmlException)
            {
                root = null;
            }

            try
            {
                if (root != null && root.Name.LocalName == "AMTASK")
                {
                    string format = (string)root.Attribute("FORMAT");
                    if (format != "4")
                    {
                        return AML3ConversionResult.UnsupportedVersion;
                    }
                    if (root.Element("ENCRYPTED") != null)
                    {
                        AML3ConversionResult passwordResult = AskPassword(inputPath);
                        if (passwordResult != AML3ConversionResult.Converted)
                        {
                            return passwordResult;
                        }
                    }
                    File.Copy(inputPath, outputPath, true);
                    return AML3ConversionResult.Converted;
                }

                Task task = ConvertSteps(root, text);
                if (task == null)
                {
                    return AML3ConversionResult.BadFormat;
                }
                using (ITaskWriter writer = TaskSerializer.DefaultWriter)
                {
                    writer.WriteAs(task, new Uri(Path.GetFullPath(outputPath)));
                }
                return AML3ConversionResult.Converted;
            }
            catch (XmlException)
            {
                return AML3ConversionResult.BadFormat;
            }
            catch (IOException)
            {
                return AML3ConversionResult.BadAccess;
            }
            catch (UnauthorizedAccessException)
            {
                return AML3ConversionResult.BadAccess;
            }
        }

        /// <summary>
        /// Asks for the password of an encrypted task file and checks it: Converted when it opens
        /// the file (it is kept in <see cref="LastPasswordUsed"/>), Cancelled when none is given,
        /// BadPassword when it is wrong.
        /// </summary>
        private static AML3ConversionResult AskPassword(string inputPath)
        {
            PasswordDialog dialog = new PasswordDialog();
            string password = dialog.ShowDialog() == true ? dialog.Password : null;
            if (password == null)
            {
                return AML3ConversionResult.Cancelled;
            }
            try
            {
                using (ITaskReader reader = TaskSerializer.DefaultReader)
                {
                    reader.Read(new Uri(Path.GetFullPath(inputPath)), password);
                }
            }
            catch (TaskSerializerBadPasswordException)
            {
                return AML3ConversionResult.BadPassword;
            }
            LastPasswordUsed = password;
            return AML3ConversionResult.Converted;
        }

        /// <summary>
        /// Builds a task from a file of plain step markup: AMFUNCTION elements (NAME attribute)
        /// become functions, anything else becomes the steps of Main. Null when the text holds no
        /// step.
        /// </summary>
        private static Task ConvertSteps(XElement root, string text)
        {
            Task task = new Task();
            if (root != null && string.Equals(root.Name.LocalName, "AMFUNCTION", StringComparison.OrdinalIgnoreCase))
            {
                text = root.ToString(SaveOptions.DisableFormatting);
            }

            using (XmlReader reader = XmlReader.Create(new StringReader(text), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, IgnoreWhitespace = true, DtdProcessing = DtdProcessing.Prohibit }))
            {
                System.Text.StringBuilder mainSteps = new System.Text.StringBuilder();
                reader.Read();
                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.Element && string.Equals(reader.Name, "AMFUNCTION", StringComparison.OrdinalIgnoreCase))
                    {
                        XElement functionElement = (XElement)XNode.ReadFrom(reader);
                        Function function = new Function { Name = (string)functionElement.Attribute("NAME") ?? "Main" };
                        string inner = string.Concat(functionElement.Nodes());
                        AddSteps(function, inner);
                        task.Functions.Add(function);
                    }
                    else if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.Comment)
                    {
                        mainSteps.Append(XNode.ReadFrom(reader).ToString(SaveOptions.DisableFormatting));
                    }
                    else if (reader.NodeType == XmlNodeType.XmlDeclaration || reader.NodeType == XmlNodeType.Whitespace)
                    {
                        reader.Read();
                    }
                    else
                    {
                        throw new XmlException("Unexpected text in step markup.");
                    }
                }
                if (mainSteps.Length > 0)
                {
                    Function main = new Function { Name = "Main" };
                    AddSteps(main, mainSteps.ToString());
                    task.Functions.Insert(0, main);
                }
            }
            return task.Functions.Count > 0 ? task : null;
        }

        private static void AddSteps(Function function, string markup)
        {
            using (ITaskReader reader = TaskSerializer.DefaultReader)
            {
                foreach (IStep step in reader.Read(markup, null))
                {
                    function.Steps.Add(step);
                }
            }
        }
    }
}
