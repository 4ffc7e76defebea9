/*
 * Declares bindings to functions exported by the native ptlibx64.dll and wraps two support-file
 * searches from ConsoleNativeUtil in managed helpers. Every import uses the Cdecl convention, and
 * text results come back through a StringBuilder that the native side fills up to a length the
 * caller passes. FindSupportFiles works on a native handle in the order open, count, get each
 * entry, close. FindSupportFile makes a second native call when the first result needs a larger
 * buffer.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System;

namespace Console.Shared
{
    public static class PTLIBUtil
    {
        private const string PTLIB_DLL_NAME = "ptlibx64.dll";
        /// <summary>
        /// ShowAboutDialog binds to the export named by this exact symbol string, so the entry
        /// point must match the DLL's export table character for character.
        /// </summary>
        private const string SHOW_ABOUT_DIALOG_PROC = "?ShowAboutDialog@@YAXPEAD0@Z";

#region Import

        /// <summary>
        /// The native function writes its result as an ANSI string (LPStr) into retValue, and
        /// maxlen should be the StringBuilder capacity so the write stays inside the buffer.
        /// </summary>
        [DllImport(PTLIB_DLL_NAME, EntryPoint = "MacroSubstituteRDB", CallingConvention = CallingConvention.Cdecl)]
        public static extern short MacroSubstituteRDB(string inValue, [MarshalAs(UnmanagedType.LPStr)]StringBuilder retValue, int maxlen);

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "MacroSubstituteFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern short MacroSubstituteFile(string inValue, [MarshalAs(UnmanagedType.LPStr)]StringBuilder retValue, int maxlen, [MarshalAs(UnmanagedType.LPStr)]string filepath);

        [DllImport(PTLIB_DLL_NAME, EntryPoint = SHOW_ABOUT_DIALOG_PROC, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ShowAboutDialog(string ExePath, string Name);

        /// <summary>
        /// Unlike most imports here, pszFile is marshalled as UTF-16 (LPWStr), and dwData is passed
        /// through as a raw pointer.
        /// </summary>
        [DllImport(PTLIB_DLL_NAME, EntryPoint = "HtmlHelpW", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HtmlHelpW(IntPtr hwndCaller, [MarshalAs(UnmanagedType.LPWStr)]string pszFile, uint uCommand, IntPtr dwData);

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "DynamicCalcRebuild", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DynamicCalcRebuild();

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "SelectSupport", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SelectSupport();

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "SelectSupportEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SelectSupportEx([MarshalAs(UnmanagedType.LPStr)]StringBuilder retValue, int maxlen, bool UpdateConfigIni);

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "SelectSupportEx2", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SelectSupportEx2([MarshalAs(UnmanagedType.LPStr)]StringBuilder retValue, int maxlen, bool UpdateConfigIni, bool bPatchModuleOnly);

        /// <summary>
        /// A bool return without a MarshalAs attribute is marshalled as a 4-byte Win32 BOOL, where
        /// any nonzero value reads as true.
        /// </summary>
        [DllImport(PTLIB_DLL_NAME, EntryPoint = "ValidateSolutionArg", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ValidateSolutionArg([MarshalAs(UnmanagedType.LPStr)]string SupportDir, [MarshalAs(UnmanagedType.LPStr)]string ErrorTitle);

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "SavePersistentChannels", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SavePersistentChannels();

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "GetNumberOfPIDs", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetNumberOfPIDs(int iFrequence, string strExclude);

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "IsStringErrorWarningMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsStringErrorWarningMessage(string strMsg);

        [DllImport(PTLIB_DLL_NAME, EntryPoint= "CopyRemoteSupportFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CopyRemoteSupportFile(string LocalFilePath);

        [DllImport(PTLIB_DLL_NAME, EntryPoint ="GetMaxBlackBoxChannels", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetMaxBlackBoxChannels();

        [DllImport(PTLIB_DLL_NAME, EntryPoint = "LogSecurityMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LogSecurityMessage(bool NotifySoftpanel, string Message);

#endregion

        public const string FSF_SUBDIR_TEST = "Test";

        /// <summary>
        /// Return a list of files in a subdir
        /// </summary>
        public static void FindSupportFiles(string SubDir, string Pattern, List<string> list, uint Flags)
        {
            // The calls on this handle run in a fixed order: open, get the count, read each entry,
            // then close.
            IntPtr hSupportFiles = ConsoleNativeUtil.FindSupportFiles_Open(SubDir, Pattern, Flags);
            int count = ConsoleNativeUtil.FindSupportFiles_GetCount(hSupportFiles);

            // Results are appended to the caller's list without clearing it. A count of zero adds
            // nothing, but the handle is still closed.
            for (int i = 0; i < count; i++)
            {
                IntPtr sFile = ConsoleNativeUtil.FindSupportFiles_GetAt(hSupportFiles, i);
                // PtrToStringAnsi copies each native string into a managed string, so the list
                // holds no native pointers once the handle is closed.
                list.Add(Marshal.PtrToStringAnsi(sFile));
            }

            ConsoleNativeUtil.FindSupportFiles_Close(hSupportFiles);
        }

        /// <summary>
        /// Finds support file (e.g. fss or fsl), and if not found returns empty string
        /// </summary>
        public static string FindSupportFile(string SubDir, string FileName)
        {
            StringBuilder sb = new StringBuilder(256);
            // The first call uses a 256-character buffer. Any nonzero return is used as a size:
            // capacity grows to len + 1 for the terminator and the lookup runs again. For example,
            // a return of 300 gives a capacity of 301. A zero return keeps the first buffer's
            // contents.
            int len = ConsoleNativeUtil._FindSupportFile(SubDir, FileName, sb, sb.Capacity);

            //Append more space if needed
            if (len != 0)
            {
                sb.EnsureCapacity(len + 1);
                ConsoleNativeUtil._FindSupportFile(SubDir, FileName, sb, sb.Capacity);
            }
            return sb.ToString();
        }
    }
}
