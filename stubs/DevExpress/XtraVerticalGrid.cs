// Stand-in for the DevExpress WinForms toolkit (DevExpress.XtraVerticalGrid, .Events, .Rows): a property grid
// over System.Windows.Forms.PropertyGrid with rows built from the selected objects' properties. Written from the
// project's calls, not the vendor's code.

namespace DevExpress.XtraVerticalGrid
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraVerticalGrid.Events;
    using DevExpress.XtraVerticalGrid.Rows;

    public class VGridHitInfo
    {
        internal VGridHitInfo(BaseRow row) => Row = row;

        public int RecordIndex => 0;
        public BaseRow Row { get; }
    }

    public class VGridOptionsMenu
    {
        /// <summary>
        /// This stub only stores EnableContextMenu: no context menu is shown or suppressed by it.
        /// In DevExpress the setting decides whether the grid's context menu can be opened.
        /// </summary>
        public bool EnableContextMenu { get; set; } = true;
    }

    public class VGridOptionsView
    {
        public bool AllowPaintValue { get; set; } = true;
    }

    public class VGridRows : IEnumerable
    {
        internal readonly List<BaseRow> List = new List<BaseRow>();

        public int Count => List.Count;
        public BaseRow this[int index] => List[index];

        public void Clear() => List.Clear();
        public IEnumerator GetEnumerator() => List.ToArray().GetEnumerator();
    }

    public class BaseViewInfo
    {
        private readonly PropertyGridControl grid;

        internal BaseViewInfo(PropertyGridControl grid) => this.grid = grid;
        public int GetVisibleRowHeight(BaseRow row) => grid.RowHeight;
    }

    /// <summary>Shows the caption and description of its PropertyGrid's focused row.</summary>
    public class PropertyDescriptionControl : Control
    {
        private PropertyGridControl grid;

        public PropertyDescriptionControl()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.UserPaint, true);
        }

        public PropertyGridControl PropertyGrid
        {
            get => grid;
            set
            {
                if (grid != null)
                {
                    grid.FocusedRowChanged -= Grid_FocusedRowChanged;
                }
                grid = value;
                if (grid != null)
                {
                    grid.FocusedRowChanged += Grid_FocusedRowChanged;
                }
                Invalidate();
            }
        }

        private void Grid_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e) => Invalidate();

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            BaseRow row = grid?.FocusedRow;
            if (row == null)
            {
                return;
            }
            using (var bold = new Font(Font, FontStyle.Bold))
            {
                int captionHeight = bold.Height + 2;
                TextRenderer.DrawText(e.Graphics, row.Properties.Caption, bold, new Rectangle(4, 2, Width - 8, captionHeight), ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(e.Graphics, row.Descriptor?.Description ?? string.Empty, Font,
                    new Rectangle(4, 2 + captionHeight, Width - 8, Height - captionHeight - 4), ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
            }
        }
    }

    /// <summary>
    /// A property grid over System.Windows.Forms.PropertyGrid (categorized, no toolbar, no help pane). Rows holds one
    /// CategoryRow per category (sorted as the PropertyGrid sorts them) with a PGridEditorRow per property (FieldName =
    /// property name; rows of sub-properties, FieldName "Parent.Child", are made when first asked for). Focusing a
    /// property raises FocusedRowChanged, changing a value CellValueChanged then RowChanged; a hidden row (Visible =
    /// false) leaves the PropertyGrid. ActiveEditor is always null (the PropertyGrid's editors are not BaseEdits), so
    /// ShownEditor, HiddenEditor and CustomDrawRowValueCell are never raised.
    /// </summary>
    public class PropertyGridControl : Control, ISupportInitialize
    {
        private static readonly ConditionalWeakTable<Control, object> Hooked = new ConditionalWeakTable<Control, object>();
        private readonly PropertyGrid grid = new PropertyGrid();
        private readonly List<KeyValuePair<object, TypeDescriptionProvider>> hiders =
            new List<KeyValuePair<object, TypeDescriptionProvider>>();
        private object[] selectedObjects = new object[0];
        private AttributeCollection browsableAttributes;
        private BaseRow focusedRow;
        private bool syncing;
        private bool raisingValue;
        private bool reloadPending;

        public PropertyGridControl()
        {
            ViewInfo = new BaseViewInfo(this);
            grid.Dock = DockStyle.Fill;
            grid.ToolbarVisible = false;
            grid.HelpVisible = false;
            grid.PropertySort = PropertySort.Categorized;
            grid.SelectedGridItemChanged += Grid_SelectedGridItemChanged;
            grid.PropertyValueChanged += Grid_PropertyValueChanged;
            Controls.Add(grid);
            ControlTree.Hook(grid, HookInner, Hooked);
        }

        /// <summary>
        /// In this stub ActiveEditor is always null, even while the PropertyGrid is editing a
        /// value. DevExpress returns the in-place editor that is open at that moment.
        /// </summary>
        public BaseEdit ActiveEditor => null;

        public override bool AllowDrop
        {
            get => base.AllowDrop;
            set
            {
                base.AllowDrop = value;
                foreach (Control control in ControlTree.Flatten<Control>(new[] { grid }, c => c.Controls))
                {
                    control.AllowDrop = value;
                }
            }
        }

        public AttributeCollection BrowsableAttributes
        {
            get => browsableAttributes;
            set
            {
                browsableAttributes = value;
                grid.BrowsableAttributes = value;
            }
        }

        public int FocusedRecord => 0;

        public BaseRow FocusedRow
        {
            get => focusedRow;
            set
            {
                grid.Refresh(); // shows the objects' current values, as the vertical grid does when it repaints
                SetFocusedRow(value);
                GridItem item = ItemOf(value);
                if (item != null && item != grid.SelectedGridItem)
                {
                    syncing = true;
                    try
                    {
                        grid.SelectedGridItem = item;
                    }
                    finally
                    {
                        syncing = false;
                    }
                }
            }
        }

        public VGridOptionsMenu OptionsMenu { get; } = new VGridOptionsMenu();
        public VGridOptionsView OptionsView { get; } = new VGridOptionsView();
        public VGridRows Rows { get; } = new VGridRows();

        public object SelectedObject
        {
            get { return selectedObjects.Length > 0 ? selectedObjects[0] : null; }
            set { SelectedObjects = value == null ? new object[0] : new[] { value }; }
        }

        public object[] SelectedObjects
        {
            get => (object[])selectedObjects.Clone();
            set
            {
                RemoveHiders();
                selectedObjects = value == null ? new object[0] : value.Where(o => o != null).ToArray();
                BuildRows();
                AddHiders();
                grid.SelectedObjects = selectedObjects;
                SetFocusedRow(RowOf(grid.SelectedGridItem)); // the row the grid shows selected is focused for the new objects
            }
        }

        /// <summary>Stored only: the PropertyGrid scrolls by itself.</summary>
        public int TopVisibleRowIndexPixel { get; set; }
        public BaseViewInfo ViewInfo { get; }

        /// <summary>The visible categories and their visible rows, in display order.</summary>
        public VGridRows VisibleRows
        {
            get
            {
                var rows = new VGridRows();
                foreach (BaseRow category in Rows.List.Where(r => r.Visible))
                {
                    rows.List.Add(category);
                    rows.List.AddRange(category.ChildRows.List.Where(r => r.Visible));
                }
                return rows;
            }
        }

        /// <summary>The height of a PropertyGrid row (its font height and padding).</summary>
        internal int RowHeight => grid.Font.Height + 3;

        public event CellValueChangedEventHandler CellValueChanged;
        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event RowChangedEventHandler RowChanged;

#pragma warning disable CS0067 // never raised: the PropertyGrid draws its cells and edits with its own editors
        public event CustomDrawRowValueCellEventHandler CustomDrawRowValueCell;
        public event EventHandler HiddenEditor;
        public event EventHandler ShownEditor;
#pragma warning restore CS0067

        /// <summary>
        /// BeginInit and EndInit have empty bodies here, so nothing is held back between the two
        /// calls. In DevExpress the grid defers its updates from BeginInit until EndInit.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>The row shown at a client point (worked out from the PropertyGrid's rows, scroll bar and font).</summary>
        public VGridHitInfo CalcHitInfo(Point point)
        {
            GridItem root = RootItem();
            if (root == null)
            {
                return new VGridHitInfo(null);
            }
            Control view;
            VScrollBar bar = RowScrollBar(out view);
            Point p = view.PointToClient(PointToScreen(point));
            int index = (bar != null && bar.Visible ? bar.Value : 0) + p.Y / RowHeight;
            List<GridItem> shown = ControlTree.Flatten<GridItem>(root.GridItems,
                g => g.Expandable && g.Expanded ? g.GridItems : (IEnumerable)new GridItem[0]).ToList();
            return new VGridHitInfo(p.Y >= 0 && index < shown.Count ? RowOf(shown[index]) : null);
        }

        public PropertyDescriptor GetPropertyDescriptor(BaseRow row) => row?.Descriptor;
        public BaseRow GetRowByFieldName(string fieldName) => FindRow(fieldName);

        /// <summary>Opens the row's category in the PropertyGrid.</summary>
        public void MakeRowVisible(BaseRow row)
        {
            for (GridItem item = ItemOf(row)?.Parent; item != null; item = item.Parent)
            {
                if (item.Expandable)
                {
                    item.Expanded = true;
                }
            }
        }

        /// <summary>Sets the row's property on every selected object (converting the value to its type).</summary>
        public void SetCellValue(BaseRow row, int recordIndex, object value)
        {
            PropertyDescriptor property = row?.Descriptor;
            if (property == null)
            {
                return;
            }
            if (value != null && !property.PropertyType.IsInstanceOfType(value) && property.Converter.CanConvertFrom(value.GetType()))
            {
                value = property.Converter.ConvertFrom(value);
            }
            foreach (object target in selectedObjects)
            {
                object owner = OwnerOf(row, target);
                PropertyDescriptor own = DescriptorFor(row, owner);
                own?.SetValue(owner, value);
            }
            grid.Refresh();
            OnValueChanged(row, value);
        }

        internal object ValueOf(BaseRow row, object target)
        {
            try
            {
                object owner = OwnerOf(row, target);
                return DescriptorFor(row, owner)?.GetValue(owner);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Called by a row whose Visible changed: the PropertyGrid then leaves hidden rows out.</summary>
        internal void OnRowVisibilityChanged()
        {
            if (reloadPending)
            {
                return;
            }
            reloadPending = true;
            if (IsHandleCreated)
            {
                BeginInvoke(new Action(Reload));
            }
            else
            {
                Reload();
            }
        }

        private object OwnerOf(BaseRow row, object target)
        {
            return row.ParentRow is EditorRow ? ValueOf(row.ParentRow, target) : target;
        }

        private static PropertyDescriptor DescriptorFor(BaseRow row, object owner)
        {
            if (owner == null)
            {
                return null;
            }
            return row.Descriptor.ComponentType?.IsInstanceOfType(owner) == true
                ? row.Descriptor
                : TypeDescriptor.GetProperties(owner).Find(row.Descriptor.Name, false);
        }

        private void Reload()
        {
            reloadPending = false;
            grid.SelectedObjects = selectedObjects;
        }

        /// <summary>The PropertyGrid is given only the rows' properties (Mono's PropertyGrid ignores BrowsableAttributes).</summary>
        private void AddHiders()
        {
            foreach (object target in selectedObjects)
            {
                var hider = new HidingProvider(TypeDescriptor.GetProvider(target), this);
                TypeDescriptor.AddProvider(hider, target);
                hiders.Add(new KeyValuePair<object, TypeDescriptionProvider>(target, hider));
            }
        }

        private void RemoveHiders()
        {
            foreach (KeyValuePair<object, TypeDescriptionProvider> hider in hiders)
            {
                TypeDescriptor.RemoveProvider(hider.Value, hider.Key);
            }
            hiders.Clear();
        }

        private bool IsHidden(PropertyDescriptor property)
        {
            BaseRow category = Rows.List.FirstOrDefault(r => r.Properties.Caption == property.Category);
            BaseRow row = category?.ChildRows.List.FirstOrDefault(r => r.Properties.FieldName == property.Name);
            return row == null || !category.Visible || !row.Visible;
        }

        private PropertyDescriptorCollection Properties(object target)
        {
            Attribute[] filter = browsableAttributes != null
                ? browsableAttributes.Cast<Attribute>().ToArray()
                : new Attribute[] { BrowsableAttribute.Yes };
            return TypeDescriptor.GetProperties(target, filter);
        }

        private void BuildRows()
        {
            Rows.Clear();
            focusedRow = null;
            if (selectedObjects.Length == 0)
            {
                return;
            }
            IEnumerable<PropertyDescriptor> common = Properties(selectedObjects[0]).Cast<PropertyDescriptor>()
                .Where(p => selectedObjects.Skip(1).All(o => Properties(o).Find(p.Name, false)?.PropertyType == p.PropertyType));
            foreach (IGrouping<string, PropertyDescriptor> group in common.GroupBy(p => p.Category).OrderBy(g => g.Key))
            {
                var category = new CategoryRow(this, group.Key);
                foreach (PropertyDescriptor property in group.OrderBy(p => p.DisplayName, StringComparer.CurrentCulture))
                {
                    category.ChildRows.List.Add(new PGridEditorRow(this, property, property.Name, category));
                }
                Rows.List.Add(category);
            }
        }

        /// <summary>The row of a field name; rows of sub-properties ("Parent.Child") are made when first asked for.</summary>
        private BaseRow FindRow(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
            {
                return null;
            }
            BaseRow found = ControlTree.Flatten<BaseRow>(Rows, r => r.ChildRows)
                .FirstOrDefault(r => r is EditorRow && r.Properties.FieldName == fieldName);
            int dot = fieldName.LastIndexOf('.');
            if (found != null || dot < 0)
            {
                return found;
            }
            BaseRow parent = FindRow(fieldName.Substring(0, dot));
            object value = parent == null ? null : ValueOf(parent, SelectedObject);
            if (value == null)
            {
                return null;
            }
            TypeConverter converter = parent.Descriptor.Converter;
            PropertyDescriptorCollection properties = converter.GetPropertiesSupported()
                ? converter.GetProperties(value)
                : TypeDescriptor.GetProperties(value);
            PropertyDescriptor property = properties?.Find(fieldName.Substring(dot + 1), false);
            if (property == null)
            {
                return null;
            }
            var row = new PGridEditorRow(this, property, fieldName, parent);
            parent.ChildRows.List.Add(row);
            return row;
        }

        private static string PathOf(GridItem item)
        {
            var names = new List<string>();
            for (GridItem g = item; g != null && g.GridItemType == GridItemType.Property && g.PropertyDescriptor != null; g = g.Parent)
            {
                names.Insert(0, g.PropertyDescriptor.Name);
            }
            return string.Join(".", names);
        }

        private BaseRow RowOf(GridItem item)
        {
            if (item == null)
            {
                return null;
            }
            if (item.GridItemType == GridItemType.Category)
            {
                return Rows.List.FirstOrDefault(r => r.Properties.Caption == item.Label);
            }
            return item.GridItemType == GridItemType.Property ? FindRow(PathOf(item)) : null;
        }

        /// <summary>
        /// The PropertyGrid's row scroll bar (its value is the top row) and the control it scrolls. Some runtimes keep
        /// it out of Controls, so the grid's controls' scroll bar fields are looked at too (by type, not by name).
        /// </summary>
        private VScrollBar RowScrollBar(out Control view)
        {
            foreach (Control control in ControlTree.Flatten<Control>(grid.Controls, c => c.Controls))
            {
                VScrollBar bar = control.Controls.OfType<VScrollBar>().FirstOrDefault() ?? control.GetType()
                    .GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(f => typeof(ScrollBar).IsAssignableFrom(f.FieldType))
                    .Select(f => f.GetValue(control) as VScrollBar)
                    .FirstOrDefault(b => b != null);
                if (bar != null)
                {
                    view = control;
                    return bar;
                }
            }
            view = grid;
            return null;
        }

        private GridItem RootItem()
        {
            GridItem root = grid.SelectedGridItem;
            while (root?.Parent != null)
            {
                root = root.Parent;
            }
            return root;
        }

        private GridItem ItemOf(BaseRow row)
        {
            GridItem root = RootItem();
            if (row == null || root == null)
            {
                return null;
            }
            IEnumerable<GridItem> items = ControlTree.Flatten<GridItem>(root.GridItems, g => g.GridItems);
            if (row is CategoryRow)
            {
                return items.FirstOrDefault(g => g.GridItemType == GridItemType.Category && g.Label == row.Properties.Caption);
            }
            return items.FirstOrDefault(g => g.GridItemType == GridItemType.Property && PathOf(g) == row.Properties.FieldName);
        }

        private void SetFocusedRow(BaseRow row)
        {
            if (row == focusedRow)
            {
                return;
            }
            focusedRow = row;
            FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(row));
        }

        private void OnValueChanged(BaseRow row, object value)
        {
            if (raisingValue)
            {
                return;
            }
            raisingValue = true;
            try
            {
                CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(row, 0, value));
                RowChanged?.Invoke(this, new RowChangedEventArgs(row.Properties, RowChangeTypeEnum.Value));
            }
            finally
            {
                raisingValue = false;
            }
        }

        private void Grid_SelectedGridItemChanged(object sender, SelectedGridItemChangedEventArgs e)
        {
            if (!syncing)
            {
                SetFocusedRow(RowOf(e.NewSelection));
            }
        }

        private void Grid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            BaseRow row = RowOf(e.ChangedItem);
            if (row != null)
            {
                OnValueChanged(row, e.ChangedItem.Value);
            }
        }

        private void HookInner(Control control)
        {
            control.MouseWheel += (s, e) =>
            {
                Point p = PointToClient(((Control)s).PointToScreen(e.Location));
                OnMouseWheel(new DXMouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta));
            };
            control.DragEnter += (s, e) => OnDragEnter(e);
            control.DragOver += (s, e) => OnDragOver(e);
            control.DragDrop += (s, e) => OnDragDrop(e);
            control.DragLeave += (s, e) => OnDragLeave(e);
            control.AllowDrop = AllowDrop;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            grid.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                RemoveHiders();
            }
            base.Dispose(disposing);
        }

        /// <summary>Leaves the properties of hidden rows out of what the PropertyGrid is given.</summary>
        private sealed class HidingProvider : TypeDescriptionProvider
        {
            private readonly PropertyGridControl owner;

            internal HidingProvider(TypeDescriptionProvider parent, PropertyGridControl owner)
                : base(parent)
            {
                this.owner = owner;
            }

            public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
            {
                return new HidingDescriptor(base.GetTypeDescriptor(objectType, instance), owner);
            }
        }

        private sealed class HidingDescriptor : CustomTypeDescriptor
        {
            private readonly PropertyGridControl owner;

            internal HidingDescriptor(ICustomTypeDescriptor parent, PropertyGridControl owner)
                : base(parent)
            {
                this.owner = owner;
            }

            public override PropertyDescriptorCollection GetProperties() => Filter(base.GetProperties());

            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                return Filter(base.GetProperties(attributes));
            }

            /// <summary>The rows' properties; those of an object marked [ReadOnly(true)] can't be edited.</summary>
            private PropertyDescriptorCollection Filter(PropertyDescriptorCollection properties)
            {
                bool readOnly = GetAttributes().Contains(ReadOnlyAttribute.Yes);
                return new PropertyDescriptorCollection(properties.Cast<PropertyDescriptor>().Where(p => !owner.IsHidden(p))
                    .Select(p => readOnly ? new ReadOnlyDescriptor(p) : p).ToArray());
            }
        }

        private sealed class ReadOnlyDescriptor : PropertyDescriptor
        {
            private readonly PropertyDescriptor inner;

            internal ReadOnlyDescriptor(PropertyDescriptor inner)
                : base(inner, new Attribute[] { ReadOnlyAttribute.Yes })
            {
                this.inner = inner;
            }

            public override Type ComponentType => inner.ComponentType;
            public override bool IsReadOnly => true;
            public override Type PropertyType => inner.PropertyType;
            public override bool CanResetValue(object component) => false;
            public override object GetValue(object component) => inner.GetValue(component);
            public override void ResetValue(object component) { }
            public override void SetValue(object component, object value) { }
            public override bool ShouldSerializeValue(object component) => inner.ShouldSerializeValue(component);
        }
    }
}

namespace DevExpress.XtraVerticalGrid.Events
{
    using System;
    using DevExpress.XtraVerticalGrid.Rows;

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
    public delegate void CustomDrawRowValueCellEventHandler(object sender, CustomDrawRowValueCellEventArgs e);
    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);
    public delegate void RowChangedEventHandler(object sender, RowChangedEventArgs e);

    /// <summary>
    /// This enum has only Value here, while the DevExpress enum has further members for other kinds
    /// of row change. As a result, this stub raises RowChanged only after a cell value changes,
    /// never when a row's visibility or other settings change.
    /// </summary>
    public enum RowChangeTypeEnum { Value }

    public class CellValueChangedEventArgs : EventArgs
    {
        internal CellValueChangedEventArgs(BaseRow row, int recordIndex, object value)
        {
            Row = row;
            RecordIndex = recordIndex;
            Value = value;
        }

        public int RecordIndex { get; }
        public BaseRow Row { get; }
        public object Value { get; set; }
    }

    public class CustomDrawRowValueCellEventArgs : EventArgs
    {
        internal CustomDrawRowValueCellEventArgs(BaseRow row, string cellText)
        {
            Row = row;
            CellText = cellText;
        }

        public string CellText { get; set; }
        public BaseRow Row { get; }
    }

    public class FocusedRowChangedEventArgs : EventArgs
    {
        internal FocusedRowChangedEventArgs(BaseRow row) => Row = row;

        public BaseRow Row { get; }
    }

    public class RowChangedEventArgs : EventArgs
    {
        internal RowChangedEventArgs(RowProperties properties, RowChangeTypeEnum changeType)
        {
            Properties = properties;
            ChangeType = changeType;
        }

        public RowChangeTypeEnum ChangeType { get; }
        public RowProperties Properties { get; }
    }
}

namespace DevExpress.XtraVerticalGrid.Rows
{
    using System;
    using System.ComponentModel;
    using System.Linq;

    public class BaseRow
    {
        private bool visible = true;

        internal BaseRow(PropertyGridControl grid, PropertyDescriptor descriptor, string name, BaseRow parentRow)
        {
            Grid = grid;
            Descriptor = descriptor;
            ParentRow = parentRow;
            Name = name;
            Properties = new RowProperties(this);
        }

        public VGridRows ChildRows { get; } = new VGridRows();
        public string Name { get; }
        public RowProperties Properties { get; }
        public virtual int RowPropertiesCount => 1;

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value)
                {
                    return;
                }
                visible = value;
                Grid.OnRowVisibilityChanged();
            }
        }

        internal PropertyGridControl Grid { get; }
        internal PropertyDescriptor Descriptor { get; }
        internal BaseRow ParentRow { get; }
        internal virtual string Caption => Descriptor.DisplayName;
    }

    /// <summary>A category of properties; Properties.Caption is the category name, FieldName is empty.</summary>
    public class CategoryRow : BaseRow
    {
        private readonly string category;

        internal CategoryRow(PropertyGridControl grid, string category)
            : base(grid, null, "category" + new string(category.Where(char.IsLetterOrDigit).ToArray()), null)
        {
            this.category = category;
        }

        public override int RowPropertiesCount => 0;
        internal override string Caption => category;
    }

    public class EditorRow : BaseRow
    {
        internal EditorRow(PropertyGridControl grid, PropertyDescriptor descriptor, string fieldName, BaseRow parentRow)
            : base(grid, descriptor, "row" + fieldName, parentRow)
        {
        }
    }

    public class PGridEditorRow : EditorRow
    {
        internal PGridEditorRow(PropertyGridControl grid, PropertyDescriptor descriptor, string fieldName, BaseRow parentRow)
            : base(grid, descriptor, fieldName, parentRow)
        {
            FieldName = fieldName;
        }

        internal string FieldName { get; }
    }

    public class RowProperties
    {
        private readonly BaseRow row;

        internal RowProperties(BaseRow row) => this.row = row;

        public string Caption => row.Caption;

        /// <summary>The property name, dotted for sub-properties; empty for a category.</summary>
        public string FieldName => (row as PGridEditorRow)?.FieldName ?? string.Empty;
        public Type RowType => row.Descriptor?.PropertyType;

        /// <summary>The value on the first selected object.</summary>
        public object Value => row.Descriptor == null ? null : row.Grid.ValueOf(row, row.Grid.SelectedObject);
    }
}
