// Stand-in for the document reference of the shared controls library
// (ActiproSoftware.Windows.DocumentManagement.DocumentReference): a recent documents entry for a
// location.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;

namespace ActiproSoftware.Windows.DocumentManagement
{
    /// <summary>
    /// A reference to a document by its location.
    /// </summary>
    public class DocumentReference : IDocumentReference, INotifyPropertyChanged
    {
        #region Fields

        private string m_Description;
        private ImageSource m_ImageSourceLarge;
        private ImageSource m_ImageSourceSmall;
        private bool m_IsPinnedRecentDocument;
        private DateTime m_LastOpenedDateTime;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a reference to the document at a location.
        /// </summary>
        /// <param name="location">The document's location.</param>
        public DocumentReference(Uri location)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }
            this.Location = location;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <inheritdoc/>
        public Uri Location { get; private set; }

        /// <inheritdoc/>
        public string Name
        {
            get
            {
                string path = this.Location.IsAbsoluteUri ? (this.Location.IsFile ? this.Location.LocalPath : this.Location.AbsolutePath) : this.Location.OriginalString;
                string name = Path.GetFileName(path);
                return string.IsNullOrEmpty(name) ? this.Location.OriginalString : name;
            }
        }

        /// <inheritdoc/>
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; this.OnPropertyChanged("Description"); }
        }

        /// <inheritdoc/>
        public ImageSource ImageSourceLarge
        {
            get { return m_ImageSourceLarge; }
            set { m_ImageSourceLarge = value; this.OnPropertyChanged("ImageSourceLarge"); }
        }

        /// <inheritdoc/>
        public ImageSource ImageSourceSmall
        {
            get { return m_ImageSourceSmall; }
            set { m_ImageSourceSmall = value; this.OnPropertyChanged("ImageSourceSmall"); }
        }

        /// <inheritdoc/>
        public bool IsPinnedRecentDocument
        {
            get { return m_IsPinnedRecentDocument; }
            set { m_IsPinnedRecentDocument = value; this.OnPropertyChanged("IsPinnedRecentDocument"); }
        }

        /// <inheritdoc/>
        public DateTime LastOpenedDateTime
        {
            get { return m_LastOpenedDateTime; }
            set { m_LastOpenedDateTime = value; this.OnPropertyChanged("LastOpenedDateTime"); }
        }

        #endregion

        #region Methods

        private void OnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
