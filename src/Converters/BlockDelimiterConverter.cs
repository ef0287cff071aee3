/*
 * Builds the indentation guides drawn to the left of a step row as a horizontal StackPanel. Each
 * entry in the step's ParentAddedIndentations becomes one Grid column holding a 1-px vertical
 * line, and each line's fill is bound to BlockDelimiterBrush on the panel's DataContext, the
 * step's Preferences. When a step closes or splits its parent block (as IsMatchingTag decides),
 * the last column turns into an L-shaped elbow with adjusted widths. A 16-px spacer is appended
 * for non-block steps unless the last column was replaced. Any exception leaves the panel as built
 * so far.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using AutoMate.TaskBuilder.ViewModels;
using System.Linq;

namespace AutoMate.TaskBuilder.Converters
{
    [ValueConversion(typeof(StepModelBase), typeof(StackPanel))]
    public class BlockDelimiterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            StackPanel indentStackPanel = new StackPanel() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Stretch };

            try
            {
                StepModelBase step = (StepModelBase)value;

                if (step != null)
                {
                    bool isReplaceLast = false;
                    // Steps directly under a function get no guide columns and only decide whether
                    // the spacer is added. A null ParentStep fails on the StepType read below and
                    // ends in the catch, so an empty panel is returned.
                    if (!(step.ParentStep is FunctionViewModel) && step.Preferences.AutoIndent)
                    {
                        StepModelBase parentIfStep = (StepModelBase)step.ParentStep;

                        bool isCaseCommandEducated = false;
                        // With 2, the test i > Count - 2 holds only for the last index; for
                        // example, with Count 3 only i = 2 gets the elbow.
                        int defaultRemoveIndent = 2;

                        if (IsMatchingTag(step.StepType, parentIfStep.StepType))
                        {
                            // The EndRegion check comes first, so region ends never reach the
                            // ActivityStepModel cast. Any other step whose type is not
                            // ActivityStepModel throws and ends in the catch.
                            isReplaceLast = step.StepType == StepType.EndRegion || !((ActivityStepModel)step).IsDisabled;
                        }

                        // Sets the source that the "BlockDelimiterBrush" bindings below resolve
                        // against.
                        indentStackPanel.DataContext = step.Preferences;

                        for (int i = 0; i < step.ParentAddedIndentations.Count; i++)
                        {
                            Grid lineGrd = new Grid() { Width = (step.ParentAddedIndentations[i] + step.Preferences.IndentationWidthUnit), Background = Brushes.Transparent };
                            Rectangle lineRect = new Rectangle() { Width = 1, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 0, step.Preferences.IndentationWidthUnit - 10, 0) };
                            lineRect.SetBinding(Shape.FillProperty, "BlockDelimiterBrush");

                            // This is the closing column. It narrows to the added indentation +
                            // 16, and the line moves to 6 px from the right edge, where the 6-px
                            // elbow starts.
                            if (isReplaceLast && (i > (step.ParentAddedIndentations.Count - defaultRemoveIndent) || isCaseCommandEducated && i == (step.ParentAddedIndentations.Count - defaultRemoveIndent)))
                            {
                                Rectangle elbowRect = new Rectangle() { Height = 1, Width = 6, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                                elbowRect.SetBinding(Shape.FillProperty, "BlockDelimiterBrush");

                                if (step.Preferences.ShowBlockDelimiter)
                                {
                                    lineGrd.Children.Add(elbowRect);
                                    Grid.SetRow(elbowRect, 0);
                                }

                                lineGrd.Width = (step.ParentAddedIndentations[i] + 16);
                                lineRect.Margin = new Thickness(0, 0, 6, 0);

                                // Two equal star rows make row 0 the top half. The vertical line
                                // stops at mid-height and the elbow sits at the bottom of that
                                // half, which forms the L.
                                lineGrd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Star) });
                                lineGrd.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Star) });
                            }

                            if (step.Preferences.ShowBlockDelimiter)
                            {
                                lineGrd.Children.Add(lineRect);
                                Grid.SetRow(lineRect, 0);

                                if (step.StepType == StepType.Else)
                                {
                                    // An Else continues its block, so its line spans both rows and
                                    // runs through the full height instead of ending at the elbow.
                                    Grid.SetRowSpan(lineRect, 2);
                                }
                            }

                            indentStackPanel.Children.Add(lineGrd);

                            if (isReplaceLast && (i > (step.ParentAddedIndentations.Count - defaultRemoveIndent) || isCaseCommandEducated && i == (step.ParentAddedIndentations.Count - defaultRemoveIndent)))
                            {
                                // Outside the last column, the extra unit - 16 spacer restores the
                                // normal column width; for example, 16 + 14 = 30 with a unit of
                                // 30.
                                if (i == (step.ParentAddedIndentations.Count - 1)) continue;
                                Grid marginGrd = new Grid() { Width = (step.Preferences.IndentationWidthUnit - 16) };
                                indentStackPanel.Children.Add(marginGrd);
                            }
                        }
                    }
                    else if (step.ParentStep is FunctionViewModel)
                    {
                        var parentFunction = (FunctionViewModel)step.ParentStep;
                        // When the function holds no block steps at all, there are no guide
                        // columns to align with, so the trailing spacer is suppressed.
                        isReplaceLast = !parentFunction.Steps.Any(s => s is IStepBlockModel);
                    }

                    if (!(step is IStepBlockModel) && !isReplaceLast)
                    {
                        Grid defaultGrd = new Grid() { Width = 16, Background = Brushes.Transparent };
                        indentStackPanel.Children.Add(defaultGrd);
                    }
                }
            }
            catch (Exception exIG)
            {
                // The exception is only captured, so the binding still receives the panel with
                // whatever children were added before the failure.
                var message = exIG.Message;                
            }
            return indentStackPanel;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Back and forth conversion is not possible here
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns true only when a closing or intermediate step type sits directly under its
        /// opening type. Else and EndIf pair with If, and each EndX pairs with X; all other
        /// combinations are false.
        /// </summary>
        private bool IsMatchingTag(StepType stepTpe, StepType parentStepType)
        {
            if ((stepTpe == StepType.Else || stepTpe == StepType.EndIf) && parentStepType == StepType.If ||
                (stepTpe == StepType.EndLoop && parentStepType == StepType.Loop) ||
                (stepTpe == StepType.EndCase && parentStepType == StepType.Case) ||
                (stepTpe == StepType.EndSelect && parentStepType == StepType.Select) ||
                (stepTpe == StepType.EndRegion && parentStepType == StepType.Region))
                return true;
            else return false;
        }
    }
}
