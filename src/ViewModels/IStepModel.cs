/*
 * The contract for one step in a step list: parent block, selection, indentation, editing,
 * validation errors and disposal. SetNewParent moves the step under another block, Clone copies
 * it, and ToIStep converts it to an AM.IStep under a given parent block. IConvertibleToStepModel
 * lets other objects produce a step model.
 */
using System;
using System.Collections.ObjectModel;
using AM = AutoMate.Tasks;
using sys = System;

namespace AutoMate.TaskBuilder.ViewModels
{
    public interface IStepModel: IEditable, sys.IDisposable
    {
        IStepBlockModel ParentStep { get; }

        bool IsSelected { get; set; }

        int AddedIndentation { get; set; }

        int StepIndex { get; }

        string VersionId { get; set; }
        
        bool IsRepelledFromBottom { get; set; }

        bool IsRepelledFromTop { get; set; }

        bool HasFailedValidation { get; }

        void SetNewParent(IStepBlockModel parent);

        ObservableCollection<ValidationErrorViewModel> ValidationErrors { get; }

        StepModelBase Clone();

        AM.IStep ToIStep(AM.IStepBlock parent);
    }

    #region Interfaces

    public interface IConvertibleToStepModel
    {
        StepModelBase ToStepModel();
    }

    #endregion
}
