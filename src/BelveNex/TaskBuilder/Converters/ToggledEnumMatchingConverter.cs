/*
 * Changes the inherited ConvertBack so that true gives the parameter's enum member and false gives
 * the enum's first value, instead of returning strings.
 */
using BelveNex.TaskBuilder.Controls;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BelveNex.TaskBuilder.Converters
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class ToggledEnumMatchingConverter : EnumMatchingConverter
    {
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            string checkValue = parameter as string;
            if (checkValue == null)
                return DependencyProperty.UnsetValue;

            // GetEnumValues orders members by unsigned underlying value, so false yields the
            // member with the smallest value.
            return ((bool)value) ? Enum.Parse(targetType, checkValue) : ((Array)targetType.GetEnumValues()).GetValue(0);
        }
    }
}
