/*
 * Window shown when access is denied, and every button in it shuts the application down. Under the
 * Tangent suite it shows a formatted message with Yes and No, and Yes first launches a separate
 * executable from the application's exe folder. Under any other suite No is hidden and Yes is
 * relabelled OK, and it shuts down without launching anything.
 */
using AutoMate.Plugins;
using AutoMate.Resources.TaskBuilder;
using AutoMate.Utilities;
using AutoMate.Utilities.v11;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for NoAccessWindow.xaml
    /// </summary>
    public partial class NoAccessWindow : Window
    {
        public NoAccessWindow()
        {
            InitializeComponent();


            if (App.Instance.AppSuite == AppSuite.Tangent)
            {
                // The resource string is a format whose placeholder receives a line break.
                this.txtMessage.Text = string.Format(R.NoAcessAutomateMessageFormat, Environment.NewLine);
            }
            else
            {
                this.btnNo.Visibility = System.Windows.Visibility.Collapsed;
                this.btnYes.Content = R.CommonOK;

            }


        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            if (App.Instance.AppSuite == AppSuite.Tangent)
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = System.IO.Path.Combine(InfoManager.GetExePath(), "AMTA.exe");
                Process.Start(psi);
            }
            App.Instance.Shutdown();

        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.Shutdown();
        }
    }
}
