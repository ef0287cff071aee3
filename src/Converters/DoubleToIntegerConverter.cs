/*
 * Converts a double to an int for display, rounding through Convert.ToInt32. Converting back keeps
 * only the digit characters of the typed text and parses them, falling back to 0.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace AutoMate.TaskBuilder.Converters
{
    [ValueConversion(typeof(double), typeof(int))]
    public class DoubleToIntegerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (System.Convert.ToInt32(value));
        }       

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int numericVal = 0;

            // The pattern matches runs of digits plus empty matches, so concatenating them drops
            // every other character. For example, "-1,234.5" becomes "12345", losing both the sign
            // and the decimal point.
            MatchCollection chars = Regex.Matches(value.ToString().Trim(), "[0-9]*");
            StringBuilder sb = new StringBuilder();
            foreach (Match match in chars)
            {
                sb.Append(match.Value);
            }
            // Stripping leading zeros turns "000" into an empty string, which fails TryParse and
            // yields 0. Values beyond the int range also fail and yield 0.
            string con = Regex.Replace(sb.ToString(), "^0*", string.Empty);

            if (int.TryParse(con, out numericVal))
            {
                return numericVal;
            }
            else
            {
                return 0;
            }
        }
    }
}
