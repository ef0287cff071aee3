using System.Windows;
using System.Windows.Controls;

namespace AutoMate.TaskBuilder.Controls
{
    /// <summary>
    /// Instant and Delayed are the only search modes a search box can take.
    /// </summary>
    public enum SearchMode { Instant, Delayed }
}
