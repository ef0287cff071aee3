using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;

namespace AutoMate.TaskBuilder.Controls
{
    /// <summary>
    /// Checks that the text of a user input field converts to the field's input type.
    /// </summary>
    public class TypeValidationRule : ValidationRule
    {
        #region Public Properties
        /// <summary>
        /// The type the field expects; a value that is no Type accepts any text.
        /// </summary>
        public object InputType { get; set; }
        #endregion

        #region ValidationRule
        /// <summary>
        /// Valid when the text is empty or converts to InputType.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            Type type = InputType as Type;
            string text = value as string;
            if (type == null || string.IsNullOrEmpty(text))
            {
                return ValidationResult.ValidResult;
            }
            try
            {
                TypeDescriptor.GetConverter(type).ConvertFromString(null, cultureInfo, text);
                return ValidationResult.ValidResult;
            }
            catch (Exception)
            {
                return new ValidationResult(false, type.Name);
            }
        }
        #endregion
    }

    /// <summary>
    /// Checks that a required user input field is not left empty.
    /// </summary>
    public class ValueRequiredValidationRule : ValidationRule
    {
        #region Public Properties
        /// <summary>
        /// The type the field expects.
        /// </summary>
        public object InputType { get; set; }

        /// <summary>
        /// True when the field must be filled in.
        /// </summary>
        public object Required { get; set; }
        #endregion

        #region ValidationRule
        /// <summary>
        /// Invalid only when Required is true and the text is empty.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (Required is bool && (bool)Required && string.IsNullOrWhiteSpace(value as string))
            {
                return new ValidationResult(false, "Required");
            }
            return ValidationResult.ValidResult;
        }
        #endregion
    }
}
