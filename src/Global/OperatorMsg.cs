using System;

namespace Console.Shared
{
    public class OperatorMsg : MailMsg
    {
        public OperatorMsg(string sender, string msg, DateTime timestamp = new DateTime()) 
            : base(sender, msg, timestamp)
        {
        }

        protected override void Parse()
        {
            // The display text is the raw text with its first eleven characters removed, the
            // length of "$OPMESSAGE;".
            _displaymsg = _msg.Substring(("$OPMESSAGE;").Length);
        }
    }
}
