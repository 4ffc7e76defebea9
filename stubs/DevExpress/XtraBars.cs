// Stand-in for the DevExpress WinForms toolkit (DevExpress.XtraBars, .Docking, .Painters): bar items shown as
// ContextMenuStrip items. Written from the project's calls, not the vendor's code.

namespace DevExpress.XtraBars
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.Utils.Menu;
    using DevExpress.XtraBars.Docking;
    using DevExpress.XtraEditors.Controls;

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
    public delegate void QueryShowPopupMenuEventHandler(object sender, QueryShowPopupMenuEventArgs e);

    /// <summary>
    /// DevExpress's BarDockStyle also has Bottom, Left, Right, None and Standalone, but this stub
    /// defines only Top.
    /// </summary>
    public enum BarDockStyle { Top }

    /// <summary>
    /// The DevExpress enum also has OnlyInCustomizing and OnlyInRuntime, but only Always and Never
    /// exist here.
    /// </summary>
    public enum BarItemVisibility { Always, Never }

    /// <summary>
    /// DevExpress's BarStaticItemSize also offers Content and Spring, but only None exists in this
    /// stub.
    /// </summary>
    public enum BarStaticItemSize { None }

    public class ItemClickEventArgs : EventArgs
    {
        internal ItemClickEventArgs(BarItem item) => Item = item;

        public BarItem Item { get; }
    }

    public class QueryShowPopupMenuEventArgs : CancelEventArgs
    {
        internal QueryShowPopupMenuEventArgs(Control control, Point position)
        {
            Control = control;
            Position = position;
        }

        public Control Control { get; }

        /// <summary>Where the menu is to show, in screen coordinates.</summary>
        public Point Position { get; }
    }

    public class BarShortcut
    {
        public BarShortcut(Keys key) => Key = key;

        internal Keys Key { get; }
    }

    public class BarItem : Component
    {
        public string Caption { get; set; }
        public bool Enabled { get; set; } = true;
        public int Id { get; set; }
        public BarShortcut ItemShortcut { get; set; }
        public string Name { get; set; }
        public DefaultBoolean ShowItemShortcut { get; set; } = DefaultBoolean.True;
        public object Tag { get; set; }
        public BarItemVisibility Visibility { get; set; } = BarItemVisibility.Always;

        public event ItemClickEventHandler ItemClick;

        /// <summary>What a click on the item's menu entry does.</summary>
        internal virtual void OnClick() => ItemClick?.Invoke(this, new ItemClickEventArgs(this));
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonItem() { }

        public BarButtonItem(BarManager manager, string caption)
        {
            Caption = caption;
            manager?.Items.Add(this);
        }
    }

    public class BarCheckItem : BarItem
    {
        private bool isChecked;

        /// <summary>Raised whenever Checked changes, by a click or by code.</summary>
        public event ItemClickEventHandler CheckedChanged;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                CheckedChanged?.Invoke(this, new ItemClickEventArgs(this));
            }
        }

        internal override void OnClick()
        {
            Checked = !Checked;
            base.OnClick();
        }
    }

    /// <summary>A text item; its look settings are stored only.</summary>
    public class BarStaticItem : BarItem
    {
        public DefaultBoolean AllowHtmlText { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public BarStaticItemSize AutoSize { get; set; }
        public BorderStyles Border { get; set; }
        public Font Font { get; } = Control.DefaultFont;
        public StateAppearances ItemAppearance { get; } = new StateAppearances();
        public StringAlignment TextAlignment { get; set; }
        public int Width { get; set; }
    }

    public class BarSubItem : BarItem
    {
        public BarSubItem() => LinksPersistInfo = new LinksInfo(Links);

        public LinksInfo LinksPersistInfo { get; }
        internal BarItemLinkCollection Links { get; } = new BarItemLinkCollection();
        public BarItemLinkCollection ItemLinks => Links;

        public BarItemLink AddItem(BarItem item) => Links.Add(item);
    }

    public class BarItemLink
    {
        internal BarItemLink(BarItem item) => Item = item;

        public bool BeginGroup { get; set; }
        public BarItem Item { get; }
        public bool Visible { get; set; } = true;
    }

    public class BarItemLinkCollection : IEnumerable
    {
        internal readonly List<BarItemLink> List = new List<BarItemLink>();

        public BarItemLink Add(BarItem item)
        {
            var link = new BarItemLink(item);
            List.Add(link);
            return link;
        }

        public void Clear() => List.Clear();

        public IEnumerator GetEnumerator() => List.ToArray().GetEnumerator();
    }

    public class LinkPersistInfo
    {
        private readonly bool beginGroup;

        public LinkPersistInfo(BarItem item)
            : this(item, false)
        {
        }

        public LinkPersistInfo(BarItem item, bool beginGroup)
        {
            Item = item;
            this.beginGroup = beginGroup;
        }

        public BarItem Item { get; }

        /// <summary>The link made in the owner's links when the info was added to it.</summary>
        public BarItemLink Link { get; private set; }

        internal void CreateLink(BarItemLinkCollection links)
        {
            Link = links.Add(Item);
            Link.BeginGroup = beginGroup;
        }
    }

    /// <summary>The designer's list of links; adding to it adds the links to the owner.</summary>
    public class LinksInfo : IEnumerable
    {
        private readonly List<LinkPersistInfo> list = new List<LinkPersistInfo>();
        private readonly BarItemLinkCollection links;

        internal LinksInfo(BarItemLinkCollection links) => this.links = links;

        public int Count => list.Count;

        public void AddRange(LinkPersistInfo[] infos)
        {
            foreach (LinkPersistInfo info in infos)
            {
                list.Add(info);
                info.CreateLink(links);
            }
        }

        /// <summary>Forgets the designer's list; the links made from it stay in the owner, as in DevExpress.</summary>
        public void Clear()
        {
            list.Clear();
        }

        public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();
    }

    public class BarOptions
    {
        public bool MultiLine { get; set; }
        public bool UseWholeRow { get; set; }
    }

    /// <summary>A toolbar's settings; bars are not drawn.</summary>
    public class Bar
    {
        public string BarName { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarDockStyle DockStyle { get; set; }
        public BarOptions OptionsBar { get; } = new BarOptions();
    }

    public class Bars
    {
        internal readonly List<Bar> List = new List<Bar>();

        public void AddRange(Bar[] bars) => List.AddRange(bars);
    }

    public class BarManagerItems
    {
        internal readonly List<BarItem> List = new List<BarItem>();

        public void AddRange(BarItem[] items) => List.AddRange(items);
        internal void Add(BarItem item) => List.Add(item);
    }

    /// <summary>Where bars would dock: a zero-size control.</summary>
    public class BarDockControl : Control
    {
        /// <summary>
        /// This control stays at zero size and never holds bars, unlike the DevExpress dock
        /// control, which sizes itself to the bars docked in it.
        /// </summary>
        public BarDockControl() => Size = Size.Empty;

        public BarManager Manager { get; set; }
    }

    public class BarDockControls
    {
        internal readonly List<BarDockControl> List = new List<BarDockControl>();

        public void Add(BarDockControl control) => List.Add(control);
    }

    public class BarAndDockingController : Component { }

    public class BarManagerProperties
    {
        public BarManagerProperties(BarAndDockingController controller) => Controller = controller;

        internal BarAndDockingController Controller { get; }
    }

    public class BarManager : Component, IDXMenuManager, ISupportInitialize
    {
        private sealed class Registration
        {
            internal BarManager Manager;
            internal PopupMenu Menu;
        }

        private static readonly ConditionalWeakTable<Control, Registration> Registrations =
            new ConditionalWeakTable<Control, Registration>();
        private static readonly ConditionalWeakTable<Control, object> Hooked = new ConditionalWeakTable<Control, object>();
        private BarAndDockingController controller;
        private BarManagerProperties properties;
        private Control form;

        public BarManager() { }

        public BarManager(IContainer container)
        {
            container?.Add(this);
        }

        public Bars Bars { get; } = new Bars();
        public BarDockControls DockControls { get; } = new BarDockControls();
        public DockManager DockManager { get; set; }
        public Control Form
        {
            get => form;
            set
            {
                form = value;
                ShortcutFilter.Add(this);
            }
        }

        public BarManagerItems Items { get; } = new BarManagerItems();
        public Bar MainMenu { get; set; }
        public int MaxItemId { get; set; }
        public bool ShowFullMenus { get; set; }
        public bool ShowScreenTipsInMenus { get; set; }

        /// <summary>Raised before a menu set with SetPopupContextMenu shows; Cancel keeps it hidden.</summary>
        public event QueryShowPopupMenuEventHandler QueryShowPopupMenu;

        /// <summary>
        /// These are empty here, whereas in DevExpress BeginInit and EndInit bracket designer
        /// initialization so that the settings are applied together at EndInit.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }
        /// <summary>
        /// These are empty in this stub, whereas in DevExpress BeginUpdate suspends bar layout and
        /// repainting until the matching EndUpdate.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }

        public BarAndDockingController GetController() => controller ?? (controller = new BarAndDockingController());
        public int GetNewItemId() => MaxItemId++;

        protected virtual BarManagerProperties GetProperties()
            => properties ?? (properties = new BarManagerProperties(GetController()));

        /// <summary>A right-click on the control, or on a child without a menu of its own, shows the menu.</summary>
        public void SetPopupContextMenu(Control control, PopupMenu menu)
        {
            if (control == null)
            {
                return;
            }
            Registrations.Remove(control);
            if (menu == null)
            {
                return;
            }
            Registrations.Add(control, new Registration { Manager = this, Menu = menu });
            ControlTree.Hook(control, c => c.MouseUp += OnContextMouseUp, Hooked);
        }

        private static void OnContextMouseUp(object sender, MouseEventArgs e)
        {
            var source = sender as Control;
            if (e.Button != MouseButtons.Right || source == null)
            {
                return;
            }
            Control child = source.GetChildAtPoint(e.Location);
            if (child != null && child.Visible)
            {
                // the child under the mouse raises its own event (wrapped controls relay theirs)
                return;
            }
            for (Control c = source; c != null; c = c.Parent)
            {
                Registration registration;
                if (Registrations.TryGetValue(c, out registration))
                {
                    var args = new QueryShowPopupMenuEventArgs(c, source.PointToScreen(e.Location));
                    registration.Manager.QueryShowPopupMenu?.Invoke(registration.Manager, args);
                    if (!args.Cancel)
                    {
                        registration.Menu.ShowPopup(args.Position);
                    }
                    return;
                }
                if (c.ContextMenuStrip != null)
                {
                    return;
                }
            }
        }
    }

    /// <summary>Fires the items' shortcuts, as DevExpress does for the items of a manager's form.</summary>
    internal sealed class ShortcutFilter : IMessageFilter
    {
        private static readonly List<WeakReference<BarManager>> Managers = new List<WeakReference<BarManager>>();
        private static bool added;

        internal static void Add(BarManager manager)
        {
            Managers.Add(new WeakReference<BarManager>(manager));
            if (!added)
            {
                added = true;
                Application.AddMessageFilter(new ShortcutFilter());
            }
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != 0x100 && m.Msg != 0x104) // WM_KEYDOWN, WM_SYSKEYDOWN
            {
                return false;
            }
            Keys keys = ((Keys)(int)m.WParam & Keys.KeyCode) | Control.ModifierKeys;
            Control target = Control.FromChildHandle(m.HWnd);
            Managers.RemoveAll(r => !r.TryGetTarget(out _));
            foreach (WeakReference<BarManager> reference in Managers.ToArray())
            {
                BarManager manager;
                reference.TryGetTarget(out manager);
                Control form = manager?.Form;
                if (form == null || !form.Visible)
                {
                    continue;
                }
                // the manager's form holds the focus, or (with no focus anywhere) is the active MDI child
                bool active = target != null ? form == target || form.Contains(target) : (form as Form)?.MdiParent?.ActiveMdiChild == form;
                if (!active)
                {
                    continue;
                }
                foreach (BarItem item in manager.Items.List)
                {
                    if (item.ItemShortcut != null && item.ItemShortcut.Key == keys && item.Enabled && item.Visibility != BarItemVisibility.Never)
                    {
                        item.OnClick(); // once: the message goes no further
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public class PopupMenu : Component, ISupportInitialize
    {
        private ContextMenuStrip strip;

        public PopupMenu(BarManager manager)
            : this((IContainer)null)
        {
            Manager = manager;
        }

        public PopupMenu(IContainer container)
        {
            LinksPersistInfo = new LinksInfo(ItemLinks);
            container?.Add(this);
        }

        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
        public LinksInfo LinksPersistInfo { get; }
        public BarManager Manager { get; set; }
        public string Name { get; set; }

        /// <summary>Raised before the menu shows; Cancel keeps it hidden.</summary>
        public event CancelEventHandler BeforePopup;
        public event EventHandler CloseUp;

        public void BeginInit() { }
        public void EndInit() { }
        public BarItemLink AddItem(BarItem item) => ItemLinks.Add(item);
        public void RemoveLink(BarItemLink link) => ItemLinks.List.Remove(link);

        /// <summary>Shows the links as a context menu at a screen point (returns at once).</summary>
        public void ShowPopup(Point position)
        {
            var args = new CancelEventArgs();
            BeforePopup?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }
            strip?.Dispose();
            strip = new ContextMenuStrip();
            Fill(strip.Items, ItemLinks.List);
            ContextMenuStrip shown = strip;
            // after the clicked item's ItemClick, as DevExpress raises them (Mono closes the strip before the item's Click)
            strip.Closed += (s, e) => shown.BeginInvoke(new Action(() => CloseUp?.Invoke(this, EventArgs.Empty)));
            if (strip.Items.Count == 0)
            {
                CloseUp?.Invoke(this, EventArgs.Empty);
                return;
            }
            strip.Show(position);
        }

        private static void Fill(ToolStripItemCollection items, IEnumerable<BarItemLink> links)
        {
            foreach (BarItemLink link in links)
            {
                BarItem item = link.Item;
                if (item == null || !link.Visible || item.Visibility == BarItemVisibility.Never)
                {
                    continue;
                }
                if (link.BeginGroup && items.Count > 0)
                {
                    items.Add(new ToolStripSeparator());
                }
                var entry = new ToolStripMenuItem(item.Caption) { Enabled = item.Enabled };
                var sub = item as BarSubItem;
                if (sub != null)
                {
                    Fill(entry.DropDownItems, sub.Links.List);
                }
                else if (!(item is BarStaticItem))
                {
                    var check = item as BarCheckItem;
                    entry.Checked = check != null && check.Checked;
                    if (item.ItemShortcut != null && item.ShowItemShortcut != DefaultBoolean.False)
                    {
                        entry.ShortcutKeyDisplayString = TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString(item.ItemShortcut.Key);
                    }
                    entry.Click += (s, e) => item.OnClick();
                }
                items.Add(entry);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                strip?.Dispose();
                strip = null;
            }
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.XtraBars.Docking
{
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows.Forms;
    using DevExpress.Utils.Menu;

    /// <summary>
    /// DevExpress's DockingStyle also has Top, Bottom, Left, Right and Fill, but only Float exists
    /// here.
    /// </summary>
    public enum DockingStyle { Float }

    public class DockManager : Component, ISupportInitialize
    {
        public DockManager(IContainer container)
        {
            container?.Add(this);
        }

        public ContainerControl Form { get; set; }
        public IDXMenuManager MenuManager { get; set; }
        public StringCollection TopZIndexControls { get; } = new StringCollection();

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A panel holding its content in a ControlContainer; not docked by a manager, so floating.</summary>
    public class DockPanel : Control
    {
        public DockPanel()
        {
            ControlContainer = new ControlContainer { Dock = DockStyle.Fill };
            Controls.Add(ControlContainer);
        }

        /// <summary>
        /// This is always null here, whereas in DevExpress it gives the selected child panel of a
        /// tabbed or split container panel.
        /// </summary>
        public DockPanel ActiveChild => null;
        public ControlContainer ControlContainer { get; }
        /// <summary>
        /// This is always Float in this stub, whereas a DevExpress DockPanel reports where it is
        /// actually docked, such as Top, Left or Fill.
        /// </summary>
        public new DockingStyle Dock => DockingStyle.Float;
    }

    public class ControlContainer : Panel { }
}

namespace DevExpress.XtraBars.Painters
{
    using System.Drawing;
    using DevExpress.Utils.Drawing;

    public static class PaintHelper
    {
        public static SizeF CalcTextSize(GraphicsCache cache, string text, Font font, int maxWidth, StringFormat format)
        {
            Graphics graphics = cache?.Graphics;
            if (graphics != null)
            {
                return graphics.MeasureString(text, font, maxWidth, format);
            }
            using (var bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                return g.MeasureString(text, font, maxWidth, format);
            }
        }
    }
}
