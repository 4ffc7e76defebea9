/*
 * Sends a command string to one of two kinds of target, chosen by its prefix. Text starting with
 * "http" is requested as a URL in the background, and text of the form
 * \\host\mailslot\name>>command sends the command to that mailslot. When the web request finishes,
 * an OK or error message is posted to the local Softpanel mailslot, with the original text as
 * sender. Empty input counts as success, and any other text returns false.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace Console.Shared
{
    public static class MessageHelper
    {
        public static bool Send(string sMessage)
        {
            bool ret = false;

            if (string.IsNullOrEmpty(sMessage))
            {
                return true;
            }

            if (sMessage.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                WebClient wc = new WebClient();
                wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
                try
                {
                    UriBuilder url = new UriBuilder(sMessage);
                    wc.DownloadStringAsync(url.Uri, sMessage);
                    ret = true;
                }
                catch (WebException x)
                {
                    MessageBox.Show(x.Message);
                }
                catch (UriFormatException)
                {
                }
            }
            else if (sMessage.StartsWith(@"\\") 
                    && sMessage.IndexOf(@"\mailslot\", StringComparison.OrdinalIgnoreCase) != -1)
            {
                // Everything before the first ">>" is the slot path and everything after it is the
                // command; without ">>" nothing is sent and false is returned. A Mailbox.Send
                // result of 0 counts as success.
                int nSlotNameEnd = sMessage.IndexOf(">>");
                if (-1 != nSlotNameEnd)
                {
                    string slotName = sMessage.Substring(0, nSlotNameEnd);
                    string cmd = sMessage.Substring(nSlotNameEnd + 2);
                    ret = (0 == Mailbox.Send(AppInfo.Name, slotName, cmd));
                }
            }
            return ret;
        }
        private static void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            string sMsg;
            if(e.Error == null)
            {
                sMsg = Resources.OK;
            }
            else
            {
                sMsg = String.Format("{0}: {1}", Resources.ERROR, e.Error.Message);
            }

            Mailbox.Send(e.UserState.ToString(), "\\\\.\\mailslot\\Softpanel", sMsg);
        }
    }
}
