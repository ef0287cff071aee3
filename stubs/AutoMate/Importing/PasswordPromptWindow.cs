// Stand-in for the dialogs of the AutoMate.Importing library: the window that asks for the
// password of an encrypted task file.
using System.Windows;
using System.Windows.Controls;

namespace AutoMate.Importing
{
    /// <summary>
    /// A plain window with a password box, OK and Cancel.
    /// </summary>
    internal class PasswordPromptWindow : Window
    {
        private readonly PasswordBox m_PasswordBox = new PasswordBox { Margin = new Thickness(0, 6, 0, 10), MinWidth = 260 };

        private PasswordPromptWindow()
        {
            Title = "Password";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Button ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 0, 6, 0) };
            ok.Click += (sender, e) => DialogResult = true;
            Button cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75 };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = "This task is protected. Enter its password:" });
            panel.Children.Add(m_PasswordBox);
            panel.Children.Add(buttons);
            Content = panel;
            Loaded += (sender, e) => m_PasswordBox.Focus();
        }

        /// <summary>
        /// Shows the window; the password typed, or null when cancelled.
        /// </summary>
        internal static string Ask()
        {
            PasswordPromptWindow window = new PasswordPromptWindow();
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
            {
                window.Owner = Application.Current.MainWindow;
            }
            return window.ShowDialog() == true ? window.m_PasswordBox.Password : null;
        }
    }
}
