// Stand-in for the task attachment of the AutoMate.Utilities.v11 library: a file kept inside a
// task, with its name, description, source and the date it was attached.

using System;

namespace AutoMate.Utilities.v11
{
    /// <summary>
    /// A file attached to a task; the file's bytes are kept in <see cref="Content"/>.
    /// </summary>
    public class Attachment
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the Attachment class.
        /// </summary>
        /// <param name="uid">The unique identifier of the attachment; when null a new one is made.</param>
        public Attachment(string uid)
        {
            Uid = uid ?? '{' + Guid.NewGuid().ToString() + '}';
            DateAttached = DateTimeOffset.Now;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the unique identifier of the attachment.
        /// </summary>
        public string Uid { get; private set; }

        /// <summary>
        /// Gets or sets the name of the attachment.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description of the attachment.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the file the attachment was read from.
        /// </summary>
        public Uri SourceUri { get; set; }

        /// <summary>
        /// Gets or sets when the file was attached.
        /// </summary>
        public DateTimeOffset DateAttached { get; set; }

        /// <summary>
        /// Gets or sets the bytes of the attached file.
        /// </summary>
        public byte[] Content { get; set; }
        #endregion
    }
}
