using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.HelpersUI;
using System;
using System.IO;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// The attachments pane. Replace and refresh are blocked while the workspace is running.
    /// </summary>
    public class AttachmentCollectionViewModel : TaskCollectionViewModel
    {
        public AttachmentCollectionViewModel()
        {
        }

        public bool IsFocused
        {
            get { return m_IsFocused; }
            set
            {
                if (m_IsFocused != value)
                {
                    m_IsFocused = value;
                    RaisePropertyChanged("IsFocused");
                }
            }
        }

        /// <summary>
        /// Setting the value to false and then true always raises two changes, so focus is
        /// reapplied even when it is already true.
        /// </summary>
        internal void Focus()
        {
            IsFocused = false;
            IsFocused = true;
        }

        protected override void AddItemCommandExecuted(object parameter)
        {
            //for attachments, the command parameter is a full attachment (not a string)
            RaiseAddItem(null);
        }

        #region Commands

        private bool m_IsFocused = false;

        public ICommand ReplaceSourceCommand
        {
            get
            {
                if (m_ReplaceSourceCommand == null)
                {
                    m_ReplaceSourceCommand = new RelayCommand((param) => this.ReplaceSourceCommandExecuted(param),
                                                               (param) => this.ReplaceSourceCommandCanExecute(param));
                }

                return m_ReplaceSourceCommand;
            }
        }

        /// <summary>
        /// Allow the user to choose a file and then use it to replace the existing file for the attachment
        /// </summary>
        /// <param name="parameter">Attachment view model to fix</param>
        protected void ReplaceSourceCommandExecuted(object parameter)
        {
            AttachmentViewModel viewModel = parameter as AttachmentViewModel;

            if (viewModel != null)
            {
                var uri = OpenFileDialogHelper.GetUri(R.DialogGetAttachmentTitle,
                                                        "*.*",
                                                        R.DialogFilterAllFiles,
                                                        viewModel.FileName);

                //ChangeUri will fire an event to update any flow documents that would 
                //load a new instance of the attachment if they were opened later - so
                //we omit sending a second event to update this AttachmentViewModel)

                if (uri != null)
                {
                    try
                    {
                        viewModel.ChangeUri(uri);

                        //force an update - uri will be the same, the contents are different
                        RaiseAddItem(true);
                    }
                    catch(FileNotFoundException)
                    {
                        MessageBoxHelper.ShowMessageBox(R.ErrorReadingAttachmentNoFile
                                                        , R.CommonAddAttachment
                                                        , MessageBoxHelperButton.OK
                                                        , MessageBoxHelperImage.Exclamation);
                    }
                    catch (Exception)
                    {
                        MessageBoxHelper.ShowMessageBox(R.ErrorReadingAttachmentContents
                                                        , R.CommonAddAttachment
                                                        , MessageBoxHelperButton.OK
                                                        , MessageBoxHelperImage.Exclamation);
                    }
                }
            }
        }

        protected bool ReplaceSourceCommandCanExecute(object parameter)
        {
            try
            {
                // Any exception while checking the running state disables the command instead of
                // failing the binding.
                return !App.Instance.MainWorkSpace.IsRunningState();
            }
            catch
            {
                return false;
            }
        }

        public ICommand RefreshSourceCommand
        {
            get
            {
                if (m_RefreshSourceCommand == null)
                {
                    m_RefreshSourceCommand = new RelayCommand((param) => this.RefreshSourceCommandExecuted(param),
                                                               (param) => this.RefreshSourceCommandCanExecute(param));
                }

                return m_RefreshSourceCommand;
            }
        }

        /// <summary>
        /// Attempt to reload the source from the URI stored to see if it exists, if so, force it to copy the new file details to memory
        /// </summary>
        /// <param name="parameter">AttachmentViewModel tot repalce with file details from existing URI</param>
        protected void RefreshSourceCommandExecuted(object parameter)
        {
            // Uses SelectedItem rather than the parameter; CanExecute makes sure exactly one item
            // is selected.
            AttachmentViewModel viewModel = this.SelectedItem as AttachmentViewModel;

            if (viewModel != null)
            {
                try
                {
                    // Reloads from the same URI, so the attachment picks up changes to the file's
                    // contents.
                    viewModel.ChangeUri(viewModel.SourceUri);
                }
                catch (FileNotFoundException)
                {
                    MessageBoxHelperResult result = MessageBoxHelper.ShowMessageBox(string.Format(R.ErrorReadingAttachmentRefreshNoFileFormat, viewModel.Name)
                                                    , R.CommonAddAttachment
                                                    , MessageBoxHelperButton.YesNo                                       
                                                    , MessageBoxHelperImage.Exclamation);

                    //if the user clicks yes, jump to the attachment now
                    if (result == MessageBoxHelperResult.Yes)
                    {
                        // Answering Yes jumps to the attachment so the user can fix it. This only
                        // happens for a missing file.
                        if (JumpToItemCommand.CanExecute(viewModel))
                        {
                            JumpToItemCommand.Execute(viewModel);
                        }
                    }
                }
                catch (Exception)
                {
                    MessageBoxHelper.ShowMessageBox(R.ErrorReadingAttachmentContents
                                                    , R.CommonAddAttachment
                                                    , MessageBoxHelperButton.OK
                                                    , MessageBoxHelperImage.Exclamation);
                }

                // This is raised even when the reload failed, so the list is refreshed either way.
                RaiseAddItem(true);
            }
        }

        protected bool RefreshSourceCommandCanExecute(object parameter)
        {
            try
            {
                //needs one selected
                return !App.Instance.MainWorkSpace.IsRunningState() && this.SelectedItems.Count == 1;
            }
            catch
            {
                return false;
            }
        }

        private RelayCommand m_RefreshSourceCommand;
        private RelayCommand m_ReplaceSourceCommand;

        #endregion Commands
    }
}
