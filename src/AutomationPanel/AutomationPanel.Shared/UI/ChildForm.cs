/*
 * Hosts one console panel control inside a movable, resizable child window of a layout form, and
 * lets that panel be dragged, resized, selected and given a context menu. UpdatePanel swaps the
 * hosted control, sizes the window from saved XML or from the control's own size, and registers
 * the control with the parent layout. WndProc intercepts window messages: it rewrites hit-test
 * results so a borderless frame still offers grips, snaps move and size rectangles to the layout
 * grid, routes clicks to the main frame and the layout, and brackets interactive drags with begin
 * and end calls on the layout. OnPaint and NCPaint draw the selection outline and grab points,
 * while UpdateFrame and FixupBorder reapply border style, caption buttons and padding when the
 * layout's editable state changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Drawing.Drawing2D;
using DevExpress.XtraEditors;
using Console.Shared;
using Blue.Windows;

namespace Console
{
    public partial class ChildForm : BaseForm, Shared.IConsolePanelHost
    {
        /// <summary>
        /// Carries the remainder between the raw drag position and the last snapped position during
        /// one move, so snapping follows the accumulated mouse motion; both offsets are reset to
        /// zero when the move or size loop ends.
        /// </summary>
        private Point _ptOffsetTopLeft = new Point(0, 0);
        private Point _ptOffsetBottomRight = new Point(0, 0);

        /// <summary>
        /// The hosted control, null until UpdatePanel sets it; DisplayName casts it to
        /// ConsolePanelBase and dereferences the result, so it must be one when that property is
        /// used.
        /// </summary>
        public UserControl Panel = null;

        /// <summary>
        /// Native calls used to post and send window messages, drop mouse capture before starting a
        /// system move, and paint or redraw the non-client frame.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern Int32 PostMessage(IntPtr handle, Int32 msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern Int32 SendMessage(IntPtr handle, Int32 msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern IntPtr SetCapture(IntPtr handle);
        [DllImport("user32.dll")]
        private static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowDC(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);

        /// <summary>
        /// Field order must match the native left, top, right, bottom rectangle, because it is
        /// marshalled straight from and back to the LParam of the moving and sizing messages.
        /// </summary>
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        } // end struct RECT

        /// <summary>
        /// Layout must match the native position structure, since the position-changing handler
        /// reads it from LParam, changes flags and writes it back in place.
        /// </summary>
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public uint flags;
        }

        /// <summary>
        /// Read through .Value in DoDockChanged, so it must stay non-null; when true, each form
        /// that loads gets its own StickyWindow.
        /// </summary>
        public static bool? m_bStickyWindows = false; // now deprecated and now just disables sticky windows
        /// <summary>
        /// Created in DoDockChanged and released when the window handle is destroyed.
        /// </summary>
        private StickyWindow StickyWindow = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ChildForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(333, 267);
            this.Name = "ChildForm";
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// True only between the enter and exit messages of a system move or size loop.
        /// </summary>
        public bool InteractivelyMovingResizing { get; set; }
        public Rectangle DragBoundsStart { get; set; }

        /// <summary>
        /// When false, caption hits are turned into a zero result, so the window cannot be dragged
        /// by its caption; UpdateFrame sets it from the layout's Editable flag.
        /// </summary>
        private bool _Movable = true;
        public bool Movable
        {
            set { _Movable = value;  }
        }

        /// <summary>
        /// Padding is captured after InitializeComponent so FixupBorder can restore it once design
        /// mode stops hiding the border.
        /// </summary>
        public ChildForm()
        {
            InitializeComponent();
            Load += new EventHandler(ChildForm_Load);
            this.HandleDestroyed += ChildForm_HandleDestroyed;
            LocationChanged += ChildForm_Moved;
            SizeChanged += ChildForm_Moved;

            LookAndFeel.SetSkinStyle(Shared.Defaults.SkinAP);
            _paddingOriginal = Padding;
        }

        /// <summary>
        /// Hooked to both LocationChanged and SizeChanged, so connector handles follow any move or
        /// resize of this window; nothing happens while no handles are attached.
        /// </summary>
        private void ChildForm_Moved(object sender, EventArgs e)
        {
            if(ConnectorHandles != null)
                ConnectorHandles.OnMoved(true);
        }

        /// <summary>
        /// Drops the sticky-window hook and removes the panel from AutomatedProperties when the
        /// handle goes away.
        /// </summary>
        private void ChildForm_HandleDestroyed(object sender, EventArgs e)
        {
            if (StickyWindow != null)
            {
                StickyWindow.ReleaseHandle();
                StickyWindow = null;
            }

            AutomatedProperties.Remove(Panel as IAutomationSupport);
        }

        /// <summary>
        /// Null whenever this form is not parented in a LayoutForm; several members below
        /// dereference it directly and so need the form already placed in a layout.
        /// </summary>
        public Shared.IConsoleApp MainFrame
        {
            get
            {
                LayoutForm l = Parent as LayoutForm;
                if (l == null)
                    return null;
                return l.MainFrame;
            }
        }

        /// <summary>
        /// The setter stores the raw name on the panel but shows the translated name as the window
        /// caption.
        /// </summary>
        public String DisplayName
        {
            get { return (Panel as Shared.ConsolePanelBase).DisplayName; }
            set
            {
                Shared.ConsolePanelBase p = Panel as Shared.ConsolePanelBase;
                p.DisplayName = value;
                Text = Shared.Translate.TranslateString(p.DisplayName);
            }
        }

        public LayoutForm ParentLayout => Parent as LayoutForm;

        /// <summary>
        /// Replaces the hosted control: the old one is removed from the layout's panel list before
        /// it leaves Controls. With a null uc the old panel is removed and AddConsolePanel still
        /// receives null. With an XML node, width and height come from the saved element, falling
        /// back to the current desktop bounds; without one, the window is grown by the frame
        /// thickness so the client area equals the control size.
        /// </summary>
        public void UpdatePanel(Control uc, XmlNode n)
        {
            if (Panel != null)
            {
                ParentLayout.RemoveConsolePanel(Panel as Shared.IConsolePanel);
                Controls.Remove(Panel);
                Panel = null;
            }
            IConsolePanel icp = uc as IConsolePanel;

            if (uc != null)
            {
                if (icp != null)
                {
                    // Needs MainFrame and ParentLayout, so the form must be parented before a
                    // panel is added.
                    icp.ReadOnly = MainFrame.ReadOnly;
                    icp.CircuitIndex = WinBC.GetCircuitIndex(ParentLayout.CircuitID);
                }
                ConsolePanelBase p;
                if (n != null) // layout load...size based on entity param setting of saved template (AP external form has is fixed size by layout template)
                {
                    Size s = new Size();
                    s.Width = Xml.ReadChildElement(n, "Width", DesktopBounds.Width);
                    s.Height = Xml.ReadChildElement(n, "Height", DesktopBounds.Height);
                    Size = s;

                    // Set after Size so the control fills the client area the new size produced.
                    uc.Bounds = ClientRectangle;
                }
                else // panel add...size based on the native size of the control
                {
                    // Frame thickness is window size minus client size; for example desktop
                    // 349x306 and client 333x267 give 16x39, so a 200x100 control yields a 216x139
                    // window whose client area is exactly 200x100.
                    Rectangle offset = ClientRectangle;

                    Size diff = (DesktopBounds.Size - offset.Size);

                    Size = uc.Bounds.Size + diff;
                }
                // Anchoring on all four sides makes the control follow every later resize of the
                // window.
                uc.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                Controls.Add(uc);
                Panel = uc as UserControl;

                p = uc as ConsolePanelBase;
                if (p != null)
                {
                    // ParentVisible and GroupID live on the parent of the panel's node; a missing
                    // GroupID becomes an empty string, and ParentVisible keeps its current value.
                    if (n != null && n.ParentNode != null)
                    {
                        p.ParentVisible = Xml.ReadChildElement(n.ParentNode, "ParentVisible", p.ParentVisible);
                        p.GroupID = Xml.ReadChildElement(n.ParentNode, "GroupID", "");
                    }

                    // Assigning through the property reapplies the translated caption for the new
                    // panel.
                    DisplayName = p.DisplayName;
                }
            }
            ParentLayout.AddConsolePanel(icp);
        }

        public void SubObjectsSelected(IEnumerable<Object> SubObjects)
        {
            MainFrame.SubObjectsSelected(SubObjects);
        }

        private void ChildForm_Load(object sender, EventArgs e)
        {
            DoDockChanged();
        }

        /// <summary>
        /// Runs on Load; with sticky windows enabled it attaches a StickyWindow that snaps within 5
        /// pixels and also while resizing, otherwise it only reconfigures one that already exists.
        /// </summary>
        public void DoDockChanged()
        {
            if (m_bStickyWindows.Value) // now we don't override based on user (don't want any undeterministic behavior due to layout changes during runtime). Disable in code instead if necessary.
            {
                StickyWindow = new Blue.Windows.StickyWindow(this);
            }
            // if it is ChildForm (not derived from form) windows need these properties
            if (StickyWindow != null)
            {
                StickyWindow.StickGap = 5;
                StickyWindow.StickOnResize = true;
            }
        }

        /// <summary>
        /// Grip regions in client coordinates, each _cGrip pixels deep; with a 333x267 client,
        /// BottomRight is (323,257,10,10) and TopCenter starts at x (333-10)/2 = 161 by integer
        /// division.
        /// </summary>
        private Rectangle TopEdge { get { return new Rectangle(0, 0, ClientSize.Width, _cGrip); } }
        private Rectangle LeftEdge { get { return new Rectangle(0, 0, _cGrip, ClientSize.Height); } }
        private Rectangle BottomEdge { get { return new Rectangle(0, ClientSize.Height - _cGrip, ClientSize.Width, _cGrip); } }
        private Rectangle RightEdge { get { return new Rectangle(ClientSize.Width - _cGrip, 0, _cGrip, ClientSize.Height); } }
        private Rectangle TopCenter { get { return new Rectangle((ClientSize.Width - _cGrip) / 2, 0, _cGrip, _cGrip); } }
        private Rectangle LeftMiddle { get { return new Rectangle(0, (ClientSize.Height - _cGrip) / 2, _cGrip, _cGrip); } }
        private Rectangle BottomCenter { get { return new Rectangle((ClientSize.Width - _cGrip) / 2, ClientSize.Height - _cGrip, _cGrip, _cGrip); } }
        private Rectangle RightMiddle { get { return new Rectangle(ClientSize.Width - _cGrip, (ClientSize.Height - _cGrip) / 2, _cGrip, _cGrip); } }
        private Rectangle TopLeft { get { return new Rectangle(0, 0, _cGrip, _cGrip); } }
        private Rectangle TopRight { get { return new Rectangle(ClientSize.Width - _cGrip, 0, _cGrip, _cGrip); } }
        private Rectangle BottomLeft { get { return new Rectangle(0, ClientSize.Height - _cGrip, _cGrip, _cGrip); } }
        private Rectangle BottomRight { get { return new Rectangle(ClientSize.Width - _cGrip, ClientSize.Height - _cGrip, _cGrip, _cGrip); } }

        /// <summary>
        /// Set on a non-client left press and cleared on button up or by the first
        /// position-changing message that follows.
        /// </summary>
        bool _IsNcLButtonDown = false;
        /// <summary>
        /// Hit-test codes returned from WndProc so that a press on that grip starts a resize from
        /// the matching side or corner.
        /// </summary>
        const int HTLEFT = 10;
        const int HTRIGHT = 11;
        const int HTTOP = 12;
        const int HTTOPLEFT = 13;
        const int HTTOPRIGHT = 14;
        const int HTBOTTOM = 15;
        const int HTBOTTOMLEFT = 16;
        const int HTBOTTOMRIGHT = 17;

        const int _cGrip = 10;      // Grip size        


        /// <summary>
        /// The padding the form had after construction, restored by FixupBorder when borders are
        /// shown.
        /// </summary>
        Padding _paddingOriginal;

        /// <summary>
        /// May be null; when set, it is told about every move and resize.
        /// </summary>
        public ConnectorDraw.CDWindowHandles ConnectorHandles;

        protected override void WndProc(ref Message m)
        {
            // The base procedure computes the hit-test code first; the branch then overrides
            // m.Result and returns early so the base is not run a second time at the end.
            if (0x84 == m.Msg)
            {
                base.WndProc(ref m);
                int ht = m.Result.ToInt32();
                bool RO = false;

                if(MainFrame != null && MainFrame.ReadOnly)
                    RO = true;

                // Holding Alt with the left button pressed turns any point into the caption, so
                // the window can be dragged from anywhere.
                if (ModifierKeys.HasFlag(Keys.Alt) && Control.MouseButtons.HasFlag(MouseButtons.Left))
                {
                    m.Result = new IntPtr(HTCAPTION);
                    ht = m.Result.ToInt32();
                }

                // Caption drags are refused by returning zero when the main frame is read-only or
                // the form is not movable.
                if (HTCAPTION == ht)
                {
                    if(RO || !_Movable)
                        m.Result = IntPtr.Zero;
                }
                else if (1 == ht || 18 == ht)
                {
                    // Only in editable design mode with hidden panel borders. Corners are tested
                    // before midpoints and midpoints before edge strips because the regions
                    // overlap: with a 333x267 client, (330,5) lies in TopRight and RightEdge and
                    // becomes a top-right resize, while (330,50) misses every grip square, falls
                    // in RightEdge and becomes a caption drag, so plain edges move the panel
                    // rather than resize it.
                    if (AppInfo.DesignMode == true && !RO && (ParentLayout.ShowPanelBorder == false))
                    {
                        Point ptPosition = PointToClient(Cursor.Position);

                        if (BottomRight.Contains(ptPosition))
                            m.Result = new IntPtr(HTBOTTOMRIGHT);
                        else if (TopRight.Contains(ptPosition))
                            m.Result = new IntPtr(HTTOPRIGHT);
                        else if (TopLeft.Contains(ptPosition))
                            m.Result = new IntPtr(HTTOPLEFT);
                        else if (BottomLeft.Contains(ptPosition))
                            m.Result = new IntPtr(HTBOTTOMLEFT);
                        else if (RightMiddle.Contains(ptPosition))
                            m.Result = new IntPtr(HTRIGHT);
                        else if (LeftMiddle.Contains(ptPosition))
                            m.Result = new IntPtr(HTLEFT);
                        else if (BottomCenter.Contains(ptPosition))
                            m.Result = new IntPtr(HTBOTTOM);
                        else if (TopCenter.Contains(ptPosition))
                            m.Result = new IntPtr(HTTOP);
                        else if (RightEdge.Contains(ptPosition))
                            m.Result = new IntPtr(HTCAPTION);
                        else if (BottomEdge.Contains(ptPosition))
                            m.Result = new IntPtr(HTCAPTION);
                        else if (LeftEdge.Contains(ptPosition))
                            m.Result = new IntPtr(HTCAPTION);
                        else if (TopEdge.Contains(ptPosition))
                            m.Result = new IntPtr(HTCAPTION);
                    }


                }
                return;
            }
            else if (0xA4 == m.Msg) // WM_NCRBUTTONDOWN
            {
                // At run time any non-client right click is handled; in design mode only when this
                // panel is already selected.
                ConsolePanelBase cb_ = Panel as ConsolePanelBase;
                if ((!AppInfo.DesignMode) || (cb_ != null && cb_.Selected))
                {
                    LayoutForm lf = ParentLayout;
                    // At run time every selected panel is cleared first so only this one stays
                    // selected before the context menu opens.
                    if (!AppInfo.DesignMode && cb_ != null)
                    {
                        foreach (ChildForm cf in lf.SelectedPanels)
                            (cf.Panel as ConsolePanelBase).Selected = false;
                        cb_.Selected = true;
                    }
                    if (lf != null) lf.Panel_ContextMenu(this, new EventArgs()); // if user selected via small context in design mode, use the parent for main context menu
                }
            }
            else if (WM_NCLBUTTONDOWN == m.Msg)
            {
                // A non-client left press activates this panel with no sub-object; with Alt in
                // borderless design mode, capture is dropped and a system move command is posted,
                // so the drag runs in the window manager's move loop.
                _IsNcLButtonDown = true;
                MainFrame.PanelActivated(Panel, null);
                if (AppInfo.DesignMode && ModifierKeys.HasFlag(Keys.Alt) && !ParentLayout.ShowPanelBorder)
                {
                    ReleaseCapture();
                    SendMessage(this.Handle, WM_SETCURSOR, new IntPtr(WM_NCLBUTTONDOWN), new IntPtr(0x2000002));
                    PostMessage(this.Handle, WM_SYSCOMMAND, (IntPtr)0xF010, (IntPtr)0); // SC_MOVE
                }
            }
            else if ((WM_LBUTTONUP == m.Msg) || (WM_NCLBUTTONUP == m.Msg))
            {
                // Any left button release ends the pending non-client press.
                _IsNcLButtonDown = false;
            }
            else if (WM_ENTERSIZEMOVE == m.Msg)
            {
                // The layout is told a drag started, receiving this form only when its panel is
                // selected, otherwise null.
                InteractivelyMovingResizing = true;
                ConsolePanelBase cb = Panel as ConsolePanelBase;
                ParentLayout.PanelMoveResizeBegin((cb != null && cb.Selected) ? this : null);
            }
            else if (WM_EXITSIZEMOVE == m.Msg)
            {
                // Offsets are reset so the next drag snaps from a clean state.
                ParentLayout.PanelMoveResizeEnd();
                InteractivelyMovingResizing = false;
                _ptOffsetTopLeft = new Point(0, 0);
                _ptOffsetBottomRight = new Point(0, 0);
            }
            else if (WM_PARENTNOTIFY == m.Msg)
            {
                // WParam carries the child's mouse message. The condition passes right presses
                // always and left presses only in design mode.
                int child_msg = m.WParam.ToInt32();
                ConsolePanelBase cb = Panel as ConsolePanelBase;

                if ((WM_LBUTTONDOWN != child_msg || AppInfo.DesignMode)
                    && (child_msg == WM_LBUTTONDOWN || child_msg == WM_RBUTTONDOWN))
                {
                    // Alt plus left press in borderless design mode is reposted as a non-client
                    // caption press, so dragging from inside the panel moves the window; returning
                    // skips the base handling.
                    if (WM_LBUTTONDOWN == child_msg && AppInfo.DesignMode && ModifierKeys.HasFlag(Keys.Alt) && !ParentLayout.ShowPanelBorder)
                    {
                        ReleaseCapture();
                        PostMessage(this.Handle, WM_NCLBUTTONDOWN, (IntPtr)HTCAPTION, m.LParam);
                        return;
                    }
                    else
                    {
                        Object subObject = null;
                        // LParam holds the point relative to this form; it is converted to screen
                        // coordinates to find the sub-object under the click.
                        Point pt = new Point(m.LParam.ToInt32());

                        subObject =
                            Shared.PanelItemHelper.GetConsoleBrowsableObjectAtPoint(Panel,
                                PointToScreen(pt));

                        // Activation uses the right button at run time and the left button in
                        // design mode; a right press in design mode on a selected panel opens the
                        // layout's context menu instead.
                        if ((child_msg == WM_RBUTTONDOWN && !AppInfo.DesignMode)
                            || (child_msg == WM_LBUTTONDOWN && AppInfo.DesignMode))
                        {
                            MainFrame.PanelActivated(Panel, subObject); // if design mode use left click, if runtime use right
                        }
                        else if ((WM_RBUTTONDOWN == child_msg) && cb != null && cb.Selected) // small context panel right click
                        {
                            ParentLayout.Panel_ContextMenu(this, new EventArgs());
                        }
                    }
                }
            }
            else if (WM_SETCURSOR == m.Msg)
            {
                // The low word of LParam is the hit-test code; over the caption with borders
                // hidden the move cursor is shown, and a result of 1 with an early return stops
                // default cursor handling.
                int ht = (int)m.LParam & 0xffff;

                if (HTCAPTION == ht && !ParentLayout.ShowPanelBorder)
                {
                    Cursor.Current = Cursors.SizeAll;
                    m.Result = new IntPtr(1);
                    return;
                }
            }
            else if (WM_MOVING == m.Msg)
            {
                // The proposed screen rectangle is turned into layout client coordinates and then
                // shifted by the scroll position so it is measured in content coordinates.
                if (AppInfo.DesignMode) // fix controls borders in runtime mode (snapto logic makes movement bouncy)
                {
                    RECT rc = (RECT)Marshal.PtrToStructure(m.LParam, typeof(RECT));
                    Rectangle r = Rectangle.FromLTRB(rc.Left, rc.Top, rc.Right, rc.Bottom);
                    Rectangle rcLayout = ParentLayout.RectangleToClient(r);
                    rcLayout.Offset(-ParentLayout.AutoScrollPosition.X, -ParentLayout.AutoScrollPosition.Y);

                    Point ptNewLocation = rcLayout.Location;

                    if (ParentLayout.SnapToGrid)
                    {

                        // Math.Round rounds halves to even, so with spacing 10 a left of 25 snaps
                        // to 20 and 35 to 40. With zero offset, left 23 snaps to 20 and the offset
                        // becomes 23 + 0 - 20 = 3; a following left of 21 gives 24, snaps to 20,
                        // and the offset becomes 4.
                        ptNewLocation.X = (int)(Math.Round((double)(rcLayout.Left + _ptOffsetTopLeft.X) / ParentLayout.SnapGridSpacing)) * ParentLayout.SnapGridSpacing;
                        ptNewLocation.Y = (int)(Math.Round((double)(rcLayout.Top + _ptOffsetTopLeft.Y) / ParentLayout.SnapGridSpacing)) * ParentLayout.SnapGridSpacing;

                        _ptOffsetTopLeft.X = rcLayout.Location.X + _ptOffsetTopLeft.X - ptNewLocation.X;
                        _ptOffsetTopLeft.Y = rcLayout.Location.Y + _ptOffsetTopLeft.Y - ptNewLocation.Y;
                    }

                    // Clamping keeps the panel from being dragged past the top or left of the
                    // layout content.
                    ptNewLocation.X = Math.Max(0, ptNewLocation.X);
                    ptNewLocation.Y = Math.Max(0, ptNewLocation.Y);

                    rcLayout.Location = ptNewLocation;
                    // Scroll offset is restored and the rectangle converted back to screen
                    // coordinates, then written into LParam so the window manager uses the
                    // adjusted position.
                    rcLayout.Offset(ParentLayout.AutoScrollPosition);

                    r = ParentLayout.RectangleToScreen(rcLayout);
                    rc.Left = r.Left;
                    rc.Top = r.Top;
                    rc.Right = r.Right;
                    rc.Bottom = r.Bottom;
                    Marshal.StructureToPtr(rc, m.LParam, true);

                    (Panel as ConsolePanelBase)?.NotifyPropertyChanged("PanelLocation");
                }
            }
            else if (WM_SIZING == m.Msg)
            {
                // Both corners snap independently with no carried offset, then are clamped so the
                // panel keeps a minimum size of gridGap. With spacing 20 the gap is max(20, 10) =
                // 20; a left of 95 against a right of 100 snaps to 100 but is clamped to min(100,
                // 80) = 80.
                if (AppInfo.DesignMode) // fix controls borders in runtime mode (snapto logic makes control flicker)
                {
                    int side = m.WParam.ToInt32();
                    RECT rc = (RECT)Marshal.PtrToStructure(m.LParam, typeof(RECT));
                    Rectangle r = Rectangle.FromLTRB(rc.Left, rc.Top, rc.Right, rc.Bottom);
                    Rectangle rcLayout = ParentLayout.RectangleToClient(r);
                    rcLayout.Offset(-ParentLayout.AutoScrollPosition.X, -ParentLayout.AutoScrollPosition.Y);
                    Point ptNewTopLeftCorner = rcLayout.Location;
                    Point ptNewBottomRightCorner = new Point(rcLayout.Right, rcLayout.Bottom);

                    if (ParentLayout.SnapToGrid)
                    {
                        ptNewTopLeftCorner.X = (int)(Math.Round((double)rcLayout.Left / ParentLayout.SnapGridSpacing)) * ParentLayout.SnapGridSpacing;
                        ptNewTopLeftCorner.Y = (int)(Math.Round((double)rcLayout.Top / ParentLayout.SnapGridSpacing)) * ParentLayout.SnapGridSpacing;

                        ptNewBottomRightCorner.X = (int)(Math.Round((double)rcLayout.Right / ParentLayout.SnapGridSpacing)) * ParentLayout.SnapGridSpacing;
                        ptNewBottomRightCorner.Y = (int)(Math.Round((double)rcLayout.Bottom / ParentLayout.SnapGridSpacing)) * ParentLayout.SnapGridSpacing;
                    }

                    ptNewTopLeftCorner.X = Math.Max(ptNewTopLeftCorner.X, 0);
                    ptNewTopLeftCorner.Y = Math.Max(ptNewTopLeftCorner.Y, 0);

                    int gridGap = ParentLayout.SnapToGrid ? Math.Max(ParentLayout.SnapGridSpacing, _cGrip) : _cGrip;
                    ptNewTopLeftCorner.X = Math.Min(ptNewTopLeftCorner.X, rcLayout.Right - gridGap);
                    ptNewTopLeftCorner.Y = Math.Min(ptNewTopLeftCorner.Y, rcLayout.Bottom - gridGap);

                    ptNewBottomRightCorner.X = Math.Max(ptNewBottomRightCorner.X, rcLayout.Left + gridGap);
                    ptNewBottomRightCorner.Y = Math.Max(ptNewBottomRightCorner.Y, rcLayout.Top + gridGap);

                    // Only the edges named by the drag side take the snapped values; the rest keep
                    // the proposed ones, and an unknown side leaves the rectangle as proposed.
                    switch (side)
                    {
                        case WMSZ_LEFT: // Moving the left border
                            rcLayout = Rectangle.FromLTRB(ptNewTopLeftCorner.X, rcLayout.Top, rcLayout.Right, rcLayout.Bottom);
                            break;
                        case WMSZ_RIGHT: // Moving the right border
                            rcLayout = Rectangle.FromLTRB(rcLayout.Left, rcLayout.Top, ptNewBottomRightCorner.X, rcLayout.Bottom);
                            break;
                        case WMSZ_TOP: // Moving the top border
                            rcLayout = Rectangle.FromLTRB(rcLayout.Left, ptNewTopLeftCorner.Y, rcLayout.Right, rcLayout.Bottom);
                            break;
                        case WMSZ_TOPLEFT:
                            rcLayout = Rectangle.FromLTRB(ptNewTopLeftCorner.X, ptNewTopLeftCorner.Y, rcLayout.Right, rcLayout.Bottom);
                            break;
                        case WMSZ_TOPRIGHT:
                            rcLayout = Rectangle.FromLTRB(rcLayout.Left, ptNewTopLeftCorner.Y, ptNewBottomRightCorner.X, rcLayout.Bottom);
                            break;
                        case WMSZ_BOTTOM:
                            rcLayout = Rectangle.FromLTRB(rcLayout.Left, rcLayout.Top, rcLayout.Right, ptNewBottomRightCorner.Y);
                            break;
                        case WMSZ_BOTTOMLEFT:
                            rcLayout = Rectangle.FromLTRB(ptNewTopLeftCorner.X, rcLayout.Top, rcLayout.Right, ptNewBottomRightCorner.Y);
                            break;
                        case WMSZ_BOTTOMRIGHT:
                            rcLayout = Rectangle.FromLTRB(rcLayout.Left, rcLayout.Top, ptNewBottomRightCorner.X, ptNewBottomRightCorner.Y);
                            break;
                    }

                    // Converted back exactly as in the move branch, then the panel's location and
                    // size are reported as changed.
                    rcLayout.Offset(ParentLayout.AutoScrollPosition);
                    r = ParentLayout.RectangleToScreen(rcLayout);
                    rc.Left = r.Left;
                    rc.Top = r.Top;
                    rc.Right = r.Right;
                    rc.Bottom = r.Bottom;
                    Marshal.StructureToPtr(rc, m.LParam, true);
                    var p = Panel as ConsolePanelBase;
                    p?.NotifyPropertyChanged("PanelLocation");
                    p?.NotifyPropertyChanged("PanelSize");
                }

            }
            else if (WM_WINDOWPOSCHANGING == m.Msg) // when control container is sticky to parent, allow moving it only when moving parent
            {
                // Only the first position change after a non-client left press is altered: bit 0x4
                // is added to the flags and the structure written back, and the flag is cleared so
                // later changes pass through untouched.
                if (_IsNcLButtonDown)
                {
                    WINDOWPOS pos = (WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(WINDOWPOS));

                    pos.flags |= 0x4;
                    Marshal.StructureToPtr(pos, m.LParam, false);
                    _IsNcLButtonDown = false;
                }
            }

            // Every branch except the early returns still reaches default processing here.
            base.WndProc(ref m);

            // After default painting of the frame, and only in design mode with panel borders
            // shown and this panel selected, the frame is overdrawn with the selection rectangle.
            if (( (m.Msg == WM_NCPAINT) || (m.Msg == 33))
                && (AppInfo.DesignMode == true) && (ParentLayout.ShowPanelBorder == true) // Hide border only in design mode
                && Panel != null && SelectionMgr.IsSelected(Panel))
                NCPaint(ref m);
        }

        /// <summary>
        /// In design mode the padding is 2 on each side while borders are hidden, otherwise the
        /// constructor's padding. Each caption button flag is toggled twice, leaving its value
        /// unchanged but rebuilding the frame buttons, and an activation message with 1 repaints
        /// the caption as active.
        /// </summary>
        internal void FixupBorder()
        {
            if (AppInfo.DesignMode)
            {
                // don't know how to erase left/right/bottom, but at least remove the top
                if (ParentLayout.ShowPanelBorder != true)
                    Padding = new Padding(2, 2, 2, 2);
                else
                    Padding = _paddingOriginal;
            }

            //redraw _CloseBox because CloseBox == false doesn't delete the Close button control box.
            CloseBox = !CloseBox;
            HelpButton = !HelpButton;
            CloseBox = !CloseBox;
            HelpButton = !HelpButton;
            Handle.SendMessage(WM_NCACTIVATE, (IntPtr)1, IntPtr.Zero);
        }

        /// <summary>
        /// Caption buttons are assigned only when their value differs; Close needs an editable
        /// layout, Help needs editable or a modifiable template. Size is saved before the border
        /// style changes and restored afterwards, because changing the border style can change the
        /// window size.
        /// </summary>
        internal void UpdateFrame(bool bActive)
        {
            bool bEditable = ParentLayout.Editable;
            FormBorderStyle fbs = ParentLayout.GetChildBorder(bActive);

            if (CloseBox != bEditable)
                CloseBox = bEditable;

            bool bShowHelp = bEditable || ParentLayout.CanModifyTemplate;
            if(HelpButton != bShowHelp)
                HelpButton = bShowHelp;

            Size origSize = Size;
            FormBorderStyle = fbs;
            SetStyle(ControlStyles.ResizeRedraw, bEditable);

            Movable = bEditable;

            FixupBorder();

            if (Size != origSize)
                Size = origSize;
        }

        /// <summary>
        /// Draws eight green 5x5 squares centred on the corners and edge midpoints; for rc
        /// (1,1,331,265) the middle x is (1 + 332) / 2 = 166.
        /// </summary>
        private void DrawGrabPoints(Graphics g, Rectangle rc)
        {
            int nMiddleY = (rc.Top + rc.Bottom) / 2;
            int nMiddleX = (rc.Left + rc.Right) / 2;

            Point[] corners = 
                {
                    new Point(rc.Left, rc.Top),     // left top
                    new Point(nMiddleX, rc.Top),    // center top
                    new Point(rc.Right, rc.Top),    // right top
                    new Point(rc.Left, nMiddleY),   // left middle
                    new Point(rc.Right, nMiddleY),  // right middle
                    new Point(rc.Left, rc.Bottom),  // left bottom
                    new Point(nMiddleX, rc.Bottom),  // center bottom
                    new Point(rc.Right, rc.Bottom)  // right bottom
                };

            foreach (Point pt in corners)
            {
                Rectangle rcGrabPoint = new Rectangle(pt.X - 2, pt.Y - 2, 5, 5);
                g.FillRectangle(Brushes.Green, rcGrabPoint);
            }
        }

        /// <summary>
        /// In borderless design mode the outline is drawn inside the form: from a 333x267 form rc
        /// is (0,0,332,266), and when selected it shrinks to (1,1,331,265) so the 2-pixel solid pen
        /// and grab points stay visible; unselected panels get a 1-pixel dotted grey line.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ConsolePanelBase cb = Panel as ConsolePanelBase;
            if (AppInfo.DesignMode && ParentLayout.ShowPanelBorder == false && cb != null)
            {
                Rectangle rc = new Rectangle(0, 0, this.Width - 1, this.Height - 1);

                if (cb.Selected)
                {
                    rc.X += 1;
                    rc.Y += 1;
                    rc.Width -= 1;
                    rc.Height -= 1;
                }

                using (Pen pen = new Pen(cb.Selected == true ? Color.FromArgb(254, 205, 60) : Color.Gainsboro, cb.Selected ? 2 : 1))
                {
                    if (!cb.Selected)
                        pen.DashStyle = DashStyle.Dot;

                    e.Graphics.DrawRectangle(pen, rc);
                }

                if (cb.Selected)
                    DrawGrabPoints(e.Graphics, rc);
            }
        }

        /// <summary>
        /// Invalidates and repaints the frame at once instead of waiting for the next paint cycle.
        /// </summary>
        public void ForceRedrawFrame()
        {
            RedrawWindow(Handle, IntPtr.Zero, IntPtr.Zero, RDW_UPDATENOW | RDW_FRAME | RDW_INVALIDATE);

        }

        /// <summary>
        /// Draws on the whole-window DC so the yellow 2-pixel rectangle covers the frame, not just
        /// the client area. The Graphics is disposed before the DC is released because it was
        /// created from that DC.
        /// </summary>
        private void NCPaint(ref Message m)
        {
            IntPtr hWnd = m.HWnd;
            IntPtr hDC = GetWindowDC(hWnd);

            Graphics graphics = Graphics.FromHdc(hDC);

            Pen pen = new Pen(Color.Yellow, 2);

            var rc = new Rectangle(1, 1, this.Width - 2, this.Height - 2); 

            graphics.DrawRectangle(pen, rc);
            var cb = Panel as ConsolePanelBase;
            if (cb != null && cb.Selected && ParentLayout.ShowPanelBorder == false)
                DrawGrabPoints(graphics, rc);

            pen.Dispose();
            graphics.Dispose();
            ReleaseDC(m.HWnd, hDC);
        }

    }
}
