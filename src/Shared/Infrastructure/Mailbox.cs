using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Console.Shared
{
    /// <summary>
    /// Stand-in for Windows mailslots: each message is a file "&lt;ticks&gt;-&lt;pid&gt;-&lt;counter&gt;.msg" in
    /// &lt;temp&gt;/mailslot/&lt;slot&gt;/ whose first line is the sender and whose remainder is the message
    /// (UTF-8). It is written under a ".tmp" name and renamed, so readers only see whole messages.
    /// </summary>
    public static class Mailbox
    {
        /// <summary> This program's own slot. </summary>
        public const string MAILSLOT_NAME = "AutomationPanel";

        private const int ERROR_BAD_NETPATH = 53;
        private const int ERROR_INVALID_NAME = 123;
        private static int _Counter;

        /// <summary> Sends the message to the slot (`name`, `\\.\mailslot\name`); 0 on success. </summary>
        public static int Send(string sender, string slot, string message)
        {
            string folder;
            int error = SlotFolder(slot, out folder);
            if (error != 0)
                return error;
            try
            {
                Directory.CreateDirectory(folder);
                string name = string.Format("{0:D19}-{1:D7}-{2:D10}", DateTime.UtcNow.Ticks,
                    Process.GetCurrentProcess().Id, (uint)Interlocked.Increment(ref _Counter));
                string tmp = Path.Combine(folder, name + ".tmp");
                string text = (sender ?? "").Replace('\r', ' ').Replace('\n', ' ') + "\n" + (message ?? "");
                File.WriteAllText(tmp, text, new UTF8Encoding(false));
                File.Move(tmp, Path.Combine(folder, name + ".msg"));
                return 0;
            }
            catch (Exception x)
            {
                return x.HResult != 0 ? x.HResult : 1;
            }
        }

        /// <summary> Takes the queued messages (sender, text) of the slot, oldest first. </summary>
        public static List<KeyValuePair<string, string>> Receive(string slot)
        {
            List<KeyValuePair<string, string>> messages = new List<KeyValuePair<string, string>>();
            string folder;
            if (SlotFolder(slot, out folder) != 0 || !Directory.Exists(folder))
                return messages;
            foreach (string file in Directory.GetFiles(folder).Where(f => f.EndsWith(".msg", StringComparison.Ordinal)).OrderBy(f => f, StringComparer.Ordinal))
            {
                try
                {
                    string text = File.ReadAllText(file, Encoding.UTF8);
                    File.Delete(file);
                    int nl = text.IndexOf('\n');
                    messages.Add(nl < 0 ? new KeyValuePair<string, string>(text, "")
                        : new KeyValuePair<string, string>(text.Substring(0, nl), text.Substring(nl + 1)));
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            return messages;
        }

        /// <summary> &lt;temp&gt;/mailslot/&lt;bare lower-case slot name&gt;; remote hosts are not reachable. </summary>
        private static int SlotFolder(string slot, out string folder)
        {
            folder = null;
            string name = (slot ?? "").Trim().Replace('/', '\\');
            if (name.StartsWith(@"\\"))
            {
                string[] parts = name.Substring(2).Split(new char[] { '\\' }, 3);
                if (parts.Length < 3 || !parts[1].Equals("mailslot", StringComparison.OrdinalIgnoreCase))
                    return ERROR_INVALID_NAME;
                if (parts[0] != ".")
                    return ERROR_BAD_NETPATH;
                name = parts[2];
            }
            name = name.Trim('\\').ToLowerInvariant();
            if (name.Trim('.').Length == 0)
                return ERROR_INVALID_NAME;
            foreach (char c in Path.GetInvalidFileNameChars().Concat(new char[] { '\\', ':' }))
                name = name.Replace(c, '_');
            folder = Path.Combine(Path.GetTempPath(), "mailslot", name);
            return 0;
        }
    }
}
