/*
 * Turns enum values into display text. Status names get spaces and upper case, any enum name gets
 * spaces, and action categories map to localized resource strings.
 */
using System;
using AutoMate.Resources.TaskBuilder;
using AutoMate.Plugins;

namespace AutoMate.TaskBuilder
{
    public class LocalizedEnumConverter
    {
        // Private constructor/LocalizedEnumConverter is never created

        private LocalizedEnumConverter() { }

       
        /// <summary>
        /// A status named Ready becomes READY, and any underscore becomes a space; ToUpper uses the
        /// current culture.
        /// </summary>
        public static string GetLocalizedFieldName(ExecutionManagerStatus status)
        {
            return status.ToString().Replace('_', ' ').ToUpper();
        }
    }


    class Enumerations
    {
        // Private constructor: This class is never instantiated
        private Enumerations() { }

        public static string GetDisplayString(System.Type type, string enumValueString)
        {
            // Enum.Parse throws ArgumentException when the string is neither a name nor a number
            // of the enum, so only valid input reaches the replacement; "Run_Task" yields "Run
            // Task".
            var enumValue = Enum.Parse(type, enumValueString);

            return enumValueString.Replace('_', ' ');
        }

        public static string GetDisplayString(ActionCategory actionCategory)
        {
            // Other is the default, kept for Web and for any category not listed.
            string category = R.ActionCategoryOther;

            switch (actionCategory)
            {
                case ActionCategory.Control: category = R.ActionCategoryControl; break;
                case ActionCategory.GUIAutomation: category = R.ActionCategoryGUIAutomation; break;
                case ActionCategory.API: category = R.ActionCategoryAPI; break;
                case ActionCategory.File: category = R.ActionCategoryFile; break;
                case ActionCategory.Integration: category = R.ActionCategoryIntegration; break;
                case ActionCategory.System: category = R.ActionCategorySystem; break;
                case ActionCategory.Cloud: category = R.ActionCategoryCloud; break;
                case ActionCategory.Web: break;
            }

            return category;
        }
    }
}
