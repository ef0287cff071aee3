/*
 * Wraps a task attachment for editing in the builder, built either from a stored Attachment or
 * from a file URI whose bytes are read into memory. Name, description, date and source URI are
 * change-notifying properties. FileName and ContentSize are derived from the source URI and the
 * content, so the setters of those two values also raise notifications for the derived ones.
 * ToAttachment turns the edited values back into an Attachment that keeps the same uid.
 */
namespace AutoMate.TaskBuilder.ViewModels
{
    using AutoMate.Tasks;
    using AutoMate.Utilities.v11;
    using System;
    using System.IO;

    public class AttachmentViewModel : CollectionItemViewModelBase
    {
        #region Creation

        /// <summary>
        /// Passes null to the uid constructor, so the new instance gets a fresh braced GUID uid,
        /// the current time as its date and null content.
        /// </summary>
        public AttachmentViewModel()
            : this(null)
        {
        }
        
        /// <summary>
        /// Keeps the attachment's uid, so a later ToAttachment yields a record with the same
        /// identity; assigning Content raises ContentSize.
        /// </summary>
        public static AttachmentViewModel FromAttachment(Attachment attachment)
        {
            AttachmentViewModel viewModel = new AttachmentViewModel(attachment.Uid)
            {
                SourceUri = attachment.SourceUri,
                Name = attachment.Name,
                Description = attachment.Description,
                Date = attachment.DateAttached
            };
            viewModel.Content = attachment.Content;
            return viewModel;
        }

        /// <summary>
        /// Any exception from ChangeUri, such as an unreadable file, propagates and no view model
        /// is returned.
        /// </summary>
        public static AttachmentViewModel FromUri(Uri sourceUri)
        {
            AttachmentViewModel viewModel = new AttachmentViewModel();
            viewModel.ChangeUri(sourceUri);

            return viewModel;
        }
        
        #endregion

        #region Duplicate & convert back to Task attachment

        /// <summary>
        /// Copies only source URI, description and name; the copy gets a new uid, the current time
        /// as its date and null content, so its ContentSize is -1.
        /// </summary>
        public AttachmentViewModel Duplicate()
        {
            AttachmentViewModel viewModel = new AttachmentViewModel();
            viewModel.SourceUri = this.SourceUri;
            viewModel.Description = this.Description;
            viewModel.Name = this.Name;
            return viewModel;
        }

        /// <summary>
        /// Reads the backing fields directly, so building the record raises no change
        /// notifications.
        /// </summary>
        public Attachment ToAttachment()
        {
            Attachment attachment = new Attachment(this.Uid)
            {
                SourceUri = m_SourceUri,
                Name = m_Name,
                Description = m_Description,
                DateAttached = m_Date,
                Content = m_Content,
            };
            return attachment;
        }

        #endregion

        #region Properties

        /// <summary>
        /// SourceUri is assigned before the read, so if ReadAllBytes throws, SourceUri already
        /// holds newUri while Content keeps its previous value; the exception is then rethrown to
        /// the caller.
        /// </summary>
        public void ChangeUri(Uri newUri)
        {
            try
            {
                this.SourceUri = newUri;

                //Stores the file content into the attachment object.
                this.Content = FileUtilities.ReadAllBytes(newUri.LocalPath);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private byte[] m_Content;
        private DateTimeOffset m_Date;
        private string m_Name;
        private string m_Description;
        private Uri m_SourceUri;

        /// <summary>
        /// Initializes a new instance of the AttachmentViewModel class.
        /// </summary>
        /// <param name="uid">The unique identifier which identifies the attachment. If 
        /// param is null, a new uid is created.</param>
        public AttachmentViewModel(string uid)
        {
            this.m_Content = null;
            this.m_Date = DateTimeOffset.Now;
            // A null uid becomes a new GUID in its hyphenated text form wrapped in braces; any
            // non-null uid, even an empty one, is kept as given.
            this.Uid = uid ?? '{'+Guid.NewGuid().ToString()+'}';
        }

        public string Uid { get; private set; }

        public DateTimeOffset Date 
        { 
            get { return this.m_Date; } 
            set 
            {
                if (this.m_Date != value)
                {
                    this.m_Date = value;
                    RaisePropertyChanged("Date");
                }
            } 
        }

        public string Name 
        { 
            get { return this.m_Name; } 
            set 
            {
                if (!string.Equals(this.m_Name, value))
                {
                    this.m_Name = value;
                    this.RaisePropertyChanged("Name");
                }
            } 
        }

        public string Description 
        { 
            get { return this.m_Description; } 
            set 
            { 
                if (!string.Equals(this.m_Description, value))
                {
                    this.m_Description = value;
                    this.RaisePropertyChanged("Description");
                }
            } 
        }

        /// <summary>
        /// Only ChangeUri and the factory methods can set this; a change also raises FileName
        /// because that value is derived from this URI.
        /// </summary>
        public Uri SourceUri 
        { 
            get { return this.m_SourceUri; }
            private set
            {
                if (!object.Equals(this.m_SourceUri, value))
                {
                    this.m_SourceUri = value;
                    this.RaisePropertyChanged("SourceUri");
                    this.RaisePropertyChanged("FileName");
                }
            }
        }

        public string FileName 
        { 
            get 
            {
                // File name
                if (this.m_SourceUri.IsAbsoluteUri)
                {
                    return Path.GetFileName(this.m_SourceUri.LocalPath);
                }
                else
                {
                    return this.m_SourceUri.OriginalString;
                }
            } 
        }

        /// <summary>
        /// Gets the byte content of the attachment file.
        /// </summary>
        public byte[] Content
        {
            get { return m_Content; }
            set 
            { 
                // Raises ContentSize on every assignment, even of the same array; no notification
                // named Content is raised.
                m_Content = value;
                this.RaisePropertyChanged("ContentSize");
            }
        }

        /// <summary>
        /// Gets the size of the attachment in bytes.
        /// </summary>
        public int ContentSize
        {
            get
            {
                // -1 marks missing content and stays distinct from 0, which an empty file gives.
                if (m_Content != null)
                {
                    return m_Content.Length;
                }
                else
                {
                    return -1;
                }
            }
        }
        #endregion
    }
}
