// Stand-in for the DevExpress WinForms toolkit (DevExpress.XtraEditors, .Controls, .Popup, .Repository): forms,
// buttons, labels and editors over the WinForms controls they resemble. Written from the project's calls, not the
// vendor's code.

namespace DevExpress.XtraEditors
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.LookAndFeel;
    using DevExpress.Utils;
    using DevExpress.Utils.Menu;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Popup;
    using DevExpress.XtraEditors.Repository;

    public delegate void ConvertEditValueEventHandler(object sender, ConvertEditValueEventArgs e);
    public delegate void LookUpCustomDrawCellEventHandler(object sender, LookUpCustomDrawCellArgs e);

    public enum ImageLocation { Squeeze }

    public class XtraForm : Form
    {
        private bool closeBox = true;
        private bool hidControlBox;

        public XtraForm() => IconOptions = new FormIconOptions(this);

        /// <summary>False hides the close button (with the whole control box); true brings it back.</summary>
        public bool CloseBox
        {
            get => closeBox;
            set
            {
                if (closeBox == value)
                {
                    return;
                }
                closeBox = value;
                if (!value && ControlBox)
                {
                    // Unlike DevExpress, which removes only the close button, false here clears
                    // ControlBox too. hidControlBox marks that this setter did so, so true
                    // restores the box only in that case and leaves alone one the caller turned
                    // off.
                    hidControlBox = true;
                    ControlBox = false;
                }
                else if (value && hidControlBox)
                {
                    hidControlBox = false;
                    ControlBox = true;
                }
            }
        }

        public FormIconOptions IconOptions { get; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();

        /// <summary>Set only when it changes: Mono stops drawing the caption and border of a non-top-level form
        /// whose border style is set (even to the same value) once its window exists.</summary>
        public new FormBorderStyle FormBorderStyle
        {
            get => base.FormBorderStyle;
            set
            {
                if (base.FormBorderStyle != value)
                {
                    base.FormBorderStyle = value;
                }
            }
        }

        /// <summary>Draws the form with its child windows as they are on screen, as Windows does (Mono's draws the form alone).</summary>
        public new void DrawToBitmap(Bitmap bitmap, Rectangle targetBounds)
        {
            base.DrawToBitmap(bitmap, targetBounds);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.IntersectClip(targetBounds);
                g.TranslateTransform(targetBounds.X, targetBounds.Y);
                DrawChildren(this, g);
            }
        }

        private void DrawChildren(Control parent, Graphics g)
        {
            for (int i = parent.Controls.Count - 1; i >= 0; i--) // the bottom of the z-order first
            {
                Control child = parent.Controls[i];
                if (!child.Visible || !child.IsHandleCreated)
                {
                    continue;
                }
                Point origin = parent.PointToClient(child.PointToScreen(Point.Empty)); // its client area, inside any border
                var client = new Rectangle(Point.Empty, child.ClientSize);
                DrawFrame(child, g, new Rectangle(origin, child.ClientSize));
                var state = g.Save();
                g.TranslateTransform(origin.X, origin.Y);
                g.IntersectClip(client);
                var e = new PaintEventArgs(g, client);
                InvokePaintBackground(child, e);
                InvokePaint(child, e);
                DrawChildren(child, g);
                g.Restore(state);
            }
        }

        /// <summary>A child's border (and a form's caption) around its client area, drawn plainly.</summary>
        private static void DrawFrame(Control child, Graphics g, Rectangle client)
        {
            Rectangle bounds = child.Bounds;
            if (bounds == client)
            {
                return;
            }
            using (var frame = new Region(bounds))
            {
                frame.Exclude(client);
                g.FillRegion(SystemBrushes.ControlDark, frame);
            }
            int border = client.Left - bounds.Left;
            if (child is Form && client.Top - bounds.Top > border)
            {
                var caption = Rectangle.FromLTRB(client.Left, bounds.Top + border, client.Right, client.Top - border);
                g.FillRectangle(SystemBrushes.ActiveCaption, caption);
                TextRenderer.DrawText(g, child.Text, SystemFonts.CaptionFont, caption, SystemColors.ActiveCaptionText, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            }
        }
    }

    public class FormIconOptions
    {
        private readonly Form form;

        internal FormIconOptions(Form form) => this.form = form;

        public bool ShowIcon
        {
            get { return form.ShowIcon; }
            set { form.ShowIcon = value; }
        }
    }

    public class XtraUserControl : UserControl
    {
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
    }

    public class XtraPanel : Panel { }
    public class SimpleButton : Button { }

    public class LabelControl : Label
    {
        public LabelControl() => AutoSize = true; // sized to its text, as the label control is by default

        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public class ListBoxControl : ListBox { }

    /// <summary>A panel with its Text drawn as a caption bar above the content.</summary>
    public class GroupControl : Panel, ISupportInitialize
    {
        public GroupControl()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            UpdatePadding();
        }

        /// <summary>
        /// Stored but never read by OnPaint, which always draws the same caption bar; in DevExpress
        /// the style changes how the caption is drawn.
        /// </summary>
        public GroupStyle GroupStyle { get; set; }
        private int CaptionHeight => Font.Height + 6;

        public void BeginInit() { }
        public void EndInit() { }
        private void UpdatePadding() => Padding = new Padding(2, CaptionHeight + 1, 2, 2);

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            UpdatePadding();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var caption = new Rectangle(0, 0, Width, CaptionHeight);
            e.Graphics.FillRectangle(SystemBrushes.ControlLight, caption);
            TextRenderer.DrawText(e.Graphics, Text, Font, Rectangle.Inflate(caption, -4, 0), ForeColor,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
        }
    }

    /// <summary>
    /// SplitContainerControl over a SplitContainer. Horizontal (default) puts the panels side by side.
    /// SplitterPosition is the size of the fixed panel (Panel1 unless FixedPanel says Panel2).
    /// </summary>
    public class SplitContainerControl : Control, ISupportInitialize
    {
        private readonly SplitContainer split = new SplitContainer();
        private SplitFixedPanel fixedPanel = SplitFixedPanel.Panel1;
        private int position = -1;
        private bool applying;

        public SplitContainerControl()
        {
            split.Dock = DockStyle.Fill;
            split.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            Panel1 = new SplitGroupPanel { Dock = DockStyle.Fill };
            Panel2 = new SplitGroupPanel { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(Panel1);
            split.Panel2.Controls.Add(Panel2);
            split.SplitterMoved += Split_SplitterMoved;
            Controls.Add(split);
        }

        public SplitFixedPanel FixedPanel
        {
            get => fixedPanel;
            set
            {
                fixedPanel = value;
                split.FixedPanel = value == SplitFixedPanel.Panel2
                    ? System.Windows.Forms.FixedPanel.Panel2
                    : System.Windows.Forms.FixedPanel.Panel1;
                ApplyPosition();
            }
        }

        public bool Horizontal
        {
            get => split.Orientation == Orientation.Vertical;
            set
            {
                split.Orientation = value ? Orientation.Vertical : Orientation.Horizontal;
                ApplyPosition();
            }
        }

        public SplitGroupPanel Panel1 { get; }
        public SplitGroupPanel Panel2 { get; }

        public int SplitterPosition
        {
            get => position >= 0 ? position : CurrentPosition();
            set
            {
                position = value;
                ApplyPosition();
            }
        }

        /// <summary>Raised when the user moves the splitter.</summary>
        public event EventHandler SplitterMoved;

        public void BeginInit() { }
        public void EndInit() => ApplyPosition();

        private int Extent => split.Orientation == Orientation.Vertical ? split.Width : split.Height;

        private int CurrentPosition()
        {
            return fixedPanel == SplitFixedPanel.Panel2 ? Extent - split.SplitterDistance - split.SplitterWidth : split.SplitterDistance;
        }

        private void ApplyPosition()
        {
            int room = Extent - split.SplitterWidth - split.Panel2MinSize;
            if (position < 0 || room <= split.Panel1MinSize)
            {
                return;
            }
            int distance = fixedPanel == SplitFixedPanel.Panel2 ? Extent - position - split.SplitterWidth : position;
            applying = true;
            try
            {
                split.SplitterDistance = Math.Max(split.Panel1MinSize, Math.Min(room, distance));
            }
            catch (Exception)
            {
                // the size is still being laid out; the next resize applies the position
            }
            finally
            {
                applying = false;
            }
        }

        private void Split_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (applying)
            {
                return;
            }
            position = CurrentPosition();
            SplitterMoved?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ApplyPosition();
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            PerformLayout(); // a size set while the layout was suspended (ResumeLayout(false)) is laid out now
            ApplyPosition();
        }
    }

    public enum SplitFixedPanel { Panel1, Panel2 }

    public class SplitGroupPanel : Panel { }

    public static class XtraMessageBox
    {
        /// <summary>
        /// Each overload shows the plain WinForms MessageBox with the same arguments, not the
        /// skinned DevExpress dialog, so no look and feel applies.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption) => MessageBox.Show(owner, text, caption);

        public static DialogResult Show(string text, string caption) => MessageBox.Show(text, caption);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(text, caption, buttons);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            => MessageBox.Show(text, caption, buttons, icon);
    }

    /// <summary>
    /// An editor over an inner WinForms control (a TextBox unless a derived editor makes another).
    /// EditValue is what the editor holds; the text shown is it formatted by FormatEditValue, and text typed is
    /// parsed back by ParseEditValue.
    /// </summary>
    public class BaseEdit : Control
    {
        private object value;
        private bool showing;

        public BaseEdit()
        {
            Editor = CreateEditor();
            Editor.Dock = DockStyle.Fill;
            Editor.TextChanged += (s, e) => OnEditorTextChanged();
            Editor.KeyDown += (s, e) => OnKeyDown(e);
            Editor.KeyUp += (s, e) => OnKeyUp(e);
            Editor.KeyPress += (s, e) => OnKeyPress(e);
            Editor.MouseDown += (s, e) => OnMouseDown(ControlTree.Translate(this, Editor, e));
            Editor.MouseUp += (s, e) => OnMouseUp(ControlTree.Translate(this, Editor, e));
            Controls.Add(Editor);
        }

        internal Control Editor { get; }

        /// <summary>The repository item whose settings apply to this editor, if it has one.</summary>
        internal virtual RepositoryItem Repository => null;

        public object EditValue
        {
            get => value;
            set
            {
                ShowValue(value);
                SetValue(value);
            }
        }

        public override string Text
        {
            get { return Editor != null ? Editor.Text : base.Text; }
            set
            {
                if (Editor != null)
                {
                    Editor.Text = value;
                }
                else
                {
                    base.Text = value;
                }
            }
        }

        public event EventHandler EditValueChanged;
        public event ConvertEditValueEventHandler FormatEditValue;
        public event ConvertEditValueEventHandler ParseEditValue;

        internal virtual Control CreateEditor() => new TextBox();

        internal void SetValue(object newValue)
        {
            if (Equals(value, newValue))
            {
                return;
            }
            value = newValue;
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }

        internal virtual void ShowValue(object newValue)
        {
            var args = new ConvertEditValueEventArgs(newValue);
            FormatEditValue?.Invoke(this, args);
            showing = true;
            try
            {
                Editor.Text = Convert.ToString(args.Handled ? args.Value : newValue);
            }
            finally
            {
                showing = false;
            }
        }

        internal virtual void OnEditorTextChanged()
        {
            OnTextChanged(EventArgs.Empty);
            if (showing)
            {
                return;
            }
            var args = new ConvertEditValueEventArgs(Editor.Text);
            ParseEditValue?.Invoke(this, args);
            SetValue(args.Handled ? args.Value : Editor.Text);
        }

        /// <summary>
        /// Only ReadOnly and a memo's UseReadOnlyAppearance reach the inner text box; other
        /// settings of a text repository item have no effect here, whereas DevExpress applies them
        /// to the editor.
        /// </summary>
        internal virtual void ApplyProperties()
        {
            var textBox = Editor as TextBoxBase;
            if (textBox == null || Repository == null)
            {
                return;
            }
            textBox.ReadOnly = Repository.ReadOnly;
            var memo = Repository as RepositoryItemMemoEdit;
            if (memo != null && !memo.UseReadOnlyAppearance)
            {
                textBox.BackColor = SystemColors.Window;
            }
        }

        public override void Refresh()
        {
            ShowValue(value);
            base.Refresh();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Editor.Focus();
        }

        public override Color BackColor
        {
            get => base.BackColor;
            set
            {
                base.BackColor = value;
                Editor.BackColor = value;
            }
        }
    }

    public class TextEdit : BaseEdit
    {
        public void SelectAll() => (Editor as TextBoxBase)?.SelectAll();
    }

    /// <summary>
    /// Draws no editor buttons beside the text box, unlike DevExpress, and has no Properties, so
    /// the Buttons and ButtonClick of a RepositoryItemButtonEdit are never wired to it.
    /// </summary>
    public class ButtonEdit : TextEdit { }

    /// <summary>A multiline TextBox; its context menu raises Properties.BeforeShowMenu before it opens.</summary>
    public class MemoEdit : TextEdit
    {
        public MemoEdit()
        {
            Properties = new RepositoryItemMemoEdit { Owner = this };
            var box = (TextBox)Editor;
            var menu = new ContextMenuStrip();
            menu.Opening += (s, e) =>
            {
                menu.Items.Clear();
                menu.Items.Add("Cut", null, (o, a) => box.Cut()).Enabled = !box.ReadOnly && box.SelectionLength > 0;
                menu.Items.Add("Copy", null, (o, a) => box.Copy()).Enabled = box.SelectionLength > 0;
                menu.Items.Add("Paste", null, (o, a) => box.Paste()).Enabled = !box.ReadOnly;
                menu.Items.Add("Select All", null, (o, a) => box.SelectAll());
                Properties.OnBeforeShowMenu(this, new BeforeShowMenuEventArgs(new DXPopupMenu(menu.Items)));
                e.Cancel = menu.Items.Count == 0;
            };
            box.ContextMenuStrip = menu;
        }

        public string[] Lines
        {
            get { return ((TextBox)Editor).Lines; }
            set { ((TextBox)Editor).Lines = value; }
        }

        public RepositoryItemMemoEdit Properties { get; }
        internal override RepositoryItem Repository => Properties;

        internal override Control CreateEditor()
        {
            return new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true };
        }
    }

    /// <summary>
    /// A drop-down list (ComboBox) of the items of Properties.DataSource, each shown by its DisplayMember.
    /// EditValue is the chosen item itself; NullText shows when none is chosen.
    /// </summary>
    public class LookUpEdit : ButtonEdit
    {
        private bool loading;

        public LookUpEdit()
        {
            Properties = new RepositoryItemLookUpEdit { Owner = this };
            Combo.SelectedIndexChanged += (s, e) =>
            {
                if (!loading)
                {
                    SetValue(Combo.SelectedIndex >= 0 ? Combo.SelectedItem : null);
                }
            };
            Combo.DrawItem += Combo_DrawItem;
            Combo.DropDown += (s, e) => ApplyProperties();   // the data source may have grown since it was set
        }

        public int ItemIndex
        {
            get { return Combo.SelectedIndex; }
            set { Combo.SelectedIndex = value >= 0 && value < Combo.Items.Count ? value : -1; }
        }

        public RepositoryItemLookUpEdit Properties { get; }
        internal override RepositoryItem Repository => Properties;
        private ComboBox Combo => (ComboBox)Editor;

        /// <summary>Raised for each item drawn in the drop-down list; DisplayText is what is drawn.</summary>
        public event LookUpCustomDrawCellEventHandler CustomDrawCell;

        public object GetSelectedDataRow() => Combo.SelectedIndex >= 0 ? Combo.SelectedItem : null;

        internal override Control CreateEditor()
        {
            return new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DrawMode = DrawMode.OwnerDrawFixed };
        }

        internal override void ShowValue(object newValue)
        {
            ApplyProperties(); // the items its data source holds now (a list may have grown since it was set)
            loading = true;
            try
            {
                Combo.SelectedIndex = newValue == null ? -1 : Combo.Items.IndexOf(newValue);
            }
            finally
            {
                loading = false;
            }
        }

        internal override void OnEditorTextChanged() => OnTextChanged(EventArgs.Empty);

        internal override void ApplyProperties()
        {
            loading = true;
            try
            {
                Combo.BeginUpdate();
                Combo.Items.Clear();
                var items = Properties.DataSource as IEnumerable;
                if (items != null)
                {
                    foreach (object item in items)
                    {
                        if (item != null)
                        {
                            Combo.Items.Add(item);
                        }
                    }
                }
                Combo.DisplayMember = Properties.DisplayMember ?? string.Empty;
                Combo.EndUpdate();
                Combo.SelectedIndex = EditValue == null ? -1 : Combo.Items.IndexOf(EditValue);
            }
            finally
            {
                loading = false;
            }
            Combo.Invalidate();
        }

        private string DisplayText(object item)
        {
            string member = Properties.DisplayMember;
            PropertyDescriptor property = string.IsNullOrEmpty(member) ? null : TypeDescriptor.GetProperties(item).Find(member, true);
            return Convert.ToString(property != null ? property.GetValue(item) : item);
        }

        private void Combo_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            string text = Properties.NullText ?? string.Empty;
            if (e.Index >= 0 && e.Index < Combo.Items.Count)
            {
                object item = Combo.Items[e.Index];
                text = DisplayText(item);
                // Raised only for rows of the open list, not for the edit box, and the handler can
                // only swap the text; DevExpress's arguments also let it paint the cell.
                if ((e.State & DrawItemState.ComboBoxEdit) == 0)
                {
                    var args = new LookUpCustomDrawCellArgs(item, text);
                    CustomDrawCell?.Invoke(this, args);
                    text = args.DisplayText;
                }
            }
            TextRenderer.DrawText(e.Graphics, text, Combo.Font, e.Bounds, e.ForeColor,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            e.DrawFocusRectangle();
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    using System;
    using System.Collections.Generic;
    using DevExpress.Utils.Menu;

    public delegate void BeforeShowMenuEventHandler(object sender, BeforeShowMenuEventArgs e);
    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public enum BorderStyles { Default, Simple }

    public enum ButtonPredefines { Glyph, Ellipsis, Combo }

    public class BeforeShowMenuEventArgs : EventArgs
    {
        internal BeforeShowMenuEventArgs(DXPopupMenu menu) => Menu = menu;

        public DXPopupMenu Menu { get; }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        internal ButtonPressedEventArgs(EditorButton button) => Button = button;

        internal EditorButton Button { get; }
    }

    public class ConvertEditValueEventArgs : EventArgs
    {
        internal ConvertEditValueEventArgs(object value) => Value = value;

        public bool Handled { get; set; }
        public object Value { get; set; }
    }

    public class CustomDisplayTextEventArgs : EventArgs
    {
        internal CustomDisplayTextEventArgs(object value, string displayText)
        {
            Value = value;
            DisplayText = displayText;
        }

        public string DisplayText { get; set; }
        public object Value { get; }
    }

    public class EditorButton
    {
        public EditorButton()
            : this(ButtonPredefines.Ellipsis)
        {
        }

        public EditorButton(ButtonPredefines kind) => Kind = kind;

        internal ButtonPredefines Kind { get; }
    }

    public class EditorButtonCollection
    {
        internal readonly List<EditorButton> List = new List<EditorButton>();

        public void AddRange(EditorButton[] buttons) => List.AddRange(buttons);
    }

    public class ComboBoxItemCollection
    {
        internal readonly List<object> List = new List<object>();

        public int Count => List.Count;
        public object this[int index] => List[index];

        public int Add(object item)
        {
            List.Add(item);
            return List.Count - 1;
        }
    }

    public class LookUpColumnInfo
    {
        public LookUpColumnInfo(string fieldName, string caption)
        {
            FieldName = fieldName;
            Caption = caption;
        }

        internal string FieldName { get; }
        internal string Caption { get; }
    }

    public class LookUpColumnInfoCollection
    {
        internal readonly List<LookUpColumnInfo> List = new List<LookUpColumnInfo>();

        public void AddRange(LookUpColumnInfo[] columns) => List.AddRange(columns);
    }
}

namespace DevExpress.XtraEditors.Popup
{
    using System;

    public class LookUpCustomDrawCellArgs : EventArgs
    {
        internal LookUpCustomDrawCellArgs(object rowKey, string displayText)
        {
            RowKey = rowKey;
            DisplayText = displayText;
        }

        public string DisplayText { get; set; }
        public object RowKey { get; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using DevExpress.Utils;
    using DevExpress.XtraEditors.Controls;

    /// <summary>Editor settings; when the item belongs to an editor, changes apply to it.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        private bool readOnly;

        public string Name { get; set; }

        public bool ReadOnly
        {
            get => readOnly;
            set
            {
                readOnly = value;
                Changed();
            }
        }

        internal BaseEdit Owner { get; set; }

        public void BeginInit() { }
        public void EndInit() => Changed();
        internal void Changed() => Owner?.ApplyProperties();
    }

    public class RepositoryItemTextEdit : RepositoryItem { }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();

        public event ButtonPressedEventHandler ButtonClick;

        internal void OnButtonClick(BaseEdit editor)
        {
            // Reports the first button in Buttons whatever was clicked, or null when there is
            // none, whereas DevExpress reports the button that was pressed.
            EditorButton button = Buttons.List.Count > 0 ? Buttons.List[0] : null;
            ButtonClick?.Invoke(editor, new ButtonPressedEventArgs(button));
        }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
    }

    public class RepositoryItemLookUpEdit : RepositoryItemButtonEdit
    {
        private object dataSource;
        private string displayMember;
        private string nullText;

        /// <summary>
        /// Stored only, so no key here clears the value; in DevExpress, True lets the user reset it
        /// with Ctrl+Delete or Ctrl+0.
        /// </summary>
        public DefaultBoolean AllowNullInput { get; set; }
        /// <summary>
        /// These columns and the Show flags below are stored but never shown. The drop-down lists
        /// one DisplayMember text per item, not the multi-column popup with header, footer and grid
        /// lines that DevExpress builds from them.
        /// </summary>
        public LookUpColumnInfoCollection Columns { get; } = new LookUpColumnInfoCollection();

        public object DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                Changed();
            }
        }

        public string DisplayMember
        {
            get => displayMember;
            set
            {
                displayMember = value;
                Changed();
            }
        }

        public string NullText
        {
            get => nullText;
            set
            {
                nullText = value;
                Changed();
            }
        }

        public bool ShowFooter { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowLines { get; set; }
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        private bool useReadOnlyAppearance = true;

        public bool UseReadOnlyAppearance
        {
            get => useReadOnlyAppearance;
            set
            {
                useReadOnlyAppearance = value;
                Changed();
            }
        }

        public event BeforeShowMenuEventHandler BeforeShowMenu;

        internal void OnBeforeShowMenu(BaseEdit editor, BeforeShowMenuEventArgs e) => BeforeShowMenu?.Invoke(editor, e);
    }

    public class RepositoryItemCollection
    {
        internal readonly List<RepositoryItem> List = new List<RepositoryItem>();

        public void AddRange(RepositoryItem[] items) => List.AddRange(items);
    }
}
