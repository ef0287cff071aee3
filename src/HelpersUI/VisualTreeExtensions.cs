/*
 * Provides extension methods for walking the WPF visual tree, up through parents or down through
 * children, to find elements by type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AutoMate.TaskBuilder.HelpersUI
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Starts at the parent, so d itself is never returned. The `as` test means that a subclass
        /// of T also matches, and the nearest match wins.
        /// </summary>
        public static T GetVisualAncestor<T>(this DependencyObject d)
            where T : class
        {
            var p = VisualTreeHelper.GetParent(d);
            while (p != null)
            {
                var typed = p as T;
                if (typed != null) return typed;
                p = VisualTreeHelper.GetParent(p);
            }
            return null;
        }

        /// <summary>
        /// Unlike the generic overload, this compares exact runtime types, so instances of derived
        /// types are skipped.
        /// </summary>
        public static DependencyObject GetVisualAncestor(this DependencyObject d, System.Type type)
        {
            var p = VisualTreeHelper.GetParent(d);
            while (p != null)
            {
                if (p.GetType() == type) return p;
                p = VisualTreeHelper.GetParent(p);
            }
            return null;
        }

        // This gets only the first matching element in its visual descendent.
        public static T GetVisualDescendent<T>(this DependencyObject d)
            where T : DependencyObject
        {
            // The enumeration is lazy, so returning inside the loop stops the walk at the first
            // match in depth-first order.
            var descendents = GetVisualDescendents<T>(d);
            foreach (var descendent in descendents)
                return descendent;

            return null;
        }

        /// <summary>
        /// Yields matches in depth-first pre-order: each child is yielded before its own
        /// descendants and before its later siblings. Nothing runs until the result is enumerated.
        /// </summary>
        public static IEnumerable<T> GetVisualDescendents<T>(this DependencyObject d)
            where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(d);

            for (int n = 0; n < count; n++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(d, n);

                if (child is T)
                    yield return (T)child;

                foreach (var match in child.GetVisualDescendents<T>())
                    yield return match;
            }
        }
    }
}
