/*
 * Code-behind for the executing-step display. As a plain UserControl, it gets no F1 help handling
 * from CollectionViewBase.
 */
using System.Windows.Controls;
using System.Windows;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for ExecutingStepView.xaml
    /// </summary>
    public partial class ExecutingStepView : UserControl
    {
        public ExecutingStepView()
        {
            InitializeComponent();
        }
    }
}
