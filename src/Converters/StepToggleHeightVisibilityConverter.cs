using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AutoMate.TaskBuilder.Controls;
using AutoMate.TaskBuilder.ViewModels;
using System.Windows.Controls.Primitives;

namespace AutoMate.TaskBuilder.Converters
{
    // The parameters the converter expects:
    // [0] = Max height of the root element - it can be infinity.
    // [1] = The desired max height of the element.
    // [2] = The EditBox element which height might exceed the max height (its DataContext is the step).
    // [3] = The UIElement which contains text representation of step.
    // [4] = The border in the toggle button's (or its container's) template which gets its Height bound to the MaxHeight
    //       of the border (2nd one containing text) - so that we can expect its Height to be equal to the MaxHeight.
    public class StepToggleHeightVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Same rule as the variable value converter, but it measures the AML edit box or the
        /// visual representation, depending on the step's ShowAML preference.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double maxDesiredHeight = double.PositiveInfinity;
            double parentWidth = double.PositiveInfinity;
            Border b = values[4] as Border;
            EditBox editBox = (EditBox)values[2];

            // Since it ToggleButton always exist as long as its step exists we don't have to
            // bother checking if they are different.
            if (editBox.DataContext != null)
            {
                // The data context is assumed to be a StepViewModelBase; any other type makes step
                // null, and reading Preferences then throws.
                StepViewModelBase step = (editBox.DataContext as StepViewModelBase);
                try // Should fail if bound value is unavailable - e.g. when the array is empty
                {
                    parentWidth = (double)values[0];
                    maxDesiredHeight = (double)values[1];
                }
                catch
                { }

                // A zero max height disables the toggle.
                if (maxDesiredHeight == 0) return false;


                if (step.Preferences.ShowAML)
                {
                    // If its max height is not set we need to check whether it will grow bigger
                    // than its expected max height.
                    if (double.IsPositiveInfinity(b.MaxHeight))
                    {
                        // Infinite width shows the unwrapped height, which is compared with the
                        // desired max height.
                        editBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        return editBox.DesiredSize.Height <= maxDesiredHeight;
                    }
                    else
                    {
                        // Wrapping at the parent width matches the layout used once the border's
                        // height is limited.
                        editBox.Measure(new Size(parentWidth, double.PositiveInfinity));
                        return editBox.DesiredSize.Height > maxDesiredHeight;
                    }
                }
                else
                {
                    // Visual
                    UIElement vp = (UIElement)values[3];

                    // If its max height is not set we need to check whether it will grow bigger
                    // than its expected max height.
                    if (double.IsPositiveInfinity(b.MaxHeight))
                    {
                        // The visual representation uses the same measure-then-compare rule as the
                        // AML text.
                        vp.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        return vp.DesiredSize.Height <= maxDesiredHeight;
                    }
                    else
                    {
                        vp.Measure(new Size(parentWidth, double.PositiveInfinity));
                        return vp.DesiredSize.Height > maxDesiredHeight;
                    }
                }

            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
