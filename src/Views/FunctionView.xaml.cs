using System.Windows.Controls;

namespace AutoMate.TaskBuilder.Views 
{
    /// <summary>
    /// Interaction logic for FunctionView.xaml
    /// </summary>
    public partial class FunctionView : UserControl 
    {
        /// <summary>
        /// Only loads the XAML markup. This file adds no behaviour.
        /// </summary>
        public FunctionView() 
        {
            this.InitializeComponent();
        }
    }
}
