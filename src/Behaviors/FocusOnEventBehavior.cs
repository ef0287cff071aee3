/*
 * Moves keyboard focus to a target control when a toggle button is checked or a button is clicked.
 * Setting FocusOnCheck or FocusOnClick on a button both stores the target control on that button
 * and subscribes to its Checked or Click event. When the event fires, the handler reads the target
 * back from the same button and queues its Focus call on the target's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace AutoMate.TaskBuilder.Behaviors
{
    public class FocusOnEventBehavior
    {
        #region FocusOnCheck DependencyProperty

        public static readonly DependencyProperty FocusOnCheckProperty =
            DependencyProperty.RegisterAttached("FocusOnCheck", typeof(Control), typeof(FocusOnEventBehavior), 
                new UIPropertyMetadata(null, FocusOnCheckPropertyChanged));

        public static Control GetFocusOnCheck(ToggleButton button)
        {
            return (Control)button.GetValue(FocusOnCheckProperty);
        }

        public static void SetFocusOnCheck(ToggleButton button, Control value)
        {
            button.SetValue(FocusOnCheckProperty, value);
        }

        public static void FocusOnCheckPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var buttonBase = sender as ToggleButton;

            if (buttonBase != null)
                buttonBase.Checked += OnButtonChecked;
            else
                buttonBase.Checked -= OnButtonChecked;
        }

        /// <summary>
        /// Focus is queued with BeginInvoke instead of being called directly, so it runs after the
        /// current Checked handling has returned. If no target is set on the button, nothing is
        /// queued.
        /// </summary>
        static void OnButtonChecked(object sender, RoutedEventArgs e)
        {
            Control targetControl = GetFocusOnCheck(sender as ToggleButton);
            if (targetControl != null)
                targetControl.Dispatcher.BeginInvoke(new Action(() => targetControl.Focus()));
        }

        #endregion

        #region FocusOnClick DependencyProperty

        public static Control GetFocusOnClick(Button button)
        {
            return (Control)button.GetValue(FocusOnClickProperty);
        }

        public static void SetFocusOnClick(Button button, Control value)
        {
            button.SetValue(FocusOnClickProperty, value);
        }

        public static readonly DependencyProperty FocusOnClickProperty =
            DependencyProperty.RegisterAttached("FocusOnClick", typeof(Control), typeof(FocusOnEventBehavior), 
                new UIPropertyMetadata(null, FocusOnClickPropertyChanged));

        public static void FocusOnClickPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var buttonBase = sender as Button;

            if (buttonBase != null)
                buttonBase.Click += OnButtonClicked;
            else
                buttonBase.Click -= OnButtonClicked;
        }

        /// <summary>
        /// Mirrors the check handler: it reads the target stored on the clicked Button and queues
        /// its Focus call once the Click handling is done.
        /// </summary>
        static void OnButtonClicked(object sender, RoutedEventArgs e)
        {
            Control targetControl = GetFocusOnClick(sender as Button);
            if (targetControl != null)
                targetControl.Dispatcher.BeginInvoke(new Action(() => targetControl.Focus()));
        }

        #endregion
    }
}
