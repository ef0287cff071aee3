/*
 * Gives the MaxHeight of a step row. A collapsed step is capped at a height derived from the
 * active workspace font size, while expanded rows, or rows without a ListViewItem or step view
 * model, get positive infinity, which means no limit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.TaskBuilder.Controls;

namespace AutoMate.TaskBuilder.Converters
{
    public class StepMaxHeightConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws if the first bound value is not a bool, for example while bindings
            // are still unset.
            bool isExpanded = (bool)values[0];
            ListViewItem parent = values[1] as ListViewItem;
            if(parent != null)
            {
                StepViewModelBase viewModel = (parent.DataContext as StepViewModelBase);
                // Uses the AML font size when AML view is on, otherwise the visual font size.
                var heightIncrement = (App.Instance.Preferences.ShowAML ? App.Instance.Preferences.WorkspaceAMLFontSize : App.Instance.Preferences.WorkspaceVisualFontSize);
                // The increment is at least 75. For example, font size 12 gives 75 + 12 = 87, and
                // font size 80 gives 120 + 80 = 200.
                if (heightIncrement > 75) heightIncrement *= 1.5;
                else heightIncrement = 75;
                var sizeHeight = (double)heightIncrement + (App.Instance.Preferences.ShowAML ? App.Instance.Preferences.WorkspaceAMLFontSize : App.Instance.Preferences.WorkspaceVisualFontSize);
                // The cap applies only when a step view model exists and it is not in expanded
                // size.
                if (viewModel != null && !viewModel.IsExpandedSize)
                {
                    return sizeHeight;
                }
                else
                {
                    return double.PositiveInfinity;
                }
            }
            else return double.PositiveInfinity;
        }
       

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
