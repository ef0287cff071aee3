/*
 * Shortens text for single-line display. Non-string input gives null, and text longer than 1024
 * characters is cut to 1024 followed by "...". Environment.NewLine sequences are removed
 * afterwards.
 */
using System;
using System.Windows.Data;

namespace BelveNex.TaskBuilder.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class MultiLineToSingleLineConverter : IValueConverter
    {
        private const int MaxLength = 1024;
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s = value as string;
            if (s == null)
                return null;

            if (s.Length > MaxLength)
                s = s.Substring(0, MaxLength) + "...";

            // Because truncation happens first, the result can be shorter than 1027 characters.
            // Only the full NewLine sequence is removed, not a lone line-feed.
            return (s.Replace(Environment.NewLine, ""));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
