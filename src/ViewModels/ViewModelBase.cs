/*
 * Base for view models. It captures the dispatcher of the thread that constructs it and runs work
 * on that thread with Invoke, which blocks, or BeginInvoke, which queues at a priority.
 * PropertyChanged is backed by a private event that RaisePropertyChanged fires. Subclasses pick
 * the help topic that ShowHelp opens by setting m_HelpTopic. Debug-only checks assert the caller's
 * thread and that a property name exists.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AutoMate.Utilities.v11;

namespace AutoMate.TaskBuilder.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        protected ViewModelBase()
        {
            Debug.WriteLine(string.Format("C [{0}] constructing", this.GetType().Name));
            // The dispatcher is fixed here, so Invoke, BeginInvoke and the thread check all target
            // the thread that built the instance.
            m_CurrentDispatcher = Dispatcher.CurrentDispatcher;
        }

        protected void Invoke(Action? ActionToInvoke)
        {
            m_CurrentDispatcher.Invoke(ActionToInvoke);
        }

        protected void BeginInvoke(Action? ActionToInvoke, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            m_CurrentDispatcher.BeginInvoke(ActionToInvoke, priority);
        }

        /// <summary>
        /// Calls are compiled in only when the Debug symbol is defined.
        /// </summary>
        [Conditional("Debug"), DebuggerStepThrough]
        protected void VerifyCalledOnUIThread()
        {
            Debug.Assert(m_CurrentDispatcher == Dispatcher.CurrentDispatcher, "Must be called from the UI thread.");
        }

        [Conditional("Debug"), DebuggerStepThrough]
        protected void CheckPropertyName(string propertyName)
        {
            // The lookup by name returns null when the instance has no such property, which
            // triggers the failure.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                Debug.Fail(string.Format("Property name does not exist: {0}", propertyName));
            }
        }

        public CommandBindingCollection CommandBindings => m_CommandBindings;

        public virtual UserPreferences Preferences => App.Instance.Preferences;

        internal virtual void ShowHelp()
        {
            HelpManager.OpenTopic(m_HelpTopic);
        }

        private event PropertyChangedEventHandler? m_PropertyChanged;
        public event PropertyChangedEventHandler? PropertyChanged
        {
            add { m_PropertyChanged += value; }
            remove { m_PropertyChanged -= value; }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            m_PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private readonly Dispatcher m_CurrentDispatcher;
        private readonly CommandBindingCollection m_CommandBindings = new CommandBindingCollection();

        protected HelpTopics m_HelpTopic = default(HelpTopics);

        public virtual void Dispose()
        {
            Debug.WriteLine(string.Format("D [{0}] disposed", this.GetType().Name));
        }
    }
}
