/*
 * Replaces one phrase with another in the bound text, with both taken from a "find|replace"
 * parameter. ConvertBack reads the same parameter the other way round to undo the change. Both
 * phrases default to a single space, so a missing or malformed parameter leaves the text
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AutoMate.TaskBuilder.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class StringReplaceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // have a backup as it's possible to receive some empty strings which would cause an exception
            string valueString = string.Empty;
            if (value != null)
            {
                valueString = value.ToString();
            }
            string findPhrase = " ";
            string replacePhrase = " ";
            if (parameter != null)
            {
                // Only a parameter with exactly two parts is used, so "a" or "a|b|c" keeps the
                // defaults. An empty part keeps its space; for example, "|_" turns spaces into
                // underscores.
                string[] splitValues = parameter.ToString().Split('|');
                if (splitValues.Length == 2)
                {
                    if (!string.IsNullOrEmpty(splitValues[0]))
                    {
                        findPhrase = splitValues[0];
                    }
                    if (!string.IsNullOrEmpty(splitValues[1]))
                    {
                        replacePhrase = splitValues[1];
                    }
                }
            }
            return valueString.Replace(findPhrase, replacePhrase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // have a backup as it's possible to receive some empty strings which would cause an exception
            string valueString = string.Empty;
            if (value != null)
            {
                valueString = value.ToString();
            }
            string findPhrase = " ";
            string replacePhrase = " ";
            if (parameter != null)
            {
                // The parts are swapped, so "|_" turns underscores back into spaces. The round
                // trip is exact only if the original text had no underscores.
                string[] splitValues = parameter.ToString().Split('|');
                if (splitValues.Length == 2)
                {
                    if (!string.IsNullOrEmpty(splitValues[0]))
                    {
                        replacePhrase = splitValues[0];
                    }
                    if (!string.IsNullOrEmpty(splitValues[1]))
                    {
                        findPhrase = splitValues[1];
                    }
                }
            }
            return valueString.Replace(findPhrase, replacePhrase);
        }
    }
}
