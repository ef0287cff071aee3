/*
 * IToolWindowModel gives a tool window access to its main workspace. IDropable checks dropped
 * data, names the type it accepts, and drops data at an index that defaults to -1.
 */
using System;
using AM = AutoMate.Tasks;
using sc = System.Collections;
using System.Windows;

namespace AutoMate.TaskBuilder.ViewModels
{
    public interface IToolWindowModel
    {
        WorkspaceViewModel MainWorkspace { get; }
    }

    #region Interfaces
    internal interface IDropable
    {
        bool IsValidDropData(IDataObject data);
        Type DropDataType { get; }
        void Drop(object data, int index = -1);
    }
    #endregion
}
