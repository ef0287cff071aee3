/*
 * A popup that closes itself a set number of milliseconds after it opens. DelayInterval is a
 * dependency property that defaults to 2000. Each Opened event starts a new dispatcher timer, and
 * the first tick of that timer sets IsOpen to false and stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace BelveNex.TaskBuilder.Controls
{
    /// <summary>
    /// Custom popup that auto closes after a certain interval. The default interval is 2,000 milliseconds (2 seconds).
    /// </summary>
    public class AutoCloseDelayedPopup : Popup
    {
        public static readonly DependencyProperty DelayIntervalProperty =
            DependencyProperty.Register("DelayInterval", typeof(int), typeof(AutoCloseDelayedPopup), new FrameworkPropertyMetadata(2000));

        public int DelayInterval
        {
            get { return (int)GetValue(DelayIntervalProperty); }
            set { SetValue(DelayIntervalProperty, value); }
        }


        static AutoCloseDelayedPopup()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(AutoCloseDelayedPopup), new FrameworkPropertyMetadata(typeof(AutoCloseDelayedPopup)));
        }

        public AutoCloseDelayedPopup()
        {
            // With StaysOpen true, clicks outside the popup do not close it, so the timer is what
            // closes it.
            StaysOpen = true;
            Opened += AutoCloseDelayedPopup_Opened;
           
        }
        private void AutoCloseDelayedPopup_Opened(object sender, EventArgs e)
        {
            var timer = new DispatcherTimer();
            // The interval is read when the popup opens, so changing DelayInterval while it is
            // open only affects the next opening.
            timer.Interval = TimeSpan.FromMilliseconds(DelayInterval);
            timer.Start();

            // The handler can be attached after Start because ticks are raised later on this same
            // dispatcher thread.
            timer.Tick += (o, args) =>
            {
                IsOpen = false;
                timer.Stop();
            };
        }

    }
}
