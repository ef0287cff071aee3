using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AutoMate.TaskBuilder.Controls
{
    public class AutoResizeCanvas : Canvas
    {
        /// <summary>
        /// Provides for the smallest possible container size for a collection of contained Canvas.Children
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            //We still want behavior of base measure
            base.MeasureOverride(constraint);

            // An empty canvas is 0 by 0; returning early also avoids Max throwing on an empty
            // sequence.
            if (InternalChildren.Count == 0) return new Size(0, 0);

            // Each child's far edge is its desired size plus its offset. An unset Left or Top is
            // NaN and counts as 0, so a child 50 wide at Left 20 needs a width of 70.
            double maxWidth = InternalChildren.OfType<UIElement>().Max
                (
                    i => (i.DesiredSize.Width) + ((double.IsNaN((double)i.GetValue(LeftProperty)) ? 0 : (double)i.GetValue(LeftProperty)))
                );

            double maxWeight = InternalChildren.OfType<UIElement>().Max
                (
                    i => (i.DesiredSize.Height) + (double.IsNaN((double)i.GetValue(TopProperty)) ? 0 : (double)i.GetValue(TopProperty))
                );

            return new Size(maxWidth, maxWeight);
        }
    }
}
