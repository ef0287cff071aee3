using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace AutoMate.TaskBuilder.Converters
{
    /// <summary>
    /// Gives the row number (1 for the first row) of the ListViewItem it is bound to, for a
    /// numbered first column.
    /// </summary>
    [ValueConversion(typeof(ListViewItem), typeof(int))]
    public class ListViewIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ListViewItem item = value as ListViewItem;
            if (item == null)
            {
                return string.Empty;
            }
            ListView listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
            if (listView == null)
            {
                return string.Empty;
            }
            return listView.ItemContainerGenerator.IndexFromContainer(item) + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
