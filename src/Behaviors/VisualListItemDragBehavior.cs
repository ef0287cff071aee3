/*
 * Attached properties make the items of a ListView draggable, but a drag can start only from an
 * element inside an item that is marked IsDragger. Press handlers hit-test the clicked item for
 * such a marker and store the start point in the static DragParameters. The move handler starts
 * DoDragDrop once the pointer passes the system drag distance. It sends either the item's
 * DataContext or an ArrayList of every selected item's DataContext, under the DataFormat type. All
 * state is static, so one pending drag is tracked across every ListView using the behavior. The
 * selection is saved on press and restored afterwards, so a plain click on a selected item can
 * still drag the whole group.
 */
using AutoMate.TaskBuilder.Adorners;
using AutoMate.TaskBuilder.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace AutoMate.TaskBuilder.Behaviors
{
    /// <summary>
    /// Holds only static members; it is used through the attached properties and never
    /// instantiated.
    /// </summary>
    public class VisualListItemDragBehavior
    {
        /// <summary>
        /// Marks an element inside an item template as the handle for dragging; a press that
        /// hit-tests onto no marked element leaves the drag unarmed.
        /// </summary>
        public static readonly DependencyProperty IsDraggerProperty = DependencyProperty.RegisterAttached("IsDragger", typeof(bool), typeof(VisualListItemDragBehavior), new FrameworkPropertyMetadata(false) );
        /// <summary>
        /// Readable and settable only on a ListView through its accessors; toggling it hooks or
        /// unhooks the five mouse handlers below.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(VisualListItemDragBehavior), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IsEnabledPropertyValueChanged)));
        /// <summary>
        /// The Type passed as the DataObject format, so a drop target must ask for this same Type
        /// to read the dragged data.
        /// </summary>
        public static readonly DependencyProperty DataFormatProperty = DependencyProperty.RegisterAttached("DataFormat", typeof(Type), typeof(VisualListItemDragBehavior), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Names the kind of descendant looked up inside a single dragged item; that element is
        /// dimmed and, with visual dragging, cloned into the ghost adorner.
        /// </summary>
        public static readonly DependencyProperty DragVisualTypeProperty = DependencyProperty.RegisterAttached("DragVisualType", typeof(Type), typeof(VisualListItemDragBehavior), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Defaults to Move and is passed unchanged as the allowed effects to DoDragDrop.
        /// </summary>
        public static readonly DependencyProperty AllowedDragDropEffectsProperty = DependencyProperty.RegisterAttached("AllowedDragDropEffects", typeof(DragDropEffects), typeof(VisualListItemDragBehavior), new FrameworkPropertyMetadata(DragDropEffects.Move));
        /// <summary>
        /// Opacity applied to the single dragged visual for the length of the drag; multi-item
        /// drags use a fixed 0.5 instead.
        /// </summary>
        public static readonly DependencyProperty SourceOpacityProperty = DependencyProperty.RegisterAttached("SourceOpacity", typeof(double), typeof(VisualListItemDragBehavior), new FrameworkPropertyMetadata(0.45));
        /// <summary>
        /// Snapshot of the selected item containers, taken on a plain press over an
        /// already-selected item and consumed by OnMouseLeftButtonDown to reselect them.
        /// </summary>
        private static readonly List<ListViewItem> m_SelectedItems = new List<ListViewItem>();
        /// <summary>
        /// Null means no drag is armed; it is set by a press on a dragger and cleared on release,
        /// on a press outside any item and after each drag.
        /// </summary>
        private static DragParameters m_DragParams;
        /// <summary>
        /// Exists only while DragVisually runs, which is why the feedback and drag-over handlers
        /// check it for null.
        /// </summary>
        private static DragAdorner m_Adorner = null;
        /// <summary>
        /// The main window's content: the element that hosts the ghost adorner and the coordinate
        /// space its offsets are measured in.
        /// </summary>
        private static FrameworkElement m_DragScope;
        public static bool GetIsDragger(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDraggerProperty);
        }

        public static void SetIsDragger(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDraggerProperty, value);
        }

        public static bool GetIsEnabled(ListView obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(ListView obj, bool value)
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

        public static DragDropEffects GetAllowedDragDropEffects(DependencyObject obj)
        {
            return (DragDropEffects)obj.GetValue(AllowedDragDropEffectsProperty);
        }

        public static void SetAllowedDragDropEffects(DependencyObject obj, DragDropEffects effects)
        {
            obj.SetValue(AllowedDragDropEffectsProperty, effects);
        }

        public static double GetSourceOpacity(DependencyObject obj)
        {
            return (double)obj.GetValue(SourceOpacityProperty);
        }

        public static void SetSourceOpacitys(DependencyObject obj, double opacity)
        {
            obj.SetValue(SourceOpacityProperty, opacity);
        }

        /// <summary>
        /// The as cast is used without a null check, so d must be a ListView.
        /// </summary>
        private static void IsEnabledPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var senderAsListView = d as ListView;
            if ((bool)e.NewValue == true)
            {
                // Because the selection of ListViewItem happens in the PreviewMouseLeftButtonDown event, we write code to handle the PreviewMouseLeftButtonDown event here.
                senderAsListView.AddHandler(ListView.PreviewMouseLeftButtonDownEvent, new RoutedEventHandler(OnPreviewMouseLeftButtonDown), true);
                // Registered with handledEventsToo set to true as well, so it runs even when an
                // element has already marked the press handled.
                senderAsListView.AddHandler(ListView.MouseLeftButtonDownEvent, new RoutedEventHandler(OnMouseLeftButtonDown), true);
                senderAsListView.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(OnPreviewMouseLeftButtonUp);
                senderAsListView.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
                senderAsListView.PreviewMouseMove += new MouseEventHandler(OnPreviewMouseMove);
            }
            else
            {
                // New delegates to the same static methods compare equal to the ones added
                // earlier, so these calls remove the earlier registrations.
                senderAsListView.RemoveHandler(ListView.PreviewMouseLeftButtonDownEvent, new RoutedEventHandler(OnPreviewMouseLeftButtonDown));
                senderAsListView.RemoveHandler(ListView.MouseLeftButtonDownEvent, new RoutedEventHandler(OnMouseLeftButtonDown));
                senderAsListView.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(OnPreviewMouseLeftButtonUp);
                senderAsListView.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseLeftButtonUp);
                senderAsListView.PreviewMouseMove -= new MouseEventHandler(OnPreviewMouseMove);
            }
        }

        /// <summary>
        /// Decides on each press whether a drag is armed. Over an item, it snapshots the selection
        /// and arms only if a dragger was hit. Elsewhere, it clears the selection (except on a
        /// scroll bar) and disarms.
        /// </summary>
        private static void OnPreviewMouseLeftButtonDown(object sender, EventArgs e)
        {
            var args = (MouseButtonEventArgs)e;
            var senderAsListView = sender as ListView;
            var senderAsListViewItem = (args.OriginalSource as DependencyObject).FindVisualAncestor<ListViewItem>();
            if (senderAsListViewItem != null) 
            {
                // With Ctrl or Shift held, nothing is recorded, so the ListView's own multi-select
                // handling is left alone.
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    // the ListViewItem had just been deselected in PreviewMouseLeftButtonDown event.
                    // However, we try to record ListView seletced items in order to support multiple-selection draggging.
                    if (senderAsListViewItem.IsSelected == true && args.ClickCount == 1)
                    {
                        // A double click or a click on an unselected item skips this, leaving the
                        // earlier snapshot as it was.
                        m_SelectedItems.Clear();
                        foreach (var item in senderAsListView.FindVisualChildren<ListViewItem>())
                        {
                            if (item.IsSelected == true)
                            {
                                m_SelectedItems.Add(item);
                            }
                        }
                    }
                }

                // The hit test below runs in the item's coordinate space, so the press point is
                // taken relative to the item.
                var posItemRelative = args.GetPosition(senderAsListViewItem);
                bool foundDraggable = false;
                // Enumerate all visual elements within the ListView item that the user has clicked on
                VisualTreeHelper.HitTest(senderAsListViewItem, null, r => {
                    var HitResult = r.VisualHit;
                    // Gets if a dependancy object is marked as a dragger target.  Draggers are a small area within the list item that are sensetive for mouse events
                    //  If the visual hit is a dragger, then the use has clicked within the dragger zone
                    if (GetIsDragger(HitResult))
                    {
                        foundDraggable = true;
                        return HitTestResultBehavior.Stop;
                    }
                    else return HitTestResultBehavior.Continue;
                }, new PointHitTestParameters(posItemRelative));
                // Only set the drag paramters if we actually clicked on the dragger for that list view item
                if (foundDraggable)
                {
                    // DragStartPos is in ListView coordinates to match the move handler.
                    // DragSender keeps the hit element so the item can be found again when the
                    // drag starts.
                    m_DragParams = new DragParameters()
                    {
                        DragStartPos = args.GetPosition(senderAsListView),
                        DragSender = args.OriginalSource as DependencyObject,
                        DragStarted = false,
                    };
                }
            }
            else
            {
                // Check if the event occurs in a scroll bar (which means the scroll bar is visible - i.e. ListViewItems are many enough to make a scroll bar show).
                var senderAsScrollBar = (args.OriginalSource as DependencyObject).FindVisualAncestor<ScrollBar>();
                // A press on empty list space clears the selection; a press on the scroll bar
                // keeps it, so scrolling does not deselect.
                if (senderAsScrollBar == null)
                {
                    senderAsListView.SelectedItem = null;
                }
                m_DragParams = null;
            }
        }

        /// <summary>
        /// Runs after the item has processed the press. It disarms the drag when the press was not
        /// inside an item, then restores the saved multi-selection.
        /// </summary>
        private static void OnMouseLeftButtonDown(object sender, EventArgs e)
        {
            var args = (MouseButtonEventArgs)e;
            var senderAsListViewItem = (args.OriginalSource as DependencyObject).FindVisualAncestor<ListViewItem>();
            if (senderAsListViewItem == null)
            {
                m_DragParams = null;
            }
            // Example: with A, B and C selected, a plain click on B saves all three in the preview
            // handler. If the click narrows the selection, A and C are set back here so a drag can
            // carry them.
            if (Keyboard.Modifiers == ModifierKeys.None && m_SelectedItems.Count > 0)
            {
                // here, i always restore back to multi-selection if multiple items are selected before dragging.
                foreach (var item in m_SelectedItems)
                    item.IsSelected = true;
                // Emptied so that each snapshot is applied for only one press.
                m_SelectedItems.Clear();
            }
        }

        /// <summary>
        /// The tunnelling release reaches the ListView before its items, so releasing the button
        /// disarms any pending drag even if no move crossed the threshold.
        /// </summary>
        private static void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clear drag paramters after successful dragging
            m_DragParams = null;
        }

        /// <summary>
        /// Applies to a plain release with more than one item selected. It reduces the selection to
        /// the item under the pointer, or to none if the release is outside every item.
        /// </summary>
        private static void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var senderAsListView = sender as ListView;
            if ((Keyboard.Modifiers == ModifierKeys.None) && (senderAsListView.SelectedItems.Count > 1))
            {
                // here, i always restore to single selection if multiple items are selected without dragging.
                senderAsListView.SelectedItems.Clear();
                ListViewItem item = (e.OriginalSource as DependencyObject).FindVisualAncestor<ListViewItem>();
                if (item != null)
                    item.IsSelected = true;
            }
        }
        /// <summary>
        /// Starts the drag once the armed press has moved far enough with the button still held,
        /// then disarms.
        /// </summary>
        private static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (m_DragParams == null) return;
            var senderAsListView = sender as ListView;
            Point posNow = e.GetPosition(senderAsListView);
            Vector diff = m_DragParams.DragStartPos - posNow;
            // Example: if both system minimums are 4, a move from (10,10) to (13,15) gives |dy| =
            // 5 and starts the drag, while (13,13) does not.
            if (e.LeftButton == MouseButtonState.Pressed && (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                // DragStarted is flagged before DoDragDrop, so any further move handled while this
                // drag is in progress returns here instead of starting a second one.
                lock (m_DragParams)
                {
                    if (m_DragParams.DragStarted) return;
                    m_DragParams.DragStarted = true;
                }
                // The item is found again from the element hit at press time, not from the current
                // pointer position.
                var listviewitem = m_DragParams.DragSender.FindVisualAncestor<ListViewItem>();
                if (listviewitem != null)
                {
                    if (senderAsListView.SelectedItems.Count > 1)
                    {
                        // DataContexts are gathered in container order. A drop target therefore
                        // receives an ArrayList for several items, but the bare object for one
                        // item, under the same format.
                        ArrayList itemList = new ArrayList();
                        List<ListViewItem> selectedListViewItems = new List<ListViewItem>();
                        foreach (var item in senderAsListView.FindVisualChildren<ListViewItem>())
                        {
                            if (item.IsSelected == true)
                            {
                                itemList.Add(item.DataContext);
                                selectedListViewItems.Add(item);
                                item.Opacity = .5;
                            }
                        }
                        DataObject data = new DataObject(GetDataFormat(senderAsListView), itemList);
                        DragDropEffects dde = GetAllowedDragDropEffects(senderAsListView); ;
                        // DoDragDrop returns only when the drop completes or is cancelled, so the
                        // opacity reset below takes place after the drag.
                        DragDrop.DoDragDrop(senderAsListView, data, dde);
                        foreach (var item in selectedListViewItems)
                            item.Opacity = 1;
                    }
                    else
                    {
                        DataObject data = new DataObject(GetDataFormat(senderAsListView), listviewitem.DataContext);
                        Type dt = GetDragVisualType(senderAsListView);
                        // The DragVisualType descendant is both the element dimmed during the drag
                        // and the one copied into the ghost.
                        UIElement visual = listviewitem.FindVisualChild(dt);
                        DragDropEffects dde = GetAllowedDragDropEffects(senderAsListView); ;
                        // The current opacity is saved so it can be put back after the drag,
                        // whatever it was before.
                        var originalOpacity = visual.Opacity;
                        visual.Opacity = GetSourceOpacity(senderAsListView);
                        // The ghost itself is drawn fully opaque while the source stays dimmed.
                        var adornerOpacity = 1.0;
                        if (App.Instance.Preferences.EnableVisualDragging)
                        {
                            DragVisually(e, senderAsListView, visual, data, dde, adornerOpacity);
                        }
                        else
                        {
                            DragDrop.DoDragDrop(senderAsListView, data, dde);
                        }
                        visual.Opacity = originalOpacity;
                    }
                }
                // Clears drag state so another drag doesn't start without intervention (i.e., starts when the mouse is let up)
                m_DragParams = null;
            }
        }

        /// <summary>
        /// Shows the ghost only while the current effect includes Move, and collapses it over
        /// targets that refuse the drop or offer only other effects; the default cursors are still
        /// used.
        /// </summary>
        private static void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            bool validEffect = (e.Effects & DragDropEffects.Move) != 0;
            if (m_Adorner != null) 
                m_Adorner.Visibility = validEffect ? Visibility.Visible : Visibility.Collapsed;
            e.UseDefaultCursors = true;
            e.Handled = true;
        }

        /// <summary>
        /// Moves the ghost to the pointer's position within the drag scope. Being a tunnelling
        /// event on the scope, it fires for any drop target inside the window content.
        /// </summary>
        private static void OnPreviewDragOver(object sender, DragEventArgs args)
        {
            if (m_Adorner != null)
            {
                m_Adorner.LeftOffset = args.GetPosition(m_DragScope).X;
                m_Adorner.TopOffset = args.GetPosition(m_DragScope).Y;
            }
        }

        // Makes the element being dragged "follow" the cursor (i.e., a ghost image)
        private static void DragVisually(MouseEventArgs e, UIElement dragSource, UIElement dragElement, DataObject dragData, DragDropEffects effects, double adornerOpacity)
        {
            // Initializes drag settings
            // UIElement contains GiveFeedback, PreviewDragOver, DragEnter, and DragLeave events
            m_DragScope = Application.Current.MainWindow.Content as FrameworkElement;
            // GiveFeedback is raised on the drag source, so it is hooked on the ListView.
            // PreviewDragOver is hooked on the scope so the ghost follows the pointer across the
            // whole window.
            dragSource.GiveFeedback += new GiveFeedbackEventHandler(OnGiveFeedback);
            m_DragScope.PreviewDragOver += new DragEventHandler(OnPreviewDragOver);
            // The adorner is placed on the scope's adorner layer rather than the list's, so it is
            // not clipped to the ListView.
            m_Adorner = new DragAdorner(m_DragScope, dragElement, adornerOpacity);
            var layer = AdornerLayer.GetAdornerLayer(m_DragScope);
            layer.Add(m_Adorner);
            // Blocks until the drop or cancel, so the clean-up below runs once the drag has ended.
            DragDrop.DoDragDrop(dragSource, dragData, effects);
            if (m_Adorner != null) 
            { 
                layer.Remove(m_Adorner); 
                m_Adorner = null; 
            }
            // Detach event handlers
            dragSource.GiveFeedback -= new GiveFeedbackEventHandler(OnGiveFeedback);
            // Without these removals, each drag would add another copy of the static handlers, and
            // every later drag would run them once per earlier drag.
            m_DragScope.PreviewDragOver -= new DragEventHandler(OnPreviewDragOver);
        }
        /// <summary>
        /// Per-press state shared by the press, release and move handlers through m_DragParams.
        /// </summary>
        private class DragParameters
        {
            public bool DragStarted { get; set; }
            public Point DragStartPos { get; set; }
            public DependencyObject DragSender { get; set; }
        }
    }
}
