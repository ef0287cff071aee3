using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace BelveNex.TaskBuilder.Controls
{
    /// <summary>
    /// Custom button style for use within the <see cref="ApplicationMenu"/>.
    /// </summary>
    public class BackstageButton : Button
    {
        /// <summary>
        /// This adds no behaviour to the ribbon Button. The separate type lets styles target it.
        /// </summary>
        public BackstageButton()
        {
        }
    }
}
