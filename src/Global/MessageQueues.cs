using System;

namespace Console.Shared
{
    public static class MessageQueues
    {
        // These are the queues housed in the panel.
        public static MailMsgQueue  Softpanel    = new MailMsgQueue(typeof(SoftpanelMsg));
        public static MailMsgQueue  Operator     = new MailMsgQueue(typeof(OperatorMsg));
        public static MailMsgQueue  Event        = new MailMsgQueue(typeof(EventMsg));
    }
}
