// Stand-in for the AutoMate.Interpreter task runtime: reading the runtime settings that the task
// service keeps in its configuration file.
using System.IO;
using System.Xml.Linq;
using AutoMate.Constructs.v11;

namespace AutoMate.Interpreter
{
    /// <summary>
    /// Reads runtime settings from files.
    /// </summary>
    public static class RuntimeSettingsUtilities
    {
        /// <summary>
        /// Reads the settings held in an XML file, whatever its root element is named.
        /// </summary>
        public static InterpreterSettingsConstruct RuntimeSettingsFromFile(string path)
        {
            InterpreterSettingsConstruct settings = new InterpreterSettingsConstruct();
            XDocument doc = XDocument.Parse(File.ReadAllText(path));
            doc.Root.Name = settings.GetType().Name;
            settings.DeserializeFromXmlToThis(doc.ToString());
            return settings;
        }
    }
}
