/*
 * Mirrors a native log header field for field in sequential ANSI layout, so reordering, retyping
 * or resizing any field breaks the marshalling.
 */
using System.Runtime.InteropServices;

namespace Console.Shared
{
    /// <summary>Header of a system log, filled by ptlibx64!SysLogGetInfo.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SL_INFO
    {
        public ushort cbSize;
        public ushort nTypes;
        public int nEvents;
        public int nSections;
        public uint FirstTime;
        public uint LastTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string FilePath;
    }
}
