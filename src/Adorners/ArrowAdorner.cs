using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace AutoMate.TaskBuilder.Adorners
{
    /// <summary>
    /// This adorner class renders a simple arrow adorner around a decision. The arrow direction could
    /// be outward or inward.
    /// </summary>
    public class ArrowAdorner : Adorner
    {
        #region Constructor

        /// <summary>
        /// The inward (blue) pen is always used here. The destination stays at (0,0) until
        /// SetDestination is called. Hit testing is off so the arrow never takes mouse input during
        /// a drag.
        /// </summary>
        public ArrowAdorner(UIElement adornedElement, Point sourcePos, ArrowDirection dir)
            : base(adornedElement)
        {
            _Direction = dir;
            _SourcePos = sourcePos;
            _RenderPen = _InwardRenderPen;
            IsHitTestVisible = false;
        }

        #endregion Constructor

        /// <summary>
        /// Draw an arrow
        /// </summary>
        protected override void OnRender(DrawingContext context)
        {
            Pen renderPen = _RenderPen;

            // Outward puts the arrow head at _DestinationPos. Inward swaps the ends, so the head
            // sits at _SourcePos.
            Point source;
            Point destination;
            if (_Direction == ArrowDirection.Outward)
            {
                source = _SourcePos;
                destination = _DestinationPos;
            }
            else
            {
                source = _DestinationPos;
                destination = _SourcePos;
            }

            double wideness = 2.5;  // the wideness of arrow is
            double length = 7d;  // the length of arrow is

            // The angle points from the head back toward the tail, so both side points fall 7
            // units back along the line and 2.5 units to either side. For example, source (0,0)
            // and destination (10,0) give an angle of π and side points (3,-2.5) and (3,2.5).
            double arrowAngle = Math.Atan2(source.Y - destination.Y, source.X - destination.X);
            double cosArrowAngle = Math.Cos(arrowAngle);
            double sinArrowAngle = Math.Sin(arrowAngle);

            Point LeftSidePoint = new Point(destination.X + (length * cosArrowAngle - wideness * sinArrowAngle), destination.Y + (length * sinArrowAngle + wideness * cosArrowAngle));
            Point RightSidePoint = new Point(destination.X + (length * cosArrowAngle + wideness * sinArrowAngle), destination.Y - (wideness * cosArrowAngle - length * sinArrowAngle));

            context.DrawLine(renderPen, source, destination);                // draw the main line
            context.DrawLine(renderPen, destination, LeftSidePoint);    // draw the left side
            context.DrawLine(renderPen, LeftSidePoint, destination);    // draw the left side to "firm up the arrow head"
            context.DrawLine(renderPen, destination, RightSidePoint);   // draw the right side
        }

        /// <summary>
        /// Move the arrow to a particular destination point
        /// </summary>
        public void SetDestination(Point pt)
        {
            // Asking the adorner layer to update forces OnRender with the new point. Before the
            // adorner is in a layer, the point is only stored.
            _DestinationPos = pt;
            AdornerLayer layer = Parent as AdornerLayer;
            if (layer != null)
                layer.Update(AdornedElement);
        }

        #region Enumerations

        /// <summary>
        /// An enumeration indicating the direction for arrow
        /// </summary>
        public enum ArrowDirection
        {
            /// <summary>
            /// Enumeration Outward. Points from the source to the destination.
            /// </summary>
            Outward,

            /// <summary>
            /// Enumeration Inward. Points from the destination to the source.
            /// </summary>
            Inward,
        }

        #endregion Enumerations

        #region Private Data Members

        private Pen _RenderPen;
        private Point _SourcePos;
        private Point _DestinationPos;
        private ArrowDirection _Direction;

        #endregion Private Data Members

        #region Private "static" Data Members

        /// <summary>
        /// These pens are static, so every arrow instance shares them.
        /// </summary>
        private static Pen _InwardRenderPen = new Pen(new SolidColorBrush(Colors.Blue), 1.5);
        private static Pen _OutwardRenderPen = new Pen(new SolidColorBrush(Colors.Green), 1.5);
        private static Pen _InvalidRenderPen = new Pen(new SolidColorBrush(Colors.Red), 1.5);

        #endregion Private "static" Data Members
    }
}
