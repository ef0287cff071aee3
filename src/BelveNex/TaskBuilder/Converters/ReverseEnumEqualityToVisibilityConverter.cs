/*
 * Hides an element when the bound enum value equals the member named in the parameter, and shows
 * it otherwise. Collapsed is used, so the hidden element takes no layout space. ConvertBack
 * returns the parameter's member whatever visibility comes in.
 */
using BelveNex.TaskBuilder.Controls;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BelveNex.TaskBuilder.Converters
{
    [ValueConversion(typeof(string), typeof(System.Windows.Visibility))]
    public class ReverseEnumEqualityToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            string checkValue = parameter as string;
            if (checkValue == null)
                return DependencyProperty.UnsetValue;

            // Undefined numeric enum values give UnsetValue rather than Visible.
            if (!Enum.IsDefined(value.GetType(), value))
                return DependencyProperty.UnsetValue;

            Object parameterValue = Enum.Parse(value.GetType(), checkValue);

            return parameterValue.Equals(value)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
           
            string checkValue = parameter as string;
            if (checkValue == null)
                return DependencyProperty.UnsetValue;

            // targetType must be the enum type, and Enum.Parse throws if the parameter names none
            // of its members.
            return Enum.Parse(targetType, checkValue);
        }
    }
}
