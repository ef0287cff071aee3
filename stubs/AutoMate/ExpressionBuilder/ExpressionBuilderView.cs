// Stand-in for the view of the AutoMate.ExpressionBuilder library: an editor of an expression's
// text (a text box bound to ExpressionText) with the expressions the program offers, and OK and
// Cancel buttons that close the hosting window with their answer. Built in code.

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace AutoMate.ExpressionBuilder
{
    /// <summary>
    /// Edits the expression of an <see cref="ExpressionBuilderViewModel"/>.
    /// </summary>
    public class ExpressionBuilderView : PresentationBase
    {
        #region Member Variables
        private readonly TextBox m_ExpressionBox;
        private readonly ListBox m_ExpressionList;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the ExpressionBuilderView class.
        /// </summary>
        /// <param name="viewModel">The expression to edit.</param>
        public ExpressionBuilderView(ExpressionBuilderViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            DataContext = viewModel;

            Grid grid = new Grid { Margin = new Thickness(8) };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            m_ExpressionBox = new TextBox
            {
                AcceptsReturn = true,
                AcceptsTab = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                FontFamily = new System.Windows.Media.FontFamily("Consolas")
            };
            m_ExpressionBox.SetBinding(TextBox.TextProperty, new Binding("ExpressionText")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            Grid.SetRow(m_ExpressionBox, 0);
            grid.Children.Add(m_ExpressionBox);

            m_ExpressionList = new ListBox { Margin = new Thickness(0, 8, 0, 0), ToolTip = "Double-click to insert" };
            m_ExpressionList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Expressions"));
            m_ExpressionList.MouseDoubleClick += ExpressionList_MouseDoubleClick;
            Grid.SetRow(m_ExpressionList, 1);
            grid.Children.Add(m_ExpressionList);

            StackPanel buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 8, 0, 0)
            };
            Button okButton = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 0, 8, 0) };
            okButton.Click += OkButton_Click;
            Button cancelButton = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75 };
            cancelButton.Click += CancelButton_Click;
            buttons.Children.Add(okButton);
            buttons.Children.Add(cancelButton);
            Grid.SetRow(buttons, 2);
            grid.Children.Add(buttons);

            Content = grid;
            Loaded += (sender, e) => m_ExpressionBox.Focus();
        }
        #endregion

        #region Event Handlers
        private void ExpressionList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string expression = m_ExpressionList.SelectedItem as string;
            if (expression != null)
            {
                ((ExpressionBuilderViewModel)DataContext).Insert(expression);
                m_ExpressionBox.Focus();
                m_ExpressionBox.CaretIndex = m_ExpressionBox.Text.Length;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close(true);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Closes the hosting window with the given answer.
        /// </summary>
        private void Close(bool accepted)
        {
            Window window = ParentWindow ?? Window.GetWindow(this);
            if (window != null)
            {
                window.DialogResult = accepted;
            }
        }
        #endregion
    }
}
