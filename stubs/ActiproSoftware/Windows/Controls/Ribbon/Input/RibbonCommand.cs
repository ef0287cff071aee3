// Stand-in for the ribbon command of the ribbon library
// (ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommand): a WPF RoutedUICommand that also
// carries the caption, large and small images shown by ribbon controls, and a Tag holding the
// KeyBinding of its first key gesture. Its InputGestures raise the handlers of CommandBindings for
// it, as for any routed command.
using System;
using System.Linq;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.Ribbon.Input
{
    /// <summary>
    /// A routed command with a caption and images.
    /// </summary>
    public class RibbonCommand : RoutedUICommand
    {
        #region Constructors

        /// <summary>
        /// Creates a command without caption or images.
        /// </summary>
        /// <param name="name">The command name.</param>
        /// <param name="ownerType">The type that owns the command.</param>
        public RibbonCommand(string name, Type ownerType)
            : this(name, ownerType, null, null, null)
        {
        }

        /// <summary>
        /// Creates a command with a caption.
        /// </summary>
        public RibbonCommand(string name, Type ownerType, string label)
            : this(name, ownerType, label, null, null)
        {
        }

        /// <summary>
        /// Creates a command with a caption and a large image.
        /// </summary>
        public RibbonCommand(string name, Type ownerType, string label, string imageSourceLargeUri)
            : this(name, ownerType, label, imageSourceLargeUri, null)
        {
        }

        /// <summary>
        /// Creates a command with a caption and large and small images (pack paths or null).
        /// </summary>
        public RibbonCommand(string name, Type ownerType, string label, string imageSourceLargeUri, string imageSourceSmallUri)
            : base(label ?? string.Empty, name, ownerType)
        {
            this.UIProvider = new RibbonCommandUIProvider(label, imageSourceLargeUri, imageSourceSmallUri);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the KeyBinding of the command's first key gesture, or null when it has none.
        /// </summary>
        public object Tag
        {
            get { return this.InputGestures.OfType<KeyGesture>().Select(g => new KeyBinding(this, g)).FirstOrDefault(); }
        }

        /// <summary>
        /// Gets the caption and images of the command.
        /// </summary>
        internal RibbonCommandUIProvider UIProvider { get; private set; }

        #endregion
    }
}
