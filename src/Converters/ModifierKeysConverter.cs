/*
 * Formats the keyboard shortcut of a RibbonCommand whose Tag is a KeyBinding. The modifier names
 * are joined with '+' in a fixed order (Ctrl, Alt, Windows, Shift), followed by '+' and the key
 * name. For example, Control|Shift with S gives "Ctrl+Shift+S". Commands without a KeyBinding tag
 * yield null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.Converters
{
    [ValueConversion(typeof(ModifierKeys), typeof(string))]
    public class ModifierKeysConverter : IValueConverter
    {
        private const char Modifier_Delimiter = '+';

        /// <summary>
        /// Converts a value. 
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            RibbonCommand command = value as RibbonCommand;
            if (command == null || command.Tag == null || !(command.Tag is KeyBinding)) 
                return null;

            KeyBinding keyboardBinding = command.Tag as KeyBinding;
            // With no modifiers, GetText returns an empty string, so the result starts with the
            // delimiter, for example "+F5".
            return GetText(keyboardBinding.Modifiers) + Modifier_Delimiter + keyboardBinding.Key.ToString();
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Back and forth conversion is not possible here
            throw new NotImplementedException();
        }

        private string GetText(ModifierKeys modifiers)
        {           
            // Each flag is tested on its own and the delimiter goes only between names, so the
            // order is fixed whatever the order of the flags in the value.
            string text = "";
            if (((modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                text += MatchModifiers(ModifierKeys.Control);
            }
            
            if (((modifiers & ModifierKeys.Alt) == ModifierKeys.Alt))
            {
                if (text.Length > 0) text += Modifier_Delimiter;
                text += MatchModifiers(ModifierKeys.Alt);
            }

            if (((modifiers & ModifierKeys.Windows) == ModifierKeys.Windows))
            {
                if (text.Length > 0) text += Modifier_Delimiter;
                text += MatchModifiers(ModifierKeys.Windows);
            }
            
            if((modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                if (text.Length > 0) text += Modifier_Delimiter;
                text += MatchModifiers(ModifierKeys.Shift);
            }

            return text;
        }

        /// <summary>
        /// Maps exactly one modifier flag to its label. None and any combined value, including
        /// Control|Alt, give an empty string, which is why GetText passes single flags.
        /// </summary>
        internal static string MatchModifiers(ModifierKeys modifierKeys)
        {
            string r = string.Empty;

            switch (modifierKeys)
            {
                case ModifierKeys.Control:
                    r = "Ctrl";
                    break;
                case ModifierKeys.Shift:
                    r = "Shift";
                    break;
                case ModifierKeys.Alt:
                    r = "Alt";
                    break;
                case ModifierKeys.Windows:
                    r = "Windows";
                    break;
                case ModifierKeys.Control | ModifierKeys.Alt:
                    break;
                default:
                    break;
            }

            return r;
        }
    }
}
