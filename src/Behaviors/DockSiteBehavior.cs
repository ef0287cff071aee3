/*
 * Attached property that lets a binding open or close a docked tool window by its title. Setting
 * the property to a title flips IsOpen on the first DockSite tool window whose Title matches. The
 * find-and-replace window is also floated near the main window each time it opens.
 */
using ActiproSoftware.Windows.Controls.Docking;
using AutoMate.Resources.TaskBuilder;
using System.Windows;

namespace AutoMate.TaskBuilder.Behaviors
{
    public static class DockSiteBehavior
    {
        #region ToggleToolWindow
        /// <summary>
        /// Binds two-way by default. WPF calls the change callback only when the value differs, so
        /// setting the same title twice in a row toggles once. A null value is ignored, which lets
        /// the source clear the property between toggles without side effects.
        /// </summary>
        public static readonly DependencyProperty ToggleToolWindowProperty =
            DependencyProperty.RegisterAttached("ToggleToolWindow", typeof(string), typeof(DockSiteBehavior),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnToggleToolWindowChanged)));

        public static string GetToggleToolWindow(DependencyObject obj)
        {
            return obj.GetValue(ToggleToolWindowProperty).ToString();
        }

        public static void SetToggleToolWindow(DependencyObject obj, string value)
        {
            obj.SetValue(ToggleToolWindowProperty, value);
        }

        private static void OnToggleToolWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null) return;
            DockSite source = d as DockSite;

            if (source != null)
            {
                string newVal = e.NewValue.ToString();
                foreach (var toolWindow in source.ToolWindows)
                {
                    if (toolWindow.Title == newVal)
                    {
                        toolWindow.IsOpen = !toolWindow.IsOpen;
                        if (toolWindow.Title == R.FindAndReplaceTitle && toolWindow.IsOpen)
                        {
                            toolWindow.Float(App.GetMainWindowOffsetLocation(100, 100), new Size(445, 350));
                        }
                        return;
                    }
                }
            }
        }
        #endregion
    }
}
