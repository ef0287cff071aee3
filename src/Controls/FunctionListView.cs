/*
 * Hosts the steps of one function as a list, turning mouse, keyboard and drag-and-drop input into
 * selection changes, routed editing commands and step insertions or moves on the FunctionViewModel
 * taken from DataContext. During a drag, DragEnter and DragOver call ComputeInsertionMarker to
 * find the gap between two step views under the pointer. Then, depending on the
 * EnableDragRepellancy preference, they either push the neighbouring steps apart through Repel or
 * move the StepInsertionAdorner to that gap. DragLeave and Drop undo that feedback through Attract
 * or by collapsing the adorner. Drop then reduces the dragged data to a snippet, one item or a
 * list, and calls the model's add, insert or move methods at the computed step index. The repelled
 * neighbours, m_InsertionValid and m_IgnoreDragLeave are state shared across these drag events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using AutoMate.TaskBuilder.Adorners;
using AutoMate.TaskBuilder.Behaviors;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.Constructs;
using AutoMate.TaskBuilder.Helpers;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.TaskBuilder.Views;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder.Controls
{
    public class FunctionListView : ListView
    {
        #region Dependency Properties

        /// <summary>
        /// Set by Repel when the marker has no view below the gap, so the drop would append at the
        /// end; cleared by Attract.
        /// </summary>
        public static readonly DependencyProperty IsRepelledFromBottomProperty = DependencyProperty.Register("IsRepelledFromBottom", typeof(bool), typeof(FunctionListView), new UIPropertyMetadata(false));

        public bool IsRepelledFromBottom
        {
            get { return (bool)GetValue(IsRepelledFromBottomProperty); }
            set { SetValue(IsRepelledFromBottomProperty, value); }
        }

        /// <summary>
        /// Set by Repel when the marker has no view above the gap, so the drop would go at the very
        /// top; cleared by Attract.
        /// </summary>
        public static readonly DependencyProperty IsRepelledFromTopProperty = DependencyProperty.Register("IsRepelledFromTop", typeof(bool), typeof(FunctionListView), new UIPropertyMetadata(false));

        public bool IsRepelledFromTop
        {
            get { return (bool)GetValue(IsRepelledFromTopProperty); }
            set { SetValue(IsRepelledFromTopProperty, value); }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Created in the Loaded handler only when an adorner layer is found, and shown at the
        /// marker's Y position when drag repellancy is off.
        /// </summary>
        private StepInsertionAdorner m_Adorner;
        /// <summary>
        /// Holds the marker's InsertBelowViewModel, the step just above the gap, whose
        /// IsRepelledFromBottom is set, so that Repel and Attract can clear it again.
        /// </summary>
        private StepViewModelBase m_RepelledFromBelow = null;
        /// <summary>
        /// Holds the marker's InsertAboveViewModel, the step just below the gap, whose
        /// IsRepelledFromTop is set.
        /// </summary>
        private StepViewModelBase m_RepelledFromAbove = null;
        /// <summary>
        /// True while the last DragEnter or DragOver found a visible insertion point. Drop and
        /// DragLeave reset it, and the deferred callback in DragLeave reads it.
        /// </summary>
        private bool m_InsertionValid;
        /// <summary>
        /// Every DragOver sets this to true and DragLeave sets it to false. The callback that
        /// DragLeave defers attracts only if no DragOver arrived in between, such as when a
        /// DragLeave bubbles up as the pointer crosses from one child element to another.
        /// </summary>
        private bool m_IgnoreDragLeave;

        #endregion

        #region Properties

        /// <summary>
        /// Null whenever DataContext is not a FunctionViewModel.
        /// </summary>
        private FunctionViewModel Model
        {
            get
            {
                return DataContext as FunctionViewModel;
            }
        }

        #endregion

        #region Constructor

        public FunctionListView()
        {
            Loaded += FunctionListView_Loaded;

            // The attached drag behaviour is given the same IConvertibleToStepModel type that
            // IsValidData checks first and Drop reads back, so steps dragged out of this list can
            // be dropped into it again.
            VisualListItemDragBehavior.SetDataFormat(this, typeof(IConvertibleToStepModel));
            VisualListItemDragBehavior.SetDragVisualType(this, typeof(UserControl));
            VisualListItemDragBehavior.SetIsEnabled(this, true);

            DragOver += FunctionListView_DragOver;
            DragEnter += FunctionListView_DragEnter;
            DragLeave += FunctionListView_DragLeave;
            Drop += FunctionListView_Drop;
            SelectionChanged += FunctionListView_SelectionChanged;
            MouseLeftButtonUp += FunctionListView_MouseLeftButtonUp;
            MouseLeftButtonDown += FunctionListView_MouseLeftButtonDown;
            PreviewMouseLeftButtonDown += FunctionListView_PreviewMouseLeftButtonDown;
            PreviewKeyDown += FunctionListView_PreviewKeyDown;
            KeyDown += FunctionListView_KeyDown;
            // Hides every step that has any collapsed ancestor, so collapsing a block removes its
            // descendants from view; null items and items that are not steps are always shown.
            Items.Filter = delegate(object item)
                {
                    if (item != null && item is StepViewModelBase)
                    {
                        return !((StepViewModelBase)item).IsAnyAncestorCollapsed;
                    } 
                    return true;
                };
        }
        #endregion

        #region Methods
        private void FunctionListView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Refreshes the status bar's step number after the click's selection handling has run.
            Model.RefreshStatusbarStepNumber();
        }

        /// <summary>
        /// Runs before the item's own click selection. While the workspace is running, clicks on
        /// items are swallowed so the selection cannot change. Otherwise a plain click with no
        /// modifier keys on an item other than SelectedItem first clears every step's IsSelected,
        /// so only the clicked step ends up selected. Ctrl or Shift clicks keep the existing
        /// selection.
        /// </summary>
        private void FunctionListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = WPFHelper.GetParentDependencyObjectFromVisualTree(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (item != null && App.Instance.MainWorkSpace.IsRunningState())
            {
                e.Handled = true;
            }
            else if (Model.Steps.Any(s => s.IsSelected))
            {
                if (item != null && Keyboard.Modifiers == ModifierKeys.None && item.Content != SelectedItem)
                {
                    // All is used only to visit every step; the lambda returns true so All never
                    // stops early.
                    Model.Steps.All(s => { s.IsSelected = false; return true; });
                }
            }
        }

        /// <summary>
        /// A click on empty space, outside any ListViewItem, while not running takes keyboard focus
        /// for the shortcuts below. If no step is selected, it also clears the error highlight from
        /// all steps.
        /// </summary>
        private void FunctionListView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!App.Instance.MainWorkSpace.IsRunningState())
            {
                if (WPFHelper.GetParentDependencyObjectFromVisualTree(e.OriginalSource as DependencyObject, typeof(ListViewItem)) == null)
                {
                    Focus();
                    if (!Model.Steps.Any(s => s.IsSelected))
                    {
                        Model.Steps.All(s => { s.IsErroredStep = false; return true; });
                    }
                }
            }
        }
       
        /// <summary>
        /// Enter with no modifiers on an item acts like a double-click only when that item is the
        /// single selected step. Otherwise it first narrows the selection to that item. For
        /// example, with three steps selected, Enter on one leaves it as the only selection, and a
        /// second Enter runs its DoubleClickedCommand.
        /// </summary>
        private void FunctionListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                if (e.OriginalSource is ListViewItem)
                {
                    ListViewItem item = e.OriginalSource as ListViewItem;
                    StepViewModelBase viewModel = item.DataContext as StepViewModelBase;
                    if (Model.Steps.Count(s => s.IsSelected) == 1 && SelectedItem == viewModel)
                    {
                        if (viewModel.DoubleClickedCommand.CanExecute(null))
                        {
                            viewModel.DoubleClickedCommand.Execute(null);
                        }
                    }
                    else
                    {
                        Model.Steps.All(s => { s.IsSelected = false; return true; });
                        SelectedItem = viewModel;
                    }
                }
            }
        }

        /// <summary>
        /// With exactly one step selected, an unmodified Down expands that step if it is a
        /// collapsed activity block or region. The event is left unhandled, so the list's normal
        /// Down navigation still follows. Ctrl with an arrow key maps to the indent and move
        /// commands and marks the event handled only when the command could run, otherwise leaving
        /// the key to default handling.
        /// </summary>
        private void FunctionListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Model.Steps.Count(s => s.IsSelected) == 1 &&
                (e.Key == Key.Down && e.KeyboardDevice.Modifiers == ModifierKeys.None))
            {
                if (SelectedItem is ActivityBlockViewModel)
                {
                    if (!((ActivityBlockViewModel)SelectedItem).IsExpanded)
                    {
                        ((ActivityBlockViewModel)SelectedItem).IsExpanded = true;
                    }
                }
                else if (SelectedItem is RegionViewModel)
                {
                    if (!((RegionViewModel)SelectedItem).IsExpanded)
                    {
                        ((RegionViewModel)SelectedItem).IsExpanded = true;
                    }
                }
            }
            else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.Right)
                {
                    if (TaskBuilderRoutedCommands.IndentRight.CanExecute(null, this))
                    {
                        TaskBuilderRoutedCommands.IndentRight.Execute(null, this);
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Left)
                {
                    if (TaskBuilderRoutedCommands.IndentLeft.CanExecute(null, this))
                    {
                        TaskBuilderRoutedCommands.IndentLeft.Execute(null, this);
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Up)
                {
                    if (TaskBuilderRoutedCommands.MoveUp.CanExecute(null, this))
                    {
                        TaskBuilderRoutedCommands.MoveUp.Execute(null, this);
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Down)
                {
                    if (TaskBuilderRoutedCommands.MoveDown.CanExecute(null, this))
                    {
                        TaskBuilderRoutedCommands.MoveDown.Execute(null, this);
                        e.Handled = true;
                    }
                }
            }
        }


        /// <summary>
        /// Items enumerates only the filtered view, so steps hidden under collapsed ancestors are
        /// not touched here. For each visible step it raises a change notice for
        /// IsAnyAncestorSelected, clears the model's error flag and mirrors the added or removed
        /// items into IsSelected. After that the task is told that the selection changed.
        /// </summary>
        private void FunctionListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (StepViewModelBase viewModel in Items)
            {
                if (viewModel != null)
                {
                    viewModel.ResourcePropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsAnyAncestorSelected"));
                    viewModel.Model.IsErroredStep = false;

                    if (e.AddedItems.Contains(viewModel))
                    {
                        viewModel.IsSelected = true;
                    }
                    else if (e.RemovedItems.Contains(viewModel))
                    {
                        viewModel.IsSelected = false;
                    }
                }
            }

            if (Model != null)
            {
                Model.Task.FunctionStepSelectionModified();
            }
        }

        private void FunctionListView_Loaded(object sender, RoutedEventArgs e)
        {
            // The adorner layer can be looked up only once the list is in the visual tree. If none
            // is found, m_Adorner stays null.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer != null)
            {
                m_Adorner = new StepInsertionAdorner(this);
                m_Adorner.Visibility = Visibility.Collapsed;
                layer.Add(m_Adorner);
            }
        }

        private void FunctionListView_Drop(object sender, DragEventArgs e)
        {
            if (e.Handled) return;

            // Make sure we have valid data
            if (!IsValidData(e.Data)) return;

            // We don't want to accept further drop events at this point
            bool originalEnabledValue = IsEnabled;
            IsEnabled = false;

            // Cleared before any insertion, so the feedback removed below is not shown again by a
            // pending DragLeave callback.
            m_InsertionValid = false;

            if (App.Instance.Preferences.EnableDragRepellancy)
            {
                Attract();
            }
            else
            {
                m_Adorner.Visibility = Visibility.Collapsed;
            }

            // Extract the view model from the drag data
            object draggedItem;
            // A My Actions favourite resolves to its Activity, and any other My Actions item is
            // used as is.
            if (e.Data.GetDataPresent(typeof(MyActionsItemViewModel)))
            {
                MyActionsItemViewModel viewModel = (MyActionsItemViewModel)e.Data.GetData(typeof(MyActionsItemViewModel));
                Constructs.FavoriteItem favoriteItem = viewModel.Item as Constructs.FavoriteItem;
                if (favoriteItem != null)
                {
                    draggedItem = favoriteItem.Activity;
                }
                else
                {
                    draggedItem = viewModel.Item;
                }
            }
            else
            {
                draggedItem = e.Data.GetData(typeof(IConvertibleToStepModel));
            }

            // A collapsed block carries its hidden descendants: it is replaced by its
            // SelectWithChildren result. In a list, each collapsed block is replaced in place the
            // same way. For example, [A, B] with A collapsed becomes A's SelectWithChildren items
            // followed by B. The list is replaced only if at least one block was expanded this
            // way.
            StepViewModelBase stepViewModel = draggedItem as StepViewModelBase;
            if (stepViewModel != null &&
                stepViewModel.Model is IStepBlockModel &&
                !((IStepBlockModel)stepViewModel.Model).IsExpanded)
            {
                draggedItem = stepViewModel.SelectWithChildren().ToList();
            }
            else
            {
                IEnumerable items = draggedItem as IEnumerable;

                bool itemsExpanded = false;

                if (items != null)
                {
                    List<object> expandedItems = new List<object>();
                    foreach (object item in items)
                    {
                        StepViewModelBase vm = item as StepViewModelBase;
                        if (vm != null &&
                            vm.Model is IStepBlockModel &&
                            !((IStepBlockModel)vm.Model).IsExpanded)
                        {
                            expandedItems.AddRange(vm.SelectWithChildren());
                            itemsExpanded = true;
                        }
                        else
                        {
                            expandedItems.Add(item);
                        }
                    }

                    if (itemsExpanded)
                    {
                        draggedItem = expandedItems;
                    }
                }
            }

            // Compute drop insertion index
            int insertionIndex = Model.StepsList.Count;

            // Handle SnippetItem
            if (draggedItem is SnippetItem)
            {
                // A postpended marker means the pointer is below every step view, so the index
                // stays at the end of the list. Otherwise the steps go at the StepIndex of the
                // view just below the gap.
                InsertionMarker marker = ComputeInsertionMarker(e.GetPosition(this));
                if (!marker.IsPostpended)
                {
                    StepModelBase actualModel = (StepModelBase)marker.InsertAbove.Model;
                    insertionIndex = actualModel.StepIndex;
                }

                // Keeps the index within the range that insertion accepts, at most the current
                // step count.
                if (insertionIndex > Model.StepsList.Count) insertionIndex = Model.StepsList.Count;

                SnippetItem snippetItem = (SnippetItem)draggedItem;
                // The snippet's markup is parsed into new step models, which are then added at the
                // computed index.
                List<StepModelBase> steps = ClipboardHelper.GetStepsFromString(snippetItem.AmlMarkup);

                // add the steps to our step list
                Model.AddSteps(steps, insertionIndex, false);
            }
            // Handle stand alone modelItem
            else if (draggedItem is IConvertibleToStepModel)
            {
                // An existing step is deselected and moved to the index. Any other convertible
                // item becomes a new step model that is inserted there.
                IConvertibleToStepModel modelItem = (IConvertibleToStepModel)draggedItem;

                InsertionMarker marker = ComputeInsertionMarker(e.GetPosition(this));
                if (!marker.IsPostpended)
                {
                    StepViewModelBase insertAboveViewModel = marker.InsertAboveViewModel;
                    insertionIndex = insertAboveViewModel.StepIndex;
                }

                if (insertionIndex > Model.StepsList.Count) insertionIndex = Model.StepsList.Count;

                if (modelItem is StepViewModelBase)
                {
                    List<StepViewModelBase> steps = new List<StepViewModelBase>();

                    Model.DeselectSteps();
                    steps.Add((StepViewModelBase)modelItem);
                    Model.MoveSteps(steps, insertionIndex);
                }
                else
                {
                    Model.RequestInsertNewStep(modelItem.ToStepModel(), insertionIndex, false);
                }
            }
            // Handle Enumerable of modelItems
            else if (draggedItem is IEnumerable)
            {
                // Unlike the two branches above, this index is not clamped to the step count.
                InsertionMarker marker = ComputeInsertionMarker(e.GetPosition(this));
                if (!marker.IsPostpended)
                {
                    StepModelBase insertAbove = (StepModelBase)marker.InsertAbove.Model;
                    insertionIndex = insertAbove.StepIndex;
                }

                List<StepViewModelBase> viewModelInsertion = new List<StepViewModelBase>();
                List<StepModelBase> newSteps = new List<StepModelBase>();

                // Every element must be an IConvertibleToStepModel, or the foreach cast throws.
                // Existing steps are moved; new steps are pre-selected and inserted after the move.
                foreach (IConvertibleToStepModel modelItem in (IEnumerable)draggedItem)
                {
                    if (modelItem is StepViewModelBase)
                    {
                        viewModelInsertion.Add((StepViewModelBase)modelItem);
                    }
                    else
                    {
                        StepModelBase model = modelItem.ToStepModel();
                        model.IsSelected = true;
                        newSteps.Add(model);
                    }
                }

                if (viewModelInsertion.Count > 0)
                {
                    Model.MoveSteps(viewModelInsertion, insertionIndex);
                }
                // New steps are not in the list yet, so they are inserted; a move takes its items
                // from their places in the list.
                if (newSteps.Count > 0) Model.AddSteps(newSteps, insertionIndex, false);
            }

            // We've handled the event
            e.Handled = true;

            // Re-enable the list view
            IsEnabled = originalEnabledValue;
            // Returns keyboard focus to the list once it is enabled again, so the shortcuts work
            // straight after a drop.
            Focus();
        }

        private void FunctionListView_DragLeave(object sender, DragEventArgs e)
        {
            if (e.Handled) return;

            // Cleared before the data check, so even a leave with unusable data lets a deferred
            // Attract run.
            m_IgnoreDragLeave = false;

            if (!IsValidData(e.Data)) return;

            if (App.Instance.Preferences.EnableDragRepellancy)
            {
                // Attract is deferred through the dispatcher so that a DragOver raised right after
                // this leave can set m_IgnoreDragLeave or m_InsertionValid and cancel it. The
                // synchronous reset of m_InsertionValid below happens before the callback runs.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (!m_IgnoreDragLeave && !m_InsertionValid) Attract();
                }));
            }
            else
            {
                m_Adorner.Visibility = Visibility.Collapsed;
            }

            m_InsertionValid = false;
            e.Handled = true;
        }

        /// <summary>
        /// Gives the same feedback as DragOver for a visible marker, but neither scrolls nor
        /// removes feedback when the gap is off-screen.
        /// </summary>
        private void FunctionListView_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Handled) return;

            // Make sure we have valid data
            if (!IsValidData(e.Data)) return;

            InsertionMarker marker = ComputeInsertionMarker(e.GetPosition(this));
            if (marker.IsInsertionVisible)
            {
                m_InsertionValid = true;

                if (App.Instance.Preferences.EnableDragRepellancy)
                {
                    Repel(marker);
                }
                else
                {
                    m_Adorner.SetVerticalPosition(marker.InsertAt.Y);
                    m_Adorner.Visibility = Visibility.Visible;
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Auto-scrolling runs before the data check, so any drag near an edge scrolls. For
        /// example, with ActualHeight 300, a pointer at Y 295 is past 290 and moves the offset down
        /// by 10. Each DragOver event scrolls one step, so scroll speed follows how often the event
        /// is raised.
        /// </summary>
        private void FunctionListView_DragOver(object sender, DragEventArgs e)
        {
            if (e.Handled) return;

            m_IgnoreDragLeave = true;


            //Check if we need to scroll
            ListView listView = sender as ListView;
            // Uses the ScrollViewer found in the list's visual tree; if none is found, no
            // scrolling happens.
            ScrollViewer scrollViewer = listView.FindVisualChild<ScrollViewer>();
            if (scrollViewer != null)
            {
                double scrollMargin = 10;
                double currentMousePositon = e.GetPosition(listView).Y;
                double adjust = 10;
                if (currentMousePositon < scrollMargin)
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - adjust);
                else if (currentMousePositon > listView.ActualHeight - scrollMargin)
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + adjust);
            }
            
            // Make sure we have valid data
            if (!IsValidData(e.Data)) return;

            // Every accepted drag is shown as a move, including new items from outside the list.
            e.Effects = DragDropEffects.Move;

            InsertionMarker marker = ComputeInsertionMarker(e.GetPosition(this));
            if (marker.IsInsertionVisible)
            {
                m_InsertionValid = true;

                if (App.Instance.Preferences.EnableDragRepellancy)
                {
                    Repel(marker);
                }
                else
                {
                    m_Adorner.SetVerticalPosition(marker.InsertAt.Y);
                    m_Adorner.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // When the gap is scrolled out of view, the feedback is removed so no marker
                // points at an off-screen position.
                m_InsertionValid = false;

                if (App.Instance.Preferences.EnableDragRepellancy)
                    Attract();
                else
                    m_Adorner.Visibility = Visibility.Collapsed;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Returns false for everything while the workspace is running. Otherwise it accepts a
        /// single convertible item, an enumerable of them, or a My Actions item that is not a
        /// folder. These are the same shapes that Drop unpacks.
        /// </summary>
        private bool IsValidData(IDataObject data)
        {
            // Can't edit while running
            bool validData = false;
            if (!App.Instance.MainWorkSpace.IsRunningState())
            {
                if (data.GetDataPresent(typeof(IConvertibleToStepModel)))
                {
                    validData = true;
                }
                else if (data.GetDataPresent(typeof(IEnumerable<IConvertibleToStepModel>)))
                {
                    validData = true;
                }
                else if (data.GetDataPresent(typeof(MyActionsItemViewModel)))
                {
                    MyActionsItemViewModel viewModel = (MyActionsItemViewModel)data.GetData(typeof(MyActionsItemViewModel));

                    if (!(viewModel.Item is Constructs.MyActionFolder))
                    {
                        validData = true;
                    }
                }
            }
            return validData;
        }

        /// <summary>
        /// Clears the flags on both remembered neighbour steps and on the list itself. Calling it
        /// when nothing is repelled does nothing.
        /// </summary>
        private void Attract()
        {
            if (m_RepelledFromBelow != null)
            {
                m_RepelledFromBelow.IsRepelledFromBottom = false;
                m_RepelledFromBelow = null;
            }

            if (m_RepelledFromAbove != null)
            {
                m_RepelledFromAbove.IsRepelledFromTop = false;
                m_RepelledFromAbove = null;
            }

            IsRepelledFromTop = false;
            IsRepelledFromBottom = false;
        }

        /// <summary>
        /// When the step above the gap changes, both old neighbours are released before the new
        /// ones are marked. For example, for the gap between steps 3 and 4, step 3 gets
        /// IsRepelledFromBottom and step 4 gets IsRepelledFromTop, and both of the list's flags end
        /// up false. At the top of the list only IsRepelledFromTop is set on the list; at the end
        /// only IsRepelledFromBottom. With no step views at all, both are set.
        /// </summary>
        private void Repel(InsertionMarker marker)
        {
            if (!ReferenceEquals(m_RepelledFromBelow, marker.InsertBelowViewModel))
            {
                if (m_RepelledFromBelow != null)
                {
                    m_RepelledFromBelow.IsRepelledFromBottom = false;
                    m_RepelledFromBelow = null;
                }

                if (m_RepelledFromAbove != null)
                {
                    m_RepelledFromAbove.IsRepelledFromTop = false;
                    m_RepelledFromAbove = null;
                }
            }

            if (marker.IsInsertionVisible)
            {
                if (marker.InsertBelowViewModel != null)
                {
                    m_RepelledFromBelow = marker.InsertBelowViewModel;
                    m_RepelledFromBelow.IsRepelledFromBottom = true;
                }

                if (marker.InsertAboveViewModel != null)
                {
                    m_RepelledFromAbove = marker.InsertAboveViewModel;
                    m_RepelledFromAbove.IsRepelledFromTop = true;
                }

                IsRepelledFromTop = marker.InsertBelowViewModel == null;
                IsRepelledFromBottom = marker.InsertAboveViewModel == null;
            }
        }

        /// <summary>
        /// Describes one gap: InsertBelow is the view just above it and InsertAbove the view just
        /// below it; either may be null. InsertAt is in the container's coordinates, half the
        /// bottom margin under InsertBelow, or (0,0) for the top. For example, a view at Y 40 with
        /// height 30 and bottom margin 4 gives InsertAt.Y = 40 + 30 + 2 = 72.
        /// </summary>
        private class InsertionMarker
        {
            private FunctionListView m_Container;

            public InsertionMarker(FunctionListView container, StepViewBase insertBelow, StepViewBase insertAbove)
            {
                m_Container = container;

                InsertBelow = insertBelow;
                InsertAbove = insertAbove;

                if (insertBelow != null)
                {
                    GeneralTransform transform = insertBelow.TransformToVisual(container);
                    InsertAt = transform.Transform(new Point(0, insertBelow.ActualHeight + insertBelow.Margin.Bottom / 2));
                }
                else
                {
                    InsertAt = new Point(0, 0);
                }
            }

            public StepViewBase InsertBelow { get; private set; }

            public StepViewBase InsertAbove { get; private set; }

            public Point InsertAt { get; private set; }

            /// <summary>
            /// True when no view lies below the gap, which Drop treats as appending at the end of
            /// the list.
            /// </summary>
            public bool IsPostpended
            {
                get
                {
                    return InsertAbove == null;
                }
            }

            /// <summary>
            /// A gap scrolled out of view transforms to a Y below 0 or above ActualHeight, so it
            /// has no visible marker.
            /// </summary>
            public bool IsInsertionVisible
            {
                get
                {
                    return InsertAt.Y >= 0 && InsertAt.Y <= m_Container.ActualHeight;
                }
            }

            public StepViewModelBase InsertBelowViewModel
            {
                get
                {
                    return InsertBelow != null ? InsertBelow.ViewModel : null;
                }
            }

            public StepViewModelBase InsertAboveViewModel
            {
                get
                {
                    return InsertAbove != null ? InsertAbove.ViewModel : null;
                }
            }
        }

        /// <summary>
        /// Walks the step views in visual tree order, which is taken to be their top-to-bottom
        /// order, and compares the pointer's Y with each view's vertical midpoint. Views whose
        /// midpoint is at or above the pointer become InsertBelow, and the first view whose
        /// midpoint is below the pointer becomes InsertAbove and ends the walk. For example, with
        /// midpoints 15, 45 and 75, a pointer at 50 gives the gap between the second and third
        /// views, a pointer at 90 gives a postpended marker, and a pointer at 5 gives a marker at
        /// the top.
        /// </summary>
        private InsertionMarker ComputeInsertionMarker(Point pt)
        {
            StepViewBase insertBelow = null;

            foreach (StepViewBase itemUI in this.FindVisualChildrenWeak<StepViewBase>())
            {
                GeneralTransform xform = itemUI.TransformToVisual(this);
                Point origin = xform.Transform(new Point(0, itemUI.ActualHeight / 2));

                if (pt.Y >= origin.Y)
                    insertBelow = itemUI;
                else if (pt.Y < origin.Y)
                    return new InsertionMarker(this, insertBelow, itemUI);
            }

            return new InsertionMarker(this, insertBelow, null);
        }

        #endregion
    }
}
