using System.Windows.Input;
using AutoMate.Resources.TaskBuilder;

namespace AutoMate.TaskBuilder.Views;

/// <summary>
///     AboutView class
/// </summary>
public partial class AboutView
{
    /// <summary>
    ///     Constructor.
    /// </summary>
    public AboutView()
    {
        InitializeComponent();
        // The enterprise suite swaps in its own drawing; all other suites keep "AMWhite".
        // FindResource throws if a key is missing, and the cast throws if the resource is not a
        // DrawingBrush.
        System.Windows.Media.Brush productBrush = (System.Windows.Media.DrawingBrush)FindResource("AMWhite");
        if (App.Instance.AppSuite == Plugins.AppSuite.Enterprise)
        {
            productBrush = (System.Windows.Media.DrawingBrush)FindResource("AMEnterpriseWhite");
        }

        rectProduct.Fill = productBrush;

        lblCopyright.Text = string.Format(R.AboutCopyrightFormat, "2023");
        lblVersion.Text = string.Format(R.AboutVersionFormat, "22.1.0.64");
    }

    /// <summary>
    ///     Event handler for mouse up on the grid
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
    {
        // A mouse-up anywhere on the grid closes the box. The transparent background lets empty
        // areas receive the click.
        ParentWindow.Close();
    }
}
