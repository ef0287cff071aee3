using System;
using System.Globalization;
using System.Windows.Data;

namespace AutoMate.TaskBuilder.Controls
{
    /// <summary>
    /// Builds the help line under a user input field from its input type and its help text
    /// (UserInputField.xaml binds InputType and HelpText, with "HelpText" as parameter).
    /// </summary>
    public class LabeledInputConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns the help text when one is given; otherwise names the input type the field
        /// expects, e.g. "Number". Nothing is shown when both are missing.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object inputType = values != null && values.Length > 0 ? values[0] : null;
            string helpText = values != null && values.Length > 1 ? values[1] as string : null;

            if (!string.IsNullOrEmpty(helpText))
            {
                return helpText;
            }

            if (inputType == null || inputType == System.Windows.DependencyProperty.UnsetValue)
            {
                return string.Empty;
            }

            return inputType.ToString();
        }

        /// <summary>
        /// The help line is display only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
