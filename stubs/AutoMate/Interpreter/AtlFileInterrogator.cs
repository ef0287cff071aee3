// Stand-in for the AutoMate.Interpreter task runtime: listing the managed tasks that a task list
// (ATL) file names.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AutoMate.Interpreter
{
    /// <summary>
    /// Reads task list (ATL) files.
    /// </summary>
    public static class AtlFileInterrogator
    {
        /// <summary>
        /// The names of the tasks in the task list file: the Name attribute of each element named
        /// Task, in any letter case. No file gives no names; sorted orders them by name.
        /// </summary>
        public static IEnumerable<string> GetManagedTaskNames(string atlPath, bool sorted)
        {
            if (string.IsNullOrEmpty(atlPath) || !File.Exists(atlPath))
            {
                return Enumerable.Empty<string>();
            }

            XDocument doc = XDocument.Load(atlPath);
            List<string> names = doc.Descendants()
                .Where(e => string.Equals(e.Name.LocalName, "Task", System.StringComparison.OrdinalIgnoreCase))
                .Select(e => e.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, "Name", System.StringComparison.OrdinalIgnoreCase)))
                .Where(a => a != null)
                .Select(a => a.Value)
                .ToList();

            return sorted ? names.OrderBy(n => n).ToList() : names;
        }
    }
}
