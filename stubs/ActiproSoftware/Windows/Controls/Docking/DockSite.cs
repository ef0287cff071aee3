// Stand-in for the dock site of the docking library
// (ActiproSoftware.Windows.Controls.Docking.DockSite), built on a plain WPF ContentControl. Its
// Content is any layout (e.g. a Grid) holding ToolWindowContainers of ToolWindows and one
// Workspace; the Workspace shows the DocumentWindows as tabs. A DocumentWindow is generated for
// each item of DocumentItemsSource (DataContext and Content = the item, styled by
// DocumentItemContainerStyle). Opening, closing and activating windows raise WindowsOpened,
// WindowsClosing (cancelable), WindowsClosed and WindowActivated; each window raises
// WindowRegistered when the site takes it in. Drag and drop are the element's own DragOver and
// Drop events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Docking
{
    /// <summary>
    /// Hosts tool windows and a workspace of document windows.
    /// </summary>
    public class DockSite : ContentControl
    {
        #region Fields

        /// <summary>
        /// The DocumentItemsSource dependency property: one document window per item.
        /// </summary>
        public static readonly DependencyProperty DocumentItemsSourceProperty = DependencyProperty.Register("DocumentItemsSource", typeof(IEnumerable), typeof(DockSite), new FrameworkPropertyMetadata(null, OnDocumentItemsSourceChanged));

        /// <summary>
        /// The DocumentItemContainerStyle dependency property: the style of generated document windows.
        /// </summary>
        public static readonly DependencyProperty DocumentItemContainerStyleProperty = DependencyProperty.Register("DocumentItemContainerStyle", typeof(Style), typeof(DockSite), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The DocumentItemTemplate dependency property: the template of generated document windows' content.
        /// </summary>
        public static readonly DependencyProperty DocumentItemTemplateProperty = DependencyProperty.Register("DocumentItemTemplate", typeof(DataTemplate), typeof(DockSite), new FrameworkPropertyMetadata(null));

        private readonly List<ToolWindow> m_ToolWindows = new List<ToolWindow>();
        private readonly List<DocumentWindow> m_DocumentWindows = new List<DocumentWindow>();
        private readonly Dictionary<object, DocumentWindow> m_ItemContainers = new Dictionary<object, DocumentWindow>();
        private Workspace m_Workspace;
        private DockingWindow m_ActiveWindow;

        #endregion

        #region Events

        /// <summary>
        /// Raised when a window is brought to the front.
        /// </summary>
        public event EventHandler<DockingWindowEventArgs> WindowActivated;

        /// <summary>
        /// Raised when the site takes in a window (declared or generated for an item).
        /// </summary>
        public event EventHandler<DockingWindowEventArgs> WindowRegistered;

        /// <summary>
        /// Raised before windows close; setting Cancel keeps them open.
        /// </summary>
        public event EventHandler<DockingWindowsEventArgs> WindowsClosing;

        /// <summary>
        /// Raised after windows closed.
        /// </summary>
        public event EventHandler<DockingWindowsEventArgs> WindowsClosed;

        /// <summary>
        /// Raised after windows opened.
        /// </summary>
        public event EventHandler<DockingWindowsEventArgs> WindowsOpened;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an empty dock site.
        /// </summary>
        public DockSite()
        {
            this.Focusable = false;
            this.Loaded += (s, e) => this.FindWindows(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the items for which document windows are generated.
        /// </summary>
        public IEnumerable DocumentItemsSource
        {
            get { return (IEnumerable)GetValue(DocumentItemsSourceProperty); }
            set { SetValue(DocumentItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style applied to generated document windows.
        /// </summary>
        public Style DocumentItemContainerStyle
        {
            get { return (Style)GetValue(DocumentItemContainerStyleProperty); }
            set { SetValue(DocumentItemContainerStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the template of generated document windows' content; when null, the
        /// item's implicit DataTemplate applies.
        /// </summary>
        public DataTemplate DocumentItemTemplate
        {
            get { return (DataTemplate)GetValue(DocumentItemTemplateProperty); }
            set { SetValue(DocumentItemTemplateProperty, value); }
        }

        /// <summary>
        /// Gets the tool windows of the site, open or closed.
        /// </summary>
        public ReadOnlyCollection<ToolWindow> ToolWindows
        {
            get
            {
                this.FindWindows(this);
                return new ReadOnlyCollection<ToolWindow>(m_ToolWindows.ToList());
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Takes a window in: it is listed, shown in its place (document windows in the
        /// Workspace) and WindowRegistered is raised.
        /// </summary>
        internal void RegisterWindow(DockingWindow window)
        {
            if (m_ToolWindows.Contains(window) || m_DocumentWindows.Contains(window))
            {
                return;
            }
            window.AttachToSite(this);
            var toolWindow = window as ToolWindow;
            if (toolWindow != null)
            {
                m_ToolWindows.Add(toolWindow);
            }
            else
            {
                var documentWindow = (DocumentWindow)window;
                m_DocumentWindows.Add(documentWindow);
                this.ShowInWorkspace(documentWindow);
            }
            window.UpdateVisibility();

            var handler = this.WindowRegistered;
            if (handler != null)
            {
                handler(this, new DockingWindowEventArgs(window));
            }
        }

        /// <summary>
        /// Makes the workspace the document area and moves the document windows into it.
        /// </summary>
        internal void RegisterWorkspace(Workspace workspace)
        {
            if (m_Workspace == workspace)
            {
                return;
            }
            m_Workspace = workspace;
            foreach (DocumentWindow window in m_DocumentWindows)
            {
                this.ShowInWorkspace(window);
            }
        }

        /// <summary>
        /// Shows an opened window and raises WindowsOpened.
        /// </summary>
        internal void OpenWindow(DockingWindow window)
        {
            window.UpdateVisibility();
            if (window.Visibility == Visibility.Visible)
            {
                window.IsSelected = true;
            }
            var handler = this.WindowsOpened;
            if (handler != null)
            {
                handler(this, new DockingWindowsEventArgs(new List<DockingWindow> { window }));
            }
        }

        /// <summary>
        /// Raises WindowsClosing and, unless cancelled, hides the window and raises WindowsClosed.
        /// </summary>
        /// <returns>False when a handler cancelled the close.</returns>
        internal bool CloseWindow(DockingWindow window)
        {
            var closing = new DockingWindowsEventArgs(new List<DockingWindow> { window });
            var closingHandler = this.WindowsClosing;
            if (closingHandler != null)
            {
                closingHandler(this, closing);
            }
            if (closing.Cancel)
            {
                return false;
            }

            window.SetOpenSilently(false);
            if (m_ActiveWindow == window)
            {
                m_ActiveWindow = null;
            }
            if (window is DocumentWindow)
            {
                this.SelectNextDocument();
            }

            var closedHandler = this.WindowsClosed;
            if (closedHandler != null)
            {
                closedHandler(this, new DockingWindowsEventArgs(new List<DockingWindow> { window }));
            }
            return true;
        }

        /// <summary>
        /// Brings a window to the front and raises WindowActivated when the active window changes.
        /// </summary>
        internal void ActivateWindow(DockingWindow window)
        {
            if (!window.IsSelected)
            {
                window.IsSelected = true;
            }
            else
            {
                this.OnWindowSelected(window);
            }
        }

        /// <summary>
        /// Called when an open window's tab is selected.
        /// </summary>
        internal void OnWindowSelected(DockingWindow window)
        {
            if (!window.IsOpen || m_ActiveWindow == window)
            {
                return;
            }
            m_ActiveWindow = window;
            var handler = this.WindowActivated;
            if (handler != null)
            {
                handler(this, new DockingWindowEventArgs(window));
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Registers the workspace and the windows found below an element in the logical tree.
        /// </summary>
        private void FindWindows(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                var dependencyChild = child as DependencyObject;
                if (dependencyChild == null)
                {
                    continue;
                }
                if (child is Workspace)
                {
                    this.RegisterWorkspace((Workspace)child);
                    continue;
                }
                var window = child as DockingWindow;
                if (window != null)
                {
                    this.RegisterWindow(window);
                    continue;
                }
                this.FindWindows(dependencyChild);
            }
        }

        /// <summary>
        /// Adds a document window's tab to the workspace, if there is one.
        /// </summary>
        private void ShowInWorkspace(DocumentWindow window)
        {
            if (m_Workspace != null && !m_Workspace.DocumentTabs.Items.Contains(window))
            {
                m_Workspace.DocumentTabs.Items.Add(window);
            }
        }

        /// <summary>
        /// Selects the first open document window after the selected one closed.
        /// </summary>
        private void SelectNextDocument()
        {
            if (m_Workspace == null)
            {
                return;
            }
            var selected = m_Workspace.DocumentTabs.SelectedItem as DocumentWindow;
            if (selected != null && selected.IsOpen)
            {
                return;
            }
            DocumentWindow next = m_Workspace.DocumentTabs.Items.OfType<DocumentWindow>().FirstOrDefault(w => w.IsOpen);
            if (next != null)
            {
                next.IsSelected = true;
            }
        }

        /// <summary>
        /// Creates a closed document window for an item and registers it; if no WindowRegistered
        /// handler opened it, it is opened and activated.
        /// </summary>
        private void AddItemContainer(object item)
        {
            if (item == null || m_ItemContainers.ContainsKey(item))
            {
                return;
            }
            var window = new DocumentWindow();
            window.IsContainerForItem = true;
            window.SetOpenSilently(false);
            Style style = this.DocumentItemContainerStyle;
            if (style != null)
            {
                window.Style = style;
            }
            window.DataContext = item;
            window.Content = item;
            if (this.DocumentItemTemplate != null)
            {
                window.ContentTemplate = this.DocumentItemTemplate;
            }
            if (window.Title == null)
            {
                window.Title = item.ToString();
            }
            m_ItemContainers.Add(item, window);
            this.RegisterWindow(window);
            if (!window.IsOpen && m_ItemContainers.ContainsKey(item))
            {
                window.Activate(true);
            }
        }

        /// <summary>
        /// Removes the document window of an item that left the source, without close events.
        /// </summary>
        private void RemoveItemContainer(object item)
        {
            DocumentWindow window;
            if (item == null || !m_ItemContainers.TryGetValue(item, out window))
            {
                return;
            }
            m_ItemContainers.Remove(item);
            m_DocumentWindows.Remove(window);
            if (m_ActiveWindow == window)
            {
                m_ActiveWindow = null;
            }
            if (m_Workspace != null)
            {
                m_Workspace.DocumentTabs.Items.Remove(window);
            }
            this.SelectNextDocument();
        }

        /// <summary>
        /// Brings the generated windows in line with the current items.
        /// </summary>
        private void SyncItemContainers()
        {
            IEnumerable source = this.DocumentItemsSource;
            var items = source == null ? new List<object>() : source.Cast<object>().ToList();
            foreach (object oldItem in m_ItemContainers.Keys.Where(k => !items.Contains(k)).ToList())
            {
                this.RemoveItemContainer(oldItem);
            }
            foreach (object item in items)
            {
                this.AddItemContainer(item);
            }
        }

        private void DocumentItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(this.SyncItemContainers));
                return;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object item in e.NewItems)
                    {
                        this.AddItemContainer(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object item in e.OldItems)
                    {
                        this.RemoveItemContainer(item);
                    }
                    break;
                default:
                    this.SyncItemContainers();
                    break;
            }
        }

        private static void OnDocumentItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var site = (DockSite)d;
            var oldCollection = e.OldValue as INotifyCollectionChanged;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= site.DocumentItems_CollectionChanged;
            }
            var newCollection = e.NewValue as INotifyCollectionChanged;
            if (newCollection != null)
            {
                newCollection.CollectionChanged += site.DocumentItems_CollectionChanged;
            }
            site.SyncItemContainers();
        }

        #endregion
    }
}
