// Stand-in for the docking window base class of the docking library
// (ActiproSoftware.Windows.Controls.Docking.DockingWindow), built on a plain WPF TabItem: a
// window is a tab (in a ToolWindowContainer or in the Workspace's document tabs) whose header
// shows its Title and a close button. Opening, closing and activating go through its DockSite,
// which raises the site's events.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.Docking
{
    /// <summary>
    /// Base class of tool and document windows: a tab that can be opened, closed and activated.
    /// </summary>
    public abstract class DockingWindow : TabItem
    {
        #region Fields

        /// <summary>
        /// The Title dependency property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DockingWindow), new FrameworkPropertyMetadata(null, OnTitleChanged));

        /// <summary>
        /// The IsOpen dependency property; binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(DockingWindow), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        private DockSite m_DockSite;
        private bool m_IsSettingOpen;
        private TextBlock m_TitleText;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a window whose tab header shows the title and a close button.
        /// </summary>
        protected DockingWindow()
        {
            m_TitleText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            var closeButton = new System.Windows.Controls.Button
            {
                Content = "\u00D7",
                Padding = new Thickness(3, 0, 3, 0),
                Margin = new Thickness(6, 0, 0, 0),
                BorderThickness = new Thickness(0),
                Background = System.Windows.Media.Brushes.Transparent,
                Focusable = false,
                VerticalAlignment = VerticalAlignment.Center
            };
            closeButton.Click += (s, e) => this.Close();
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(m_TitleText);
            header.Children.Add(closeButton);
            this.Header = header;
            this.Loaded += (s, e) => this.EnsureRegistered();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the title shown on the window's tab.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the window is open. Setting false closes it through its DockSite,
        /// which may cancel the close; setting true opens it.
        /// </summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// Gets whether the DockSite generated this window for an item of its DocumentItemsSource.
        /// </summary>
        public bool IsContainerForItem { get; internal set; }

        /// <summary>
        /// Gets the DockSite this window belongs to, or null before it is registered.
        /// </summary>
        public DockSite DockSite
        {
            get
            {
                this.EnsureRegistered();
                return m_DockSite;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Opens the window if needed, brings its tab to the front and raises WindowActivated.
        /// </summary>
        /// <param name="focus">Whether keyboard focus moves into the window.</param>
        public void Activate(bool focus)
        {
            if (!this.IsOpen)
            {
                this.IsOpen = true;
            }
            DockSite site = this.DockSite;
            if (site != null)
            {
                site.ActivateWindow(this);
            }
            else
            {
                this.IsSelected = true;
            }
            if (focus)
            {
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    if (this.IsOpen)
                    {
                        var element = this.Content as UIElement;
                        if (element == null || !element.Focus())
                        {
                            this.Focus();
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Closes the window; handlers of the site's WindowsClosing event may cancel it.
        /// </summary>
        public void Close()
        {
            this.IsOpen = false;
        }

        /// <summary>
        /// Registers the window with the nearest DockSite above it in the logical tree, once.
        /// </summary>
        internal void EnsureRegistered()
        {
            if (m_DockSite != null)
            {
                return;
            }
            DependencyObject current = LogicalTreeHelper.GetParent(this) ?? System.Windows.Media.VisualTreeHelper.GetParent(this);
            while (current != null && !(current is DockSite))
            {
                current = LogicalTreeHelper.GetParent(current) ?? (current is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(current) : null);
            }
            if (current != null)
            {
                ((DockSite)current).RegisterWindow(this);
            }
        }

        /// <summary>
        /// Called by the DockSite when it takes the window in.
        /// </summary>
        internal void AttachToSite(DockSite site)
        {
            m_DockSite = site;
        }

        /// <summary>
        /// Sets IsOpen without going through the site (used when a close is cancelled or a
        /// container is created closed).
        /// </summary>
        internal void SetOpenSilently(bool value)
        {
            m_IsSettingOpen = true;
            try
            {
                this.IsOpen = value;
            }
            finally
            {
                m_IsSettingOpen = false;
            }
            this.UpdateVisibility();
        }

        /// <summary>
        /// Shows the tab of an open window and hides that of a closed one.
        /// </summary>
        internal virtual void UpdateVisibility()
        {
            this.Visibility = this.IsOpen ? Visibility.Visible : Visibility.Collapsed;
            if (!this.IsOpen)
            {
                this.IsSelected = false;
            }
        }

        /// <inheritdoc/>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            this.EnsureRegistered();
        }

        /// <inheritdoc/>
        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            DockSite site = this.DockSite;
            if (site != null && e.OriginalSource == this)
            {
                site.OnWindowSelected(this);
            }
        }

        /// <inheritdoc/>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // A middle click on the tab closes the window, as in the docking library.
            if (e.ChangedButton == MouseButton.Middle)
            {
                this.Close();
                e.Handled = true;
                return;
            }
            base.OnMouseDown(e);
        }

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DockingWindow)d).m_TitleText.Text = e.NewValue as string;
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (DockingWindow)d;
            if (window.m_IsSettingOpen)
            {
                return;
            }
            DockSite site = window.DockSite;
            if (site == null)
            {
                window.UpdateVisibility();
                return;
            }
            if ((bool)e.NewValue)
            {
                site.OpenWindow(window);
            }
            else if (!site.CloseWindow(window))
            {
                // The close was cancelled: the window stays open.
                window.SetOpenSilently(true);
            }
        }

        #endregion
    }
}
