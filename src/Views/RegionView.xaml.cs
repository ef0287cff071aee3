/// <summary>
/// Interaction logic for RegionView.xaml
/// </summary>
namespace AutoMate.TaskBuilder.Views
{
    public partial class RegionView : StepViewBase
    {
        public RegionView()
        {
            this.InitializeComponent();
        }
    }
}
