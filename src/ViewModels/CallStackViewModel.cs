/*
 * Represents one line in a call stack list: either a location entry whose text is built from a
 * task name, function name and step number, or a bare text line such as an error message. Every
 * property setter is private, so entries are built only through the two static factories. The
 * parameterless constructor marks an entry as text-only, and the location factory clears that
 * flag. WorkspaceCollectionViewModel's jump command allows a jump only when IsTextEntryOnly is
 * false.
 */
using System;
using AutoMate.Resources.TaskBuilder;
using System.Windows;
using System.Windows.Controls.Primitives;

using AutoMate.TaskBuilder.Commands;
using AutoMate.Resources;

namespace AutoMate.TaskBuilder.ViewModels
{
	public class CallStackViewModel : CollectionItemViewModelBase
    {
        /// <summary>
        /// Sets the location fields and clears the IsTextEntryOnly flag that the constructor set.
        /// Message comes from the resource format, with taskName, functionName and stepNumber
        /// passed as its three arguments in that order.
        /// </summary>
        public static CallStackViewModel GetCallStackViewModel(Uri taskUri, string taskName, string functionName, int stepNumber, bool isErrorEntry = false)
        {
            CallStackViewModel viewModel = new CallStackViewModel();
            viewModel.TaskName = taskName;
            viewModel.TaskUri = taskUri;
            viewModel.FunctionName = functionName;
            viewModel.StepNumber = stepNumber;
            viewModel.IsTextEntryOnly = false;
            viewModel.IsErrorEntry = isErrorEntry;
            viewModel.Message = string.Format(R.ExecutionCallStackEntryFormatString,
                                                taskName,
                                                functionName,
                                                stepNumber);
            return viewModel;
        }

        public static CallStackViewModel GetErrorEntryCallStackViewModel(string errorMessage)
        {
            // The object initializer runs after the constructor, so IsTextEntryOnly stays true.
            // TaskName, FunctionName and TaskUri stay null and StepNumber stays 0.
            return new CallStackViewModel { Message =errorMessage, IsErrorEntry=true };
        }

        #region Constructors

         bool m_IsErrorEntry = false;

        public CallStackViewModel()
        {
            this.IsTextEntryOnly = true;
        }

        #endregion Constructors

        #region Properties

        public string Message
        {
            get { return m_Message; }
            // Raises the change notification only when the text actually differs.
            private set { if (m_Message != value) { m_Message = value; RaisePropertyChanged("Message"); } }
        }
        private string m_Message;

        /// <summary>
        /// Flags this item as representing an error - which turns the
        /// icon red and colors the string red
        /// </summary>
        public bool IsErrorEntry
        {
            get { return m_IsErrorEntry; }
            private set { if (m_IsErrorEntry != value) { m_IsErrorEntry = value; RaisePropertyChanged("IsErrorEntry"); } }
        }

        public string TaskName { get; private set; }
        public Uri TaskUri{ get; private set; }
        public string FunctionName { get; private set; }
        public int StepNumber { get; private set; }
        public bool IsTextEntryOnly { get; private set; }

        #endregion
    }
}
