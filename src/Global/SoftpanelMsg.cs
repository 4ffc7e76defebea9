/*
 * Represents a soft-panel message whose type comes from keywords in its text rather than from a
 * field. Parse upper-cases the raw text and takes the first match in a fixed order (limit phrases,
 * then error, warning and procedure), with MSG_OTHER as the fallback. That type then selects the
 * name from MsgTypeStrings and the icon through GetMsgTypeIcon.
 */
using System;
using System.Drawing;

namespace Console.Shared
{
    public class SoftpanelMsg : MailMsg
    {
        /// <summary>
        /// Values 0 to 4 index MsgTypeStrings and MsgTypeIcons; Count is the table length, not a
        /// type.
        /// </summary>
        public enum MSG_TYPE
        {
            MSG_PROC = 0,
            MSG_LIMIT = 1,
            MSG_ERROR = 2,
            MSG_WARN = 3,
            MSG_OTHER = 4,
            Count = 5
        }
        
        /// <summary>
        /// Entries must stay in MSG_TYPE order, since the enum value is the index.
        /// </summary>
        public static string[] MsgTypeStrings = { Resources.MSG_TYPE_PROC, Resources.MSG_TYPE_LIMIT, Resources.MSG_TYPE_ERROR, Resources.MSG_TYPE_WARN, Resources.MSG_TYPE_OTHER };
        protected static System.Drawing.Image[] MsgTypeIcons = { Resources.msg_proc, Resources.msg_limits, Resources.msg_error, Resources.msg_warn, Resources.msg_other };

        protected MSG_TYPE      _MsgType;
        protected string        _MsgTypeText;
        public SoftpanelMsg(string sender, string msg, DateTime timestamp = new DateTime())
            : base(sender, msg, timestamp)
        {
        }

        public static string GetTypeString(MSG_TYPE msgtype)
        {
            // Indexes the table with no bounds check, so Count or any other out-of-range value
            // throws IndexOutOfRangeException.
            return MsgTypeStrings[(int)msgtype];
        }
        public MSG_TYPE MsgType
        {
            get { return _MsgType; }
        }
        public static Image GetMsgTypeIcon(MSG_TYPE msgtype, MSG_ICON_CHECK_TYPE icontype)
        {
            Image img;

            // Each type maps to an unchecked, a checked or a plain image, and any other icon type
            // gets the plain one. MSG_OTHER, and any value outside the four named cases, gets the
            // "other" set.
            switch (msgtype)
            {
                case MSG_TYPE.MSG_ERROR:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            img = Resources.msg_error_unchecked;
                            break;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            img = Resources.msg_error_checked;
                            break;
                        default:
                            img = Resources.msg_error;
                            break;
                    }
                    break;

                case MSG_TYPE.MSG_WARN:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            img = Resources.msg_warn_unchecked;
                            break;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            img = Resources.msg_warn_checked;
                            break;
                        default:
                            img = Resources.msg_warn;
                            break;
                    }
                    break;

                case MSG_TYPE.MSG_PROC:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            img = Resources.msg_proc_unchecked;
                            break;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            img = Resources.msg_proc_checked;
                            break;
                        default:
                            img = Resources.msg_proc;
                            break;
                    }
                    break;

                case MSG_TYPE.MSG_LIMIT:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            img = Resources.msg_limits_unchecked;
                            break;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            img = Resources.msg_limits_checked;
                            break;
                        default:
                            img = Resources.msg_limits;
                            break;
                    }
                    break;

                default:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            img = Resources.msg_other_unchecked;
                            break;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            img = Resources.msg_other_checked;
                            break;
                        default:
                            img = Resources.msg_other;
                            break;
                    }
                    break;

            }

            return img;
        }
        public Image MsgIcon
        {
            get { return GetMsgTypeIcon(_MsgType, MSG_ICON_CHECK_TYPE.NONE); }
        }
        public string MsgTypeText
        {
            get { return GetTypeString(_MsgType); }
        }
        protected override void Parse()
        {
            base.Parse();

            // Upper-casing once with the invariant culture makes every keyword test below ignore
            // case, e.g. "High Limit On" matches.
            string sMsg = _msg.ToUpperInvariant();

            // Order matters: the limit phrases are tested first because some contain WARNING, so
            // "HIGH WARNING ON PUMP" becomes MSG_LIMIT, not MSG_WARN.
            if (sMsg.Contains("HIGH LIMIT ON") || sMsg.Contains("LOW LIMIT ON") || sMsg.Contains("HIGH WARNING ON") || sMsg.Contains("LOW WARNING ON") ||sMsg.Contains("LIMITS OK ON"))
            {
                _MsgType = MSG_TYPE.MSG_LIMIT;
                return;
            }
            // Checked before WARNING, so text that contains both, such as "WARNING: WRITE FAILED",
            // becomes MSG_ERROR.
            if (sMsg.Contains("ERROR") || sMsg.Contains("FAILED"))
            {
                _MsgType = MSG_TYPE.MSG_ERROR;
                return;
            }
            if (sMsg.Contains("WARNING"))
            {
                _MsgType = MSG_TYPE.MSG_WARN;
                return;
            }
            // The surrounding spaces mean PROCEDURE only counts with text on both sides: "START
            // PROCEDURE 5" matches, but "PROCEDURE 5" at the start does not and becomes MSG_OTHER.
            if (sMsg.Contains(" PROCEDURE "))
            {
                _MsgType = MSG_TYPE.MSG_PROC;
                return;
            }

            _MsgType = MSG_TYPE.MSG_OTHER;
        }
        public override int GetMsgType()
        {
            // Exposes the type as an int so MailMsgQueue can count messages per type.
            return (int)_MsgType;
        }
    }
}
