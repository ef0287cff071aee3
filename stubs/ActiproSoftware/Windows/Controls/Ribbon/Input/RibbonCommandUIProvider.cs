// Stand-in for the command UI provider of the ribbon library
// (ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommandUIProvider): the label and the
// large and small images that ribbon controls show for a command.
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ActiproSoftware.Windows.Controls.Ribbon.Input
{
    /// <summary>
    /// The caption and images shown for a command.
    /// </summary>
    public class RibbonCommandUIProvider
    {
        #region Fields

        private readonly string m_ImageSourceLargeUri;
        private readonly string m_ImageSourceSmallUri;
        private ImageSource m_ImageSourceLarge;
        private ImageSource m_ImageSourceSmall;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a provider.
        /// </summary>
        /// <param name="label">The caption.</param>
        /// <param name="imageSourceLargeUri">The 32x32 image, a pack path such as "/Assembly;component/x_32.png", or null.</param>
        /// <param name="imageSourceSmallUri">The 16x16 image, or null.</param>
        public RibbonCommandUIProvider(string label, string imageSourceLargeUri, string imageSourceSmallUri)
        {
            this.Label = label;
            m_ImageSourceLargeUri = imageSourceLargeUri;
            m_ImageSourceSmallUri = imageSourceSmallUri;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets the large image, loaded on first use; null when there is none or it cannot load.
        /// </summary>
        public ImageSource ImageSourceLarge
        {
            get
            {
                if (m_ImageSourceLarge == null)
                {
                    m_ImageSourceLarge = LoadImage(m_ImageSourceLargeUri);
                }
                return m_ImageSourceLarge;
            }
        }

        /// <summary>
        /// Gets the small image, loaded on first use; null when there is none or it cannot load.
        /// </summary>
        public ImageSource ImageSourceSmall
        {
            get
            {
                if (m_ImageSourceSmall == null)
                {
                    m_ImageSourceSmall = LoadImage(m_ImageSourceSmallUri);
                }
                return m_ImageSourceSmall;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads an image from a pack path of the running application.
        /// </summary>
        private static ImageSource LoadImage(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            try
            {
                Uri uri = path.StartsWith("/", StringComparison.Ordinal)
                    ? new Uri("pack://application:,,," + path, UriKind.Absolute)
                    : new Uri(path, UriKind.RelativeOrAbsolute);
                var image = new BitmapImage(uri);
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
