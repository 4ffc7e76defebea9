using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Console.Shared
{
    /// <summary>Base of the panel window (ChildForm): the Win32 message numbers it handles and its ContextMenu event.</summary>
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
            get { return new Rectangle(base.DisplayRectangle.Location, ClientSize); }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Mono's frame paint waits in its X output buffer; a round trip (the cursor position) sends it before
            // ChildForm draws the selection frame over it on a connection of its own (stubs/native/user32.c).
            if (m.Msg == WM_NCPAINT)
                _ = Cursor.Position;
        }

        /// <summary>Raised when the user right-clicks the window or its content.</summary>
        public new event EventHandler ContextMenu;

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right)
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
            if (e.Button == MouseButtons.Right && (sender as Control)?.ContextMenuStrip == null)
                ContextMenu?.Invoke(this, EventArgs.Empty);
        }
    }
}
