using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Console.Shared
{
    public static class EventMessageReader
    {
        // Read all event logs
        public static void  ReadLogs()
        {
            // The 1024 capacity limits the length of each setting read below.
            StringBuilder sb = new StringBuilder(1024);

            // Read the location of the log files from eventviewer.ini
            INI.INIRead("", "Dummy", "$SUPPORTDIR\\EventViewer.ini", sb, sb.Capacity, null);

            // The value read under "Dummy" is used as the section for the following reads.
            string sSection = sb.ToString();
            sb.Clear();

            INI.INIRead("", "logPath", "$SUPPORTDIR\\Logs", sb, sb.Capacity, sSection);
           
            string logPath = sb.ToString();

            sb.Clear();
            INI.INIRead("", "maxmessagecount", "2500", sb, sb.Capacity, sSection);

            // A non-numeric setting throws FormatException and ends the whole read.
            MessageQueues.Event.MaxCount = int.Parse(sb.ToString());

            sb.Clear();

            // Open all files in the log directory that match the mask, most recent log first.
            var filesByDescending = from file in Directory.GetFiles(logPath, "EventViewer*.log")
                                    orderby file descending
                                    select file;

            // Files are read newest first, but each file's lines are inserted at the front, so the
            // list ends up oldest first. Descending name order equals newest first only if file
            // names sort by time.
            List<string> Messages = new List<string>();

            foreach (var file in filesByDescending)
            {
                // Read the messages.
                try
                {
                    // Encoding.Default is the system code page. An IOException from a file skips
                    // just that file.
                    StreamReader sRead = new StreamReader(file, Encoding.Default);
                    List<string> tmp = new List<string>();

                    try
                    {
                        while (true)
                        {
                            string m_sChunk = sRead.ReadLine();
                            if (m_sChunk == null)
                            {
                                break;
                            }
                            // We only want Max messages from the file;
                            if (tmp.Count > 0 && ((Messages.Count + tmp.Count) == MessageQueues.Event.MaxCount))
                            {
                                // Once the kept lines plus this file's lines reach MaxCount, each
                                // new line drops this file's oldest, so only its newest lines
                                // stay. Example: MaxCount 2500, 2000 kept, an 800-line file keeps
                                // its last 500.
                                tmp.RemoveAt(0);
                            }
                            // Replace the escape sequences with true sequences.
                            m_sChunk = m_sChunk.Replace(@"\r", "\r");
                            m_sChunk = m_sChunk.Replace(@"\n", "\n");
                            // Add the new messages.
                            tmp.Add(m_sChunk);
                        }
                    }
                    catch (EndOfStreamException)
                    {
                    }
                    finally
                    {
                        sRead.Dispose();
                    }
                    // Move the new to the top of the list.
                    Messages.InsertRange(0, tmp);
                }
                catch (IOException)
                {
                }
                // Go round again until the MaxCount is reached.
                if (Messages.Count >= MessageQueues.Event.MaxCount)
                {
                    break;
                }
            }
            // Turn the strings into EventMsgs

            foreach (var Message in Messages)
            {
                EventMsg msg = null;
                try
                {
                    // Lines that fail to parse are dropped without notice. The sender is a fixed
                    // mailslot name.
                    msg = new EventMsg("\\\\.\\mailslot\\EventViewerDummy", Message);
                }
                catch (Exception)
                {
                }
                if (msg != null)
                {
                    MessageQueues.Event.Add(msg);
                }
            }
        }
    }
}
