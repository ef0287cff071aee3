/*
 * Holds the state of one row in a collection panel: its edit, selection and value-expansion flags
 * and the step it belongs to. Each setter raises a change notification so bound views update. A
 * double-click passed to HandleDoubleClick puts the row into edit mode, and EndEditCommand, which
 * can run only while IsEditing is true, takes it back out. Subclasses may override Refresh and
 * HandleDoubleClick.
 */
using System.Windows.Input;

using AutoMate.TaskBuilder.Commands;

namespace AutoMate.TaskBuilder.ViewModels
{
    public abstract class CollectionItemViewModelBase : ViewModelBase
    {
        
        #region Fields

        private bool m_IsEditing;
        private bool m_IsCurrentValueExpandedSize = false;
        private bool m_IsInitialValueExpandedSize = false;
        private StepModelBase m_Step;
        private bool m_IsSelected;

        #endregion

        #region Constructor(s)

        protected CollectionItemViewModelBase()
        {
        }

        #endregion
		
        #region Properties

        public bool IsEditing
        {
            get { return m_IsEditing; }
            set
            {
                // The notification fires only on a real change, so assigning the value the row
                // already has raises nothing.
                if (m_IsEditing != value)
                {
                    m_IsEditing = value;
                    RaisePropertyChanged("IsEditing");
                }
            }
        }

        public StepModelBase Step
        {
            get { return m_Step; }
            set
            {
                if (m_Step != value)
                {
                    m_Step = value;
                    RaisePropertyChanged("Step");
                    // StepNumber is computed from the step, so it is raised here too; otherwise a
                    // bound step number would keep showing the old step's value.
                    RaisePropertyChanged("StepNumber");
                }
            }
        }

        public int StepNumber
        {
            get
            {
                // The number is one-based. A step with StepIndex 0 shows as 1, and a row with no
                // step shows 0.
                if (m_Step != null)
                {
                    return m_Step.StepIndex + 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                // Unlike IsEditing, this setter raises a notification even when the value does not
                // change.
                m_IsSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public bool IsCurrentValueExpandedSize
        {
            get { return m_IsCurrentValueExpandedSize; }
            set
            {
                m_IsCurrentValueExpandedSize = value;
                RaisePropertyChanged("IsCurrentValueExpandedSize");
            }
        }

        public bool IsInitialValueExpandedSize
        {
            get { return m_IsInitialValueExpandedSize; }
            set
            {
                m_IsInitialValueExpandedSize = value;
                RaisePropertyChanged("IsInitialValueExpandedSize");
            }
        }

        #endregion

        public virtual void Refresh()
        {}

        internal virtual void HandleDoubleClick()
        {
            // This is the default double-click behaviour. Collection view models call it from
            // HandleItemDoubleClick.
            IsEditing = true;
        }

        #region EndEditCommand

        private RelayCommand m_EndEditCommand;
        public ICommand EndEditCommand
        {
            get
            {
                // The command is created on first read and then reused, so every binding gets the
                // same instance.
                if (m_EndEditCommand == null)
                {
                    m_EndEditCommand = new RelayCommand(
                        param => EndEditCommandExecuted(param),
                        param => EndEditCommandCanExecute(param)
                        );
                }
                return m_EndEditCommand;
            }
        }

        private bool EndEditCommandCanExecute(object parameter)
        {
            // The command is disabled for rows that are not in edit mode.
            return IsEditing;
        }

        private void EndEditCommandExecuted(object parameter)
        {
            if (IsEditing)
            {
                IsEditing = false;
            }    
        }

        #endregion

    }
}
