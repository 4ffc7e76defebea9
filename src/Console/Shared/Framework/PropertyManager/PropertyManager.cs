/*
 * Pairs a tree of objects (treeList1) with a DevExpress property grid so that the properties of
 * whatever is selected in the tree can be viewed and edited. Callers fill the tree through
 * ShowProperties or AddObject. Each node's Tag is an ObjectData, and UpdateSubObjects adds child
 * nodes for properties marked ConsoleBrowsableObjectsAttribute, subscribing to observable
 * collections so a subtree is rebuilt when its collection changes. Selection changes run
 * RefreshProperties, which flags the selected objects, hands them to the grid and hides rows. Grid
 * edits become UndoSetProperty entries, built from old values captured when a row gains focus. In
 * the CAS solution, channel cells show display labels but store channel names.
 */
namespace Console.Shared
{
    #region Using Directives

    using DevExpress.Utils;
    using DevExpress.Utils.Menu;
    using DevExpress.XtraBars;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraTreeList;
    using DevExpress.XtraTreeList.Columns;
    using DevExpress.XtraTreeList.Nodes;
    using DevExpress.XtraVerticalGrid;
    using DevExpress.XtraVerticalGrid.Rows;
    using DevExpress.XtraVerticalGrid.Events;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml;

    #endregion Using Directives
    public partial class PropertyManager : XtraUserControl
    {
        /// <summary>
        /// Signature that OnObjectActivated matches, so that method can be attached wherever an
        /// object raises this delegate.
        /// </summary>
        public delegate void OnObjectActivatedHandler(object sender, OnObjectActivatedArgs args);

        /// <summary>
        /// Search mode used by IsMatch and the static IsChannelProperty: WholeWord and Text match
        /// against the search strings, while Invalid and Unassigned test channel references in
        /// channel-valued properties.
        /// </summary>
        public enum FindTypeEnum
        {
            WholeWord,
            Invalid,
            Unassigned,
            Text
        }

        /// <summary>
        /// Payload stored in the Tag of nodes created by AddObject. It holds the shown object, the
        /// IPropertiesObject wrapper if there is one, the icon type, the name of the property it
        /// was reached through, and the collections this manager listens to for that node.
        /// </summary>
        public class ObjectData
        {
            private object _Object;
            /// <summary>
            /// Collections whose CollectionChanged event is attached to
            /// NodeNotify_CollectionChanged for this node. UpdateCollectionNode searches these
            /// lists to find which node owns a changed collection, and UnsubscribeCollections
            /// detaches and empties them.
            /// </summary>
            public List<INotifyCollectionChanged> NotifyCollectionChangedList = new List<INotifyCollectionChanged>();
            private IPropertiesObject _PropertiesObject;

            #region Constructors

            /// <summary>
            /// Defaults to IconType.Other, so AddObject only has to override the icon type when the
            /// caller passes a different one.
            /// </summary>
            public ObjectData()
            {
                IconType = IconType.Other;
            }

            #endregion Constructors

            /// <summary>
            /// Lazy loading step: only objects wrapped in an IPropertiesObject that reports Loaded
            /// as false are loaded. RefreshProperties calls this before the object reaches the
            /// grid, so a wrapper is loaded the first time its node is selected.
            /// </summary>
            public void Load()
            {
                // The pattern match also filters out null, so plain objects with no wrapper skip
                // loading.
                if (PropertiesObject is IPropertiesObject obj && !obj.Loaded)
                {
                    obj.Load();
                }
            }

            /// <summary>
            /// When the assigned value is an IPropertiesObject, the getter returns what its
            /// GetObject() yields rather than the wrapper. The tree, the grid and the selection
            /// code therefore all see the underlying object, while PropertiesObject still exposes
            /// the wrapper.
            /// </summary>
            public object Object
            {
                get
                {
                    if (_PropertiesObject != null)
                    {
                        return _PropertiesObject.GetObject();
                    }
                    return _Object;
                }
                set
                {
                    _Object = value;
                    // The "as" cast leaves _PropertiesObject null for ordinary objects, which
                    // makes the getter fall back to _Object.
                    _PropertiesObject = _Object as IPropertiesObject;
                }
            }

            /// <summary>
            /// Holds either the IPropertiesObject wrapper or null. GetImageIndex uses its type name
            /// for the icon in preference to the wrapped object's type name.
            /// </summary>
            public object PropertiesObject
            {
                get
                {
                    return _PropertiesObject;
                }
            }

            public IconType IconType { get; set; }

            /// <summary>
            /// Name of the parent's property through which this object was reached.
            /// UpdateSubObjects sets it for single-valued sub-objects, and leaves it null for
            /// collection items and roots; FocusedRowChanged uses it to build an automation ID when
            /// the object has none of its own.
            /// </summary>
            public string PropertyName { get; set; }
        }

        /// <summary>
        /// Event data for OnObjectActivated. When SubObject is null the handler treats the sender
        /// itself as the object to find in the tree.
        /// </summary>
        public class OnObjectActivatedArgs : EventArgs
        {
            #region Fields

            private object _subobject;

            #endregion Fields

            #region Constructors

            public OnObjectActivatedArgs(object subobject = null)
            {
                _subobject = subobject;
            }

            #endregion Constructors

            #region Properties

            public object SubObject
            {
                get { return _subobject; }
            }

            #endregion Properties
        }

        /// <summary>
        /// Mutable holder passed as the state argument to the callback in IsMatch, so that the
        /// lambda can report a missing channel back to the caller.
        /// </summary>
        private class FindInvalidData
        {
            public bool Invalid = false;
        }

        /// <summary>
        /// Objects of the selected nodes, rebuilt by RefreshProperties in selection order and
        /// handed to the grid as its SelectedObjects array. ClearSelection and RemoveChildNodes
        /// also take entries out of it.
        /// </summary>
        public List<object> SelectedObjects = new List<object>();
        /// <summary>
        /// One entry per selected node. OldValue holds that node's value of the currently focused
        /// grid field; it is captured in FocusedRowChanged and consumed by CellValueChanged to
        /// build undo entries.
        /// </summary>
        private List<SetPropertyValue> SelectedValues = new List<SetPropertyValue>();
        private XmlDocument Doc = new XmlDocument();
        private UndoManager UndoMgr = new UndoManager();

        /// <summary>
        /// Image list behind the tree's node icons. GetImageIndex fills it lazily, one image per
        /// type name.
        /// </summary>
        private DevExpress.Utils.ImageCollection _Images = new DevExpress.Utils.ImageCollection();
        /// <summary>
        /// Caches the image index for each type name, including -1 when no image was found, so that
        /// each icon file is looked up at most once per control.
        /// </summary>
        private Dictionary<string, int> _ImageIndexMap = new Dictionary<string, int>();
        /// <summary>
        /// Index of the generic panel image loaded in the constructor. It stays -1 if that image
        /// could not be read, and GetImageIndex then has no fallback to use.
        /// </summary>
        private int _IndexPanel = -1;

        public UndoManager UndoManager
        {
            get { return UndoMgr; }
        }

        /// <summary>
        /// When true, RefreshProperties marks each selected object read-only before it is handed to
        /// the grid.
        /// </summary>
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Object passed to (or selected by) the last ShowProperties call. The next call compares
        /// against it to decide whether to rebuild the tree, and RefreshTree uses it to rebuild the
        /// same view.
        /// </summary>
        private object LastObject;
        private object LastRoot;
        string LastName;
        /// <summary>
        /// Supplies the whole tree when ShowProperties is called with a null parent.
        /// </summary>
        private IPropertiesRoot PropRoot;
        /// <summary>
        /// Node under the last right-click in the tree. The popup menu and its commands act on it;
        /// menuShow resets it to null after use.
        /// </summary>
        private TreeListNode _ContextTarget = null;
        /// <summary>
        /// Window hosting the undo debugger; null while it is closed. UndoDebugger() toggles
        /// between the two states.
        /// </summary>
        private Form formUndoDebugger = null;
        /// <summary>
        /// Root node created lazily by AddToolbarsNode; Clear resets it to null so that it is
        /// created again after a rebuild.
        /// </summary>
        public TreeListNode NodeToolbars = null;
        /// <summary>
        /// When set, RefreshProperties asks it through IsPropertyToHide whether each grid row
        /// should be hidden.
        /// </summary>
        public IConsoleApp _ap = null;

        /// <summary>
        /// Cached RDB handle for the display label type. It is looked up again on every
        /// GetChannelLabel call for as long as it stays -1.
        /// </summary>
        private int _iDisplayLabelTypeHandle = -1;

        /// <summary>
        /// Read from INI in the constructor. When true, the help command shows the help ID it built
        /// in a message box before opening help.
        /// </summary>
        private bool HelpDebug = false;

        #region Constructors

        /// <summary>
        /// InitializeComponent must run first because every control wired below is created there.
        /// </summary>
        public PropertyManager(IPropertiesRoot ipr)
        {
            InitializeComponent();

            // The grid lists only properties that carry a matching ConsoleBrowsableAttribute, and
            // its built-in context menu is turned off.
            propertyGridControl1.BrowsableAttributes = new AttributeCollection(new ConsoleBrowsableAttribute(true, false));
            propertyGridControl1.OptionsMenu.EnableContextMenu = false;
            // Linking the description panel to the grid lets it show the focused row's
            // description.
            propertyDescriptionControl1.PropertyGrid = propertyGridControl1;

            treeList1.BeforeExpand += new BeforeExpandEventHandler(treeList1_BeforeExpand);
            treeList1.SelectionChanged += new EventHandler(treeList1_SelectionChanged);
            treeList1.MouseDown += new MouseEventHandler(treeList1_MouseDown);
            this.menuExpandAll.ItemClick += new ItemClickEventHandler(menuExpandAll_ItemClick);
            this.menuCollapseAll.ItemClick += new ItemClickEventHandler(menuCollapseAll_ItemClick);
            this.menuHelp.ItemClick += MenuHelp_ItemClick;
            propertyGridControl1.CellValueChanged += new DevExpress.XtraVerticalGrid.Events.CellValueChangedEventHandler(propertyGridControl1_CellValueChanged);
            btnOK.Click += new EventHandler(btnOK_Click);
            this.menuShow.ItemClick += new ItemClickEventHandler(menuShow_ItemClick);
            this.Disposed += new EventHandler(PropertyManager_Disposed);
            HandleDestroyed += new EventHandler(PropertyManager_HandleDestroyed);
            // Tree icons come from _Images, which starts out empty apart from the optional panel
            // image added below.
            treeList1.SelectImageList = _Images;

            propertyGridControl1.MouseWheel += PropertyGridControl1_MouseWheel;
            PropRoot = ipr;
            try
            {
                // The path comes from INI.Read, and the bytes are read into memory before
                // decoding. Any failure, including a missing file or an empty path, is swallowed
                // and leaves _IndexPanel at -1.
                Image imgPanel = Image.FromStream(new MemoryStream(File.ReadAllBytes(INI.Read(null, "$SYSTEMDIR\\Art\\PropertyManager\\Panel.png", ""))));
                _Images.Images.Add(imgPanel);
                _IndexPanel = _Images.Images.Count - 1;
            }
            catch (Exception)
            {
            }
            // In design mode both splitters stack their panels vertically and the OK button is
            // hidden.
            if (AppInfo.DesignMode)
            {
                splitContainerControl1.Horizontal = false;
                splitContainerControl2.Horizontal = false;
                btnOK.Hide();
            }
            // Custom drawing and the editor shown/hidden pair together implement the CAS channel
            // display: cells show labels, and editors convert between labels and names.
            propertyGridControl1.CustomDrawRowValueCell += PropertyGridControl1_CustomDrawRowValueCell;
            propertyGridControl1.ShownEditor += PropertyGridControl1_ShownEditor;
            propertyGridControl1.HiddenEditor += PropertyGridControl1_HiddenEditor;
            propertyGridControl1.OptionsView.AllowPaintValue = true;
            HelpDebug = INI.ReadBOOL("HelpDebug", false, "");
        }

        #endregion Constructors

        /// <summary>
        /// Replaces the grid's own wheel scrolling with a larger jump in the opposite direction of
        /// Delta. The jump is the number of top-level rows times the height of the first row. With
        /// 5 rows of 20 pixels, one notch up (positive Delta) moves TopVisibleRowIndexPixel by -1 *
        /// 5 * 20 = -100 pixels.
        /// </summary>
        private void PropertyGridControl1_MouseWheel(object sender, MouseEventArgs e)
        {
            var pg = sender as PropertyGridControl;
            // With no rows the event is left unhandled, so the default behaviour applies.
            if (pg.Rows.Count > 0)
            {
                (e as DXMouseEventArgs).Handled = true;
                pg.TopVisibleRowIndexPixel += Math.Sign(-e.Delta) * pg.Rows.Count * pg.ViewInfo.GetVisibleRowHeight(pg.Rows[0]);
            }
        }

        /// <summary>
        /// Turns text typed into a channel editor back into a channel name. If RDBGetHandle
        /// resolves the text as a channel name, it is returned as is. Otherwise every channel is
        /// scanned for an Alias equal to the text, and the first such channel whose name differs is
        /// used. Unmatched text and null or empty input come back unchanged.
        /// </summary>
        string GetChannelName(string sChannelOrAlias)
        {
            if (string.IsNullOrEmpty(sChannelOrAlias))
            {
                return sChannelOrAlias;
            }
            short r = -1;
            int hc = -1;
            RDB.RDBGetHandle(sChannelOrAlias, "Channel Name", ref r, ref hc);

            // A handle other than -1 means the text is already a valid channel name, so no alias
            // lookup is needed.
            if (-1 != hc)
            {
                return sChannelOrAlias;
            }

            int iNum = RDB.RDBGetNumChannels();
            for (int i = 0; i < iNum; i++)
            {
                if (RDB.RDBGetChanField2(i, "Alias") == sChannelOrAlias)
                {
                    string sChannel = RDB.RDBGetChanField2(i, "Channel Name");
                    // An alias equal to its own channel name gives no change, so the scan
                    // continues past it.
                    if (sChannel != sChannelOrAlias)
                    {
                        sChannelOrAlias = sChannel;
                        break;
                    }
                }
            }

            return sChannelOrAlias;
        }

        /// <summary>
        /// True when the grid's single SelectedObject has a property named by the row's FieldName
        /// whose EditorAttribute type name contains "ChannelEditor". A null row, no selected
        /// object, a field name that is not a direct property (such as a dotted path) or a missing
        /// attribute each give false.
        /// </summary>
        bool IsChannelProperty(DevExpress.XtraVerticalGrid.Rows.BaseRow row)
        {
            if (null == row)
            {
                return false;
            }
            object o = propertyGridControl1.SelectedObject;
            if (o == null)
            {
                return false;
            }
            PropertyInfo pi = o.GetType().GetProperty(row.Properties.FieldName);
            if (null == pi)
            {
                return false;
            }
            EditorAttribute ea = pi.GetCustomAttribute(typeof(EditorAttribute)) as EditorAttribute;
            if (ea == null)
            {
                return false;
            }
            return -1 != ea.EditorTypeName.IndexOf("ChannelEditor");
        }

        /// <summary>
        /// True when the selected object's property for this row carries
        /// TextEditSuppressedAttribute. ShownEditor then blocks typing in that row's editor. It
        /// follows the same lookup and null rules as IsChannelProperty(row).
        /// </summary>
        bool IsTextEditSuppressed(DevExpress.XtraVerticalGrid.Rows.BaseRow row)
        {
            if (null == row)
            {
                return false;
            }
            object o = propertyGridControl1.SelectedObject;
            if(o == null)
            {
                return false;
            }
            PropertyInfo pi = o.GetType().GetProperty(row.Properties.FieldName);
            if (null == pi)
            {
                return false;
            }
            TextEditSuppressedAttribute tesa = pi.GetCustomAttribute(typeof (TextEditSuppressedAttribute)) as TextEditSuppressedAttribute;
            if (tesa == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a channel name to its display label. The label type is a number read from the
        /// voSysDisplayLabelType channel's EU field, and RDB.GetLabelField turns that number into
        /// the label field to show. If RDBGetHandleRead does not return 0, the name is returned
        /// unchanged.
        /// </summary>
        string GetChannelLabel(string name)
        {
            string label = name;
            float val = 0;
            if (-1 == _iDisplayLabelTypeHandle)
            {
                short error = 0;
                RDB.RDBGetHandle("voSysDisplayLabelType", "EU", ref error, ref _iDisplayLabelTypeHandle);
            }
            if (-1 != _iDisplayLabelTypeHandle)
            {
                short rdberr = 0;
                RDB.RDBRead(_iDisplayLabelTypeHandle, ref val, ref rdberr, (short)DataType.rdLONG);
            }
            // The label is used only when this read succeeds, and it is taken from the value this
            // call stores in val.
            if (RDB.RDBGetHandleRead("voSysDisplayLabelType", "EU", ref val) == 0)
            {
                label = RDB.GetChannelDisplayLabel(name, RDB.GetLabelField(val));
            }
            return label;
        }

        /// <summary>
        /// In the CAS solution, channel cells are drawn with the display label. The stored value is
        /// still the channel name; only the painted text changes.
        /// </summary>
        private void PropertyGridControl1_CustomDrawRowValueCell(object sender, CustomDrawRowValueCellEventArgs e)
        {
            if (INI.IsSolutionCAS() && IsChannelProperty(e.Row))
            {
                e.CellText = GetChannelLabel(Convert.ToString(e.Row.Properties.Value));
            }
        }

        /// <summary>
        /// Editor that ShownEditor attached handlers to, kept so that HiddenEditor can detach them
        /// from that same instance. It is null when nothing is attached.
        /// </summary>
        BaseEdit _editorLast = null;

        /// <summary>
        /// Channel rows in the CAS solution take precedence, so a channel row that is also
        /// text-suppressed gets the label conversion and not the key filter.
        /// </summary>
        private void PropertyGridControl1_ShownEditor(object sender, EventArgs e)
        {
            if (INI.IsSolutionCAS() && IsChannelProperty(propertyGridControl1.FocusedRow))
            {
                string c = Convert.ToString(propertyGridControl1.FocusedRow.Properties.Value);
                // Format shows the label in the editor and Parse turns the edited text back into a
                // channel name before it is stored. Refresh redraws the editor with the label at
                // once.
                propertyGridControl1.ActiveEditor.FormatEditValue += FormatEditValue_CASChannel;
                propertyGridControl1.ActiveEditor.ParseEditValue += ParseEditValue_CASChannel;
                _editorLast = propertyGridControl1.ActiveEditor;
                _editorLast.Refresh();
            }
            else if (IsTextEditSuppressed(propertyGridControl1.FocusedRow))
            {
                propertyGridControl1.ActiveEditor.KeyDown += ActiveEditor_KeyDown;
                _editorLast = propertyGridControl1.ActiveEditor;
            }
        }

        /// <summary>
        /// Suppresses every key press except those HasAnyValue matches against Escape, Return, Tab
        /// and the arrow keys. Text cannot be typed, but the user can still commit, cancel and move
        /// between rows.
        /// </summary>
        void ActiveEditor_KeyDown(object sender, KeyEventArgs e)
        {
            e.SuppressKeyPress = !e.KeyCode.HasAnyValue(Keys.Escape, Keys.Return, Keys.Tab, Keys.Up, Keys.Down, Keys.Right, Keys.Left);
            if (e.SuppressKeyPress)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Detaches whatever ShownEditor attached and forgets the editor, so a later editor session
        /// starts with no leftover handlers. Both branches remove KeyDown, because either kind of
        /// handler may have been attached.
        /// </summary>
        private void PropertyGridControl1_HiddenEditor(object sender, EventArgs e)
        {
            if (INI.IsSolutionCAS() && null != _editorLast)
            {
                _editorLast.FormatEditValue -= FormatEditValue_CASChannel;
                _editorLast.ParseEditValue -= ParseEditValue_CASChannel;
                _editorLast.KeyDown -= ActiveEditor_KeyDown;
                _editorLast = null;
            }
            else if (null != _editorLast)
            {
                _editorLast.KeyDown -= ActiveEditor_KeyDown;
                _editorLast = null;
            }
        }

        /// <summary>
        /// Setting Handled stops the editor's default conversion from replacing the label.
        /// </summary>
        private void FormatEditValue_CASChannel(object sender, ConvertEditValueEventArgs e)
        {
            e.Value = GetChannelLabel(e.Value as string);
            e.Handled = true;
        }

        /// <summary>
        /// Setting Handled makes the converted name the value that is committed, not the label
        /// text.
        /// </summary>
        private void ParseEditValue_CASChannel(object sender, ConvertEditValueEventArgs e)
        {
            e.Value = GetChannelName(e.Value as string);
            e.Handled = true;
        }

        /// <summary>
        /// Chooses a node icon from a type key. The key is the wrapper's type name if there is one,
        /// else the object's type name. UnopenedLayout maps to LayoutForm and frmMain to Global,
        /// and otherwise a Toolbar or Toolbars icon type wins. The key's .png under the folder
        /// returned by INI.Read is loaded once and cached. A null ObjectData or an empty key gives
        /// -1.
        /// </summary>
        private int GetImageIndex(ObjectData od)
        {
            if (od == null)
            {
                return -1;
            }
            string sType = "";
            if (od.PropertiesObject is IPropertiesObject ipo)
            {
                sType = ipo.GetType().Name;
            }
            if (string.IsNullOrEmpty(sType))
            {
                sType = od.Object != null ? od.Object.GetType().Name : "";
            }
            // The icon-type checks sit in the same else-if chain, so an object whose type name is
            // remapped here keeps the remapped key whatever its IconType.
            if ("UnopenedLayout" == sType)
            {
                sType = "LayoutForm";
            }
            else if ("frmMain" == sType)
            {
                sType = "Global";
            }
            else if (IconType.Toolbar == od.IconType)
            {
                sType = "Toolbar";
            }
            else if (IconType.Toolbars == od.IconType)
            {
                sType = "Toolbars";
            }
            if (string.IsNullOrEmpty(sType))
            {
                return -1;
            }
            if (!_ImageIndexMap.ContainsKey(sType))
            {
                int iIndex = -1;
                string sPath = INI.Read(null, "$SYSTEMDIR\\Art\\PropertyManager", "");
                sPath += "\\" + sType + ".png";
                if (File.Exists(sPath))
                {
                    try
                    {
                        var img = Image.FromStream(new MemoryStream(File.ReadAllBytes(sPath)));
                        iIndex = _Images.Images.Add(img);
                    }
                    catch (Exception)
                    {
                    }
                }
                // Only IConsolePanel objects fall back to the shared panel image. For example, a
                // panel type with no .png of its own caches _IndexPanel under its type name.
                if (iIndex < 0)
                {
                    if (od.Object is IConsolePanel icp)
                    {
                        iIndex = _IndexPanel;
                    }
                }
                // Failures are cached as -1 as well, so a missing file is not probed again for the
                // same type.
                _ImageIndexMap[sType] = iIndex;
            }
            return _ImageIndexMap[sType];
        }

        /// <summary>
        /// Reads a dotted property path by walking one segment at a time. For "Font.Size" it reads
        /// Font from o, then Size from that result. It returns false when a segment is missing or
        /// any step throws, including a null in the middle of the path. On failure ret is left as
        /// it was.
        /// </summary>
        public static bool GetCompoundProperty(object o, string CompoundName, ref object ret)
        {
            var arProps = CompoundName.Split('.');
            foreach (string sProp in arProps)
            {
                try
                {
                    var pi2 = o.GetType().GetProperty(sProp);
                    if (null == pi2)
                    {
                        return false;
                    }
                    o = pi2.GetValue(o, null);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            ret = o;
            return true;
        }

        /// <summary>
        /// Writes through a dotted property path. Every segment except the last is read to reach
        /// the owning object, then the last segment is set on it; for "Border.Width" it reads
        /// Border, then sets Width on that object. A missing segment or any exception gives false.
        /// </summary>
        public static bool SetCompoundProperty(object o, string CompoundName, object value)
        {
            var arProps = CompoundName.Split('.');
            PropertyInfo pi = null;
            int i = 0;
            try
            {
                for (; i < arProps.Length; ++i)
                {
                    pi = o.GetType().GetProperty(arProps[i]);
                    if (null == pi)
                    {
                        return false;
                    }
                    // Only intermediate segments are read; the final PropertyInfo is kept so that
                    // SetValue targets the object reached by the walk.
                    if (i < arProps.Length - 1)
                    {
                        o = pi.GetValue(o, null);
                    }
                }
                pi.SetValue(o, value, null);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes the undo debugger if it is open. UndoDebugger() toggles, so it is called only
        /// when a window exists.
        /// </summary>
        private void PropertyManager_HandleDestroyed(object sender, EventArgs e)
        {
            if (formUndoDebugger != null)
                UndoDebugger();
        }

        /// <summary>
        /// Toggles a top-most 720x480 window hosting an UndoDebugger bound to UndoMgr. The second
        /// call unbinds the manager, then closes and disposes the window. FormClosed is detached
        /// before Close so that closing from code does not call back into this method. If the user
        /// closes the window instead, FormClosed runs this method and takes the closing branch.
        /// </summary>
        private void UndoDebugger()
        {
            UndoDebugger ur;
            if (formUndoDebugger == null)
            {
                formUndoDebugger = new Form();
                formUndoDebugger.Text = "Undo Debugger";
                formUndoDebugger.StartPosition = FormStartPosition.CenterScreen;
                formUndoDebugger.MaximizeBox = false;
                formUndoDebugger.MinimizeBox = false;
                formUndoDebugger.TopMost = true;
                formUndoDebugger.Size = new Size(720, 480);
                ur = new UndoDebugger();
                ur.UndoMgr = UndoMgr;
                ur.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                formUndoDebugger.Controls.Add(ur);
                ur.Bounds = formUndoDebugger.ClientRectangle;
                formUndoDebugger.FormClosed += new FormClosedEventHandler(formUndoDebugger_FormClosed);
                formUndoDebugger.Show();
                formUndoDebugger.Restore();
            }
            else
            {
                ur = formUndoDebugger.Controls.OfType<UndoDebugger>().FirstOrDefault();
                if (ur != null)
                    ur.UndoMgr = null;
                formUndoDebugger.FormClosed -= new FormClosedEventHandler(formUndoDebugger_FormClosed);
                formUndoDebugger.Close();
                formUndoDebugger.Dispose();
                formUndoDebugger = null;
            }
        }

        private void formUndoDebugger_FormClosed(object sender, FormClosedEventArgs e)
        {
            UndoDebugger();
        }

        /// <summary>
        /// Keyboard shortcuts previewed for the whole control. Ctrl+Shift+D toggles the undo
        /// debugger; Ctrl+Z and Ctrl+Y call UndoRedo with true and false; Ctrl+Q focuses the grid's
        /// first visible row; Ctrl+O clicks OK; Ctrl+G selects only the first root node. The base
        /// result is always returned, so these keys still reach normal processing.
        /// </summary>
        protected override bool ProcessKeyPreview(ref Message m)
        {
            if (m.Msg == 0x100)
            {
                // The Ctrl+Shift test comes first because the Ctrl-only test below would also
                // match while Shift is held.
                if ((ModifierKeys & (Keys.Shift | Keys.Control)) == (Keys.Shift | Keys.Control))
                {
                    if ((int)m.WParam == (int)Keys.D)
                    {
                        UndoDebugger();
                    }
                }
                else if ((ModifierKeys & Keys.Control) == Keys.Control)
                {
                    if ((int)m.WParam == (int)Keys.Z)
                    {
                        UndoMgr.UndoRedo(true);
                    }
                    else if ((int)m.WParam == (int)Keys.Y)
                    {
                        UndoMgr.UndoRedo(false);
                    }
                    else if ((int)m.WParam == (int)Keys.Q)
                    {
                        propertyGridControl1.Focus();
                        if (propertyGridControl1.VisibleRows.Count > 0)
                        {
                            propertyGridControl1.FocusedRow = propertyGridControl1.VisibleRows[0];
                        }
                    }
                    else if ((int)m.WParam == (int)Keys.O)
                    {
                        btnOK.PerformClick();
                    }
                    else if ((int)m.WParam == (int)Keys.G)
                    {
                        // Clearing the selection before selecting the first root raises
                        // SelectionChanged, so the grid switches to that node's object.
                        treeList1.Focus();
                        if (treeList1.Nodes.Count > 0)
                        {
                            TreeListNode n = treeList1.Nodes[0];
                            treeList1.ClearSelection();
                            treeList1.FocusedNode = n;
                            treeList1.SelectNode(n);
                        }
                    }
                }
            }
            return base.ProcessKeyPreview(ref m);
        }

        /// <summary>
        /// Passes the right-clicked node to the OnShow override, then forgets it so that a later
        /// click without a target does nothing.
        /// </summary>
        private void menuShow_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_ContextTarget != null)
            {
                OnShow(_ContextTarget);
            }
            _ContextTarget = null;
        }

        private void treeList1_BeforeExpand(object sender, BeforeExpandEventArgs e)
        {
            HandleBeforeExpand(sender, e);
        }

        /// <summary>
        /// Empty hook for subclasses, called before any tree node expands.
        /// </summary>
        public virtual void HandleBeforeExpand(object sender, BeforeExpandEventArgs e)
        {
        }

        /// <summary>
        /// Empties the tree and grid. Undo history is dropped only outside design mode, so
        /// design-time undo survives hiding the panel.
        /// </summary>
        public virtual void OnHide()
        {
            if (!AppInfo.DesignMode)
            {
                Clear(true);
            }
            else
            {
                Clear(false);
            }
        }

        /// <summary>
        /// Clearing on dispose also detaches this control from every subscribed collection.
        /// </summary>
        private void PropertyManager_Disposed(object sender, EventArgs e)
        {
            Clear(true);
        }

        /// <summary>
        /// Closes the hosting window only when the direct parent is a Form; otherwise the click
        /// does nothing.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            Form f = Parent as Form;
            if (f != null)
            {
                f.Close();
            }
        }

        /// <summary>
        /// Turns a grid edit into one undo entry covering every selected node. A value whose type
        /// differs from the property type is converted with the property type's TypeConverter.
        /// Otherwise channel text is trimmed and written back. Each node with a captured OldValue
        /// is recorded with a clone of that value, and OldValue then becomes a clone of the new
        /// value.
        /// </summary>
        private void propertyGridControl1_CellValueChanged(object sender, DevExpress.XtraVerticalGrid.Events.CellValueChangedEventArgs e)
        {
            object newval = null;
            var pd = propertyGridControl1.GetPropertyDescriptor(e.Row);
            // Example: an editor that returns a string for an int property gets "12" converted to
            // 12, so the undo entry stores the property's own type.
            if (pd != null && e.Value != null && e.Value.GetType() != pd.PropertyType)
            {
                newval = TypeDescriptor.GetConverter(pd.PropertyType).ConvertFrom(e.Value);
            }
            else
            {
                if (IsChannelProperty(e.Row))
                {
                    string sInput = e.Value as string;
                    if (sInput != null)
                    {
                        string sTrim = sInput.Trim();
                        if (sInput != sTrim)
                        {
                            // Writing the trimmed text back through SetCellValue makes the object
                            // hold the trimmed channel name as well.
                            e.Value = sInput.Trim();
                            propertyGridControl1.SetCellValue(e.Row, e.RecordIndex, e.Value);
                        }
                    }
                }
                newval = e.Value;
            }

            var usp = new UndoSetProperty(e.Row.Properties.Caption, e.Row.Properties.FieldName, newval);
            foreach (var val in SelectedValues)
            {
                // Nodes whose OldValue is null are left out of the entry. That covers a failed
                // path read in FocusedRowChanged and a property whose value was null.
                if (null != val.OldValue)
                {
                    object temp = Clonable.Clone(val.OldValue);
                    usp.Add(val.Node, temp);
                    // Updating OldValue to the new value lets a second edit of the same row
                    // without refocusing record 30 -> 40 instead of 10 -> 40. For example, two
                    // nodes with Width 10 and 20 set to 30 record (node1, 10) and (node2, 20) with
                    // new value 30, and both OldValues become 30.
                    val.OldValue = newval == null ? null : Clonable.Clone(newval);
                }
            }
            UndoMgr.Add(usp);
        }

        private void menuCollapseAll_ItemClick(object sender, ItemClickEventArgs e)
        {
            treeList1.CollapseAll();
        }

        private void menuExpandAll_ItemClick(object sender, ItemClickEventArgs e)
        {
            treeList1.ExpandAll();
        }

        /// <summary>
        /// Opens help for the right-clicked node's object. The ID is taken first from a HelpID
        /// property, then from HelpIDAttribute, and last from the type name, with reflection errors
        /// ignored at each step. The result is prefixed "ID=" and passed to PTLIBUtil.HtmlHelpW.
        /// </summary>
        private void MenuHelp_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_ContextTarget == null)
            {
                return;
            }
            if (!(_ContextTarget.Tag is ObjectData od))
            {
                return;
            }
            if (od.Object == null)
            {
                return;
            }
            string sHelpID = "";
            var t = od.Object.GetType();
            try
            {
                PropertyInfo pi = t.GetProperty("HelpID");
                if (null != pi)
                {
                    sHelpID = pi.GetValue(od.Object) as string;
                }
            }
            catch (Exception)
            {
            }
            if (string.IsNullOrEmpty(sHelpID))
            {
                try
                {
                    HelpIDAttribute ha = t.GetCustomAttribute(typeof(HelpIDAttribute)) as HelpIDAttribute;
                    if (ha != null)
                    {
                        sHelpID = ha.ID;
                    }
                }
                catch (Exception)
                {
                }
            }
            if (string.IsNullOrEmpty(sHelpID))
            {
                sHelpID = t.Name;
            }
            if (null == sHelpID)
            {
                sHelpID = "";
            }
            if (!string.IsNullOrEmpty(sHelpID))
            {
                sHelpID = "ID=" + sHelpID;
            }
            if (HelpDebug)
            {
                MessageBox.Show(sHelpID, "HelpID");
            }
            PTLIBUtil.HtmlHelpW(IntPtr.Zero, sHelpID, 0, IntPtr.Zero);
            return;
        }

        /// <summary>
        /// A right click makes the node under the cursor the only selection, which refreshes the
        /// grid for it. The Show item is visible only when CanShow returns non-null for that node,
        /// and then the popup opens. A left click sets _LeftClick so that the next selection change
        /// raises the hosting window.
        /// </summary>
        private void treeList1_MouseDown(object sender, MouseEventArgs e)
        {
            if (MouseButtons.Right == e.Button)
            {
                bool bEnabled = true;
                var hi = treeList1.CalcHitInfo(e.Location);
                _ContextTarget = hi?.Node;
                if (_ContextTarget != null)
                {
                    treeList1.Selection.Clear();
                    _ContextTarget.Selected = true;
                }
                if (_ContextTarget == null || null == CanShow(_ContextTarget))
                {
                    bEnabled = false;
                }
                menuShow.Visibility = bEnabled ? BarItemVisibility.Always : BarItemVisibility.Never;

                popupMenu1.ShowPopup(PointToScreen(e.Location));
            }
            else if (MouseButtons.Left == e.Button)
            {
                _LeftClick = true;
            }
        }

        /// <summary>
        /// Set by a left mouse press and cleared by the next SelectionChanged, so only selection
        /// changes made by clicking bring the parent window to the top.
        /// </summary>
        bool _LeftClick = false;

        private void treeList1_SelectionChanged(object sender, EventArgs e)
        {
            // Every selection change, whether from mouse, keyboard or code, rebuilds the grid for
            // the new selection.
            RefreshProperties();

            if (_LeftClick)
            {
                _LeftClick = false;
                if (Parent != null)
                {
                    Parent.Handle.ShowWindowTop(true);
                }
            }
        }

        /// <summary>
        /// Tree caption for an object: the value of its DisplayName property when present and
        /// non-null, else ToString(). Scanning GetProperties with FirstOrDefault takes the first
        /// property of that name, where GetProperty would throw if several matched.
        /// </summary>
        public static string GetName(object o)
        {
            PropertyInfo pi = o.GetType().GetProperties().FirstOrDefault(p => p.Name == "DisplayName");
            if (null != pi)
            {
                object val = pi.GetValue(o, null);
                if (val != null)
                {
                    return val.ToString();
                }
            }
            return o.ToString();
        }

        /// <summary>
        /// Sets a bool Selected property on the object when it has one. Null objects and objects
        /// without that property are ignored.
        /// </summary>
        private void SelectObject(object o, bool Selected)
        {
            if (o == null)
            {
                return;
            }
            PropertyInfo pi = o.GetType().GetProperties().FirstOrDefault(p => p.Name == "Selected");
            if (null != pi)
            {
                pi.SetValue(o, Selected, null);
            }
        }

        /// <summary>
        /// Returns "" when the object has no GroupID property, and null when the value is null or
        /// not a string. Callers therefore test it with IsNullOrEmpty.
        /// </summary>
        private string GetGroupID(object o)
        {
            string id = "";
            PropertyInfo pi = o.GetType().GetProperties().FirstOrDefault(p => p.Name == "GroupID");
            if (null != pi)
            {
                id = pi.GetValue(o) as string;
            }
            return id;
        }

        /// <summary>
        /// Returns the siblings that share the node's non-empty GroupID, followed by the node
        /// itself. For siblings A(g1), B(g1) and C(no group), passing A gives [B, A]. With no group
        /// ID, or no ObjectData on the node, the list holds just the node.
        /// </summary>
        private List<TreeListNode> GetGroupNodes(TreeListNode tlnSel)
        {
            var listret = new List<TreeListNode>();
            ObjectData odSel = null;
            if (tlnSel != null)
            {
                odSel = tlnSel.Tag as ObjectData;
            }
            if (odSel != null)
            {
                string sgid = GetGroupID(odSel.Object);
                if (!string.IsNullOrEmpty(sgid))
                {
                    var nodes = tlnSel.ParentNode.Nodes;
                    foreach (TreeListNode n in nodes)
                    {
                        if (n != tlnSel)
                        {
                            ObjectData od = n.Tag as ObjectData;
                            if (GetGroupID(od.Object) == sgid)
                            {
                                listret.Add(n);
                            }
                        }
                    }
                }
            }
            listret.Add(tlnSel);
            return listret;
        }

        /// <summary>
        /// Detaches NodeNotify_CollectionChanged from every collection recorded on this node and
        /// its descendants, then empties the node's list. Removing a newly built delegate works
        /// because delegates compare equal when they share a target and method. A node whose Tag is
        /// null returns at once.
        /// </summary>
        private void UnsubscribeCollections(TreeListNode tln)
        {
            var od = (ObjectData)tln.Tag;
            if (od == null)
            {
                return;
            }
            foreach (var incc in od.NotifyCollectionChangedList)
            {
                if (incc != null)
                {
                    incc.CollectionChanged -= new NotifyCollectionChangedEventHandler(NodeNotify_CollectionChanged);
                }
            }
            if (tln.HasChildren)
            {
                UnsubscribeCollections(tln.Nodes);
            }
            od.NotifyCollectionChangedList.Clear();
        }

        /// <summary>
        /// Runs the per-node unsubscribe for each node in the collection, each of which descends
        /// into its own children.
        /// </summary>
        private void UnsubscribeCollections(TreeListNodes listNodes)
        {
            foreach (TreeListNode node in listNodes)
            {
                UnsubscribeCollections(node);
            }
        }

        /// <summary>
        /// The order matters. The selection is cleared first, while the nodes still exist, because
        /// ClearSelection looks up nodes for the selected objects. Collections are unsubscribed
        /// before ClearNodes, after which their ObjectData lists can no longer be reached.
        /// </summary>
        public void Clear(bool bClearUndo)
        {
            ClearSelection();
            UnsubscribeCollections(treeList1.Nodes);
            if (bClearUndo)
                UndoMgr.Clear();

            treeList1.ClearNodes();
            propertyGridControl1.Rows.Clear();
            LastObject = null;
            NodeToolbars = null;
        }
        /// <summary>
        /// Design-mode reset: walks the whole tree depth-first, children before parents, and sets
        /// Selected to false on every object found.
        /// </summary>
        private void ClearSelectionSB(TreeListNodes nodes)
        {
            foreach (TreeListNode n in nodes)
            {
                ClearSelectionSB(n.Nodes);
                var od = n.Tag as ObjectData;
                if (od != null && od.Object != null)
                {
                    SelectObject(od.Object, false);
                }
            }
        }

        /// <summary>
        /// Resets the Selected flag on objects and empties both selection lists. In design mode
        /// every object in the tree is reset. At runtime only the selected objects are reset, plus
        /// the direct children of each one's node, which are found anywhere in the tree.
        /// </summary>
        public void ClearSelection()
        {
            if (AppInfo.DesignMode)
            {
                ClearSelectionSB(treeList1.Nodes);
            }
            else
            {
                foreach (object o in SelectedObjects)
                {
                    SelectObject(o, false);
                    var n = FindSubObject(o, true);
                    if (n != null && n.Nodes != null)
                    {
                        foreach (TreeListNode tln in n.Nodes)
                        {
                            ObjectData od = tln.Tag as ObjectData;
                            SelectObject(od.Object, false);
                        }
                    }
                }
            }
            SelectedObjects.Clear();
            SelectedValues.Clear();
        }

        /// <summary>
        /// Rebuilds the grid from the tree selection. Each tagged node's object is loaded, flagged
        /// Selected and added to both selection lists, then the array goes to the grid. Rows are
        /// then hidden, using the last selected object's type name and the type name of the last
        /// selected node that has a parent.
        /// </summary>
        public void RefreshProperties()
        {
            string sListType = "";
            string sParentType = "";
            ClearSelection();
            foreach (TreeListNode node in treeList1.Selection)
            {
                if (node.Tag != null)
                {
                    var od = node.Tag as ObjectData;
                    od.Load();
                    SelectObject(od.Object, true);
                    SelectedObjects.Add(od.Object);
                    sListType = od.Object.GetType().Name;
                    if (node.ParentNode != null && node.ParentNode.Tag != null)
                    {
                        sParentType = (node.ParentNode.Tag as ObjectData).Object.GetType().Name;
                    }

                    SetPropertyValue n = new SetPropertyValue();
                    n.Node = node;
                    SelectedValues.Add(n);
                }
            }
            // Clearing the rows and SelectedObject first makes the grid rebuild its rows from
            // scratch for the new array.
            propertyGridControl1.Rows.Clear();
            propertyGridControl1.SelectedObject = null;

            var arr = SelectedObjects.ToArray();
            if (ReadOnly)
            {
                foreach (var o in arr)
                {
                    MakeObjectReadOnly(o);
                }
            }
            propertyGridControl1.SelectedObjects = arr;
            propertyGridControl1.Update();
            // An empty selection leaves the grid with an empty array and skips row hiding.
            if (sListType == "")
            {
                return;
            }
            foreach (CategoryRow cr in propertyGridControl1.Rows)
            {
                //Panels created by panel layout tool that are based off simple panels
                //may contain layout information in properties that should be hidden.
                if (IsSimplePanelLayoutCategory(cr.Name, sParentType))
                {
                    cr.Visible = false;
                }
                else
                {
                    foreach (DevExpress.XtraVerticalGrid.Rows.PGridEditorRow r in cr.ChildRows)
                    {
                        // Editor rows are named with a "row" prefix, which is stripped so
                        // IsPropertyToHide receives the property name. For example, "rowWidth"
                        // becomes "Width".
                        string sFieldName = r.Name;
                        if (sFieldName.Substring(0, 3) == "row")
                        {
                            sFieldName = sFieldName.Substring(3);
                        }
                        if (null != _ap)
                        {
                            if (_ap.IsPropertyToHide(sListType, sFieldName, arr))
                            {
                                r.Visible = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only for the "categoryLayout" category when the parent node's object is one of the
        /// six simple panel types listed, so those panels' layout properties are hidden.
        /// </summary>
        private bool IsSimplePanelLayoutCategory(string strCategory, string strParentType)
        {
            if (((strParentType == "SimpleButtonPanel") ||
                      (strParentType == "SimpleIndicatorPanel") ||
                      (strParentType == "SimpleChannelPanel") ||
                      (strParentType == "SimpleComboBoxPanel") ||
                      (strParentType == "SimpleDigitalMeterPanel") ||
                      (strParentType == "SimpleTextPanel")))
                if (strCategory == "categoryLayout")
                    return true;
            return false;
        }

        /// <summary>
        /// Adds ReadOnlyAttribute to this instance through TypeDescriptor, so the grid shows its
        /// properties as read-only.
        /// </summary>
        private void MakeObjectReadOnly(object o)
        {
            TypeDescriptor.AddAttributes(o, new ReadOnlyAttribute(true));
        }

        /// <summary>
        /// Tries each node in turn and stops at the first subtree that owns the collection. It
        /// returns whether one was found.
        /// </summary>
        private bool UpdateCollectionNodes(TreeListNodes ltn, INotifyCollectionChanged incc)
        {
            bool retVal = false;
            foreach (TreeListNode tn in ltn)
            {
                retVal = UpdateCollectionNode(tn, incc);
                if (retVal)
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Depth-first search for the node whose subscribed collections include this one. Its
        /// children are rebuilt from the current collection contents, and true is returned so
        /// callers stop. UpdateSubObjects does not subscribe twice, because the collection is
        /// already in the node's list.
        /// </summary>
        private bool UpdateCollectionNode(TreeListNode tn, INotifyCollectionChanged incc)
        {
            bool retVal = false;
            ObjectData od = tn.Tag as ObjectData;
            if ((retVal = od != null && od.NotifyCollectionChangedList.Contains(incc)))
            {
                RemoveChildNodes(tn);
                UpdateSubObjects(tn);
            }
            else if (tn.HasChildren)
                retVal = UpdateCollectionNodes(tn.Nodes, incc);
            return retVal;
        }

        /// <summary>
        /// Entry point for changes in any subscribed collection. The owner is searched from the
        /// roots, and only the first node found is rebuilt.
        /// </summary>
        private void NodeNotify_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            INotifyCollectionChanged incc = sender as INotifyCollectionChanged;
            foreach (TreeListNode tn in treeList1.Nodes)
            {
                if (UpdateCollectionNode(tn, incc))
                    break;
            }
        }

        /// <summary>
        /// Adds o as a child of Parent, or as a root when Parent is null, and then eagerly adds its
        /// whole browsable sub-object tree. Null objects and objects whose HideProperties property
        /// is true get no node; null is returned and their sub-objects are skipped too. The caption
        /// defaults to GetName(o), and the Type column shows TypeHelper.GetDisplayName.
        /// </summary>
        public TreeListNode AddObject(object o, TreeListNode Parent, string Name = null, bool IsSubObject = false, IconType it = IconType.Other, string PropertyName = null)
        {
            if (o == null)
            {
                return null;
            }
            bool bHide = false;
            var pi = o.GetType().GetProperties().FirstOrDefault(p => p.Name == "HideProperties");
            if (null != pi)
            {
                var hideValue = pi.GetValue(o, null);
                if (hideValue != null)
                {
                    bHide = (bool)hideValue;
                }
            }
            if (bHide)
            {
                return null;
            }

            var tn = treeList1.AppendNode(null, Parent);
            var od = new ObjectData();
            od.Object = o;
            od.PropertyName = PropertyName;
            if (IconType.Other != it)
                od.IconType = it;
            tn.Tag = od;
            tn.SetValue("Name", string.IsNullOrEmpty(Name) ? GetName(o) : Name);
            tn.SetValue("Type", TypeHelper.GetDisplayName(o.GetType()));
            tn.ImageIndex = GetImageIndex(od);
            // The selected icon matches the normal icon, so a node does not change image when it
            // is selected.
            tn.SelectImageIndex = tn.ImageIndex;
            UpdateSubObjects(tn);
            return tn;
        }

        /// <summary>
        /// Adds one child node per value of each property that carries
        /// ConsoleBrowsableObjectsAttribute. A single value becomes one child whose PropertyName is
        /// the property's name. An IEnumerable&lt;object&gt; gives one child per item and is
        /// subscribed to when observable. Because the interface is covariant, a List&lt;string&gt;
        /// counts as a collection, while a List&lt;int&gt; is added as one object.
        /// </summary>
        private void UpdateSubObjects(TreeListNode n)
        {
            var od = n.Tag as ObjectData;
            if (od == null)
            {
                return;
            }
            if (od.Object == null)
            {
                return;
            }
            foreach (var prop in od.Object.GetType().GetProperties())
            {
                object[] o = prop.GetCustomAttributes(typeof(ConsoleBrowsableObjectsAttribute), true);
                if (o.Length > 0)
                {
                    var val = prop.GetValue(od.Object, null);
                    IEnumerable<object> ie = val as IEnumerable<object>;
                    if (ie == null)
                    {
                        // Null single values add nothing.
                        if (val != null)
                        {
                            AddObject(val, n, null, true, IconType.Other, prop.Name);
                        }
                    }
                    else
                    {
                        var incc = ie as INotifyCollectionChanged;
                        if (incc != null && !od.NotifyCollectionChangedList.Contains(incc))
                        {
                            od.NotifyCollectionChangedList.Add(incc);
                            incc.CollectionChanged += new NotifyCollectionChangedEventHandler(NodeNotify_CollectionChanged);
                        }
                        foreach (object i in ie)
                        {
                            AddObject(i, n, null, true, IconType.Other, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the toolbars root once, without an ObjectData tag, and returns the same node on
        /// later calls whatever Text is passed. Clear resets it.
        /// </summary>
        public TreeListNode AddToolbarsNode(string Text)
        {
            if (null == NodeToolbars)
            {
                NodeToolbars = treeList1.AppendNode(null, null);
                NodeToolbars.SetValue("Name", Text);
                var od = new ObjectData { IconType = IconType.Toolbars };
                NodeToolbars.ImageIndex = GetImageIndex(od);
                NodeToolbars.SelectImageIndex = NodeToolbars.ImageIndex;
            }
            return NodeToolbars;
        }

        /// <summary>
        /// True when the tree holds more than one root node.
        /// </summary>
        public bool IsShowingAll
        {
            get { return treeList1.Nodes.Count > 1; }
        }

        /// <summary>
        /// Looks the object up anywhere in the tree by reference, then deletes its descendants
        /// (dropping them from the selection lists) and the node itself. An object not in the tree
        /// is ignored.
        /// </summary>
        public void RemoveObject(object o)
        {
            var tn = FindSubObject(o, true);
            if (tn == null)
            {
                return;
            }
            RemoveChildNodes(tn);
            treeList1.DeleteNode(tn);
        }

        /// <summary>
        /// Post-order removal: each child's own subtree goes first, and Next is captured before
        /// DeleteNode unlinks the child from its siblings.
        /// </summary>
        private void RemoveChildNodes(TreeListNode n)
        {
            if (n == null)
            {
                return;
            }
            var Child = n.FirstNode;
            while (Child != null)
            {
                RemoveChildNodes(Child);
                var od = Child.Tag as ObjectData;
                if (od != null && od.Object != null)
                {
                    SelectedObjects.Remove(od.Object);
                    SelectedValues.RemoveAll(x => x.Node == Child);
                }
                var Next = Child.NextNode;
                UnsubscribeCollections(Child);
                treeList1.DeleteNode(Child);
                Child = Next;
            }
        }

        /// <summary>
        /// Finds the node whose object is this exact reference. With Recurse the whole tree is
        /// searched; without it only the direct children of the first root are, and an empty tree
        /// gives null.
        /// </summary>
        private TreeListNode FindSubObject(object subobject, bool Recurse = false)
        {
            if (Recurse)
            {
                return treeList1.FindNode(node =>
                {
                    var od = node.Tag as ObjectData;
                    return od != null && od.Object == subobject;
                });
            }
            else
            {
                if (treeList1.Nodes.Count == 0)
                {
                    return null;
                }
                TreeListNode retVal = null;
                foreach (TreeListNode n in treeList1.Nodes[0].Nodes)
                {
                    var od = n.Tag as ObjectData;
                    if (od.Object == subobject)
                    {
                        retVal = n;
                        break;
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// Replacing the selection raises SelectionChanged, so the grid switches to the found node;
        /// the node is also scrolled into view.
        /// </summary>
        public TreeListNode SelectSubItem(object subobject, bool Recurse = false)
        {
            var tn = FindSubObject(subobject, Recurse);
            if (tn != null)
            {
                treeList1.Selection.Set(new[] { tn });
                treeList1.MakeNodeVisible(tn);
            }
            return tn;
        }

        /// <summary>
        /// Selects the nodes of all the given objects at once, searching the whole tree for each,
        /// and scrolls to the last one. An empty sequence leaves the selection unchanged.
        /// </summary>
        public void SelectSubItems(IEnumerable<object> aSubItems)
        {
            if (aSubItems.Count() == 0)
            {
                return;
            }
            var l = new List<TreeListNode>();
            foreach (var p in aSubItems)
            {
                TreeListNode ntag = FindSubObject(p, true);
                l.Add(ntag);
            }
            treeList1.Selection.Set(l);
            treeList1.MakeNodeVisible(l.Last());
        }

        /// <summary>
        /// Shows parent, or subobject within parent. In design mode, asking for the object already
        /// shown returns the first root untouched. Otherwise the tree is cleared unless the same
        /// subobject is requested again, and undo is dropped only at runtime. A null parent lets
        /// PropRoot fill the tree; otherwise parent becomes the root of an empty tree. The
        /// subobject is then selected among the root's direct children.
        /// </summary>
        public virtual TreeListNode ShowProperties(object parent, string Name = null, object subobject = null)
        {
            TreeListNode retVal = null;
            object o = subobject != null ? subobject : parent;
            if (AppInfo.DesignMode && o != null && o == LastObject)
            {
                return treeList1.Nodes.Count > 0 ? treeList1.Nodes[0] : null;
            }
            // Example: ShowProperties(panel, "P", button) clears because button differs from
            // LastObject, adds panel as the root and selects button. An identical second call at
            // runtime skips the clear and keeps the tree.
            if (subobject == null || o != LastObject)
            {
                Clear(!AppInfo.DesignMode);
            }
            if (parent == null)
            {
                if (PropRoot != null)
                {
                    PropRoot.ShowAllProperties(this);
                }
            }
            else if (treeList1.Nodes.Count == 0)
            {
                retVal = AddObject(parent, null, Name);
            }
            // Nodes can be dragged only when the root object is an IConsoleItemManager, because
            // AfterDragNode writes the new order back through it.
            treeList1.OptionsDragAndDrop.DragNodesMode = parent is IConsoleItemManager ? DragNodesMode.Single : DragNodesMode.None;
            if (subobject != null && null != o)
            {
                retVal = SelectSubItem(subobject, false);
                if (retVal != null)
                {
                    treeList1.MakeNodeVisible(retVal);
                }
            }
            RefreshProperties();
            LastObject = o;
            LastName = Name;
            LastRoot = parent;
            return retVal;
        }

        /// <summary>
        /// Captures, for each selected node, its current value of the focused field into OldValue;
        /// a failed read gives null. This is the baseline for undo. It then shows APID.FieldName in
        /// the label when an APID is available and the property reached by the field path has
        /// AutomationEnabledAttribute. For example, parent APID "A.B", PropertyName "Border" and
        /// field "Color" give "A.B.Border.Color".
        /// </summary>
        private void propertyGridControl1_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            labelPropertyID.Text = "";
            if (null == e.Row || e.Row.RowPropertiesCount == 0)
            {
                return;
            }
            object o = propertyGridControl1.SelectedObject;
            if (o == null)
            {
                return;
            }
            ObjectData od = null;
            foreach (var val in SelectedValues)
            {
                ObjectData tmpod = val.Node.Tag as ObjectData;
                if (!GetCompoundProperty(tmpod.Object, e.Row.Properties.FieldName, ref val.OldValue))
                {
                    val.OldValue = null;
                }
                od = tmpod;
            }
            var n = o as IAutomationSupport;
            if (n == null)
            {
                return;
            }
            string APID = n.APID;
            if (string.IsNullOrEmpty(APID))
            {
                // Without its own APID, the object borrows its automation parent's APID plus the
                // PropertyName of the last selected node. If there is no parent or property name,
                // no ID is shown.
                if (n.AutomationParent != null && od != null && !string.IsNullOrEmpty(od.PropertyName))
                {
                    APID = string.Format("{0}.{1}", n.AutomationParent.APID, od.PropertyName);
                }
                else
                {
                    return;
                }
            }
            object propValue = o;
            var arProps = e.Row.Properties.FieldName.Split('.');
            PropertyInfo pi = null;
            // Walks the dotted field path to reach the PropertyInfo of the property being edited;
            // a failing getter ends the walk early.
            for (int i = 0; i < arProps.Length; ++i)
            {
                try
                {
                    pi = propValue.GetType().GetProperty(arProps[i]);
                    if (null != pi)
                    {
                        propValue = pi.GetValue(propValue, null);
                    }
                }
                catch (Exception)
                {
                    break;
                }
            }
            if (pi == null)
            {
                return;
            }
            if (pi.GetCustomAttributes(typeof(AutomationEnabledAttribute), true).Length == 0)
            {
                return;
            }
            if (!string.IsNullOrEmpty(APID))
            {
                labelPropertyID.Text = string.Format("{0}.{1}", APID, e.Row.Properties.FieldName);
            }
        }

        /// <summary>
        /// Rebuilds the tree for the last shown object while keeping expansion. It records the
        /// expanded paths by node name, rebuilds, then re-expands nodes whose names still match.
        /// </summary>
        public void RefreshTree()
        {
            var paths = new List<string>();
            SaveExpandedNodes(this.treeList1.Nodes, paths, "");
            ShowProperties(LastObject, LastName, null);
            ExpandNodes(paths);
        }

        /// <summary>
        /// F5 refreshes the tree and is reported as handled, so it does not go on to other
        /// handlers.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.F5)
            {
                RefreshTree();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Each path is split on backslashes and followed from the roots, expanding every node
        /// whose Name matches the segment (case-insensitive, first match wins). A path stops at the
        /// first segment with no matching node, leaving its ancestors expanded.
        /// </summary>
        private void ExpandNodes(List<string> Paths)
        {
            foreach (var path in Paths)
            {
                var foldernames = path.Split(new char[] { '\\' });
                var nodes = treeList1.Nodes;
                int i = 0;
                while (i < foldernames.Length)
                {
                    bool bFound = false;
                    foreach (TreeListNode node in nodes)
                    {
                        if (foldernames[i].Equals(node.GetValue("Name").ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            node.Expanded = true;
                            i = i + 1;
                            nodes = node.Nodes;
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Collects only the deepest expanded paths: a node's path is added only when none of its
        /// children is expanded, because re-expanding that path also expands every ancestor. With
        /// Root and Root\A expanded and A's children collapsed, Paths receives just "Root\A". The
        /// return value tells the caller whether any node at this level was expanded.
        /// </summary>
        private bool SaveExpandedNodes(TreeListNodes nodes, List<string> Paths, string Path)
        {
            bool retVal = false;
            foreach (TreeListNode node in nodes)
            {
                if (node.Expanded)
                {
                    retVal = true;
                    string sPath = Path;
                    if (!string.IsNullOrEmpty(sPath))
                    {
                        sPath = sPath + "\\";
                    }
                    sPath = sPath + node.GetValue("Name").ToString();
                    if (!SaveExpandedNodes(node.Nodes, Paths, sPath))
                    {
                        Paths.Add(sPath);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Drops text onto the row under the cursor after trimming spaces and semicolons from both
        /// ends, so " CH1; " becomes "CH1". When that cell is open in an editor, the editor text is
        /// set instead, so committing the editor keeps the dropped value.
        /// </summary>
        private void propertyGridControl1_DragDrop(object sender, DragEventArgs e)
        {
            var pg = sender as PropertyGridControl;
            var pt = pg.PointToClient(new Point(e.X, e.Y));
            VGridHitInfo vgh = pg.CalcHitInfo(pt);
            if (null != vgh.Row)
            {
                char[] csTrim = new char[] { ' ', ';' };
                string sData = e.Data.GetData(DataFormats.Text).ToString();
                sData = sData.Trim(csTrim);

                //update the active editor otherwise the value that was in the active editor will just be set back
                if (pg.ActiveEditor != null && pg.FocusedRow == vgh.Row && pg.FocusedRecord == vgh.RecordIndex)
                {
                    pg.ActiveEditor.Text = sData;
                }
                else
                {
                    pg.SetCellValue(vgh.Row, vgh.RecordIndex, sData);
                }
            }
        }

        /// <summary>
        /// Allows a copy drop only when the data is text and the row under the cursor holds a
        /// string property.
        /// </summary>
        private void propertyGridControl1_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Text))
            {
                PropertyGridControl pg = sender as PropertyGridControl;
                var pt = pg.PointToClient(new Point(e.X, e.Y));
                VGridHitInfo vgh = pg.CalcHitInfo(pt);
                if (null != vgh.Row)
                {
                    if (vgh.Row.Properties.RowType == typeof(string))
                    {
                        e.Effect = DragDropEffects.Copy;
                    }
                    else
                    {
                        e.Effect = DragDropEffects.None;
                    }
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Only direct children of the first root may be dragged; deeper nodes are refused. An
        /// empty tree leaves the default.
        /// </summary>
        private void treeList1_BeforeDragNode(object sender, BeforeDragNodeEventArgs e)
        {
            if (0 >= treeList1.Nodes.Count)
            {
                return;
            }
            if (e.Node.ParentNode != treeList1.Nodes[0])
            {
                e.CanDrag = false;
            }
        }

        /// <summary>
        /// Keeps dragged items at root level and writes the new order back. A node dropped inside a
        /// sibling is moved back under the root, just after that sibling; dropped into the child at
        /// index 2, it lands at index 3. The Control objects of the root's children are then passed
        /// in tree order to SetItems, skipping non-Control objects.
        /// </summary>
        private void treeList1_AfterDragNode(object sender, NodeEventArgs e)
        {
            if (0 >= treeList1.Nodes.Count)
            {
                return;
            }
            TreeListNode root = treeList1.Nodes[0];
            IConsoleItemManager cim = (root.Tag as ObjectData).Object as IConsoleItemManager;
            if (cim == null)
            {
                return;
            }
            if (e.Node.ParentNode != root)
            {
                int index = root.Nodes.IndexOf(e.Node.ParentNode);
                treeList1.MoveNode(e.Node, root);
                treeList1.SetNodeIndex(e.Node, index + 1);
            }
            var newList = new List<Control>();
            foreach (TreeListNode n in root.Nodes)
            {
                Control odc = (n.Tag as ObjectData).Object as Control;
                if (odc != null)
                {
                    newList.Add(odc);
                }
            }
            cim.SetItems(newList);
        }

        /// <summary>
        /// Reacts to an object being activated elsewhere. At runtime with a single root it re-shows
        /// properties for the sender, captioned with the sender's parent Text, and selects the
        /// sub-object. Otherwise it searches the tree breadth-first for the target by reference. At
        /// runtime it selects just that node; design mode adds Ctrl toggling, delegation to a panel
        /// host form, and group-aware multi-selection.
        /// </summary>
        public void OnObjectActivated(object sender, OnObjectActivatedArgs args)
        {
            if (!AppInfo.DesignMode && 1 == treeList1.Nodes.Count)
            {
                string name = null;
                var c = sender as Control;
                if (c != null && c.Parent != null)
                {
                    name = c.Parent.Text;
                }
                ShowProperties(sender, name, args.SubObject);
                return;
            }
            var o = args.SubObject == null ? sender : args.SubObject;
            var q = new List<TreeListNode>();
            foreach (TreeListNode tn in treeList1.Nodes)
            {
                q.Add(tn);
            }
            while (q.Count > 0)
            {
                var n = q[0];
                q.RemoveAt(0);
                var od = n.Tag as ObjectData;
                if (od != null)
                {
                    var nodeObject = od.Object;
                    if (nodeObject == o)
                    {
                        if (!AppInfo.DesignMode)
                        {
                            treeList1.Selection.Clear();
                            n.Selected = true;
                            treeList1.MakeNodeVisible(n);
                            return;
                        }
                        // Ctrl with the left button toggles the node against SelectionMgr's state.
                        // Deselecting ends the search without scrolling.
                        var ctrl = ModifierKeys.HasFlag(Keys.Control);
                        if (ctrl && MouseButtons.HasLeft())
                        {
                            n.Selected = !SelectionMgr.IsSelected(nodeObject);
                            if (!n.Selected)
                            {
                                break;
                            }
                            treeList1.MakeNodeVisible(n);
                            return;
                        }
                        var ias = nodeObject as IAutomationSupport;
                        var parent = ias?.AutomationParent;
                        var parentctrl = parent as UserControl;
                        var form = parentctrl?.ParentForm;
                        // When the object's automation parent sits on a form that is an
                        // IConsolePanelHost, selection is handed to that form and the tree is left
                        // alone.
                        if (null != (form as IConsolePanelHost))
                        {
                            (form as IConsolePanelHost).SubObjectsSelected(new List<object> { nodeObject });
                            return;
                        }
                        // bClear is the Selected value applied to the group below. It is true
                        // unless Ctrl is held, the object is already selected and the left button
                        // is not down; in that case the group is deselected.
                        bool bClear = !ctrl || (!SelectionMgr.IsSelected(nodeObject) || MouseButtons.HasFlag(MouseButtons.Left));
                        // Clicking an object that is already part of a multi-selection keeps the
                        // rest of the selection.
                        bool bMulti = SelectedObjects.Count > 1 && SelectedObjects.Contains(nodeObject);
                        bool bGrouped = true;
                        if (SelectedObjects.Count > 0)
                        {
                            string sGrp1 = GetGroupID(nodeObject);
                            string sGrp2 = GetGroupID(SelectedObjects[0]);
                            // Objects sharing a non-empty GroupID with the first selected object
                            // also keep the selection. With nothing selected, bGrouped stays true,
                            // because there is nothing to clear.
                            bGrouped = !string.IsNullOrEmpty(sGrp1) && !string.IsNullOrEmpty(sGrp2) && sGrp1 == sGrp2;
                        }
                        if (!ctrl && !(bMulti || bGrouped))
                        {
                            ClearSelection();
                            treeList1.ClearSelection();
                        }

                        // The whole group is selected or deselected together, including the
                        // clicked node, which GetGroupNodes puts last.
                        var listGroup = GetGroupNodes(n);
                        foreach (var node in listGroup)
                        {
                            var tag = node.Tag as ObjectData;
                            if (tag != null)
                            {
                                SelectObject(tag.Object, bClear);
                                node.Selected = bClear;
                                if (node.Selected)
                                    treeList1.MakeNodeVisible(node);
                            }
                        }
                        break;
                    }
                }

                // Children are queued after the current level, which makes the search
                // breadth-first.
                n = n.FirstNode;
                while (n != null)
                {
                    q.Add(n);
                    n = n.NextNode;
                }
            }
        }

        /// <summary>
        /// Default returns null, which hides the Show item in the context menu. Subclasses return
        /// non-null for nodes they can show, and handle the command in OnShow.
        /// </summary>
        public virtual object CanShow(TreeListNode n)
        {
            return null;
        }

        public virtual void OnShow(TreeListNode n)
        {
        }

        /// <summary>
        /// Rebuilds the menu's dynamic part before it opens. It removes Help and any item whose Tag
        /// is an IPropertyManagerSupport, which are the actions added last time, then adds the
        /// target object's ContextMenuActions tagged with that object. Help is added back last, so
        /// it stays at the bottom. Copy Property ID is shown only when the grid's object has a
        /// non-empty APID.
        /// </summary>
        private void popupMenu1_BeforePopup(object sender, CancelEventArgs e)
        {
            var n = _ContextTarget;
            if (n == null)
            {
                return;
            }
            ObjectData od = _ContextTarget.Tag as ObjectData;
            IPropertyManagerSupport ipms = null;
            if (od != null)
            {
                ipms = od.Object as IPropertyManagerSupport;
            }
            var listRemove = new List<BarItemLink>();
            foreach (BarItemLink bil in popupMenu1.ItemLinks)
            {
                if (bil.Item == menuHelp)
                {
                    listRemove.Add(bil);
                }
                else if (bil.Item != null && bil.Item.Tag != null && bil.Item.Tag is IPropertyManagerSupport)
                {
                    listRemove.Add(bil);
                }
            }
            foreach (var bil in listRemove)
            {
                popupMenu1.RemoveLink(bil);
            }

            if (ipms != null && ipms.ContextMenuActions != null)
            {
                foreach (BarItemLink bil in ipms.ContextMenuActions.ItemLinks)
                {
                    bil.Item.Tag = od.Object;
                    popupMenu1.ItemLinks.Add(bil.Item);
                }
            }
            popupMenu1.ItemLinks.Add(menuHelp);
            bool bPropertyID = !string.IsNullOrEmpty(GetPropertyID());
            menuCopyPropertyID.Visibility = bPropertyID ? BarItemVisibility.Always : BarItemVisibility.Never;
        }

        /// <summary>
        /// Focuses the grid row bound to the given field name, and moves keyboard focus to the grid
        /// when Focus is true.
        /// </summary>
        public void SelectProperty(string Name, bool Focus)
        {
            var row = propertyGridControl1.GetRowByFieldName(Name);
            propertyGridControl1.FocusedRow = row;
            if (Focus)
            {
                propertyGridControl1.Focus();
            }
        }

        /// <summary>
        /// Name-based test used by searches. A property named "channelnames" (any case) is a
        /// channel property holding a comma-delimited list. Any other name containing "channel" is
        /// a single channel property, except ChannelEnable in an Unassigned search. Otherwise the
        /// EditorAttribute type name must contain "channeleditor".
        /// </summary>
        public static bool IsChannelProperty(FindTypeEnum FindType, PropertyInfo pi, out bool bCommaDelimited)
        {
            string name = pi.Name.ToLower();
            if (name == "channelnames")
            {
                bCommaDelimited = true;
                return true;
            }
            if (name.Contains("channel"))
            {
                bool bRet = true;
                if (FindTypeEnum.Unassigned == FindType && name.Equals("ChannelEnable", StringComparison.InvariantCultureIgnoreCase))
                {
                    bRet = false;
                }
                bCommaDelimited = false;
                return bRet;
            }
            EditorAttribute att = pi.GetCustomAttributes(typeof(EditorAttribute), true).SingleOrDefault() as EditorAttribute;
            if (att != null && att.EditorTypeName.ToLower().Contains("channeleditor"))
            {
                bCommaDelimited = false;
                return true;
            }
            bCommaDelimited = false;
            return false;
        }

        /// <summary>
        /// True when RDBGetHandle returns 0 for the name as a channel name.
        /// </summary>
        public static bool ChannelExists(string Name)
        {
            short r = 0;
            int hc = 0;
            short exists = RDB.RDBGetHandle(Name, "Channel Name", ref r, ref hc);
            return 0 == exists;
        }

        /// <summary>
        /// Invalid and Unassigned search channel data. For channel properties, Unassigned matches
        /// blank or whitespace text, and Invalid matches when the channel is missing; for lists
        /// such as "A,B" it matches when any entry is missing. For other properties, Invalid passes
        /// the text with the "%&lt;" and "&gt;%" delimiters to ReplaceChannelValuesEx, whose
        /// callback flags missing names. WholeWord and Text match when FindChanInLine finds any
        /// search string.
        /// </summary>
        public static bool IsMatch(FindTypeEnum FindType, List<string> SearchText, PropertyInfo pi, string Text)
        {
            if (FindTypeEnum.WholeWord != FindType && FindTypeEnum.Text != FindType)
            {
                bool bIsMulti = false;
                if (IsChannelProperty(FindType, pi, out bIsMulti))
                {
                    if (FindTypeEnum.Unassigned == FindType)
                    {
                        return string.IsNullOrEmpty(Text.Trim());
                    }
                    if (bIsMulti)
                    {
                        string[] arrVals = Text.Split(new char[] { ',' });
                        foreach (string v in arrVals)
                        {
                            if (!ChannelExists(v))
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                    else
                    {
                        return !ChannelExists(Text);
                    }
                }
                if (FindTypeEnum.Invalid == FindType)
                {
                    var fi = new FindInvalidData();
                    RDB.ReplaceChannelValuesEx(Text, "%<", ">%", (string Name, ref string Value, object data) => { if (!ChannelExists(Name)) { (data as FindInvalidData).Invalid = true; } }, fi);
                    return fi.Invalid;
                }
                return false;
            }

            foreach (string Match in SearchText)
            {
                var l = FindHelper.FindChanInLine(Text, Match, FindType, 0, -1);
                if (l != null && l.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps tree captions in step with edits. A DisplayName change renames every selected node
        /// whose object is a ConsolePanelBase, using the translated name. A Value change on an
        /// IndicatorState object renames the first selected node to the new value.
        /// </summary>
        private void propertyGridControl1_RowChanged(object sender, RowChangedEventArgs e)
        {
            if (e.ChangeType != RowChangeTypeEnum.Value)
            {
                return;
            }
            if (e.Properties == null)
            {
                return;
            }
            if ("DisplayName" == e.Properties.FieldName)
            {
                foreach (TreeListNode tln in treeList1.Selection)
                {
                    ObjectData od = tln.Tag as ObjectData;
                    if (od != null)
                    {
                        ConsolePanelBase cpb = od.Object as ConsolePanelBase;
                        if (cpb != null)
                        {
                            tln.SetValue("Name", Translate.TranslateString(cpb.DisplayName));
                        }
                    }
                }
            }
            else if ("Value" == e.Properties.FieldName)
            {
                object o = propertyGridControl1.SelectedObject;
                if (o != null && "IndicatorState" == o.GetType().Name && 0 < treeList1.Selection.Count)
                {
                    TreeListNode tln = treeList1.Selection[0];
                    if (tln != null)
                    {
                        tln.SetValue("Name", e.Properties.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the automation ID of the object shown in the grid, or an empty string when there
        /// is no object or it has no automation support.
        /// </summary>
        private string GetPropertyID()
        {
            object o = propertyGridControl1.SelectedObject;
            if (o == null)
            {
                return string.Empty;
            }
            var ias = o as IAutomationSupport;
            if (ias == null)
            {
                return string.Empty;
            }
            return ias.APID;
        }
        /// <summary>
        /// Puts the object's automation ID on the clipboard as text; this is the object's ID, not
        /// the property path shown in the label.
        /// </summary>
        private void menuCopyPropertyID_ItemClick(object sender, ItemClickEventArgs e)
        {
            string sPropID = GetPropertyID();
            Clipboard.SetData(DataFormats.Text, sPropID);
        }
    }
}
