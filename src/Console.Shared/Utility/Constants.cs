/*
 * Declares enums whose members carry localized description resource keys and use
 * EnumDescriptionConverter as their type converter. HORIZONTAL_ALIGNMENT starts at 1, so its
 * default zero value is not a named member. HotKeyType values are Windows Forms Keys combinations
 * of Control, optionally Alt, and a digit key, so they can be cast to and compared with Keys
 * values.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Console.Shared;
using Console;
using DevExpress.XtraTreeList;

namespace Console.Shared
{
    /// <summary>
    /// A field of this type left at its default of 0 matches none of Left, Center or Right.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionConverter))]
    public enum HORIZONTAL_ALIGNMENT
    {
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HORIZONTAL_ALIGNMENT_LEFT")]
        Left = 1,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HORIZONTAL_ALIGNMENT_CENTER")]
        Center = 2,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HORIZONTAL_ALIGNMENT_RIGHT")]
        Right = 3
    };

    /// <summary>
    /// Each value equals a Keys combination, so a KeyData value from a key event with the same
    /// modifiers can be cast and compared directly; None is Keys.None, which is zero.
    /// </summary>
    [TypeConverter(typeof(EnumDescriptionConverter))]
    public enum HotKeyType
    {
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_NONE")]
        None = (int)System.Windows.Forms.Keys.None,
        /// <summary>
        /// Adding Keys.Control to a digit key code gives the same result as OR-ing them, because
        /// the modifier sits in high bits that key codes never use; Ctrl_0 is Control with D0.
        /// </summary>
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_0")]
        Ctrl_0 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.D0,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_1")]
        Ctrl_1 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.D1,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_2")]
        Ctrl_2 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.D2,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_3")]
        Ctrl_3 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.D3,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_4")]
        Ctrl_4 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.D4,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_5")]
        Ctrl_5 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.D5,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_6")]
        Ctrl_6 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.D6,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_7")]
        Ctrl_7 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.D7,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_8")]
        Ctrl_8 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.D8,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_9")]
        Ctrl_9 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.D9,
        /// <summary>
        /// Alt is a separate modifier bit, so the Ctrl_Alt values never collide with the Ctrl-only
        /// ones.
        /// </summary>
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_ALT_0")]
        Ctrl_Alt_0 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.Alt + (int)System.Windows.Forms.Keys.D0,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_ALT_1")]
        Ctrl_Alt_1 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.Alt + (int)System.Windows.Forms.Keys.D1,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_ALT_2")]
        Ctrl_Alt_2 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.Alt + (int)System.Windows.Forms.Keys.D2,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_ALT_3")]
        Ctrl_Alt_3 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.Alt + (int)System.Windows.Forms.Keys.D3,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_ALT_4")]
        Ctrl_Alt_4 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.Alt + (int)System.Windows.Forms.Keys.D4,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_ALT_5")]
        Ctrl_Alt_5 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.Alt + (int)System.Windows.Forms.Keys.D5,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_ALT_6")]
        Ctrl_Alt_6 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.Alt + (int)System.Windows.Forms.Keys.D6,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_ALT_7")]
        Ctrl_Alt_7 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.Alt + (int)System.Windows.Forms.Keys.D7,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_ALT_8")]
        Ctrl_Alt_8 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.Alt + (int)System.Windows.Forms.Keys.D8,
        [DescriptionLocalized(typeof(Console.Shared.Resources), "HOT_KEY_CTRL_ALT_9")]
        Ctrl_Alt_9 = (int)System.Windows.Forms.Keys.Control + (int)System.Windows.Forms.Keys.Alt + (int)System.Windows.Forms.Keys.D9,
    }

}  //namespace Console.Shared
