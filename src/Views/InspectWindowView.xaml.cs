using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Xml;
using System.Windows.Markup;
using AutoMate.Tasks;
using AutoMate.TaskBuilder.Controls;
using AutoMate.TaskBuilder.Converters;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.Resources.TaskBuilder;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace AutoMate.TaskBuilder.Views;

/// <summary>
///     Interaction logic for InspectWindowView.xaml
/// </summary>
public partial class InspectWindowView
{
    private Dispatcher m_Dispatcher;

    /// <summary>
    ///     Constructor.
    /// </summary>
    public InspectWindowView()
    {
        InitializeComponent();
        m_Dispatcher = Dispatcher;
    }

    protected void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // The event is marked handled even when nothing opens, so a double click is acted on at
        // most once.
        if (e.Handled) return;
        if (e.OriginalSource is FrameworkElement element)
        {
            if (element.DataContext is IVariableModel variableModel)
            {
                var viewModel = (InspectWindowViewModel)DataContext;

                // Double-clicking the variable already shown opens nothing. Any other variable
                // opens a nested inspect window, passing this dialog's window.
                if (variableModel != viewModel.Variable)
                {
                    CustomDialogHelper.ShowInspectWindow(viewModel.Task, variableModel, ParentWindow);
                }
            }
        }
        e.Handled = true;
    }

    private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // The row is selected from whatever element inside it was pressed, such as the
        // ScrollViewer or TextBlock in a cell template.
        if (WPFHelper.GetParentDependencyObjectFromVisualTree(e.OriginalSource as DependencyObject, typeof(ListViewItem))
            is ListViewItem listViewItem)
        {
            listViewItem.IsSelected = true;
        }
    }

    /// <summary>
    /// If we are coming from a task that has a local context, the inspect window should display the local variables ignoring globals
    /// </summary>
    /// <param name="viewModel"></param>
    public void LoadContext(InspectWindowViewModel viewModel)
    {
        // The GridView is a shared resource, so its columns are cleared before each rebuild to
        // avoid duplicates.
        var gridview = (GridView)FindResource("gridView");
        gridview.Columns.Clear();

        // DataContext is set even when the model is null. A null model leaves the grid with no
        // columns.
        DataContext = viewModel;

        if (viewModel != null)
        {
            if (viewModel.Variable.AMType == AMVariableType.Dataset)
            {
                // An empty dataset gets no columns at all.
                if (viewModel.Variable.Children.Count > 0)
                {
                    //Create the first column with the row index.
                    var index = new Binding();
                    // The row number comes from the containing ListViewItem through the index
                    // converter.
                    index.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ListViewItem), 1);
                    index.Converter = new ListViewIndexConverter();

                    gridview.Columns.Add(new GridViewColumn
                    {
                        Header = "Row",
                        DisplayMemberBinding = index
                    });

                    // Columns are taken from the first row only, so every row must have the same
                    // fields in the same order.
                    var model = viewModel.Variable.Children[0] as IVariableModel;
                    for (var i = 0; i < model.Children.Count; i++)
                    {
                        var child = model.Children[i] as IVariableModel;
                        // Removes the row's name from the field name, for example "Row1.City"
                        // becomes ".City" and then "City".
                        var name = child.Name.Replace(model.Name, string.Empty);

                        if (name.StartsWith("."))
                            name = name.Remove(0, 1);

                        var column = new GridViewColumn { Header = name };

                        //First create the cell template, then start adding the text blocks with a bind value for each one. Standard DisplayMemberBinding
                        //method doesn't honour the template.
                        column.CellTemplate = CreateGridDataTemplate($"Children[{i}].CurrentValue");
                        // The "Children[i].CurrentValue" path is resolved against each row, so
                        // column i shows the i-th field of every row.
                        gridview.Columns.Add(column);
                    }
                }
            }
            else
            {
                //Display the Grid without showing the Dataset Row Index column
                gridview.Columns.Add(new GridViewColumn
                {
                    Header = R.CommonName,
                    DisplayMemberBinding =
                        new Binding("Name")
                });

                // Non-dataset variables get a name column and a value column that uses the
                // wrapping template.
                var column = new GridViewColumn { Header = R.CommonCurrentValue };
                column.CellTemplate = CreateGridDataTemplate("InspectWindowValue");
                gridview.Columns.Add(column);
            }
        }
    }

    /// <summary>
    /// Resizing the window should auto adjust the columns
    /// </summary>
    internal void Resize()
    {
        var gridview = (GridView)FindResource("gridView");
        foreach (var column in gridview.Columns)
        {
            // Assigning a concrete width and then NaN forces the column to re-measure to its
            // content. Assigning NaN alone to an auto column would change nothing.
            column.Width = this.ActualWidth;

            //Doing this to fix the column sizes.
            column.Width = double.NaN;
        }

        //As a failsafe if the window size is larger then the app width, make the window sizeable again and reduce the size
        //so that possible to shrink
        if (ParentWindow.Width > App.Instance.MainWindow.Width)
        {
            // The window switches to manual sizing so the assigned width holds. The window ends up
            // 100 narrower than the main window.
            ParentWindow.SizeToContent = SizeToContent.Manual;
            ParentWindow.Width = App.Instance.MainWindow.Width - 100;
        }
    }

    /// <summary>
    /// Creates a template and reads through it to create the text blocks. 
    /// </summary>
    /// <param name="bindingInfo"></param>
    /// <returns></returns>
    private DataTemplate CreateGridDataTemplate(string bindingInfo)
    {
        // bindingInfo is inserted into the XAML text as is, so it must be a valid binding path
        // with no quotes or braces.
        var xamlBasic = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""> 
                    <ScrollViewer VerticalScrollBarVisibility=""Auto"" >
                        <TextBlock VerticalAlignment=""Top"" Text=""{Binding " + bindingInfo + @"}"" TextTrimming=""None"" TextWrapping=""Wrap"" />
                    </ScrollViewer>
                  </DataTemplate>";

        var stringReader = new StringReader(xamlBasic);
        var xmlReader = XmlReader.Create(stringReader);
        // Returns null if the parsed root is not a DataTemplate.
        return XamlReader.Load(xmlReader) as DataTemplate;
    }

    private void AutosizeColumns_Click(object sender, RoutedEventArgs e)
    {
        var gridview = (GridView)FindResource("gridView");
        foreach (var column in gridview.Columns)
        {
            column.Width = this.ActualWidth;

            //Doing this to fix the column sizes.
            column.Width = double.NaN;
        }
    }
}
