/*
 * Undo records that each know how to apply, undo and redo one edit on a target object. A property
 * record uses reflection to read and write a named property, saving the old value when it is first
 * applied. A collection record replays change descriptions against an IRangedList and derives an
 * inverse description for undo. DoModification is expected to run first, since the property record
 * only learns its old value there.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace AutoMate.TaskBuilder.Constructs
{
    /// <summary>
    /// Common base: subclasses apply their edit in DoModification, returning whether it should be
    /// recorded, and reverse or reapply it in Undo and Redo.
    /// </summary>
    internal abstract class UndoRedoBase
    {
        #region Virtual methods
        public abstract bool DoModification();
        public abstract void Undo();
        public abstract void Redo();
        #endregion

        #region Properties
        /// <summary>
        /// The target object the edit applies to. It must be set before the first call, because
        /// subclasses read it on every operation.
        /// </summary>
        public object UndoRedoObject
        {
            get
            {
                return m_ModelObject;
            }

            set
            {
                m_ModelObject = value;
            }
        }
        #endregion

        #region Constructor
        protected UndoRedoBase()
        {
        }
        #endregion

        #region Data
        private object m_ModelObject;
        #endregion
    }

    internal class UndoRedoProperty : UndoRedoBase
    {
        #region Inherited methods
        public override bool DoModification()
        {
            // Reads the current value before overwriting it, so Undo restores whatever the
            // property held at this moment. For example, changing a value from 5 to 8 saves 5.
            m_OldValue = PropertyInfo.GetValue(this.UndoRedoObject, null);
            PropertyInfo.SetValue(this.UndoRedoObject, m_NewValue, null);
            return true;
        }

        /// <summary>
        /// Undo and Redo just write the saved value or the new value, without checking what the
        /// property currently holds.
        /// </summary>
        public override void Undo()
        {
            PropertyInfo.SetValue(this.UndoRedoObject, m_OldValue, null);
        }

        public override void Redo()
        {
            PropertyInfo.SetValue(this.UndoRedoObject, m_NewValue, null);
        }
        #endregion

        #region Properties
        public object NewValue
        {
            get
            {
                return m_NewValue;
            }
            set
            {
                m_NewValue = value;
            }
        }

        public string PropertyName
        {
            get
            {
                return m_PropertyName;
            }
            set
            {
                m_PropertyName = value;
            }
        }

        /// <summary>
        /// Looked up by name from the target's runtime type once and then cached, so later changes
        /// to UndoRedoObject or PropertyName keep the first lookup.
        /// </summary>
        private PropertyInfo PropertyInfo
        {
            get
            {
                if (m_PropertyInfo == null)
                {
                    Type t = this.UndoRedoObject.GetType();
                    m_PropertyInfo = t.GetProperty(this.PropertyName);
                }
                return m_PropertyInfo;
            }
        }
        #endregion

        #region Data
        private string m_PropertyName;
        private object m_NewValue;
        private PropertyInfo m_PropertyInfo = null;
        private object m_OldValue = null;
        #endregion
    }

    internal class UndoRedoCollection : UndoRedoBase
    {
        #region Inherited methods
        /// <summary>
        /// Applies ChangeInfo to the model list; DoCollectionChange reports success whenever it
        /// does not throw.
        /// </summary>
        public override bool DoModification()
        {
            return DoCollectionChange(this.ChangeInfo);
        }

        /// <summary>
        /// Unlike the model events MirrorList handles, these descriptions hold the position entries
        /// directly as NewItems or OldItems, so they are cast element by element.
        /// </summary>
        public bool DoCollectionChange(NotifyCollectionChangedEventArgs info)
        {
            switch (info.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (info.OldItems != null)
                    {
                        throw new ArgumentException("Old items present in Add?!", nameof(info));
                    }

                    if (info.NewItems == null)
                    {
                        throw new ArgumentException("New items not present in Add?!", nameof(info));
                    }

                    // Adds and removes are replayed as range operations whose entries carry their
                    // own positions.
                    ModelList.InsertMany(info.NewItems.Cast<RangedListTransactionItem>().ToList());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (info.OldItems == null)
                    {
                        throw new ArgumentException("Old items not present in Remove?!", nameof(info));
                    }

                    if (info.NewItems != null)
                    {
                        throw new ArgumentException("New items present in Remove?!", nameof(info));
                    }

                    ModelList.RemoveMany(info.OldItems.Cast<RangedListTransactionItem>().ToList());
                    break;
                case NotifyCollectionChangedAction.Move:
                    if (info.NewItems == null)
                    {
                        throw new ArgumentException("New items not present in Move?!", nameof(info));
                    }

                    // The first entry is the direction flag; it is read and removed before the
                    // remaining entries are passed on.
                    if (info.OldStartingIndex == Int32.MaxValue && info.NewStartingIndex == Int32.MaxValue) //Move up or down
                    {
                        List<RangedListTransactionItem> movedItems = info.NewItems.Cast<RangedListTransactionItem>().ToList();
                        bool isMoveUp = ((bool)movedItems[0].Item);
                        movedItems.RemoveAt(0);
                        ModelList.MoveUpOrDown(movedItems, isMoveUp);
                    }
                    else
                    {
                        // An OldStartingIndex of int.MaxValue marks a gathering move, whose
                        // destination is NewStartingIndex. Otherwise OldStartingIndex is passed as
                        // the target.
                        int moveTarget = info.OldStartingIndex;
                        bool isConverge = info.OldStartingIndex == Int32.MaxValue;
                        if (isConverge)
                        {
                            moveTarget = info.NewStartingIndex;
                        }
                        ModelList.MoveMany(info.NewItems.Cast<RangedListTransactionItem>().ToList(), moveTarget, isConverge);
                    }
                    break;
                // Replace and Reset are accepted but change nothing.
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    throw new ArgumentException("Unrecognised collection change operation.", nameof(info));
            }

            return true;
        }

        /// <summary>
        /// Builds the description that reverses info. Add and Remove swap with the same entries,
        /// Replace swaps its old and new items, and moves other than steps are returned unchanged.
        /// </summary>
        private NotifyCollectionChangedEventArgs GetUndoInfo(NotifyCollectionChangedEventArgs info)
        {
            switch (info.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, info.NewItems, info.NewStartingIndex);
                case NotifyCollectionChangedAction.Remove:
                    return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, info.OldItems, info.OldStartingIndex);
                case NotifyCollectionChangedAction.Move:
                    //Move up or down
                    if (info.NewStartingIndex == Int32.MaxValue && info.OldStartingIndex == Int32.MaxValue) 
                    {
                        // For a step up or down, the inverse flips the flag and shifts each entry
                        // one place in the original direction, so it starts from where the items
                        // ended. For example, an item stepped up from 3 gets entry 2 with the down
                        // flag, which moves it back to 3.
                        List<RangedListTransactionItem> editedList = new List<RangedListTransactionItem>();
                        RangedListTransactionItem newItem = (RangedListTransactionItem)info.NewItems[0];
                        bool isMoveUp = (bool)newItem.Item;
                        editedList.Add(new RangedListTransactionItem(-1, !isMoveUp));
                        for(int ii = 1; ii < info.OldItems.Count; ii++)
                        {
                            RangedListTransactionItem currentItem = (RangedListTransactionItem)info.NewItems[ii];
                            int newIndex = currentItem.Index;
                            if(isMoveUp)
                            {
                                newIndex = newIndex - 1;
                            }
                            else
                            {
                                newIndex = newIndex + 1;
                            }
                            editedList.Add(new RangedListTransactionItem(newIndex, currentItem.Item));
                        }

                        return new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Move,
                            editedList,
                            info.OldStartingIndex,
                            info.NewStartingIndex);
                    }
                    else
                    {
                        return new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Move,
                            info.OldItems,
                            info.OldStartingIndex,
                            info.NewStartingIndex);
                    }
                case NotifyCollectionChangedAction.Replace:
                    return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, info.OldItems, info.NewItems, info.OldStartingIndex);
                case NotifyCollectionChangedAction.Reset:
                    return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                default:
                    throw new ArgumentException("Unrecognized collection change operation.", nameof(info));
            }
        }

        /// <summary>
        /// The inverse is computed on the first undo and reused afterwards, so later changes to
        /// ChangeInfo do not reach it.
        /// </summary>
        public override void Undo()
        {
            if (m_UndoCollectionChangeInfo == null)
            {
                m_UndoCollectionChangeInfo = GetUndoInfo(this.ChangeInfo);
            }

            DoCollectionChange(m_UndoCollectionChangeInfo);
        }

        /// <summary>
        /// Redo replays the original description by the same path as DoModification.
        /// </summary>
        public override void Redo()
        {
            DoCollectionChange(this.ChangeInfo);
        }
        #endregion

        #region Properties
        public NotifyCollectionChangedEventArgs ChangeInfo { get; set; }

        /// <summary>
        /// The range list that edits are replayed against; it must be set before any operation.
        /// </summary>
        public IRangedList ModelList { get; set; }
        #endregion

        #region Data
        private NotifyCollectionChangedEventArgs m_UndoCollectionChangeInfo = null;
        #endregion

    }
}
