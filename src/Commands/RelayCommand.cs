using System;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.Commands
{
    /// <summary>
    /// A command whose work and enabled state are given by delegates, so a view model can expose
    /// its methods to bindings without a routed command.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Private Fields
        private readonly Action<object> m_Execute;
        private readonly Predicate<object> m_CanExecute;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a command that is always enabled.
        /// </summary>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Creates a command that runs execute and is enabled while canExecute returns true (always,
        /// when canExecute is null).
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            m_Execute = execute;
            m_CanExecute = canExecute;
        }
        #endregion

        #region ICommand Members
        /// <summary>
        /// Raised when WPF asks its commands to requery their state.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// True when the command may run with the given parameter.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return m_CanExecute == null || m_CanExecute(parameter);
        }

        /// <summary>
        /// Runs the command with the given parameter.
        /// </summary>
        public void Execute(object parameter)
        {
            m_Execute(parameter);
        }
        #endregion
    }
}
