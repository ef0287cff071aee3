/*
 * Routes drag-and-drop on an element to the IDropable view model in its DataContext. On DragOver
 * the view model judges whether the data is valid, which sets the effect to Move or None. On Drop
 * it receives the payload extracted with its own DropDataType.
 */
using System.Windows;
using System.Windows.Interactivity;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder.Behaviors
{
    public class FrameworkElementDropBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Captured once in OnAttached, so a later change of the element's DataContext is not
        /// picked up.
        /// </summary>
        private IDropable m_AssociatedObjectModel;

        #region Attach/Detach

        protected override void OnAttached()
        {
            base.OnAttached();

            m_AssociatedObjectModel = this.AssociatedObject.DataContext as IDropable;
            this.AssociatedObject.DragOver += AssociatedObject_DragOver;
            this.AssociatedObject.Drop += AssociatedObject_Drop;
        }

        #endregion //Attach/Detach

        #region Event Handlers

        void AssociatedObject_Drop(object sender, DragEventArgs e)
        {
            if (m_AssociatedObjectModel.IsValidDropData(e.Data))
            {
                m_AssociatedObjectModel.Drop(e.Data.GetData(m_AssociatedObjectModel.DropDataType), -1);
            }
            // The event is marked handled whether or not the data was accepted, so it does not
            // bubble on to enclosing elements.
            e.Handled = true;
        }

        void AssociatedObject_DragOver(object sender, DragEventArgs e)
        {
            SetDragDropEffects(e);
            e.Handled = true;
        }

        #endregion //Event Handlers

        #region Helpers

        private void SetDragDropEffects(DragEventArgs e)
        {
            // Effects start as None, so an element whose DataContext is not IDropable refuses
            // every drag.
            e.Effects = DragDropEffects.None;
            if (m_AssociatedObjectModel != null && m_AssociatedObjectModel.IsValidDropData(e.Data))
                e.Effects = DragDropEffects.Move;
        }

        #endregion
    }
}
