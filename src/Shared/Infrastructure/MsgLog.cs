/*
 * Writes messages to one native log created lazily on the first Write and shared by all instances
 * through static fields under one lock. If the log cannot be created, or the native library fails
 * to load, the failure is latched: no new attempt is made and messages go to Trace instead. The
 * log is destroyed when the process exits.
 */
using System;
using System.Diagnostics;

namespace Console.Shared
{
    /// <summary>
    /// Message logger over the native log of AutomationPanel.Nativex64 (LogCreate/LogWrite);
    /// one native log per process, titled AppInfo.Name, shared by all MsgLog instances.
    /// </summary>
    public class MsgLog
    {
        public enum eMode
        {
            MSGLOGGER_MODE_DEBUG,
            MSGLOGGER_MODE_RELEASE
        }

        public enum eMsgType
        {
            MSGLOG_TYPE_INFORMATIONAL,
            MSGLOG_TYPE_WARNING,
            MSGLOG_TYPE_ERROR
        }

        private static readonly object _Lock = new object();
        private static IntPtr _hLog = IntPtr.Zero;
        /// <summary>
        /// Once set, it stays set, and every later Write goes straight to Trace.
        /// </summary>
        private static bool _NativeFailed;

        public void Write(string text, eMode mode, eMsgType type)
        {
            lock (_Lock)
            {
                try
                {
                    if (_hLog == IntPtr.Zero && !_NativeFailed)
                    {
                        _hLog = ConsoleNativeUtil.LogCreate(AppInfo.Name);
                        if (_hLog != IntPtr.Zero)
                        {
                            // The log's own mode is set once to release; each write still passes
                            // its own mode.
                            ConsoleNativeUtil.LogSetMode(_hLog, (int)eMode.MSGLOGGER_MODE_RELEASE);
                            // Registered once, because _hLog is nonzero after this and creation is
                            // not repeated.
                            AppDomain.CurrentDomain.ProcessExit += (s, e) => Destroy();
                        }
                        else
                        {
                            _NativeFailed = true;
                        }
                    }
                    if (_hLog != IntPtr.Zero)
                    {
                        ConsoleNativeUtil.LogWrite(_hLog, text ?? "", (int)mode, (int)type);
                        return;
                    }
                }
                catch (Exception x) when (x is DllNotFoundException || x is EntryPointNotFoundException || x is BadImageFormatException)
                {
                    _NativeFailed = true;
                }
            }
            // Reached only when no native log is available; the line reads, for example, "Name
            // [MSGLOG_TYPE_ERROR] text".
            Trace.WriteLine(string.Format("{0} [{1}] {2}", AppInfo.Name, type, text));
        }

        private static void Destroy()
        {
            lock (_Lock)
            {
                if (_hLog != IntPtr.Zero)
                    ConsoleNativeUtil.LogDestroy(_hLog);
                // Zeroed so a later Write creates a new log instead of using the destroyed handle.
                _hLog = IntPtr.Zero;
            }
        }
    }
}
