using System.Windows;
using System.Windows.Controls;

namespace AutoMate.TaskBuilder.Controls
{
    /// <summary>
    /// Instant and Delayed are the only search modes a search box can take.
    /// </summary>
    public enum SearchMode { Instant, Delayed }

    /// <summary>
    /// Interaction logic for SearchBox.xaml: the actions toolbox's search field.
    /// </summary>
    public partial class SearchBox : UserControl
    {
        public SearchBox()
        {
            InitializeComponent();
        }
    }
}
