/*
 * Base for step views that turns mouse and keyboard input into commands on the StepViewModelBase
 * held in DataContext. A double-click anywhere on the view runs DoubleClickedCommand. The text box
 * handlers push edited text to the binding source and run EndEditCommand when editing ends through
 * focus loss, Enter or Escape. The casts in Model and ViewModel fail when DataContext holds
 * another type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AutoMate.TaskBuilder.Controls;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder.Views
{
    public abstract class StepViewBase : UserControl
    {
        public StepViewBase()
        {
            // Passing true for handledEventsToo lets this handler see MouseDown events that child
            // controls have already marked handled, so double-clicks on inner controls still reach
            // the view model.
            this.AddHandler(MouseDownEvent, new RoutedEventHandler(this.OnMouseDownEvent), true);
        }
        public IStepModel Model => ((StepViewModelBase)this.DataContext).Model;

        public StepViewModelBase ViewModel => (StepViewModelBase)this.DataContext;

        protected void OnMouseDownEvent(object sender, EventArgs e)
        {
            // Only MouseDownEvent is wired to this handler, and it carries MouseButtonEventArgs. A
            // ClickCount of exactly 2 matches the second press, so a triple click does not fire
            // again.
            MouseButtonEventArgs me = (MouseButtonEventArgs)(object)e;
            if (me.ClickCount == 2)
            {
                var vm = this.DataContext as ViewModels.StepViewModelBase;
                vm.DoubleClickedCommand.Execute(null);
            }
        }


        //Internal TextEditor multi/single-line box to check for enter key press
        protected void WatermarkedTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            WatermarkedTextBox wmTextBox = sender as WatermarkedTextBox;
            if (e.Key == Key.Escape)
            {
                if (wmTextBox.HasText)
                {
                    // Escape reverts the last change and writes it back to the source. Setting
                    // UndoLimit to 0 clears the undo history, so the next Escape ends the edit.
                    if (wmTextBox.CanUndo)
                    {
                        wmTextBox.Undo();
                        var be = wmTextBox.GetBindingExpression(TextBox.TextProperty);
                        be.UpdateSource();
                        wmTextBox.UndoLimit = 0;
                    }
                    else
                    {
                        var vm = this.DataContext as ViewModels.StepViewModelBase;
                        vm.EndEditCommand.Execute(null);
                    }
                }
                else
                {
                    var vm = this.DataContext as ViewModels.StepViewModelBase;
                    vm.EndEditCommand.Execute(null);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                // Enter ends editing in a single-line box. A multi-line box ends only on
                // Shift+Enter, and a plain Enter is left unhandled so it inserts a line break.
                if (!wmTextBox.AcceptsReturn)
                {
                    var vm = this.DataContext as ViewModels.StepViewModelBase;
                    vm.EndEditCommand.Execute(null);
                    e.Handled = true;
                }
                else if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                {
                    var vm = this.DataContext as ViewModels.StepViewModelBase;
                    vm.EndEditCommand.Execute(null);
                    e.Handled = true;
                }

            }
        }

        protected void WatermarkedTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The edited text is committed to the view model before EndEditCommand runs.
            var be = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
            be.UpdateSource();

            var vm = this.DataContext as ViewModels.StepViewModelBase;
            vm.EndEditCommand.Execute(null);
        }

        protected void WatermarkedTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var be = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
            be.UpdateSource();

            var vm = this.DataContext as ViewModels.StepViewModelBase;
            vm.EndEditCommand.Execute(null);
        }

        protected void WatermarkedTextBox_LostMouseCapture(object sender, MouseEventArgs e)
        {
            var be = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
            be.UpdateSource();

            var vm = this.DataContext as ViewModels.StepViewModelBase;
            vm.EndEditCommand.Execute(null);
        }
    }
}
