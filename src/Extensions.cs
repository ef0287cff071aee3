using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AutoMate.TaskBuilder
{
    /// <summary>
    /// Extension methods the program calls on WPF elements and collections (the step ones are in
    /// Extensions.Steps.cs).
    /// They stand in namespace AutoMate.TaskBuilder, so every file of the program sees them.
    /// </summary>
    public static partial class Extensions
    {
        #region Visual tree

        /// <summary>
        /// Returns the element itself or its nearest visual (or, for content elements, logical)
        /// ancestor of type T; null when there is none or the element is null.
        /// </summary>
        public static T FindVisualAncestor<T>(this DependencyObject element)
            where T : DependencyObject
        {
            DependencyObject current = element;
            while (current != null)
            {
                T typed = current as T;
                if (typed != null)
                {
                    return typed;
                }
                current = GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Returns the first visual descendant of type T, searching level by level; null when
        /// there is none.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject element)
            where T : DependencyObject
        {
            return FindVisualChild(element, typeof(T)) as T;
        }

        /// <summary>
        /// Returns the first visual descendant that is of the given type (or derives from it),
        /// searching level by level; null when there is none.
        /// </summary>
        public static UIElement FindVisualChild(this DependencyObject element, Type type)
        {
            if (element == null || type == null)
            {
                return null;
            }
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                int count = GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    if (type.IsInstanceOfType(child) && child is UIElement)
                    {
                        return (UIElement)child;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every visual descendant of type T, in depth-first order.
        /// </summary>
        public static List<T> FindVisualChildren<T>(this DependencyObject element)
            where T : DependencyObject
        {
            return FindVisualChildrenWeak<T>(element).ToList();
        }

        /// <summary>
        /// Yields the visual descendants of type T one by one as the tree is walked (depth-first),
        /// without building a list first.
        /// </summary>
        public static IEnumerable<T> FindVisualChildrenWeak<T>(this DependencyObject element)
            where T : DependencyObject
        {
            if (element == null)
            {
                yield break;
            }
            int count = GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                T typed = child as T;
                if (typed != null)
                {
                    yield return typed;
                }
                foreach (T descendant in FindVisualChildrenWeak<T>(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The visual parent of an element, or the logical parent of a content element (a Run in
        /// a TextBlock) that has no visual parent.
        /// </summary>
        internal static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(element);
                if (parent != null)
                {
                    return parent;
                }
            }
            return LogicalTreeHelper.GetParent(element);
        }

        private static int GetChildrenCount(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                return VisualTreeHelper.GetChildrenCount(element);
            }
            return 0;
        }

        /// <summary>
        /// The point moved by the given offset.
        /// </summary>
        public static Point OffsetBy(this Point point, Point offset)
        {
            return new Point(point.X + offset.X, point.Y + offset.Y);
        }

        #endregion

        #region Collections

        /// <summary>
        /// Adds the items to the end of the collection, in order.
        /// </summary>
        public static void AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            // A copy is taken first, so adding from a view of the same collection is safe.
            foreach (T item in items.ToList())
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Removes each of the items from the collection; items it does not hold are skipped.
        /// </summary>
        public static void RemoveRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }
            // A copy is taken first, so the items may be a selection of the same collection.
            foreach (T item in items.ToList())
            {
                collection.Remove(item);
            }
        }

        /// <summary>
        /// The first item that the collection's default view shows (its filter and sort applied),
        /// or null when the view shows none.
        /// </summary>
        public static object FirstShowing(this IEnumerable collection)
        {
            if (collection == null)
            {
                return null;
            }
            ICollectionView view = CollectionViewSource.GetDefaultView(collection);
            IEnumerable shown = view ?? collection;
            foreach (object item in shown)
            {
                return item;
            }
            return null;
        }

        #endregion
    }
}
