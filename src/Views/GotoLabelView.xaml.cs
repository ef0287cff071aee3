/*
 * Dialog content for picking a label and jumping to it through the function collection view
 * model's JumpToItemCommand. The choice is held in the SelectedLabel dependency property. On OK,
 * CanExecute is asked about that label, and only if it agrees is the command run and the hosting
 * window closed. If the command refuses the label, FailedValidation becomes true and the dialog
 * stays open. The view model passed to the constructor becomes the data context, so the markup
 * binds against it.
 */
using AutoMate.TaskBuilder.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using AutoMate.TaskBuilder.Controls;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for GotoLabelView.xaml
    /// </summary>
    public partial class GotoLabelView : PresentationBase
    {
        #region Dependency Properties
        private static DependencyProperty SelectedLabelProperty =
            DependencyProperty.Register("SelectedLabel", typeof(object), typeof(GotoLabelView),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null), null);

        private static DependencyProperty FailedValidationProperty =
            DependencyProperty.Register("FailedValidation", typeof(bool), typeof(GotoLabelView),
                new FrameworkPropertyMetadata(false), null);
        #endregion

        #region Public Properties
        public Object SelectedLabel
        {
            get { return GetValue(SelectedLabelProperty); }
            set { SetValue(SelectedLabelProperty, value); }
        }

        public bool FailedValidation
        {
            get { return (bool)GetValue(FailedValidationProperty); }
            set { SetValue(FailedValidationProperty, value); }
        }
        #endregion

        #region Private Properties
        private FunctionCollectionViewModel ViewModel { get; set; }
        #endregion

        #region Constructors
        public GotoLabelView(FunctionCollectionViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();

            DataContext = ViewModel;
        }
        #endregion

        #region Event Handlers
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The object checked by CanExecute is the same one later executed. A null or
            // unsuitable label takes the else branch whenever the command rejects it.
            if (ViewModel.JumpToItemCommand.CanExecute(SelectedLabel))
            {
                ViewModel.JumpToItemCommand.Execute(SelectedLabel);
                // ParentWindow is assigned by the PresentationWindow hosting this view, so closing
                // it ends the dialog.
                ParentWindow.Close();
            }
            else
            {
                FailedValidation = true;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.Close();
        }
        #endregion
    }
}
