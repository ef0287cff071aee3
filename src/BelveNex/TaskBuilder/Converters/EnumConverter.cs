using System;
using AutoMate.TaskBuilder;
using BelveNex.TaskBuilder.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Globalization;

namespace BelveNex.TaskBuilder.Converters
{
    /// <summary>
    /// Converter class for determining the display name of an enum value.
    /// </summary>
    /// <remarks>
    /// The display name of an enumeration value is its name with underscores replaced by spaces.
    /// </remarks>
    public class EnumConverter : IValueConverter
    {
        /// <summary>
        /// The mapping of enumeration values to display string
        /// </summary>
        private IDictionary mDisplayValues;
        /// <summary>
        /// The reverse mapping of the enumeration name to the enumeration value
        /// </summary>
        private IDictionary mReverseValues;

        /// <summary>
        /// Creates a new instance of <see cref="EnumConverter"/>
        /// </summary>
        public EnumConverter() { }
        /// <summary>
        /// Creates a new instance of <see cref="EnumConverter"/> using
        /// the specified type.
        /// </summary>
        /// <param name="type">The Type of the Enum in this converter</param>
        public EnumConverter(Type type)
        {
            // Type must be an enum type before Items is first read, since the maps are built from
            // it then.
            this.Type = type;
        }
        /// <summary>
        /// Gets or sets the enum type.
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Gets the list of values mapped to their display name.
        /// </summary>
        public ReadOnlyCollection<KeyValuePair<object, string>> Items
        {
            get
            {
                // The maps are rebuilt on every read. Convert and ConvertBack only read them, so
                // Items must have been read at least once before either runs.
                InitializeDisplayNames();
                List<KeyValuePair<object, string>> lsData = new List<KeyValuePair<object, string>>();
                foreach (DictionaryEntry o in mDisplayValues)
                    lsData.Add(new KeyValuePair<object, string>(o.Key, (string)o.Value));
                return lsData.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the display name for the specified enum value.
        /// </summary>
        /// <param name="value">The value to convert to display string.</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Keys are the boxed enum values. A value that is not in the map gives null, and a
            // null value throws.
            if (mDisplayValues == null)
                InitializeDisplayNames();
            return mDisplayValues[value];
        }

        /// <summary>
        /// Gets the value mapped to the specified enumeration name.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The key is the member name with its underscores, so spaces in the display text
            // are turned back into underscores before the lookup.
            return mReverseValues[value is string ? ((string)value).Replace(' ', '_') : value];
        }

        /// <summary>
        /// Initialize the mapping of display strings to enum values.
        /// </summary>
        private void InitializeDisplayNames()
        {
            // The dictionary is typed by the enum itself, so only values of that exact enum type
            // can be keys.
            Type dictionaryType = typeof(Dictionary<,>).GetGenericTypeDefinition().MakeGenericType(new Type[] { Type, typeof(string) });
            mDisplayValues = (IDictionary)Activator.CreateInstance(dictionaryType);
            mReverseValues = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).GetGenericTypeDefinition().MakeGenericType(new Type[] { typeof(string), Type }));

            // Enum members that share one underlying value appear twice here, and Add throws on
            // the repeated key.
            foreach (object value in Enum.GetValues(Type))
            {
                string displayName = Enumerations.GetDisplayString(Type, value.ToString());
                // Display text swaps each underscore for a space, e.g. Run_Once becomes "Run
                // Once".
                mDisplayValues.Add(value, value.ToString().Replace('_', ' '));
                // The reverse map is keyed by the raw member name, not by the display text.
                mReverseValues.Add(value.ToString(), value);
            }
        }
    }
}
