/*
 * Maps an output log event type to a newly created SolidColorBrush on every call. Error gets a
 * fixed opaque ARGB color, Warning gets orange, Status gets black, and Detail or any other value
 * gets blue. ConvertBack is not supported.
 */
using AutoMate.Tasks;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace BelveNex.TaskBuilder.Converters
{
    [ValueConversion(typeof(OutputLogEventType), typeof(Brush))]
    public class OutputLogEventTypeToForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if the value is null or is not this enum type.
            OutputLogEventType eventType = (OutputLogEventType)value;
            switch ((OutputLogEventType)value)
            {
                case OutputLogEventType.Error:
                    return new SolidColorBrush(Color.FromArgb(0xFF, 0xBC, 0x1D, 0x2A));
                case OutputLogEventType.Warning:
                    return new SolidColorBrush(Colors.Orange);
                case OutputLogEventType.Status:
                    return new SolidColorBrush(Colors.Black);
                case OutputLogEventType.Detail:
                // Detail shares the default branch, so undefined numeric values are also shown in
                // blue.
                default:
                    return new SolidColorBrush(Colors.Blue);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
