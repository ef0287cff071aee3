/*
 * Gives a TreeView a two-way bindable SelectedItem. A change of selection in the tree is copied
 * into SelectedItem. When SelectedItem is set from the bound source, the callback either selects a
 * TreeViewItem it was given directly, or searches the tree for the container whose DataContext is
 * the new value and selects that. The search expands nodes and generates virtualized children as
 * it goes. Selecting the container raises the tree's SelectedItemChanged, which writes back the
 * same value and so triggers no further callback.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

using AutoMate.TaskBuilder.HelpersUI;

namespace AutoMate.TaskBuilder.Behaviors
{
    ///<summary>Makes a TreeView's SelectedItem property bindable.</summary>
    public class TreeViewBindableSelectedItemBehavior : Behavior<TreeView>
    {
        #region Dependency Properties

        /// <summary>
        /// Mirrors TreeView.SelectedItem, which is read-only and cannot be bound; it is registered
        /// with OnSelectedItemChanged as its change callback.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(TreeViewBindableSelectedItemBehavior),
                new PropertyMetadata(null, OnSelectedItemChanged));

        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }
            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }

        #endregion

        #region Protected Overrides

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.SelectedItemChanged += OnTreeViewSelectedItemChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
            }
        }

        #endregion

        /// <summary>
        /// Uses reflection to look up the non-public BringIndexIntoView method of a
        /// VirtualizingStackPanel and wraps it in a delegate that scrolls the panel to an index, so
        /// the container at that index gets generated. Returns null for any other panel or when the
        /// method is not found, and the caller then falls back to ContainerFromIndex.
        /// </summary>
        private static Action<int> GetBringIndexIntoView(Panel itemsHostPanel)
        {
            var virtualizingPanel = itemsHostPanel as VirtualizingStackPanel;
            if (virtualizingPanel == null)
            {
                return null;
            }

            var method = virtualizingPanel.GetType().GetMethod("BringIndexIntoView",
                BindingFlags.Instance | BindingFlags.NonPublic, Type.DefaultBinder, new[] { typeof(int) }, null);
            if (method == null)
            {
                return null;
            }

            return i => method.Invoke(virtualizingPanel, new object[] { i });
        }

        /// <summary>
        /// Depth-first search that returns the first container whose DataContext is the same
        /// reference as item. A non-matching container is expanded for the duration of the search
        /// and its template is applied so that its items host exists. Each child container is then
        /// generated and searched recursively. If nothing matches below a node that was collapsed
        /// before the search, it is collapsed again.
        /// </summary>
        private static TreeViewItem GetTreeViewItem(ItemsControl container, object item)
        {
            if (container != null)
            {
                if (container.DataContext == item)
                {
                    return container as TreeViewItem;
                }

                var wasExpanded = true;

                // Expand the current container
                var parentTreeViewItem = container as TreeViewItem;
                if (parentTreeViewItem != null)
                {
                    wasExpanded = parentTreeViewItem.IsExpanded;
                    if (!wasExpanded)
                    {
                        container.SetValue(TreeViewItem.IsExpandedProperty, true);
                    }
                }
                container.ApplyTemplate();

                var itemsHost = WPFHelper.FindItemsHost(container);
                var panel = (Panel) itemsHost;
                var childrenCollection = panel.Children;
                var bringIndexIntoView = GetBringIndexIntoView(panel);

                for (int i = 0, count = container.Items.Count; i < count; i++)
                {
                    TreeViewItem subContainer;
                    if (bringIndexIntoView != null)
                    {
                        bringIndexIntoView(i);
                        subContainer = (TreeViewItem) container.ItemContainerGenerator.ContainerFromIndex(i);
                    }
                    else
                    {
                        subContainer = (TreeViewItem) container.ItemContainerGenerator.ContainerFromIndex(i);
                        subContainer?.BringIntoView();
                    }
                    // A child whose container still cannot be obtained is skipped, and the search
                    // goes on with the next index.
                    if (subContainer == null)
                    {
                        continue;
                    }
                    var resultContainer = GetTreeViewItem(subContainer, item);
                    if (resultContainer != null)
                    {
                        // On the way back up, each container on the path to the match, the match
                        // included, is left expanded so the selected node is visible.
                        subContainer.IsExpanded = true;
                        return resultContainer;
                    }
                }

                if (container is TreeViewItem && !wasExpanded)
                {
                    if (((TreeViewItem) container).IsExpanded)
                    {
                        container.SetValue(TreeViewItem.IsExpandedProperty, false);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A TreeViewItem value is selected directly; any other value is searched for starting from
        /// the tree root. When no matching container is found, the tree's selection is left
        /// unchanged.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var item = e.NewValue as TreeViewItem;
            if (item != null)
            {
                item.SetValue(TreeViewItem.IsSelectedProperty, true);
                return;
            }

            var bindableTree = (TreeViewBindableSelectedItemBehavior)sender;
            var tree = bindableTree.AssociatedObject;
            if (tree == null)
            {
                return;
            }

            item = GetTreeViewItem(tree, e.NewValue);
            if (item != null)
            {
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Copies the tree's selection into the bindable property, the tree-to-source half of the
        /// two-way sync.
        /// </summary>
        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.SelectedItem = e.NewValue;
        }
    }
}
