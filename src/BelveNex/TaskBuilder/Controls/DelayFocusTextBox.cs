/*
 * A TextBox that, when IsFocused changes to true, waits FocusDelay milliseconds off the UI thread
 * and then selects all its text and takes keyboard focus. Changing IsFocused to false does
 * nothing, so it must go back to false before another true can trigger again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace BelveNex.TaskBuilder.Controls
{
    public class DelayFocusTextBox: TextBox
    {
        public int FocusDelay
        {
            get { return (int)GetValue(FocusDelayProperty); }
            set { SetValue(FocusDelayProperty, value); }
        }

        /// <summary>
        /// This declaration hides the inherited read-only UIElement.IsFocused.
        /// </summary>
        public bool IsFocused
        {
            get { return (bool)GetValue(IsFocusedProperty); }
            set { SetValue(IsFocusedProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the default is 0 and there is no wait.
        /// </summary>
        public static DependencyProperty FocusDelayProperty =
            DependencyProperty.Register("FocusDelay", typeof(int), typeof(DelayFocusTextBox));

        public static DependencyProperty IsFocusedProperty =
            DependencyProperty.Register("IsFocused", typeof(bool), typeof(DelayFocusTextBox), new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));


        static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var txtBox = (DelayFocusTextBox)d;
                // Read here on the UI thread, because the pool thread below cannot read dependency
                // properties.
                var delay = txtBox.FocusDelay;
                // Sleeping on a pool thread keeps the UI responsive during the delay.
                Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(delay);
                    // Control methods must run on the dispatcher thread, and Invoke blocks the
                    // pool thread until they finish.
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new System.Action(() =>
                        {
                            txtBox.SelectAll();
                            txtBox.Focus();
                        }));
                    });
            }
        }


        static DelayFocusTextBox()
        {
            // Makes theme style lookup use this type rather than TextBox.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DelayFocusTextBox), new FrameworkPropertyMetadata(typeof(DelayFocusTextBox)));
        }
    }
}
