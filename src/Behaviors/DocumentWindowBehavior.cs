/*
 * Lets a binding activate an Actipro DocumentWindow. The attached IsFocused property binds two-way
 * by default, and when it turns true, the window it is attached to is activated. Setting it to
 * false leaves the window as it is.
 */
using System.Windows;
using ActiproSoftware.Windows.Controls.Docking;

namespace AutoMate.TaskBuilder.Behaviors
{
    public static class DocumentWindowBehavior
    {
        #region IsFocused DependencyProperty

        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached(
            "IsFocused",
            typeof(bool),
            typeof(DocumentWindowBehavior),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsFocusedPropertyChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The direct cast expects the property to sit on a DocumentWindow; any other element
            // type throws InvalidCastException here.
            var item = (DocumentWindow)d;
            if (item != null)
            {
                if ((bool)e.NewValue)
                {
                    item.Activate(true);
                }
            }
        }

        #endregion
    }
}
