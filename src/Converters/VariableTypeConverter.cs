/*
 * Shows a variable's type name. Text variables get their text subtype in parentheses, with its
 * display name taken from the resource strings; anything else gives an empty string.
 */
using AutoMate.Tasks;
using System;
using System.Globalization;
using System.Windows.Data;
using R = AutoMate.Resources.TaskBuilder.R;

namespace AutoMate.TaskBuilder.Converters
{
    [ValueConversion(typeof(object), typeof(string))]
    public class VariableTypeConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value. 
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                Variable variable = value as Variable;
                // Values that are not a Variable, and any exception thrown while formatting, give
                // an empty string.
                if (variable != null)
                {
                    if (variable.Type == AMVariableType.Text)
                    {
                        // The type part comes from the enum's ToString, while the subtype part
                        // comes from the resources; for example, a Text variable with the Number
                        // subtype shows as "Text (" + R.CommonNumber + ")".
                        return string.Format("{0} ({1})", variable.Type, GetDisplayName(variable.TextType));
                    }
                    else
                    {
                        return variable.Type.ToString();
                    }
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Number and Text map to their own resource strings, and every other subtype maps to
        /// R.CommonAuto.
        /// </summary>
        private string GetDisplayName(VariableTextType textType)
        {
            switch (textType)
            {
                case VariableTextType.Number:
                    return R.CommonNumber;
                case VariableTextType.Text:
                    return R.CommonText;
                default:
                    return R.CommonAuto;
            }
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Back and forth conversion is not possible here
            throw new NotImplementedException();
        }
    }
}
