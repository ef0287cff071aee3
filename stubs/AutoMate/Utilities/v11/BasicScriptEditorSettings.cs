// Stand-in for the script editor window settings of the AutoMate.Utilities.v11 library: the editor
// font and the size and state of its window, kept in the user preferences file.

using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Xml.Serialization;

namespace AutoMate.Utilities.v11
{
    /// <summary>
    /// The settings of the script editor window. The font is saved through <see cref="FontText"/>,
    /// because a font object cannot be written to XML as it is.
    /// </summary>
    public class BasicScriptEditorSettings
    {
        #region Properties
        /// <summary>
        /// Gets or sets the editor font; null means the editor's own font.
        /// </summary>
        [XmlIgnore]
        public Font Font { get; set; }

        /// <summary>
        /// Gets or sets the editor font as text (for example "Consolas, 10pt"), for saving.
        /// </summary>
        public string FontText
        {
            get
            {
                return Font == null ? null : TypeDescriptor.GetConverter(typeof(Font)).ConvertToInvariantString(Font);
            }
            set
            {
                Font = string.IsNullOrEmpty(value) ? null : (Font)TypeDescriptor.GetConverter(typeof(Font)).ConvertFromInvariantString(value);
            }
        }

        /// <summary>
        /// Gets or sets the height of the editor window.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the width of the editor window.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the state of the editor window.
        /// </summary>
        public WindowState WindowState { get; set; }
        #endregion
    }
}
