// Stand-in for the DevExpress WinForms toolkit (DevExpress.XtraGrid, .Columns, .Views.Base, .Views.Grid): a grid
// over a DataGridView bound to the DataSource. Written from the project's calls, not the vendor's code.

namespace DevExpress.XtraGrid
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;

    /// <summary>
    /// Shows DataSource in a DataGridView with the MainView's columns (by FieldName); cells of columns that allow
    /// editing are edited in place. A double-click on a cell whose ColumnEdit is a button editor raises its
    /// ButtonClick with a ButtonEdit holding the cell value, and writes back what the handler left in EditValue.
    /// </summary>
    public class GridControl : Control, ISupportInitialize
    {
        private BaseView mainView;
        private bool initializing;

        public GridControl()
        {
            Grid.Dock = DockStyle.Fill;
            // Columns come only from the main view's Columns, so
            // OptionsBehavior.AutoPopulateColumns has no effect in this stub, unlike DevExpress,
            // where it builds columns from the data source's fields when the view has none.
            Grid.AutoGenerateColumns = false;
            Grid.AllowUserToAddRows = false;
            Grid.AllowUserToDeleteRows = false;
            Grid.RowHeadersVisible = false;
            Grid.MultiSelect = false;
            Grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            Grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            Grid.DataSource = Binding;
            Grid.CellDoubleClick += Grid_CellDoubleClick;
            Grid.MouseDown += (s, e) => OnMouseDown(ControlTree.Translate(this, Grid, e));
            Grid.MouseUp += (s, e) => OnMouseUp(ControlTree.Translate(this, Grid, e));
            Grid.DoubleClick += (s, e) => OnDoubleClick(e);
            Grid.KeyDown += (s, e) => OnKeyDown(e);
            Grid.KeyUp += (s, e) => OnKeyUp(e);
            Grid.KeyPress += (s, e) => OnKeyPress(e);
            Controls.Add(Grid);
        }

        internal DataGridView Grid { get; } = new DataGridView();
        internal BindingSource Binding { get; } = new BindingSource();

        public object DataSource
        {
            get => Binding.DataSource;
            set
            {
                Binding.DataSource = value;
                Sync();
            }
        }

        public BaseView MainView
        {
            get => mainView;
            set
            {
                mainView = value;
                if (value != null)
                {
                    value.Owner = this;
                }
                Sync();
            }
        }

        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
        public ViewRepositoryCollection ViewCollection { get; } = new ViewRepositoryCollection();

        public void BeginInit() => initializing = true;

        public void EndInit()
        {
            initializing = false;
            Sync();
        }

        /// <summary>Shows the data source's current content (for lists that do not notify).</summary>
        public void RefreshDataSource() => Binding.ResetBindings(false);

        /// <summary>Rebuilds the DataGridView columns from the main view's columns.</summary>
        internal void Sync()
        {
            if (initializing)
            {
                return;
            }
            Grid.Columns.Clear();
            var view = mainView as GridView;
            if (view == null)
            {
                return;
            }
            foreach (GridColumn column in view.Columns)
            {
                // Every column is NotSortable whatever OptionsCustomization.AllowSort says, and no
                // header offers grouping, filtering or moving, unlike the DevExpress grid, which
                // allows these by default.
                Grid.Columns.Add(new DataGridViewTextBoxColumn
                {
                    Name = column.Name ?? column.FieldName ?? string.Empty,
                    DataPropertyName = column.FieldName ?? string.Empty,
                    HeaderText = column.OptionsColumn.ShowCaption ? column.Caption : string.Empty,
                    ReadOnly = !column.OptionsColumn.AllowEdit,
                    Visible = column.Visible,
                    SortMode = DataGridViewColumnSortMode.NotSortable,
                    Tag = column
                });
            }
        }

        /// <summary>
        /// In DevExpress, ButtonClick comes from pressing a button of the cell's open in-place
        /// editor; this stub opens no editor and raises it on the double-click instead.
        /// </summary>
        private void Grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            var view = mainView as GridView;
            if (view == null || e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }
            var column = Grid.Columns[e.ColumnIndex].Tag as GridColumn;
            var item = column?.ColumnEdit as RepositoryItemButtonEdit;
            if (item == null || !column.OptionsColumn.AllowEdit)
            {
                return;
            }
            Grid.EndEdit();
            object before = view.GetRowCellValue(e.RowIndex, column);
            using (var editor = new ButtonEdit())
            {
                editor.EditValue = before;
                item.OnButtonClick(editor);
                if (!Equals(editor.EditValue, before))
                {
                    view.SetRowCellValue(e.RowIndex, column, editor.EditValue);
                }
            }
        }
    }

    public class ViewRepositoryCollection
    {
        internal readonly List<BaseView> List = new List<BaseView>();

        public void AddRange(BaseView[] views) => List.AddRange(views);
    }
}

namespace DevExpress.XtraGrid.Columns
{
    using System.Collections;
    using System.Collections.Generic;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid.Views.Grid;

    public class GridColumn
    {
        private string caption;
        private string fieldName;
        private bool visible = true;

        public GridColumn() => OptionsColumn = new OptionsColumn(this);

        public int AbsoluteIndex => View != null ? View.Columns.List.IndexOf(this) : -1;

        /// <summary>The header text; the FieldName when none was set.</summary>
        public string Caption
        {
            get => string.IsNullOrEmpty(caption) ? fieldName : caption;
            set
            {
                caption = value;
                Changed();
            }
        }

        public RepositoryItem ColumnEdit { get; set; }

        public string FieldName
        {
            get => fieldName;
            set
            {
                fieldName = value;
                Changed();
            }
        }

        public string Name { get; set; }
        public OptionsColumn OptionsColumn { get; }

        public bool Visible
        {
            get => visible;
            set
            {
                visible = value;
                Changed();
            }
        }

        internal GridView View { get; set; }

        internal void Changed() => View?.GridControl?.Sync();
    }

    public class GridColumnCollection : IEnumerable
    {
        private readonly GridView view;

        internal GridColumnCollection(GridView view) => this.view = view;

        internal List<GridColumn> List { get; } = new List<GridColumn>();
        public int Count => List.Count;
        public GridColumn this[int index] => List[index];

        public void AddRange(GridColumn[] columns)
        {
            foreach (GridColumn column in columns)
            {
                column.View = view;
                List.Add(column);
            }
            view.GridControl?.Sync();
        }

        public IEnumerator GetEnumerator() => List.ToArray().GetEnumerator();
    }

    public class OptionsColumn
    {
        private readonly GridColumn column;
        private bool allowEdit = true;

        internal OptionsColumn(GridColumn column) => this.column = column;

        public bool AllowEdit
        {
            get => allowEdit;
            set
            {
                allowEdit = value;
                column.Changed();
            }
        }

        /// <summary>
        /// ShowCaption is fixed at true here and cannot be set, while DevExpress lets it be set to
        /// hide a column's header text.
        /// </summary>
        public bool ShowCaption { get; } = true;
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    using System.ComponentModel;

    /// <summary>
    /// Only Never exists here, so it is also OptionsView.ShowFilterPanelMode's default; DevExpress
    /// also has Default and ShowAlways and starts at Default.
    /// </summary>
    public enum ShowFilterPanelMode { Never }

    public class BaseView : Component, ISupportInitialize
    {
        internal GridControl Owner { get; set; }

        /// <summary>True while a cell editor is open.</summary>
        public bool IsEditing => Owner != null && Owner.Grid.IsCurrentCellInEditMode;

        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    using System;
    using System.ComponentModel;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;

    public enum GridMultiSelectMode { RowSelect, CheckBoxRowSelect }

    /// <summary>
    /// This class and the other option classes up to GridOptionsView are only stored: nothing in
    /// this stub reads them, while in DevExpress they shape the grid's behavior and look.
    /// </summary>
    public class GridOptionsBehavior
    {
        public bool AutoPopulateColumns { get; set; } = true;
    }

    public class GridOptionsCustomization
    {
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool AllowGroup { get; set; } = true;
        public bool AllowQuickHideColumns { get; set; } = true;
        public bool AllowSort { get; set; } = true;
    }

    public class GridOptionsFilter
    {
        public bool AllowFilterEditor { get; set; } = true;
    }

    public class GridOptionsSelection
    {
        public GridMultiSelectMode MultiSelectMode { get; set; } = GridMultiSelectMode.RowSelect;
    }

    public class GridOptionsView
    {
        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
        public bool ShowGroupPanel { get; set; } = true;
    }

    /// <summary>The rows of the grid are the items of its DataSource, in order: a row handle is the item's index.</summary>
    public class GridView : BaseView
    {
        private const int InvalidRowHandle = int.MinValue;

        public GridView() => Columns = new GridColumnCollection(this);

        public bool ActiveFilterEnabled { get; set; } = true;
        public GridColumnCollection Columns { get; }
        public int DataRowCount => Owner != null ? Owner.Binding.Count : 0;
        public GridColumn FocusedColumn => Owner?.Grid.CurrentCell?.OwningColumn?.Tag as GridColumn;
        public int FocusedRowHandle => Owner?.Grid.CurrentCell?.RowIndex ?? InvalidRowHandle;

        public GridControl GridControl
        {
            get => Owner;
            set
            {
                Owner = value;
                if (value != null && value.MainView == null)
                {
                    value.MainView = this;
                }
            }
        }

        public string Name { get; set; }
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public GridOptionsFilter OptionsFilter { get; } = new GridOptionsFilter();
        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
        public GridOptionsView OptionsView { get; } = new GridOptionsView();

        /// <summary>
        /// The text comes from the field's TypeConverter, so a column's display format or its
        /// editor's formatting, which DevExpress applies, is not used here.
        /// </summary>
        public string GetRowCellDisplayText(int rowHandle, GridColumn column)
        {
            object row = Row(rowHandle);
            PropertyDescriptor property = Property(row, column);
            if (property == null)
            {
                return string.Empty;
            }
            return property.Converter.ConvertToString(property.GetValue(row)) ?? string.Empty;
        }

        /// <summary>
        /// The visible index is returned unchanged; in DevExpress the two differ once rows are
        /// sorted or grouped, which this stub never does.
        /// </summary>
        public int GetRowHandle(int visibleIndex) => visibleIndex;

        public bool IsRowSelected(int rowHandle)
        {
            return Owner != null && rowHandle >= 0 && rowHandle < Owner.Grid.Rows.Count && Owner.Grid.Rows[rowHandle].Selected;
        }

        /// <summary>Sets the field of the row's item (converting the value to the field's type) and shows it.</summary>
        public void SetRowCellValue(int rowHandle, GridColumn column, object value)
        {
            object row = Row(rowHandle);
            PropertyDescriptor property = Property(row, column);
            if (property == null || property.IsReadOnly)
            {
                return;
            }
            if (value != null && !property.PropertyType.IsInstanceOfType(value))
            {
                try
                {
                    value = property.Converter.ConvertFrom(value);
                }
                catch (Exception)
                {
                    return;
                }
            }
            property.SetValue(row, value);
            Owner.Binding.ResetItem(rowHandle);
        }

        internal object GetRowCellValue(int rowHandle, GridColumn column)
        {
            object row = Row(rowHandle);
            return Property(row, column)?.GetValue(row);
        }

        private object Row(int rowHandle)
        {
            return Owner != null && rowHandle >= 0 && rowHandle < Owner.Binding.Count ? Owner.Binding[rowHandle] : null;
        }

        private static PropertyDescriptor Property(object row, GridColumn column)
        {
            return row == null || column?.FieldName == null ? null : TypeDescriptor.GetProperties(row).Find(column.FieldName, false);
        }
    }
}
