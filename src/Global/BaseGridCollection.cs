/*
 * Holds MailMsg items in a private ArrayList and exposes them to Windows Forms data binding as a
 * list of the element type given to the constructor. Add, Clear, RemoveAt and the indexer getter
 * hold a private Monitor lock. Add and RemoveAt also call the virtual hooks OnBeforeAdd, OnAdd and
 * OnRemoveAt inside that lock, before ListChanged is raised, so subclasses can keep their own
 * bookkeeping in step with the list. IndexOf, Contains and Remove match items by MailMsg id rather
 * than by reference, and binding reports sorting, searching and new rows as unsupported.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace Console.Shared
{
    public class BaseGridCollection : BaseCollection, IBindingList, IList, ICollection, IEnumerable, ITypedList
    {
        #region Overrides

        /// <summary>
        /// Returns the private _List, so every use of List in this class and its subclasses reaches
        /// one ArrayList.
        /// </summary>
        protected override ArrayList List
        {
            get { return _List; }
        }

        #endregion

        #region IBindingList Members

        public void AddIndex(PropertyDescriptor property)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public object AddNew()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool AllowEdit
        {
            get { return true; }
        }

        public bool AllowNew
        {
            get { return false; }
        }

        public bool AllowRemove
        {
            get { return true; }
        }

        public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
        }

        public int Find(PropertyDescriptor property, object key)
        {
            return -1;
        }

        public bool IsSorted
        {
            get { return false; }
        }

        /// <summary>
        /// Handlers are kept in a private delegate field that Add, Clear and RemoveAt invoke
        /// directly while the lock is still held.
        /// </summary>
        public event ListChangedEventHandler ListChanged
        {
            add{listChangedHandler += value;}
            remove{listChangedHandler -= value;}
        }

        public void RemoveIndex(PropertyDescriptor property)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void RemoveSort()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public ListSortDirection SortDirection
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public PropertyDescriptor SortProperty
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public bool SupportsChangeNotification
        {
            get { return false; }
        }

        public bool SupportsSearching
        {
            get { return false; }
        }

        public bool SupportsSorting
        {
            get { return false; }
        }

        #endregion

        #region IList Members

        public int Add(object value)
        {

            int ret = -1;
            // Under the lock, OnBeforeAdd may first remove older items, then the value is appended
            // and OnAdd sees it, and then ItemAdded reports the new index. Monitor locks are
            // re-entrant, so a hook that calls RemoveAt on this collection takes the lock again on
            // the same thread without blocking.
            Lock();
            try
            {
                OnBeforeAdd();
                ret = List.Add(value);
                OnAdd(value);
                if (listChangedHandler != null) 
                    listChangedHandler(this, new ListChangedEventArgs(ListChangedType.ItemAdded, ret));
            }
            finally
            {
                Unlock();
            }
            return ret;
        }

        public void Clear()
        {
            Lock();
            try
            {
                List.Clear();
                // Reset with index -1 tells bound controls to reload the whole list; no hook runs
                // for the cleared items.
                if (listChangedHandler != null) 
                    listChangedHandler(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
            finally
            {
                Unlock();
            }
        }

        public bool Contains(object value)
        {
            return -1 != IndexOf(value);
        }

        public int IndexOf(object value)
        {
            int nIndexOf = -1;

            // Both the argument and each stored item are cast to MailMsg, so any other type throws
            // InvalidCastException. The loop stops at the first equal id, giving the lowest
            // matching index or -1, and it reads List without taking the lock.
            MailMsg thisMsg = (MailMsg)value;

            for (int i = 0; ((i < List.Count) && (nIndexOf == -1)); i++)
            {
                MailMsg nextMsg = (MailMsg)List[i];
                if (nextMsg.id == thisMsg.id)
                {
                    nIndexOf = i;
                }
            }
            return nIndexOf;
        }

        public void Insert(int index, object value)
        {
            List.Insert(index, value);
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public void Remove(object value)
        {
            // Removes the first stored message with the same id, even if it is a different object;
            // when nothing matches, nothing happens.
            int n = IndexOf(value);
            if (-1 != n)
            {
                RemoveAt(n);
            }
        }

        public void RemoveAt(int index)
        {
            Lock();
            try
            {
                // OnRemoveAt runs before the removal so the hook can still read the item at index;
                // ItemDeleted then carries that old index.
                OnRemoveAt(index);
                List.RemoveAt(index);
                if (listChangedHandler != null) listChangedHandler(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
            }
            finally
            {
                Unlock();
            }
        }

        /// <summary>
        /// Public so callers can hold the lock across several calls; each Lock needs one Unlock on
        /// the same thread, because Monitor.Exit throws for a thread that doesn't own the lock.
        /// </summary>
        public void Lock()
        {
            Monitor.Enter(_lockQueue);
        }

        public void Unlock()
        {
            Monitor.Exit(_lockQueue);
        }
        public object this[int index]
        {
            get
            {
                Lock();
                try
                {
                    // An index at or past Count yields null instead of throwing; a negative index
                    // still goes to ArrayList and throws.
                    return index < Count ? List[index] : null;
                }
                finally
                {
                    Unlock();
                }
            }
            set { List[index] = value; }
        }

        #endregion

        #region ITypedList Members

        PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] accessors)
        {
            // Columns come from the constructor's element type, not from the stored items, so an
            // empty list still exposes them; accessors is ignored.
            ArrayList pd = new ArrayList(TypeDescriptor.GetProperties(_typeElement));
            PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);
			for (int i = 0; i < pd.Count; i++) 
			{
                pdc.Add(pd[i] as PropertyDescriptor);
			}
            return pdc;
        }

        string ITypedList.GetListName(PropertyDescriptor[] accessors)
        {
            return "";
        }

        #endregion
        #region Overridable hooks
        public virtual void OnRemoveAt(int Index){}
        public virtual void OnAdd(object value){}
        public virtual void OnBeforeAdd(){}
        bool IList.IsReadOnly
        {
            get { return base.IsReadOnly; }
        }
        #endregion
        private Type _typeElement;
        private ArrayList _List = new ArrayList();

        private ListChangedEventHandler listChangedHandler;
        private object _lockQueue = new object();
        public BaseGridCollection(Type typeElement)
        {
            _typeElement = typeElement;
        }

    }
}
