/*
 * Shows a dialog where the user picks a panel type, a panel template file or a toolbar file from a
 * tree. Panel types come from classes marked with ConsolePanelAttribute, found by reflection in
 * fixed and plug-in assemblies, and files come from folder scans. Initialize must run once from a
 * constructor, because it creates the controls, fills the tree and hooks the events. Folder nodes
 * are shared through the _DirNodes cache, and template files go under their own branch. The OK
 * button stores the chosen type and filter index, which the caller then reads through
 * SelectedType, GetSelectedIndex and the other getters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Nodes;
using Console.Shared;

namespace Console
{
    public class PanelSelect : DevExpress.XtraEditors.XtraForm
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer container only on an explicit Dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Text, positions and images come from the resources for this type. colName is bound to
        /// the "Name" field, which is why every node is labelled with SetValue("Name", ...). btnOK
        /// has no DialogResult of its own, so btnOK_Click decides whether the form closes.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanelSelect));
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.btnOK = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.treeList1 = new DevExpress.XtraTreeList.TreeList();
            this.colName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeList1)).BeginInit();
            this.SuspendLayout();
            // labelControl1
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Name = "labelControl1";
            // btnOK
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // btnCancel
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // pictureBox1
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // treeList1
            resources.ApplyResources(this.treeList1, "treeList1");
            this.treeList1.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.colName});
            this.treeList1.Name = "treeList1";
            this.treeList1.OptionsBehavior.Editable = false;
            this.treeList1.OptionsBehavior.ReadOnly = true;
            this.treeList1.OptionsView.ShowColumns = false;
            this.treeList1.OptionsView.ShowIndicator = false;
            // colName
            resources.ApplyResources(this.colName, "colName");
            this.colName.FieldName = "Name";
            this.colName.Name = "colName";
            // PanelSelect
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.treeList1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.labelControl1);
            this.Name = "PanelSelect";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.treeList1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.SimpleButton btnOK;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private DevExpress.XtraTreeList.TreeList treeList1;
        private DevExpress.XtraTreeList.Columns.TreeListColumn colName;
        /// <summary>
        /// Maps a backslash-joined folder path to its tree node, ignoring case, so "Charts\Misc"
        /// and "charts\misc" share one node.
        /// </summary>
        Dictionary<string, DevExpress.XtraTreeList.Nodes.TreeListNode> _DirNodes = new Dictionary<string, DevExpress.XtraTreeList.Nodes.TreeListNode>(1, StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Used to hide panels and to run the toolbar export before import.
        /// </summary>
        IConsoleApp _ap = null;
        /// <summary>
        /// Stays -1 until OK accepts a selection, then copied from that item's SelectedIndex.
        /// </summary>
        int _SelectedIndex = -1;
        /// <summary>
        /// Null means every panel type is allowed. Otherwise it maps a base type name to its
        /// position in the caller's filter list.
        /// </summary>
        Dictionary<string, int> _TypeFilter = null;
        /// <summary>
        /// Keeps the designer's title and caption.
        /// </summary>
        public PanelSelect(IConsoleApp ap, List<string> TypeFilter = null)
        {
            _ap = ap;
            Initialize(ap, null, null, false, TypeFilter);
        }

        /// <summary>
        /// ToolbarFiles lists *.toolbar files instead of templates, but files are loaded only when
        /// TypeFilter is null.
        /// </summary>
        public PanelSelect(IConsoleApp ap, string Title, string Caption, bool ToolbarFiles = false, List<string> TypeFilter = null)
        {
            Initialize(ap, Title, Caption, ToolbarFiles, TypeFilter);
        }
        /// <summary>
        /// Reaches the form before the tree because Initialize sets KeyPreview. Ctrl+C copies the
        /// short name of the selected panel, and does nothing for folder nodes.
        /// </summary>
        private void PanelSelect_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == (Keys.Control | Keys.C))
            {
                PanelItem pi = GetSelection();
                if (pi != null && !string.IsNullOrEmpty(pi.ShortName))
                {
                    Clipboard.SetText(pi.ShortName);
                }
            }
        }
        public int GetSelectedIndex()
        {
            return _SelectedIndex;
        }
        /// <summary>
        /// Drops the assembly part of a qualified name, e.g. "Ns.Panels.Foo,
        /// AutomationPanel.Panels" gives "Ns.Panels.Foo".
        /// </summary>
        string GetBaseType(string Type)
        {
            int i = Type.IndexOf(",");
            if (i >= 0) Type = Type.Substring(0, i);
            return Type.Trim();
        }
        /// <summary>
        /// The index is counted over the original list, and the first of any duplicates wins. For
        /// example, ["A, x", "B", "a"] gives A=0 and B=1, and the third entry is dropped.
        /// </summary>
        void SetTypeFilter(List<string> Types)
        {
            if (Types == null || Types.Count == 0) 
                return;
            _TypeFilter = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            int ix = 0;
            foreach (string Type in Types)
            {
                string bType = GetBaseType(Type);
                if (!_TypeFilter.ContainsKey(bType)) {
                    _TypeFilter.Add(bType, ix);
                }
                ix++;
            }
        }
        /// <summary>
        /// As a side effect, this writes the matched filter position into pi.SelectedIndex, which
        /// btnOK_Click later copies.
        /// </summary>
        bool AllowPanelType(PanelItem pi)
        {
            if (_TypeFilter == null) return true;
            string bType = GetBaseType(pi.Type);
            int ix = -1;
            bool ret = _TypeFilter.TryGetValue(bType, out ix);
            if (ret) {
                pi.SelectedIndex = ix;
            }
            return ret;
        }
        /// <summary>
        /// InitializeComponent has to come first, because the rest uses the controls. The filter
        /// also has to be set before the panel loop. A non-null but empty TypeFilter skips loading
        /// files and still leaves _TypeFilter null, so all assembly panels are shown.
        /// </summary>
        public void Initialize(IConsoleApp ap, string Title, string Caption, bool ToolbarFiles=false, List<string> TypeFilter = null)
        {
            _ap = ap;
            InitializeComponent();
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(this.PanelSelect_KeyDown);

            SetTypeFilter(TypeFilter);
            if (!string.IsNullOrEmpty(Title))
            {
                this.Text = Title;
            }
            if (!string.IsNullOrEmpty(Caption))
            {
                this.labelControl1.Text = Caption;
            }
            // These solution flags gate the BTS panels in the loop below.
            bool IsWinBC = INI.IsSolutionWinBC();
            bool IsWinMD = INI.IsSolutionPackOrModule();
            TreeListNode rootForTilePanel = null;
            List<PanelItem> lst = GetPanels();
            List<PanelItem> lstLocalTemplates = new List<PanelItem>();
            List<PanelItem> lstSystemTemplates = new List<PanelItem>();
            if (TypeFilter == null)
            {
                if (ToolbarFiles == true)
                {
                    LoadFiles("$SUPPORTDIR", "*.toolbar", ref lst);
                }
                else
                {
                    LoadFiles(PanelHelper.GetPanelsPath(), "*.panel", ref lstSystemTemplates);
                    LoadFiles(@"$SUPPORTDIR\Panels", "*.panel", ref lstLocalTemplates);
                }
            }
            // Panels sort by display name. Templates sort by Type, which BuildTemplateTreeItems
            // reads as a file path.
            lst.Sort(delegate (PanelItem x, PanelItem y)
            {
                return x.DisplayName.CompareTo(y.DisplayName);
            });
            lstSystemTemplates.Sort(delegate (PanelItem x, PanelItem y)
            {
                return x.Type.CompareTo(y.Type);
            });
            lstLocalTemplates.Sort(delegate (PanelItem x, PanelItem y)
            {
                return x.Type.CompareTo(y.Type);
            });
            // GetDirNode("") returns null, so the templates node is top level. It is added before
            // any panel folders, so it comes first in the tree.
            if (lstLocalTemplates.Count > 0 || lstSystemTemplates.Count > 0)
            {
                TreeListNode root = GetDirNode("");
                TreeListNode tlnTemplates = treeList1.AppendNode(null, root);
                tlnTemplates.SetValue("Name", Resources.SELECTPANEL_TEMPLATES);
                if (lstSystemTemplates.Count > 0)
                {
                    BuildTemplateTreeItems(tlnTemplates, Resources.SELECTPANEL_SYSTEM, ref lstSystemTemplates);
                }
                if (lstLocalTemplates.Count > 0)
                {
                    BuildTemplateTreeItems(tlnTemplates, Resources.SELECTPANEL_LOCAL, ref lstLocalTemplates);
                }
            }
            // BTS types are dropped unless this is a WinBC solution, matching without regard to
            // case. DeviceMonitorPanel and TestMonitorForm are always dropped. CellVoltagePanel
            // appears only in pack or module solutions. These last three checks are
            // case-sensitive.
            foreach (PanelItem panel in lst)
            {
                if (false == IsWinBC && panel.Type.IndexOf(".BTS", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                if (panel.Type.IndexOf("Panels.DeviceMonitorPanel") != -1) continue;
                if (panel.Type.IndexOf("Panels.BTS.CellVoltagePanel") != -1 && IsWinMD == false) continue;
                if (panel.Type.IndexOf("Panels.Engine.TestMonitorForm") != -1) continue;
                if (null != ap)
                {
                    if (ap.IsPanelToHide(panel.ShortName)) continue;
                }
                if (!AllowPanelType(panel))
                    continue;
                // An empty DisplayPath gives a null parent, so the panel becomes a top-level node.
                TreeListNode dir = GetDirNode(panel.DisplayPath);
                TreeListNode node = treeList1.AppendNode(null, dir);
                node.Tag = panel;
                node.SetValue("Name", panel.DisplayName);
                // If several items match, the last one becomes the initially focused node.
                if (panel.ShortName == "TilePanel")
                {
                    rootForTilePanel = node;
                }
            }
            // Focus changes refresh the preview. Double-click acts as OK.
            this.treeList1.DoubleClick += new EventHandler(this.treeList1_DoubleClick);
            this.treeList1.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.treeList1_FocusedNodeChanged);
            this.treeList1.Appearance.FocusedCell.Options.UseBackColor = true;
            this.treeList1.Appearance.FocusedCell.BackColor = Color.FromArgb(205, 221, 247);
            this.treeList1.Appearance.FocusedCell.Options.UseForeColor = true;
            this.treeList1.Appearance.FocusedCell.ForeColor = Color.Black;
            this.treeList1.OptionsFind.AllowIncrementalSearch = true;
            if (rootForTilePanel != null)
            {
                treeList1.FocusedNode = rootForTilePanel;
            }
            // Called explicitly so the preview matches the starting focus, whether or not a focus
            // change fired.
            UpdatePreview();
            treeList1.Focus();
        }
        #region Creating Tree Items for Templates

        /// <summary>
        /// Only templates whose path contains "\panels\" (any case) are added, and the part after
        /// its first occurrence (8 characters) is used. For example,
        /// "C:\S\Panels\Motor\Speed.panel" gives "Motor\Speed.panel".
        /// </summary>
        private void BuildTemplateTreeItems(TreeListNode parent, string strNodeName, ref List<PanelItem> lstTemplates)
        {
            TreeListNode newRootNode;
            newRootNode = treeList1.AppendNode(null, parent);
            newRootNode.SetValue("Name", strNodeName);
            foreach (PanelItem pi in lstTemplates)
            {
                string strType = pi.Type.Replace('/', '\\');
                int nPanelsDirPos = strType.ToLower().IndexOf(@"\panels\");
                if (nPanelsDirPos != -1)
                {                    
                    AddSubFolderItem(newRootNode, strType.Substring(nPanelsDirPos + 8), pi);
                }
            }
        }
        /// <summary>
        /// Recursively walks one path segment per call. A final segment becomes a leaf inserted
        /// after the existing leaves and before the first folder node, so files list above
        /// subfolders. For "Motor\Speed.panel", the code finds or creates the "Motor" folder, then
        /// inserts "Speed.panel" into it.
        /// </summary>
        private void AddSubFolderItem(TreeListNode parent, string strItemPath, PanelItem pi)
        {
            int nPathSep = strItemPath.IndexOf(@"\");
            if (nPathSep == -1)
            {
                TreeListNode nodeFirst = parent.FirstNode;
                int nIndexIns = 0;
                // A folder always has at least one child, because it is created only to receive
                // one, so HasChildren marks where the folders begin.
                while (nodeFirst != null)
                {
                    if (nodeFirst.HasChildren == true)
                        break;
                    ++nIndexIns;
                    nodeFirst = nodeFirst.NextNode;
                }
                TreeListNode nodeCh = treeList1.AppendNode(null, parent);
                nodeCh.Tag = pi;
                treeList1.SetNodeIndex(nodeCh, nIndexIns);
                nodeCh.SetValue("Name", pi.DisplayName);
                return;
            }
            string strPath = strItemPath.Substring(0, nPathSep);
            TreeListNode nodeCurrent = parent.FirstNode;
            bool bInserted = false;
            while (nodeCurrent != null)
            {
                // Folder names are matched exactly, with case. A new folder is appended after its
                // siblings.
                if (nodeCurrent.GetValue("Name").ToString() == strPath)
                {
                    AddSubFolderItem(nodeCurrent, strItemPath.Substring(nPathSep + 1), pi);
                    bInserted = true;
                    break;
                }
                nodeCurrent = nodeCurrent.NextNode;
            }
            if (bInserted == false)
            {
                TreeListNode newRootNode = treeList1.AppendNode(null, parent);
                newRootNode.SetValue("Name", strPath);
                AddSubFolderItem(newRootNode, strItemPath.Substring(nPathSep + 1), pi);
            }
        }

        #endregion

        private void treeList1_FocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e)
        {
            UpdatePreview();
        }
        /// <summary>
        /// Strips leading backslashes and surrounding spaces, and returns null (top level) for an
        /// empty path. Otherwise it creates or reuses a node for each prefix: "A\B" makes "A" and
        /// then "A\B" under it, and both are cached.
        /// </summary>
        private DevExpress.XtraTreeList.Nodes.TreeListNode GetDirNode(string Dir)
        {
            //Trim Slashes
            if (!string.IsNullOrEmpty(Dir))
            {
                while ((Dir.Length > 0) && (Dir[0] == '\\')) Dir = Dir.Substring(1);
                Dir = Dir.Trim();
            }
            if (string.IsNullOrEmpty(Dir))
            {
                return null;
            }
            if (_DirNodes.Keys.Contains(Dir))
            {
                return _DirNodes[Dir];
            }
            TreeListNode parent = null;
            TreeListNode node;
            string path = "";
            string[] parts = Dir.Split(new char[] { '\\' });
            for (int i = 0; i < parts.Length; i++)
            {
                if (!string.IsNullOrEmpty(path))
                {
                    path += "\\";
                }
                path += parts[i];
                if (!_DirNodes.Keys.Contains(path))
                {
                    node = treeList1.AppendNode(null, parent);
                    node.SetValue("Name", parts[i]);
                    _DirNodes.Add(path, node);
                }
                else
                {
                    node = _DirNodes[path];
                }
                parent = node;
            }
            return parent;
        }
        /// <summary>
        /// Returns null when zero or several nodes are selected, or when the node is a folder with
        /// no PanelItem tag.
        /// </summary>
        private PanelItem GetSelection()
        {
            if (treeList1.Selection.Count != 1) return null;
            return treeList1.Selection[0].Tag as PanelItem;
        }
        /// <summary>
        /// The picture is cleared when there is no selection, no image path, or the file is
        /// missing.
        /// </summary>
        private void UpdatePreview()
        {
            PanelItem pi = GetSelection();
            string loc = pi == null ? "" : pi.ImageLocation;
            if (!string.IsNullOrEmpty(loc) && File.Exists(loc))
            {
                this.pictureBox1.ImageLocation = loc;
            }
            else
            {
                this.pictureBox1.ImageLocation = "";
            }
        }
        /// <summary>
        /// On a folder node, btnOK_Click finds no item and does nothing.
        /// </summary>
        private void treeList1_DoubleClick(object sender, EventArgs e)
        {
            this.btnOK.PerformClick();
        }
        /// <summary>
        /// Set only by btnOK_Click. IsSelectedToolbar treats it as a file path.
        /// </summary>
        public string SelectedType { get; set; }
        #region Load Files
        /// <summary>
        /// HiddenPanels is a comma-separated list of names, each trimmed. Failures in the two fixed
        /// assemblies beside this one are not caught here. Each Panel*.dll in the panels folder is
        /// loaded on its own, so one bad file skips only its own panels.
        /// </summary>
        public static List<PanelItem> GetPanels()
        {
            string hids = INI.Read("HiddenPanels", "", "").Trim();
            HashSet<string> setHidden = null;
            if (!string.IsNullOrEmpty(hids))
            {
                setHidden = new HashSet<string>();
                string[] names = hids.Split(new char[] { ',' });
                foreach (string s in names)
                {
                    setHidden.Add(s.Trim());
                }
            }
            List<PanelItem> ret = new List<PanelItem>();
            string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            LoadAssemblyPanels(Path.Combine(dllPath, "AutomationPanel.Panels.dll"), setHidden, ref ret);
            LoadAssemblyPanels(Path.Combine(dllPath, "AutomationPanel.Panels.Chart.dll"), setHidden, ref ret);
            string panelsDir = PanelHelper.GetPanelsPath();
            if (Directory.Exists(panelsDir))
            {
                IEnumerable<string> dllFiles = Directory.EnumerateFiles(panelsDir, "Panel*.dll");
                foreach (string dllFile in dllFiles)
                {
                    try
                    {
                        // EnumerateFiles already returns full paths, and Path.Combine returns the
                        // second argument when it is rooted, so dllFile is used unchanged.
                        LoadAssemblyPanels(Path.Combine(panelsDir, dllFile), setHidden, ref ret);
                    }
                    catch (Exception) // not a loadable panel assembly: its panels are not listed
                    {
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Takes only exported types that carry ConsolePanelAttribute. A type is skipped when
        /// HiddenPanels names either its full name or its simple name. SingleInstance defaults to
        /// false unless SingleInstanceAttribute says otherwise.
        /// </summary>
        public static void LoadAssemblyPanels(string FilePath, HashSet<string> setHidden, ref List<PanelItem> ret)
        {
            Assembly ass = System.Reflection.Assembly.LoadFile(FilePath);
            Type[] types = ass.GetExportedTypes();
            foreach (Type t in types)
            {
                if (null == System.Attribute.GetCustomAttribute(t, typeof(ConsolePanelAttribute)))
                    continue;
                if ((null != setHidden) && (setHidden.Contains(t.FullName) || setHidden.Contains(t.UnderlyingSystemType.Name)))
                    continue;
                PanelItem pi = new PanelItem(t);
                pi.SingleInstance = false;
                ret.Add(pi);
                SingleInstanceAttribute att = System.Attribute.GetCustomAttribute(t, typeof(SingleInstanceAttribute)) as SingleInstanceAttribute;
                if (att != null)
                {
                    pi.SingleInstance = att.SingleInstance;
                }
                ImageAttribute imgatt = System.Attribute.GetCustomAttribute(t, typeof(ImageAttribute)) as ImageAttribute;
                if (imgatt != null)
                {
                    pi.Image = imgatt.Image;
                }
            }
        }
        /// <summary>
        /// The path is passed through INI.Read and made absolute, then searched recursively. The
        /// folder below the root becomes DisplayPath. For root "C:\S" and file "C:\S\A\b.toolbar",
        /// the path becomes "\A", whose leading backslash GetDirNode strips.
        /// </summary>
        public static void LoadFiles(string Path, string Wildcard, ref List<PanelItem> ret)
        {
            Path = INI.Read(null, Path, "");
            Path = System.IO.Path.GetFullPath(Path);
            if (!Directory.Exists(Path)) return;
            IEnumerable<string> Files = Directory.EnumerateFiles(Path, Wildcard, SearchOption.AllDirectories);
            foreach (string file in Files)
            {
                PanelItem pi = new PanelItem(file);
                string subDir = System.IO.Path.GetDirectoryName(file.Substring(Path.Length)).Trim();
                if (!string.IsNullOrEmpty(subDir))
                {
                    pi.DisplayPath = subDir;
                }
                ret.Add(pi);
            }
        }
        #endregion
        /// <summary>
        /// For a toolbar file, the app's export-before-import step decides the result, and the form
        /// is closed only for OK. On a modal form, assigning any result other than None also ends
        /// ShowDialog.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            PanelItem pi = GetSelection();
            if (pi == null)
            {
                return;
            }
            SelectedType = pi.Type;
            _SelectedIndex = pi.SelectedIndex;
            if (IsSelectedToolbar())
            {
                DialogResult = _ap.Toolbar_ExportBeforeImport();
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
            if (DialogResult.OK == DialogResult)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Reads the live selection rather than SelectedType, and returns "" when nothing is
        /// selected.
        /// </summary>
        public string GetSelectedPanel()
        {
            PanelItem pi = GetSelection();
            if (pi == null)
            {
                return "";
            }
            return pi.ToString();
        }
        /// <summary>
        /// False when nothing is selected.
        /// </summary>
        public bool IsSelectedPanelSingleInstance()
        {
            PanelItem pi = GetSelection();
            if (pi == null)
            {
                return false;
            }
            return pi.SingleInstance;
        }
        /// <summary>
        /// True only when SelectedType names an existing file with a .toolbar extension (any case).
        /// A null value or any exception gives false.
        /// </summary>
        public bool IsSelectedToolbar()
        {
            bool ret = false;
            try
            {
                if (File.Exists(SelectedType))
                {
                    ret = Path.GetExtension(SelectedType).Equals(".toolbar", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }
    }
}
