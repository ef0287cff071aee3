// Stand-in for the ribbon button of the ribbon library
// (ActiproSoftware.Windows.Controls.Ribbon.Controls.Button), built on a plain WPF Button. Unless
// its Content is set, it shows an image and a caption: its own Label and ImageSourceSmall /
// ImageSourceLarge, or else those of its Command (a RibbonCommand, or a command registered with
// RibbonCommandUIManager). Its tooltip is left to the application.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.Input;

namespace ActiproSoftware.Windows.Controls.Ribbon.Controls
{
    /// <summary>
    /// A ribbon button showing a command's caption and image.
    /// </summary>
    public class Button : System.Windows.Controls.Button
    {
        #region Fields

        /// <summary>
        /// The Label dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(Button), new FrameworkPropertyMetadata(null, OnAppearanceChanged));

        /// <summary>
        /// The ImageSourceLarge dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageSourceLargeProperty = DependencyProperty.Register("ImageSourceLarge", typeof(ImageSource), typeof(Button), new FrameworkPropertyMetadata(null, OnAppearanceChanged));

        /// <summary>
        /// The ImageSourceSmall dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageSourceSmallProperty = DependencyProperty.Register("ImageSourceSmall", typeof(ImageSource), typeof(Button), new FrameworkPropertyMetadata(null, OnAppearanceChanged));

        /// <summary>
        /// The IsLarge dependency property: whether the large image is shown above the caption.
        /// </summary>
        public static readonly DependencyProperty IsLargeProperty = DependencyProperty.Register("IsLarge", typeof(bool), typeof(Button), new FrameworkPropertyMetadata(false, OnAppearanceChanged));

        private object m_GeneratedContent;
        private bool m_IsGenerating;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a flat ribbon button.
        /// </summary>
        public Button()
        {
            this.Background = Brushes.Transparent;
            this.BorderThickness = new Thickness(0);
            this.Padding = new Thickness(3);
            this.Margin = new Thickness(1);
            this.Loaded += (s, e) => this.UpdateAppearance();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the caption; when null, the command's caption is shown.
        /// </summary>
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Gets or sets the large image; when null, the command's is shown.
        /// </summary>
        public ImageSource ImageSourceLarge
        {
            get { return (ImageSource)GetValue(ImageSourceLargeProperty); }
            set { SetValue(ImageSourceLargeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the small image; when null, the command's is shown.
        /// </summary>
        public ImageSource ImageSourceSmall
        {
            get { return (ImageSource)GetValue(ImageSourceSmallProperty); }
            set { SetValue(ImageSourceSmallProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the button shows its large image above the caption.
        /// </summary>
        public bool IsLarge
        {
            get { return (bool)GetValue(IsLargeProperty); }
            set { SetValue(IsLargeProperty, value); }
        }

        #endregion

        #region Methods

        /// <inheritdoc/>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == CommandProperty)
            {
                this.UpdateAppearance();
            }
        }

        /// <summary>
        /// Builds the image-and-caption content, unless the Content was set from outside.
        /// </summary>
        protected virtual void UpdateAppearance()
        {
            if (m_IsGenerating || (this.Content != null && this.Content != m_GeneratedContent))
            {
                return;
            }
            RibbonCommandUIProvider provider = RibbonCommandUIManager.GetUIProvider(this.Command);
            string label = this.Label ?? (provider != null ? provider.Label : null);
            ImageSource image = this.IsLarge
                ? (this.ImageSourceLarge ?? (provider != null ? provider.ImageSourceLarge : null))
                : (this.ImageSourceSmall ?? (provider != null ? provider.ImageSourceSmall : null));

            var panel = new StackPanel { Orientation = this.IsLarge ? Orientation.Vertical : Orientation.Horizontal };
            if (image != null)
            {
                double size = this.IsLarge ? 32 : 16;
                panel.Children.Add(new Image { Source = image, Width = size, Height = size, HorizontalAlignment = HorizontalAlignment.Center });
            }
            if (!string.IsNullOrEmpty(label))
            {
                panel.Children.Add(new TextBlock
                {
                    Text = label,
                    Margin = this.IsLarge ? new Thickness(0, 2, 0, 0) : new Thickness(4, 0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                });
            }

            m_IsGenerating = true;
            try
            {
                m_GeneratedContent = panel;
                this.Content = panel;
            }
            finally
            {
                m_IsGenerating = false;
            }
        }

        private static void OnAppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Button)d).UpdateAppearance();
        }

        #endregion
    }
}
