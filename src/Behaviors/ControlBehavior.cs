/*
 * Attached properties that drive focus, text selection, undo and column sizing on WPF controls
 * from bindings or XAML. Each property registers a change callback that acts only when the new
 * value is true, or, for the column property, a non-negative index. Setting a property back to
 * false or -1 does nothing. WPF raises the callback only when the value actually changes, so a
 * binding must switch the value off and on again to repeat the action. The properties share no
 * state, and each callback works only on the element the property is attached to.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using AutoMate.TaskBuilder.Controls;
using AutoMate.TaskBuilder.HelpersUI;

namespace AutoMate.TaskBuilder.Behaviors
{
    public static class ControlBehavior
    {
        #region IsFirstTextBoxSelected DependencyProperty

        public static readonly DependencyProperty IsFirstTextBoxSelectedProperty
            = DependencyProperty.RegisterAttached("IsFirstTextBoxSelected", typeof(bool), typeof(ControlBehavior),
                                                    new UIPropertyMetadata(false, OnIsFirstTextBoxSelectedPropertyChanged));

        public static bool GetIsFirstTextBoxSelected(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFirstTextBoxSelectedProperty);
        }

        public static void SetIsFirstTextBoxSelected(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFirstTextBoxSelectedProperty, value);
        }

        /// <summary>
        /// Asks FindVisualChild for a TextBox in the attached element's visual tree. If one is
        /// returned, all of its text is selected and then it takes keyboard focus; if none is
        /// found, nothing happens.
        /// </summary>
        private static void OnIsFirstTextBoxSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var tb = d.FindVisualChild<TextBox>();
                if (tb != null)
                {
                    tb.SelectAll();
                    tb.Focus();
                }
            }
        }
        #endregion

        #region IsFocused DependencyProperty

        public static readonly DependencyProperty IsFocusedProperty
            = DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(ControlBehavior),
                                                    new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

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
            // Default value
            var focusDelay = 0;

            if ((bool) e.NewValue)
            {
                // When the property sits on a ContentPresenter, the callback works on the
                // presenter's Content instead. The following cast therefore expects that content
                // to be a UIElement.
                if (d is ContentPresenter)
                    d = (DependencyObject) ((ContentPresenter) d).Content;

                // The element is cast once here because the deferred focus call in the default
                // branch captures uie and runs later on another thread.
                var uie = (UIElement)d;

                switch (d)
                {
                    // The two edit-box types start their own edit mode and skip the generic focus
                    // path. The TreeView variant first selects the enclosing TreeViewItem found in
                    // the visual tree, so the node being edited also becomes the tree's selection.
                    case EditBox editBox:
                        editBox.StartEditMode(400);
                        break;
                    case TreeViewEditBox treeViewEditBox:
                    {
                        if (d.GetParentDependencyObjectFromVisualTree(typeof(TreeViewItem)) is TreeViewItem parentTreeViewItem)
                        {
                            parentTreeViewItem.IsSelected = true;
                        }
                        treeViewEditBox.StartEditMode(400);
                        break;
                    }
                    default:
                    {
                        // For any other control the text is selected immediately, but focus is
                        // deferred. A WatermarkedTextBox supplies its own FocusDelay, and every
                        // other control keeps the default of 0.
                        switch (d)
                        {
                            case TextBox textBox:
                                if (textBox is WatermarkedTextBox watermarkedTextBox)
                                {
                                    focusDelay = watermarkedTextBox.FocusDelay;
                                }
                                textBox.SelectAll();
                                break;
                            case PasswordBox passwordBox:
                                passwordBox.SelectAll();
                                break;
                        }
                        // Sleeps on a background task, then marshals Focus back to the UI thread
                        // through the application dispatcher; if there is no current Application,
                        // the focus call is skipped. For example, a FocusDelay of 250 waits 250 ms
                        // before focusing.
                        Task.Factory.StartNew(() =>
                        {
                            System.Threading.Thread.Sleep(focusDelay);
                            Application.Current?.Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => uie.Focus()));
                        });

                        break;
                    }
                }
            }
        }
        #endregion

        #region IsInvalid DependencyProperty

        public static readonly DependencyProperty IsInvalidProperty
            = DependencyProperty.RegisterAttached("IsInvalid", typeof(bool), typeof(ControlBehavior),
                                                    new UIPropertyMetadata(false, OnIsInvalidPropertyChanged));

        public static bool GetIsInvalid(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsInvalidProperty);
        }

        public static void SetIsInvalid(DependencyObject obj, bool value)
        {
            obj.SetValue(IsInvalidProperty, value);
        }

        /// <summary>
        /// Walks a TextBox back through its whole undo stack, so every edit still recorded in it is
        /// reverted. The restored text is then selected and focused. Other element types are
        /// ignored.
        /// </summary>
        private static void OnIsInvalidPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (d is TextBox)
                {
                    var tb = (TextBox) d;
                    while (tb.CanUndo)
                    {
                        tb.Undo();
                    }

                    tb.SelectAll();
                    tb.Focus();
                }
            }
        }
        #endregion

        #region ShowSelection DependencyProperty

        public static readonly DependencyProperty ShowSelectionProperty
            = DependencyProperty.RegisterAttached("ShowSelection", typeof(bool), typeof(ControlBehavior),
                                                    new UIPropertyMetadata(false, OnShowSelectionPropertyChanged));

        public static bool GetShowSelection(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowSelectionProperty);
        }

        public static void SetShowSelection(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowSelectionProperty, value);
        }

        private static void OnShowSelectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Only a FancyTextBlock reacts; the callback asks it to apply its selection.
                if (d is FancyTextBlock)
                {
                    ((FancyTextBlock)d).SetSelection();
                }
            }
        }
        #endregion

        #region AutoResizeGridViewColumn DependencyProperty

        public static readonly DependencyProperty AutoResizeGridViewColumnProperty
            = DependencyProperty.RegisterAttached("AutoResizeGridViewColumn", typeof(int), typeof(ControlBehavior),
                                                    new UIPropertyMetadata(-1, OnAutoResizeGridViewColumnChanged));

        public static int GetAutoResizeGridViewColumn(DependencyObject obj)
        {
            return (int)obj.GetValue(AutoResizeGridViewColumnProperty);
        }

        public static void SetAutoResizeGridViewColumn(DependencyObject obj, int value)
        {
            obj.SetValue(AutoResizeGridViewColumnProperty, value);
        }

        /// <summary>
        /// The new value is an index into the Columns of a ListView whose View is a GridView. The
        /// callback casts to both types and indexes Columns directly.
        /// </summary>
        private static void OnAutoResizeGridViewColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var index = (int)e.NewValue;
            if (index >= 0)
            {
                var listView = (ListView)d;
                var gridView = (GridView)listView.View;

                gridView.Columns[index].Width = gridView.Columns[index].ActualWidth;  // Set to current actual width first!!!
                // NaN means auto width, but the change registers only if it differs from the
                // current Width. Pinning the column to its ActualWidth first makes the reset to
                // NaN a real change, so the column re-measures to its content. For example, a
                // column at NaN with ActualWidth 80 becomes 80 and then NaN again.
                gridView.Columns[index].Width = Double.NaN;
            }
        }
        #endregion
    }
}
