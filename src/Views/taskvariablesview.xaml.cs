/*
 * Code-behind for the task variables list. It builds its XAML and takes F1 help and ListView mouse
 * handling from CollectionViewBase.
 */
using System.Windows.Controls;
using System.Windows;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for TaskVariablesView.xaml
    /// </summary>
    public partial class TaskVariablesView : CollectionViewBase
    {
        #region Constructors

        public TaskVariablesView()
        {
            InitializeComponent();
        } 

        #endregion //Constructors
    }
}
