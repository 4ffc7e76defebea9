using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Console.Shared
{
    /// <summary>Base of the panel window (ChildForm): the Win32 message numbers it handles, its ContextMenu event, and under
    /// Mono what a Windows child window does by itself (the move loop's messages, its window, its layout).</summary>
    public class BaseForm : XtraForm
    {
        protected const int HTCAPTION = 2;
        protected const int WM_SETCURSOR = 0x20;
        protected const int WM_WINDOWPOSCHANGING = 0x46;
        protected const int WM_NCPAINT = 0x85;
        protected const int WM_NCACTIVATE = 0x86;
        protected const int WM_NCLBUTTONDOWN = 0xA1;
        protected const int WM_NCLBUTTONUP = 0xA2;
        protected const int WM_SYSCOMMAND = 0x112;
        protected const int WM_LBUTTONDOWN = 0x201;
        protected const int WM_LBUTTONUP = 0x202;
        protected const int WM_RBUTTONDOWN = 0x204;
        protected const int WM_PARENTNOTIFY = 0x210;
        protected const int WM_SIZING = 0x214;
        protected const int WM_MOVING = 0x216;
        protected const int WM_ENTERSIZEMOVE = 0x231;
        protected const int WM_EXITSIZEMOVE = 0x232;
        protected const int WMSZ_LEFT = 1;
        protected const int WMSZ_RIGHT = 2;
        protected const int WMSZ_TOP = 3;
        protected const int WMSZ_TOPLEFT = 4;
        protected const int WMSZ_TOPRIGHT = 5;
        protected const int WMSZ_BOTTOM = 6;
        protected const int WMSZ_BOTTOMLEFT = 7;
        protected const int WMSZ_BOTTOMRIGHT = 8;
        protected const uint RDW_INVALIDATE = 0x1;
        protected const uint RDW_UPDATENOW = 0x100;
        protected const uint RDW_FRAME = 0x400;

        /// <summary>The display area has the client size, as in .NET while no scroll bar shows: Mono lays out with the extent
        /// of the children, so the panel, anchored to all sides, never shrank with its window (and scroll bars showed).</summary>
        public override Rectangle DisplayRectangle
        {
            get { return new Rectangle(base.DisplayRectangle.Location, ClientSize - Padding.Size); }
        }

        /// <summary>The last bounds Mono's window manager asked for while it moves or sizes the window with the mouse.</summary>
        private Rectangle? _SizeMove;

        /// <summary>
        /// Mono moves and sizes a child form itself, without Windows' move loop: the loop's messages are sent here
        /// (WM_ENTERSIZEMOVE when the frame is grabbed, WM_MOVING/WM_SIZING with each step, WM_EXITSIZEMOVE on release).
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_NCLBUTTONDOWN && m.WParam == IntPtr.Zero)
                return; // the window answered HTNOWHERE (ChildForm: a panel that may not move); Mono's manager moved it anyway
            base.WndProc(ref m);
            // Mono's frame paint waits in its X output buffer; a round trip (the cursor position) sends it before
            // ChildForm draws the selection frame over it on a connection of its own (stubs/native/user32.c).
            if (m.Msg == WM_NCPAINT)
                _ = Cursor.Position;
            if (m.Msg == WM_NCLBUTTONDOWN && Capture && _SizeMove == null)
            {
                _SizeMove = Bounds;
                SendToSelf(WM_ENTERSIZEMOVE, 0, IntPtr.Zero);
            }
            else if (_SizeMove != null && (m.Msg == WM_LBUTTONUP || m.Msg == WM_NCLBUTTONUP))
            {
                _SizeMove = null;
                SendToSelf(WM_EXITSIZEMOVE, 0, IntPtr.Zero);
            }
        }

        private void SendToSelf(int Msg, int WParam, IntPtr LParam)
        {
            Message m = Message.Create(Handle, Msg, (IntPtr)WParam, LParam);
            WndProc(ref m);
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if (_SizeMove is Rectangle last && Parent != null && specified != BoundsSpecified.None) // not a layout of the parent
            {
                // Windows proposes the window's rectangle moved by the mouse's step, in screen coordinates, and takes it back changed
                Rectangle want = new Rectangle(x, y, width, height);
                _SizeMove = want;
                Rectangle r = Parent.RectangleToScreen(Rectangle.FromLTRB(Left + want.Left - last.Left, Top + want.Top - last.Top, Right + want.Right - last.Right, Bottom + want.Bottom - last.Bottom));
                int side = (want.Left != last.Left ? WMSZ_LEFT : want.Right != last.Right ? WMSZ_RIGHT : 0) + (want.Top != last.Top ? WMSZ_TOP : want.Bottom != last.Bottom ? WMSZ_BOTTOM : 0);
                int[] ltrb = { r.Left, r.Top, r.Right, r.Bottom };
                IntPtr rect = Marshal.AllocHGlobal(16);
                Marshal.Copy(ltrb, 0, rect, 4);
                SendToSelf(want.Size == last.Size ? WM_MOVING : WM_SIZING, side, rect);
                Marshal.Copy(rect, ltrb, 0, 4);
                Marshal.FreeHGlobal(rect);
                r = Parent.RectangleToClient(Rectangle.FromLTRB(ltrb[0], ltrb[1], ltrb[2], ltrb[3]));
                x = r.X;
                y = r.Y;
                width = r.Width;
                height = r.Height;
            }
            base.SetBoundsCore(x, y, width, height, specified);
        }

        /// <summary>The window is made once the layout has one (ChildForm.FixupBorder asks for the handle while the layout
        /// loads), none out of a layout (a redraw of a cut panel asks for it): Mono made such a window top-level, a hidden
        /// panel (ParentVisible false) then showed outside the layout, a cut one painted without a layout.</summary>
        protected override void CreateHandle()
        {
            Control parent = Parent;
            if (TopLevel || (parent != null && parent.IsHandleCreated))
            {
                // Mono's frame (a fixed border) can leave a client area other than the one it assumed without a window:
                // the panel, anchored to all sides, keeps filling it
                Size before = ClientSize;
                base.CreateHandle();
                foreach (Control c in Controls)
                    if (c.Anchor == (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right))
                        c.Size += ClientSize - before;
            }
            else if (parent != null)
            {
                parent.HandleCreated -= Parent_HandleCreated;
                parent.HandleCreated += Parent_HandleCreated;
            }
        }

        private void Parent_HandleCreated(object sender, EventArgs e)
        {
            ((Control)sender).HandleCreated -= Parent_HandleCreated;
            if (!IsHandleCreated && !IsDisposed && Parent == sender)
                CreateHandle();
        }

        /// <summary>A panel taken out of its layout (deleted or cut; undo puts it back) keeps no window: Mono makes it a
        /// top-level window of its own, whose paint then found no layout (ChildForm.OnPaint threw, ending the program).</summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent == null && IsHandleCreated)
                DestroyHandle();
        }

        /// <summary>Raised when the user right-clicks the window or its content at run time (in design mode ChildForm opens
        /// the menu of a selected panel itself, on WM_PARENTNOTIFY: a second menu stayed open behind the first).</summary>
        public new event EventHandler ContextMenu;

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right && !AppInfo.DesignMode)
                ContextMenu?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            HookRightClick(e.Control);
        }

        private void HookRightClick(Control c)
        {
            c.MouseUp += Content_MouseUp;
            c.ControlAdded += (s, e) => HookRightClick(e.Control);
            foreach (Control child in c.Controls)
                HookRightClick(child);
        }

        private void Content_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && (sender as Control)?.ContextMenuStrip == null && !AppInfo.DesignMode)
                ContextMenu?.Invoke(this, EventArgs.Empty);
        }
    }
}
