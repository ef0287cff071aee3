/*
 * Picks a log row background from its event type: a fixed dark red for failures, orange for
 * warnings, and the preference brush for selected steps for everything else.
 */
using System;
using System.Windows.Data;
using AutoMate.Tasks;
using AutoMate.TaskBuilder.ViewModels;
using System.Windows.Media;

namespace AutoMate.TaskBuilder.Converters
{
    [ValueConversion(typeof(OutputLogEventType), typeof(Brush))]
    public class OutputLogEventTypeToBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast has no catch, so a null or non-enum value throws to the binding.
            OutputLogEventType type = (OutputLogEventType)value;

            switch ((OutputLogEventType)value)
            {
                case OutputLogEventType.Failure:
                    // A new brush is created on each call; the default branch returns the shared
                    // preference brush instead.
                    return new SolidColorBrush(Color.FromArgb(255, 188, 29, 42));
                case OutputLogEventType.Warning:
                    return new SolidColorBrush(Colors.Orange);
                case OutputLogEventType.Information:
                case OutputLogEventType.Success:                    
                // Information, Success and any other value fall through to the brush read from
                // App.Instance.Preferences at the moment of conversion.
                default:
                    return App.Instance.Preferences.SelectedStepBackgroundBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
