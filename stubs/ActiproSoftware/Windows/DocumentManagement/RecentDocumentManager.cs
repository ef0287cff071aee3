// Stand-in for the recent documents manager of the shared controls library
// (ActiproSoftware.Windows.DocumentManagement.RecentDocumentManager), built on a plain WPF
// ItemsControl: it holds the recent documents list, writes it to an XML string and reads it back,
// and shows it (pinned first, then most recently opened) as buttons that run
// ApplicationCommands.Open with the clicked IDocumentReference as parameter.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace ActiproSoftware.Windows.DocumentManagement
{
    /// <summary>
    /// Keeps and shows a list of recently opened documents.
    /// </summary>
    public class RecentDocumentManager : ItemsControl
    {
        #region Fields

        private const string RootElementName = "RecentDocuments";
        private const string DocumentElementName = "Document";

        private readonly ObservableCollection<IDocumentReference> m_Documents = new ObservableCollection<IDocumentReference>();
        private readonly ListCollectionView m_View;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an empty manager.
        /// </summary>
        public RecentDocumentManager()
        {
            this.MaxDocumentCount = 20;
            m_View = new ListCollectionView(m_Documents);
            m_View.SortDescriptions.Add(new SortDescription("IsPinnedRecentDocument", ListSortDirection.Descending));
            m_View.SortDescriptions.Add(new SortDescription("LastOpenedDateTime", ListSortDirection.Descending));
            this.ItemsSource = m_View;
            this.ItemTemplate = CreateItemTemplate();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the recent documents.
        /// </summary>
        public ObservableCollection<IDocumentReference> Documents
        {
            get { return m_Documents; }
        }

        /// <summary>
        /// Gets or sets how many unpinned documents are kept; older ones are dropped when a
        /// document is opened.
        /// </summary>
        public int MaxDocumentCount { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the entry for a location, or null.
        /// </summary>
        /// <param name="location">The document's location.</param>
        public IDocumentReference GetDocumentReference(Uri location)
        {
            if (location == null)
            {
                return null;
            }
            return m_Documents.FirstOrDefault(d => d.Location != null && Uri.Compare(d.Location, location, UriComponents.AbsoluteUri, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Marks the entry for a location as opened now, moving it to the top of the unpinned
        /// entries; a location without entry is ignored.
        /// </summary>
        /// <param name="location">The document's location.</param>
        public void NotifyDocumentOpened(Uri location)
        {
            IDocumentReference document = this.GetDocumentReference(location);
            if (document != null)
            {
                document.LastOpenedDateTime = DateTime.Now;
                this.TrimDocuments();
                m_View.Refresh();
            }
        }

        /// <summary>
        /// Writes the list as an XML document.
        /// </summary>
        /// <returns>e.g. &lt;RecentDocuments&gt;&lt;Document Location="c:\a.aml" LastOpened="..." IsPinned="false" .../&gt;&lt;/RecentDocuments&gt;</returns>
        public string Serialize()
        {
            var root = new XElement(RootElementName);
            foreach (IDocumentReference document in m_Documents)
            {
                var element = new XElement(DocumentElementName,
                    new XAttribute("Location", document.Location.OriginalString),
                    new XAttribute("LastOpened", document.LastOpenedDateTime.ToString("o", CultureInfo.InvariantCulture)),
                    new XAttribute("IsPinned", document.IsPinnedRecentDocument));
                if (document.Description != null)
                {
                    element.Add(new XAttribute("Description", document.Description));
                }
                string small = GetImageUri(document.ImageSourceSmall);
                if (small != null)
                {
                    element.Add(new XAttribute("ImageSmall", small));
                }
                string large = GetImageUri(document.ImageSourceLarge);
                if (large != null)
                {
                    element.Add(new XAttribute("ImageLarge", large));
                }
                root.Add(element);
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Replaces the list with one written by <see cref="Serialize"/>.
        /// </summary>
        /// <param name="data">The XML document.</param>
        public void Deserialize(string data)
        {
            XElement root = XElement.Parse(data);
            if (root.Name.LocalName != RootElementName)
            {
                throw new FormatException("The string is not a recent documents list.");
            }
            m_Documents.Clear();
            foreach (XElement element in root.Elements(DocumentElementName))
            {
                string location = (string)element.Attribute("Location");
                if (string.IsNullOrEmpty(location))
                {
                    continue;
                }
                var document = new DocumentReference(new Uri(location, UriKind.RelativeOrAbsolute))
                {
                    Description = (string)element.Attribute("Description"),
                    IsPinnedRecentDocument = (bool?)element.Attribute("IsPinned") ?? false,
                    ImageSourceSmall = LoadImage((string)element.Attribute("ImageSmall")),
                    ImageSourceLarge = LoadImage((string)element.Attribute("ImageLarge"))
                };
                DateTime lastOpened;
                if (DateTime.TryParse((string)element.Attribute("LastOpened"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastOpened))
                {
                    document.LastOpenedDateTime = lastOpened;
                }
                m_Documents.Add(document);
            }
            m_View.Refresh();
        }

        /// <summary>
        /// Drops the oldest unpinned entries beyond <see cref="MaxDocumentCount"/>.
        /// </summary>
        private void TrimDocuments()
        {
            var surplus = m_Documents.Where(d => !d.IsPinnedRecentDocument)
                .OrderByDescending(d => d.LastOpenedDateTime)
                .Skip(Math.Max(0, this.MaxDocumentCount))
                .ToList();
            foreach (IDocumentReference document in surplus)
            {
                m_Documents.Remove(document);
            }
        }

        private static string GetImageUri(ImageSource image)
        {
            var bitmap = image as BitmapImage;
            return bitmap != null && bitmap.UriSource != null ? bitmap.UriSource.OriginalString : null;
        }

        private static ImageSource LoadImage(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return null;
            }
            try
            {
                return new BitmapImage(new Uri(uri, UriKind.RelativeOrAbsolute));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Each entry is a flat button with the small image and name (location as tooltip) that
        /// runs ApplicationCommands.Open for the entry.
        /// </summary>
        private static DataTemplate CreateItemTemplate()
        {
            var button = new FrameworkElementFactory(typeof(System.Windows.Controls.Button));
            button.SetValue(System.Windows.Controls.Button.CommandProperty, ApplicationCommands.Open);
            button.SetBinding(System.Windows.Controls.Button.CommandParameterProperty, new Binding());
            button.SetBinding(FrameworkElement.ToolTipProperty, new Binding("Location"));
            button.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
            button.SetValue(Control.BackgroundProperty, Brushes.Transparent);
            button.SetValue(Control.BorderThicknessProperty, new Thickness(0));
            button.SetValue(Control.PaddingProperty, new Thickness(4, 2, 4, 2));

            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding("ImageSourceSmall"));
            image.SetValue(FrameworkElement.WidthProperty, 16.0);
            image.SetValue(FrameworkElement.HeightProperty, 16.0);
            image.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 6, 0));
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            panel.AppendChild(image);
            panel.AppendChild(text);
            button.AppendChild(panel);

            return new DataTemplate { VisualTree = button };
        }

        #endregion
    }
}
