/*
 * Window that places either task builder or expression builder presentation content in a panel,
 * sets itself as that content's ParentWindow and keeps the control for cleanup. On Closing,
 * expression builder content has its view model cleaned up and debugger toolbar content has its
 * command bindings cleared. When asked to stay on top, it reactivates whenever it loses focus and
 * forces itself back to normal state. The mouse wheel scrolls the outer scroll viewer one line at
 * a time.
 */
using AutoMate.TaskBuilder.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using AutoMate.ExpressionBuilder;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for PresentationWindow.xaml
    /// </summary>
    public partial class PresentationWindow : Window
    {
        #region Private Variables
        private UserControl m_Content = null;
        #endregion

        #region Constructors
        public PresentationWindow(PresentationBase usercontrol, bool keepTopMost = false)
        {
            InitializeComponent();

            this.Topmost = keepTopMost;
            this.Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);

            if (keepTopMost)
            {
                // Only topmost windows get these handlers, which pull the window back to the front
                // whenever another window takes focus.
                this.Deactivated += new EventHandler(PresentationWindow_Deactivated);
                this.StateChanged += new EventHandler(PresentationWindow_StateChanged);
            }

            usercontrol.ParentWindow = this;
            this.pnlPresentation.Children.Add(usercontrol);
            m_Content = usercontrol;
        }

        /// <summary>
        /// This overload hosts the expression builder; on Closing, Window_Closing cleans up its
        /// view model whenever this window closes.
        /// </summary>
        public PresentationWindow(AutoMate.ExpressionBuilder.PresentationBase usercontrol)
        {
            InitializeComponent();

            this.Closing += new System.ComponentModel.CancelEventHandler(Window_Closing);
            usercontrol.ParentWindow = this;
            this.pnlPresentation.Children.Add(usercontrol);
            m_Content = usercontrol;
        }
        #endregion
        /// <summary>
        /// Makes the window content scrollable
        /// </summary>
        private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A negative Delta means the wheel turned toward the user, so the viewer scrolls down
            // one line; zero or positive scrolls up.
            if (e.Delta < 0)
            {
                this.mainScrollViewer.LineDown();
            }
            else
            {
                this.mainScrollViewer.LineUp();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_Content is AutoMate.ExpressionBuilder.PresentationBase)
            {
                ((ExpressionBuilderViewModel)m_Content.DataContext).CleanUp();
            }
            else if (m_Content is DebuggerToolbarView)
            {
                DebuggerToolbarViewModel viewModel = m_Content.DataContext as DebuggerToolbarViewModel;
                viewModel.CommandBindings.Clear();
            }
        }

        private void PresentationWindow_StateChanged(object sender, EventArgs e)
        {
            // Any state change, such as minimize or maximize, is forced back to Normal so the
            // window stays visible.
            this.WindowState = WindowState.Normal;
            this.Activate();
            this.Topmost = true;
        }

        private void PresentationWindow_Deactivated(object sender, EventArgs e)
        {
            this.Activate();
            this.Topmost = true;
        }
    }
}
