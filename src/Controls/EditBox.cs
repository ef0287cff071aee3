using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AutoMate.TaskBuilder.Controls
{
    /// <summary>
    /// The text box in which a step's AML is shown and edited.
    /// </summary>
    public class EditBox : TextBox
    {
        #region Public Methods
        /// <summary>
        /// After the given delay in milliseconds, gives the box the keyboard focus and selects its
        /// text, so typing replaces it. The delay lets the surrounding view finish its layout.
        /// </summary>
        public void StartEditMode(int delay)
        {
            EditModeStarter.Start(this, delay);
        }
        #endregion
    }

    /// <summary>
    /// Focuses a text box and selects its text once a delay has passed.
    /// </summary>
    internal static class EditModeStarter
    {
        internal static void Start(TextBox textBox, int delay)
        {
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Input, textBox.Dispatcher);
            timer.Interval = TimeSpan.FromMilliseconds(Math.Max(0, delay));
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                textBox.Focus();
                textBox.SelectAll();
            };
            timer.Start();
        }
    }
}
