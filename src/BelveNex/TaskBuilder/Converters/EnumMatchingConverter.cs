/*
 * A two-way converter for binding a check-style control to an enum. Convert returns whether the
 * bound value equals the enum member named in the parameter. ConvertBack returns the parameter
 * string when the value is true, and an empty string otherwise.
 */
using BelveNex.TaskBuilder.Controls;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BelveNex.TaskBuilder.Converters
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class EnumMatchingConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            string checkValue = parameter as string;
            if (checkValue == null)
                return DependencyProperty.UnsetValue;

            // The value must be a non-null enum. An undefined numeric value such as (MyEnum)99
            // yields UnsetValue rather than false.
            if (!Enum.IsDefined(value.GetType(), value))
                return DependencyProperty.UnsetValue;

            // Enum.Parse is case-sensitive here and throws if the parameter names no member of the
            // value's enum.
            Object parameterValue = Enum.Parse(value.GetType(), checkValue);

            return parameterValue.Equals(value);
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string checkValue = parameter as string;
            if (checkValue == null)
                return DependencyProperty.UnsetValue;

            try
            {
                // A null or non-bool value throws on this cast; the exception is swallowed and the
                // empty string is returned.
                bool isOn = (bool)value;
                if (isOn)
                {
                    return checkValue;
                }
            }
            catch { }

            return string.Empty;
        }
    }
}
