/*
 * Main MDI window: it opens layouts as child forms and, on each timer tick, empties the program's
 * mailslot, reads the shared channel values and updates every open layout. It also answers the
 * IConsoleApp callbacks that layouts and panels make. The list of open layouts is the shared
 * state: OpenLayout adds to it, LayoutClosed removes from it, and the timer, duplicate menu,
 * single-instance check and property tree read it. In design mode a PropertyManager is docked on
 * the right; otherwise a property request opens a modal dialog with its own manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Console.Shared;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using PropertyManager = Console.Shared.PropertyManager;

namespace Console
{
    /// <summary>
    /// The main window: opens the layouts as MDI children, drives their updates on a timer,
    /// hosts the PropertyManager and hands on the messages of the program's mailslot.
    /// </summary>
    public class frmMain : XtraForm, IConsoleApp, IPropertiesRoot
    {
        private readonly List<LayoutForm> _Layouts = new List<LayoutForm>();
        /// <summary>
        /// A Windows Forms timer, so ticks run on the UI thread alongside the layouts' own events.
        /// </summary>
        private readonly Timer _Timer = new Timer();
        private readonly string _LayoutArg;
        /// <summary>
        /// Set only in design mode. Null otherwise, which is why members use ?. and PanelProperties
        /// falls back to a dialog.
        /// </summary>
        private PropertyManager _PropertyManager;

        public frmMain(string LayoutArg)
        {
            _LayoutArg = LayoutArg;
            Text = AppInfo.DesignMode ? AppInfo.Name + " - Layout Editor" : AppInfo.Name;
            IsMdiContainer = true;
            Size = new Size(1100, 760);
            // Read once; while true, CanClosePanel refuses to close panels.
            ReadOnly = INI.ReadBOOL("ReadOnly", false);
            if (AppInfo.DesignMode)
            {
                _PropertyManager = new PropertyManager(this) { Dock = DockStyle.Right, Width = 340, _ap = this };
                Controls.Add(_PropertyManager);
                Controls.Add(new Splitter { Dock = DockStyle.Right });
            }
            // Tick interval in milliseconds; 500 when UpdateInterval is not set.
            _Timer.Interval = int.Parse(INI.Read("UpdateInterval", "500", ""));
            _Timer.Tick += (s, e) => UpdateLayouts();
            // The timer was created without a container, so the form's own disposal does not reach
            // it; this handler disposes it.
            Disposed += (s, e) => _Timer.Dispose();
            Load += frmMain_Load;
        }

        public IReadOnlyList<LayoutForm> Layouts => _Layouts;

        private void frmMain_Load(object sender, EventArgs e)
        {
            // A null or empty argument falls back to StartupLayouts; "a|b" opens "a", then "b".
            foreach (string name in string.IsNullOrEmpty(_LayoutArg) ? StartupLayouts() : _LayoutArg.Split('|')) // several layouts: the panel menu duplicates to the others
                OpenLayout(name);
            // Fills the docked property tree once all startup layouts are open. The timer starts
            // only after that, so the first tick sees every layout.
            _PropertyManager?.ShowProperties(null);
            _Timer.Start();
        }

        /// <summary>With no layout named: the solution's layouts that load on startup and the default layout, else "" (a new empty one).</summary>
        private static string[] StartupLayouts()
        {
            string dir = Path.Combine(INI.SupportDir, "Layouts");
            string def = LayoutForm.ReadWriteDefaultLayout(true, INI.SupportDir);
            // Files are sorted case-insensitively by path and kept when LoadsOnStartup says so or
            // when the path equals the default exactly. For example, "A.layout" marked to load
            // plus "b.layout" as the default gives both, A first.
            string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.layout").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).Where(f => f == def || LoadsOnStartup(f)).ToArray() : new string[0];
            // With no file found, one "" is returned, which OpenLayout turns into the default
            // layout or a new empty one.
            return files.Length > 0 ? files : new[] { "" };
        }

        private static bool LoadsOnStartup(string FilePath)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(FilePath);
                // Only the text "true", in any case, counts; a missing node, other text, or a file
                // that fails to load or parse gives false.
                return string.Equals(doc.SelectSingleNode("Layout/LoadOnStartup")?.InnerText, "true", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Opens the layout named (or the file given), else the default layout, else a new empty one.</summary>
        public LayoutForm OpenLayout(string NameOrFile)
        {
            string path = null;
            // A path to an existing file is used as its full path; any other text is taken as a
            // layout name and mapped by NameToFilePath.
            if (!string.IsNullOrEmpty(NameOrFile))
                path = File.Exists(NameOrFile) ? Path.GetFullPath(NameOrFile) : LayoutForm.NameToFilePath(false, NameOrFile);
            else
                path = LayoutForm.ReadWriteDefaultLayout(true, INI.SupportDir);

            XmlDocument doc = new XmlDocument(); // read first: a file that does not load adds no layout
            // With an empty path or no such file, doc has no root, and the layout below opens
            // empty.
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                doc.Load(path);
            LayoutForm lf = new LayoutForm(this);
            _Layouts.Add(lf);
            if (doc.DocumentElement != null)
            {
                lf.LoadFromXml(doc.SelectSingleNode("Layout"));
                // For example, "...\Layouts\Main.layout" gives "Main"; an empty layout gets no
                // name here.
                lf.FileName = Path.GetFileNameWithoutExtension(path);
                // Loaded panels are registered with AutomatedProperties just like panels added
                // later.
                foreach (ChildForm cf in lf.Panels)
                    OnPanelAdded(cf.Panel);
            }
            lf.MdiParent = this;
            lf.WindowState = FormWindowState.Maximized;
            lf.Show();
            // Cleared after loading and showing, so a freshly opened layout starts unchanged
            // whatever those steps set.
            lf.IsDirty = false;
            return lf;
        }

        /// <summary>One tick of the update timer: the mailslot, the shared channel readers, data then UI of each open layout, the automated properties.</summary>
        public void UpdateLayouts()
        {
            // Receive deletes each file it reads, so every message is handled once, oldest first.
            // Only the text is used; the sender is ignored.
            foreach (var kv in Mailbox.Receive(Mailbox.MAILSLOT_NAME))
                OnMailslotMessage(kv.Value);
            // Either reader may be null. Both read before any layout updates, so every layout sees
            // the same values on this tick.
            RealtimeValue.SharedDoubleReader?.ReadMany();
            RealtimeValue.SharedStringReader?.ReadMany();
            // ToList takes a copy, so a layout removed from _Layouts during its own update does
            // not break the loop.
            foreach (LayoutForm lf in _Layouts.ToList())
            {
                lf.OnUpdateData();
                lf.OnUpdateUI();
            }
            AutomatedProperties.Update();
        }

        /// <summary>Hands a message of the program's mailslot on: show/hide group, automated properties, else to the layouts.</summary>
        public void OnMailslotMessage(string Message)
        {
            // Surrounding whitespace is trimmed before the prefixes are compared
            // case-insensitively.
            string msg = Message.Trim();
            if (msg.StartsWith("$SHOWGROUP;", StringComparison.OrdinalIgnoreCase) || msg.StartsWith("$HIDEGROUP;", StringComparison.OrdinalIgnoreCase))
            {
                foreach (LayoutForm lf in _Layouts)
                    lf.OnShowHideGroup(msg);
            }
            else if (msg.EndsWith(")") && (msg.StartsWith("SetItemProperty(", StringComparison.OrdinalIgnoreCase) || msg.StartsWith("GetItemProperty(", StringComparison.OrdinalIgnoreCase)))
            {
                // 16 is the length of both "SetItemProperty(" and "GetItemProperty(", and 17 also
                // drops the closing ")". For example, "SetItemProperty(P1.Color, Red)" gives
                // "P1.Color" and "Red", and the leading 'S' makes it a set.
                string args = msg.Substring(16, msg.Length - 17);
                int comma = args.IndexOf(',');
                // A message with no comma, or one that starts with a comma, is dropped without
                // notice.
                if (comma > 0)
                    AutomatedProperties.GetSet(args.Substring(0, comma).Trim(), args.Substring(comma + 1).Trim(), msg[0] == 'S' || msg[0] == 's');
            }
            else
            {
                // All other text, including unknown commands, goes to every layout.
                foreach (LayoutForm lf in _Layouts)
                    lf.OnMessage(msg);
            }
        }

        #region IConsoleApp

        public string MessageBoxTitle => AppInfo.Name;

        public bool ReadOnly { get; }

        /// <summary>In design mode the docked PropertyManager's: layout and grid edits are undone in order and mark the layout changed.</summary>
        public UndoManager UndoManager => _PropertyManager?.UndoManager;

        public bool CanAddPanel(string PanelType, bool ShowAlert)
        {
            Type t = null;
            string name = "";
            bool single = false;
            int limit = 0;
            if (!PanelItem.GetPanelTypeInfo(PanelType, ref t, ref name, ref single, ref limit))
                return false;
            // A single-instance type is refused as soon as any open layout already holds one, not
            // only the target layout.
            if (single && _Layouts.Any(lf => lf.GetPanelTypeCount(PanelType) > 0))
            {
                if (ShowAlert)
                    XtraMessageBox.Show(string.Format(Resources.ERR_MULTIPLE_SINGLEINSTANCE_PANEL, name), MessageBoxTitle);
                return false;
            }
            return true;
        }

        public bool CanClosePanel()
        {
            return !ReadOnly;
        }

        /// <summary>Copies the panel (its type, place, name and properties) into the layout chosen.</summary>
        public void DuplicatePanel(Form Layout, Form Panel, Rectangle Bounds, string PanelName)
        {
            LayoutForm lf = Layout as LayoutForm;
            ChildForm cf = Panel as ChildForm;
            if (lf == null || cf == null || cf.Panel == null)
                return;
            XmlDocument doc = new XmlDocument();
            XmlElement node = doc.CreateElement("Panel");
            doc.AppendChild(node);
            Xml.WriteChildElement<string>(node, "Type", cf.Panel.GetType().AssemblyQualifiedName);
            Xml.WriteChildElement<string>(node, "DisplayName", PanelName);
            if (cf.Panel is ConsolePanelBase cpb)
            {
                Xml.WriteChildElement<bool>(node, "ParentVisible", cpb.ParentVisible);
                Xml.WriteChildElement<string>(node, "GroupID", cpb.GroupID);
            }
            if (cf.Panel is IXmlNodeSerialize xs)
            {
                XmlElement props = doc.CreateElement("Properties");
                xs.ReadWrite(false, props);
                node.AppendChild(props);
            }
            ChildForm added = lf.AddPanel(cf.Panel.GetType().AssemblyQualifiedName, node);
            if (added != null)
            {
                added.Bounds = Bounds;
                lf.IsDirty = true;
            }
        }

        public void FillDuplicateMenu(BarSubItem Menu, ItemClickEventHandler Handler, Form Layout)
        {
            Menu.ItemLinks.Clear();
            // Each layout except the source becomes an item, with the layout in Tag so the handler
            // knows the target.
            foreach (LayoutForm lf in _Layouts.Where(l => l != Layout))
            {
                BarButtonItem item = new BarButtonItem { Caption = lf.Text, Tag = lf };
                item.ItemClick += Handler;
                Menu.AddItem(item);
            }
            // Disabled with a single layout open, since there is no other target.
            Menu.Enabled = _Layouts.Count > 1;
        }

        public bool HandleHotKey(ref Message msg, Keys keyData)
        {
            return false;
        }

        public bool IsLayoutFloating(Form Layout)
        {
            // A layout counts as floating once it is detached from this MDI parent.
            return Layout.MdiParent == null;
        }

        public bool IsPanelToHide(string PanelType)
        {
            return IsListed("HiddenPanels", PanelType);
        }

        public bool IsPropertyToHide(string TypeName, string PropertyName, object[] Objects)
        {
            // Matches either the bare property name or "Type.Property". With HideProperties
            // "Color, Button.Text", Color is hidden on every type and Text only on Button.
            return IsListed("HideProperties", PropertyName) || IsListed("HideProperties", TypeName + "." + PropertyName);
        }

        private static bool IsListed(string Key, string Name)
        {
            // The setting is a comma list; entries are trimmed and compared case-insensitively.
            return INI.Read(Key, "", "").Split(',').Any(s => s.Trim().Equals(Name, StringComparison.OrdinalIgnoreCase));
        }

        public void LayoutClosed(Form Layout, bool Saved)
        {
            // The cast gives null for any other form, so Remove then finds nothing, but the tree
            // still refreshes.
            _Layouts.Remove(Layout as LayoutForm);
            RefreshProperties();
        }

        public void OnPanelAdded(object Panel)
        {
            // A panel that does not implement IAutomationSupport is passed as null.
            AutomatedProperties.Add(Panel as IAutomationSupport);
            RefreshProperties();
        }

        public void OnPanelRemoved(object Panel)
        {
            AutomatedProperties.Remove(Panel as IAutomationSupport);
            RefreshProperties();
        }

        public void PanelActivated(object Panel, object SubObject)
        {
            _PropertyManager?.OnObjectActivated(Panel, new PropertyManager.OnObjectActivatedArgs(SubObject));
        }

        /// <summary>Shows the properties of a layout or panel: in the docked manager in design mode, else in a dialog.</summary>
        public void PanelProperties(object Panel, string PropertyName)
        {
            // In design mode the docked manager is used and no dialog opens.
            if (_PropertyManager != null)
            {
                PanelActivated(Panel, null);
                if (!string.IsNullOrEmpty(PropertyName))
                    _PropertyManager.SelectProperty(PropertyName, true);
                return;
            }
            // Otherwise a modal dialog hosts its own manager, titled by the panel's parent text,
            // and is disposed when it closes.
            using (Form dlg = new Form { Text = AppInfo.Name, Size = new Size(460, 560), StartPosition = FormStartPosition.CenterParent })
            {
                PropertyManager pm = new PropertyManager(this) { Dock = DockStyle.Fill, _ap = this };
                dlg.Controls.Add(pm);
                pm.ShowProperties(Panel, (Panel as Control)?.Parent?.Text);
                if (!string.IsNullOrEmpty(PropertyName))
                    pm.SelectProperty(PropertyName, true);
                dlg.ShowDialog(this);
            }
        }

        public void SubObjectsSelected(IEnumerable<object> Objects)
        {
            _PropertyManager?.SelectSubItems(Objects);
        }

        public DialogResult Toolbar_ExportBeforeImport()
        {
            return DialogResult.OK;
        }

        public void UpdatePanelBackground(Form Panel)
        {
        }

        public void _MsgNotify(string Message, MsgLog.eMsgType Type)
        {
            // Every message is logged in release mode; errors are also shown in a message box.
            new MsgLog().Write(Message, MsgLog.eMode.MSGLOGGER_MODE_RELEASE, Type);
            if (Type == MsgLog.eMsgType.MSGLOG_TYPE_ERROR)
                XtraMessageBox.Show(Message, MessageBoxTitle);
        }

        #endregion

        /// <summary>The property tree: each open layout with its panels and connectors.</summary>
        public void ShowAllProperties(PropertyManager Manager)
        {
            // Each layout becomes a root node, with its panels and connector items beneath it;
            // window-handle connectors are left out.
            foreach (LayoutForm lf in _Layouts)
            {
                var node = Manager.AddObject(lf, null, lf.Text);
                foreach (ChildForm cf in lf.Panels)
                    Manager.AddObject(cf.Panel, node);
                foreach (ConnectorDraw.CDItem item in lf.Connectors.Items)
                    if (!(item is ConnectorDraw.CDWindowHandles))
                        Manager.AddObject(item, node);
            }
        }

        private void RefreshProperties()
        {
            // Skipped without the docked manager or before this window has a handle.
            if (_PropertyManager != null && IsHandleCreated)
                _PropertyManager.ShowProperties(null);
        }
    }
}
