/*
 * Draws a red horizontal line as an insertion marker over the adorned element and lets mouse input
 * pass through. SetVerticalPosition moves the line to a given y and asks the adorner layer to
 * redraw.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace AutoMate.TaskBuilder.Adorners
{
    public class StepInsertionAdorner : Adorner
    {
        public StepInsertionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            Marker = new Rect(AdornedElement.DesiredSize);
            RenderPen = new System.Windows.Media.Pen(new SolidColorBrush(Colors.Red), 1.5);
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Only the top edge of Marker is drawn, so the rectangle's height has no visible
            // effect.
            drawingContext.DrawLine(RenderPen, Marker.TopLeft, Marker.TopRight);
        }

        private Pen RenderPen { get; set; }
        private Rect Marker { get; set; }

        public void SetVerticalPosition(double y)
        {
            // Width comes from RenderSize here, whereas the constructor uses DesiredSize.
            Marker = new Rect(new Point(0, y), AdornedElement.RenderSize);
            AdornerLayer layer = Parent as AdornerLayer;
            // With no parent adorner layer, the new position is stored and only appears on a later
            // render.
            if (layer != null)
                layer.Update(AdornedElement);
        }
    }
}
