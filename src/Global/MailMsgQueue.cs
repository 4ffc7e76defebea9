/*
 * Keeps a bounded list of messages with a running count per message type, and remembers the id of
 * the last message added. BaseGridCollection calls OnBeforeAdd, OnAdd and OnRemoveAt inside its
 * lock around each add and remove, and those hooks are what keep _TypeCounts and the MaxCount
 * limit in step with the list.
 */
using System.Collections.Generic;

namespace Console.Shared
{
    public class MailMsgQueue : BaseGridCollection
    {
        public override void OnRemoveAt(int Index)
        {
            int iType = ((MailMsg)List[Index]).GetMsgType();
            DecrementTypeCount(iType);
        }
        private Dictionary<int, int> _TypeCounts = new Dictionary<int,int>();
        private int _MaxCount = 10000;
        private int _LastID = 0;

        public MailMsgQueue(System.Type type) : base(type) { }

        public int GetCountOfType(int iType)
        {
            int count = 0;
            if(_TypeCounts.ContainsKey(iType))
            {
                count = _TypeCounts[iType];
            }
            return count;
        }
        private void IncrementTypeCount(int iType)
        {
            if (!_TypeCounts.ContainsKey(iType))
            {
                _TypeCounts.Add(iType, 0);
            }
            _TypeCounts[iType]++;
        }
        private void DecrementTypeCount(int iType)
        {
            _TypeCounts[iType]--;
        }
        public int MaxCount
        {
            get { return _MaxCount; }
            set { _MaxCount = value; }
        }
        public int LastID
        {
            get { return _LastID; }
        }

        public override void OnBeforeAdd()
        {
            // Drops the oldest entries from the front until there is room. For example, with
            // MaxCount 3 and three items held, one item is removed before the new one is appended,
            // and each removal decrements its type count through OnRemoveAt.
            while (0 < this.Count && MaxCount <= this.Count)
            {
                this.RemoveAt(0);
            }
            return;
        }

        public override void OnAdd(object value)
        {
            MailMsg msg = (MailMsg)value;
            _LastID = msg.id;

            IncrementTypeCount(msg.GetMsgType());
        }
    }
}
