// Stand-in for the tool window of the docking library
// (ActiproSoftware.Windows.Controls.Docking.ToolWindow): a DockingWindow shown as a tab of a
// ToolWindowContainer, which can also float in a small window of its own.
using System;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Docking
{
    /// <summary>
    /// A tool window (panel) of a DockSite.
    /// </summary>
    public class ToolWindow : DockingWindow
    {
        #region Fields

        private Window m_FloatWindow;
        private bool m_IsDocking;

        #endregion

        #region Constructors

        /// <summary>
        /// A floating window's hidden tab is never selected: selecting it brings the floating
        /// window forward instead.
        /// </summary>
        static ToolWindow()
        {
            IsSelectedProperty.OverrideMetadata(typeof(ToolWindow), new FrameworkPropertyMetadata(false, null, CoerceIsSelected));
        }

        #endregion

        #region Methods

        private static object CoerceIsSelected(DependencyObject d, object value)
        {
            var window = (ToolWindow)d;
            if ((bool)value && window.m_FloatWindow != null)
            {
                window.m_FloatWindow.Activate();
                return false;
            }
            return value;
        }

        /// <summary>
        /// Opens the window, if needed, floating at the given screen location and size. Closing
        /// the floating window closes the tool window; opening it again docks it back in its
        /// container.
        /// </summary>
        /// <param name="location">The screen location of the floating window's top-left corner.</param>
        /// <param name="size">The size of the floating window.</param>
        public void Float(Point location, Size size)
        {
            if (!this.IsOpen)
            {
                this.IsOpen = true;
                if (!this.IsOpen)
                {
                    return;
                }
            }
            if (m_FloatWindow == null)
            {
                object content = this.Content;
                this.Content = null;
                m_FloatWindow = new Window
                {
                    Title = this.Title,
                    Content = content,
                    DataContext = this.DataContext,
                    ShowInTaskbar = false,
                    WindowStyle = WindowStyle.ToolWindow,
                    WindowStartupLocation = WindowStartupLocation.Manual
                };
                if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsLoaded)
                {
                    m_FloatWindow.Owner = Application.Current.MainWindow;
                    // The content's routed commands reach the main window's (the workspace's)
                    // bindings from the floating window too.
                    m_FloatWindow.CommandBindings.AddRange(Application.Current.MainWindow.CommandBindings);
                }
                m_FloatWindow.Closing += this.FloatWindow_Closing;
                this.UpdateVisibility();
            }
            m_FloatWindow.Left = location.X;
            m_FloatWindow.Top = location.Y;
            m_FloatWindow.Width = size.Width;
            m_FloatWindow.Height = size.Height;
            m_FloatWindow.Show();
            m_FloatWindow.Activate();
        }

        /// <summary>
        /// Closing the floating window by its own close box closes the tool window through the
        /// DockSite, so the site's events run; a cancelled close keeps it floating.
        /// </summary>
        private void FloatWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_IsDocking)
            {
                return;
            }
            this.Close();
            if (this.IsOpen)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Moves the content of a floating window back into the tab and closes the floating
        /// window.
        /// </summary>
        private void Dock()
        {
            if (m_FloatWindow == null)
            {
                return;
            }
            Window floatWindow = m_FloatWindow;
            m_FloatWindow = null;
            object content = floatWindow.Content;
            floatWindow.Content = null;
            m_IsDocking = true;
            try
            {
                floatWindow.Close();
            }
            finally
            {
                m_IsDocking = false;
            }
            this.Content = content;
        }

        /// <summary>
        /// A closed window is docked back (so its Content is in place for the close events) and
        /// hidden; a floating one keeps its tab hidden. The container then picks its shown tab.
        /// </summary>
        internal override void UpdateVisibility()
        {
            if (!this.IsOpen)
            {
                this.Dock();
            }
            base.UpdateVisibility();
            if (m_FloatWindow != null)
            {
                this.Visibility = Visibility.Collapsed;
                this.IsSelected = false;
            }
            var container = ItemsControl.ItemsControlFromItemContainer(this) as ToolWindowContainer;
            if (container != null)
            {
                container.UpdateState();
            }
        }

        #endregion
    }
}
