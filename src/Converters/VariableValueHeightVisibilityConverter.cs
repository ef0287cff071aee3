using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace AutoMate.TaskBuilder.Converters
{
    // The parameters the converter expects:
    // [0] = Max height of the root element - it can be infinity.
    // [1] = The desired max height of the element.
    // [2] = The element which height might exceed the max height.
    // [3] = Border which contains the text block and has an attached property for storing its default max height value
    public class VariableValueHeightVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns true when the expand toggle should show: while the border is unlimited, true if
        /// the text fits within the max height; once limited, true if the text is taller than the
        /// limit.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double maxDesiredHeight = double.PositiveInfinity;
            double parentWidth = double.PositiveInfinity;
            Border b = values[3] as Border;
            TextBlock textBlock = (TextBlock)values[2];
            // Without a data context there is nothing to measure, so the toggle stays hidden.
            if (textBlock.DataContext != null)
            {
                // If either value is not a boxed double, both defaults stay at infinity, so the
                // height test can only pass while the border has no limit.
                try // Should fail if bound value is unavailable - e.g. when the array is empty
                {
                    parentWidth = (double)values[0];
                    maxDesiredHeight = (double)values[1];
                }
                catch
                { }

                // A max height of zero means no limit applies and no toggle is wanted.
                if (maxDesiredHeight == 0) return false;

                // If its max height is not set we need to check whether it will grow bigger
                // than its expected max height.
                if (double.IsPositiveInfinity(b.MaxHeight))
                {
                    // Measuring with infinite width gives the text's height without wrapping.
                    textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    return textBlock.DesiredSize.Height <= maxDesiredHeight;
                }
                else
                {
                    // Wrapping at the parent width gives the height the text really takes when its
                    // height is limited.
                    textBlock.Measure(new Size(parentWidth, double.PositiveInfinity));
                    return textBlock.DesiredSize.Height > maxDesiredHeight;
                }
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
