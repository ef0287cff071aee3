/*
 * Keeps undo and redo stacks of edit records and moves each record between them as it is undone or
 * redone. Any new record clears the redo stack. Collection records also raise ResetSteps with
 * their original change description so listeners can refresh.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace AutoMate.TaskBuilder.Constructs
{
    public class UndoRedoManager
    {
        #region Internal methods

        internal void ClearStacks()
        {
            m_UndoStack.Clear();
            m_RedoStack.Clear();
        }

        /// <summary>
        /// A new edit invalidates redone history, so the redo stack is emptied. For example, after
        /// undoing twice and then adding an edit, the two undone edits can no longer be redone.
        /// </summary>
        internal void AddUndoItem(UndoRedoBase undoRedoConstruct)
        {
            m_UndoStack.Push(undoRedoConstruct);
            m_RedoStack.Clear();
        }

        internal void Undo()
        {
            if (m_UndoStack.Count > 0)
            {
                UndoRedoBase item = m_UndoStack.Pop();
                item.Undo();
                // Listeners get the original description with isUndo true, not the inverse, and
                // have to reverse its meaning themselves.
                if (item is UndoRedoCollection)
                {
                    RaiseResetSteps(((UndoRedoCollection)item).ChangeInfo, true);
                }
                m_RedoStack.Push(item);
            }
        }

        /// <summary>
        /// Does nothing when nothing has been undone since the last new edit.
        /// </summary>
        internal void Redo()
        {
            if (m_RedoStack.Count > 0)
            {
                UndoRedoBase item = m_RedoStack.Pop();
                item.Redo();
                if (item is UndoRedoCollection)
                {
                    RaiseResetSteps(((UndoRedoCollection)item).ChangeInfo, false);
                }
                m_UndoStack.Push(item);
            }
        }

        internal bool CanUndo
        {
            get
            {
                return m_UndoStack.Count > 0;
            }
        }

        internal bool CanRedo
        {
            get
            {
                return m_RedoStack.Count > 0;
            }
        }
        #endregion

        #region Delegates/Events
        public delegate void ResetAllStepsDelegate();
        public event ResetAllStepsDelegate ResetAllSteps;
        protected void RaiseResetAllSteps()
        {
            if (ResetAllSteps != null)
                ResetAllSteps();
        }

        public delegate void ResetStepsDelegate(NotifyCollectionChangedEventArgs info, bool isUndo);
        public event ResetStepsDelegate ResetSteps;
        protected void RaiseResetSteps(NotifyCollectionChangedEventArgs info, bool isUndo)
        {
            if (ResetSteps != null)
                ResetSteps(info, isUndo);
        }
        #endregion

        /// <summary>
        /// Applies the property change first and records it only if DoModification reports success.
        /// </summary>
        internal void Submit(UndoRedoProperty urpConstruct)
        {
            if (urpConstruct.DoModification())
            {
                AddUndoItem(urpConstruct);
            }
        }

        #region Data

        private Stack<UndoRedoBase> m_UndoStack = new Stack<UndoRedoBase>();
        private Stack<UndoRedoBase> m_RedoStack = new Stack<UndoRedoBase>();
        #endregion
    }
}
