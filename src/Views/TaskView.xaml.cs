using System.Windows.Controls;

namespace AutoMate.TaskBuilder.Views 
{
    /// <summary>
    /// Interaction logic for TaskView.xaml
    /// </summary>
    public partial class TaskView : UserControl 
    {
        /// <summary>
        /// Only loads the XAML markup. This file adds no behaviour.
        /// </summary>
        public TaskView() 
        {
            this.InitializeComponent();
        }
    }
}
