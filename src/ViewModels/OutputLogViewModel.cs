/*
 * Wraps one output log event together with the name of its task for display in a list. The given
 * name is passed through TaskViewModel.GetTaskName first. IsSelected raises a change notification
 * on every set, even when the value is unchanged.
 */
using AutoMate.Tasks;

namespace AutoMate.TaskBuilder.ViewModels
{
    public class OutputLogViewModel : ViewModelBase
    {
        public OutputLogEvent LogEvent { get; private set; }
        public string TaskName { get; private set; }

        private bool m_IsSelected;

        public bool IsSelected
        {
            get { return m_IsSelected; }
            set { m_IsSelected = value; RaisePropertyChanged("IsSelected"); }
        }

        public OutputLogViewModel(OutputLogEvent outputLogEvent, string taskName = "")
        {                        
            TaskName = TaskViewModel.GetTaskName(taskName);
            this.LogEvent = outputLogEvent;
        }
    }
}
