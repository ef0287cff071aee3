// Stand-in for the base of the views of the AutoMate.ExpressionBuilder library: a user control that
// knows the window hosting it.

using System.Windows;
using System.Windows.Controls;

namespace AutoMate.ExpressionBuilder
{
    /// <summary>
    /// Base class of the expression builder's views.
    /// </summary>
    public class PresentationBase : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// Identifies the ParentWindow dependency property.
        /// </summary>
        public static readonly DependencyProperty ParentWindowProperty =
            DependencyProperty.Register("ParentWindow", typeof(Window), typeof(PresentationBase), new FrameworkPropertyMetadata(null));
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the window hosting the view; the host sets it before showing the view.
        /// </summary>
        public Window ParentWindow
        {
            get { return (Window)GetValue(ParentWindowProperty); }
            set { SetValue(ParentWindowProperty, value); }
        }
        #endregion
    }
}
