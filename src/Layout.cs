/*
 * Hosts a set of console panels, each a user control wrapped in a ChildForm, together with vector
 * connectors held in a ConnectorDraw scene, and reads and writes both as layout XML. Data updates,
 * UI refreshes, messages, circuit and read-only changes fan out to the panels registered in
 * ConsolePanels; the update loops and registration lock that list. In design mode, mouse, keyboard
 * and context-menu handlers select, drag, nudge, align, space, copy, cut, paste and delete panels
 * and connectors, and each edit becomes an IUndoItem handed to MainFrame.UndoManager, often inside
 * BatchBegin/BatchEnd. Moves rely on PanelMoveResizeBegin snapshotting every panel's
 * DragBoundsStart before the change, and on PanelMoveResizeEnd comparing against that snapshot
 * afterwards to record undo steps. Two coordinate spaces are in play: client coordinates of the
 * scrolled form, and layout coordinates with the scroll offset removed through DisplayRectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Xml;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using System.IO;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Reflection;
using Console.Shared;


namespace Console
{
	/// <summary>
	/// The form is itself an IConsolePanel, so a parent can drive it like a single panel while it
	/// relays the same calls to every hosted panel; IXmlNodeSerialize is served by ReadWrite.
	/// </summary>
	public class LayoutForm : DevExpress.XtraEditors.XtraForm, IXmlNodeSerialize, ICircuitSelect, IPermissionProvider, IConsolePanel
	{
        /// <summary>
        /// Panels that receive OnMessage, OnUpdateData, OnUpdateUI, CircuitIndex and ReadOnly. The
        /// update loops, AddConsolePanel, RemoveConsolePanel and the IsDirty accessors take
        /// lock(ConsolePanels), so those loops and registration are serialised against each other.
        /// </summary>
        public List<IConsolePanel> ConsolePanels = new List<IConsolePanel>();
        public IConsoleApp MainFrame;
        /// <summary>
        /// (-1,-1,-1,-1) marks a position that has not been set; PastePanelsHelper reads the same
        /// all-minus-one value as "no Position node".
        /// </summary>
        public Rectangle Position = new Rectangle(-1, -1, -1, -1);
        /// <summary>
        /// Empty until LoadFromXml or SetCircuit runs; LoadFromXml replaces an empty value with the
        /// circuit at index 0, and UpdateLayoutTitle appends it to the caption when it is
        /// non-empty.
        /// </summary>
        public string CircuitID = "";

        // Layout Property Vars
        private string _DisplayName = "";
        /// <summary>
        /// Fallback name for a new layout: GetDefaultFileName uses it only when DisplayName, with
        /// braces stripped, is empty.
        /// </summary>
        private string _OriginalFileName = "";
        /// <summary>
        /// Base name of the layout file, without folder or extension; empty means the layout has
        /// never been saved, which makes Save and the close prompt derive or ask for a name.
        /// </summary>
        private string _FileName = "";
        private bool _ShowPanelBorder = true;
        private bool _ShowCloseButton = true;
        internal string _WallpaperFile = "";
        private bool _Dockable = true;
        /// <summary>
        /// Group whose members may use the layout-securing permissions without the menu right;
        /// HasPermissionEx compares it with the current group name.
        /// </summary>
        private string _ModifyPropertiesGroup = "";
        private bool _ReadOnly;
        private bool _IsToolbar;
        /// <summary>
        /// Panel whose context menu was opened last (set in Panel_ContextMenu). It is the fixed
        /// reference for align and same-size commands and the subject of rename, properties,
        /// save-as-template and duplicate; outside design mode it is the only entry SelectedPanels
        /// returns.
        /// </summary>
        private ChildForm _TargetPanel;

        /// <summary>
        /// Hosted panels in stacking order: the end of the list is the front-most panel, matching
        /// MovePanel, RestoreZOrder and UndoPanelMoveFrontBack, and this is also the order in which
        /// SaveToXml writes panels.
        /// </summary>
        public List<ChildForm> Panels = new List<ChildForm>();
        /// <summary>
        /// Layout-level dirty flag, used outside design mode only; in design mode IsDirty reads the
        /// undo manager instead.
        /// </summary>
        public bool _IsDirty = false;
        /// <summary>
        /// Shared rename helper; its Renamed event is wired to Panel_Changed, so a rename marks the
        /// layout dirty.
        /// </summary>
        private ChildFormRename renamePanel = new ChildFormRename();

        /// <summary>
        /// Mode codes handed to AlignPanels, MakeSameSize and SpaceEvenly; they are only compared
        /// with one another.
        /// </summary>
        private int ALIGN_LEFT = 0;
        private int ALIGN_HORZ_CENTER = 1;
        private int ALIGN_RIGHT = 2;
        private int ALIGN_TOP = 3;
        private int ALIGN_VERT_CENTER = 4;
        private int ALIGN_BOTTOM = 5;
        private int SAME_SIZE_WIDTH = 6;
        private int SAME_SIZE_HEIGHT = 7;
        private int SAME_SIZE_BOTH = 8;
        private int SPACE_EVENLY_ACROSS = 9;
        private int SPACE_EVENLY_DOWN = 10;

        /// <summary>
        /// Connector scene for this layout; items are stored in layout coordinates and painted in
        /// OnPaintBackground under a translation for the current scroll.
        /// </summary>
        public ConnectorDraw Connectors;
        /// <summary>
        /// Created on the first paint and reused afterwards.
        /// </summary>
        private ConnectorDraw.DrawArgs _ConnectorDrawArgs = null;

        /// <summary>
        /// Scratch hit-test arguments shared by every mouse handler. X and Y keep the layout-space
        /// mouse-down point that StartConnectorDrag compares against, and HitHandle tells whether a
        /// resize handle rather than an item body was hit.
        /// </summary>
        private ConnectorDraw.HitTestArgs _ConnectorHitTest = new ConnectorDraw.HitTestArgs();
        /// <summary>
        /// Non-null only while connectors are dragged. LayoutForm_MouseMove creates it once the
        /// pointer leaves the 3-pixel dead zone, and PanelMoveResizeBegin creates it when a panel
        /// drag should carry selected connectors; mouse-up and PanelMoveResizeEnd clear it.
        /// </summary>
        private ConnectorDraw.DragHandler _ConnectorDrag = null;
        /// <summary>
        /// Connector under the pointer at the last left mouse-down, or null; a connector drag can
        /// only start while it is set.
        /// </summary>
        private ConnectorDraw.CDItem _ConnectorHitItem = null;
        private Rectangle _ConnectorRect = new Rectangle();
        /// <summary>
        /// Panel under the pointer while a connector handle is being resized; its window handles
        /// are added to Connectors temporarily so the endpoint can attach to it.
        /// </summary>
        ChildForm _ConnectorHoverPanel = null;
        /// <summary>
        /// Static, so every layout shares one cursor, built during the first design-mode
        /// construction.
        /// </summary>
        private static Cursor _ConnectorAddSelect = null;

        private BarButtonItem btnAddLine;
        private BarButtonItem btnAddCorner;
        private BarButtonItem btnAddVSCurve;
        private BarButtonItem btnAddHSCurve;
        private BarButtonItem btnAddImage;

        /// <summary>
        /// Rubber-band corners in client coordinates. Point.Empty stands for "not set", so a press
        /// exactly at (0,0) reads as no press.
        /// </summary>
        private Point _posDragSelStart = Point.Empty;
        private Point _posDragSelEnd = Point.Empty;
        /// <summary>
        /// True while a scrollbar thumb is being dragged; OnUpdateData and OnUpdateUI return early
        /// during that time.
        /// </summary>
        private bool _bSuspendUpdate;
        /// <summary>
        /// True from the first arrow-key press until its key-up, so a run of nudges forms one
        /// PanelMoveResizeBegin/End pair and therefore one undo batch.
        /// </summary>
        private bool _bMovingViaArrowKey = false;
        /// <summary>
        /// Grid pitch in pixels; the setter clamps it to at least 1, so the modulo arithmetic in
        /// MovePanels and OnPaintBackground never divides by zero.
        /// </summary>
        private int _SnapGridSpacing = 10;
        private bool _ShowInvisiblePanels = false;
        private bool _ShowSnapGrid = false;
        private bool _SnapToGrid = false;
        /// <summary>
        /// Recomputed by UpdateChildFrames from read-only mode and the "AP: Manage Panels"
        /// permission; GetChildBorder gives bordered panels a sizable frame only while it is true.
        /// </summary>
        internal bool Editable = true;
        /// <summary>
        /// Marks a layout from the external folder; HasPermissionEx then refuses the three
        /// layout-securing permissions.
        /// </summary>
        private bool _External = false;

        /// <summary>
        /// Client point where the next paste should land, captured when the layout menu opens or on
        /// a drop; when null, GetPasteLocation anchors the pasted set at _ptPasteDefault.
        /// </summary>
        private Point? _ptPaste = null;
        private readonly Point _ptPasteDefault = new Point(20, 20);

        /// <summary>
        /// Wires up the form. Design-mode-only parts (the connector creation submenu, and mouse
        /// handlers for selecting and dragging) are added here, while run mode hides the editing
        /// items and tracks scrolling instead.
        /// </summary>
        public LayoutForm(IConsoleApp _MainFrame)
		{
            MainFrame = _MainFrame;
            InitializeComponent();

            Connectors = new ConnectorDraw();
            Connectors.Control = this;
            this.DoubleBuffered = true;

            if (AppInfo.DesignMode)
            {
                string strName;

                // Each connector class is expected to carry a DisplayNameAttribute; its text
                // becomes the menu caption.
                strName = ((typeof(ConnectorDraw.CDLine).GetCustomAttribute(typeof(DisplayNameAttribute))) as DisplayNameAttribute).DisplayName;
                btnAddLine = new BarButtonItem(barManager1, strName);
                // All five items share OnAddConnector, which tells them apart by comparing
                // args.Item with these fields.
                btnAddLine.ItemClick += OnAddConnector;
                btnNewConnector.AddItem(btnAddLine);

                strName = ((typeof(ConnectorDraw.CDCorner).GetCustomAttribute(typeof(DisplayNameAttribute))) as DisplayNameAttribute).DisplayName;
                btnAddCorner = new BarButtonItem(barManager1, strName);
                btnAddCorner.ItemClick += OnAddConnector;
                btnNewConnector.AddItem(btnAddCorner);

                strName = ((typeof(ConnectorDraw.CDVSCurve).GetCustomAttribute(typeof(DisplayNameAttribute))) as DisplayNameAttribute).DisplayName;
                btnAddVSCurve = new BarButtonItem(barManager1, strName);
                btnAddVSCurve.ItemClick += OnAddConnector;
                btnNewConnector.AddItem(btnAddVSCurve);

                strName = ((typeof(ConnectorDraw.CDHSCurve).GetCustomAttribute(typeof(DisplayNameAttribute))) as DisplayNameAttribute).DisplayName;
                btnAddHSCurve = new BarButtonItem(barManager1, strName);
                btnAddHSCurve.ItemClick += OnAddConnector;
                btnNewConnector.AddItem(btnAddHSCurve);

                strName = ((typeof(ConnectorDraw.CDImage).GetCustomAttribute(typeof(DisplayNameAttribute))) as DisplayNameAttribute).DisplayName;
                btnAddImage = new BarButtonItem(barManager1, strName);
                btnAddImage.ItemClick += OnAddConnector;
                btnNewConnector.AddItem(btnAddImage);

                // Built once per process because _ConnectorAddSelect is static; red pixels become
                // transparent and the hotspot sits at (2,2).
                if (null == _ConnectorAddSelect)
                {
                    Bitmap bmp = Resources.AddSelect;
                    bmp.MakeTransparent(Color.Red);
                    _ConnectorAddSelect = CursorHelper.CreateCursor(bmp, 2, 2);
                }
            }
            else
            {
                // Outside design mode connectors cannot be added, so the submenu is hidden.
                btnNewConnector.Visibility = BarItemVisibility.Never;
            }

            // Accepts drags that carry "CF_ADDPANEL" data; OnDrag offers the copy effect and
            // OnDrop pastes at the drop point.
            AllowDrop = true;
            DragOver += LayoutForm_OnDrag;
            DragEnter += LayoutForm_OnDrag;
            DragDrop += LayoutForm_OnDrop;

            Activated += LayoutForm_Activated;
            Deactivate += LayoutForm_Deactivate;

            // menuMoveToTop and menuMoveToBottom share one handler, which reads the direction from
            // the clicked item.
            menuRename.ItemClick += new ItemClickEventHandler(menuRename_ItemClick);
            menuMoveToBottom.ItemClick += new ItemClickEventHandler(menuMoveZOrder_ItemClick);
            menuMoveToTop.ItemClick += new ItemClickEventHandler(menuMoveZOrder_ItemClick);
            menuProperties.ItemClick += new ItemClickEventHandler(menuProperties_ItemClick);
            menuNewPanel.ItemClick += new ItemClickEventHandler(menuNewPanel_ItemClick);
            menuSaveAsTemplate.ItemClick += new ItemClickEventHandler(menuSaveAsTemplate_ItemClick);
            renamePanel.Renamed += new EventHandler(Panel_Changed);
            FormClosed += new FormClosedEventHandler(LayoutForm_FormClosed);
            Shown += new EventHandler(LayoutForm_Shown);

            // A read-only application removes the caption buttons from the layout window.
            if (MainFrame.ReadOnly)
            {
                ControlBox = false;
            }

            menuAlignLeft.ItemClick += new ItemClickEventHandler(menuAlignLeft_ItemClick);
            menuAlignCenter.ItemClick += new ItemClickEventHandler(menuAlignCenter_ItemClick);
            menuAlignRight.ItemClick += new ItemClickEventHandler(menuAlignRight_ItemClick);
            menuAlignTop.ItemClick += new ItemClickEventHandler(menuAlignTop_ItemClick);
            menuAlignMiddle.ItemClick += new ItemClickEventHandler(menuAlignMiddle_ItemClick);
            menuAlignBottom.ItemClick += new ItemClickEventHandler(menuAlignBottom_ItemClick);

            menuMakeSameSizeWidth.ItemClick += new ItemClickEventHandler(menuMakeSameSizeWidth_ItemClick);
            menuMakeSameSizeHeight.ItemClick += new ItemClickEventHandler(menuMakeSameSizeHeight_ItemClick);
            menuMakeSameSizeBoth.ItemClick += new ItemClickEventHandler(menuMakeSameSizeBoth_ItemClick);

            menuSpaceEvenlyAcross.ItemClick += new ItemClickEventHandler(menuSpaceEvenlyAcross_ItemClick);
            menuSpaceEvenlyDown.ItemClick += new ItemClickEventHandler(menuSpaceEvenlyDown_ItemClick);

            // The Dummy Panel it's a hack.  We need to serialize the panels with the exact size they are
            // shown in the layout.  Setting autosize to false causes too many problems.  This panel
            // will be the same size as the layout window and as we don't add it to the Panels collection
            // it never gets serialized to an xml file.  Now every panel will be sized relative to this dummy
            // hence the exact size and location that it had originally.
            if (null == DummyPanel)
            {
                // The dummy sits at (-100,-100) with zero size and is inserted at Controls index
                // 0; AddPanel later puts each new panel at index 0, in front of it.
                _DummyPanel = new ChildForm();
                DummyPanel.TopLevel = false;
                DummyPanel.Bounds = new Rectangle(-100, -100, 0, 0);
                DummyPanel.Show();
                Controls.Add(DummyPanel);
                Controls.SetChildIndex(DummyPanel, 0);
            }

            // Only design mode hooks the raw mouse events and the popup query that swaps in the
            // connector menu.
            if (AppInfo.DesignMode)
            {
                menuDuplicate.Visibility = BarItemVisibility.Never;

                MouseDown += LayoutForm_MouseDown;
                MouseUp += LayoutForm_MouseUp;
                MouseMove += LayoutForm_MouseMove;
                barManager1.QueryShowPopupMenu += BarManager1_QueryShowPopupMenu;
            }
            else
            {
                // In run mode the editing commands are hidden, and scroll events drive
                // _bSuspendUpdate.
                menuRemove.Visibility = menuCut.Visibility = menuCopy.Visibility = menuPaste.Visibility = BarItemVisibility.Never;
                Scroll += LayoutForm_Scroll;
            }
        }

        public string Module
        {
            get; set;
        }

        /// <summary>
        /// Forwards a message to every registered panel; SendPanelMessage does the same under the
        /// ConsolePanels lock.
        /// </summary>
        public void OnMessage(string Message)
        {
            foreach (IConsolePanel cp in ConsolePanels)
            {
                cp.OnMessage(Message);
            }
        }

        /// <summary>
        /// Write-only; pushes one circuit index to every panel without changing CircuitID, whereas
        /// SetCircuit changes both.
        /// </summary>
        public int CircuitIndex
        {
            set
            {
                foreach (IConsolePanel cp in ConsolePanels)
                {
                    cp.CircuitIndex = value;
                }
            }
        }

        /// <summary>
        /// The layout supplies no actions menu of its own.
        /// </summary>
        public PopupMenu Actions
        {
            get { return null; }
        }

        /// <summary>
        /// Setting it pushes the flag to each panel registered at that moment; AddConsolePanel does
        /// not apply it to panels added later.
        /// </summary>
        public bool ReadOnly
        {
            get { return _ReadOnly; }
            set
            {
                _ReadOnly = value;
                foreach (IConsolePanel cp in ConsolePanels)
                {
                    cp.ReadOnly = _ReadOnly;
                }
            }
        }

        public bool IsToolbar
        {
            get { return _IsToolbar; }
            set { _IsToolbar = value; }
        }

        /// <summary>
        /// A dropped payload is pasted with its top-left corner at the drop point; SelectOne=true
        /// means a payload with several panels first asks which one to add. Any exception,
        /// including missing drop data, ends in an error box instead of propagating.
        /// </summary>
        private void LayoutForm_OnDrop(object sender, DragEventArgs e)
        {
            try
            {
                _ptPaste = PointToClient(new Point(e.X, e.Y));
                var xml = e.Data.GetData("CF_ADDPANEL").ToString();
                PastePanelsHelper(xml, true);
            }
            catch (Exception ex)
            {
                MessageBox(Resources.ADD_PANEL_FAILED + "\r\n" + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.None);
            }
        }

        /// <summary>
        /// Other data formats leave the effect unchanged, so the drop is not offered.
        /// </summary>
        private void LayoutForm_OnDrag(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("CF_ADDPANEL"))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Creates one connector of the kind picked in the submenu, placed at the cursor's client
        /// position with fixed default extents. It is then added through an undo item, so the first
        /// execution and any redo take the same path.
        /// </summary>
        private void OnAddConnector(object sender, DevExpress.XtraBars.ItemClickEventArgs args)
        {
            Point ptMouseClient = PointToClient(Cursor.Position);

            ConnectorDraw.CDItem item = null;

            if (args.Item == btnAddLine)
            {
                ConnectorDraw.CDLine line = new ConnectorDraw.CDLine();
                // Example: a cursor at (40,60) gives a diagonal line from (40,60) to (140,160).
                const int iDefaultLength = 100;
                line.X1 = ptMouseClient.X;
                line.Y1 = ptMouseClient.Y;
                line.X2 = line.X1 + iDefaultLength;
                line.Y2 = line.Y1 + iDefaultLength;
                line.Init();
                item = line;
            }
            else if (args.Item == btnAddCorner)
            {
                // The corner spans a 100-pixel box from the cursor with a 50-pixel radius.
                ConnectorDraw.CDCorner corner = new ConnectorDraw.CDCorner(true);
                corner.X1 = ptMouseClient.X;
                corner.Y1 = ptMouseClient.Y;
                corner.X2 = ptMouseClient.X + 100;
                corner.Y2 = ptMouseClient.Y + 100;
                corner.Radius = 50;
                corner.Init();
                item = corner;
            }
            else if (args.Item == btnAddVSCurve)
            {
                ConnectorDraw.CDVSCurve curve = new ConnectorDraw.CDVSCurve();
                curve.Radius = 50;
                curve.p1.X = ptMouseClient.X;
                curve.p1.Y = ptMouseClient.Y;
                curve.p2.X = curve.p1.X + 200;
                curve.p2.Y = curve.p1.Y + 200;
                // Middle is the x midpoint of the two ends; p1.X 40 and p2.X 240 give 140. The
                // horizontal variant below uses the y midpoint instead.
                curve.Middle = (curve.p1.X + curve.p2.X) / 2;
                curve.Init();
                item = curve;
            }
            else if (args.Item == btnAddHSCurve)
            {
                ConnectorDraw.CDHSCurve curve = new ConnectorDraw.CDHSCurve();
                curve.Radius = 50;
                curve.p1.X = ptMouseClient.X;
                curve.p1.Y = ptMouseClient.Y;
                curve.p2.X = curve.p1.X + 200;
                curve.p2.Y = curve.p1.Y + 200;
                curve.Middle = (curve.p1.Y + curve.p2.Y) / 2;
                curve.Init();
                item = curve;
            }else if(args.Item == btnAddImage)
            {
                ConnectorDraw.CDImage cdi = new ConnectorDraw.CDImage();
                // The image frame is 200 by 200 pixels, starting at the cursor.
                cdi.Init(ptMouseClient.X, ptMouseClient.Y, ptMouseClient.X + 200, ptMouseClient.Y + 200);
                item = cdi;
            }

            // Reached only when the click came from an item that none of the branches above
            // matched.
            if (item == null)
                return;

            // Add=true together with UndoRedo(false) performs the add; the same object is then
            // stored, so undo removes it and redo re-adds it, including any point connections
            // captured in its constructor.
            UndoAddRemoveConnectors undo = new UndoAddRemoveConnectors(true, this, new ConnectorDraw.CDItem[] { item });
            undo.UndoRedo(false);
            MainFrame.UndoManager.Add(undo);
            MainFrame.OnPanelAdded(item);

            // IsDirty's setter is ignored in design mode, where dirtiness comes from the undo
            // manager that has just received the item.
            IsDirty = true;
            Invalidate();
            EnableMenuItems();
            Focus();
        }

        /// <summary>
        /// In design mode, focusing a panel must not scroll the layout, so the current display
        /// origin is returned unchanged.
        /// </summary>
        protected override Point ScrollToControl(Control activeControl)
        {
            // Return the current location to prevent any scrolling.
            if (AppInfo.DesignMode)
                return DisplayRectangle.Location;
            return base.ScrollToControl(activeControl);
        }

        /// <summary>
        /// Besides the base behaviour, grows AutoScrollMinSize so every connector point plus a
        /// 10-pixel margin can be scrolled into view; this code never shrinks it.
        /// </summary>
        protected override void AdjustFormScrollbars(bool displayScrollbars)
        {
            // Do not re-adjust the scroll-bars of this panel when the left button is pressed.
            // This prevents the flicker-bug that happens when resizing towards the left or top.
            if (MouseButtons.HasFlag(MouseButtons.Left) && ContainsFocus)
                return;

            base.AdjustFormScrollbars(displayScrollbars);

            if (Connectors != null)
            {
                // Example: connectors reaching right 500 and bottom 300 with a minimum size of
                // 400×400 give 510×400, since only the width is exceeded.
                if (GetSmallestConnectorRect(Connectors.Items, ref _ConnectorRect))
                {
                    Size s = AutoScrollMinSize;
                    if (_ConnectorRect.Right > s.Width || _ConnectorRect.Bottom > s.Height)
                    {
                        AutoScrollMinSize = new Size(Math.Max(_ConnectorRect.Right + 10, s.Width), Math.Max(_ConnectorRect.Bottom + 10, s.Height));
                    }
                }
            }
        }

        /// <summary>
        /// Normalises two corners into a rectangle of non-negative size, whatever the drag
        /// direction; (50,80) and (10,20) give X 10, Y 20, width 40, height 60.
        /// </summary>
        private Rectangle getRectangleForPoints(Point beginPoint, Point endPoint)
        {
            int topleftX, topleftY, bottomrightX, bottomrightY;
            if (beginPoint.Y < endPoint.Y)
            {
                topleftY = beginPoint.Y;
                bottomrightY = endPoint.Y;
            }
            else
            {
                topleftY = endPoint.Y;
                bottomrightY = beginPoint.Y;
            }

            if (beginPoint.X < endPoint.X)
            {
                topleftX = beginPoint.X;
                bottomrightX = endPoint.X;
            }
            else
            {
                topleftX = endPoint.X;
                bottomrightX = beginPoint.X;
            }

            return new Rectangle(topleftX, topleftY, bottomrightX - topleftX, bottomrightY - topleftY);
        }

        /// <summary>
        /// DisplayRectangle.X is zero or negative when scrolled, so subtracting it adds the scroll
        /// offset; scrolled 100 pixels right, client x 30 becomes layout x 130.
        /// </summary>
        private int ClientToLayoutX(int x)
        {
            return x - DisplayRectangle.X;
        }

        private int ClientToLayoutY(int y)
        {
            return y - DisplayRectangle.Y;
        }

        /// <summary>
        /// Appends every selected connector to list in Connectors.Items order; callers pass object
        /// or CDItem as T.
        /// </summary>
        private void GetSelectedConnectors<T>(List<T> list) where T : class
        {
            foreach (ConnectorDraw.CDItem item in Connectors.Items)
            {
                if (item.Selected)
                {
                    list.Add(item as T);
                }
            }
        }

        /// <summary>
        /// Takes the hovered panel's temporary handles out of the scene; the caller resets the
        /// field itself.
        /// </summary>
        private void RemoveHoverPanelHandles()
        {
            if (_ConnectorHoverPanel != null && _ConnectorHoverPanel.ConnectorHandles != null)
            {
                Connectors.RemoveItem(_ConnectorHoverPanel.ConnectorHandles);
            }
        }

        /// <summary>
        /// Collects the distinct master points on the window handles of selected panels that have
        /// connections, so a drag can carry attached connector ends along. Returns null when there
        /// are none, which DragHandler accepts.
        /// </summary>
        private HashSet<ConnectorDraw.CDMasterPoint> GetSelectedPanelPoints()
        {
            HashSet<ConnectorDraw.CDMasterPoint> hash = null;

            foreach (var cf in SelectedPanels)
            {
                var handles = cf.ConnectorHandles;
                if (handles != null && handles.HasConnections)
                {
                    var cps = handles as IEnumerable<ConnectorDraw.CDPoint>;
                    if (cps != null)
                    {
                        if (hash == null)
                            hash = new HashSet<ConnectorDraw.CDMasterPoint>();
                        // The typed foreach casts each point to CDMasterPoint, so these handles
                        // are expected to enumerate master points; null entries are skipped.
                        foreach(ConnectorDraw.CDMasterPoint master in cps)
                        {
                            if (master != null)
                            {
                                if (!hash.Contains(master))
                                {
                                    hash.Add(master);
                                }
                            }
                        }
                    }
                }
            }
            return hash;
        }

        /// <summary>
        /// Computes the bounding box of all points of the given items in layout coordinates. An
        /// item that enumerates points contributes each of them, an item that is itself a CDPoint
        /// contributes once, and anything else contributes nothing. Example: points (10,20) and
        /// (50,5) give X 10, Y 5, width 40, height 15.
        /// </summary>
        private bool GetSmallestConnectorRect(IEnumerable<ConnectorDraw.CDItem> Items, ref Rectangle r)
        {
            int l=int.MaxValue, t=int.MaxValue, b=int.MinValue, ri=int.MinValue;
            Action<ConnectorDraw.CDPoint> action = (p) =>{
                if (p == null)
                    return;
                l = Math.Min(p.X, l);
                t = Math.Min(p.Y, t);
                ri = Math.Max(p.X, ri);
                b = Math.Max(p.Y, b);
            };
            foreach (var item in Items)
            {
                var points = item as IEnumerable<ConnectorDraw.CDPoint>;
                if(points!=null)
                {
                    foreach(var p in points) action(p);
                    continue;                    
                }
                action(item as ConnectorDraw.CDPoint);
            }
            r.X = l;
            r.Y = t;
            r.Width = ri - l;
            r.Height = b - t;

            // r is written either way; false means no point was found, and r then holds the
            // untouched starting extremes.
            return r.X != int.MaxValue;
        }

        #region Events

        /// <summary>
        /// Right-clicking a selected connector, when not read-only and with "AP: Modify Panel
        /// Properties", cancels the normal menu and shows the connector menu with every link made
        /// visible and enabled. Every other case leaves the default popup alone.
        /// </summary>
        private void BarManager1_QueryShowPopupMenu(object sender, DevExpress.XtraBars.QueryShowPopupMenuEventArgs e)
        {
            // If the user clicks on a selected connector, display the connector popup menu
            if (Connectors.Control != null)
            {
                // e.Position is in screen coordinates, while the hit test needs layout
                // coordinates.
                Point ptMouse = PointToClient(e.Position);

                _ConnectorHitTest.TestRect = false;
                _ConnectorHitTest.X = ClientToLayoutX(ptMouse.X);
                _ConnectorHitTest.Y = ClientToLayoutY(ptMouse.Y);
                List<object> Items = new List<object>();

                if (Connectors.HitTest(_ConnectorHitTest, Items))
                {
                    // Only the first hit item decides.
                    var hitItem = Items[0] as ConnectorDraw.CDItem;

                    bool bConnectorClicked = false;
                    if (hitItem.Selected && Connectors.Control != null && !ReadOnly)
                    {
                        bConnectorClicked = HasPermissionEx("AP: Modify Panel Properties");
                    }

                    if (bConnectorClicked)
                    {
                        e.Cancel = true;
                        foreach (DevExpress.XtraBars.BarItemLink link in popupMenu3.ItemLinks)
                        {
                            link.Visible = true;
                            link.Item.Enabled = true;
                        }
                        popupMenu3.ShowPopup(e.Position);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a left-button press in design mode. With no connector hit, the layout itself
        /// becomes the selection; a hit on an unselected connector selects only that one; Ctrl plus
        /// a hit only reports the item through PanelActivated; a hit on an already selected
        /// connector keeps the selection so several items can be dragged together.
        /// </summary>
        private void LayoutForm_MouseDown(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) != MouseButtons.None)
            {
                bool bConnectorSelected = false;
                bool bForceSelect = false;

                if(AppInfo.DesignMode && Connectors.Control != null)
                {
                    // Cleared so that a handle left over from the previous hit test cannot turn
                    // this press into a resize.
                    _ConnectorHitTest.HitHandle = null;

                    _ConnectorHitTest.TestRect = false;
                    _ConnectorHitTest.X = ClientToLayoutX(e.X);
                    _ConnectorHitTest.Y = ClientToLayoutY(e.Y);
                    List<object> Items = new List<object>();

                    if (Connectors.HitTest(_ConnectorHitTest, Items))
                    {
                        _ConnectorHitItem = Items[0] as ConnectorDraw.CDItem;
                    }
                    else
                    {
                        _ConnectorHitItem = null;
                    }

                    // Starts as "select something"; the branches below veto it for Ctrl-clicks and
                    // for clicks on items that are already selected.
                    bConnectorSelected = true;
                    if (_ConnectorHitItem != null)
                    {
                        if (ModifierKeys.HasFlag(Keys.Control))
                        {
                            bConnectorSelected = false;
                            MainFrame.PanelActivated(_ConnectorHitItem, null);
                        }
                        else if (!_ConnectorHitItem.Selected)
                        {
                            bForceSelect = true;
                        }
                        else
                        {
                            bConnectorSelected = false;
                        }
                    }
                }

                if (_ConnectorHitItem == null || bConnectorSelected || bForceSelect)
                {
                    IEnumerable<object> enumerableSelected = null;
                    if(bForceSelect)
                    {
                        enumerableSelected = new object[] { _ConnectorHitItem };
                    }
                    else
                    {
                        enumerableSelected = new object[] { this }; // otherwise select the layout form.
                    }

                    MainFrame?.SubObjectsSelected(enumerableSelected);
                    MainFrame?.PanelActivated(_ConnectorHitItem, null);
                    Focus();
                }

                // The start point is kept in client coordinates for the rubber band; connector
                // drags use the layout-space point already stored in _ConnectorHitTest.
                _posDragSelStart = new Point(e.X, e.Y);
            }
        }

        /// <summary>
        /// True once the pointer is more than 3 pixels from the mouse-down point on either axis.
        /// Example: with a press at (100,100), (103,100) stays false, while (104,100) or (100,96)
        /// returns true.
        /// </summary>
        private bool StartConnectorDrag(int x, int y)
        {
            if (x < _ConnectorHitTest.X - 3 || x > _ConnectorHitTest.X + 3)
                return true;
            if (y < _ConnectorHitTest.Y - 3 || y > _ConnectorHitTest.Y + 3)
                return true;
            return false;
        }

        /// <summary>
        /// While the left button is held after a press, this either drives a connector drag or
        /// extends the rubber band. With no button held in design mode, it only sets the cursor to
        /// show what a press would do.
        /// </summary>
        private void LayoutForm_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) != MouseButtons.None && _posDragSelStart != Point.Empty)
            {
                int X = ClientToLayoutX(e.X);
                int Y = ClientToLayoutY(e.Y);

                // A drag starts lazily: it needs a hit item, no drag already in progress and a
                // pointer past the dead zone, so a plain click creates no undo entry.
                if (_ConnectorHitItem != null && _ConnectorDrag == null && StartConnectorDrag(X, Y))
                {
                    ConnectorDraw.DragKind eKind = ConnectorDraw.DragKind.Move;
                    List<ConnectorDraw.CDItem> SelectedItems = new List<ConnectorDraw.CDItem>();
                    HashSet<ConnectorDraw.CDMasterPoint> SelectedPoints = null;

                    // A hit handle means resizing that one handle; otherwise every selected
                    // connector moves, together with connector ends attached to the selected
                    // panels.
                    if (_ConnectorHitTest.HitHandle != null)
                    {
                        eKind = ConnectorDraw.DragKind.Resize;
                        SelectedItems.Add(_ConnectorHitTest.HitHandle);
                    }
                    else
                    {
                        foreach (var item in Connectors.Items)
                        {
                            if (item.Selected)
                            {
                                SelectedItems.Add(item);
                            }
                        }

                        SelectedPoints = GetSelectedPanelPoints();
                    }

                    // Snapshots every panel's bounds, so MoveSelectedPanels can offset from them
                    // and PanelMoveResizeEnd can record undo steps.
                    PanelMoveResizeBegin(null);

                    _ConnectorDrag = new ConnectorDraw.DragHandler(eKind, _ConnectorHitTest.X, _ConnectorHitTest.Y, SelectedItems, SelectedPoints);

                    // Confines the mouse so the selection's top-left corner cannot be dragged
                    // above or left of the client area. Example: with the selection's left edge at
                    // client 50 and the mouse at 80, the clip's left edge moves 30 pixels in, so
                    // the selection edge stops at 0.
                    if(GetSmallestConnectorRect(SelectedItems, ref _ConnectorRect))
                    {
                        _ConnectorRect.Offset(DisplayRectangle.X, DisplayRectangle.Y);

                        // Constrain the mouse to the client area by taking the smallest rectangle of the
                        // selected connectors and offseting the frame of the client area by (mouse X - rect.Left, mouse Y - rect.Top)
                        Rectangle r = RectangleToScreen(ClientRectangle);
                        int l = r.Left, t = r.Top, ri = r.Right, b = r.Bottom;
                        if (e.X > _ConnectorRect.Left)
                        {
                            l += Math.Max(0, e.X - _ConnectorRect.Left);
                        }
                        if (e.Y > _ConnectorRect.Top)
                        {
                            t += Math.Max(0, e.Y - _ConnectorRect.Top);
                        }

                        r.X = l;
                        r.Y = t;
                        r.Width = ri - l;
                        r.Height = b - t;

                        Cursor.Clip = r;                     
                    }
                }

                if (_ConnectorDrag != null)
                {
                    _ConnectorDrag.OnMouseMove(X, Y);

                    // During a handle resize, the panel under the pointer gets CDWindowHandles
                    // (created the first time they are needed) added to the scene so they are
                    // drawn and hit-tested. PanelMoveResizeEnd then connects the handle to the
                    // master point it was dropped on.
                    if (_ConnectorDrag.Kind == ConnectorDraw.DragKind.Resize)
                    {
                        ChildForm cf = GetChildAtPoint(e.Location) as ChildForm;
                        if (cf != _ConnectorHoverPanel)
                        {
                            RemoveHoverPanelHandles();
                            if(cf != null)
                            {
                                if(cf.ConnectorHandles == null)
                                {
                                    cf.ConnectorHandles = new ConnectorDraw.CDWindowHandles();
                                    cf.ConnectorHandles.Control = cf;
                                }
                                Connectors.AddItem(cf.ConnectorHandles);
                            }
                            _ConnectorHoverPanel = cf;
                        }
                    }
                    else if (_ConnectorDrag.Kind == ConnectorDraw.DragKind.Move)
                    {
                        // Selected panels follow the connector move by the pointer's offset from
                        // the drag start.
                        MoveSelectedPanels(null, _ConnectorDrag.Start.X, _ConnectorDrag.Start.Y, e.X, e.Y);
                    }
                }
                else
                {
                    // Store last drag position
                    _posDragSelEnd = new Point(e.X, e.Y);
                }

                // Invalidate the whole layout to remove any dotted-line-rectangle drawing
                Invalidate();
            }
            else if (AppInfo.DesignMode)
            {
                // Hover feedback: Ctrl over an item shows the add-to-selection cursor, a
                // horizontal or vertical drag point shows a one-axis sizing cursor, any other
                // handle shows a diagonal one, an item body shows the move cursor, and empty space
                // shows the default.
                _ConnectorHitTest.HitHandle = null;
                _ConnectorHitTest.TestRect = false;
                _ConnectorHitTest.X = ClientToLayoutX(e.X);
                _ConnectorHitTest.Y = ClientToLayoutY(e.Y);

                if (Connectors.HitTest(_ConnectorHitTest, null))
                {
                    if (ModifierKeys.HasFlag(Keys.Control))
                        Cursor = _ConnectorAddSelect;
                    else if (_ConnectorHitTest.HitHandle != null)
                    {
                        ConnectorDraw.CDHVDragPoint point = _ConnectorHitTest.HitHandle as ConnectorDraw.CDHVDragPoint;
                        if (point != null)
                            Cursor = point.Horizontal ? Cursors.SizeWE : Cursors.SizeNS;
                        else
                            Cursor = Cursors.SizeNESW;
                    }
                    else
                        Cursor = Cursors.SizeAll;
                }
                else
                    Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Ends a connector drag and turns a finished rubber band into a selection. It then resets
        /// all drag state, releases the cursor clip and recomputes the scrollbars that stayed
        /// frozen while the button was down.
        /// </summary>
        private void LayoutForm_MouseUp(object sender, MouseEventArgs e)
        {
            if (_ConnectorDrag != null)
            {
                PanelMoveResizeEnd();
            }

            if (_posDragSelEnd != Point.Empty && _posDragSelStart != Point.Empty)
            {
                // The drag direction picks the rule: right-to-left selects panels the band
                // touches, left-to-right selects only panels wholly inside it. Example: dragging
                // from (200,50) to (20,150) uses the touch rule. Both rectangles are compared in
                // screen coordinates.
                Rectangle rc = getRectangleForPoints(_posDragSelStart, _posDragSelEnd);

                List<object> Items = new List<object>();
                foreach (ChildForm cf in Panels)
                {
                    Console.Shared.ConsolePanelBase panel = cf.Panel as Console.Shared.ConsolePanelBase;

                    bool bPickTop = _posDragSelEnd.X < _posDragSelStart.X;
                    bool bIntersects = false;

                    if (bPickTop)
                    {
                        Rectangle rcScreen = RectangleToScreen(rc);
                        bIntersects = rcScreen.IntersectsWith(panel.RectangleToScreen(panel.ClientRectangle));
                    }
                    else
                    {
                        Rectangle rcScreen = RectangleToScreen(rc);
                        bIntersects = rcScreen.Contains(panel.RectangleToScreen(panel.ClientRectangle));
                    }

                    if (bIntersects)
                    {
                        Items.Add(panel);
                    }
                }

                // Connectors are tested against the same band in layout space and appended to
                // Items, so panels and connectors are selected in one call.
                _ConnectorHitTest.TestRect = true;
                _ConnectorHitTest.X = ClientToLayoutX(rc.Left);
                _ConnectorHitTest.Y = ClientToLayoutY(rc.Top);
                _ConnectorHitTest.X2 = ClientToLayoutX(rc.Right);
                _ConnectorHitTest.Y2 = ClientToLayoutY(rc.Bottom);
                Connectors.HitTest(_ConnectorHitTest, Items);

                MainFrame.SubObjectsSelected(Items);

                // force invalidate.
                _posDragSelEnd = _posDragSelStart = Point.Empty;
                Invalidate();
            }

            // Runs on every mouse-up, so temporary hover handles never outlive a drag.
            RemoveHoverPanelHandles();

            _ConnectorDrag = null;
            _ConnectorHitItem = null;
            _ConnectorHoverPanel = null;

            // An empty rectangle lifts the clip that was set when the drag started.
            Cursor.Clip = new Rectangle();

            // Needed because AdjustFormScrollbars skips its work while the left button is held.
            AdjustFormScrollbars(true);
        }

        public bool SuspendUpdate
        {
            get { return _bSuspendUpdate; }
        }

        /// <summary>
        /// Thumb tracking sets the suspend flag and any other scroll event clears it, so panel
        /// updates resume once the thumb is released.
        /// </summary>
        private void LayoutForm_Scroll(object sender, ScrollEventArgs e)
        {
            ScrollEventType scrollType = e.Type;
            if (scrollType == ScrollEventType.ThumbTrack)
            {
                if (!_bSuspendUpdate)
                {
                    _bSuspendUpdate = true;
                }
            }
            else
            {
                if (_bSuspendUpdate)
                {
                    _bSuspendUpdate = false;
                }
            }
        }

        /// <summary>
        /// Handles design-mode keys before the focused control sees them. An arrow key-up ends an
        /// arrow-key move, Delete removes the selection, Ctrl+Z and Ctrl+Y undo and redo, Ctrl+C
        /// and Ctrl+X copy or cut, and Ctrl+V pastes. Only a bare Ctrl counts, because ModifierKeys
        /// must equal Keys.Control exactly.
        /// </summary>
        protected override bool ProcessKeyPreview(ref Message m)
        {
            if (AppInfo.DesignMode)
            {
                if (m.Msg == 0x0101 /*WM_KEYUP*/ && _bMovingViaArrowKey)
                {
                    Keys KeyCode = (Keys)(int)m.WParam;
                    if (KeyCode == Keys.Up || KeyCode == Keys.Down || KeyCode == Keys.Right || KeyCode == Keys.Left)
                    {
                        MovePanels(KeyCode, m);
                    }
                }
                else if (m.Msg == 0x100/*WM_KEYDOWN*/)
                {
                    Keys key = (Keys)(int)m.WParam;

                    if (key == Keys.Delete)
                        RemovePanels();
                    else if (Control.ModifierKeys == Keys.Control)
                    {
                        // Copy or cut with nothing selected returns false here, which skips the
                        // base preview processing.
                        if (key == Keys.C || key == Keys.X)
                        {
                            List<object> SelectedItems = new List<object>();
                            GetSelectedConnectors<object>(SelectedItems);
                            //if connectors, or panels selected.
                            if (SelectedPanels.Count == 0 && SelectedItems.Count == 0)
                                return false;
                        }

                        switch (key)
                        {
                            case Keys.W:
                                break;
                            case Keys.Z:
                                MainFrame.UndoManager?.UndoRedo(true);
                                EnableMenuItems();
                                break;
                            case Keys.Y:
                                MainFrame.UndoManager?.UndoRedo(false);
                                EnableMenuItems();
                                break;
                            case Keys.C:
                                CopyPanels();
                                break;
                            case Keys.X:
                                CutPanels();
                                break;
                            case Keys.V:
                                // Clearing the saved point makes a keyboard paste land relative to
                                // the default (20,20) anchor, not where the context menu was last
                                // opened.
                                _ptPaste = null;
                                PastePanels();
                                break;
                        }
                    }
                }
            }

            return base.ProcessKeyPreview(ref m);
        }

        /// <summary>
        /// Main-frame hot keys come first. Arrow keys then nudge the selection in design mode and
        /// still go on to the base handler.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (MainFrame.HandleHotKey(ref msg, keyData))
                return true;

            if (keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Right || keyData == Keys.Left)
            {
                if (AppInfo.DesignMode)
                    MovePanels(keyData, msg);
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion

        /// <summary>
        /// Allow invisible panels to be revealed
        /// </summary>
		public bool ShowInvisiblePanels
		{
			get { return _ShowInvisiblePanels; }
			set 
			{ 
                // Only panels whose ConsolePanelBase.ParentVisible is false are affected; their
                // visibility follows the flag, and every other panel keeps its own state.
                _ShowInvisiblePanels = value;
                foreach (ChildForm panel in Panels)
                {
                    var panelForm = panel.Panel as Console.Shared.ConsolePanelBase;
                    if (panelForm != null && !panelForm.ParentVisible)
                    {
                        panel.Visible = _ShowInvisiblePanels;
                    }
                }

                Invalidate();
			}
		}

        /// <summary>
        /// False outside design mode, whatever value was stored.
        /// </summary>
        public bool ShowSnapGrid
        {
            get { return AppInfo.DesignMode && _ShowSnapGrid;  }
            set { _ShowSnapGrid = value; Invalidate(); }
        }

        /// <summary>
        /// Takes effect only in design mode, and only when panels are borderless or sticky windows
        /// are off; otherwise it reads false, so nudges move one pixel.
        /// </summary>
        public bool SnapToGrid
        {
            get { return (AppInfo.DesignMode && (!ShowPanelBorder || ChildForm.m_bStickyWindows.Value == false)) ? _SnapToGrid : false; }
            set { _SnapToGrid = value; Invalidate(); }
        }

        [CategoryLocalized(typeof(Resources), "CATEGORY_BEHAVIOR")]
        [DisplayNameLocalized(typeof(Resources), "LayoutSnapGridSpacing")]
        [DescriptionLocalized(typeof(Resources), "LayoutSnapGridSpacing_Desc")]
        [ConsoleBrowsable(true, false)]
        public int SnapGridSpacing
        {
            get { return _SnapGridSpacing; }
            // Values below 1 become 1; 0 and -5 both store 1.
            set { _SnapGridSpacing = Math.Max(value, 1); Invalidate(); IsDirty = true; }
        }

        /// <summary>
        /// Step used by arrow-key moves and by grid drawing: the real spacing only while snapping
        /// is in effect, otherwise 1, which turns the rounding in MovePanels into a no-op.
        /// </summary>
        private int EffectiveSnapGridSpacing
        {
            get
            {
                if (SnapToGrid == false)
                    return 1;
                return SnapGridSpacing;
            }
        }

        /// <summary>
        /// Reads and/or Removes the default layout for the specified directory.
        /// </summary>
        /// <param name="Read"></param>
        /// <param name="SupportDir">A directory that contains the Layouts folder.</param>
        /// <returns></returns>
        public static string ReadWriteDefaultLayout(bool Read, string SupportDir)
        {
            // With Read true, returns the first layout file in case-insensitive name order whose
            // DefaultLayout element reads "true". With Read false, strips that element from every
            // layout that has one, saves each file and returns an empty string. Unreadable files
            // are skipped, and a missing folder also yields an empty string.
            string strDefaultLayoutFile = "";
            string strLayoutsDir = Path.Combine(SupportDir, "Layouts");

            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                // Sort the list of layouts in the directory and remove the default flag
                // from them.  The first default we find, sorted alphabetically puts
                // the responsibility on the end user to ensure that there is only one default.
                var layouts = Directory.EnumerateFiles(strLayoutsDir, "*.layout").ToList();
                layouts.Sort(StringComparer.OrdinalIgnoreCase);
                foreach (string strLayout in layouts)
                {
                    try
                    {
                        // One XmlDocument is reused; each Load replaces its whole content.
                        xmlDoc.Load(strLayout);

                        var eDefault = xmlDoc.SelectSingleNode("Layout/DefaultLayout") as XmlElement;
                        if (eDefault == null)
                            continue;

                        if (Read == false)
                        {
                            eDefault.ParentNode.RemoveChild(eDefault);
                            xmlDoc.Save(strLayout);
                            continue;
                        }

                        // The comparison ignores case, so "True" and "TRUE" also match.
                        if (String.Compare(eDefault.InnerText, "true", true) == 0)
                        {
                            strDefaultLayoutFile = strLayout;
                            break;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception)
            {
            }

            return strDefaultLayoutFile;
        }

        /// <summary>
        /// Besides the bounds snapshot, a call for a dragged panel with connectors selected opens a
        /// move drag anchored at that panel's location, which Panel_Move then feeds so the
        /// connectors follow.
        /// </summary>
        public void PanelMoveResizeBegin(ChildForm cfSelected = null)
        {
            if (AppInfo.DesignMode)
            {
                // Stick the layout bounds of the panel on the panel itself so we can 
                // create a command to move the panel to another layout location later.
                foreach (ChildForm cf in Panels)
                {
                    Rectangle rcScaled = cf.Bounds;
                    // Stored in layout coordinates: a panel at client X 50 while scrolled 100
                    // pixels right (DisplayRectangle.X = -100) gets a DragBoundsStart.X of 150.
                    rcScaled.Offset(-DisplayRectangle.X, -DisplayRectangle.Y);
                    cf.DragBoundsStart = rcScaled;
                }

                if(cfSelected!=null)
                {
                    List<ConnectorDraw.CDItem> SelectedItems = new List<ConnectorDraw.CDItem>();
                    foreach (var item in Connectors.Items)
                        if (item.Selected)
                            SelectedItems.Add(item);
                    
                    if(SelectedItems.Count>0)
                        _ConnectorDrag = new ConnectorDraw.DragHandler(ConnectorDraw.DragKind.Move, cfSelected.Location.X, cfSelected.Location.Y, SelectedItems, GetSelectedPanelPoints());
                }
            }
        }

        /// <summary>
        /// Closes a move or resize inside one undo batch. It records UndoPanelMoveResize for each
        /// panel whose bounds changed since PanelMoveResizeBegin, refreshes the snapshot and
        /// notifies the bound properties. For a connector drag that moved, it may attach the
        /// resized end to a hovered panel and then records UndoMoveConnectors.
        /// </summary>
        public void PanelMoveResizeEnd()
        {
            if (AppInfo.DesignMode)
            {
                // Check to see if we moved a panel and create an undo action
                MainFrame.UndoManager?.BatchBegin(false);
                foreach (ChildForm cf in Panels)
                {
                    Rectangle rcLaidOut = cf.DragBoundsStart;
                    Rectangle rcDisplay = DisplayRectangle;
                    // Converts the snapshot back to client coordinates with the current scroll:
                    // 150 with DisplayRectangle.X -100 gives 50, which matches an unmoved panel.
                    rcLaidOut.Offset(rcDisplay.Location);
                    
                    // If the panel has moved, add an undo action and store the new bounds.
                    if (rcLaidOut != cf.Bounds)
                    {
                        MainFrame?.UndoManager?.Add(new UndoPanelMoveResize(cf, rcLaidOut));

                        // fix up panel start bounds BUT keep track of scrolled position in Layout so bounds are restored.
                        // Revert only works correctly w/ the scroll-adjusted back start position, otherwise,
                        // it will start flickering in an infinite loop. (because scroll changed from last location)
                        cf.DragBoundsStart = cf.Bounds;

                        rcDisplay = cf.DragBoundsStart;
                        rcDisplay.Offset(DisplayRectangle.Location);
                    }

                    //if you change before here, the above code will revert the changes due to unfixed DragBoundsStart
                    if (cf.Panel is Console.Shared.ConsolePanelBase p)
                        p.NotifyPropertyChanged("PanelLocation");

                    if (cf.Panel is Console.Shared.ConsolePanelBase pg)
						pg.NotifyPropertyChanged("PanelSize");
				}

                // Only a drag whose handler reports Moved gets an undo entry or a new connection.
                bool bAddedDragConnectionWithMove = _ConnectorDrag != null && _ConnectorDrag.Moved;
                if (bAddedDragConnectionWithMove)
                {
                    if (_ConnectorHoverPanel != null)
                    {
                        // The drop point is hit-tested again against the hovered panel's handles
                        // in layout space, at the drag's Prev point.
                        _ConnectorHitTest.HitHandle = null;
                        _ConnectorHitTest.TestRect = false;
                        _ConnectorHitTest.X = _ConnectorDrag.Prev.X;
                        _ConnectorHitTest.Y = _ConnectorDrag.Prev.Y;
                        if (_ConnectorHoverPanel.ConnectorHandles.HitTest(_ConnectorHitTest))
                        {
                            if (_ConnectorHitTest.HitHandle != null)
                            {
                                _ConnectorDrag.AddedConnection = _ConnectorHitTest.HitHandle as ConnectorDraw.CDMasterPoint;
                                if (_ConnectorDrag.AddedConnection != null)
                                {
                                    // Items[0] is the single handle collected for a resize drag in
                                    // LayoutForm_MouseMove.
                                    _ConnectorDrag.AddedConnection.AddConnection(Connectors, _ConnectorDrag.Items[0], true);
                                }
                            }
                        }
                    }

                    // fix up movement with new connectors and removed connectors
                    UndoMoveConnectors undo = new UndoMoveConnectors(Connectors, _ConnectorDrag);
                    MainFrame?.UndoManager?.Add(undo);
                }

                // Closes the batch opened above, even when nothing changed.
                MainFrame.UndoManager?.BatchEnd();
                AdjustFormScrollbars(true);
                // Invalidate(true) repaints the child panels too, since connectors may now overlap
                // them.
                Invalidate(true);
                _ConnectorDrag = null;
            }
        }

        /// <summary>
        /// A WM_SHOWWINDOW with a zero wParam, which is a hide notification, never reaches the base
        /// handler. A WM_SETCURSOR caused by a left-button press on a floating run-mode layout that
        /// is not itself modal flashes the main window while that window reports a modal state.
        /// IsModal and FlashWindow are looked up by reflection, and nothing happens if either is
        /// missing.
        /// </summary>
        protected override void WndProc(ref Message msg)
        {
            switch (msg.Msg)
            {
                case 0x0018: // WM_SHOWWINDOW
                    if (IntPtr.Zero == msg.WParam)
                        return;
                    break;
                case 0x0020: // WM_SETCURSOR
                    if (!AppInfo.DesignMode && !IsModal && MainFrame != null && MainFrame.IsLayoutFloating(this))
                    {
                        // The high word of lParam carries the mouse message that triggered the
                        // cursor request.
                        uint uMouseMsg = ((uint)(int)msg.LParam) >> 16;
                        if (0x0201 == uMouseMsg) // WM_LBUTTONDOWN
                        {
                            // Flash the main window while it shows a modal dialog
                            PropertyInfo piModal = MainFrame.GetType().GetProperty("IsModal");
                            if (piModal != null)
                            {
                                bool? bModal = piModal.GetValue(MainFrame) as bool?;
                                if (bModal.HasValue && bModal.Value)
                                {
                                    Form frmMain = MainFrame as Form;
                                    if (frmMain != null)
                                    {
                                        MethodInfo miFlash = MainFrame.GetType().GetMethod("FlashWindow");
                                        if (miFlash != null)
                                            miFlash.Invoke(MainFrame, null);
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
            base.WndProc(ref msg);
        }

        #region Undo Connector Ops

        /// <summary>
        /// Records moving one child point from one master point to another. Undo detaches it from
        /// NewConnection and reattaches it to OldConnection, and redo does the reverse. Either side
        /// may be null, as when ClosePanels records a plain detach with NewConnection set to null.
        /// </summary>
        public class UndoAddRemoveConnection : IUndoItem
        {
            private ConnectorDraw cd;
            private ConnectorDraw.CDPoint Child;
            private ConnectorDraw.CDMasterPoint OldConnection;
            private ConnectorDraw.CDMasterPoint NewConnection;

            public UndoAddRemoveConnection(ConnectorDraw cd, ConnectorDraw.CDChildPoint Child, ConnectorDraw.CDMasterPoint OldConnection, ConnectorDraw.CDMasterPoint NewConnection)
            {
                this.cd = cd;
                this.Child = Child;
                this.OldConnection = OldConnection;
                this.NewConnection = NewConnection;
            }

            public bool UndoRedo(bool Undo)
            {
                // oldC is the master to attach to and newC the one to detach from; the undo of
                // (Old=A, New=null) only attaches to A.
                var oldC = Undo ? OldConnection : NewConnection;
                var newC = Undo ? NewConnection : OldConnection;

                if(newC!=null)
                    newC.RemoveConnection(Child);
                if (oldC != null)
                    oldC.AddConnection(cd, Child, true);
                return true;
            }
        }

        /// <summary>
        /// Records adding (Add=true) or removing (Add=false) a set of connector items, along with
        /// the child-to-master links their points had at construction, so those links come back
        /// whenever the items do.
        /// </summary>
        public class UndoAddRemoveConnectors : IUndoItem
        {
            bool Add = false;
            LayoutForm lf = null;
            IEnumerable<ConnectorDraw.CDItem> items = null;
            List<KeyValuePair<ConnectorDraw.CDMasterPoint, ConnectorDraw.CDChildPoint>> connections = null;

            public UndoAddRemoveConnectors(bool Add, LayoutForm lf, IEnumerable<ConnectorDraw.CDItem> items)
            {
                this.Add = Add;
                this.lf = lf;
                this.items = items;

                // There is a chance to have missing connections if we only paste a connection and not a point in our paste operation
                // take the time of compiling a connections list from scratch here.
                foreach(var item in this.items)
                {
                    var points = item as IEnumerable<ConnectorDraw.CDPoint>;
                    if (points != null)
                    {
                        foreach(var point in points)
                        {
                            var child = point as ConnectorDraw.CDChildPoint;
                            if (child != null && child.Master != null)
                            {
                                if (connections == null)
                                    connections = new List<KeyValuePair<ConnectorDraw.CDMasterPoint, ConnectorDraw.CDChildPoint>>();
                                var c = new KeyValuePair<ConnectorDraw.CDMasterPoint, ConnectorDraw.CDChildPoint>(child.Master, child);
                                // KeyValuePair equality compares both parts, so each master/child
                                // pair is stored only once.
                                if (!connections.Contains(c))                                
                                    connections.Add(c);
                            }
                        }
                    }
                }
            }

            public bool UndoRedo(bool Undo)
            {
                // True when undoing a removal or redoing an add, i.e. whenever Undo differs from
                // Add; the other two combinations remove.
                if ((Undo && !Add) || (!Undo && Add))
                {
                    foreach (var item in items)
                    {
                        lf.Connectors.AddItem(item);
                        lf.MainFrame.OnPanelAdded(item);
                    }

                    if (connections != null)
                    {
                        foreach (var pair in connections)
                        {
                            // Links are reattached only after all items are back in the scene.
                            pair.Key.AddConnection(lf.Connectors, pair.Value, true);
                        }
                    }
                }
                else
                {
                    foreach (var item in items)
                    {
                        lf.Connectors.RemoveItem(item);
                        lf.MainFrame.OnPanelRemoved(item);
                    }

                    if (connections != null)
                    {
                        foreach (var pair in connections)
                        {
                            pair.Key.RemoveConnection(pair.Value);
                        }
                    }
                }
                lf.Invalidate();
                return true;
            }
        }

        /// <summary>
        /// Replays a finished connector drag. The offset is Prev minus Start: a start of (100,100)
        /// and a Prev of (130,90) move items by (+30,-10) on redo and (-30,+10) on undo.
        /// Connections removed or added during the drag are toggled around the move in the order
        /// below.
        /// </summary>
        public class UndoMoveConnectors : IUndoItem
        {
            private ConnectorDraw cd;
            private ConnectorDraw.DragHandler Drag;
            /// <summary>
            /// The handler is kept by reference and read on every replay; LayoutForm drops its own
            /// reference after recording, so later drags use new handlers.
            /// </summary>
            private int X { get { return Drag.Prev.X - Drag.Start.X; } }
            private int Y { get { return Drag.Prev.Y - Drag.Start.Y; } }

            public UndoMoveConnectors(ConnectorDraw cd, ConnectorDraw.DragHandler Drag)
            {
                this.cd = cd;
                this.Drag = Drag;
            }

            public bool UndoRedo(bool Undo)
            {
                int x = Undo ? -X : X;
                int y = Undo ? -Y : Y;

                // 1. Remove Old connection (do it first so if we move to an auto connection, we don't remove new ones)
                if (!Undo)
                {
                    if (Drag.RemovedConnections != null)
                    {
                        foreach (var pair in Drag.RemovedConnections)
                        {
                            pair.Key.RemoveConnection(pair.Value);
                        }
                    }
                }
                else
                {
                    if (Drag.AddedConnection != null)
                    {
                        Drag.AddedConnection.RemoveConnection(Drag.Items[0]);
                    }
                }

                // Do the move
                foreach (var item in Drag.Items)
                {
                    item.Move(Drag, x, y);
                }

                // 2. Add new connection
                if (Undo)
                {
                    if (Drag.RemovedConnections != null)
                    {
                        foreach (var pair in Drag.RemovedConnections)
                        {
                            pair.Key.AddConnection(cd, pair.Value, true);
                        }
                    }
                }
                else
                {
                    if (Drag.AddedConnection != null)
                    {
                        Drag.AddedConnection.AddConnection(cd, Drag.Items[0], true);
                    }
                }
                cd.Control.Invalidate();
                return true;
            }
        }

        /// <summary>
        /// Records a z-order move of one connector; NewIndex is the requested target, which
        /// MoveConnector passes as int.MaxValue or int.MinValue.
        /// </summary>
        private class UndoMoveConnector : IUndoItem
        {
            private ConnectorDraw cd;
            private ConnectorDraw.CDItem item;
            private int OldIndex;
            private int NewIndex;

            public UndoMoveConnector(ConnectorDraw cd, ConnectorDraw.CDItem item, int OldIndex, int NewIndex)
            {
                this.cd = cd;
                this.item = item;
                this.OldIndex = OldIndex;
                this.NewIndex = NewIndex;
            }

            public bool UndoRedo(bool Undo)
            {
                if (Undo)
                {
                    // OldIndex is the position MoveItem returned before the first move.
                    cd.MoveItem(item, OldIndex);
                }
                else
                {
                    cd.MoveItem(item, NewIndex);
                }
                cd.Control.Invalidate();
                return true;
            }
        }


        #endregion


        // Undo add/remove panel
        private class UndoPanelAddRemove : IUndoItem
        {
            private LayoutForm _lf;
            private ChildForm _cfPanel;
            private bool _bRemove;
            private int _index;

            public UndoPanelAddRemove(LayoutForm lf, ChildForm cfPanel, bool bRemove)
            {
                _lf = lf;
                _bRemove = bRemove;
                _cfPanel = cfPanel;
                _index = _lf.Controls.GetChildIndex(cfPanel);
            }

            bool IUndoItem.UndoRedo(bool Undo)
            {
                bool bUndo = false;
                if ((Undo && _bRemove) || (!Undo && !_bRemove))
                {
                    bUndo = _lf.RestorePanel(_cfPanel);
                    _lf.Controls.SetChildIndex(_cfPanel, _index);
                }
                else
                {
                    bUndo = _lf.RemovePanel(_cfPanel);
                }
                return bUndo;
            }
        }


        /// <summary>
        /// Records a move or resize with both rectangles stored in layout coordinates, and adds the
        /// current scroll offset back when replaying, so undo lands correctly after the layout has
        /// scrolled. Example: an old client X of 50 at DisplayRectangle.X -100 is stored as 150;
        /// replayed at DisplayRectangle.X -40 it becomes 110.
        /// </summary>
        public class UndoPanelMoveResize : IUndoItem
		{
            private ChildForm _cfPanel;
            private Rectangle _rcOld;
            private Rectangle _rcNew;

			public UndoPanelMoveResize(ChildForm cfPanel, Rectangle rcOld)
			{
                _cfPanel = cfPanel;
                // The new bounds are the panel's bounds at creation time, so the item must be
                // created after the move has happened.
                _rcNew = cfPanel.Bounds;
                _rcNew.Offset(-_cfPanel.ParentLayout.DisplayRectangle.X, -_cfPanel.ParentLayout.DisplayRectangle.Y);
                _rcOld = rcOld;
                _rcOld.Offset(-_cfPanel.ParentLayout.DisplayRectangle.X, -_cfPanel.ParentLayout.DisplayRectangle.Y);
			}

			bool IUndoItem.UndoRedo(bool Undo)
			{
                Rectangle rcOld = _rcOld;
                rcOld.Offset(_cfPanel.ParentLayout.DisplayRectangle.X, _cfPanel.ParentLayout.DisplayRectangle.Y);
                Rectangle rcNew = _rcNew;
                rcNew.Offset(_cfPanel.ParentLayout.DisplayRectangle.X, _cfPanel.ParentLayout.DisplayRectangle.Y);
                _cfPanel.Bounds = Undo ? rcOld : rcNew;
                return true;
			}
		}

        /// <summary>
        /// Records a bring-to-front or send-to-back. The indices are Controls indices (0 is the
        /// front), while Panels runs the other way with the front at its end. Undo takes the panel
        /// out of Panels and re-inserts it at Count minus the old index, clamped to the list's
        /// range: with 4 remaining panels and an old index of 1, it goes to position 3. Redo
        /// appends it for index 0 and otherwise inserts it first.
        /// </summary>
        public class UndoPanelMoveFrontBack : IUndoItem
		{
            private ChildForm _cfPanel;
            private int _idxNew;
            private int _idxOld;

            public UndoPanelMoveFrontBack(ChildForm cfPanel, int idxNew, int idxOld)
			{
				_cfPanel = cfPanel;
				_idxNew = idxNew;
				_idxOld = idxOld;
			}

			bool IUndoItem.UndoRedo(bool Undo)
			{
				if (Undo)
				{
                    _cfPanel.ParentLayout.Panels.Remove(_cfPanel);
                    int iLayoutIndex = _cfPanel.ParentLayout.Panels.Count - _idxOld;
                    if (_idxOld < 0)
                        _idxOld = 0;
                    if (iLayoutIndex > _cfPanel.ParentLayout.Panels.Count)
                        iLayoutIndex = _cfPanel.ParentLayout.Panels.Count;
                    else if (iLayoutIndex < 0)
                        iLayoutIndex = 0;

                    _cfPanel.ParentLayout.Panels.Insert(iLayoutIndex, _cfPanel);
                    _cfPanel.ParentLayout.Controls.SetChildIndex(_cfPanel, _idxOld);
				}
				else
				{
                    _cfPanel.ParentLayout.Panels.Remove(_cfPanel);
                    if (_idxNew == 0)
                    {
                        _cfPanel.ParentLayout.Panels.Add(_cfPanel);
                    }
                    else
                    {
                        _cfPanel.ParentLayout.Panels.Insert(0, _cfPanel);
                    }
                    _cfPanel.ParentLayout.Controls.SetChildIndex(_cfPanel, _idxNew);
				}

				return true;
			}
		}


		/// <summary>
		/// Fill the control collection with info from an XmlNode.
		/// </summary>
		/// <param name="Layout">The Xml Node containing the data.</param>
		/// <returns>Success or failure.</returns>
		public bool LoadFromXml(XmlNode Layout)
        {
            // Missing elements fall back to the defaults given in these calls, such as an empty
            // wallpaper, ImageLayout.None and Dockable true.
            string strDisplayName = Xml.ReadChildElement<string>(Layout, "DisplayName", "");
            CircuitID = Xml.ReadChildElement<string>(Layout, "CircuitID", "");
            WallpaperFile = Xml.ReadChildElement<string>(Layout, "WallpaperFile", "");
            WallpaperSizeMode = Xml.ReadChildElement<ImageLayout>(Layout, "WallpaperSizeMode", ImageLayout.None);
            Xml.ReadWritePropertyElement<bool>(true, Layout, this, "LoadOnStartup", false);
            Xml.ReadWritePropertyElement<bool>(true, Layout, this, "Dockable", true);
            Xml.ReadWritePropertyElement<string>(true, Layout, this, "ModifyPropertiesGroup", "");
            Xml.ReadWritePropertyElement<bool>(true, Layout, this, "ShowPanelBorder", true);
            Xml.ReadWritePropertyElement<bool>(true, Layout, this, "ShowCloseButton", true);
            _ShowSnapGrid = _SnapToGrid = true;// always default to true.
            Xml.ReadWritePropertyElement<int>(true, Layout, this, "SnapGridSpacing", _SnapGridSpacing);
            Xml.ReadWritePropertyElement<Size>(true, Layout, this, "MaxSize", _MaxSize);
            // A layout without a circuit takes the one at index 0.
            if (CircuitID.Length == 0)
                CircuitID = WinBC.GetCircuitIDFromIndex(0);

            // An empty DisplayName in the file keeps the current name instead of running the
            // caption-updating setter.
            if (string.IsNullOrEmpty(strDisplayName) == false)
                DisplayName = strDisplayName;

            // Load Connectors before Panels
            if (Layout != null)
            {
                // Connectors are read first, so when AddPanel calls CreateConnections on a panel's
                // saved handles, the scene already holds the connector items.
                var drawItems = Layout.SelectSingleNode("Connectors");
                Connectors.SuspendLayout();
                Connectors.ReadWrite(true, drawItems);
                Connectors.ResumeLayout();
            }


		    bool bTooMany = false;
			//for each panel node, add the panel,
			//setting position and size from values given in the file           
			if (Layout != null)
			{
				var nodeList = Layout.SelectNodes("Panels/Panel");
				foreach (XmlElement node in nodeList)
				{
                    // Once the per-layout maximum is reached, the remaining panel nodes are
                    // skipped and a single error is reported after the loop.
                    if (Panels.Count >= SysLimits.MAX_PANELS_PER_LAYOUT)
                    {
                        bTooMany = true;
                        break;
                    }

                    var eType = node.SelectSingleNode("Type") as XmlElement;
                    if (eType != null)
                    {
                        string strPanelType = eType.InnerText;
                        // Load time per panel type goes into the static statistics. Only positive
                        // tick differences are recorded, so zero-length loads and a tick-counter
                        // wrap are left out; 1500 followed by 1512 records 12 ms.
                        int iTime = Environment.TickCount;

                        AddPanel(strPanelType, node);

                        int iTimeEnd = Environment.TickCount;
                        if (iTimeEnd > iTime)
                        {
                            SavePanelLoad(strPanelType, iTimeEnd - iTime);
                        }
                    }
				}
			}



            if (bTooMany)
            {
                MainFrame._MsgNotify(string.Format(Resources.MAX_PANELS_PER_LAYOUT, SysLimits.MAX_PANELS_PER_LAYOUT), MsgLog.eMsgType.MSGLOG_TYPE_ERROR);
            }

            // Runs after every panel exists, so each one receives the circuit index.
            SetCircuit(CircuitID); // Set the panel circuit once for starters.

            foreach (ChildForm Panel in Panels)
            {
                var panel = PanelHelper.GetPanelUserControl(Panel);
                var ip = panel as IConsolePanel;
                if (ip != null)
                {
                    // Creating and configuring panels can flag them dirty, so freshly loaded
                    // panels are reset to clean.
                    ip.IsDirty = false;

                    if (ip.IsDirty)
                    {
                        string str = string.Format("ERROR!!! IsDirty flag not working correctly in '{0}'", panel.GetType().ToString());
                    }
                }
            }

            return true;
		}

        #region Console Panel Stuff

        /// <summary>
        /// Skipped while a scrollbar thumb is dragged; otherwise each registered panel refreshes
        /// its data under the list lock.
        /// </summary>
        public void OnUpdateData()
        {
            if (SuspendUpdate)
                return;

            lock (ConsolePanels)
            {
                foreach (IConsolePanel panel in ConsolePanels)
                {
                    panel.OnUpdateData();
                }
            }
        }

        /// <summary>
        /// Same pattern as OnUpdateData for the UI step, timing each panel in PerfLog under
        /// "Panel." followed by its ToString.
        /// </summary>
        public void OnUpdateUI()
        {
            if (SuspendUpdate)
                return;

            lock (ConsolePanels)
            {
                foreach (IConsolePanel panel in ConsolePanels)
                {
                    PerfLog.Start("Panel." + panel.ToString());
                    panel.OnUpdateUI();
                    PerfLog.End("Panel." + panel.ToString());
                }
            }
        }

        public void SendPanelMessage(string Message)
        {
            lock (ConsolePanels)
            {
                foreach (IConsolePanel cp in ConsolePanels)
                {
                    cp.OnMessage(Message);
                }
            }
        }

        /// <summary>
        /// Only panels that implement IUpdateHandles take part; this loop does not take the list
        /// lock.
        /// </summary>
        public void RefreshHandles()
        {
            foreach (var panel in ConsolePanels)
            {
                var updateHand = panel as IUpdateHandles;
                if (updateHand != null)
                    updateHand.UpdateHandles();
            }
        }
        #endregion

        #region Layout Funcs

        /// <summary>
        /// The caption is the DisplayName, or the file name when that is empty, run through
        /// translation with the circuit appended: "Main" on circuit "C1" reads "Main (C1)".
        /// </summary>
        public void UpdateLayoutTitle()
        {
            string titleText = DisplayName;
            if (string.IsNullOrEmpty(titleText))
                titleText = FileName;
            titleText = Translate.TranslateString(titleText);
            if (CircuitID.Length > 0)
                titleText = titleText + " (" + CircuitID + ")";

            Text = titleText;
            Invalidate();
        }

        /// <summary>
        /// Stores the ID, resolves it to an index once and pushes that index to every panel, then
        /// refreshes the caption.
        /// </summary>
        public void SetCircuit(string CirID)
        {
            CircuitID = CirID;
            int iIndex = WinBC.GetCircuitIndex(CircuitID);

            foreach (IConsolePanel cp in ConsolePanels)
            {
                cp.CircuitIndex = iIndex;
            }

            UpdateLayoutTitle();
        }

        /// <summary>
        /// A null panel is ignored, and a panel already in the list is not added twice.
        /// </summary>
        public void AddConsolePanel(IConsolePanel cp)
        {
            if (cp == null) return;

            // Lock this system the same way that we do in OnAltTimer
            lock (ConsolePanels)
            {
                if (!ConsolePanels.Contains(cp))
                {
                    ConsolePanels.Add(cp);
                }
            }
        }

        public void RemoveConsolePanel(IConsolePanel cp)
        {
            lock (ConsolePanels)
            {
                ConsolePanels.Remove(cp);
            }
        }

        /// <summary>
        /// Matches only the exact assembly-qualified type name, ignoring case, which is the form
        /// SavePanelToXml writes into the Type element.
        /// </summary>
        private bool IsPanelOfType(IConsolePanel cp, string strPanelType)
        {
            if (String.Compare(cp.GetType().AssemblyQualifiedName, strPanelType, true) == 0)
                return true; // The types are the same!

            return false;
        }

        //returns the number of WIP's in ConsolePanels
        public int GetPanelTypeCount(string strPanelType)
        {
            // Counts registered panels of the given type; CheckInstanceLimit compares the result
            // with the type's maximum.
            int Count = 0;

            foreach (IConsolePanel cp in ConsolePanels)
            {
                if (IsPanelOfType(cp, strPanelType))
                    Count++;
            }

            return Count;
        }

        #endregion

        /// <summary>
        /// Fail means the resolved path lies in the external folder; Exists means saving an unnamed
        /// layout would overwrite a file that is already there.
        /// </summary>
        public enum FileAlreadyExistsResult { Success, Fail, Exists }
        private string GetDefaultFileName()
        {
            // Braces are removed so the name can serve as a file name: "{Pump} View" becomes "Pump
            // View".
            string fileName = DisplayName.Replace("{", "").Replace("}", "");
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = _OriginalFileName;
            }

            return fileName;
        }

        /// <summary>
        /// Resolves where Save would write, after clearing both refs. For a layout never saved,
        /// Name receives the proposed name and the existence check is optional; for a named layout
        /// Name stays empty and its own file is overwritten without a check.
        /// </summary>
        public FileAlreadyExistsResult FileAlreadyExists(bool CheckExisting, ref string Name, ref string FilePath)
        {
            FilePath = "";
            Name = "";

            if (String.IsNullOrEmpty(FileName) == true)
            {
                Name = GetDefaultFileName();
                FilePath = NameToFilePath(true, Name);
                if (IsExternalFilePath(FilePath))
                    return FileAlreadyExistsResult.Fail;
                if (CheckExisting)
                {
                    // Check for existence
                    if (File.Exists(FilePath))
                        return FileAlreadyExistsResult.Exists;
                }
            }
            else
            {
                FilePath = NameToFilePath(true, FileName);
                if (IsExternalFilePath(FilePath))
                    return FileAlreadyExistsResult.Fail;
            }
            return FileAlreadyExistsResult.Success;
        }

        public DialogResult PromptFileAlreadyExists(string Name)
        {
            string msg = string.Format(Resources.LayoutForm_FileExists, Name);
            return MessageBox(msg, MessageBoxButtons.OKCancel, MessageBoxIcon.None);
        }

        /// <summary>
        /// Adopts the proposed name only when an unnamed layout was actually written, so a failed
        /// or cancelled save leaves FileName empty.
        /// </summary>
        public bool Save(bool CheckExisting = true)
        {
            string strFilePath = "";
            string strName = "";
            var res = FileAlreadyExists(CheckExisting, ref strName, ref strFilePath);
            if (FileAlreadyExistsResult.Fail == res)
                return false;
            if (FileAlreadyExistsResult.Exists == res)
            {
                var dr = PromptFileAlreadyExists(strName);
                if (DialogResult.Cancel == dr)
                    return false;
            }

            var bSaved = Save(strFilePath);
            if (bSaved & string.IsNullOrEmpty(FileName))
                FileName = strName;
            return bSaved;
        }

        /// <summary>
        /// Writes the layout to FilePath. With OverwriteExisting false the existing file is loaded
        /// so its Position element can be kept, and if loading fails the file is written fresh. The
        /// window position is stored only when overwriting a floating layout, and the thumbnail is
        /// refreshed only outside design mode for a layout that was dirty. Errors are shown and
        /// return false; scroll and drawing are restored in every case.
        /// </summary>
        public bool Save(string FilePath, bool OverwriteExisting = true)
        {
            bool bResult = false;

            // Store and restore the scroll position, while letting all of the panels be properly sized.
            // The problem is that if the layout scroll position is not zero, the XmlOriginalBounds will
            // revert to incorrect values when the layout is reloaded, as the scroll position will not
            // be saved.  This is an easy fix.
            Point OldScrollPosition = AutoScrollPosition;
            // AutoScrollPosition reads back negative offsets but is set with positive ones, so the
            // saved value is negated: scrolled 120 pixels down reads (0,-120) and is restored as
            // (0,120).
            OldScrollPosition.X = -OldScrollPosition.X;
            OldScrollPosition.Y = -OldScrollPosition.Y;
            DrawingControl.SuspendDrawing(this);

            try
            {
                AutoScrollPosition = new Point(0, 0);
                XmlDocument xmlDoc = new XmlDocument();

                // Keep the original bounds in case we aren't overwriting, and to be sure,
                // we update the bounds only for a maximized window.
                XmlNode pos = null;

                bool bExisting = false;
                if (!OverwriteExisting)
                {
                    try
                    {
                        xmlDoc.Load(FilePath);
                    }
                    catch
                    {
                        // The flag is set when the old file cannot be read, which sends the code
                        // down the new-file path with an XML declaration.
                        bExisting = true;
                    }
                }

                // Add the xml header if we create the file.
                if (OverwriteExisting || bExisting)
                {
                    xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null));
                }
                else
                {
                    pos = xmlDoc.SelectSingleNode("Layout/Position");
                    if (pos != null)
                        pos.ParentNode.RemoveChild(pos);
                }

                // Any previous Layout element is dropped and rebuilt from scratch; only the kept
                // Position node survives.
                var n = xmlDoc.SelectSingleNode("Layout");
                if (n != null)
                    xmlDoc.RemoveChild(n);

                n = xmlDoc.CreateElement("Layout");
                // Read before serialising, so the thumbnail decision reflects the state being
                // saved.
                bool bWasDirty = IsDirty;
                ReadWrite(false, n);

                // If the layout window is floating, we can store the position back in the file.
                if (OverwriteExisting && MainFrame.IsLayoutFloating(this))
                {
                    // Save the position
                    pos = Xml.SaveFormBounds(this, xmlDoc);
                    // A maximized window adds an empty Maximized marker under Position.
                    if (WindowState == FormWindowState.Maximized)
                    {
                        pos.AppendChild(xmlDoc.CreateElement("Maximized"));
                    }
                }

                if (pos != null)
                    n.AppendChild(pos);

                xmlDoc.AppendChild(n);
                xmlDoc.Save(FilePath);

                // No need to re-set the preview bitmap if the IsDirty flag is not set in the layout, it
                // should be consistent with the one on disk!
                if (!AppInfo.DesignMode && bWasDirty)
                {
                    Image _Preview = null;
                    SaveThumbnail(FilePath, ref _Preview);
                    if (_Preview != null)
                        _Preview.Dispose();
                }

                bResult = true;
            }
            catch (Exception ex)
            {
                MessageBox(ex.Message);
            }
            finally
            {
                AutoScrollPosition = OldScrollPosition;
                DrawingControl.ResumeDrawing(this, true);
            }

            return bResult;
        }


        /// <summary>
        /// The INI setting is read once per process and cached in a static field; an empty string
        /// means no external folder is configured.
        /// </summary>
        private static string _ExternalFolder
        {
            get
            {
                if (__ExternalFolder == null)
                {
                    __ExternalFolder = INI.Read("ExternalFolder", "", "");
                }
                return __ExternalFolder;
            }
        }
        private static string __ExternalFolder=null;
        public bool External
        {
            get { return _External; }
            set { _External = value; }
        }
        /// <summary>
        /// A plain prefix test on the path string; it returns false whenever no external folder is
        /// configured.
        /// </summary>
        public static bool IsExternalFilePath(string FilePath)
        {
            if (string.Empty == _ExternalFolder)
                return false;
            return FilePath.StartsWith(_ExternalFolder);
        }

        /// <summary>
        /// With CheckExternalFolder set, a file of that name under the external folder's Layouts
        /// directory wins if it exists. Otherwise the path is built as
        /// $SUPPORTDIR\Layouts\Name.layout and passed to INI.Read as the default value with a null
        /// key.
        /// </summary>
        public static string NameToFilePath(bool CheckExternalFolder, string Name)
        {
            if (CheckExternalFolder &&
                !string.IsNullOrEmpty(_ExternalFolder))
            {
                var path = Path.Combine(_ExternalFolder + "\\Layouts\\", Name + ".layout");
                if (File.Exists(path))
                    return path;
            }
            return INI.Read(null, "$SUPPORTDIR\\Layouts\\" + Name + ".layout", "");
        }

        public void FixupPanelBorders()
        {
            foreach (ChildForm Panel in Panels)
            {
                Panel.FixupBorder();
            }
        }

        public bool HasPermission(string Name)
        {
            return HasPermissionEx(Name, false);
        }

        /// <summary>
        /// Checks run in a fixed order. A layout currently open in the solution builder refuses
        /// everything, even in design mode; design mode otherwise allows everything; external
        /// layouts refuse the three layout-securing permissions. Next comes the regular menu
        /// security check, and then, for those three permissions only, membership of
        /// ModifyPropertiesGroup. The alert appears only on refusal and only when requested.
        /// </summary>
        public bool HasPermissionEx(string Name, bool ShowAlert = false)
        {
            if (!string.IsNullOrEmpty(SolutionBuilderLock.FilePath) &&
                Path.GetFileNameWithoutExtension(SolutionBuilderLock.FilePath).Equals(FileName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (AppInfo.DesignMode)
                return true;

            bool bIsLayoutSecureMenu = Name.Equals("AP: Manage Panels") ||
                                       Name.Equals("AP: Modify Panel Properties") ||
                                       Name.Equals("AP: Manage Layouts");
            //don't edit external layouts
            if (External && bIsLayoutSecureMenu)
                return false;

            if (SecurityHelper.CheckMenu(Name, false, null, false))
            {
                return true;
            }

            // Maybe this is a layout secure menu that can be modified to allow certain groups to modify it via ModifyPropertiesGroup
            if (bIsLayoutSecureMenu && !string.IsNullOrEmpty(_ModifyPropertiesGroup))
            {
                // The current group name is read by handle and compared ignoring case.
                string strTaskGroup = RDB.RDBGetHandleReadStr("GroupName");
                if (strTaskGroup.Equals(_ModifyPropertiesGroup, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }

            if (ShowAlert)
            {
                //warn user
                SecurityHelper.CheckMenu(Name, true, null, false);
            }

            return false;
        }

        /// <summary>
        /// On a bordered layout, editable panels get a sizable frame and the rest a fixed one. On a
        /// borderless layout, only the active panel in design mode shows a sizable frame; every
        /// other panel has none.
        /// </summary>
        internal FormBorderStyle GetChildBorder(bool bActive)
        {
            FormBorderStyle border = FormBorderStyle.Sizable;

            bool bEditable = Editable;

            if(ShowPanelBorder)
                border = bEditable ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
            else
                border = bActive && AppInfo.DesignMode ? FormBorderStyle.Sizable : FormBorderStyle.None;

            return border;
        }

        /// <summary>
        /// Editable is refreshed first; GetChildBorder reads it.
        /// </summary>
        private void UpdateChildFrames()
        {
            Editable = !MainFrame.ReadOnly && this.HasPermission("AP: Manage Panels");
            foreach (ChildForm child in Panels)
            {
				child.UpdateFrame(false);
            }
        }

        public void OnPermissionsChanged()
        {
            UpdateChildFrames();
        }

        /// <summary>
        /// Asks the main frame to re-apply the background of every hosted panel.
        /// </summary>
        public void UpdatePanelBackground()
        {
            foreach (ChildForm cf in Panels)
            {
                MainFrame.UpdatePanelBackground(cf);
            }
        }

        private void menuLayoutProperties_ItemClick(object sender, ItemClickEventArgs e)
        {
            MainFrame.PanelProperties(this, this.Name);
        }

        /// <summary>
        /// Paints in this order: the base background and wallpaper, a hatched band outside MaxSize
        /// in design mode, the snap-grid dots, the connectors in layout coordinates, and finally
        /// the rubber-band rectangle.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            bool bHasMaxSize = HasMaxSize;

            base.OnPaintBackground(e); //drawn first for custom backgrounds
            var graphics = e.Graphics;

            // Draw a max-area
            if (bHasMaxSize && AppInfo.DesignMode)
            {
                Point p = new Point(-this.HorizontalScroll.Value,
                                    -this.VerticalScroll.Value);

                // The region starts as the maximum area within the clip and is complemented
                // against the clip, which leaves exactly the clipped area outside MaxSize to be
                // hatched.
                Rectangle r=new Rectangle(p,MaxSize);
                r.Intersect(e.ClipRectangle);
                using (Region blocked = new Region(r))
                using (HatchBrush hatch = new HatchBrush(HatchStyle.HorizontalBrick, Color.Black, Color.Gray))
                {
                    blocked.Complement(e.ClipRectangle);
                    graphics.FillRegion(hatch, blocked);
                }
            }

            // A dot is drawn wherever the scrolled coordinate is a multiple of the spacing:
            // spacing 10 with a horizontal scroll of 5 gives dots at client x 5, 15, 25 and so on.
            // Dots beyond MaxSize are skipped.
            if(ShowSnapGrid && EffectiveSnapGridSpacing>1)
            {
                int left = e.ClipRectangle.Left;
                for (; left <= e.ClipRectangle.Right; left += 1)
                {
                    if ((left + this.HorizontalScroll.Value) % SnapGridSpacing == 0)
                    {
                        if(bHasMaxSize && left+this.HorizontalScroll.Value>MaxSize.Width)
                            continue;
                        for (int top = e.ClipRectangle.Top; top <= e.ClipRectangle.Bottom; top += 1)
                        {
                           if((top + this.VerticalScroll.Value) % SnapGridSpacing == 0)
                           {
                                if (bHasMaxSize && top + this.VerticalScroll.Value > MaxSize.Height)
                                    continue;

                               graphics.FillRectangle(Brushes.DarkGray, left,top, 1, 1);
                           }
                        }
                    }
                }
            }

            // if designmode or drag select stuff, draw other stuff.
            if (Connectors != null)
            {
                if (_ConnectorDrawArgs == null)
                {
                    _ConnectorDrawArgs = new ConnectorDraw.DrawArgs();
                }

                GraphicsContainer BackupGraphics = null;
                // This is the scroll offset in layout terms, positive when scrolled. Shifting the
                // graphics by its negative draws a connector at layout x 300 at client x 200 when
                // scrolled 100 pixels.
                int iScrollX = ClientToLayoutX(0);
                int iScrollY = ClientToLayoutY(0);
                if (iScrollX != 0 || iScrollY != 0)
                {
                    // The container restores the original transform afterwards, so later drawing
                    // is unaffected.
                    BackupGraphics = graphics.BeginContainer();
                    graphics.TranslateTransform(-iScrollX, -iScrollY);
                }

                _ConnectorDrawArgs.Graphics = graphics;
                Connectors.Draw(_ConnectorDrawArgs);

                if (BackupGraphics != null)
                {
                    graphics.EndContainer(BackupGraphics);
                }
            }

            // The rubber band is drawn only when no connector drag is active and both corners are
            // set.
            if (_ConnectorDrag == null && Point.Empty != _posDragSelStart && Point.Empty != _posDragSelEnd)
            {
                Rectangle rc = getRectangleForPoints(_posDragSelStart, _posDragSelEnd);
                ControlPaint.DrawFocusRectangle(graphics, rc);
            }
        }

        private void menuSnapToGrid_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            var item = e.Item as BarCheckItem;
            SnapToGrid = item.Checked;
        }

        private void menuShowSnapGrid_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            var item = e.Item as BarCheckItem;
            ShowSnapGrid = item.Checked;
        }

        /// <summary>
        /// Clears the point that was captured when the menu opened.
        /// </summary>
        private void popupMenu2_CloseUp(object sender, EventArgs e)
        {
            _ptPaste = null;
        }

        /// <summary>
        /// The layout's background menu is refused in read-only mode, without "AP: Manage Panels",
        /// or when the cursor is over a visible panel, which has its own menu. Otherwise the click
        /// point becomes the paste target and the menu states are refreshed.
        /// </summary>
        private void popupMenu2_BeforePopup(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (MainFrame != null && MainFrame.ReadOnly)
            {
                e.Cancel = true;
                return;
            }

            if(!HasPermission("AP: Manage Panels"))
            {
                e.Cancel = true;
                return;
            }

            for(int i=0;i<Controls.Count;i++)
            {
                var panel = Controls[i] as ChildForm;
                if(panel!=null && panel.Visible)
                {
                    if (RectangleToScreen(panel.Bounds).Contains(System.Windows.Forms.Cursor.Position))
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
            _ptPaste = PointToClient(System.Windows.Forms.Cursor.Position);
            EnableMenuItems();
        }

        /// <summary>
        /// Refreshes the layout menu. Grid items appear only in design mode; snapping is allowed
        /// only for borderless panels or with sticky windows off; paste needs panel data on the
        /// clipboard; Edit Layout shows only outside design mode and not for toolbars; New Panel
        /// needs borders or design mode; undo and redo follow the undo manager.
        /// </summary>
        private void EnableMenuItems()
        {
            // Show snap grid and grid options only in design mode
            menuShowSnapGrid.Visibility = menuSnapToGrid.Visibility = AppInfo.DesignMode ? BarItemVisibility.Always : BarItemVisibility.Never;

            // Allow snap to grid only if panels are windowless or sticky windows is turned off.
            menuSnapToGrid.Enabled = !ShowPanelBorder/*windowless check*/ || ChildForm.m_bStickyWindows.Value == false/*sticky window check*/;

            menuShowSnapGrid.Checked = ShowSnapGrid;
            menuSnapToGrid.Checked = SnapToGrid;

            menuPaste.Enabled = CanPaste;
            
            // Show Edit Layout only outside design mode, and not in a toolbar
            menuEditLayout.Visibility = ((AppInfo.DesignMode == false) && (IsToolbar == false)) ? BarItemVisibility.Always : BarItemVisibility.Never;
            menuNewPanel.Enabled = ShowPanelBorder || AppInfo.DesignMode;

            // Show Undo/Redo only in Design Mode
            menuUndo.Visibility = menuRedo.Visibility = AppInfo.DesignMode ? BarItemVisibility.Always : BarItemVisibility.Never;
            bool bUndo = MainFrame.UndoManager != null;
            menuUndo.Enabled = bUndo ? MainFrame.UndoManager.CanUndoRedo(true) : false;
            menuRedo.Enabled = bUndo ? MainFrame.UndoManager.CanUndoRedo(false) : false;
        }

        /// <summary>
        /// Puts back a panel that RemovePanel took out, for undo and redo; a ChildForm whose Panel
        /// is not an IConsolePanel is refused. The panel goes to the end of Panels (the front) and
        /// is registered directly, without AddConsolePanel's duplicate check.
        /// </summary>
        public bool RestorePanel(ChildForm cfPanel)
        {
            IConsolePanel cp = cfPanel.Panel as IConsolePanel;
            if (cp == null)
                return false;
            lock (Controls)
            {
                Controls.Add(cfPanel);
                Panels.Add(cfPanel);
                ConsolePanels.Add(cp);
                MainFrame.OnPanelAdded(cfPanel.Panel);
                cfPanel.Show();
            }
            return true;
        }

        /// <summary>
        /// Detaches the panel from Controls, Panels and ConsolePanels without closing it, so the
        /// same ChildForm can be restored later.
        /// </summary>
        public bool RemovePanel(ChildForm cfPanel)
        {
            IConsolePanel cp = cfPanel.Panel as IConsolePanel;
            if (cp == null)
                return false;
            lock (Controls)
            {
                Controls.Remove(cfPanel);
                Panels.Remove(cfPanel);
                ConsolePanels.Remove(cp);
                MainFrame.OnPanelRemoved(cfPanel.Panel);
            }
            return true;
        }

        /// <summary>
        /// Requires "AP: Manage Panels". A dirty layout asks first: Yes saves and stops if the save
        /// fails, No goes on with the file as it is on disk, and Cancel stops.
        /// </summary>
        private void menuEditLayout_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (!HasPermission("AP: Manage Panels"))
                return;



            DialogResult dr = System.Windows.Forms.DialogResult.OK;
            if (IsDirty)
            {
                dr = XtraMessageBox.Show(Resources.LayoutSaveBeforeEdit, AppInfo.Name, MessageBoxButtons.YesNoCancel);
                if (DialogResult.Yes == dr && !Save(false))
                {
                    return;
                }
            }

            if (DialogResult.Cancel != dr)
            {
                Edit(this, FileName);
            }
        }

        /// <summary>
        /// Opens the layout's file for editing through SolutionBuilderLock; the path ignores the
        /// external folder.
        /// </summary>
        public static void Edit(Form frmSync, string LayoutName)
        {
            SolutionBuilderLock.EditFile(frmSync, NameToFilePath(false, LayoutName));
        }

        /// <summary>
        /// True when the solution builder lock points at this layout's file, compared ignoring
        /// case.
        /// </summary>
        public bool IsEditing { get { return NameToFilePath(false, FileName).Equals(SolutionBuilderLock.FilePath, StringComparison.OrdinalIgnoreCase); } }

        /// <summary>
        /// Builds a new list on every access. In design mode it walks Controls, front-most first,
        /// and takes the panels whose ConsolePanelBase is Selected; in run mode it holds at most
        /// the context-menu target.
        /// </summary>
        public List<ChildForm> SelectedPanels
        {
            get 
            {
                List<ChildForm> panels = new List<ChildForm>();

                // Select Panels that are "Selected" in the layout if we are in design mode
                if (AppInfo.DesignMode)
                {
                    foreach (var o in Controls)
                    {
                        var cf = o as ChildForm;
                        if (cf != null)
                        {
                            var cp = cf.Panel as ConsolePanelBase;
                            if (cp != null && cp.Selected)
                                panels.Add(cf);
                        }
                    }
                }
                else
                {
                    // Otherwise, select the panel that is under the cursor if it is in view
                    if (_TargetPanel != null)
                        panels.Add(_TargetPanel);
                }

                return panels;
            }
        }

        /// <summary>
        /// Serialises the given items, or the current selection of panels and connectors, as a
        /// Layout/Panels/Connectors XML string on the clipboard under "CF_PANELS". An empty
        /// selection leaves the clipboard untouched, and a Connectors element is added only when at
        /// least one connector was written.
        /// </summary>
        public void CopyPanels(List<object> listSelected = null)
        {
            if (listSelected == null)
            {
                listSelected = SelectedPanels.ToList<object>();
                GetSelectedConnectors<object>(listSelected);
            }

            if (listSelected.Count == 0)
                return;

            var doc = new XmlDocument();
            var layout = doc.CreateElement("Layout");
            var panels = doc.CreateElement("Panels");
            XmlNode connectors = null;
            foreach (var item in listSelected)
            {
                var select = item as ChildForm;
                if (select != null)
                {
                    var panel = doc.CreateElement("Panel");
                    SavePanelToXml(panel, select);
                    panels.AppendChild(panel);
                }
                else
                {
                    var connector = item as ConnectorDraw.CDItem;
                    if (item != null)
                    {
                        if (connectors == null)
                            connectors = doc.CreateElement("Connectors");
                        ConnectorDraw.WriteItemNode(connectors, connector);
                    }
                }
            }
            doc.AppendChild(layout);
            layout.AppendChild(panels);
            if (connectors != null && connectors.HasChildNodes)
                layout.AppendChild(connectors);
            Clipboard.SetData("CF_PANELS", doc.OuterXml);
        }

        /// <summary>
        /// Deletes panels and connectors as one undo batch. Panels are closed, which lets
        /// Panel_Closing record their removal; connectors are removed through
        /// UndoAddRemoveConnectors. Finally, links from the closed panels' master points to
        /// surviving child points are detached and recorded, so undo reattaches them.
        /// </summary>
        private void ClosePanels<T>(List<T> listSelected)
        {
            List<ConnectorDraw.CDItem> Items = null;
            List<ConnectorDraw.CDWindowHandles> Handles = null;
            HashSet<ConnectorDraw.CDPoint> Points = null;

            MainFrame?.UndoManager?.BatchBegin(false);
            foreach (var item in listSelected)
            {
                var select = item as ChildForm;
                if (select != null)
                {
                    if (select.ConnectorHandles != null)
                    {
                        if (Handles == null)
                            Handles = new List<ConnectorDraw.CDWindowHandles>();
                        Handles.Add(select.ConnectorHandles);
                    }

                    select.Close();
                }
                else
                {
                    var connector = item as ConnectorDraw.CDItem;
                    if (connector != null)
                    {
                        if (Items == null)
                            Items = new List<ConnectorDraw.CDItem>();
                        Items.Add(connector);

                        var points = connector as IEnumerable<ConnectorDraw.CDPoint>;
                        if(points!=null)
                        {
                            if (Points == null)
                                Points = new HashSet<ConnectorDraw.CDPoint>();
                            foreach (var p in points)
                            {
                                if(!Points.Contains(p))
                                    Points.Add(p);
                            }
                        }
                    }
                }
            }

            // Remove items from selected panels
            if (Items != null)
            {
                var u = new UndoAddRemoveConnectors(false, this, Items);
                u.UndoRedo(false);
                MainFrame?.UndoManager?.Add(u);
            }            
            
            // Remove points in panels that are about to be removed
            if (Handles != null)
            {
                HashSet<IUndoItem> Connections=null;
                foreach (var allPoints in Handles)
                {
                    if(allPoints!=null)
                    foreach (ConnectorDraw.CDMasterPoint Master in allPoints)
                    {
                        if (Master != null)
                        {
                            foreach (ConnectorDraw.CDChildPoint child in Master.Connections)
                            {
                                if (child != null)
                                {
                                    // Child points that belong to removed connectors are skipped,
                                    // since UndoAddRemoveConnectors already restores their links.
                                    if (Points == null || !Points.Contains(child))
                                    {
                                        var connection = new UndoAddRemoveConnection(this.Connectors, child, Master, null);
                                        MainFrame?.UndoManager?.Add(connection);
                                        if(Connections==null)
                                            Connections=new HashSet<IUndoItem>();
                                        Connections.Add(connection);
                                    }
                                }
                            }
                        }
                    }
                }

                // The collected detach items were added to the undo manager above and run only
                // now, after every master point has been walked.
                if(Connections!=null)
                {
                    foreach (var i in Connections)
                        i.UndoRedo(false);
                    Connections.Clear();
                    Connections = null;
                }

                Handles.Clear();
                Handles = null;
            }
            if (Points != null)
            {
                Points.Clear();
                Points = null;
            }
            MainFrame?.UndoManager?.BatchEnd();
        }

        /// <summary>
        /// Cut is a copy followed by deleting the very same list, so what lands on the clipboard
        /// matches what is removed.
        /// </summary>
        public void CutPanels()
        {
            List<object> listSelected = SelectedPanels.ToList<object>();
            GetSelectedConnectors<object>(listSelected);
            CopyPanels(listSelected);
            ClosePanels<object>(listSelected);
            EnableMenuItems();
        }

        /// <summary>
        /// Does nothing when no panel is selected.
        /// </summary>
        public void MovePanels(Keys KeyCode, Message msg)
        {
            if (SelectedPanels.Count <= 0)
                return;

            var cfSelected = SelectedPanels;
            MovePanels(KeyCode, msg, cfSelected);
        }

        public void RemovePanels()
        {
            List<object> listSelected = SelectedPanels.ToList<object>();
            GetSelectedConnectors<object>(listSelected);
            ClosePanels<object>(listSelected);
            EnableMenuItems();
        }

        /// <summary>
        /// Nudges panels with the arrow keys. Only the first selected panel is moved directly; with
        /// InteractivelyMovingResizing set, Panel_Move drags the other selected panels along. The
        /// first key-down begins a move and the key-up ends it, so holding a key once yields one
        /// undo batch.
        /// </summary>
        public void MovePanels(Keys KeyCode, Message msg, List<ChildForm> listSelected = null)
        {
            if (listSelected == null)
                listSelected = SelectedPanels;
            ChildForm cf = SelectedPanels.First<ChildForm>();
            if (cf==null)
                return;

            if (!_bMovingViaArrowKey)
            {
                _bMovingViaArrowKey = true;
                cf.InteractivelyMovingResizing = true;
                PanelMoveResizeBegin();
            }

            if (msg.Msg == 0x0101)/*WM_KEYUP*/
            {
                PanelMoveResizeEnd();
                cf.InteractivelyMovingResizing = false;
                _bMovingViaArrowKey = false;
                return;
            }

            Point Location = cf.Location;
            // Converts to layout coordinates: AutoScrollPosition is negative when scrolled, so
            // with a scroll of 100 a client X of 20 becomes 120.
            Location.Offset(-AutoScrollPosition.X, -AutoScrollPosition.Y);

            if (KeyCode == Keys.Right)
            {
                // Steps by the spacing, then rounds down onto the grid. With spacing 10, X 47
                // moving right becomes 57 and then 50, and moving left becomes 37 and then 30.
                // With snapping off the spacing is 1 and the rounding changes nothing.
                Location.X += EffectiveSnapGridSpacing;
                Location.X -= Location.X % EffectiveSnapGridSpacing;
            }
            else if (KeyCode == Keys.Left)
            {
                Location.X -= EffectiveSnapGridSpacing;
                Location.X -= Location.X % EffectiveSnapGridSpacing;
            }
            else if (KeyCode == Keys.Up)
            {
                Location.Y -= EffectiveSnapGridSpacing;
                Location.Y -= Location.Y % EffectiveSnapGridSpacing;
            }
            else if (KeyCode == Keys.Down)
            {
                Location.Y += EffectiveSnapGridSpacing;
                Location.Y -= Location.Y % EffectiveSnapGridSpacing;
            }

            // Clamped to the layout origin, then converted back to client coordinates.
            if (Location.X < 0)
                Location.X = 0;
            if (Location.Y < 0)
                Location.Y = 0;

            Location.Offset(AutoScrollPosition.X, AutoScrollPosition.Y);
            cf.Location = Location;
        }

        private void menuCut_ItemClick(object sender, ItemClickEventArgs e)
        {
            CutPanels();
        }

        private void menuCopy_ItemClick(object sender, ItemClickEventArgs e)
        {
            CopyPanels();
        }

        /// <summary>
        /// Pastes the clipboard's "CF_PANELS" data at _ptPaste, or at the default anchor when that
        /// is null; nothing happens when the clipboard holds none.
        /// </summary>
        public void PastePanels()
        {
            string sXml = Clipboard.GetData("CF_PANELS") as string;
            PastePanelsHelper(sXml);
            EnableMenuItems();
        }

        /// <summary>
        /// Rebuilds panels and connectors from copied layout XML as one undo batch. The whole set
        /// is shifted so its top-left corner lands on the paste point, keeping relative positions:
        /// panels at (300,200) and (350,260) pasted at (40,50) arrive at (40,50) and (90,110).
        /// Connector point IDs are renumbered, and the mapping is passed to AddPanel so pasted
        /// panels reconnect to the pasted connectors.
        /// </summary>
        private void PastePanelsHelper(string sXml, bool SelectOne = false)
        {
            if (String.IsNullOrEmpty(sXml))
                return;

            XmlDocument xmlStorage = new XmlDocument();
            xmlStorage.LoadXml(sXml);
            MainFrame.UndoManager?.BatchBegin(false);
            List<XmlNode> Panels = xmlStorage.SelectNodes("/Layout/Panels/Panel").Cast<XmlNode>().ToList();

            // Only a drag-and-drop asks the user to pick a single panel from a multi-panel
            // payload; cancelling ends the batch before anything is added.
            if(SelectOne && Panels.Count>1)
            {
                var arr = Panels.Select((x) => { return Xml.ReadChildElement<string>(x, "Type", ""); });
                PanelSelect s = new PanelSelect(MainFrame, arr.ToList());
                if (DialogResult.OK != s.ShowDialog())
                {
                    MainFrame.UndoManager?.BatchEnd();
                    return;
                }
                XmlNode selection = Panels[s.GetSelectedIndex()];
                Panels.Clear();
                Panels.Add(selection);
            }

            DrawingControl.SuspendDrawing(this);

            Point ptUpperLeft = new Point(int.MaxValue, int.MaxValue);
            var bInView = false;

            // Find top-left of all panels in collection, but skip those that cause the limit of max panels to be exceeded
            for (int i = Panels.Count - 1; i >= 0; i--)
            {
                if(!CheckAddPanel(false))
                {
                    break;
                }

                Rectangle rcPanel = new Rectangle(-1, -1, -1, -1);
                bool _bMaximized = false;
                Xml.RestoreFormBounds(Panels[i].SelectSingleNode("Position"), out rcPanel, out _bMaximized, true);
                // All four values at -1 mean the node had no usable Position, so it does not move
                // the corner.
                if (-1 != rcPanel.X || -1 != rcPanel.Y || -1 != rcPanel.Width || -1 != rcPanel.Height)
                {
                    ptUpperLeft.X = Math.Min(ptUpperLeft.X, rcPanel.X);
                    ptUpperLeft.Y = Math.Min(ptUpperLeft.Y, rcPanel.Y);
                }
            }

            List<object> listSelected = new List<object>();

            var connectors = xmlStorage.SelectNodes("/Layout/Connectors/Connector");
            // ID Mapping from one ID space to the next.
            Dictionary<int /*source*/, int /*target*/> IDMapping = new Dictionary<int, int>();

            List<ConnectorDraw.CDItem> drawItems = null;
            foreach(XmlNode connector in connectors)
            {
                ConnectorDraw.CDItem item = ConnectorDraw.CDItem.FromNode(connector);
                if(item != null)
                {
                    var pointItem = item as IEnumerable<ConnectorDraw.CDPoint>;
                    if(pointItem!=null)
                        foreach (var point in pointItem)
                        {
                            // Map to the new ID
                            if(point.ID>0)
                            {
                                // Only positive IDs are remapped; the old-to-new map lets panel
                                // connection handles find the new points.
                                int iNewID = Connectors.GetNewID();
                                IDMapping.Add(point.ID, iNewID);
                                point.ID = iNewID;
                            }

                            // Need to ungroupify the distance from the upper left.
                            ptUpperLeft.X = Math.Min(ptUpperLeft.X, point.X);
                            ptUpperLeft.Y = Math.Min(ptUpperLeft.Y, point.Y);
                        }
                    
                    if (drawItems == null)
                        drawItems = new List<ConnectorDraw.CDItem>();
                    drawItems.Add(item);
                }
            }
            // False when nothing contributed a position; pasted items then keep their stored
            // coordinates.
            bInView = ptUpperLeft.X != int.MaxValue && ptUpperLeft.Y != int.MaxValue;

            // Offset a location relative to the upper left onto the paste location.
            Point GetPasteLocation(int x, int y)
            {
                Point ptNewLocation = _ptPaste.HasValue ? _ptPaste.Value : _ptPasteDefault;
                ptNewLocation.X += x - ptUpperLeft.X;
                ptNewLocation.Y += y - ptUpperLeft.Y;
                return ptNewLocation;
            }

            if (drawItems != null)
            {
                foreach(var item in drawItems)
                {
                    Connectors.AddItem(item);
                    MainFrame.OnPanelAdded(item);
                    listSelected.Add(item);
                }

                if (bInView)
                {
                    // Move the selected item
                    ConnectorDraw.DragHandler moveHandler = new ConnectorDraw.DragHandler(ConnectorDraw.DragKind.Move, ptUpperLeft.X, ptUpperLeft.Y, drawItems, null);
                    Point ptNewLocation = GetPasteLocation(ptUpperLeft.X, ptUpperLeft.Y);
                    moveHandler.OnMouseMove(ptNewLocation.X, ptNewLocation.Y);
                }

                // The items are already in the scene, so the undo item is only recorded, not
                // executed.
                UndoAddRemoveConnectors ue = new UndoAddRemoveConnectors(true, this, drawItems);
                MainFrame.UndoManager?.Add(ue);
            }

            for (int i = Panels.Count - 1; i >= 0; i--)
            {
                // This pass shows alerts; reaching the panel limit, or a type's instance limit
                // below, stops the remaining panels from being pasted.
                if (!CheckAddPanel(true))
                {
                    break;
                }

                XmlNode nPanel = Panels[i];

                // Do not bother adding panels we are not permitted to.
                XmlNode eType = nPanel.SelectSingleNode("Type");
                if (eType != null)
                {
                    string strType = eType.InnerText;

                    if (!CheckInstanceLimit(strType))
                    {
                        break;
                    }

                    // Panels are processed from the last node to the first.
                    ChildForm cf = AddPanel(strType, nPanel, IDMapping);
                    if (cf != null)
                    {
                        MainFrame.OnPanelAdded(cf.Panel);
                        listSelected.Add(cf.Panel);

                        if (bInView)
                            cf.Location = GetPasteLocation(cf.Location.X, cf.Location.Y);

                        // Undo entries for pasted panels are recorded only in design mode.
                        if (AppInfo.DesignMode)
                            MainFrame.UndoManager?.Add(new UndoPanelAddRemove(this, cf, false));
                    }
                }
            }

            MainFrame.SubObjectsSelected(listSelected);
            DrawingControl.ResumeDrawing(this, true);
            MainFrame.UndoManager?.BatchEnd();

			// In design mode, pasted panels get an immediate data and UI refresh; connector items
			// in the list are skipped because they are not IConsolePanel.
			if (AppInfo.DesignMode)
			{
				foreach (var o in listSelected)
				{
					var cp = o as IConsolePanel;
					if (cp != null)
					{
						cp.OnUpdateData();
						cp.OnUpdateUI();
					}
				}
			}
        }

        private void menuPaste_ItemClick(object sender, ItemClickEventArgs e)
        {
            PastePanels();
        }

        /// <summary>
        /// Only panels count here, so a selection made only of connectors leaves Cut and Copy
        /// disabled in the panel menu.
        /// </summary>
        public bool CanCopyCut { get { return SelectedPanels.Count > 0; } }
        public bool CanPaste { get { return Clipboard.ContainsData("CF_PANELS"); } }

        private void popupMenu1_BeforePopup(object sender, System.ComponentModel.CancelEventArgs e)
        {
            menuCopy.Enabled = menuCut.Enabled = CanCopyCut;
        }

        private void menuUndo_ItemClick(object sender, ItemClickEventArgs e)
        {
            MainFrame.UndoManager?.UndoRedo(true);
            EnableMenuItems();
        }

        private void menuRedo_ItemClick(object sender, ItemClickEventArgs e)
        {
            MainFrame.UndoManager?.UndoRedo(false);
            EnableMenuItems();
        }

        private void menuRemove_ItemClick(object sender, ItemClickEventArgs e)
        {
            RemovePanels();
        }

        private void menuAlignLeft_ItemClick(object sender, ItemClickEventArgs e)
        {
            AlignPanels(ALIGN_LEFT);
        }

        private void menuAlignCenter_ItemClick(object sender, ItemClickEventArgs e)
        {
            // ALIGN_VERT_CENTER moves Left so the panel's horizontal centre matches the target's.
            AlignPanels(ALIGN_VERT_CENTER);
        }

        private void menuAlignRight_ItemClick(object sender, ItemClickEventArgs e)
        {
            AlignPanels(ALIGN_RIGHT);
        }

        private void menuAlignTop_ItemClick(object sender, ItemClickEventArgs e)
        {
            AlignPanels(ALIGN_TOP);
        }

        private void menuAlignMiddle_ItemClick(object sender, ItemClickEventArgs e)
        {
            // ALIGN_HORZ_CENTER moves Top so the panel's vertical centre matches the target's.
            AlignPanels(ALIGN_HORZ_CENTER);
        }

        private void menuAlignBottom_ItemClick(object sender, ItemClickEventArgs e)
        {
            AlignPanels(ALIGN_BOTTOM);
        }

        /// <summary>
        /// Lines up every other selected panel with the context-menu target, which stays where it
        /// is, inside one move/resize undo batch. Width or height is set again after moving in case
        /// the position change altered it. Example: a target Right of 400 and a 120-wide panel give
        /// Left 280; for centring, a target at Left 100 with width 200 and a 50-wide panel give
        /// Left 175.
        /// </summary>
        private void AlignPanels(int mode)
        {
            if (_TargetPanel == null) return;
            this.PanelMoveResizeBegin();

            int orginalHeight;
            int orginalWidth;

            foreach (ChildForm panel in SelectedPanels)
            {
                if (panel != _TargetPanel)
                {
                    // Store the original height
                    if (mode == ALIGN_LEFT)
                    {
                        orginalWidth = panel.Width;
                        panel.Left = _TargetPanel.Left;
                        panel.Width = orginalWidth;
                    }
                    else if (mode == ALIGN_RIGHT)
                    {
                        orginalWidth = panel.Width;
                        panel.Left = _TargetPanel.Right - orginalWidth;
                        panel.Width = orginalWidth;
                    }
                    else if (mode == ALIGN_TOP)
                    {
                        orginalHeight = panel.Height;
                        panel.Top = _TargetPanel.Top;
                        panel.Height = orginalHeight;
                    }
                    else if (mode == ALIGN_BOTTOM)
                    {
                        orginalHeight = panel.Height;
                        panel.Top = _TargetPanel.Bottom - orginalHeight;
                        panel.Height = orginalHeight;
                    }
                    else if (mode == ALIGN_HORZ_CENTER)
                    {
                        orginalHeight = panel.Height;
                        panel.Top = _TargetPanel.Top + (_TargetPanel.Height / 2) - (orginalHeight / 2);
                        panel.Height = orginalHeight;
                    }
                    else if (mode == ALIGN_VERT_CENTER)
                    {
                        orginalWidth = panel.Width;
                        panel.Left = _TargetPanel.Left + (_TargetPanel.Width / 2) - (orginalWidth / 2);
                        panel.Width = orginalWidth;
                    }
                }
            }

            IsDirty = true;
            this.PanelMoveResizeEnd();
        }

        /// <summary>
        /// Copies the width, height or both from the target to the other selected panels; needs at
        /// least two selected panels and a target.
        /// </summary>
        private void MakeSameSize(int mode)
        {
            if (SelectedPanels.Count < 2 || _TargetPanel == null) return;
            this.PanelMoveResizeBegin();
            foreach (ChildForm panel in SelectedPanels)
            {
                if (panel != _TargetPanel)
                {
                    if (mode == SAME_SIZE_BOTH ||
                        mode == SAME_SIZE_WIDTH)
                    {
                        panel.Width = _TargetPanel.Width;
                    }

                    if (mode == SAME_SIZE_BOTH ||
                        mode == SAME_SIZE_HEIGHT)
                    {
                        panel.Height = _TargetPanel.Height;
                    }
                }
            }
            IsDirty = true;
            this.PanelMoveResizeEnd();
        }

        private void menuMakeSameSizeWidth_ItemClick(object sender, ItemClickEventArgs e)
        {
            MakeSameSize(SAME_SIZE_WIDTH);
        }

        private void menuMakeSameSizeHeight_ItemClick(object sender, ItemClickEventArgs e)
        {
            MakeSameSize(SAME_SIZE_HEIGHT);
        }

        private void menuMakeSameSizeBoth_ItemClick(object sender, ItemClickEventArgs e)
        {
            MakeSameSize(SAME_SIZE_BOTH);
        }

        private void menuSpaceEvenlyAcross_ItemClick(object sender, ItemClickEventArgs e)
        {
            SpaceEvenly(SPACE_EVENLY_ACROSS);
        }

		private void menuSpaceEvenlyDown_ItemClick(object sender, ItemClickEventArgs e)
        {
            SpaceEvenly(SPACE_EVENLY_DOWN);
        }

        /// <summary>
        /// Keeps the span of the outermost panels and spreads the free space equally between
        /// neighbours, taking panels in order of their left (or top) edge. The gap is (span minus
        /// total size) divided by (count minus 1), rounded and floored at 0. Example across: panels
        /// at 0 (width 100), 150 (width 50) and 400 (width 100) span 500 with 250 used, so the gap
        /// is 125 and the middle panel moves to 225; the first panel stays put.
        /// </summary>
        private void SpaceEvenly(int mode)
        {
            // We need at least 3 panels.
            if (SelectedPanels.Count < 3) return;

            // The free space (the whole span minus the total size of the panels)
            // is spread evenly over the gaps between the panels.

            int iLeft = -1;
            int iTop = -1;
            int iRight = -1;
            int iBottom = -1;
            int iTotalWidth = 0;
            int iTotalHeight = 0;
            foreach (ChildForm panel in SelectedPanels)
            {
                if (iLeft == -1
                 || iLeft > panel.Left)
                {
                    iLeft = panel.Left;
                }

                if (iRight == -1
                 || iRight < panel.Right)
                {
                    iRight = panel.Right;
                }

                if (iTop == -1
                 || iTop > panel.Top)
                {
                    iTop = panel.Top;
                }

                if (iBottom == -1
                 || iBottom < panel.Bottom)
                {
                    iBottom = panel.Bottom;
                }

                iTotalWidth += panel.Width;
                iTotalHeight += panel.Height;
            }

            this.PanelMoveResizeBegin();

            if (mode == SPACE_EVENLY_ACROSS)
            {
                List<ChildForm> childList = SelectedPanels.OrderBy(x => x.Left).ToList();

                // Number of pixels between each panel.
                int iPixels = Math.Max(Convert.ToInt32(Convert.ToDouble(iRight - iLeft - iTotalWidth) / Convert.ToDouble(childList.Count - 1)), 0);

                // Stored value of the right side of the last panel.
                int iLastRightPosition = childList[0].Right;

                // Panel i starts one gap after the right edge of panel i-1 as it was just placed.
                for (int i = 1; i < childList.Count; ++i)
                {
                    // Create a new rectangle to store these points. If you don't do it, 
                    // the ORIGINAL BOUNDS will be reset to the new point.
                    Rectangle originalBounds = new Rectangle();
                    originalBounds.Location = childList[i].Location;
                    originalBounds.Width = childList[i].Width;
                    originalBounds.Height = childList[i].Height;

                    originalBounds.Offset(DisplayRectangle.Location);

                    // Set the new X position
                    childList[i].Left = iLastRightPosition + iPixels;

                    // Maintain the width.  We just want to evenly space them.
                    childList[i].Width = originalBounds.Width;

                    iLastRightPosition = childList[i].Right;
                }
            }
            else if (mode == SPACE_EVENLY_DOWN)
            {
                List<ChildForm> childList = SelectedPanels.OrderBy(x => x.Top).ToList();

                // Number of pixels between each panel.
                int iPixels = Math.Max(Convert.ToInt32(Convert.ToDouble(iBottom - iTop - iTotalHeight) / Convert.ToDouble(childList.Count - 1)), 0);

                // Stored value of the bottom side of the last panel.
                int iLastBottomPosition = childList[0].Bottom;

                for (int i = 1; i < childList.Count; ++i)
                {
                    // Create a new rectangle to store these points. If you don't do it, 
                    // the ORIGINAL BOUNDS will be reset to the new point.
                    Rectangle originalBounds = new Rectangle();
                    originalBounds.Location = childList[i].Location;
                    originalBounds.Width = childList[i].Width;
                    originalBounds.Height = childList[i].Height;

                    originalBounds.Offset(DisplayRectangle.Location);

                    // Set the new Y position
                    childList[i].Top = iLastBottomPosition + iPixels;

                    // Maintain the height.  We just want to evenly space them.
                    childList[i].Height = originalBounds.Height;

                    iLastBottomPosition = childList[i].Bottom;
                }
            }

            this.IsDirty = true;
            this.PanelMoveResizeEnd();
        }

        /// <summary>
        /// Brings panels to the front in list order, so the last entry in Panels ends up
        /// front-most, matching the order in the file.
        /// </summary>
        public void RestoreZOrder()
        {
            for (int i = 0; i < Panels.Count; i++)
            {
                Panels[i].BringToFront();
            }
        }

        // If null, no large preview is generated when saving the thumbnail.
        private static string _LayoutPreviewLargeSizeText = null;
        /// <summary>
        /// Null means no large preview; the text field caches the INI value so the setting is read
        /// once.
        /// </summary>
        private static Size? _LayoutPreviewLargeSize = null;
        /// <summary>
        /// The INI value "w,h" gives the large preview size. An empty value disables it, and text
        /// that does not parse falls back to 800×600. A zero or negative dimension makes
        /// SaveThumbnail use the layout's own size. Setting null clears the cache, so the next read
        /// goes back to the INI.
        /// </summary>
        public static Size? LayoutPreviewLargeSize
        {
            get
            {
                if(_LayoutPreviewLargeSizeText==null)
                {
                    _LayoutPreviewLargeSizeText = INI.Read("LayoutPreviewLargeSize", "800,600", "").Trim();
                    if(string.IsNullOrEmpty(_LayoutPreviewLargeSizeText))
                    {
                        _LayoutPreviewLargeSize = null;
                        return _LayoutPreviewLargeSize;
                    }

                    Size sz = new Size(800, 600);
                    try
                    {
                        int i = _LayoutPreviewLargeSizeText.IndexOf(",");
                        var w = int.Parse(_LayoutPreviewLargeSizeText.Substring(0, i));
                        var h = int.Parse(_LayoutPreviewLargeSizeText.Substring(i + 1));
                        sz.Width = w;
                        sz.Height = h;
                    }
                    catch (Exception) { }
                    _LayoutPreviewLargeSize = sz;
                }
                return _LayoutPreviewLargeSize;
            }
            set
            {
                _LayoutPreviewLargeSize = value;
                if (!_LayoutPreviewLargeSize.HasValue)
                    _LayoutPreviewLargeSizeText = null;                
            }
        }
        /// <summary>
        /// Saves PNG previews next to the layout file: a 159×79 "layout.png", returned through
        /// _Preview after disposing any previous image, plus an optional "layout.large.png". When
        /// the preferred size exceeds the window, the form is moved temporarily into an auto-sizing
        /// Panel with the grid and invisible panels hidden, so the capture covers the whole layout;
        /// parent, MDI owner, z-index and settings are restored afterwards. Returns true if at
        /// least one preview was written.
        /// </summary>
        public bool SaveThumbnail(string FilePath, ref Image _Preview)
        {
            bool bResult = false;

            bool bTempCut = PreferredSize.Width > Width || PreferredSize.Height > Height;

            Form mdiParent = MdiParent;
            Control parent = null;
            bool bAutoSize = false;
            int iZ = -1;
            bool bSnapGrid = false;
            bool bInvis = false;
            if (bTempCut)
            {
                // Need to unparent the temporary panel (so that we don't affect the visible part of the layout as we pan/zoom manually)
                //  to size it properly to capture its entire thumbnail size (if it's bigger than the visible boundaries)
                parent = this.Parent;

                if (parent != null)
                {
                    iZ = parent.Controls.GetChildIndex(this);
                }

                bAutoSize = this.AutoSize;
                bSnapGrid = ShowSnapGrid;
                bInvis = ShowInvisiblePanels;
                if (parent != null)
                {
                    SetRedraw.Suspend(parent);
                }

                Panel dummyPanel = new Panel();
                dummyPanel.AutoSize = true;
                this.AutoSize = true;
                ShowSnapGrid = false;
                ShowInvisiblePanels = false;


                if (mdiParent != null)
                    mdiParent.RemoveOwnedForm(this);

                dummyPanel.Controls.Add(this);
            }

            int iPreviewCount = 1;
            Size? lSize = LayoutPreviewLargeSize;

            bool bUseOriginalSizing = false;
            if (lSize.HasValue)
            {
                bUseOriginalSizing = lSize.Value.Width <= 0 || lSize.Value.Height <= 0;
                ++iPreviewCount;
            }

            // Z Sort.
            for(int i=0; i<Panels.Count;i++)
            {
                // Child indices are set from the Panels order for the capture and reversed
                // afterwards; with three panels, Panels[0..2] end at indices 3, 2 and 1.
                this.Controls.SetChildIndex(Panels[i], i);
            }

            // Save a PNG thumbnail for each preview size.
            for (int iIndex = 0; iIndex < iPreviewCount; ++iIndex)
            {
                string strExtension = "layout.png";
                int iWidth = this.Width;
                int iHeight = this.Height;

                int iNewWidth = 159;
                int iNewHeight = 79;
                bool bNormalPreview = iIndex == 0;
                if (!bNormalPreview)
                {
                    strExtension = "layout.large.png";
                    iNewWidth = bUseOriginalSizing ? iWidth : lSize.Value.Width;
                    iNewHeight = bUseOriginalSizing ? iHeight : lSize.Value.Height;
                }


                // ChangeExtension replaces ".layout" with the two-part extension, so "Main.layout"
                // becomes "Main.layout.png".
                string file = Path.ChangeExtension(FilePath, strExtension).Replace('\\', Path.DirectorySeparatorChar);
                try
                {
                    Bitmap bitmap = new Bitmap(iWidth, iHeight);

                    DrawToBitmap(bitmap, new Rectangle(0, 0, iWidth, iHeight));

                    if (bNormalPreview)
                    {
                        if (_Preview != null)
                            _Preview.Dispose();
                        _Preview = null;
                    }

                    // The full-size capture is scaled into a new bitmap and then disposed; the
                    // normal preview is kept for the caller, while the large one is disposed after
                    // saving.
                    Image imageToSave = new Bitmap(bitmap, iNewWidth, iNewHeight);
                    bitmap.Dispose();
                    imageToSave.Save(file, System.Drawing.Imaging.ImageFormat.Png);

                    if (bNormalPreview)
                        _Preview = imageToSave;
                    else
                        imageToSave.Dispose();

                    bResult = true;
                }
                catch (Exception)
                {
                }
            }

            // Restore Z Sort for proper tab navigation in designer.
            for (int i = 0; i < Panels.Count; i++)
            {
                this.Controls.SetChildIndex(Panels[i], Panels.Count-i);
            }


            // Restores the state changed above; with an MDI parent, the form is re-attached
            // through MdiParent instead of Controls.
            if (bTempCut)
            {
                AutoSize = bAutoSize;
                this.ShowSnapGrid = bSnapGrid;
                this.ShowInvisiblePanels = bInvis;
                if (mdiParent != null)
                {
                    Parent.Controls.Remove(this);
                    MdiParent = mdiParent;
                }
                else if (parent != null)
                {
                    parent.Controls.Add(this);
                }
                if (parent != null)
                {
                    parent.Controls.SetChildIndex(this, iZ);
                    SetRedraw.Resume(parent);
                }
            }

            return bResult;
        }

        /// <summary>
        /// "$SHOWGROUP;id" shows a group, and any other first token hides it. Messages without a
        /// second part or with an empty ID are ignored. Panels whose handle is not yet created are
        /// left alone, and connector items that implement ICDGroupItem in the same group follow as
        /// well.
        /// </summary>
        public void OnShowHideGroup(string sMsg)
        {
            string[] sShowHideGrp = sMsg.Split(';');
            if (sShowHideGrp.Length < 2)
                return;

            bool bShow = sShowHideGrp[0].Equals("$SHOWGROUP", StringComparison.OrdinalIgnoreCase);
            string strGrpID = sShowHideGrp[1];
            if (string.IsNullOrEmpty(strGrpID))
                return;

            foreach (ChildForm panel in Panels)
            {
                Console.Shared.ConsolePanelBase cpb = panel.Panel as Console.Shared.ConsolePanelBase;
                if (cpb != null && strGrpID.Equals(cpb.GroupID, StringComparison.OrdinalIgnoreCase) && panel.IsHandleCreated)
                {
                    panel.Visible = bShow;
                }
            }

            if(Connectors!=null)
            {
                foreach(var item in Connectors.Items)
                {
                    var groupItem = item as ConnectorDraw.ICDGroupItem;
                    if(groupItem!=null && strGrpID.Equals(groupItem.GroupID, StringComparison.OrdinalIgnoreCase))
                    {
                        groupItem.Visible = bShow;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the user controls (not the ChildForms) of every panel sharing the given panel's
        /// GroupID, including the panel itself, plus the grouped connectors; an empty or missing
        /// group gives an empty list.
        /// </summary>
        public List<object> GetGroup(ChildForm cf)
        {
            var group = new List<object>();
            Console.Shared.ConsolePanelBase cpb = cf.Panel as Console.Shared.ConsolePanelBase;
            string strGrpID = cpb != null? cpb.GroupID : "";
            if (!string.IsNullOrEmpty(strGrpID))
            {
                foreach (ChildForm panel in Panels)
                {
                    var cpbMember = panel.Panel as Console.Shared.ConsolePanelBase;
                    if(cpbMember != null && cpbMember.GroupID.Equals(strGrpID, StringComparison.OrdinalIgnoreCase))
                    {
                        group.Add(cpbMember);
                    }
                }

                if(Connectors!=null)
                {
                    foreach(var item in Connectors.Items)
                    {
                        var groupItem = item as ConnectorDraw.ICDGroupItem;
                        if(groupItem!=null && strGrpID.Equals(groupItem.GroupID, StringComparison.OrdinalIgnoreCase))
                        {
                            group.Add(item);
                        }
                    }
                }
            }
            return group;
        }

        private void menuShowInvisiblePanels_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            var item = e.Item as BarCheckItem;
            ShowInvisiblePanels = item.Checked;
        }

        /// <summary>
        /// Load statistics for one panel type: how many were loaded and their total milliseconds.
        /// </summary>
        public class PanelLoad
        {
            public string Name;
            public int Count;
            public long Time;
        }

        /// <summary>
        /// Shared by all layouts; ResetPanelLoad(true) sets it to null, which stops SavePanelLoad
        /// from recording.
        /// </summary>
        private static Dictionary<string, PanelLoad> _PanelLoad = new Dictionary<string, PanelLoad>(StringComparer.OrdinalIgnoreCase);
        private static void SavePanelLoad(string Name, int Time)
        {
            if (_PanelLoad == null)
                return;
            PanelLoad p = null;
            if (!_PanelLoad.TryGetValue(Name, out p))
            {
                p = new PanelLoad();
                p.Name = Name;
                _PanelLoad[Name] = p;
            }
            p.Count++;
            p.Time += Time;
        }
        /// <summary>
        /// Returns the statistics collected so far; Clear true stops collection, and false starts a
        /// fresh empty table.
        /// </summary>
        public static Dictionary<string, PanelLoad> ResetPanelLoad(bool Clear)
        {
            var l = _PanelLoad;
            if(Clear)
            {
                _PanelLoad = null;
                return l;
            }
            _PanelLoad = new Dictionary<string, PanelLoad>(StringComparer.OrdinalIgnoreCase);
            return l;
        }
        /// <summary>
        /// Names are cut at the first comma, so an assembly-qualified name such as
        /// "Console.BarPanel, Console.Panels" logs as "Console.BarPanel"; a line with the total
        /// follows.
        /// </summary>
        public static void LogPanelLoad(MsgLog Log, Dictionary<string, PanelLoad> PanelLoad)
        {
            if (PanelLoad == null)
                return;
            long lTotalTime = 0;
            foreach (var p in PanelLoad.Values)
            {
                var name = p.Name;
                int iEnd = name.IndexOf(',');
                if (iEnd > 0)
                    name = name.Substring(0, iEnd);
                Log.Write(string.Format("{0}: {1} items took {2}ms to load...", name, p.Count, p.Time), MsgLog.eMode.MSGLOGGER_MODE_RELEASE, MsgLog.eMsgType.MSGLOG_TYPE_INFORMATIONAL);
                lTotalTime += p.Time;
            }
            Log.Write(string.Format("Total time for all items: {0}ms", lTotalTime), MsgLog.eMode.MSGLOGGER_MODE_RELEASE, MsgLog.eMsgType.MSGLOG_TYPE_INFORMATIONAL);
        }

        /// <summary>
        /// Setting a path turns the form into a template host: the move and duplicate submenus are
        /// hidden, Save Panel Template appears, Save As gets a new caption, and the caption becomes
        /// the file name.
        /// </summary>
        protected string PanelTemplatePath
        {
            get { return _PanelTemplatePath; }
            set
            {
                _PanelTemplatePath = value;
                barSubItem1.Visibility = BarItemVisibility.Never;
                menuDuplicate.Visibility = BarItemVisibility.Never;
                menuSavePanelTemplate.Visibility = BarItemVisibility.Always;
                menuSaveAsTemplate.Caption = Resources.MENU_PANEL_TEMPLATE_SAVE_AS;
                Text = Path.GetFileNameWithoutExtension(_PanelTemplatePath);
            }
        }
        private string _PanelTemplatePath;

        public bool IsHostingPanelTemplate { get { return !string.IsNullOrEmpty(_PanelTemplatePath); } }
        /// <summary>
        /// Requires hosting a template and holding "AP: Modify Panel Properties"; the security
        /// check shows its alert when it refuses.
        /// </summary>
        public bool CanModifyTemplate
        {
            get
            {
                return IsHostingPanelTemplate && SecurityHelper.CheckMenu("AP: Modify Panel Properties", true, null, false);
            }
        }

        /// <summary>
        /// Writes a &lt;Panels&gt; file with one &lt;Panel&gt; taken from Controls[0], the
        /// front-most child control, since AddPanel inserts each new panel at index 0. If that
        /// control is not a ChildForm, an empty Panel element is written. Errors are shown and
        /// return false.
        /// </summary>
        private bool SavePanelTemplate(string sPanelTemplatePath)
        {
            bool bRet = true;
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml("<Panels/>");
                XmlNode rootNode = xDoc.SelectSingleNode("Panels");
                XmlElement e = xDoc.CreateElement("Panel");
                ChildForm panel = Controls[0] as ChildForm;
                if (panel != null)
                {
                    SavePanelToXml(e, panel);
                }
                rootNode.AppendChild(e);

                xDoc.Save(sPanelTemplatePath);
            }
            catch (Exception ex)
            {
                MessageBox(ex.Message);
                bRet = false;
            }
            return bRet;
        }
        private void menuSavePanelTemplate_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            SavePanelTemplate(this._PanelTemplatePath);
        }
        /// <summary>
        /// Hook for subclasses, called after a template file has been saved.
        /// </summary>
        protected virtual void OnSaveAsTemplate(string sFilePath)
        {
        }

        #region Panel Stuff
        /// <summary>
        /// Refuses a new panel in run mode on a borderless layout, without "AP: Manage Panels", or
        /// at the per-layout maximum; alerts are optional.
        /// </summary>
        public bool CheckAddPanel(bool ShowAlert = true)
		{
            if (AppInfo.DesignMode == false && !ShowPanelBorder)
            {
                if (ShowAlert)
                {
                    XtraMessageBox.Show(string.Format(Resources.NO_ADD_PANEL_BORDERLESS_LAYOUT), MainFrame.MessageBoxTitle, MessageBoxButtons.OK);
                }
                return false;
            }

            if (!HasPermissionEx("AP: Manage Panels", ShowAlert))
                return false;

			// Too many panels?
			if (Panels.Count >= SysLimits.MAX_PANELS_PER_LAYOUT)
			{
				if (ShowAlert)
				{
                    XtraMessageBox.Show(string.Format(Resources.MAX_PANELS_PER_LAYOUT, SysLimits.MAX_PANELS_PER_LAYOUT), MainFrame.MessageBoxTitle, MessageBoxButtons.OK);
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Refuses an unknown type silently, and a type already at its maximum instance count with
		/// a message. Example: with a limit of 2 and two instances registered, a third is refused.
		/// </summary>
		public bool CheckInstanceLimit(string strPanelType)
		{
			Type type = null;
			string strPanelName = "";
            bool bSingleInstance = false;
			int iMaxInstanceLimit = int.MaxValue;
            if (PanelItem.GetPanelTypeInfo(strPanelType, ref type, ref strPanelName, ref bSingleInstance, ref iMaxInstanceLimit) == false)
				return false;

			// Trying to exceed any instance limit on the panel type?
			if (GetPanelTypeCount(strPanelType) >= iMaxInstanceLimit)
			{
				string strMsg = String.Format(Resources.PANEL_TYPE_LIMIT_REACHED, iMaxInstanceLimit, strPanelName);
				XtraMessageBox.Show(this, strMsg, AppInfo.Name);
				return false;
			}
			return true;
		}

		// If AP could not read, maybe the file was garbage?  We will handle the null.
		private XmlNodeList ReadPanelNodes(string sFileName)
		{
			try
			{
				XmlDocument xDoc = new XmlDocument();
                xDoc.Load(sFileName);
                var nPanels = xDoc.SelectSingleNode("Panels");
                return nPanels != null ? nPanels.SelectNodes("Panel") : xDoc.SelectNodes("Panel");                
            }
			catch(Exception )
			{
			}
			return null;
		}
		
		/// <summary>
		/// Asks the user for a panel type or template. A template file yields one panel per Panel
		/// node, each with its APIDs renumbered and checked against instance limits and the layout
		/// type; a selection that is not a file is created directly by type name. Returns null when
		/// refused or cancelled, and otherwise the list of panels created.
		/// </summary>
		public List<ChildForm> AddPanel()
		{
            List<ChildForm> adds = new List<ChildForm>();
            if (!CheckAddPanel(true))
				return null;

			PanelSelect form = new PanelSelect(MainFrame, null);
			if (DialogResult.OK != form.ShowDialog())
				return null;

			XmlNodeList nList = ReadPanelNodes(form.SelectedType);
            if (nList != null)
            {
                foreach (XmlNode node in nList)
                {
                    var sType = "";
                    LoadPanelTemplate(node, true, ref sType);
                    if(CheckInstanceLimit(sType)) // Avoid running out of instance handles for softkeys and hardkeys
                    { 
                        if (MainFrame.CanAddPanel(sType, true)) // Show alert in case panel is not permitted in this layout type
                        {
                            ChildForm cfAdd = AddPanel(sType, node);
                            adds.Add(cfAdd);
                        }
                    }
                }
            }
            else
			{
                // Here the selection is treated as a type name.
                if (!CheckInstanceLimit(form.SelectedType))
                    return null;
				
				ChildForm cfAdd = AddPanel(form.SelectedType, null);
                if (cfAdd != null)
                    adds.Add(cfAdd);
			}

            return adds;
		}

        /// <summary>
        /// Renumbers APID values that end in '#': each takes the next instance number for its base
        /// ID and updates the map. Example: with "Pump" at 2, "Pump#" becomes "Pump3", and an
        /// unseen "Valve#" becomes "Valve0". Values shorter than two characters are left alone.
        /// </summary>
        private void FixupPanelIDs(XmlNode Panel, Dictionary<string, int> mapIDToNum)
        {
            var APIDs = Panel.SelectNodes(".//APID");
            foreach (XmlNode node in APIDs)
            {
                var ID = node.InnerText;
                if (ID.Length >= 2)
                {
                    if ('#' == ID[ID.Length - 1])
                    {
                        var baseID = ID.Substring(0, ID.Length - 1);
                        int instance = -1;
                        if (mapIDToNum.ContainsKey(baseID))
                        {
                            instance = mapIDToNum[baseID];
                        }
                        instance++;
                        mapIDToNum[baseID] = instance;
                        node.InnerText = baseID + instance.ToString();
                    }
                }
            }
        }
        
        /// <summary>
        /// A template is an existing file with a ".panel" extension, compared ignoring case.
        /// </summary>
        private bool IsPanelTemplate(string PanelType)
        {
            return File.Exists(PanelType) && Path.GetExtension(PanelType).Equals(".panel", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Reads the Type element into PanelType; when asked, it seeds the counter map from
        /// AutomatedProperties and renumbers the node's APIDs in place.
        /// </summary>
        private void LoadPanelTemplate(XmlNode Node, bool FixupPanelIDs, ref string PanelType)
        {
            PanelType = Xml.ReadChildElement<string>(Node, "Type", "");
            if (FixupPanelIDs)
            {
                var mapIDToNum = new Dictionary<string, int>(); // Decorated ID to instance (incremental)
                AutomatedProperties.GetIDsForIncrement(mapIDToNum);
                this.FixupPanelIDs(Node, mapIDToNum);
            }
        }

        /// <summary>
        /// Add a console panel by type
        /// </summary>
        /// <param name="PanelType">The type of the panel to add.</param>
        /// <returns></returns>
        public ChildForm AddPanel(string PanelType, XmlNode Panel, Dictionary<int,int> OldToNewID=null)
        {
            ChildForm cfPanel = null;
            // Create an instance of the panel type, may throw security exceptions
            UserControl ucPanel = null;
            XmlNode xPanelProperties = null;
            ConnectorDraw.CDWindowHandles Connections = null;

            try
            {
                if (!MainFrame.CanAddPanel(PanelType, false))
                    return null;

                ucPanel = Activator.CreateInstance(PanelItem.GetPanelType(PanelType)) as UserControl;

                // For Panel Template loading
                if (Panel != null)
                {
                    xPanelProperties = Panel.SelectSingleNode("Properties");
                    if (xPanelProperties != null)
                    {
                        var xms = ucPanel as IXmlNodeSerialize;
                        if (xms != null)
                            xms.ReadWrite(true, xPanelProperties);
                    }
                }

                if(Panel!=null)
                {
                    var drawItems = Panel.SelectSingleNode("Connections");
                    if(drawItems!=null)
                    {
                        Connections = new ConnectorDraw.CDWindowHandles();
                        Connections.ReadWrite(true, drawItems);
                        Connections.CreateConnections(Connectors, OldToNewID);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            // Create the panel
            try
            {
                cfPanel = new ChildForm();
                cfPanel.TopLevel = false;

                cfPanel.FormClosing += Panel_Closing;
                cfPanel.Move += Panel_Move;
                cfPanel.LocationChanged += Panel_Changed;
                cfPanel.SizeChanged += Panel_Changed;
                cfPanel.ContextMenu += Panel_ContextMenu;

                // Handles are attached only when they carry connections, matching what
                // SavePanelToXml writes.
                if (Connections!=null && Connections.HasConnections)
                {
                    cfPanel.ConnectorHandles = Connections;
                    Connections.Control = cfPanel;
                }

                if(AppInfo.DesignMode)
                    cfPanel.VisibleChanged += Panel_VisibleChanged;

                // Without edit rights, the frame is fixed and the panel cannot be moved.
                if (MainFrame.ReadOnly || !HasPermission("AP: Manage Panels"))
                {
                    cfPanel.FormBorderStyle = FormBorderStyle.FixedDialog;
                    cfPanel.Movable = false;
                }

                if (MainFrame.ReadOnly)
                {
                    cfPanel.CloseBox = false;
                    cfPanel.HelpButton = CanModifyTemplate;
                }

                var cpb = ucPanel as ConsolePanelBase;
                if (cpb != null)
                {
                    // Use the display name from the file, or, if none exists, make one up.
                    cpb.DisplayName = Xml.ReadChildElement<string>(Panel, "DisplayName", "Panel" + (ConsolePanels.Count + 1).ToString());
                }
                Panels.Add(cfPanel);

                // Must add to the collection before setting the bounds so that the designer
                // side can pick up on the settings and store an original position to
                // place the panel after a revert action.  When reverting, GetOriginalBounds()
                // is called, however, the panel will only be added back to the panel collection
                // in Design mode by MainFrame.SubObjectSelected() notification.
                Controls.Add(cfPanel);
                Controls.SetChildIndex(cfPanel, 0);
                cfPanel.Show();

                cfPanel.UpdatePanel(ucPanel, xPanelProperties);
                cfPanel.UpdateFrame(false);

                if (Panel != null)
                {
                    xPanelProperties = Panel.SelectSingleNode("Position");
                    if (xPanelProperties != null)
                        Xml.RestoreFormBounds(cfPanel, xPanelProperties);
                }
                else
                {
                    int iWidth = 0;
                    int iHeight = 0;

                    // Types whose name starts with "Console.BarPanel" get 175×150; other new
                    // panels keep the ChildForm's default size.
                    if (PanelType.StartsWith("Console.BarPanel", StringComparison.OrdinalIgnoreCase))
                    {
                        iWidth = 175;
                        iHeight = 150;
                    }

                    if( iWidth > 0 && iHeight > 0)
                        cfPanel.SetDesktopBounds(cfPanel.Location.X, cfPanel.Location.Y, iWidth, iHeight);
                }

                MainFrame.UpdatePanelBackground(cfPanel);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return cfPanel;
        }

        /// <summary>
        /// While invisible panels are shown, a panel hidden by its parent is made visible again
        /// when something hides it.
        /// </summary>
        private void Panel_VisibleChanged(object sender, EventArgs e)
        {
            var cf = sender as ChildForm;

            var panel = cf.Panel as Console.Shared.ConsolePanelBase;
            if (panel != null && ShowInvisiblePanels && !panel.ParentVisible)
            {
                cf.Visible = ShowInvisiblePanels;
            }
        }

        /// <summary>
        /// Places every selected panel except cfIgnore at its DragBoundsStart plus the offset from
        /// (StartX,StartY) to (NewX,NewY), clamped at 0. Example: start bounds at (40,30) with an
        /// offset of (-60,10) land at (0,40).
        /// </summary>
        private void MoveSelectedPanels(ChildForm cfIgnore, int StartX, int StartY, int NewX, int NewY)
        {
            Size szMoved = new Size(NewX - StartX, NewY - StartY);
            foreach (ChildForm cf in SelectedPanels)
            {
                if (cfIgnore != cf)
                {
                    Point ptLocation = cf.DragBoundsStart.Location + szMoved;

                    ptLocation.X = Math.Max(0, ptLocation.X);
                    ptLocation.Y = Math.Max(0, ptLocation.Y);

                    cf.Location = ptLocation;
                }
            }
        }

        /// <summary>
        /// While one panel is dragged by its frame, the rest of the selection follows by the same
        /// offset, and a connector drag opened by PanelMoveResizeBegin is fed the panel's location.
        /// </summary>
        private void Panel_Move(object sender, EventArgs e)
        {
            if (AppInfo.DesignMode)
            {
                ChildForm cf = sender as ChildForm;
                if (cf == null)
                    return;

                // Will be properly set by OnMouseUp
                if (!cf.InteractivelyMovingResizing)
                    return;

                MoveSelectedPanels(cf, cf.DragBoundsStart.X, cf.DragBoundsStart.Y, cf.Location.X, cf.Location.Y);

                if (_ConnectorDrag != null)
                {
                    _ConnectorDrag.OnMouseMove(cf.Location.X, cf.Location.Y);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Closing is refused in read-only mode or without "AP: Manage Panels". Owner or
        /// application shutdown passes through without bookkeeping. Otherwise the main frame may
        /// veto; if it allows the close, the panel is unregistered, and in design mode the close is
        /// cancelled and the panel only taken out of Controls, so the recorded UndoPanelAddRemove
        /// can put the same form back.
        /// </summary>
        private void Panel_Closing(object sender, FormClosingEventArgs e)
        {
            if (MainFrame.ReadOnly
            || !HasPermission("AP: Manage Panels"))
            {
                e.Cancel = true;
                return;
            }

            if (e.CloseReason != CloseReason.FormOwnerClosing && e.CloseReason != CloseReason.ApplicationExitCall)
            {
                // Not pleasent, we allow plugins to block closing in some cases
                if (MainFrame.CanClosePanel())
                {
                    IsDirty = true;

                    ChildForm cf = sender as ChildForm;
                    Panels.Remove(cf);
                    RemoveConsolePanel(cf.Panel as IConsolePanel);
                    MainFrame.OnPanelRemoved(cf.Panel);

                    if (AppInfo.DesignMode)
                    {
                        if (e.CloseReason != CloseReason.ApplicationExitCall)
                        {
                            // The undo item is built before Controls.Remove so it captures the
                            // panel's current index.
                            MainFrame.UndoManager?.Add(new UndoPanelAddRemove(this, cf, true));
                            e.Cancel = true;
                            Controls.Remove(cf);
                        }
                    }
                }
                else
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Opens the panel context menu; a null e marks a call from code and lets the permission
        /// check show its alert. It records the target panel and stops for read-only panels (unless
        /// a template can be modified) or panels in edit mode. In design mode, alignment and sizing
        /// are enabled with two or more selected panels and spacing with three or more; then the
        /// duplicate submenu is filled and the menu shown.
        /// </summary>
        public void Panel_ContextMenu(object sender, EventArgs e)
        {
            bool bCancel = e!=null;
            if (!HasPermissionEx("AP: Modify Panel Properties", !bCancel))
                return;

            _TargetPanel = sender as ChildForm;
            if (_TargetPanel == null)
                return;

            IConsolePanel ucPanel = PanelHelper.GetPanelUserControl(_TargetPanel) as IConsolePanel;
            if (ucPanel == null)
                return;

            if (ucPanel.ReadOnly && !CanModifyTemplate)
                return;

            var cpb = PanelHelper.GetPanelUserControl(_TargetPanel) as Console.Shared.ConsolePanelBase;
            if (cpb != null && cpb.PanelInEditMode())
                return;

            // Only Allow Aligning of Panels in Design Mode
            if (AppInfo.DesignMode)
            {
                // Options Disabled because there is only one Panel selected
                menuAlign.Visibility = BarItemVisibility.Always;

                int iCount = SelectedPanels.Count;
                menuAlignLeft.Enabled = iCount > 1;
                menuAlignCenter.Enabled = iCount > 1;
                menuAlignRight.Enabled = iCount > 1;
                menuAlignTop.Enabled = iCount > 1;
                menuAlignMiddle.Enabled = iCount > 1;
                menuAlignBottom.Enabled = iCount > 1;

                menuMakeSameSize.Visibility = BarItemVisibility.Always;
                menuMakeSameSizeWidth.Enabled = iCount > 1;
                menuMakeSameSizeHeight.Enabled = iCount > 1;
                menuMakeSameSizeBoth.Enabled = iCount > 1;

                menuSpaceEvenly.Visibility = BarItemVisibility.Always;
                menuSpaceEvenlyAcross.Enabled = iCount > 2;
                menuSpaceEvenlyDown.Enabled = iCount > 2;
            }
            else
            {
                menuAlign.Visibility = BarItemVisibility.Never;
                menuMakeSameSize.Visibility = BarItemVisibility.Never;
                menuSpaceEvenly.Visibility = BarItemVisibility.Never;
            }
            MainFrame.FillDuplicateMenu(menuDuplicate, menuDuplicate_ItemClick, this);
            PopupHelper.ShowPanelPopupMenu(ucPanel, popupMenu1);
        }

        /// <summary>
        /// Opens the property editor for the target panel's user control, titled with the
        /// ChildForm's text.
        /// </summary>
        private void menuProperties_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (!HasPermission("AP: Modify Panel Properties"))
                return;

            ChildForm cfTarget = _TargetPanel;
            if (cfTarget == null)
                return;

            Control ucPanel = PanelHelper.GetPanelUserControl(cfTarget);
            if (ucPanel == null)
                return;

            MainFrame.PanelProperties(ucPanel, cfTarget.Text);
        }

        #endregion

        #region Xml Save/Load

        /// <summary>
        /// Writes the layout's settings, then the connectors once at layout level if there are any,
        /// then every panel in Panels order. ShowCloseButton is written only when it is false.
        /// </summary>
        private void SaveToXml(XmlNode Layout)
        {
            XmlDocument xDoc = Layout.OwnerDocument;

            Xml.WriteChildElement<string>(Layout, "WallpaperFile", WallpaperFile);
            Xml.WriteChildElement<ImageLayout>(Layout, "WallpaperSizeMode", WallpaperSizeMode);
            Xml.WriteChildElement<string>(Layout, "DisplayName", DisplayName);
            Xml.WriteChildElement<string>(Layout, "CircuitID", CircuitID);
            Xml.ReadWritePropertyElement<bool>(false, Layout, this, "LoadOnStartup", false);
            Xml.ReadWritePropertyElement<bool>(false, Layout, this, "Dockable", true);
            Xml.ReadWritePropertyElement<string>(false, Layout, this, "ModifyPropertiesGroup", "");
            Xml.ReadWritePropertyElement<bool>(false, Layout, this, "ShowPanelBorder", this._ShowPanelBorder);
            Xml.ReadWritePropertyElement<int>(false, Layout, this, "SnapGridSpacing", this._SnapGridSpacing);
            Xml.ReadWritePropertyElement<Size>(false, Layout, this, "MaxSize", this._MaxSize);
            if (_ShowCloseButton == false)
            {
                Xml.ReadWritePropertyElement<bool>(false, Layout, this, "ShowCloseButton", _ShowCloseButton);
            }

            // Save the Connectors ONLY once.
            if(Connectors.ItemCount > 0)
            {
                var n = Layout.OwnerDocument.CreateElement("Connectors");
                Connectors.ReadWrite(false, n);
                if(n.ChildNodes.Count>0)
                    Layout.AppendChild(n);
            }


            var nPanels = xDoc.CreateElement("Panels");

            foreach (ChildForm cf in Panels)
            {
                var nPanel = xDoc.CreateElement("Panel");
                SavePanelToXml(nPanel, cf);
                nPanels.AppendChild(nPanel);
            }
            Layout.AppendChild(nPanels);
		}

        /// <summary>
        /// Writes one Panel element in the shape shown in the block comment below, plus a
        /// Connections element when the panel has connected handles. Type holds the
        /// assembly-qualified name that IsPanelOfType and AddPanel expect.
        /// </summary>
        private void SavePanelToXml(XmlElement Panel, ChildForm p)
        {
            XmlDocument xDoc = Panel.OwnerDocument;
            Control ucPanel = PanelHelper.GetPanelUserControl(p);
            
            Type tPanel = ucPanel.GetType();

            // Store the assembly
            Xml.WriteChildElement<string>(Panel, "Type", tPanel.AssemblyQualifiedName);

            // Position
            Panel.AppendChild(Xml.SaveFormBounds(p, xDoc));

            // Store Name
            Xml.WriteChildElement<string>(Panel, "DisplayName", p.DisplayName);

            // Store ParentVisible & Hot Key Group ID
            var cpb = ucPanel as Console.Shared.ConsolePanelBase;
            if (cpb != null)
            {
                Xml.WriteChildElement<bool>(Panel, "ParentVisible", cpb.ParentVisible);
                Xml.WriteChildElement<string>(Panel, "GroupID", cpb.GroupID);
            }

            if (p.ConnectorHandles!=null && p.ConnectorHandles.HasConnections)
            {
                var n = xDoc.CreateElement("Connections");                
                p.ConnectorHandles.ReadWrite(false, n);
                if(n.ChildNodes.Count>0)
                    Panel.AppendChild(n);
            }

            var xms = ucPanel as IXmlNodeSerialize;
            if (xms != null)
            {
                XmlNode nProperties = xDoc.CreateElement("Properties");
                xms.ReadWrite(false, nProperties);
                Panel.AppendChild(nProperties);
            }
        }

		#endregion

		/// <summary>
		/// Design mode asks the undo manager; in run mode the layout is dirty if its own flag is
		/// set or any registered panel is dirty. The setter does nothing in design mode and
		/// otherwise applies the value to the layout and to every panel, so clearing it clears the
		/// panels too.
		/// </summary>
		public virtual bool IsDirty
		{
			get
			{
                if (AppInfo.DesignMode)
                {
                    return MainFrame == null ? false : (MainFrame.UndoManager == null ? false : MainFrame.UndoManager.IsDirty);
                }

                // Fast return
                if (_IsDirty == true)
					return true;

                // Otherwise, slow check
                lock (ConsolePanels)
                {
                    foreach (IConsolePanel cp in ConsolePanels)
                    {
                        if (cp.IsDirty == true)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
			set
			{
                if (AppInfo.DesignMode)
                    return;

                _IsDirty = value;
                lock (ConsolePanels)
                {
                    foreach (IConsolePanel cp in ConsolePanels)
                    {
                        cp.IsDirty = value;
                    }
                }
			}
		}




		private void menuRename_ItemClick(object sender, ItemClickEventArgs e)
		{
			ChildForm cfTarget = _TargetPanel;
			if (cfTarget != null)
				renamePanel.BeginRename(cfTarget);
		}

		/// <summary>
		/// Only an MDI child reports deactivation, while activation is reported every time.
		/// </summary>
		private void LayoutForm_Deactivate(object sender, EventArgs e)
		{
			if (IsMdiChild)
				SendPanelMessage("deactivated");
		}

		private void LayoutForm_Activated(object sender, EventArgs e)
		{
			SendPanelMessage("activated");
		}

		#region New Panel
		/// <summary>
		/// In design mode, each added panel is recorded for undo, all within one batch.
		/// </summary>
		private void menuNewPanel_ItemClick(object sender, ItemClickEventArgs e)
		{
            var adds = AddPanel();
            if(adds!=null && adds.Count > 0)
            {
                MainFrame?.UndoManager?.BatchBegin(false);
                foreach (var cf in adds)
                {
                    MainFrame.OnPanelAdded(cf.Panel);

                    if (AppInfo.DesignMode)
                        MainFrame.UndoManager?.Add(new UndoPanelAddRemove(this, cf, false));
                }
                MainFrame?.UndoManager?.BatchEnd();

                EnableMenuItems();
                Focus();
            }
        }

        /// <summary>
        /// The layout starts scrolled to the origin each time it is shown.
        /// </summary>
        private void LayoutForm_Shown(object sender, EventArgs e)
        {
            AutoScrollPosition = new Point(0, 0);
        }

        #endregion



        #region Docking

        // Used for View => Dockable layouts
        public void DoDockChanged()
        {
            foreach (ChildForm cf in Panels)
            {
                cf.DoDockChanged();

                // The Handle hasn't been created yet for panels that are not serialized
                // with StartVisible == true
                if (cf.IsHandleCreated == false)
                {
                    // Make Visible, if this child was not shown
                    // in the Load Handler
                    cf.Visible = true;

                    // Fixup Visible
                    if (ShowInvisiblePanels == false)
                        cf.Visible = ShowInvisiblePanels;
                }
            }
        }
		#endregion

		/// <summary>
		/// Saves the selected panels, or just the target when nothing is selected, as a panel
		/// template. The dialog starts in the panels folder, or in a Panels folder under the
		/// configured template root when that root equals the support or executable folder, and the
		/// folder is created if missing. Several panels produce a &lt;Panels&gt; root and a lone
		/// target a &lt;Panel&gt; root; ReadPanelNodes accepts both.
		/// </summary>
		private void menuSaveAsTemplate_ItemClick(object sender, ItemClickEventArgs args)
		{
			ChildForm cfTarget = _TargetPanel;
			if (cfTarget == null) return;

            var sfd = new SaveFileDialog();
            sfd.OverwritePrompt = true;
            sfd.AddExtension = true;
            sfd.Filter = Resources.SaveAsTemplate_Filter;
            string strSolutionRoot = INI.Read("DefaultTemplatePanelFolderPath", "", "");
			string strProposedPath = PanelHelper.GetPanelsPath();
			if (!string.IsNullOrEmpty(strSolutionRoot))
			{
				string strSupportDir = INI.Read("dummy", "$SUPPORTDIR", "");
				string strExecutableDir = INI.Read("dummy", "$EXECUTEDIR", "");
				if (strSolutionRoot.Equals(strSupportDir) || strSolutionRoot.Equals(strExecutableDir))
				{
					strProposedPath = Path.Combine(strSolutionRoot, "Panels");
				}
			}
            sfd.InitialDirectory = strProposedPath;
            if (!Directory.Exists(sfd.InitialDirectory))
                Directory.CreateDirectory(sfd.InitialDirectory);

            if (DialogResult.OK != sfd.ShowDialog())
                return;

			var doc = new XmlDocument();
			//root node
			XmlNode Panels = (SelectedPanels.Count > 0 ? doc.CreateElement("Panels") : null);
			if (Panels != null)
			{
				foreach (var cf in SelectedPanels)
				{
					var panel = doc.CreateElement("Panel");
					SavePanelToXml(panel, cf);
					Panels.AppendChild(panel);
				}
				doc.AppendChild(Panels);
			}
			else
			{
				var panel = doc.CreateElement("Panel");
				SavePanelToXml(panel, cfTarget);
				doc.AppendChild(panel);
			}

            try
            {
                doc.Save(sfd.FileName);
                OnSaveAsTemplate(sfd.FileName);
            }
            catch (Exception ex)
            {
                MessageBox(ex.Message);
            }
        }

		/// <summary>
		/// The clicked item's Tag names the destination layout, set by FillDuplicateMenu.
		/// </summary>
		private void menuDuplicate_ItemClick(object sender, ItemClickEventArgs e)
		{
			LayoutForm lf = e.Item.Tag as LayoutForm;
			MainFrame.DuplicatePanel(lf, _TargetPanel, _TargetPanel.Bounds, _TargetPanel.DisplayName);
		}

		/// <summary>
		/// The clicked item decides top or bottom; selected panels and connectors move in one undo
		/// batch, and only connector moves need an explicit repaint.
		/// </summary>
		private void menuMoveZOrder_ItemClick(object sender, ItemClickEventArgs e)
		{
			bool bCmdMoveToTop = e.Item == menuMoveToTop || e.Item == menuMoveConnectorToTop;
            MainFrame?.UndoManager?.BatchBegin(false);

            foreach (ChildForm cf in SelectedPanels)
            {
                MovePanel(bCmdMoveToTop, cf);
            }

            // Also Move selected connectors
            List<ConnectorDraw.CDItem> SelectedItems = new List<ConnectorDraw.CDItem>();
            GetSelectedConnectors<ConnectorDraw.CDItem>(SelectedItems);
            foreach (var item in SelectedItems)
            {
                MoveConnector(bCmdMoveToTop, item);
            }

            MainFrame?.UndoManager?.BatchEnd();
            if (SelectedItems.Count>0)
                Invalidate();
        }

        /// <summary>
        /// Sends the connector to an extreme index; MoveItem returns the old index, which is kept
        /// for undo.
        /// </summary>
        private void MoveConnector(bool MoveToTop, ConnectorDraw.CDItem item)
        {
            int iNewIndex = MoveToTop ? Int32.MaxValue : Int32.MinValue;
            int iOldIndex = Connectors.MoveItem(item, iNewIndex);
            MainFrame?.UndoManager?.Add(new UndoMoveConnector(Connectors, item, iOldIndex, iNewIndex));
        }

        /// <summary>
        /// Moves a panel to the front (Controls index 0, end of Panels) or to the back (last
        /// Controls index, start of Panels); nothing changes when it is already there.
        /// </summary>
        public void MovePanel(bool Top, ChildForm p)
		{
			if (p == null) return;

			int iLayoutIndex = this.Controls.GetChildIndex(p);
			int iNewIndex = Top ? 0 : this.Controls.Count - 1;
			if (iLayoutIndex != iNewIndex)
			{
				Controls.SetChildIndex(p, iNewIndex);

				Panels.Remove(p);
				if (Top)
					Panels.Add(p);
				else
					Panels.Insert(0, p);

				IsDirty = true;
				if (MainFrame.UndoManager != null)
				{
					MainFrame.UndoManager.Add(new UndoPanelMoveFrontBack(p, iNewIndex, iLayoutIndex));
				}
			}
		}

		/// <summary>
		/// Shows a message box titled with the main frame's title.
		/// </summary>
		private DialogResult MessageBox(string Msg, MessageBoxButtons btns=MessageBoxButtons.OK, MessageBoxIcon icon=MessageBoxIcon.None)
		{
			return XtraMessageBox.Show(Msg, MainFrame.MessageBoxTitle, btns, icon);
		}

		/// <summary>
		/// Only a close by the user is checked. A startup layout not opened by message needs a
		/// writable application and "AP: Manage Layouts". A dirty layout asks Yes/No/Cancel, or
		/// discards silently when SkipCloseMessage is set. Yes on an unnamed layout asks for a file
		/// name in a loop that insists on the proposed folder and refuses names that resolve into
		/// the external folder; cancelling the dialog or a failed save keeps the form open.
		/// </summary>
		private void LayoutForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing via the X button
			if (e.CloseReason == CloseReason.UserClosing)
			{
                // Check for permission
                if (LoadOnStartup && !OpenedByMessage)
                {
                    if (MainFrame.ReadOnly || !SecurityHelper.CheckMenu("AP: Manage Layouts", true, null, false))
                    {
                        e.Cancel = true;
                        return;
                    }
                }

                if (IsDirty)
				{
                    DialogResult result = SkipCloseMessage ? DialogResult.No : MessageBox(Resources.LayoutCloseWarning, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                    if (DialogResult.Cancel == result)
                    {
                        e.Cancel = true;
                        return;
                    }
                    else if (DialogResult.Yes == result)
                    {
                        bool CheckExisting = true;

                        // Ask for a name to save things.  We only want this for new layouts.
                        if (String.IsNullOrEmpty(FileName) == true)
                        {
                            SaveFileDialog sfd = new SaveFileDialog();
                            string sPath = NameToFilePath(false, GetDefaultFileName());
                            sfd.InitialDirectory = Path.GetDirectoryName(sPath);

                            string candidate = sPath;
                            while (true)
                            {
                                sfd.FileName = Path.GetFileName(candidate);
                                if (DialogResult.OK != sfd.ShowDialog())
                                {
                                    e.Cancel = true;
                                    return;
                                }

                                if (sfd.InitialDirectory != Path.GetDirectoryName(sfd.FileName))
                                {
                                    MessageBox(Resources.LayoutCantChangeSaveDirectory);
                                    continue;
                                }
                                var path = NameToFilePath(true, Path.GetFileNameWithoutExtension(sfd.FileName));
                                if (IsExternalFilePath(path))
                                {
                                    MessageBox(Resources.LayoutNameExternal);
                                    continue;
                                }

                                break;
                            }

                            FileName = Path.GetFileNameWithoutExtension(sfd.FileName);
                            // The dialog already confirmed any overwrite (OverwritePrompt defaults
                            // to true), so Save skips its own existence prompt.
                            CheckExisting = false;
                        }
                        if (!Save(CheckExisting))
                            e.Cancel = true;
                    }
				}
            }
        }

		/// <summary>
		/// Tells the main frame the layout has closed and whether to write its XML: when it was
		/// dirty and not opened by message, or when the user closed a startup layout. The
		/// connectors are cleared afterwards.
		/// </summary>
		private void LayoutForm_FormClosed(object sender, FormClosedEventArgs e)
		{
            // Notify MainForm that we have closed.
            if (MainFrame != null)
			{
                var _WriteXml = false;
                if (IsDirty && !OpenedByMessage)
                    _WriteXml = true;
                else if (e.CloseReason == CloseReason.UserClosing && LoadOnStartup)
                    _WriteXml = true;

                MainFrame.LayoutClosed(this, _WriteXml);
				if(Connectors!=null)
                    Connectors.Clear();
            }
        }
		#region SetCircuit funcs
		/// <summary>
		/// Any panel move, resize or rename notifies the bound location and size properties again
		/// and marks the layout dirty; the dirty flag is a no-op in design mode.
		/// </summary>
		private void Panel_Changed(object sender, EventArgs e)
		{
            var cpb = PanelHelper.GetPanelUserControl(sender as ChildForm) as ConsolePanelBase;
            if (cpb!=null)
            {
                cpb.NotifyPropertyChanged("PanelLocation");
                cpb.NotifyPropertyChanged("PanelSize");
            }

			IsDirty = true;
		}

		#endregion SetCircuit funcs
		/*
		 * 	<Panel>
		 * 		<Type></Type>
		 * 		<Position></Position>
		 * 		<DisplayName></DisplayName>
		 * 		<ParentVisible></ParentVisible>
		 * 		<GroupID />
		 * 		<Properties>
		 * 		</Properties>
		 * 	</Panel>
		 */

		#region ReadWrite
		public void ReadWrite(bool Read, XmlNode node)
		{
			// Dispatches IXmlNodeSerialize to LoadFromXml or SaveToXml.
			if (Read) LoadFromXml(node);
			else SaveToXml(node);
		}

		#endregion

		/// <summary>
		/// Checks every panel type in a layout node against the main frame without creating
		/// anything. It checks all types instead of stopping at the first refusal, and only
		/// single-instance types add an error message.
		/// </summary>
		public static bool CanOpen(IConsoleApp App, string LayoutName, XmlNode Layout, List<object> Errors = null)
		{
			//get all types in layout
			var panels = Layout.SelectNodes("Panels/Panel/Type");

			bool bCanOpen = true;

			foreach (XmlNode panel in panels)
			{
				string type = panel.InnerText.Trim();
				if (!App.CanAddPanel(type, true))
				{
					bCanOpen = false;
					if (Errors != null)
					{
						Type t = null;
						string name = "";
						bool bSingleInstance = false;
						int iMaxInstanceLimit = 0;
						PanelItem.GetPanelTypeInfo(type, ref t, ref name, ref bSingleInstance, ref iMaxInstanceLimit);
						if (bSingleInstance)
							Errors.Add(string.Format(Resources.ERR_MULTIPLE_SINGLEINSTANCE_PANEL, name));
					}
				}
			}

			return bCanOpen;
		}

		#region Public dll call overrides

		/// <summary>
		/// Setting the display name updates the caption and marks the layout dirty.
		/// </summary>
		[
		ConsoleBrowsable(true, false),
		CategoryLocalized(typeof(Resources), "CATEGORY_APPEARANCE"),
		DisplayNameLocalized(typeof(Resources), "LayoutDisplayName"),
		DescriptionLocalized(typeof(Resources), "LayoutDisplayName_Desc")
		]
		public string DisplayName
		{
			get { return _DisplayName; }
			set 
			{
				_DisplayName = value;
				UpdateLayoutTitle();
				IsDirty = true;
			}
        }

        /// <summary>
        /// When set, closing a dirty layout discards the changes without asking.
        /// </summary>
        [
        DefaultValue(false)
        ]
        public bool SkipCloseMessage
        {
            get;set;
        }

        /// <summary>
        /// Layouts opened by message skip the startup-layout permission check on close and are not
        /// written back just because they are dirty.
        /// </summary>
        [
        DefaultValue(false)
        ]
        public bool OpenedByMessage
        {
            get;set;
        }

        /// <summary>
        /// Read in WndProc, where a modal layout does not trigger the main-window flash.
        /// </summary>
        [
        DefaultValue(false)
        ]
        public bool IsModal
        {
            get;set;
        }

		private ChildForm _DummyPanel;
		public ChildForm DummyPanel
		{
            get { return _DummyPanel; }
		}

		public string OriginalFileName
		{
			set
			{
				_OriginalFileName = value;
			}
		}

		/// <summary>
		/// Name without folder or extension; NameToFilePath turns it into a full path.
		/// </summary>
		public string FileName
		{
			get
			{
				return _FileName;
			}
			set
			{
                _FileName = value;
            }
        }

		/// <summary>
		/// A zero width or height means there is no maximum; see HasMaxSize.
		/// </summary>
		private Size _MaxSize;
		[
		ConsoleBrowsable(true, true),
		CategoryLocalized(typeof(Resources), "CATEGORY_BEHAVIOR"),
		DisplayNameLocalized(typeof(Resources), "LayoutMaxSize"),
		DescriptionLocalized(typeof(Resources), "LayoutMaxSize_Desc")
		]
		public Size MaxSize
		{
			get { return _MaxSize; }
			set { _MaxSize = value; Invalidate(); IsDirty = true; }
		}

		public bool HasMaxSize { get { return MaxSize.Height != 0 && MaxSize.Width != 0; } }

		[
		ConsoleBrowsable(true, false),
		CategoryLocalized(typeof(Resources), "CATEGORY_APPEARANCE"),
		DisplayNameLocalized(typeof(Resources), "LayoutShowPanelBorder"),
		DescriptionLocalized(typeof(Resources), "LayoutShowPanelBorder_Desc")
		]
		public bool ShowPanelBorder
		{
            get { return _ShowPanelBorder; }
            set
            {
                // Changing it re-evaluates every panel frame through UpdateChildFrames.
                _ShowPanelBorder = value;
                UpdateChildFrames();
                IsDirty = true;
            }
        }



		[
		ConsoleBrowsable(true, false),
		CategoryLocalized(typeof(Resources), "CATEGORY_BEHAVIOR"),
		DisplayNameLocalized(typeof(Resources), "LayoutShowCloseButton"),
		DescriptionLocalized(typeof(Resources), "LayoutShowCloseButton_Desc")
		]
		public bool ShowCloseButton
		{
            get { return _ShowCloseButton; }
            set
            {
                _ShowCloseButton = value;
                // CloseBox follows the setting immediately.
                CloseBox = _ShowCloseButton;
                IsDirty = true;
            }
        }

		[
		Editor(typeof(FilePathEditor), typeof(UITypeEditor)),
		CategoryLocalized(typeof(Resources), "CATEGORY_BEHAVIOR"),
		DisplayNameLocalized(typeof(Resources), "WallpaperFile"),
		ConsoleBrowsable(true, false)
		]
		public string WallpaperFile
		{
            get { return _WallpaperFile; }
            set 
            { 
                // The image is reloaded each time the path is set; the resolved path that
                // ImageHelper returns is discarded.
                _WallpaperFile = value;
                string strFilePath;
                BackgroundImage = ImageHelper.FromFile(_WallpaperFile, out strFilePath);
                IsDirty = true;
            }
        }

		[
		CategoryLocalized(typeof(Resources), "CATEGORY_BEHAVIOR"),
		DisplayNameLocalized(typeof(Resources), "WallpaperSizeMode"),
		ConsoleBrowsable(true, false)
		]
		public ImageLayout WallpaperSizeMode
		{
			// Stored directly in the form's BackgroundImageLayout.
			get { return BackgroundImageLayout; }
			set { BackgroundImageLayout = value; IsDirty = true; }
		}

		[
		CategoryLocalized(typeof(Resources), "CATEGORY_BEHAVIOR"),
		DisplayNameLocalized(typeof(Resources), "LoadOnStartup"),
		ConsoleBrowsable(true, false)
		]
		public bool LoadOnStartup
		{
            get { return _LoadOnStartup; }
            set { _LoadOnStartup = value; IsDirty = true; }
        }
		private bool _LoadOnStartup = false;

		[
		CategoryLocalized(typeof(Resources), "CATEGORY_BEHAVIOR"),
		DisplayNameLocalized(typeof(Resources), "Dockable"),
        ConsoleBrowsable(true, false)
		]
		public bool Dockable
		{
            get { return _Dockable; }
            set { _Dockable = value; IsDirty = true; }
        }

        [
        CategoryLocalized(typeof(Resources), "CATEGORY_BEHAVIOR"),
        DisplayNameLocalized(typeof(Resources), "ModifyPropertiesGroup"),
        DescriptionLocalized(typeof(Resources), "ModifyPropertiesGroup_Desc"),
        ConsoleBrowsable(true, false)
        ]
        public string ModifyPropertiesGroup
        {
            get { return _ModifyPropertiesGroup; }
            set { _ModifyPropertiesGroup = value; IsDirty = true; }
        }

        #endregion

        #region Designer

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraBars.Docking.DockManager dockManager1;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarManager barManager1;
        private DevExpress.XtraBars.BarButtonItem menuRename;
        private DevExpress.XtraBars.PopupMenu popupMenu1;
        private DevExpress.XtraBars.BarButtonItem menuMoveToTop;
        private DevExpress.XtraBars.BarButtonItem menuMoveToBottom;
        private DevExpress.XtraBars.BarButtonItem menuProperties;
        private DevExpress.XtraBars.BarSubItem barSubItem1;
        private DevExpress.XtraBars.BarButtonItem menuNewPanel;
        private DevExpress.XtraBars.PopupMenu popupMenu2;
        private DevExpress.XtraBars.BarSubItem menuDuplicate;
        private DevExpress.XtraBars.BarButtonItem menuSaveAsTemplate;
        private DevExpress.XtraBars.BarButtonItem barButtonLayoutProperties;
        private DevExpress.XtraBars.BarCheckItem menuSnapToGrid;
        private DevExpress.XtraBars.BarCheckItem menuShowSnapGrid;
        private DevExpress.XtraBars.BarButtonItem menuEditLayout;
        private DevExpress.XtraBars.BarButtonItem menuCopy;
        private DevExpress.XtraBars.BarButtonItem menuCut;
        private DevExpress.XtraBars.BarButtonItem menuPaste;
        private DevExpress.XtraBars.BarButtonItem menuUndo;
        private DevExpress.XtraBars.BarButtonItem menuRedo;
        private DevExpress.XtraBars.BarButtonItem menuRemove;
        private DevExpress.XtraBars.BarSubItem menuAlign;
        private DevExpress.XtraBars.BarButtonItem menuAlignLeft;
        private DevExpress.XtraBars.BarButtonItem menuAlignCenter;
        private DevExpress.XtraBars.BarButtonItem menuAlignRight;
        private DevExpress.XtraBars.BarButtonItem menuAlignTop;
        private DevExpress.XtraBars.BarButtonItem menuAlignMiddle;
        private DevExpress.XtraBars.BarButtonItem menuAlignBottom;
        private DevExpress.XtraBars.BarSubItem menuMakeSameSize;
        private DevExpress.XtraBars.BarButtonItem menuMakeSameSizeWidth;
        private DevExpress.XtraBars.BarButtonItem menuMakeSameSizeHeight;
        private DevExpress.XtraBars.BarButtonItem menuMakeSameSizeBoth;
        private DevExpress.XtraBars.BarButtonItem menuSpaceEvenlyAcross;
        private DevExpress.XtraBars.BarButtonItem menuSpaceEvenlyDown;
        private DevExpress.XtraBars.BarSubItem menuSpaceEvenly;
        private DevExpress.XtraBars.BarCheckItem menuShowInvisiblePanels;
        private DevExpress.XtraBars.PopupMenu popupMenu3;
        private DevExpress.XtraBars.BarSubItem barSubItem2;
        private DevExpress.XtraBars.BarButtonItem menuMoveConnectorToTop;
        private DevExpress.XtraBars.BarButtonItem menuMoveConnectorToBottom;
        private DevExpress.XtraBars.BarSubItem btnNewConnector;
        private DevExpress.XtraBars.BarButtonItem menuSavePanelTemplate;

        /// <summary>
        /// Disposes the components container, which owns the bar manager, the dock manager and the
        /// popup menus.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menus: popupMenu2 is the layout background menu attached to the form,
        /// popupMenu1 the panel menu shown by Panel_ContextMenu, and popupMenu3 the connector menu.
        /// The Cut, Copy and Remove items are shared by the panel and connector menus.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayoutForm));
            this.dockManager1 = new DevExpress.XtraBars.Docking.DockManager(this.components);
            this.barManager1 = new DevExpress.XtraBars.BarManager(this.components);
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.menuRename = new DevExpress.XtraBars.BarButtonItem();
            this.menuMoveToTop = new DevExpress.XtraBars.BarButtonItem();
            this.menuMoveToBottom = new DevExpress.XtraBars.BarButtonItem();
            this.menuProperties = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem1 = new DevExpress.XtraBars.BarSubItem();
            this.menuNewPanel = new DevExpress.XtraBars.BarButtonItem();
            this.menuDuplicate = new DevExpress.XtraBars.BarSubItem();
            this.menuSpaceEvenlyAcross = new DevExpress.XtraBars.BarButtonItem();
            this.menuSpaceEvenlyDown = new DevExpress.XtraBars.BarButtonItem();
            this.menuSaveAsTemplate = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonLayoutProperties = new DevExpress.XtraBars.BarButtonItem();
            this.menuSnapToGrid = new DevExpress.XtraBars.BarCheckItem();
            this.menuShowSnapGrid = new DevExpress.XtraBars.BarCheckItem();
            this.menuEditLayout = new DevExpress.XtraBars.BarButtonItem();
            this.menuCopy = new DevExpress.XtraBars.BarButtonItem();
            this.menuCut = new DevExpress.XtraBars.BarButtonItem();
            this.menuPaste = new DevExpress.XtraBars.BarButtonItem();
            this.menuUndo = new DevExpress.XtraBars.BarButtonItem();
            this.menuRedo = new DevExpress.XtraBars.BarButtonItem();
            this.menuRemove = new DevExpress.XtraBars.BarButtonItem();
            this.menuAlign = new DevExpress.XtraBars.BarSubItem();
            this.menuAlignLeft = new DevExpress.XtraBars.BarButtonItem();
            this.menuAlignCenter = new DevExpress.XtraBars.BarButtonItem();
            this.menuAlignRight = new DevExpress.XtraBars.BarButtonItem();
            this.menuAlignTop = new DevExpress.XtraBars.BarButtonItem();
            this.menuAlignMiddle = new DevExpress.XtraBars.BarButtonItem();
            this.menuAlignBottom = new DevExpress.XtraBars.BarButtonItem();
            this.menuMakeSameSize = new DevExpress.XtraBars.BarSubItem();
            this.menuMakeSameSizeWidth = new DevExpress.XtraBars.BarButtonItem();
            this.menuMakeSameSizeHeight = new DevExpress.XtraBars.BarButtonItem();
            this.menuMakeSameSizeBoth = new DevExpress.XtraBars.BarButtonItem();
            this.menuSpaceEvenly = new DevExpress.XtraBars.BarSubItem();
            this.menuShowInvisiblePanels = new DevExpress.XtraBars.BarCheckItem();
            this.barSubItem2 = new DevExpress.XtraBars.BarSubItem();
            this.menuMoveConnectorToTop = new DevExpress.XtraBars.BarButtonItem();
            this.menuMoveConnectorToBottom = new DevExpress.XtraBars.BarButtonItem();
            this.btnNewConnector = new DevExpress.XtraBars.BarSubItem();
            this.menuSavePanelTemplate = new DevExpress.XtraBars.BarButtonItem();
            this.popupMenu2 = new DevExpress.XtraBars.PopupMenu(this.components);
            this.popupMenu1 = new DevExpress.XtraBars.PopupMenu(this.components);
            this.popupMenu3 = new DevExpress.XtraBars.PopupMenu(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dockManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu3)).BeginInit();
            this.SuspendLayout();
            // 
            // dockManager1
            // 
            this.dockManager1.Form = this;
            this.dockManager1.MenuManager = this.barManager1;
            this.dockManager1.TopZIndexControls.AddRange(new string[] {
            "DevExpress.XtraBars.BarDockControl",
            "DevExpress.XtraBars.StandaloneBarDockControl",
            "System.Windows.Forms.StatusBar",
            "System.Windows.Forms.MenuStrip",
            "System.Windows.Forms.StatusStrip",
            "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonControl"});
            // 
            // barManager1
            // 
            this.barManager1.DockControls.Add(this.barDockControlTop);
            this.barManager1.DockControls.Add(this.barDockControlBottom);
            this.barManager1.DockControls.Add(this.barDockControlLeft);
            this.barManager1.DockControls.Add(this.barDockControlRight);
            this.barManager1.DockManager = this.dockManager1;
            this.barManager1.Form = this;
            this.barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.menuRename,
            this.menuMoveToTop,
            this.menuMoveToBottom,
            this.menuProperties,
            this.barSubItem1,
            this.menuNewPanel,
            this.menuDuplicate,
            this.menuSaveAsTemplate,
            this.barButtonLayoutProperties,
            this.menuSnapToGrid,
            this.menuShowSnapGrid,
            this.menuEditLayout,
            this.menuCopy,
            this.menuCut,
            this.menuPaste,
            this.menuUndo,
            this.menuRedo,
            this.menuRemove,
            this.menuAlign,
            this.menuAlignLeft,
            this.menuAlignCenter,
            this.menuAlignRight,
            this.menuAlignTop,
            this.menuAlignMiddle,
            this.menuAlignBottom,
            this.menuMakeSameSize,
            this.menuMakeSameSizeWidth,
            this.menuMakeSameSizeHeight,
            this.menuMakeSameSizeBoth,
            this.menuSpaceEvenly,
            this.menuSpaceEvenlyAcross,
            this.menuSpaceEvenlyDown,
            this.menuShowInvisiblePanels,
            this.barSubItem2,
            this.menuMoveConnectorToTop,
            this.menuMoveConnectorToBottom,
            this.btnNewConnector,
            this.menuSavePanelTemplate});
            this.barManager1.MaxItemId = 50;
            this.barManager1.ShowScreenTipsInMenus = true;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            resources.ApplyResources(this.barDockControlTop, "barDockControlTop");
            this.barDockControlTop.Manager = this.barManager1;
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            resources.ApplyResources(this.barDockControlBottom, "barDockControlBottom");
            this.barDockControlBottom.Manager = this.barManager1;
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            resources.ApplyResources(this.barDockControlLeft, "barDockControlLeft");
            this.barDockControlLeft.Manager = this.barManager1;
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            resources.ApplyResources(this.barDockControlRight, "barDockControlRight");
            this.barDockControlRight.Manager = this.barManager1;
            // 
            // menuRename
            // 
            resources.ApplyResources(this.menuRename, "menuRename");
            this.menuRename.Id = 0;
            this.menuRename.Name = "menuRename";
            this.menuRename.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // menuMoveToTop
            // 
            resources.ApplyResources(this.menuMoveToTop, "menuMoveToTop");
            this.menuMoveToTop.Id = 1;
            this.menuMoveToTop.Name = "menuMoveToTop";
            // 
            // menuMoveToBottom
            // 
            resources.ApplyResources(this.menuMoveToBottom, "menuMoveToBottom");
            this.menuMoveToBottom.Id = 2;
            this.menuMoveToBottom.Name = "menuMoveToBottom";
            // 
            // menuProperties
            // 
            resources.ApplyResources(this.menuProperties, "menuProperties");
            this.menuProperties.Id = 3;
            this.menuProperties.Name = "menuProperties";
            // 
            // barSubItem1
            // 
            resources.ApplyResources(this.barSubItem1, "barSubItem1");
            this.barSubItem1.Id = 4;
            this.barSubItem1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.menuMoveToTop),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuMoveToBottom)});
            this.barSubItem1.Name = "barSubItem1";
            // 
            // menuNewPanel
            // 
            resources.ApplyResources(this.menuNewPanel, "menuNewPanel");
            this.menuNewPanel.Id = 6;
            this.menuNewPanel.Name = "menuNewPanel";
            // 
            // menuDuplicate
            // 
            resources.ApplyResources(this.menuDuplicate, "menuDuplicate");
            this.menuDuplicate.Id = 7;
            this.menuDuplicate.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.menuSpaceEvenlyAcross),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuSpaceEvenlyDown)});
            this.menuDuplicate.Name = "menuDuplicate";
            // 
            // menuSpaceEvenlyAcross
            // 
            resources.ApplyResources(this.menuSpaceEvenlyAcross, "menuSpaceEvenlyAcross");
            this.menuSpaceEvenlyAcross.Id = 38;
            this.menuSpaceEvenlyAcross.Name = "menuSpaceEvenlyAcross";
            // 
            // menuSpaceEvenlyDown
            // 
            resources.ApplyResources(this.menuSpaceEvenlyDown, "menuSpaceEvenlyDown");
            this.menuSpaceEvenlyDown.Id = 39;
            this.menuSpaceEvenlyDown.Name = "menuSpaceEvenlyDown";
            // 
            // menuSaveAsTemplate
            // 
            resources.ApplyResources(this.menuSaveAsTemplate, "menuSaveAsTemplate");
            this.menuSaveAsTemplate.Id = 8;
            this.menuSaveAsTemplate.Name = "menuSaveAsTemplate";
            // 
            // barButtonLayoutProperties
            // 
            resources.ApplyResources(this.barButtonLayoutProperties, "barButtonLayoutProperties");
            this.barButtonLayoutProperties.Id = 9;
            this.barButtonLayoutProperties.Name = "barButtonLayoutProperties";
            this.barButtonLayoutProperties.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.menuLayoutProperties_ItemClick);
            // 
            // menuSnapToGrid
            // 
            resources.ApplyResources(this.menuSnapToGrid, "menuSnapToGrid");
            this.menuSnapToGrid.Id = 13;
            this.menuSnapToGrid.Name = "menuSnapToGrid";
            this.menuSnapToGrid.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.menuSnapToGrid_CheckedChanged);
            // 
            // menuShowSnapGrid
            // 
            resources.ApplyResources(this.menuShowSnapGrid, "menuShowSnapGrid");
            this.menuShowSnapGrid.Id = 14;
            this.menuShowSnapGrid.Name = "menuShowSnapGrid";
            this.menuShowSnapGrid.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.menuShowSnapGrid_CheckedChanged);
            // 
            // menuEditLayout
            // 
            resources.ApplyResources(this.menuEditLayout, "menuEditLayout");
            this.menuEditLayout.Id = 15;
            this.menuEditLayout.Name = "menuEditLayout";
            this.menuEditLayout.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.menuEditLayout_ItemClick);
            // 
            // menuCopy
            // 
            resources.ApplyResources(this.menuCopy, "menuCopy");
            this.menuCopy.Id = 16;
            this.menuCopy.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C));
            this.menuCopy.Name = "menuCopy";
            this.menuCopy.ShowItemShortcut = DevExpress.Utils.DefaultBoolean.True;
            this.menuCopy.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.menuCopy_ItemClick);
            // 
            // menuCut
            // 
            resources.ApplyResources(this.menuCut, "menuCut");
            this.menuCut.Id = 18;
            this.menuCut.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X));
            this.menuCut.Name = "menuCut";
            this.menuCut.ShowItemShortcut = DevExpress.Utils.DefaultBoolean.True;
            this.menuCut.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.menuCut_ItemClick);
            // 
            // menuPaste
            // 
            resources.ApplyResources(this.menuPaste, "menuPaste");
            this.menuPaste.Id = 20;
            this.menuPaste.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V));
            this.menuPaste.Name = "menuPaste";
            this.menuPaste.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.menuPaste_ItemClick);
            // 
            // menuUndo
            // 
            resources.ApplyResources(this.menuUndo, "menuUndo");
            this.menuUndo.Id = 21;
            this.menuUndo.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z));
            this.menuUndo.Name = "menuUndo";
            this.menuUndo.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.menuUndo_ItemClick);
            // 
            // menuRedo
            // 
            resources.ApplyResources(this.menuRedo, "menuRedo");
            this.menuRedo.Id = 22;
            this.menuRedo.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Y));
            this.menuRedo.Name = "menuRedo";
            this.menuRedo.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.menuRedo_ItemClick);
            // 
            // menuRemove
            // 
            resources.ApplyResources(this.menuRemove, "menuRemove");
            this.menuRemove.Id = 23;
            this.menuRemove.ItemShortcut = new DevExpress.XtraBars.BarShortcut(System.Windows.Forms.Keys.Delete);
            this.menuRemove.Name = "menuRemove";
            this.menuRemove.ShowItemShortcut = DevExpress.Utils.DefaultBoolean.True;
            this.menuRemove.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.menuRemove_ItemClick);
            // 
            // menuAlign
            // 
            resources.ApplyResources(this.menuAlign, "menuAlign");
            this.menuAlign.Id = 24;
            this.menuAlign.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.menuAlignLeft),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuAlignCenter),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuAlignRight),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuAlignTop, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuAlignMiddle),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuAlignBottom)});
            this.menuAlign.Name = "menuAlign";
            // 
            // menuAlignLeft
            // 
            resources.ApplyResources(this.menuAlignLeft, "menuAlignLeft");
            this.menuAlignLeft.Id = 25;
            this.menuAlignLeft.Name = "menuAlignLeft";
            // 
            // menuAlignCenter
            // 
            resources.ApplyResources(this.menuAlignCenter, "menuAlignCenter");
            this.menuAlignCenter.Id = 26;
            this.menuAlignCenter.Name = "menuAlignCenter";
            // 
            // menuAlignRight
            // 
            resources.ApplyResources(this.menuAlignRight, "menuAlignRight");
            this.menuAlignRight.Id = 27;
            this.menuAlignRight.Name = "menuAlignRight";
            // 
            // menuAlignTop
            // 
            resources.ApplyResources(this.menuAlignTop, "menuAlignTop");
            this.menuAlignTop.Id = 28;
            this.menuAlignTop.Name = "menuAlignTop";
            // 
            // menuAlignMiddle
            // 
            resources.ApplyResources(this.menuAlignMiddle, "menuAlignMiddle");
            this.menuAlignMiddle.Id = 29;
            this.menuAlignMiddle.Name = "menuAlignMiddle";
            // 
            // menuAlignBottom
            // 
            resources.ApplyResources(this.menuAlignBottom, "menuAlignBottom");
            this.menuAlignBottom.Id = 30;
            this.menuAlignBottom.Name = "menuAlignBottom";
            // 
            // menuMakeSameSize
            // 
            resources.ApplyResources(this.menuMakeSameSize, "menuMakeSameSize");
            this.menuMakeSameSize.Id = 33;
            this.menuMakeSameSize.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.menuMakeSameSizeWidth),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuMakeSameSizeHeight),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuMakeSameSizeBoth)});
            this.menuMakeSameSize.Name = "menuMakeSameSize";
            // 
            // menuMakeSameSizeWidth
            // 
            resources.ApplyResources(this.menuMakeSameSizeWidth, "menuMakeSameSizeWidth");
            this.menuMakeSameSizeWidth.Id = 34;
            this.menuMakeSameSizeWidth.Name = "menuMakeSameSizeWidth";
            // 
            // menuMakeSameSizeHeight
            // 
            resources.ApplyResources(this.menuMakeSameSizeHeight, "menuMakeSameSizeHeight");
            this.menuMakeSameSizeHeight.Id = 35;
            this.menuMakeSameSizeHeight.Name = "menuMakeSameSizeHeight";
            // 
            // menuMakeSameSizeBoth
            // 
            resources.ApplyResources(this.menuMakeSameSizeBoth, "menuMakeSameSizeBoth");
            this.menuMakeSameSizeBoth.Id = 36;
            this.menuMakeSameSizeBoth.Name = "menuMakeSameSizeBoth";
            // 
            // menuSpaceEvenly
            // 
            resources.ApplyResources(this.menuSpaceEvenly, "menuSpaceEvenly");
            this.menuSpaceEvenly.Id = 37;
            this.menuSpaceEvenly.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.menuSpaceEvenlyAcross),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuSpaceEvenlyDown)});
            this.menuSpaceEvenly.Name = "menuSpaceEvenly";
            // 
            // menuShowInvisiblePanels
            // 
            resources.ApplyResources(this.menuShowInvisiblePanels, "menuShowInvisiblePanels");
            this.menuShowInvisiblePanels.Id = 41;
            this.menuShowInvisiblePanels.Name = "menuShowInvisiblePanels";
            this.menuShowInvisiblePanels.CheckedChanged += new DevExpress.XtraBars.ItemClickEventHandler(this.menuShowInvisiblePanels_CheckedChanged);
            // 
            // barSubItem2
            // 
            resources.ApplyResources(this.barSubItem2, "barSubItem2");
            this.barSubItem2.Id = 42;
            this.barSubItem2.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.menuMoveConnectorToTop),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuMoveConnectorToBottom)});
            this.barSubItem2.Name = "barSubItem2";
            // 
            // menuMoveConnectorToTop
            // 
            resources.ApplyResources(this.menuMoveConnectorToTop, "menuMoveConnectorToTop");
            this.menuMoveConnectorToTop.Id = 43;
            this.menuMoveConnectorToTop.Name = "menuMoveConnectorToTop";
            this.menuMoveConnectorToTop.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.menuMoveZOrder_ItemClick);
            // 
            // menuMoveConnectorToBottom
            // 
            resources.ApplyResources(this.menuMoveConnectorToBottom, "menuMoveConnectorToBottom");
            this.menuMoveConnectorToBottom.Id = 44;
            this.menuMoveConnectorToBottom.Name = "menuMoveConnectorToBottom";
            this.menuMoveConnectorToBottom.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.menuMoveZOrder_ItemClick);
            // 
            // btnNewConnector
            // 
            resources.ApplyResources(this.btnNewConnector, "btnNewConnector");
            this.btnNewConnector.Id = 46;
            this.btnNewConnector.Name = "btnNewConnector";
            // 
            // menuSavePanelTemplate
            // 
            resources.ApplyResources(this.menuSavePanelTemplate, "menuSavePanelTemplate");
            this.menuSavePanelTemplate.Id = 47;
            this.menuSavePanelTemplate.Name = "menuSavePanelTemplate";
            this.menuSavePanelTemplate.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.menuSavePanelTemplate.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.menuSavePanelTemplate_ItemClick);
            // 
            // popupMenu2
            // 
            this.popupMenu2.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.menuNewPanel),
            new DevExpress.XtraBars.LinkPersistInfo(this.btnNewConnector),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuPaste),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuEditLayout),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuShowSnapGrid),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuSnapToGrid),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuShowInvisiblePanels),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonLayoutProperties),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuUndo),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuRedo)});
            this.popupMenu2.Manager = this.barManager1;
            this.popupMenu2.Name = "popupMenu2";
            this.popupMenu2.CloseUp += new System.EventHandler(this.popupMenu2_CloseUp);
            this.popupMenu2.BeforePopup += new System.ComponentModel.CancelEventHandler(this.popupMenu2_BeforePopup);
            // 
            // popupMenu1
            // 
            this.popupMenu1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.menuRename, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuCut),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuCopy),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuRemove),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem1),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuAlign),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuMakeSameSize),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuSpaceEvenly),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuDuplicate),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuSaveAsTemplate),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuSavePanelTemplate),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuProperties, true)});
            this.popupMenu1.Manager = this.barManager1;
            this.popupMenu1.Name = "popupMenu1";
            this.popupMenu1.BeforePopup += new System.ComponentModel.CancelEventHandler(this.popupMenu1_BeforePopup);
            // 
            // popupMenu3
            // 
            this.popupMenu3.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.menuCut),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuCopy),
            new DevExpress.XtraBars.LinkPersistInfo(this.menuRemove),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem2)});
            this.popupMenu3.Manager = this.barManager1;
            this.popupMenu3.Name = "popupMenu3";
            // 
            // LayoutForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "LayoutForm";
            this.barManager1.SetPopupContextMenu(this, this.popupMenu2);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LayoutForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.dockManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu3)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
