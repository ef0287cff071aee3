// Stand-in for the layout serializer of the docking library
// (ActiproSoftware.Windows.Controls.Docking.Serialization.DockSiteLayoutSerializer): it writes
// which tool windows of a DockSite are open as a small XML document and reads it back, opening
// and closing the windows to match.
using System;
using System.Linq;
using System.Xml.Linq;

namespace ActiproSoftware.Windows.Controls.Docking.Serialization
{
    /// <summary>
    /// Saves and restores which tool windows of a DockSite are open.
    /// </summary>
    public class DockSiteLayoutSerializer
    {
        #region Fields

        private const string RootElementName = "DockSiteLayout";
        private const string ToolWindowElementName = "ToolWindow";
        private const string KeyAttributeName = "Key";
        private const string IsOpenAttributeName = "IsOpen";

        #endregion

        #region Methods

        /// <summary>
        /// Writes the open state of each tool window of the site.
        /// </summary>
        /// <param name="dockSite">The dock site.</param>
        /// <returns>An XML document, e.g. &lt;DockSiteLayout&gt;&lt;ToolWindow Key="Find" IsOpen="false"/&gt;&lt;/DockSiteLayout&gt;.</returns>
        public string SaveToString(DockSite dockSite)
        {
            if (dockSite == null)
            {
                throw new ArgumentNullException("dockSite");
            }
            var root = new XElement(RootElementName);
            foreach (ToolWindow window in dockSite.ToolWindows)
            {
                string key = GetKey(window);
                if (!string.IsNullOrEmpty(key))
                {
                    root.Add(new XElement(ToolWindowElementName,
                        new XAttribute(KeyAttributeName, key),
                        new XAttribute(IsOpenAttributeName, window.IsOpen)));
                }
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Opens and closes the site's tool windows as the saved layout says (raising WindowsOpened
        /// for every window it leaves open); windows the layout does not name are left as they are.
        /// </summary>
        /// <param name="layout">A layout written by <see cref="SaveToString"/>.</param>
        /// <param name="dockSite">The dock site.</param>
        public void LoadFromString(string layout, DockSite dockSite)
        {
            if (dockSite == null)
            {
                throw new ArgumentNullException("dockSite");
            }
            XElement root = XElement.Parse(layout);
            if (root.Name.LocalName != RootElementName)
            {
                throw new FormatException("The string is not a dock site layout.");
            }
            var windows = dockSite.ToolWindows;
            foreach (XElement element in root.Elements(ToolWindowElementName))
            {
                string key = (string)element.Attribute(KeyAttributeName);
                bool? isOpen = (bool?)element.Attribute(IsOpenAttributeName);
                ToolWindow window = windows.FirstOrDefault(w => GetKey(w) == key);
                if (window != null && isOpen.HasValue && window.IsOpen != isOpen.Value)
                {
                    window.IsOpen = isOpen.Value;
                }
                else if (window != null && isOpen == true)
                {
                    // A window the layout leaves open is reported as opened, as the restore opens it.
                    dockSite.OpenWindow(window);
                }
            }
        }

        /// <summary>
        /// A window is known by its Name, or by its Title when it has no name.
        /// </summary>
        private static string GetKey(ToolWindow window)
        {
            return string.IsNullOrEmpty(window.Name) ? window.Title : window.Name;
        }

        #endregion
    }
}
