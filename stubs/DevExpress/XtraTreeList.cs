// Stand-in for the DevExpress WinForms toolkit (DevExpress.XtraTreeList, .Columns, .Nodes): a tree list over a
// TreeView whose nodes carry one value per column. Written from the project's calls, not the vendor's code.

namespace DevExpress.XtraTreeList
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraTreeList.Columns;
    using DevExpress.XtraTreeList.Nodes;

    public delegate void AfterDragNodeEventHandler(object sender, NodeEventArgs e);
    public delegate void BeforeDragNodeEventHandler(object sender, BeforeDragNodeEventArgs e);
    public delegate void BeforeExpandEventHandler(object sender, BeforeExpandEventArgs e);
    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

    public enum DragNodesMode { None, Single }

    public enum DropNodesMode { Standard }

    public class NodeEventArgs : EventArgs
    {
        internal NodeEventArgs(TreeListNode node) => Node = node;

        public TreeListNode Node { get; }
    }

    public class BeforeDragNodeEventArgs : EventArgs
    {
        internal BeforeDragNodeEventArgs(TreeListNode node) => Node = node;

        public bool CanDrag { get; set; } = true;
        public TreeListNode Node { get; }
    }

    /// <summary>
    /// Node is internal and there is no CanExpand, so a BeforeExpand handler can neither read the
    /// node nor cancel the expansion, unlike DevExpress, where both are public.
    /// </summary>
    public class BeforeExpandEventArgs : EventArgs
    {
        internal BeforeExpandEventArgs(TreeListNode node) => Node = node;

        internal TreeListNode Node { get; }
    }

    /// <summary>
    /// Carries no Node or OldNode, unlike the DevExpress arguments, so a handler has to read
    /// FocusedNode from the tree list itself.
    /// </summary>
    public class FocusedNodeChangedEventArgs : EventArgs
    {
        internal FocusedNodeChangedEventArgs() { }
    }

    /// <summary>
    /// Only the node under the point is reported; the DevExpress hit info also gives the column and
    /// the kind of element hit.
    /// </summary>
    public class TreeListHitInfo
    {
        internal TreeListHitInfo(TreeListNode node) => Node = node;

        public TreeListNode Node { get; }
    }

    /// <summary>
    /// FocusedCell is stored but never applied; selected nodes are drawn with system highlight
    /// colours instead.
    /// </summary>
    public class TreeListAppearanceCollection
    {
        public AppearanceObject FocusedCell { get; } = new AppearanceObject();
    }

    /// <summary>
    /// Editable and ReadOnly are only stored: nodes here are never edited in place, whereas
    /// DevExpress opens cell editors while Editable is true.
    /// </summary>
    public class TreeListOptionsBehavior
    {
        public bool Editable { get; set; } = true;
        public bool ReadOnly { get; set; }
    }

    public class TreeListOptionsDragAndDrop
    {
        public DragNodesMode DragNodesMode { get; set; }
        public DropNodesMode DropNodesMode { get; set; }
    }

    public class TreeListOptionsFind
    {
        public bool AllowIncrementalSearch { get; set; }
    }

    /// <summary>
    /// The stub shows no column menu, so ShowExpandCollapseItems has no effect.
    /// </summary>
    public class TreeListOptionsMenu
    {
        public bool ShowExpandCollapseItems { get; set; } = true;
    }

    public class TreeListOptionsSelection
    {
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public bool KeepSelectedOnClick { get; set; } = true;
        public bool MultiSelect { get; set; }
    }

    /// <summary>
    /// No column headers or row indicator are drawn whatever ShowColumns and ShowIndicator say,
    /// though DevExpress shows both by default.
    /// </summary>
    public class TreeListOptionsView
    {
        public bool ShowColumns { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
    }

    /// <summary>The selected nodes (drawn highlighted); changing them raises the tree list's SelectionChanged.</summary>
    public class TreeListMultiSelection : IEnumerable
    {
        private readonly TreeList treeList;
        private readonly List<TreeListNode> nodes = new List<TreeListNode>();

        internal TreeListMultiSelection(TreeList treeList) => this.treeList = treeList;

        public int Count => nodes.Count;
        public TreeListNode this[int index] => nodes[index];

        public void Clear() => Set(new TreeListNode[0]);

        public void Set(IEnumerable<TreeListNode> newNodes)
        {
            if (Replace(newNodes))
            {
                treeList.OnSelectionChanged();
            }
        }

        public IEnumerator GetEnumerator() => nodes.ToArray().GetEnumerator();
        internal bool Contains(TreeListNode node) => nodes.Contains(node);

        internal bool Replace(IEnumerable<TreeListNode> newNodes)
        {
            List<TreeListNode> list = newNodes.Where(n => n != null).Distinct().ToList();
            if (list.SequenceEqual(nodes))
            {
                return false;
            }
            foreach (TreeListNode node in nodes.Except(list))
            {
                node.Highlight(false);
            }
            nodes.Clear();
            nodes.AddRange(list);
            foreach (TreeListNode node in nodes)
            {
                node.Highlight(true);
            }
            return true;
        }

        internal bool Add(TreeListNode node) => node != null && Replace(nodes.Concat(new[] { node }));

        internal bool Remove(TreeListNode node) => Replace(nodes.Where(n => n != node));
    }

    /// <summary>
    /// A tree list over a TreeView. Each node holds one value per column (by the column's FieldName, or by index);
    /// the TreeView shows the first column's value. A click focuses and selects a node (Ctrl+click toggles it when
    /// MultiSelect is on); nodes can be dragged onto another node (they become its last child) when DragNodesMode
    /// is not None. SelectImageList is an ImageCollection whose images ImageIndex and SelectImageIndex name.
    /// </summary>
    public class TreeList : Control, ISupportInitialize
    {
        private TreeListNode focusedNode;
        private object selectImageList;
        private Images listedImages;
        private bool syncing;

        public TreeList()
        {
            Nodes = new TreeListNodes(this, null);
            Selection = new TreeListMultiSelection(this);
            Tree.Dock = DockStyle.Fill;
            Tree.HideSelection = false;
            Tree.AfterSelect += Tree_AfterSelect;
            Tree.NodeMouseClick += Tree_NodeMouseClick;
            Tree.BeforeExpand += (s, e) => BeforeExpand?.Invoke(this, new BeforeExpandEventArgs(NodeOf(e.Node)));
            Tree.ItemDrag += Tree_ItemDrag;
            Tree.DragOver += Tree_DragOver;
            Tree.DragDrop += Tree_DragDrop;
            Tree.MouseDown += (s, e) => OnMouseDown(ControlTree.Translate(this, Tree, e));
            Tree.MouseUp += (s, e) => OnMouseUp(ControlTree.Translate(this, Tree, e));
            Tree.Click += (s, e) => OnClick(e);
            Tree.DoubleClick += (s, e) => OnDoubleClick(e);
            Tree.KeyDown += (s, e) => OnKeyDown(e);
            Tree.KeyUp += (s, e) => OnKeyUp(e);
            Tree.KeyPress += (s, e) => OnKeyPress(e);
            Controls.Add(Tree);
        }

        internal TreeView Tree { get; } = new TreeView();

        /// <summary>Always null: nodes are not edited in place.</summary>
        public BaseEdit ActiveEditor => null;
        public TreeListAppearanceCollection Appearance { get; } = new TreeListAppearanceCollection();
        public TreeListColumnCollection Columns { get; } = new TreeListColumnCollection();

        /// <summary>The node with the focus; setting it also makes it the only selected node.</summary>
        public TreeListNode FocusedNode
        {
            get => focusedNode;
            set
            {
                syncing = true;
                try
                {
                    Tree.SelectedNode = value?.TreeNode;
                }
                finally
                {
                    syncing = false;
                }
                FocusNode(value, true);
            }
        }

        public TreeListNodes Nodes { get; }
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public TreeListOptionsDragAndDrop OptionsDragAndDrop { get; } = new TreeListOptionsDragAndDrop();
        public TreeListOptionsFind OptionsFind { get; } = new TreeListOptionsFind();
        public TreeListOptionsMenu OptionsMenu { get; } = new TreeListOptionsMenu();
        public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();
        public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();

        public object SelectImageList
        {
            get => selectImageList;
            set
            {
                selectImageList = value;
                SetImages((value as ImageCollection)?.Images);
            }
        }

        public TreeListMultiSelection Selection { get; }

        public event AfterDragNodeEventHandler AfterDragNode;
        public event BeforeDragNodeEventHandler BeforeDragNode;
        public event BeforeExpandEventHandler BeforeExpand;
        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public event EventHandler SelectionChanged;

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>Adds a node; nodeData is an object[] of column values, a single first-column value, or null.</summary>
        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode)
        {
            var node = new TreeListNode(this);
            var values = nodeData as object[];
            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    node.SetValue(i, values[i]);
                }
            }
            else if (nodeData != null)
            {
                node.SetValue(0, nodeData);
            }
            Restructure(() => Children(parentNode).Add(node.TreeNode));
            if (focusedNode == null)
            {
                // the first node of a tree list without a focused node gets the focus (and the selection)
                FocusedNode = node;
            }
            return node;
        }

        public TreeListHitInfo CalcHitInfo(Point point)
        {
            Point p = Tree.PointToClient(PointToScreen(point));
            return new TreeListHitInfo(NodeOf(Tree.GetNodeAt(p)));
        }

        public void ClearNodes()
        {
            Restructure(() => Tree.Nodes.Clear());
            Forget(n => true);
        }

        public void ClearSelection() => Selection.Clear();
        public void CollapseAll() => Tree.CollapseAll();

        public void DeleteNode(TreeListNode node)
        {
            if (node == null || node.TreeList != this)
            {
                return;
            }
            Restructure(() => node.TreeNode.Remove());
            Forget(n => n == node || n.IsDescendantOf(node));
        }

        public void ExpandAll() => Tree.ExpandAll();
        public TreeListNode FindNode(Predicate<TreeListNode> match)
            => ControlTree.Flatten<TreeListNode>(Nodes, n => n.Nodes).FirstOrDefault(n => match(n));
        public void MakeNodeVisible(TreeListNode node) => node?.TreeNode.EnsureVisible();

        /// <summary>Makes the node the last child of destinationNode (of the root when null).</summary>
        public bool MoveNode(TreeListNode sourceNode, TreeListNode destinationNode)
        {
            if (sourceNode == null || destinationNode == sourceNode
                || (destinationNode != null && destinationNode.IsDescendantOf(sourceNode)))
            {
                return false;
            }
            Restructure(() =>
            {
                sourceNode.TreeNode.Remove();
                Children(destinationNode).Add(sourceNode.TreeNode);
            });
            return true;
        }

        public void SelectNode(TreeListNode node)
        {
            if (Selection.Add(node))
            {
                OnSelectionChanged();
            }
        }

        public void SetNodeIndex(TreeListNode node, int index)
        {
            if (node == null)
            {
                return;
            }
            TreeNodeCollection siblings = Children(node.ParentNode);
            Restructure(() =>
            {
                node.TreeNode.Remove();
                siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), node.TreeNode);
            });
        }

        internal void OnSelectionChanged() => SelectionChanged?.Invoke(this, EventArgs.Empty);

        internal int ImageSlot(int imageIndex)
        {
            // slot 0 of the TreeView's ImageList is blank, so a node without an image shows none
            return imageIndex >= 0 ? imageIndex + 1 : 0;
        }

        private static TreeListNode NodeOf(TreeNode node) => node?.Tag as TreeListNode;

        private TreeNodeCollection Children(TreeListNode parentNode)
        {
            return parentNode == null ? Tree.Nodes : parentNode.TreeNode.Nodes;
        }

        /// <summary>Changes the TreeView's nodes without taking the TreeView's own selection moves as the user's.</summary>
        private void Restructure(Action change)
        {
            syncing = true;
            try
            {
                change();
                if (focusedNode != null && focusedNode.TreeNode.TreeView == Tree)
                {
                    Tree.SelectedNode = focusedNode.TreeNode;
                }
            }
            finally
            {
                syncing = false;
            }
        }

        /// <summary>Drops removed nodes from the selection; the focus moves where the TreeView's selection went.</summary>
        private void Forget(Func<TreeListNode, bool> removed)
        {
            bool selectionChanged = Selection.Replace(Selection.Cast<TreeListNode>().Where(n => !removed(n)));
            if (focusedNode != null && removed(focusedNode))
            {
                focusedNode = NodeOf(Tree.SelectedNode);
                focusedNode = focusedNode != null && removed(focusedNode) ? null : focusedNode;
                FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs());
            }
            if (selectionChanged)
            {
                OnSelectionChanged();
            }
        }

        private void FocusNode(TreeListNode node, bool select)
        {
            bool selectionChanged = select && Selection.Replace(node == null ? new TreeListNode[0] : new[] { node });
            if (focusedNode != node)
            {
                focusedNode = node;
                FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs());
            }
            if (selectionChanged)
            {
                OnSelectionChanged();
            }
        }

        private bool Toggling => OptionsSelection.MultiSelect && (ModifierKeys & Keys.Control) == Keys.Control;

        private void Tree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (!syncing)
            {
                // a Ctrl+click toggles the node's selection in Tree_NodeMouseClick
                FocusNode(NodeOf(e.Node), !(Toggling && e.Action == TreeViewAction.ByMouse));
            }
        }

        private void Tree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeListNode node = NodeOf(e.Node);
            if (e.Button == MouseButtons.Left && node != null && Toggling)
            {
                node.Selected = !node.Selected;
            }
        }

        private void Tree_ItemDrag(object sender, ItemDragEventArgs e)
        {
            TreeListNode node = NodeOf(e.Item as TreeNode);
            if (node == null || OptionsDragAndDrop.DragNodesMode == DragNodesMode.None || e.Button != MouseButtons.Left)
            {
                return;
            }
            var args = new BeforeDragNodeEventArgs(node);
            BeforeDragNode?.Invoke(this, args);
            if (args.CanDrag)
            {
                Tree.AllowDrop = true;
                Tree.DoDragDrop(node, DragDropEffects.Move);
            }
        }

        private TreeListNode DropTarget(DragEventArgs e, out TreeListNode dragged)
        {
            dragged = e.Data.GetData(typeof(TreeListNode)) as TreeListNode;
            return NodeOf(Tree.GetNodeAt(Tree.PointToClient(new Point(e.X, e.Y))));
        }

        private void Tree_DragOver(object sender, DragEventArgs e)
        {
            TreeListNode dragged;
            TreeListNode target = DropTarget(e, out dragged);
            bool allowed = dragged != null && dragged.TreeList == this && target != dragged
                && (target == null || !target.IsDescendantOf(dragged));
            e.Effect = allowed ? DragDropEffects.Move : DragDropEffects.None;
        }

        /// <summary>
        /// A drop always makes the dragged node the last child of the node under the pointer, or a
        /// root node over empty space; a standard DevExpress drop can also place it before or after
        /// the target.
        /// </summary>
        private void Tree_DragDrop(object sender, DragEventArgs e)
        {
            TreeListNode dragged;
            TreeListNode target = DropTarget(e, out dragged);
            if (dragged != null && dragged.TreeList == this && MoveNode(dragged, target))
            {
                AfterDragNode?.Invoke(this, new NodeEventArgs(dragged));
            }
        }

        private void SetImages(Images images)
        {
            if (listedImages != null)
            {
                listedImages.Added -= AddImage;
            }
            listedImages = images;
            if (images == null)
            {
                Tree.ImageList = null;
                return;
            }
            var list = new ImageList { ColorDepth = ColorDepth.Depth32Bit };
            list.Images.Add(new Bitmap(16, 16));
            foreach (Image image in images.List)
            {
                list.Images.Add(image);
            }
            Tree.ImageList = list;
            images.Added += AddImage;
        }

        private void AddImage(Image image) => Tree.ImageList?.Images.Add(image);

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Tree.Focus();
        }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    using System.Collections.Generic;

    /// <summary>
    /// Only FieldName and Name exist here, with no caption, width or visibility as in DevExpress,
    /// and changing FieldName does not rebuild node texts already set.
    /// </summary>
    public class TreeListColumn
    {
        public string FieldName { get; set; }
        public string Name { get; set; }
        public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();
    }

    public class TreeListColumnCollection
    {
        internal readonly List<TreeListColumn> List = new List<TreeListColumn>();

        public void AddRange(TreeListColumn[] columns) => List.AddRange(columns);
    }

    public class TreeListOptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowMove { get; set; } = true;
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using DevExpress.XtraTreeList.Columns;

    public class TreeListNode
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private int imageIndex = -1;

        internal TreeListNode(TreeList treeList)
        {
            TreeList = treeList;
            TreeNode = new TreeNode { Tag = this, ImageIndex = 0, SelectedImageIndex = 0 };
            Nodes = new TreeListNodes(treeList, this);
        }

        internal TreeNode TreeNode { get; }

        public bool Expanded
        {
            get => TreeNode.IsExpanded;
            set
            {
                if (value)
                {
                    TreeNode.Expand();
                }
                else
                {
                    TreeNode.Collapse();
                }
            }
        }

        public TreeListNode FirstNode => TreeNode.FirstNode?.Tag as TreeListNode;
        public bool HasChildren => TreeNode.Nodes.Count > 0;

        public int ImageIndex
        {
            get => imageIndex;
            set
            {
                imageIndex = value;
                TreeNode.ImageIndex = TreeList.ImageSlot(value);
            }
        }

        public TreeListNode NextNode => TreeNode.NextNode?.Tag as TreeListNode;
        public TreeListNodes Nodes { get; }
        public TreeListNode ParentNode => TreeNode.Parent?.Tag as TreeListNode;

        /// <summary>
        /// Write-only in this stub; DevExpress also lets SelectImageIndex be read.
        /// </summary>
        public int SelectImageIndex
        {
            set { TreeNode.SelectedImageIndex = TreeList.ImageSlot(value); }
        }

        public bool Selected
        {
            get => TreeList.Selection.Contains(this);
            set
            {
                bool changed = value ? TreeList.Selection.Add(this) : TreeList.Selection.Remove(this);
                if (changed)
                {
                    TreeList.OnSelectionChanged();
                }
            }
        }

        public object Tag { get; set; }
        public TreeList TreeList { get; }

        /// <summary>The value of a column, named by FieldName, TreeListColumn or index.</summary>
        public object GetValue(object column)
        {
            object value;
            values.TryGetValue(Key(column), out value);
            return value;
        }

        public void SetValue(object column, object value)
        {
            values[Key(column)] = value;
            // the columns' values side by side, as the tree list shows its cells
            TreeNode.Text = TreeList.Columns.List.Count < 2 ? Convert.ToString(GetValue(0))
                : string.Join("    ", TreeList.Columns.List.Select(c => Convert.ToString(GetValue(c))).Where(t => t.Length > 0));
        }

        internal bool IsDescendantOf(TreeListNode node)
        {
            for (TreeListNode parent = ParentNode; parent != null; parent = parent.ParentNode)
            {
                if (parent == node)
                {
                    return true;
                }
            }
            return false;
        }

        internal void Highlight(bool selected)
        {
            TreeNode.BackColor = selected ? SystemColors.Highlight : Color.Empty;
            TreeNode.ForeColor = selected ? SystemColors.HighlightText : Color.Empty;
        }

        private string Key(object column)
        {
            var treeListColumn = column as TreeListColumn;
            if (treeListColumn != null)
            {
                return treeListColumn.FieldName ?? string.Empty;
            }
            if (column is int)
            {
                int index = (int)column;
                List<TreeListColumn> columns = TreeList.Columns.List;
                return index >= 0 && index < columns.Count ? columns[index].FieldName ?? string.Empty : index.ToString();
            }
            return Convert.ToString(column);
        }
    }

    public class TreeListNodes : IEnumerable
    {
        private readonly TreeList treeList;
        private readonly TreeListNode owner;

        internal TreeListNodes(TreeList treeList, TreeListNode owner)
        {
            this.treeList = treeList;
            this.owner = owner;
        }

        private TreeNodeCollection Inner => owner == null ? treeList.Tree.Nodes : owner.TreeNode.Nodes;
        public int Count => Inner.Count;
        public TreeListNode this[int index] => (TreeListNode)Inner[index].Tag;

        public int IndexOf(TreeListNode node) => node == null ? -1 : Inner.IndexOf(node.TreeNode);
        public IEnumerator GetEnumerator() => Inner.Cast<TreeNode>().Select(n => n.Tag).ToArray().GetEnumerator();
    }
}
