/// <summary>
/// Interaction logic for ActivityBlockView.xaml
/// </summary>
namespace AutoMate.TaskBuilder.Views
{
    public partial class ActivityBlockView : StepViewBase
    {
        /// <summary>
        /// InitializeComponent builds the border holding the display text and edit box.
        /// </summary>
        public ActivityBlockView()
        {
            this.InitializeComponent();
        }
    }
}
