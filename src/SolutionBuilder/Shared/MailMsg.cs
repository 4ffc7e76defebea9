/*
 * A message with a sender, text, timestamp and sequential id. Subclasses override Parse to build
 * the display text and GetMsgType to report a type; the base class shows the raw text and returns
 * 0.
 */
using System;

namespace Console.Shared
{
   public class MailMsg
   {
      protected string _msg;
      protected string _sender;
      private static int s_NextID = 0;
      public int _id;
      protected DateTime _timeLocal;
      protected string _displaymsg;

      public string sender { get { return _sender; } }
      public int id { get { return _id; } }
      public DateTime timestamp { get { return _timeLocal.ToLocalTime(); } }
      public string displaymsg { get { return _displaymsg; } }

      public MailMsg(string sender, string msg, DateTime timeLocal = default)
      {
         // The default parameter equals DateTime.MinValue, so leaving out the time stamps the
         // message with the current time.
         if (timeLocal == DateTime.MinValue)
         {
            _timeLocal = DateTime.Now;
         }
         else
         {
            _timeLocal = timeLocal;
         }
         _sender = sender;
         _msg = msg;
         // Ids come from one static counter that starts at 0 and is shared by all instances.
         _id = s_NextID++;
         // Parse is virtual and called from the constructor, so a subclass override runs before
         // that subclass's own constructor body.
         Parse();
      }
      protected virtual void Parse() { _displaymsg = _msg; }
      public virtual int GetMsgType() { return 0; }
   }
}
