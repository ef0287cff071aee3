using System;
using System.Globalization;
using System.Windows.Data;

namespace AutoMate.TaskBuilder.Converters
{
    /// <summary>
    /// A converter between zoom scale percentage and zoom slider value.
    /// The slider has a non-linear scale implemented through a logarithmic function.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class ZoomScaleConverter : IValueConverter
    {
        /// <summary>
        /// Converts a zoom rate into a slider position.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Zoom 100 gives slider position 200, 25 gives about 140, and 400 gives about 260.
            double zoomScale = Double.Parse(value.ToString());

            // A zoom of zero or below gives negative infinity or NaN.
            double convertedScale = Math.Log10(zoomScale) * 100;

            return convertedScale;
        }

        /// <summary>
        /// Converts a slider position into a zoom rate that is rounded and kept between 25% and 400%.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double convertedValue = Double.Parse(value.ToString());

            // Cap values since at high values, difference between consecutive values is not 1
            // Because of the implementation with Math.Pow
            double result = Math.Round(Math.Pow(10, (convertedValue / 100)), 0);
            // Slider position 250 gives 10^2.5, about 316; results are clamped to 25 through 400.
            if (result > 400)
            {
                result = 400;
            }
            else if (result < 25)
            {
                result = 25;
            }

            return result;
        }
    }
}
