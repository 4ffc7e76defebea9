/*
 * Declares bindings into one native DLL, all with the Cdecl calling convention, for devices, unit
 * conversion, login and user accounts, data logs, time stamps, crash dumps, support-file search
 * and a driver database. Most native functions that return text write into a StringBuilder
 * supplied with its capacity as the length. Several private imports are wrapped by public static
 * methods that size that buffer, and some of them call again once when the native side returns a
 * positive length. Unit lookups are kept in static caches that are filled on first request and
 * last for the process. Handle-based APIs return an IntPtr from a create, load or open call; later
 * calls take that handle, and each create, load or open call has a matching delete, destroy,
 * unload or close call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Console.Shared
{
    public class ConsoleNativeUtil
    {
        /// <summary>
        /// Every DllImport in the class names this constant, so all bindings resolve against the
        /// same native module, which is loaded on the first call to any of them.
        /// </summary>
        public const string NATIVE_DLL_NAME = "AutomationPanel.Nativex64.dll";

        #region Misc Imports
        #region DataLog related Imports
        /// <summary>
        /// Named integer result codes with zero as the success value. Nothing in this class
        /// compares against them, so callers check the int results of the DataLog imports
        /// themselves.
        /// </summary>
        public const int DATALOG_ERR_OK = 0;
        public const int DATALOG_ERR_DATA_CHANGED = -6;
        #endregion 
        #endregion 

        #region Imports
        #region Misc Imports
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetNumDevices();
        /// <summary>
        /// The caller sizes sb and passes that size as BufSize. The device name comes back in sb
        /// and the numeric ID through iID by reference.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetDeviceInfo(int iDevice, ref int iID,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder sb, int BufSize);
        /// <summary>
        /// Takes two separate text buffers, each with its own length, and returns the enabled state
        /// through Enabled by reference.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetDeviceStartupInfo(string DeviceName, ref int Enabled,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbLoadFileName, int LoadFileBufSize,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbDrvFileName, int DrvFileBufSize);
        /// <summary>
        /// The target unit label comes back in the StringBuilder, and the two numeric factors are
        /// written into m and b by reference. The bool result reports whether the lookup succeeded.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetUnitConvertInfo(string sUnitsFrom, int iUnitSystemTo,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder sbUnitsLabelTo, int BufSize, ref double m, ref double b);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetConversionFactor(string SrcUnits, string DestUnits, ref double m, ref double b);

        /// <summary>
        /// The private extern and the one-argument wrapper below share a name and differ only by
        /// their parameters, so overload resolution picks the native call whenever a buffer is
        /// passed.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int FillUnitString(string sUnits,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbList, int ListLen);
        /// <summary>
        /// Two-pass buffer pattern: the first call uses 64 chars, and a positive return is taken as
        /// the capacity to grow to before a single repeat call. For example, a return of 300 sets
        /// Capacity to 300 and calls again. The second call's result is not checked. A zero or
        /// negative first result returns whatever text the first call left in sb.
        /// </summary>
        private static string FillUnitString(string sUnits)
        {
            StringBuilder sb = new StringBuilder(64);
            var l = FillUnitString(sUnits, sb, sb.Capacity);
            // Setting StringBuilder.Capacity below the current Length throws
            // ArgumentOutOfRangeException, so the length the native side reports must be at least
            // the length of the text it already wrote.
            if (l > 0) { sb.Capacity = l; FillUnitString(sUnits, sb, sb.Capacity); }
            return sb.ToString();
        }

        /// <summary>
        /// EntryPoint maps the private C# name with a leading underscore to the exported name,
        /// which leaves the plain name free for the caching public wrapper.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "GetAllUnitTypes")]
        private static extern int _GetAllUnitTypes([MarshalAs(UnmanagedType.LPStr)] StringBuilder sbList, int Length);
        /// <summary>
        /// Null until the first call to GetAllUnitTypes, and after that the same array is returned
        /// to every caller. Changing an element of the returned array therefore changes the cached
        /// list.
        /// </summary>
        private static string[] _AllUnitTypes = null;
        public static string[] GetAllUnitTypes()
        {
            if (_AllUnitTypes == null)
            {
                // Same grow-and-repeat pattern as FillUnitString, starting from 256 chars. The
                // result of the repeat call is not checked.
                StringBuilder sb = new StringBuilder(256);
                var l = _GetAllUnitTypes(sb, sb.Capacity);
                if (l > 0) { sb.Capacity = l; _GetAllUnitTypes(sb, sb.Capacity); }
                // The native list is newline-separated. An empty result still splits into a
                // one-element array holding an empty string, and that value is cached as it is.
                var list = sb.ToString().Split(new char[] { '\n' }).ToList();
                // List.Sort with no comparer uses the default string comparer, which is
                // culture-sensitive, so the order follows the current culture at the time of the
                // first call.
                list.Sort();
                _AllUnitTypes = list.ToArray();
            }
            return _AllUnitTypes;
        }

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "GetUnitType")]
        private static extern int _GetUnitType([MarshalAs(UnmanagedType.LPStr)] String Unit,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbUnitType, int Length);
        /// <summary>
        /// Maps a unit to its unit type. InvariantCultureIgnoreCase makes keys such as "PSI" and
        /// "psi" share one entry.
        /// </summary>
        private static Dictionary<string, string> _UnitTypes = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Returns the cached type if there is one, otherwise asks the native side and caches the
        /// answer, including a null answer. A null Unit makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public static string GetUnitType(string Unit)
        {
            string val;
            if(!_UnitTypes.TryGetValue(Unit, out val))
            {
                StringBuilder sb = new StringBuilder(64);
                var l = _GetUnitType(Unit, sb, sb.Capacity);
                // A negative first result leaves val null. A zero first result takes the text at
                // once. A positive result grows the buffer and repeats the call, and val is set
                // only if that repeat returns zero, so a failed repeat also yields null.
                if (l >= 0) { if (l > 0) { sb.Capacity = l; l = _GetUnitType(Unit, sb, sb.Capacity); } if (l == 0) { val = sb.ToString(); } }
                // Add runs only after TryGetValue missed, so the key is new at this point. A
                // failed lookup is cached as null and is not retried for that unit later.
                _UnitTypes.Add(Unit, val);
            }
            return val;
        }

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "GetDefaultUnit")]
        private static extern int _GetDefaultUnit([MarshalAs(UnmanagedType.LPStr)] String UnitType,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder sb, int Length);
        /// <summary>
        /// Not cached: each call crosses into native code with a fresh 256-char buffer.
        /// </summary>
        public static string GetDefaultUnit(string UnitType)
        {
            StringBuilder sb = new StringBuilder(256);
            var l = _GetDefaultUnit(UnitType, sb, sb.Capacity);
            // The repeat call's result is not checked. A negative first result still returns
            // whatever sb holds, so callers test the returned string rather than a status.
            if (l >= 0) { if (l > 0) { sb.Capacity = l; _GetDefaultUnit(UnitType, sb, sb.Capacity); } }
            return sb.ToString();
        }

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "GetDelimitedUserUnits")]
        private static extern int _GetDelimitedUserUnits([MarshalAs(UnmanagedType.LPStr)] StringBuilder sb, int Length, string delimiter);
        /// <summary>
        /// The delimiter passed to the native side is "\n", and the same character is used to split
        /// the result.
        /// </summary>
        public static string[] GetUserUnitsArray()
        {
            var list = new string[] { };
            StringBuilder sb = new StringBuilder(2048);
            var len = _GetDelimitedUserUnits(sb, sb.Capacity, "\n");
            // len is overwritten by the repeat call, so a repeat that does not return zero makes
            // the method return the empty array.
            if (len >= 0) { if (len > 0) { sb.Capacity = len; len = _GetDelimitedUserUnits(sb, sb.Capacity, "\n"); } }
            // The text is split only when the final status is zero; otherwise the empty array from
            // the first line is returned.
            if (len == 0) { list = sb.ToString().Split(new char[] { '\n' }); }
            return list;
        }

        /// <summary>
        /// Caches the sorted unit list for each unit type, matching keys case-insensitively in the
        /// same way as _UnitTypes.
        /// </summary>
        private static Dictionary<string, string[]> _UnitsByType = new Dictionary<string, string[]>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Builds a type's unit list in two native steps: GetDefaultUnit finds the type's default
        /// unit, and FillUnitString is then called with that unit, not with the type name. The
        /// result, including an empty array, is cached per type.
        /// </summary>
        public static string[] GetUnits(string UnitType)
        {
            string[] val;
            if (!_UnitsByType.TryGetValue(UnitType, out val))
            {
                var Default = GetDefaultUnit(UnitType);
                // When the default unit comes back null or empty, no unit string is requested and
                // an empty array is cached, so a type with no default unit is never queried again.
                if (!string.IsNullOrEmpty(Default))
                {
                    // Sorting uses the culture-sensitive default comparer, as in GetAllUnitTypes.
                    var list = FillUnitString(Default).Split(new char[] { '\n' }).ToList();
                    list.Sort();
                    val = list.ToArray();
                }
                else
                {
                    val = new string[0];
                }
                _UnitsByType.Add(UnitType, val);
            }
            return val;
        }

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CheckMenuSecurity(string sMenuItem);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CheckApplicationSecurity(string sFileName);

        /// <summary>
        /// The int result is returned as the native side reports it. bCheckPassword is passed
        /// through unchanged.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LogIn(string UserName, string PassWord, bool bCheckPassword);
        /// <summary>
        /// No buffer length is passed, so the caller's StringBuilder must already have enough
        /// capacity for the name the native side writes.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetLogInStatus([MarshalAs(UnmanagedType.LPStr)] StringBuilder userName);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Logout();

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ciVerifyUser();
        /// <summary>
        /// As with GetLogInStatus, GroupName is passed without a length, so the caller must size it
        /// before the call.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)] 
        public static extern bool ciGetUserGroupName(string UserName, [MarshalAs(UnmanagedType.LPStr)] StringBuilder GroupName);

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint="GetUsers")]
        private static extern int _GetUsers([MarshalAs(UnmanagedType.LPStr)] StringBuilder Users, int UsersLen);
        /// <summary>
        /// Builds a new list on every call, with no caching. User names come back tab-separated,
        /// unlike the newline-separated unit lists.
        /// </summary>
        public static List<string> GetUsers()
        {
            var list = new List<string>();
            StringBuilder Users = new StringBuilder(1024);
            var l = _GetUsers(Users, Users.Capacity);
            // Same grow-and-repeat pattern as the other wrappers, starting from 1024 chars. l is
            // reassigned so the check below sees the repeat call's status.
            if (l > 0) { Users.Capacity = l; l = _GetUsers(Users, Users.Capacity); }
            if (l == 0)
            {
                var s = Users.ToString();
                // The empty-string guard keeps an empty native result from turning into a list
                // with one empty name.
                if (!string.IsNullOrEmpty(s)) { list.AddRange(s.Split(new char[] { '\t' })); }
            }
            return list;
        }

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CanChangeLogIn();
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool VerifyUserPassword(string UserName, string OldPassword);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ChangePassword(string UserName, string OldPassword, string NewPassword);
        /// <summary>
        /// The message buffer and its length are supplied together, and the bool result tells
        /// whether the password was accepted.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsValidPassword(string Password,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder Message, int MessageLen);

        #region DataLog Imports
        /// <summary>
        /// The returned handle is what LogWrite and LogSetMode take, and LogDestroy is its matching
        /// release call. These imports are internal, so only this assembly can call them.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr LogCreate(string sLogTitle);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void LogDestroy(IntPtr pHandle);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void LogWrite(IntPtr pHandle, string sMessage, int iMode, int iType);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void LogSetMode(IntPtr pHandle, int iMode);

        /// <summary>
        /// Unlike most imports here, which use LPStr, both strings are marshalled as LPWStr
        /// (UTF-16), so iMaxTextOutLen counts UTF-16 chars.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TranslateString(
            [MarshalAs(UnmanagedType.LPWStr)] String sText,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder sbTextOut, int iMaxTextOutLen);

        /// <summary>
        /// The returned IntPtr is the handle taken by every other DataLog_* import. DataLog_Unload
        /// is its matching call. The optional parameters let callers pass only FilePath.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr DataLog_Load(
            [MarshalAs(UnmanagedType.LPStr)] String FilePath, bool bSkipData = false,
            [MarshalAs(UnmanagedType.LPStr)] String ColumnHeaderFields = "",
            [MarshalAs(UnmanagedType.LPStr)] String InvalidColumn = "");
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DataLog_IsRowInvalid(IntPtr hDataLog, int iRow);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int DataLog_GetColumn(IntPtr hDataLog, int iCol,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbBuf, int iBufLen);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int DataLog_GetDataSetRow(IntPtr hDataLog, int iRow);
        /// <summary>
        /// The two counts come back through iRow and iCol by reference, and the int result is a
        /// status.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int DataLog_GetInfo(IntPtr hDataLog, ref int iRow, ref int iCol);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int DataLog_GetValue(IntPtr hDataLog, int iRow, int iCol,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbBuf, int iBufLen);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DataLog_Unload(IntPtr hDataLog);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int DataLog_ReadNewRows(IntPtr hDataLog);

        /// <summary>
        /// Sequential layout gives two consecutive 8-byte doubles, 16 bytes in all, for passing to
        /// or from native code.
        /// </summary>
        [ StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
        public struct CChannelValue {
            public double dTime;
            public double dValue;
        }

        /// <summary>
        /// Two separate output buffers, each with its own length, receive a header entry's name and
        /// value for the given index.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME , CallingConvention = CallingConvention.Cdecl)]
        public static extern int DataLog_GetHeader(IntPtr hDataLog, int iIndex,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbName, int iNameLen,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbValue, int iValueLen);
        [DllImport(NATIVE_DLL_NAME , CallingConvention = CallingConvention.Cdecl)]
        public static extern int DataLog_SetFilter(IntPtr hDataLog, string Filter);

        [DllImport(NATIVE_DLL_NAME , CallingConvention = CallingConvention.Cdecl)]
        public static extern int DataLog_ColumnOpen(IntPtr hDataLog, int iCol);
        /// <summary>
        /// Takes no column index, so the column it reads comes from state held behind the handle,
        /// which DataLog_ColumnOpen sets. nSkipRows is passed through to the native reader.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME , CallingConvention = CallingConvention.Cdecl)]
        public static extern int DataLog_ColumnReadNextValue(IntPtr hDataLog,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbBuf, int iBufLen, int nSkipRows);
        [DllImport(NATIVE_DLL_NAME , CallingConvention = CallingConvention.Cdecl)]
        public static extern int DataLog_ColumnRowGetValue(IntPtr hDataLog, int iCol,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbBuf, int iBufLen);
        [DllImport(NATIVE_DLL_NAME , CallingConvention = CallingConvention.Cdecl)]
        public static extern int DataLog_ColumnClose(IntPtr hDataLog);
        /// <summary>
        /// Parses sTime into a seconds part and a microseconds part, returned by reference, with a
        /// bool reporting whether parsing succeeded.
        /// </summary>
        [DllImport( NATIVE_DLL_NAME , CallingConvention = CallingConvention.Cdecl )]
        public static extern bool DataLog_TimeStampFromString( string sTime, ref uint secs, ref uint usecs );
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DataLog_Cancel(IntPtr hDataLog);
        #endregion

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "TimeStamp_FormatTime")]
        private static extern void TimeStamp_FormatTime(
            uint dwFlags,
            uint dwSecs, uint dwUSecs, [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbBuf, int size);
        /// <summary>
        /// Makes one native call into a fixed 64-char buffer with no repeat step, so the result is
        /// whatever the native side writes within that capacity.
        /// </summary>
        public static string TimeStamp_FormatTime(uint dwFlags, uint dwSecs, uint dwUSecs)
        {
            StringBuilder sb = new StringBuilder(64);
            TimeStamp_FormatTime(dwFlags, dwSecs, dwUSecs, sb, sb.Capacity);
            return sb.ToString();
        }

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "TimeStamp_SecsUSecsToSystemTime")]
        private static extern void TimeStamp_SecsUSecsToSystemTime(
            uint dwSecs, uint dwUSecs, [MarshalAs(UnmanagedType.LPStr)] StringBuilder sbBuf, int size);
        /// <summary>
        /// Same single-call pattern as TimeStamp_FormatTime, with a 256-char buffer.
        /// </summary>
        public static string TimeStamp_SecsUSecsToSystemTime(uint dwSecs, uint dwUSecs)
        {
            StringBuilder sb = new StringBuilder(256);
            TimeStamp_SecsUSecsToSystemTime(dwSecs, dwUSecs, sb, sb.Capacity);
            return sb.ToString();
        }

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetCirTemplateChannelAlias(string sChanName,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder sAlias);

        /// <summary>
        /// As with the other length-free imports, the caller must size sFolderName before the call.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetLabCentralRemoteFolderName(string sFolderType,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder sFolderName);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetLabCentralFiles(string sFolderName,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder xml, int len);
        /// <summary>
        /// Optional arguments default to an empty Version and null credentials. A null string is
        /// marshalled as a null pointer, not an empty string.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DownlaodLabCentralFile(string strLabCentralFile, string strLocalFile, string Version = "",  string UserName = null,  string Password = null);

        /// <summary>
        /// Marshalled as UTF-16 (LPWStr), so iLen counts wide chars.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetEdgeUserDataFolder([MarshalAs(UnmanagedType.LPWStr)]StringBuilder sb, int iLen);

        /// <summary>
        /// Values match the Windows dbghelp MINIDUMP_TYPE flags. They are bit flags combined with
        /// bitwise OR; for example, MiniDumpWithDataSegs | MiniDumpWithHandleData is 0x5. The type
        /// is passed to native code as an int through MiniDumper2_Init.
        /// </summary>
        public enum MINIDUMP_TYPE
        {
            /// <summary>Include just the information necessary to capture stack traces for all existing threads in a process.</summary>
            MiniDumpNormal = 0x00000000,
            /// <summary>Include the data sections from all loaded modules. This results in the inclusion of global variables, which can make the minidump file significantly larger. For per-module control, use ModuleWriteDataSeg.</summary>
            MiniDumpWithDataSegs = 0x00000001,
            /// <summary>Include all accessible memory in the process. The raw memory data is included at the end, in the MemoryListStream. You can exclude memory regions on a per-region basis by using the ExcludeMemoryCallback event of the MINIDUMP_CALLBACK_INFORMATION callback.</summary>
            MiniDumpWithFullMemory = 0x00000002,
            /// <summary>Include high-level information about the operating system handles that are active when the minidump is made.</summary>
            MiniDumpWithHandleData = 0x00000004,
            /// <summary>Stack and backing store memory written to the minidump file should be filtered to remove all but the pointer values necessary to reconstruct a stack trace. Typically used to transmit minidump files over an insecure network. The D3dbgHelp dynamic-link library (DLL) determines the portions of the memory to keep for each thread.</summary>
            MiniDumpFilterMemory = 0x00000008,
            /// <summary>Scan the virtual address space of the process for pointers to heap blocks stored in the minidump file. If a pointer to a heap block is found, the corresponding heap block is also saved in the dump file. Note that this feature can cause the heaps for the process, such as the COM and OLE task memory heaps, to be inconsistent in the minidump file.</summary>
            MiniDumpScanMemory = 0x00000010,
            /// <summary>Save all the information about all the modules loaded in the process, including the time stamps and sizes, in the minidump file. The VS_VERSION_INFO structure belonging to the module will be saved as well.</summary>
            MiniDumpWithUnloadedModules = 0x00000020,
            /// <summary>Save additional indirectly referenced memory in the process, as described in the general comments. The indirect memory is included at the end, in the MemoryListStream. You can exclude memory regions on a per-region basis by using the ExcludeMemoryCallback event of the MINIDUMP_CALLBACK_INFORMATION callback.</summary>
            MiniDumpWithIndirectlyReferencedMemory = 0x00000040,
            /// <summary>Apply a filter to image file names in the module list. Specifically, everything but the file name and extension is stripped from all file paths in the module list.</summary>
            MiniDumpFilterModulePaths = 0x00000080,
            /// <summary>Include complete per-process and per-thread information from the operating system.</summary>
            MiniDumpWithProcessThreadData = 0x00000100,
            /// <summary>Scan the virtual address space for PAGE_READWRITE memory to be included.</summary>
            MiniDumpWithPrivateReadWriteMemory = 0x00000200,
            /// <summary>Reduce the data that is dumped by eliminating memory regions that are not essential to meet criteria specified for the dump.</summary>
            MiniDumpWithoutOptionalData = 0x00000400,
            /// <summary>Include memory region information. For more information, see MINIDUMP_MEMORY_INFO_LIST.</summary>
            MiniDumpWithFullMemoryInfo = 0x00000800,
            /// <summary>Include thread state information. For more information, see MINIDUMP_THREAD_INFO_LIST.</summary>
            MiniDumpWithThreadInfo = 0x00001000,
            /// <summary>Include all code and code-related sections from loaded modules to capture executable content.</summary>
            MiniDumpWithCodeSegs = 0x00002000,
            /// <summary>Turns off secondary auxiliary-supported memory gathering.</summary>
            MiniDumpWithoutAuxiliaryState = 0x00004000,
            /// <summary>Requests that auxiliary data providers include their state in the dump image; the state data that is included is provider dependent. This option can result in a large dump image.</summary>
            MiniDumpWithFullAuxiliaryState = 0x00008000,
            /// <summary>Scans the virtual address space for PAGE_READWRITE memory to be included, not using PAGE_WRITECOPY memory.</summary>
            MiniDumpWithPrivateWriteCopyMemory = 0x00010000,

            MiniDumpIgnoreInaccessibleMemory = 0x00020000,

            MiniDumpWithTokenInformation = 0x00040000,

            MiniDumpWithModuleHeaders = 0x00080000,

            /// <summary>Triages the dump file after its created. Implies sanitization.</summary>
            MiniDumpFilterTriage = 0x00100000,

            MiniDumpWithAvxXStateContext = 0x00200000,

            MiniDumpWithIptTrace = 0x00400000,

            /// <summary>
            /// 0x007fffff sets bits 0 to 22, which is the OR of every flag above from 0x1 through
            /// 0x400000.
            /// </summary>
            MiniDumpValidTypeFlags = 0x007fffff
        }

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool RegisterOCXs();

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "FixEOSName")]
        public static extern bool FixupEOSName(string FilePath, string Name, 
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder NewName, int iNewNameLen);

        /// <summary>
        /// Signature of a managed callback that native code calls with text and a buffer of iMaxLen
        /// chars. A delegate passed to native code must stay referenced for as long as the native
        /// side may call it, or the garbage collector can reclaim it.
        /// </summary>
        public delegate int GetProcedureLinesCallback(
            [MarshalAs(UnmanagedType.LPStr)]string szText,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder sb, int iMaxLen);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "ValidateStartProcedure")]
        private static extern int _ValidateStartProcedure(GetProcedureLinesCallback gpl, string Text, 
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder sb, int iMaxLen);
        /// <summary>
        /// Passes sb.Capacity as the buffer length, so callers size the StringBuilder before the
        /// call. The native int result is returned unchanged.
        /// </summary>
        public static int ValidateStartProcedure(GetProcedureLinesCallback gpl, string Text, 
            StringBuilder sb)
        {
            return _ValidateStartProcedure(gpl, Text, sb, sb.Capacity);
        }

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CopyFolder(string Src, string Dest);

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "MiniDumper2_Init")]
        private static extern bool MiniDumper2_Init(string sApp, bool bSupportsRestart, int iDumpType);
        /// <summary>
        /// The public overload takes the enum and converts it to int for the private import.
        /// Combined flags pass through as their OR'd value.
        /// </summary>
        public static bool MiniDumper2_Init(string sApp, bool bSupportsRestart = false,
            MINIDUMP_TYPE DumpType = MINIDUMP_TYPE.MiniDumpNormal)
        {
            // Convert.ToInt32 on the enum yields its underlying value; for example,
            // MiniDumpWithFullMemory becomes 2.
            return MiniDumper2_Init(sApp, bSupportsRestart, Convert.ToInt32(DumpType));
        }

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "ResolveArtPath")]
        public static extern int _ResolveArtPath(string Path,
            [MarshalAs(UnmanagedType.LPStr)]StringBuilder sb, int iMaxLen);

        /// <summary>
        /// The returned handle is used with GetCount and GetAt, and FindSupportFiles_Close is its
        /// matching call.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "FindSupportFiles_Open")]
        public static extern IntPtr FindSupportFiles_Open([MarshalAs(UnmanagedType.LPStr)] string SubDir,
            [MarshalAs(UnmanagedType.LPStr)] string Pattern, uint Flags);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "FindSupportFiles_GetCount")]
        public static extern int FindSupportFiles_GetCount(IntPtr h);
        /// <summary>
        /// Returns a raw pointer to native text rather than a marshalled string, so the caller
        /// converts it to a managed string itself.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "FindSupportFiles_GetAt")]
        public static extern IntPtr FindSupportFiles_GetAt(IntPtr h, int Index); /*LPCTSTR*/
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "FindSupportFiles_Close")]
        public static extern int FindSupportFiles_Close(IntPtr h);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "_FindSupportFile")]
        public static extern int _FindSupportFile([MarshalAs(UnmanagedType.LPStr)] string SubDir, 
            [MarshalAs(UnmanagedType.LPStr)] string FileName,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder sb, int Len);

        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "PIDget")]
        private static extern void _PIDget(string Name, string In, [MarshalAs(UnmanagedType.LPStr)]StringBuilder Out, int OutLen);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl, EntryPoint= "PIDset")]
        private static extern void _PIDset(string Name, string In, [MarshalAs(UnmanagedType.LPStr)]StringBuilder Out, int OutLen);
        /// <summary>
        /// PIDget and PIDset share one shape: a fixed 32-char output buffer, a single call with no
        /// status check, and the buffer text as the result.
        /// </summary>
        public static string PIDget(string Name, string In)
        {
            StringBuilder sb = new StringBuilder(32);
            _PIDget(Name, In, sb, sb.Capacity);
            return sb.ToString();
        }
        public static string PIDset(string Name, string In)
        {
            StringBuilder sb = new StringBuilder(32);
            _PIDset(Name, In, sb, sb.Capacity);
            return sb.ToString();
        }

        #region CDriver API Imports
        #region Dynamically Loadable Devices Imports
        /// <summary>
        /// The handle from DriverDB_Create is what the other DriverDB_* calls take, except
        /// DriverDB_ReadDeviceLines, and DriverDB_Delete is its matching call.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr DriverDB_Create();
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DriverDB_Delete(IntPtr Handle);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DriverDB_Load(IntPtr Handle);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]               
        public static extern int DriverDB_GetDriverDeviceIDs(IntPtr Handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder sb, int Len);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]               
        public static extern int DriverDB_ReadDeviceLines([MarshalAs(UnmanagedType.LPStr)] StringBuilder sb, int Len);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]               
        public static extern int DriverDB_ShowAdvanced(IntPtr Handle, [MarshalAs(UnmanagedType.LPStr)] string Name);
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]                 
        public static extern int DriverDB_UpdateDBFile(IntPtr Handle, [MarshalAs(UnmanagedType.LPStr)] string Name);
        /// <summary>
        /// ParentWnd is passed as a raw window handle, and the string arguments are marshalled as
        /// ANSI.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]                 
        public static extern int DriverDB_DeleteHardware(IntPtr Handle, 
            [MarshalAs(UnmanagedType.LPStr)] string SupportDir, 
            [MarshalAs(UnmanagedType.LPStr)] string DrvName, IntPtr ParentWnd,
            [MarshalAs(UnmanagedType.LPStr)] string Title);
        /// <summary>
        /// NewDevice is passed through to the native side along with the support folder, driver
        /// name and module ID, and nothing is returned.
        /// </summary>
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]                 
        public static extern void DriverDB_AddUpdateDevice(IntPtr Handle, 
            [MarshalAs(UnmanagedType.LPStr)] string SupportDir, 
            [MarshalAs(UnmanagedType.LPStr)] string DrvName,
            [MarshalAs(UnmanagedType.LPStr)] string ModuleID, bool NewDevice);
        #endregion Dynamically Loadable Devices Optional Installation Imports
        #endregion CDriver API Imports

        #region Client Handling
        [DllImport(NATIVE_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsModulePath(string FolderPath);
        #endregion Client Handling
        #endregion
        #endregion Imports
    }
}
