/*
 * Reads a native system-log file through ptlibx64.dll exports. SysLog opens a log handle, builds a
 * map from type codes to their text, then lets callers walk events by handle and decodes each raw
 * record into a SysLogEvent. Callers call Open first, get a starting handle from
 * GetFirstEventHandle, then call GetNextEvent until it returns false. The log handle, the record
 * buffer and a running sequence counter are instance state shared by these calls. SysLogEvent
 * picks an icon for each type code, and DisplayUtil stores display choices in an RDB channel and
 * in INI settings and names the schedule channel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Console.Shared
{
    public class SysLog
    {
        private const string PTLIB_DLL_NAME = "ptlibx64.dll";

        /// <summary>
        /// IntPtr.Zero means no log is open. Open, Close and GetFirstEventHandle all test against
        /// it.
        /// </summary>
        private IntPtr hLog = IntPtr.Zero;

        /// <summary>
        /// Filled by Open from the log's own type table, and read by GetTypeText.
        /// </summary>
        public Dictionary<short, string> mapTypeText = new Dictionary<short, string>();
        /// <summary>
        /// Record buffer reused by every GetNextEvent call. It is allocated on first use and
        /// dropped by Close.
        /// </summary>
        private byte[] Data;
        /// <summary>
        /// Number given to the next decoded event. Open resets it to 0, so the numbering counts
        /// events read since the last Open.
        /// </summary>
        private int Sequence = 0;

        public SL_INFO Info;

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "SysLogOpenExisting", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr SysLogOpenExisting(string FilePath);

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "SysLogClose", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SysLogClose(IntPtr hLog, [MarshalAs(UnmanagedType.Bool)] bool New);

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "SysLogGetFirstEventHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr SysLogGetFirstEventHandle(IntPtr hLog, Int32 Section);

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "SysLogGetNextEvent", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SysLogGetNextEvent(IntPtr hLog, ref IntPtr hEvent, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1)] byte[] buf);

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "SysLogGetInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SysLogGetInfo(IntPtr hLog, ref SL_INFO Info);

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "SysLogGetFirstTypeHandle", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr SysLogGetFirstTypeHandle(IntPtr hLog);

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "SysLogExport", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool SysLogExport(string SysLogFile, string StartTime, string Endtime, string OutputFile, string StatusChan, 
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder strErr);

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "SysLogGetNextType", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SysLogGetNextType(IntPtr hLog, ref IntPtr hType, ref Int16 Type, [MarshalAs(UnmanagedType.LPStr)] StringBuilder TypeString);

        /// <summary>
        /// The finalizer releases the native handle if the caller never called Close.
        /// </summary>
        ~SysLog()
        {
            Close();
        }

        public bool Open(string FilePath)
        {
            // Closing first lets one instance reopen another file without leaking the previous
            // handle.
            Close();
            hLog = SysLogOpenExisting(FilePath);
            if (IntPtr.Zero == hLog) return false;

            StringBuilder sb = new StringBuilder(256);
            Int16 type = 0;
            mapTypeText.Clear();
            // SysLogGetNextType advances hType through its ref argument, and the loop ends when
            // the handle comes back as zero. A type code repeated in the table makes
            // Dictionary.Add throw.
            IntPtr hType = SysLogGetFirstTypeHandle(hLog);
            while (IntPtr.Zero != hType)
            {
                SysLogGetNextType(hLog, ref hType, ref type, sb);
                mapTypeText.Add(type, sb.ToString());
            }

            Sequence = 0;

            // The handle stays open even if GetInfo fails, so a false return can still leave hLog
            // set.
            return GetInfo();
        }

        public void Close()
        {
            if (IntPtr.Zero != hLog)
            {
                SysLogClose(hLog, false);
                hLog = IntPtr.Zero;
                // Dropping the buffer frees its 32 KB. The next GetNextEvent allocates a fresh
                // one.
                this.Data = null;
            }
        }

        public IntPtr GetFirstEventHandle(int Section)
        {
            if (IntPtr.Zero == hLog) return IntPtr.Zero;
            return SysLogGetFirstEventHandle(hLog, Section);
        }

        /// <summary>
        /// The caller owns Events: it starts from GetFirstEventHandle, and the native call moves it
        /// forward through the ref argument. A zero result from the native call ends the walk, and
        /// e is left untouched.
        /// </summary>
        public bool GetNextEvent(ref IntPtr Events, ref SysLogEvent e)
        {
            if (Data == null)
            {
                Data = new byte[32768];
            }

            if (SysLogGetNextEvent(hLog, ref Events, Data) == 0) return false;

            // The record layout read here is: bytes 0-1 total size, bytes 2-3 type code, bytes 4-7
            // and 8-11 two time fields, and text from byte 12.
            ushort cbSize = BitConverter.ToUInt16(Data, 0);
            // The counter is read before the increment at the end, so the first event after Open
            // gets Sequence 0.
            e.Sequence = Sequence;
            e.Type = BitConverter.ToInt16(Data, 2);
            e.TypeText = GetTypeText(e.Type);

            UInt32 UTCtime = BitConverter.ToUInt32(Data, 4);
            UInt32 UTCmillisec = BitConverter.ToUInt32(Data, 8);
            System.DateTime timestamp = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            // Bytes 4-7 are counted as seconds from the Unix epoch in UTC, and the result is
            // converted to local time below.
            timestamp = timestamp.AddSeconds(UTCtime);
            // The value at offset 8 is divided by 1000 with integer division before being added as
            // milliseconds. For example, 250000 adds 250 ms, and 999 adds nothing.
            timestamp = timestamp.AddMilliseconds(UTCmillisec/1000);
            e.Time = timestamp.ToLocalTime();

            // The text length is cbSize minus the 12-byte header and one trailing byte. For
            // example, cbSize 20 copies 7 bytes from offset 12. This assumes each record is at
            // least 13 bytes long.
            byte[] TextBytes = new byte[cbSize - 12 - 1];
            System.Buffer.BlockCopy(Data, 12, TextBytes, 0, cbSize - 12 - 1);
            // Encoding.Default decodes the text with the platform's default encoding, so the
            // result depends on the machine's settings.
            e.Text = System.Text.Encoding.Default.GetString(TextBytes);

            this.Sequence++;
            return true;
        }

        public bool GetInfo()
        {
            // The native call receives the struct size in cbSize, set here to the marshalled size
            // of SL_INFO.
            Info.cbSize = (UInt16)Marshal.SizeOf(Info);
            return SysLogGetInfo(hLog, ref Info) != 0;
        }

        public string GetTypeText(Int16 Type)
        {
            string s;
            if (mapTypeText.TryGetValue(Type, out s)) return s;
            // Codes missing from the type table get the fixed text "Unknown" rather than null.
            return "Unknown";
        }

        /// <summary>
        /// strMsg is always overwritten with the native error buffer, even when the export
        /// succeeds. The buffer holds up to 1024 ANSI characters.
        /// </summary>
        public static bool SysLogExportToCSV(string SysLogFile, string StartTime, string EndTime, string OutputFile, string StatusChan, ref string strMsg)
        {
            StringBuilder strErr = new StringBuilder(1024);
            bool ret = SysLogExport(SysLogFile, StartTime, EndTime, OutputFile, StatusChan, strErr);
            strMsg = strErr.ToString();
            return ret;
        }
    }

    public class SysLogEvent
    {
        public int Sequence { get; set; }
        public Int16 Type { get; set; }
        /// <summary>
        /// The image is looked up again on every read and always uses the plain variant, because
        /// NONE falls to each inner default branch.
        /// </summary>
        public System.Drawing.Image TypeImage { get => SysLogEvent.GetTypeImage(this.Type, MSG_ICON_CHECK_TYPE.NONE); }
        public string TypeText { get; set; }

        public System.DateTime Time { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Codes -1 to -7 each map to their own image set. Any other code, including zero and
        /// positive values, gets the malformed set. Within a set, UNCHECKED and CHECKED pick those
        /// variants, and every other icon type returns the plain image.
        /// </summary>
        public static System.Drawing.Image GetTypeImage(Int16 Type, MSG_ICON_CHECK_TYPE icontype)
        {
            switch (Type)
            {
                case -1:
                    switch(icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED: 
                            return Resources.msg_error_unchecked;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            return Resources.msg_error_checked;
                        default:
                            return Resources.msg_error;
                    }
                case -2:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            return Resources.msg_limits_unchecked;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            return Resources.msg_limits_checked;
                        default:
                            return Resources.msg_limits;
                    }
                case -3:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            return Resources.syslog_img_log_unchecked;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            return Resources.syslog_img_log_checked;
                        default:
                            return Resources.syslog_img_log;
                    }
                case -4:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            return Resources.syslog_img_comment_unchecked;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            return Resources.syslog_img_comment_checked;
                        default:
                            return Resources.syslog_img_comment;
                    }
                case -5:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            return Resources.syslog_img_security_unchecked;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            return Resources.syslog_img_security_checked;
                        default:
                            return Resources.syslog_img_security;
                    }
                case -6:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            return Resources.msg_mail_unchecked;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            return Resources.msg_mail_checked;
                        default:
                            return Resources.msg_mail;
                    }
                case -7:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            return Resources.msg_check_unchecked;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            return Resources.msg_check_checked;
                        default:
                            return Resources.msg_check;
                    }
                default:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            return Resources.msg_malformed_unchecked;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            return Resources.msg_malformed_checked;
                        default:
                            return Resources.msg_malformed;
                    }
            }
        }
    }

    public static class DisplayUtil
    {
        public static void SetVoSysDisplayLabelType(float fType)
        {
            // The channel is written under "EU" when INI.IsSolutionCAS() is true, and under
            // "Pending EU" otherwise.
            RDB.RDBGetHandleWrite("voSysDisplayLabelType", INI.IsSolutionCAS() ? "EU" : "Pending EU", fType);
            string szType;
            // The ranges round fType to the nearest whole number: 1 gives Alias, 2 Customer Name
            // and 3 Module Name. Anything else, such as 0, 4 or 0.4, gives Channel Name.
            if (fType >= 0.5F && fType < 1.5F)
                szType = "Alias";
            else if (fType >= 1.5 && fType < 2.5)
                szType = "Customer Name";
            else if (fType >= 2.5 && fType < 3.5)
                szType = "Module Name";
            else
                szType = "Channel Name";
            INI.Write(null, "CurrentChannelNameDisplay", szType, null);
        }

        public static void SetVoSysDisplayUnits(float fType)
        {
            RDB.RDBGetHandleWrite("voSysDisplayUnitsType", INI.IsSolutionCAS() ? "EU" : "Pending EU", fType);
            string szType;
            // The ranges round to the nearest whole number: 0 gives SI and 1 Metric. Values from
            // 2.5 up to but not including 3.5 give Original. All others, including 2.0 and
            // negative values below -0.5, give USUK.
            if (fType >= -0.5F && fType < 0.5F)
                szType = "SI Units";
            else if (fType >= 0.5 && fType < 1.5F)
                szType = "Metric Units";
            else if (fType >= 2.5 && fType < 3.5F)
                szType = "Original Units";
            else
                szType = "USUK Units";
            INI.Write(null, "CurrentChannelUnitsDisplay", szType, null);
        }
        public static string GetActiveScheduleNameChannel(int iCircuitIdx)
        {
            string szFliteChannelName = "";

            // The INI setting is used when the solution is not WinBC, or when the index is -1 even
            // on WinBC. Otherwise the name is built from the index, so circuit 3 gives
            // "vsTestName[3]".
            if ((!INI.IsSolutionWinBC() || (iCircuitIdx == -1)))
            {
                szFliteChannelName = INI.Read("ScheduleChannelName", "vsSysSchName", "");

                // if it is not set, then use the default name
                if (szFliteChannelName == "")
                    szFliteChannelName = "vsSysSchName";
            }
            else
                szFliteChannelName = String.Format("vsTestName[{0}]", iCircuitIdx);

            return szFliteChannelName;
        }
    }
}
