// Stand-in for the ribbon split button of the ribbon library
// (ActiproSoftware.Windows.Controls.Ribbon.Controls.SplitButton): a ribbon Button whose main part
// runs its command and whose arrow part opens a drop-down menu of its Items.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace ActiproSoftware.Windows.Controls.Ribbon.Controls
{
    /// <summary>
    /// A button with a drop-down menu.
    /// </summary>
    [ContentProperty("Items")]
    public class SplitButton : Button
    {
        #region Fields

        private readonly ObservableCollection<object> m_Items = new ObservableCollection<object>();
        private TextBlock m_Arrow;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the items of the drop-down menu (buttons, separators, ...).
        /// </summary>
        public ObservableCollection<object> Items
        {
            get { return m_Items; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the drop-down arrow after the image and caption.
        /// </summary>
        protected override void AddExtraContent(Panel panel)
        {
            m_Arrow = new TextBlock
            {
                Text = "\u25BE",
                Margin = new Thickness(4, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            panel.Children.Add(m_Arrow);
        }

        /// <summary>
        /// A click on the arrow (or on a button without command) opens the drop-down; any other
        /// click runs the command.
        /// </summary>
        protected override void OnClick()
        {
            bool onArrow = m_Arrow != null && m_Arrow.IsMouseOver;
            if ((onArrow || this.Command == null) && m_Items.Count > 0)
            {
                this.OpenDropDown();
                return;
            }
            base.OnClick();
        }

        /// <summary>
        /// Shows the items in a menu below the button.
        /// </summary>
        private void OpenDropDown()
        {
            var menu = new ContextMenu
            {
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                DataContext = this.DataContext
            };
            foreach (object item in m_Items)
            {
                var element = item as FrameworkElement;
                if (element != null && element.Parent is Panel)
                {
                    ((Panel)element.Parent).Children.Remove(element);
                }
                menu.Items.Add(item);
            }
            menu.Closed += (s, e) => menu.Items.Clear();
            menu.IsOpen = true;
        }

        #endregion
    }
}
