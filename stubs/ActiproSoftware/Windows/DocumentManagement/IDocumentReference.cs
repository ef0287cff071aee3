// Stand-in for the document reference interface of the shared controls library
// (ActiproSoftware.Windows.DocumentManagement.IDocumentReference): one entry of a recent
// documents list.
using System;
using System.Windows.Media;

namespace ActiproSoftware.Windows.DocumentManagement
{
    /// <summary>
    /// A reference to a document in a recent documents list.
    /// </summary>
    public interface IDocumentReference
    {
        /// <summary>
        /// Gets the document's location.
        /// </summary>
        Uri Location { get; }

        /// <summary>
        /// Gets the display name (the file name of the location).
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets or sets a description of the document type.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets or sets the large image.
        /// </summary>
        ImageSource ImageSourceLarge { get; set; }

        /// <summary>
        /// Gets or sets the small image.
        /// </summary>
        ImageSource ImageSourceSmall { get; set; }

        /// <summary>
        /// Gets or sets whether the entry is pinned to the top of the list.
        /// </summary>
        bool IsPinnedRecentDocument { get; set; }

        /// <summary>
        /// Gets or sets when the document was last opened.
        /// </summary>
        DateTime LastOpenedDateTime { get; set; }
    }
}
