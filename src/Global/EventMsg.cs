/*
 * Represents one event-log line, parsed as a quoted, comma-separated record: field 0 is a local
 * time, 2 the display text, 3 an action string, 4 the type code with an optional custom color, and
 * 5 the sender. The MSG_TYPE read from field 4 selects the type name from MsgTypeStrings and the
 * icon through GetMsgTypeIcon. After base construction the constructor removes CR and LF
 * characters from the display text, so that text is a single line.
 */
using System;
using System.Drawing;
using System.Timers;

namespace Console.Shared
{
    public class EventMsg : MailMsg
    {
        /// <summary>
        /// Values 0 to 4 index MsgTypeStrings and MsgTypeIcons; Count is the table length, used as
        /// a bound, not a type.
        /// </summary>
        public enum MSG_TYPE
        {
            EVENT_GRAY = 0,
            EVENT_YELLOW = 1,
            EVENT_RED = 2,
            EVENT_GREEN = 3,
            EVENT_MALFORMED = 4,
            Count = 5
        }
        /// <summary>
        /// Entries must stay in MSG_TYPE order, since the enum value is the index.
        /// </summary>
        public static string[] MsgTypeStrings = { Resources.EVENT_TYPE_GRAY, Resources.EVENT_TYPE_YELLOW, Resources.EVENT_TYPE_RED, Resources.EVENT_TYPE_GREEN, Resources.EVENT_TYPE_MALFORMED };
        protected static System.Drawing.Image[] MsgTypeIcons = { Resources.msg_gray, Resources.msg_warn, Resources.msg_error, Resources.msg_check, Resources.msg_malformed };

        protected MSG_TYPE _MsgType;
        protected string _MsgTypeText;
        protected bool _MsgUseCustomColor;
        protected Color _MsgCustomColor = Color.Black;
        private string _action;

        public EventMsg(string sender, string msg, DateTime timestamp=new DateTime())
            : base(sender, msg, timestamp)
        {
            string newmsg = _displaymsg;
            newmsg = newmsg.Replace("\r", "");
            newmsg = newmsg.Replace("\n", "");
            _displaymsg = newmsg;
        }

        public static string GetTypeString(MSG_TYPE msgtype)
        {
            // Values of Count or more give an empty string; a negative value cast to MSG_TYPE
            // still indexes the array and throws.
            if ((int)msgtype >= (int)MSG_TYPE.Count)
            {
                return "";
            }
            return MsgTypeStrings[(int)msgtype];
        }
        public MSG_TYPE MsgType
        {
            get { return _MsgType; }
        }

        public static Image GetMsgTypeIcon(MSG_TYPE msgtype, MSG_ICON_CHECK_TYPE icontype)
        {
            Image _imgMsg = null;

            // Every type has an unchecked, a checked and a plain image, and the plain one is used
            // for any other icon type such as NONE. A code outside the named types, e.g. 7 parsed
            // from field 4, falls to the "other" images.
            switch (msgtype)
            {
                case MSG_TYPE.EVENT_GRAY:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            _imgMsg = Resources.msg_gray_unchecked;
                            break;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            _imgMsg = Resources.msg_gray_checked;
                            break;
                        default:
                            _imgMsg = Resources.msg_gray;
                            break;
                    }
                    break;

                case MSG_TYPE.EVENT_GREEN:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            _imgMsg = Resources.msg_check_unchecked;
                            break;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            _imgMsg = Resources.msg_check_checked;
                            break;
                        default:
                            _imgMsg = Resources.msg_check;
                            break;
                    }
                    break;

                case MSG_TYPE.EVENT_MALFORMED:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            _imgMsg = Resources.msg_malformed_unchecked;
                            break;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            _imgMsg = Resources.msg_malformed_checked;
                            break;
                        default:
                            _imgMsg = Resources.msg_malformed;
                            break;
                    }
                    break;

                case MSG_TYPE.EVENT_RED:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            _imgMsg = Resources.msg_error_unchecked;
                            break;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            _imgMsg = Resources.msg_error_checked;
                            break;
                        default:
                            _imgMsg = Resources.msg_error;
                            break;
                    }
                    break;

                case MSG_TYPE.EVENT_YELLOW:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            _imgMsg = Resources.msg_warn_unchecked;
                            break;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            _imgMsg = Resources.msg_warn_checked;
                            break;
                        default:
                            _imgMsg = Resources.msg_warn;
                            break;
                    }
                    break;

                default:
                    switch (icontype)
                    {
                        case MSG_ICON_CHECK_TYPE.UNCHECKED:
                            _imgMsg = Resources.msg_other_unchecked;
                            break;
                        case MSG_ICON_CHECK_TYPE.CHECKED:
                            _imgMsg = Resources.msg_other_checked;
                            break;
                        default:
                            _imgMsg = Resources.msg_other;
                            break;
                    }
                    break;
            }

            return _imgMsg;
        }

        public System.Drawing.Image MsgIcon
        {
            get { return GetMsgTypeIcon(_MsgType, MSG_ICON_CHECK_TYPE.NONE); }
        }
        public string MsgTypeText
        {
            get { return GetTypeString(_MsgType); }
        }
        public Color MsgCustomColor
        {
            get { return _MsgCustomColor; }
        }
        public bool MsgUseCustomColor
        {
            get { return _MsgUseCustomColor; }
        }
        protected override void Parse()
        {
            base.Parse();

            _msg = _msg.Trim();

            // Trims the text, rewrites an empty unquoted field as an empty quoted one, and turns
            // each quote-comma-space-quote separator into one NUL character for Split. For example
            // "t", "a", , "b" becomes "t", "a", "", "b", then t\0a\0\0b once the outer quotes are
            // stripped, which splits into t, a, empty, b.
            string tmp = _msg.Replace("\", , \"", "\", \"\", \"").Replace("\", \"", "\0");

            if (tmp.StartsWith("\""))
                tmp = tmp.Remove(0, 1);
            if (tmp.EndsWith("\""))
                tmp = tmp.Remove(tmp.Length - 1);

            string[] recs = tmp.Split("\0".ToCharArray());

            // Parsing needs at least six fields, since recs[5] is read below, and a field 0 that
            // DateTime.Parse can't read throws; the time is read as local and stored as UTC.
            _timeLocal = System.DateTime.Parse(recs[0]).ToUniversalTime();

            _displaymsg = recs[2];
            _action     = recs[3];

            // Field 4 is either a plain number such as "2", or "#" followed by one type digit and
            // six hex color digits, e.g. "#2FF0000" gives EVENT_RED with custom color 255,0,0. A
            // "#" field of any other length sets neither the type nor the color, leaving them as
            // they were.
            if(recs[4].Length > 0 && recs[4].IndexOf("#") == 0)
            {
                string rec = recs[4];
                if(rec.Length == 8)
                {
                    rec = rec.Substring(1);

                    _MsgType = (MSG_TYPE)int.Parse(rec.Substring(0,1));
                    _MsgCustomColor = HexStringToColor(rec.Substring(1));
                    _MsgUseCustomColor = true;
                }
            }
            else
            {
                // A non-numeric field throws FormatException; any number is cast, even one that
                // names no MSG_TYPE.
                _MsgType    = (MSG_TYPE)int.Parse(recs[4]);
            }            
            _sender = recs[5];
        }
        public static Color HexStringToColor(string hexColor)
        {
            // Expects exactly six hex digits in RRGGBB order, e.g. "00FF00" gives 0,255,0; any
            // other length, or a pair that isn't hex, gives Black.
            if (hexColor.Length != 6) return Color.Black;

            string r = hexColor.Substring(0, 2);
            string g = hexColor.Substring(2, 2);
            string b = hexColor.Substring(4, 2);
            Color color = Color.Empty;

            try
            {
                int rValue = System.Convert.ToInt32(r, 16);
                int gValue = System.Convert.ToInt32(g, 16);
                int bValue = System.Convert.ToInt32(b, 16);
                color = Color.FromArgb(rValue, gValue, bValue);
            }
            catch 
            {
                return Color.Black;
            }
            return color;
        }
        public override int GetMsgType()
        {
            // Exposes the type as an int so MailMsgQueue can count messages per type.
            return (int)_MsgType;
        }
        public string action { get { return _action; } }
    }
}
