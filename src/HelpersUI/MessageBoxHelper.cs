/*
 * Shows WPF message boxes on the application's UI thread and converts between the helper's own
 * button, image and result enums and the WPF ones. Each public overload makes one MessageBox.Show
 * call through Dispatcher.Invoke, which blocks the caller until the box is closed. Because of
 * that, the method can be called from a worker thread and still return the user's choice. Options
 * go through GetMessageBoxButton and GetMessageBoxImage on the way in, and the WPF result goes
 * back through GetDialogResult on the way out.
 */
using System;
using System.Windows;

namespace AutoMate.TaskBuilder.HelpersUI
{
    internal class MessageBoxHelper
    {
        /// <summary>
        /// Private, so the class is used only through its static methods.
        /// </summary>
        private MessageBoxHelper()
        {
        }

        /// <summary>
        /// Shows text only, so WPF supplies its default single OK button and an empty caption.
        /// </summary>
        public static MessageBoxHelperResult ShowMessageBox(string messageBoxtext)
        {
            // Cancel is only the value before the delegate runs; Dispatcher.Invoke is synchronous,
            // so the assignment inside the delegate is already done by the time the return is
            // reached.
            MessageBoxHelperResult _returnResult = MessageBoxHelperResult.Cancel;
            // Invoke rather than BeginInvoke, because the result is needed before returning; if
            // the caller is already on the UI thread, Invoke runs the delegate directly.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate ()
                {
                    _returnResult = GetDialogResult(MessageBox.Show(messageBoxtext));
                }));

            return _returnResult;
        }

        public static MessageBoxHelperResult ShowMessageBox(string messageBoxtext, string caption)
        {
            MessageBoxHelperResult _returnResult = MessageBoxHelperResult.Cancel;
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate ()
                {
                    _returnResult = GetDialogResult(MessageBox.Show(messageBoxtext, caption));
                }));

            return _returnResult;
        }

        /// <summary>
        /// The button choice goes through GetMessageBoxButton, so a value without a case there
        /// shows only OK.
        /// </summary>
        public static MessageBoxHelperResult ShowMessageBox(string messageBoxtext, string caption, MessageBoxHelperButton messageBoxHelperButton)
        {
            MessageBoxHelperResult _returnResult = MessageBoxHelperResult.Cancel;
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate ()
                {
                    _returnResult = GetDialogResult(MessageBox.Show(messageBoxtext, caption, GetMessageBoxButton(messageBoxHelperButton)));
                }));

            return _returnResult;
        }

        /// <summary>
        /// Adds an icon mapped through GetMessageBoxImage; a value with no case there shows no
        /// icon.
        /// </summary>
        public static MessageBoxHelperResult ShowMessageBox(string messageBoxtext, string caption, MessageBoxHelperButton messageBoxHelperButton, MessageBoxHelperImage messageBoxHelperImage)
        {
            MessageBoxHelperResult _returnResult = MessageBoxHelperResult.Cancel;
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate ()
                {
                    _returnResult = GetDialogResult(MessageBox.Show(messageBoxtext, caption, GetMessageBoxButton(messageBoxHelperButton), GetMessageBoxImage(messageBoxHelperImage)));
                }));

            return _returnResult;
        }

        /// <summary>
        /// Maps the WPF result onto the helper enum, for example Cancel to Cancel; None and any
        /// value without a case give None.
        /// </summary>
        private static MessageBoxHelperResult GetDialogResult(MessageBoxResult messageBoxResult)
        {
            MessageBoxHelperResult messageBoxHelperResult = MessageBoxHelperResult.None;

            switch (messageBoxResult)
            {
                case MessageBoxResult.Cancel:
                    messageBoxHelperResult = MessageBoxHelperResult.Cancel;
                    break;
                case MessageBoxResult.No:
                    messageBoxHelperResult = MessageBoxHelperResult.No;
                    break;
                case MessageBoxResult.OK:
                    messageBoxHelperResult = MessageBoxHelperResult.OK;
                    break;
                case MessageBoxResult.Yes:
                    messageBoxHelperResult = MessageBoxHelperResult.Yes;
                    break;
                case MessageBoxResult.None:
                default:
                    break;
            }

            return messageBoxHelperResult;
        }

        /// <summary>
        /// OK is the starting value, so both the OK case and any unlisted value give a single OK
        /// button.
        /// </summary>
        private static MessageBoxButton GetMessageBoxButton(MessageBoxHelperButton messageBoxHelperButton)
        {
            MessageBoxButton messageBoxButton = MessageBoxButton.OK;

            switch (messageBoxHelperButton)
            {
                case MessageBoxHelperButton.OKCancel:
                    messageBoxButton = MessageBoxButton.OKCancel;
                    break;
                case MessageBoxHelperButton.YesNo:
                    messageBoxButton = MessageBoxButton.YesNo;
                    break;
                case MessageBoxHelperButton.YesNoCancel:
                    messageBoxButton = MessageBoxButton.YesNoCancel;
                    break;
                case MessageBoxHelperButton.OK:
                default:
                    break;
            }

            return messageBoxButton;
        }

        /// <summary>
        /// Maps helper icons to WPF ones: i gives Asterisk, X gives Hand, Exclamation and Question
        /// map to their namesakes, and anything else gives None.
        /// </summary>
        private static MessageBoxImage GetMessageBoxImage(MessageBoxHelperImage messageBoxHelperImage)
        {
            MessageBoxImage messageBoximage = MessageBoxImage.None;

            switch (messageBoxHelperImage)
            {
                case MessageBoxHelperImage.i:
                    messageBoximage = MessageBoxImage.Asterisk;
                    break;
                case MessageBoxHelperImage.X:
                    messageBoximage = MessageBoxImage.Hand;
                    break;
                case MessageBoxHelperImage.Exclamation:
                    messageBoximage = MessageBoxImage.Exclamation;
                    break;
                case MessageBoxHelperImage.Question:
                    messageBoximage = MessageBoxImage.Question;
                    break;
                default:
                    break;
            }

            return messageBoximage;
        }
    }
}
