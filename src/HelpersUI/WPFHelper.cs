using System;
using System.Windows;
using System.Windows.Controls;

namespace AutoMate.TaskBuilder.HelpersUI
{
    /// <summary>
    /// Helpers for walking the WPF element tree.
    /// </summary>
    public static class WPFHelper
    {
        #region Public Methods

        /// <summary>
        /// Returns the element itself or its nearest ancestor (visual, or logical for content
        /// elements) that is of the given type or derives from it; null when there is none.
        /// </summary>
        public static DependencyObject GetParentDependencyObjectFromVisualTree(this DependencyObject startObject, Type type)
        {
            DependencyObject current = startObject;
            while (current != null)
            {
                if (type.IsInstanceOfType(current))
                {
                    return current;
                }
                current = Extensions.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Returns the panel that hosts the items of the items control (the panel of its template
        /// with IsItemsHost set); null when the template has not made one.
        /// </summary>
        public static Panel FindItemsHost(ItemsControl itemsControl)
        {
            foreach (Panel panel in itemsControl.FindVisualChildrenWeak<Panel>())
            {
                if (panel.IsItemsHost && ItemsControl.GetItemsOwner(panel) == itemsControl)
                {
                    return panel;
                }
            }
            return null;
        }

        #endregion
    }
}
