/*
 * Turns an integer length into a Thickness that applies only to the sides named in a
 * pipe-separated parameter; every other side gets zero. For example, a value of 4 with
 * "Top|Bottom" gives (0,4,0,4).
 */
using BelveNex.TaskBuilder.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace BelveNex.TaskBuilder.Converters
{
    [ValueConversion(typeof(int), typeof(System.Windows.Thickness))]
    public class IntegerToThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int length = 0;
            List<string> sides = new List<string>();
            // If value is not an int, length and sides keep their defaults. If the parameter is
            // null, sides stays empty. In both cases the result is a zero Thickness.
            try
            {
                length = (int)value;
                sides = new List<string>(parameter.ToString().Split('|'));
            }
            catch
            {

            }

            int Left = 0;
            int Top = 0;
            int Right = 0;
            int Bottom = 0;

            // Names must match exactly, including case, and are not trimmed. "Left | Top" splits
            // into "Left " and " Top", and neither of those matches.
            if (sides.Contains("Left"))
            {
                Left = length;
            }
            if (sides.Contains("Top"))
            {
                Top = length;
            }
            if (sides.Contains("Right"))
            {
                Right = length;
            }
            if (sides.Contains("Bottom"))
            {
                Bottom = length;
            }

            return new System.Windows.Thickness(Left, Top, Right, Bottom);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
