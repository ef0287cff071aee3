/*
 * Maps an int to a bool that is true when it equals the int parameter, as with radio buttons.
 * Checking one writes that parameter back.
 */
using System;
using System.Windows.Data;

namespace AutoMate.TaskBuilder.Converters
{
    [ValueConversion(typeof(int), typeof(bool))]
    public class IsEqualToConverter
        : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isChecked = false;

            try
            {
                // Unboxing needs both objects to be boxed ints. A string parameter from XAML or a
                // null value throws, is swallowed, and gives false.
                int current = (int)value;
                int previous = (int)parameter;
                isChecked = (current == previous);
            }
            catch
            {
            }

            return isChecked;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unchecked state or a failed cast writes back -1 rather than leaving the source
            // unchanged.
            int valueOut = -1;   

            try
            {
                bool boolIn = (bool)value;

                if (boolIn)
                {
                    valueOut = (int)parameter;
                }
            }
            catch
            {
            }

            return valueOut;
        }
    }
}
