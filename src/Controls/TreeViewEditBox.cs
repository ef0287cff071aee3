using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.Controls
{
    /// <summary>
    /// The text box in which the name of a tree item (a My Actions entry) is edited in place.
    /// Enter or leaving the box keeps the typed name, Escape drops it; either way the box closes
    /// until its item is put in edit mode again.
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

        #region Protected Methods
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                EndEdit(e.Key == Key.Enter);
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (IsVisible)
            {
                EndEdit(true);
            }
        }
        #endregion

        #region Private Methods
        private void EndEdit(bool keepName)
        {
            if (keepName)
            {
                GetBindingExpression(TextProperty)?.UpdateSource();
            }
            else
            {
                GetBindingExpression(TextProperty)?.UpdateTarget();
            }
            SetCurrentValue(VisibilityProperty, Visibility.Collapsed);
        }
        #endregion
    }
}
