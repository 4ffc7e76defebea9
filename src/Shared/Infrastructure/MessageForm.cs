/*
 * Dialog that edits a destination and a message held as one "destination>>message" string. The
 * setter splits the string at the first ">>", and the getter joins the two parts again. An http
 * destination takes no message: the message box is disabled while the destination starts with
 * "http", and its text is dropped when the value is read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Console.Shared
{
    /// <summary>
    /// Edits a "destination>>message" string: the destination is a mailslot (\\.\mailslot\name)
    /// or an http URL (sent as it is, so it takes no message).
    /// </summary>
    public class MessageForm : XtraForm
    {
        private const string SEPARATOR = ">>";
        private readonly TextBox textDestination = new TextBox();
        private readonly TextBox textMessage = new TextBox();

        public MessageForm()
        {
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            Label labelDestination = new Label { Text = @"Destination (\\.\mailslot\name or http://...):", AutoSize = true, Location = new Point(8, 8) };
            Label labelMessage = new Label { Text = "Message:", AutoSize = true, Location = new Point(8, 56) };

            Text = "Message";
            ClientSize = new Size(440, 170);
            MinimumSize = new Size(300, 200);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;

            textDestination.SetBounds(8, 26, 424, 20);
            textDestination.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textMessage.SetBounds(8, 74, 424, 54);
            textMessage.Multiline = true;
            textMessage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Placed from the client size and anchored bottom-right, so the buttons follow
            // resizing.
            cancel.Location = new Point(ClientSize.Width - cancel.Width - 8, ClientSize.Height - cancel.Height - 8);
            ok.Location = new Point(cancel.Left - ok.Width - 8, cancel.Top);

            Controls.AddRange(new Control[] { labelDestination, textDestination, labelMessage, textMessage, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            // Re-evaluated on every edit of the destination.
            textDestination.TextChanged += (s, e) => textMessage.Enabled = !IsUrl;
        }

        public string DestinationAndMessage
        {
            get
            {
                string destination = textDestination.Text.Trim();
                // The destination is trimmed but the message is not. "\\.\mailslot\x" with "hi"
                // gives "\\.\mailslot\x>>hi"; an empty message gives the bare destination, with no
                // trailing separator.
                if (IsUrl || textMessage.Text.Length == 0)
                    return destination;
                return destination + SEPARATOR + textMessage.Text;
            }
            set
            {
                string s = value ?? "";
                // The split is at the first separator: "\\.\mailslot\p>>a>>b" gives
                // "\\.\mailslot\p" and "a>>b". A value starting with "http" stays whole in the
                // destination, and null clears both boxes.
                int i = s.IndexOf(SEPARATOR, StringComparison.Ordinal);
                bool url = s.StartsWith("http", StringComparison.OrdinalIgnoreCase);
                textDestination.Text = (i < 0 || url) ? s : s.Substring(0, i);
                textMessage.Text = (i < 0 || url) ? "" : s.Substring(i + SEPARATOR.Length);
            }
        }

        private bool IsUrl
        {
            // Leading spaces are ignored, and any text starting with "http" in any case, "https"
            // included, counts.
            get { return textDestination.Text.TrimStart().StartsWith("http", StringComparison.OrdinalIgnoreCase); }
        }
    }
}
