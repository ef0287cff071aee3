/*
 * Attached properties make the items of a TreeView draggable. Any left press in the tree stores
 * its position and hit element in a static DragParameters. Once the pointer moves past the system
 * drag distance with the button held, the enclosing TreeViewItem's DataContext is put in a
 * DataObject under the DataFormat type and dragged with Move. When the EnableVisualDragging
 * preference is on, a half-opaque DragAdorner copy of the item's DragVisualType panel follows the
 * pointer over the main window's content. State is static and shared by every TreeView using the
 * behavior.
 */
using AutoMate.TaskBuilder.Adorners;
using AutoMate.TaskBuilder.Behaviors;
using AutoMate.TaskBuilder.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.Behaviors
{
    public class VisualTreeItemDragBehavior
    {
        /// <summary>
        /// Set only on a TreeView through its accessors; toggling it hooks or unhooks the three
        /// tunnelling mouse handlers.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(VisualTreeItemDragBehavior), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IsEnabledPropertyValueChanged)));
        /// <summary>
        /// The Type used as the DataObject format; its change callback does nothing.
        /// </summary>
        public static readonly DependencyProperty DataFormatProperty = DependencyProperty.RegisterAttached("DataFormat",typeof(Type), typeof(VisualTreeItemDragBehavior), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(DataFormatPropertyValueChanged)));
        /// <summary>
        /// The element found with this type is cast to Panel, so it must name a Panel subclass
        /// present in each item.
        /// </summary>
        public static readonly DependencyProperty DragVisualTypeProperty = DependencyProperty.RegisterAttached("DragVisualType", typeof(Type), typeof(VisualTreeItemDragBehavior), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(DragVisualTypePropertyValueChanged)));
        /// <summary>
        /// Alive only while DragVisually runs; the feedback and drag-over handlers check it for
        /// null.
        /// </summary>
        private static DragAdorner m_Adorner = null;
        /// <summary>
        /// Null means no drag is armed; a press sets it, and a release or a finished drag clears
        /// it.
        /// </summary>
        private static DragParameters m_DragParams;
        /// <summary>
        /// The main window's content, which hosts the ghost and serves as its coordinate space.
        /// </summary>
        private static FrameworkElement m_DragScope;
        private class DragParameters
        {
            public bool DragStarted { get; set; }
            public Point DragStartPos { get; set; }
            public DependencyObject DragSender { get; set; }
        }
        public static bool GetIsEnabled(TreeView obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }
        public static void SetIsEnabled(TreeView obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }
        public static Type GetDataFormat(DependencyObject obj)
        {
            return (Type)obj.GetValue(DataFormatProperty);
        }

        public static void SetDataFormat(DependencyObject obj, Type format)
        {
            obj.SetValue(DataFormatProperty, format);
        }
        public static Type GetDragVisualType(DependencyObject obj)
        {
            return (Type)obj.GetValue(DragVisualTypeProperty);
        }

        public static void SetDragVisualType(DependencyObject obj, Type format)
        {
            obj.SetValue(DragVisualTypeProperty, format);
        }
        private static void DragVisualTypePropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void DataFormatPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Unlike the list behavior, there is no dragger marker and no selection handling.
        /// Tunnelling events reach the tree before its items, so these handlers see every press,
        /// move and release.
        /// </summary>
        private static void IsEnabledPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var senderAsTreeView = d as TreeView;
            if ((bool)e.NewValue == true)
            {
                // Instantiate drag behavior when the "IsEnabled" property changes to true
                senderAsTreeView.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown);
                senderAsTreeView.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(OnPreviewMouseLeftButtonUp);
                senderAsTreeView.PreviewMouseMove += new MouseEventHandler(OnPreviewMouseMove);
            }
            else
            {
                // Dispose drag behavior when the "IsEnabled" property changes to false
                senderAsTreeView.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown);
                senderAsTreeView.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(OnPreviewMouseLeftButtonUp);
                senderAsTreeView.PreviewMouseMove -= new MouseEventHandler(OnPreviewMouseMove);
            }
        }
        /// <summary>
        /// Arms a drag on every press, even on empty space; in that case the move handler finds no
        /// TreeViewItem and only disarms.
        /// </summary>
        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var senderAsTreeView = sender as TreeView;
            // Try to cache important stuff for further use
            m_DragParams = new DragParameters()
            {
                DragStartPos = e.GetPosition(senderAsTreeView),
                DragSender = e.OriginalSource as DependencyObject,
                DragStarted = false,
            };
        }
        /// <summary>
        /// A release before the threshold is crossed disarms the drag, so a plain click never
        /// starts one.
        /// </summary>
        private static void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clear drag paramters after successful dragging
            m_DragParams = null;
        }
        /// <summary>
        /// Fires the drag once the armed press has moved far enough with the button held, then
        /// disarms whether or not an item was found.
        /// </summary>
        private static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (m_DragParams == null) return;
            var senderAsTreeView = sender as TreeView;
            Point posNow = e.GetPosition(senderAsTreeView);
            Vector diff = m_DragParams.DragStartPos - posNow;
            // Example: if both system minimums are 4, moving from (20,20) to (25,21) gives |dx| =
            // 5 and starts the drag.
            if (e.LeftButton == MouseButtonState.Pressed && (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                // Flagged before DoDragDrop, so a further move handled while this drag is in
                // progress returns instead of starting a second drag.
                lock (m_DragParams)
                {
                    if (m_DragParams.DragStarted) return;
                    m_DragParams.DragStarted = true;
                }
                // The item is found from the element hit at press time, not from the current
                // pointer position.
                var treeviewitem = m_DragParams.DragSender.FindVisualAncestor<TreeViewItem>();
                if (treeviewitem != null)
                {
                    DataObject data = new DataObject(GetDataFormat(senderAsTreeView), treeviewitem.DataContext);
                    Type dt = GetDragVisualType(senderAsTreeView);
                    Panel visual = (Panel)treeviewitem.FindVisualChild(dt);
                    if (App.Instance.Preferences.EnableVisualDragging)
                    {
                        // Copies the item's background onto the panel so the ghost is drawn with
                        // it, then sets the panel background to null once the drag returns.
                        visual.Background = treeviewitem.Background;
                        DragVisually(e, senderAsTreeView, visual, data);
                        visual.Background = null;
                    }
                    else
                    {
                        // Without the ghost, the drag allows only Move.
                        DragDrop.DoDragDrop(senderAsTreeView, data, DragDropEffects.Move);
                    }
                }
                // Clears drag state so another drag doesn't start without intervention (i.e., starts when the mouse is let up)
                m_DragParams = null;
            }
        }
        /// <summary>
        /// Shows the ghost only while the current effect includes Move and hides it elsewhere,
        /// keeping the default cursors.
        /// </summary>
        private static void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            bool validEffect = (e.Effects & DragDropEffects.Move) != 0;
            if (m_Adorner != null) m_Adorner.Visibility = validEffect ? Visibility.Visible : Visibility.Collapsed;
            e.UseDefaultCursors = true;
            e.Handled = true;
        }
        /// <summary>
        /// Places the ghost at the pointer's position relative to the drag scope on each drag-over
        /// inside the window content.
        /// </summary>
        private static void OnPreviewDragOver(object sender, DragEventArgs args)
        {
            if (m_Adorner != null)
            {
                m_Adorner.LeftOffset = args.GetPosition(m_DragScope).X;
                m_Adorner.TopOffset = args.GetPosition(m_DragScope).Y;
            }
        }
        /// <summary>
        /// Feedback is hooked on the tree because the drag source raises it, while drag-over is
        /// hooked on the scope so the ghost tracks across the whole window.
        /// </summary>
        private static void DragVisually(MouseEventArgs e, UIElement dragSource, UIElement dragElement, DataObject dragData)
        {
            // Initializes drag settings
            // UIElement contains GiveFeedback, PreviewDragOver, DragEnter, and DragLeave events
            m_DragScope = Application.Current.MainWindow.Content as FrameworkElement;
            dragSource.GiveFeedback += new GiveFeedbackEventHandler(OnGiveFeedback);
            m_DragScope.PreviewDragOver += new DragEventHandler(OnPreviewDragOver);
            // The ghost is drawn at a fixed 0.5 opacity.
            m_Adorner = new DragAdorner(m_DragScope, dragElement, 0.5);
            var layer = AdornerLayer.GetAdornerLayer(m_DragScope);
            layer.Add(m_Adorner);
            // Blocks until the drop or cancel, so the adorner removal and handler detaching below
            // run once the drag is over.
            DragDrop.DoDragDrop(dragSource, dragData, DragDropEffects.Move);
            layer.Remove(m_Adorner);
            m_Adorner = null;
            // Detach event handlers
            dragSource.GiveFeedback -= new GiveFeedbackEventHandler(OnGiveFeedback);
            // Detached after each drag so the static handlers are not added again on top of
            // earlier registrations.
            m_DragScope.PreviewDragOver -= new DragEventHandler(OnPreviewDragOver);
        }
    }
}
