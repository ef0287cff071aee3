/*
 * Runs a bound ICommand when a control is double-clicked, passing the CommandParameter attached
 * property as its argument. Setting Command subscribes to MouseDoubleClick when the value goes
 * from null to non-null, and unsubscribes when it goes back to null. Swapping one non-null command
 * for another therefore keeps the single existing subscription.
 */
using AutoMate.TaskBuilder.ViewModels;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.Behaviors
{
    public class MouseDoubleClickBehavior
    {
        #region Command

        public static DependencyProperty CommandProperty
            = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(MouseDoubleClickBehavior),
                new UIPropertyMetadata(CommandChanged));

        public static void SetCommand(DependencyObject target, ICommand value)
        {
            target.SetValue(MouseDoubleClickBehavior.CommandProperty, value);
        }

        #endregion

        #region CommandParameter

        public static DependencyProperty CommandParameterProperty
            = DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(MouseDoubleClickBehavior),
                new UIPropertyMetadata(null));

        public static void SetCommandParameter(DependencyObject target, object value)
        {
            target.SetValue(MouseDoubleClickBehavior.CommandParameterProperty, value);
        }
        public static object GetCommandParameter(DependencyObject target)
        {
            return target.GetValue(MouseDoubleClickBehavior.CommandParameterProperty);
        }

        #endregion

        private static void CommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var control = target as Control;

            if (control != null)
            {
                if ((e.NewValue != null) && (e.OldValue == null))
                {
                    control.MouseDoubleClick += OnMouseDoubleClick;
                }
                else if ((e.NewValue == null) && (e.OldValue != null))
                {
                    control.MouseDoubleClick -= OnMouseDoubleClick;
                }
            }
        }

        /// <summary>
        /// Reads both attached values from the control at click time, so the command and parameter
        /// in effect at the moment of the click are used, not those present when the handler was
        /// subscribed.
        /// </summary>
        private static void OnMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            var control = sender as Control;
            var command = (ICommand)control.GetValue(MouseDoubleClickBehavior.CommandProperty);
            var commandParameter = control.GetValue(MouseDoubleClickBehavior.CommandParameterProperty);

            if (command.CanExecute(commandParameter))
            {
                command.Execute(commandParameter);

                // After the command runs, the event is marked handled only when the parameter is
                // an ActionsDataSource and the sender is a TreeViewItem whose DataContext is a
                // ToolboxActionViewModel. In every other case it stays unhandled for other
                // listeners.
                if (commandParameter is ActionsDataSource)
                {
                    var item = sender as TreeViewItem;
                    if (item != null && item.DataContext is ToolboxActionViewModel)
                    {
                        e.Handled = true;
                    }
                }
            }
        }
    }
}
