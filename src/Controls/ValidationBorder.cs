/*
 * A ContentControl carrying two dependency properties: a failed-validation flag that defaults to
 * false and an error message that defaults to null. Neither has a change callback, so the class
 * itself only stores the values.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace AutoMate.TaskBuilder.Controls
{
    public class ValidationBorder : System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// Setting it runs no code in this class; it matters only to whatever binds to it.
        /// </summary>
        public static DependencyProperty FailedValidationProperty = DependencyProperty.Register("FailedValidation", typeof(bool), typeof(ValidationBorder), new PropertyMetadata(false));

        public bool FailedValidation
        {
            get { return (bool)GetValue(FailedValidationProperty); }
            set { SetValue(FailedValidationProperty, value); }
        }

        public static DependencyProperty ControlErrorMessageProperty = DependencyProperty.Register("ControlErrorMessage", typeof(string), typeof(ValidationBorder), new PropertyMetadata(null));

        public string ControlErrorMessage
        {
            get { return (string)GetValue(ControlErrorMessageProperty); }
            set { SetValue(ControlErrorMessageProperty, value); }
        }

        public ValidationBorder()
        {

        }
    }
}
