using System.Windows.Controls;

namespace AutoMate.TaskBuilder.Controls
{
    /// <summary>
    /// The text box in which the name of a tree item (a My Actions entry) is edited in place.
    /// </summary>
    public class TreeViewEditBox : TextBox
    {
        #region Public Methods
        /// <summary>
        /// After the given delay in milliseconds, gives the box the keyboard focus and selects its
        /// text, so typing replaces the name.
        /// </summary>
        public void StartEditMode(int delay)
        {
            EditModeStarter.Start(this, delay);
        }
        #endregion
    }
}
