/*
 * Code-behind for the function editor. It builds its XAML and uses the F1 help and ListView mouse
 * handlers shared by CollectionViewBase.
 */
using System.Windows.Controls;
using System.Windows;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.TaskBuilder.Controls;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for FunctionEditorView.xaml
    /// </summary>
    public partial class FunctionEditorView : CollectionViewBase
    {
        #region Constructors

        public FunctionEditorView()
        {
            InitializeComponent();
        } 

        #endregion //Constructors
    }
}
