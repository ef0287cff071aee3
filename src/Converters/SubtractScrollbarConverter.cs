/*
 * Narrows a bound width by a fixed 23 units, and ConvertBack adds the 23 back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AutoMate.TaskBuilder.Converters
{
    [System.Windows.Data.ValueConversion(typeof(double),typeof(double))]
    public class SubtractScrollbarConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing happens before the try, so a non-double value throws to the caller.
            // Widths under 23 come out negative.
            double width = (double)value;
            try
            {
                width -= 23;
            }
            catch (Exception)
            {                
            }
            return width;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double width = (double)value;
            try
            {
                width += 23;
            }
            catch (Exception)
            {
            }
            return width;
        }
    }
}
