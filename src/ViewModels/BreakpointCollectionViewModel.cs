using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.HelpersUI;
using System.Linq;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// Shows the results from the breakpoint search
    /// </summary>
    public class BreakpointCollectionViewModel : FunctionCollectionViewModel
    {
        /// <summary>
        /// A collection of all of the breakpoints in the task
        /// </summary>
        public BreakpointCollectionViewModel()
        {
        }
        
        /// <summary>
        /// The breakpoint pane allows removal whenever something is selected.
        /// </summary>
        protected override bool RemoveItemCommandCanExecute(object parameter)
        {
            try
            {
                return this.SelectedItems.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        protected override bool RemoveAllCommandCanExecute(object parameter)
        {
            try
            {
                return this.Items.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        //since we disable the normal routed "remove all" command at the design level - we need to make
        //sure we call clear to all breakpoints if requested - it is a recurring design problem
        //if multiple panes have publically exposed "delete/clear" commands - we need to decide
        //at what level the context scope should be evaluated
        protected override void RemoveAllCommandExecuted(object parameter)
        {
            MessageBoxHelperResult result = MessageBoxHelper.ShowMessageBox(R.DialogRemoveBreakpointsMessage
                                                    , R.DialogRemoveBreakpointsTitle
                                                    , MessageBoxHelperButton.YesNo
                                                    , MessageBoxHelperImage.Question);

            if (result == MessageBoxHelperResult.Yes)
            {
                RaiseRemoveItems(Items.ToList());
            }
        }
    }
}
