using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AutoMate.TaskBuilder.Adorners
{
    /// <summary>
    /// The ghost image of a dragged element: a rectangle painted with a picture of the element,
    /// drawn over the drag scope at the cursor position given by LeftOffset and TopOffset. Hit
    /// testing is off, so the drop target underneath still receives the drag events.
    /// </summary>
    public class DragAdorner : Adorner
    {
        #region Private Fields
        private readonly Rectangle m_Child;
        private double m_LeftOffset;
        private double m_TopOffset;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates the ghost of dragElement over adornedElement, drawn at the given opacity.
        /// </summary>
        public DragAdorner(UIElement adornedElement, UIElement dragElement, double opacity)
            : base(adornedElement)
        {
            VisualBrush brush = new VisualBrush(dragElement) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top };
            m_Child = new Rectangle
            {
                Width = dragElement.RenderSize.Width,
                Height = dragElement.RenderSize.Height,
                Fill = brush,
                Opacity = opacity,
                IsHitTestVisible = false
            };
            IsHitTestVisible = false;
            AddVisualChild(m_Child);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The horizontal position of the ghost, relative to the adorned element.
        /// </summary>
        public double LeftOffset
        {
            get { return m_LeftOffset; }
            set
            {
                m_LeftOffset = value;
                UpdatePosition();
            }
        }

        /// <summary>
        /// The vertical position of the ghost, relative to the adorned element.
        /// </summary>
        public double TopOffset
        {
            get { return m_TopOffset; }
            set
            {
                m_TopOffset = value;
                UpdatePosition();
            }
        }
        #endregion

        #region Overrides
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_Child;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            m_Child.Measure(constraint);
            return m_Child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            m_Child.Arrange(new Rect(m_Child.DesiredSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(m_LeftOffset, m_TopOffset));
            return result;
        }
        #endregion

        #region Private Methods
        private void UpdatePosition()
        {
            AdornerLayer layer = Parent as AdornerLayer;
            if (layer != null)
            {
                layer.Update(AdornedElement);
            }
        }
        #endregion
    }
}
