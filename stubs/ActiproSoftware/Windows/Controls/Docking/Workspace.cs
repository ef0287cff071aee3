// Stand-in for the document area of the docking library
// (ActiproSoftware.Windows.Controls.Docking.Workspace): a plain WPF ContentControl, placed inside
// a DockSite, that shows the site's open DocumentWindows as tabs. Declare it empty; it builds
// its own tab control.
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Docking
{
    /// <summary>
    /// The area of a DockSite that shows the document windows.
    /// </summary>
    public class Workspace : ContentControl
    {
        #region Fields

        private readonly TabControl m_DocumentTabs;
        private DockSite m_DockSite;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the workspace with an empty document tab control.
        /// </summary>
        public Workspace()
        {
            m_DocumentTabs = new TabControl();
            this.Content = m_DocumentTabs;
            this.Focusable = false;
            this.Loaded += (s, e) => this.EnsureRegistered();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the tab control that holds the document windows.
        /// </summary>
        internal TabControl DocumentTabs
        {
            get { return m_DocumentTabs; }
        }

        #endregion

        #region Methods

        /// <inheritdoc/>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            this.EnsureRegistered();
        }

        /// <summary>
        /// Makes this the document area of the nearest DockSite above it.
        /// </summary>
        private void EnsureRegistered()
        {
            if (m_DockSite != null)
            {
                return;
            }
            DependencyObject current = LogicalTreeHelper.GetParent(this);
            while (current != null && !(current is DockSite))
            {
                current = LogicalTreeHelper.GetParent(current);
            }
            m_DockSite = current as DockSite;
            if (m_DockSite != null)
            {
                m_DockSite.RegisterWorkspace(this);
            }
        }

        #endregion
    }
}
