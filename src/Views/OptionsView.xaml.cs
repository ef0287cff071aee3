/*
 * Debounces typing in the options page's bound text boxes. Each text change restarts a 500 ms
 * timer, and only when typing pauses that long does the tick push the box's Text to its binding
 * source.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AutoMate.TaskBuilder.Commands;
using System.Windows.Threading;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for OptionsView.xaml
    /// </summary>
    public partial class OptionsView : UserControl
    {
        private DispatcherTimer m_DispatcherTimer = new DispatcherTimer();

        public OptionsView()
        {
            InitializeComponent();

            m_DispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            m_DispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_DispatcherTimer.IsEnabled)
            {
                m_DispatcherTimer.Stop();
            }
            // The Tag keeps only the latest sender. If typing moves to another box within 500 ms,
            // only that box's binding is updated when the tick fires.
            m_DispatcherTimer.Tag = sender;
            m_DispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            //stop the timer
            m_DispatcherTimer.Stop();

            //get textbox from timer
            TextBox textBox = m_DispatcherTimer.Tag as TextBox;

            //force update the binding
            textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }
    }
}
