/*
 * Builds a TextBlock for a step name, styled from the parameter. While the step is being edited in
 * visual view with a non-empty find selection, the selected span is shown as a Run with the find
 * background and foreground brushes and the text around it stays plain. Otherwise the name is
 * shown unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder.Converters
{
    [ValueConversion(typeof(object[]), typeof(TextBlock))]
    internal class TextBlockFindHighlightConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Style = parameter as Style;
            
            // the first value is the step name, second: is this a step being edited?,
            // third: the step holding the found selection
            string stepName = values[0].ToString();
            bool isEditing = (bool)values[1];
            StepViewModelBase step = values[2] as StepViewModelBase;
            // Without a step, the styled TextBlock is returned empty.
            if (step != null)
            {
                string postAddedString = string.Empty;
                // Highlighting is skipped in AML view. For example, the name "Open file" with
                // SelectionStart 5 and SelectionLength 4 gives plain "Open " followed by a
                // highlighted "file", with no trailing text.
                if (isEditing && step.SelectionLength > 0 && !App.Instance.Preferences.ShowAML)
                {
                    if (step.SelectionStart > 0)
                    {
                        textBlock.Inlines.Add(stepName.Substring(0, step.SelectionStart));
                    }
                    // Substring throws if the selection extends past the end of the name.
                    textBlock.Inlines.Add(new Run(stepName.Substring(step.SelectionStart, step.SelectionLength)) 
                    {
                        Background = App.Instance.Preferences.FindBackgroundBrush,
                        Foreground = App.Instance.Preferences.FindForegroundBrush
                    });
                    // Text after the selection is added only when some remains.
                    if (step.SelectionStart + step.SelectionLength < stepName.Length)
                    {
                        postAddedString = stepName.Substring(step.SelectionStart + step.SelectionLength) + postAddedString;
                    }

                    if (!string.IsNullOrEmpty(postAddedString))
                    {
                        textBlock.Inlines.Add(postAddedString);
                    }
                }
                else
                {
                    // Here postAddedString is still empty, so only the name is shown.
                    textBlock.Text = stepName + postAddedString;
                }
            }
            return textBlock;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Back and forth conversion is not possible here
            throw new NotImplementedException();
        }
    }
}
