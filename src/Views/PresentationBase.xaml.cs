/*
 * Base for user controls hosted in a PresentationWindow. It gives them a ParentWindow dependency
 * property, set by the host, so the content can close its window or set its DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Base class for content shown inside a PresentationWindow
    /// </summary>
    public class PresentationBase : UserControl
    {
        #region Dependency Properties
        private static DependencyProperty ParentWindowProperty;
        #endregion

        #region Public Properties
        public Window ParentWindow
        {
            get { return (Window)GetValue(ParentWindowProperty); }
            set { SetValue(ParentWindowProperty, value); }
        }
        #endregion

        #region Constructors
        static PresentationBase()
        {
            FrameworkPropertyMetadata meta = new FrameworkPropertyMetadata();
            // Registered with default metadata, so ParentWindow is null until a hosting window
            // assigns it.
            ParentWindowProperty = DependencyProperty.Register("ParentWindow", typeof(Window), typeof(PresentationBase),
                meta, null);
        }

        public PresentationBase()
        {
        }
        #endregion
    }
}
