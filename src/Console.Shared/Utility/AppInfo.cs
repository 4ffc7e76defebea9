using System;

namespace Console.Shared
{
    /// <summary>Process-wide facts about the running program; Program sets them at the start.</summary>
    public static class AppInfo
    {
        /// <summary>True when the program runs as the layout editor (started with the design switch).</summary>
        public static bool DesignMode { get; set; }

        /// <summary>The program's name: mailslot sender and message box caption.</summary>
        public static string Name { get; set; } = "AutomationPanel";

        public static bool PerfLogEnabled { get; set; }
    }

    public static class Defaults
    {
        public static string SkinAP { get; } = "DevExpress Style";
    }

    public static class SysLimits
    {
        public const int MAX_PANELS_PER_LAYOUT = 200;
    }

    public static class iTestLimits
    {
        /// <summary>Element length of a virtual string channel.</summary>
        public const int MAX_VS_LENGTH = 256;
    }

    /// <summary>RDB data type codes (their value is the size of the value in bytes).</summary>
    public enum DataType : short
    {
        rdLONG = 4
    }

    /// <summary>Icon of a PropertyManager tree node.</summary>
    public enum IconType
    {
        Other,
        Toolbar,
        Toolbars
    }

    /// <summary>DevExpress.XtraEditors.ImageLocation with two more placements, both shown squeezed.</summary>
    public enum ImageLocationEx
    {
        Squeeze = DevExpress.XtraEditors.ImageLocation.Squeeze,
        Stretch = 100,
        Zoom = 101
    }

    /// <summary>Icon variant in the message lists.</summary>
    public enum MSG_ICON_CHECK_TYPE
    {
        NONE,
        CHECKED,
        UNCHECKED
    }
}
