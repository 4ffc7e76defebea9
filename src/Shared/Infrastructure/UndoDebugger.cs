/*
 * Lists an UndoManager's undo items, then its redo items, under headers with their counts, and
 * indents the sub-items of batch items beneath them. The list is rebuilt on every Changed event,
 * queued onto the UI thread when the event comes from another thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Console.Shared
{
    /// <summary> Debug view of an UndoManager: its undo and redo items, refreshed on Changed. </summary>
    public class UndoDebugger : UserControl
    {
        private readonly ListBox listItems = new ListBox();
        private UndoManager _UndoMgr;

        public UndoDebugger()
        {
            listItems.Dock = DockStyle.Fill;
            listItems.IntegralHeight = false;
            listItems.HorizontalScrollbar = true;
            Controls.Add(listItems);
        }

        public UndoManager UndoMgr
        {
            set
            {
                // The old manager is unsubscribed before the new one is taken, so it no longer
                // refreshes this view; assigning null leaves the list empty.
                if (_UndoMgr != null)
                    _UndoMgr.Changed -= UndoMgr_Changed;
                _UndoMgr = value;
                if (_UndoMgr != null)
                    _UndoMgr.Changed += UndoMgr_Changed;
                RefreshItems();
            }
        }

        private void UndoMgr_Changed(object sender, EventArgs e)
        {
            if (IsDisposed)
                return;
            // A Changed raised off the UI thread is queued with BeginInvoke rather than touching
            // the list box from that thread.
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(RefreshItems));
            else
                RefreshItems();
        }

        private void RefreshItems()
        {
            // Redraw is suspended while the list is cleared and rebuilt.
            listItems.BeginUpdate();
            listItems.Items.Clear();
            if (_UndoMgr != null)
            {
                AddItems("Undo", _UndoMgr._UndoItems);
                AddItems("Redo", _UndoMgr._RedoItems);
            }
            listItems.EndUpdate();
        }

        private void AddItems(string title, List<IUndoItem> items)
        {
            // A header such as "Undo (3)".
            listItems.Items.Add(string.Format("{0} ({1})", title, items.Count));
            // Walked from the end, so the last item of each list appears directly under its
            // header.
            for (int i = items.Count - 1; i >= 0; i--)
                AddItem(items[i], "    ");
        }

        private void AddItem(IUndoItem item, string indent)
        {
            // Recursive: each nesting level adds four more spaces of indent.
            listItems.Items.Add(indent + (item == null ? "(null)" : item.ToString()));
            IUndoItemsObject batch = item as IUndoItemsObject;
            if (batch != null && batch.SubItems != null)
            {
                foreach (IUndoItem sub in batch.SubItems)
                    AddItem(sub, indent + "    ");
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes so the manager no longer holds or calls this control after disposal.
            if (disposing && _UndoMgr != null)
            {
                _UndoMgr.Changed -= UndoMgr_Changed;
                _UndoMgr = null;
            }
            base.Dispose(disposing);
        }
    }
}
