// Stand-in for the ribbon group of the ribbon library
// (ActiproSoftware.Windows.Controls.Ribbon.Controls.Group), built on a plain WPF
// HeaderedItemsControl: its items laid out in a row above its Label.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Controls.Ribbon.Controls
{
    /// <summary>
    /// A labelled group of ribbon controls.
    /// </summary>
    public class Group : HeaderedItemsControl
    {
        /// <summary>
        /// The Label dependency property (shown as the group's header).
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(Group), new FrameworkPropertyMetadata(null, (d, e) => ((Group)d).Header = e.NewValue));

        /// <summary>
        /// Creates a group laid out as a bordered row of items over a caption.
        /// </summary>
        public Group()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, Brushes.LightGray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 1, 0));
            border.SetValue(Border.PaddingProperty, new Thickness(3, 2, 3, 2));
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(DockPanel.DockProperty, Dock.Bottom);
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            header.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            var items = new FrameworkElementFactory(typeof(ItemsPresenter));
            dock.AppendChild(header);
            dock.AppendChild(items);
            border.AppendChild(dock);
            this.Template = new ControlTemplate(typeof(Group)) { VisualTree = border };

            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            this.ItemsPanel = new ItemsPanelTemplate(row);
        }

        /// <summary>
        /// Gets or sets the caption of the group.
        /// </summary>
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
    }
}
