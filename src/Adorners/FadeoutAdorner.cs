/*
 * Dims the adorned element by painting a 60 percent opaque white rounded rectangle over it, and
 * lets mouse input pass through to the element underneath.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace AutoMate.TaskBuilder.Adorners
{
    public class FadeoutAdorner : Adorner
    {
        public FadeoutAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            _BackgroundBrush = new SolidColorBrush(Colors.White) { Opacity = 0.6 };
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The rectangle is sized from RenderSize at draw time, so the overlay follows the
            // element's current size, with corners rounded by 5 on both axes.
            drawingContext.DrawRoundedRectangle(_BackgroundBrush, null, new Rect(AdornedElement.RenderSize), 5, 5);
        }

        #region Private Data Members

        private Brush _BackgroundBrush;

        #endregion Private Data Members
    }
}
