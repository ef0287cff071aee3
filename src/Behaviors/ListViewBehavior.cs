/*
 * Two attached properties let a view model steer a ListView. Assigning an item to BringIntoView
 * scrolls to that item and may refresh its container's layout. Setting RefreshList to true makes
 * the list re-evaluate its Items view. Both callbacks ignore elements that are not a ListView.
 */
using System.Windows;
using System.Windows.Controls;

using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder.Behaviors
{
    public static class ListViewBehavior
    {
        #region BringIntoView DependencyProperty

        public static readonly DependencyProperty BringIntoViewProperty =
            DependencyProperty.RegisterAttached("BringIntoView", typeof(object), typeof(ListViewBehavior), 
                new UIPropertyMetadata(null, OnBringIntoViewChanged));

        public static object GetBringIntoView(DependencyObject obj)
        {
            return (object) obj.GetValue(BringIntoViewProperty);
        }

        public static void SetBringIntoView(DependencyObject obj, object value)
        {
            obj.SetValue(BringIntoViewProperty, value);
        }

        /// <summary>
        /// ScrollIntoView runs first so that, in a virtualized list, a container for the item has
        /// been generated before ContainerFromItem asks for it. If no container is found, the
        /// layout step is skipped.
        /// </summary>
        private static void OnBringIntoViewChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ListView)
            {
                var view = (ListView)sender;
                if (e.NewValue != null)
                {
                    view.ScrollIntoView(e.NewValue);

                    if (view.ItemContainerGenerator.ContainerFromItem(e.NewValue) is ListViewItem item)
                    {   
                        // Layout is updated for every item except a step view model that is
                        // currently being edited, or an output log entry. Those two are only
                        // scrolled to.
                        switch (e.NewValue)
                        {
                            case StepViewModelBase step:
                                if (!step.IsEditing)
                                {
                                    item.UpdateLayout();
                                }
                                break;
                            case OutputLogViewModel _:
                                break;
                            default:
                                item.UpdateLayout();
                                break;
                        }
                    }
                }
            }
        }
        #endregion

        #region RefreshList DependencyProperty

        public static readonly DependencyProperty RefreshListProperty =
            DependencyProperty.RegisterAttached("RefreshList", typeof(object), typeof(ListViewBehavior), 
                new UIPropertyMetadata(false, OnRefreshListChanged));

        public static bool GetRefreshList(DependencyObject obj)
        {
            return (bool) obj.GetValue(RefreshListProperty);
        }

        public static void SetRefreshList(DependencyObject obj, bool value)
        {
            obj.SetValue(RefreshListProperty, value);
        }

        private static void OnRefreshListChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ListView)
            {
                // Refreshes only on true. Because the callback fires only when the value changes,
                // the source has to reset the property to false before another true can trigger a
                // second refresh.
                if ((bool)e.NewValue == true)
                {
                    var view = (ListView)sender;
                    view.Items.Refresh();
                }
            }
        }
        #endregion
    }
}
