/*
 * Opens a new Outlook mail draft with the given subject, body and attachment files, and shows it
 * to the user. Any failure is caught, and only one specific COM HResult leads to a message box.
 */
using AutoMate.TaskBuilder.HelpersUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoMate.TaskBuilder.Helpers
{
    /// <summary>
    /// MailMessage Helper Class
    /// </summary>
    internal class MailMessageHelper   
    {
        public static void InteropOutlook(string subject = "", string body = "", IEnumerable<string> attachmentPaths = null)
        {
            try
            {
                //Create the Outlook application. 
                Microsoft.Office.Interop.Outlook.Application outlookApp = new Microsoft.Office.Interop.Outlook.Application();

                //Create a new Mail Message.
                var mailMessage = (Microsoft.Office.Interop.Outlook._MailItem)outlookApp
                    .CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                mailMessage.Subject = subject;
                mailMessage.Body = body;

                //Add any attachments
                if (attachmentPaths != null && attachmentPaths.Any())
                {
                    // Each path is handed directly to the draft's Attachments collection. If a
                    // file can't be attached, the catch below receives the exception and the draft
                    // is never displayed.
                    foreach (string attachment in attachmentPaths)
                    {
                        mailMessage.Attachments.Add(attachment);
                    }
                }

                // Passing false shows the draft non-modally, so the method returns while the user
                // is still editing the message.
                mailMessage.Display(false);
            }
            catch (Exception ex)
            {
                // Any other exception is dropped without feedback to the user.
                if (ex.HResult == -2147221164) MessageBoxHelper.ShowMessageBox("Outlook not found!"); //if the outlook comobject is not found
            }
        }
    }
}
