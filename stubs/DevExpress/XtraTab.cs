// Stand-in for the DevExpress WinForms toolkit (DevExpress.XtraTab, .ViewInfo, DevExpress.XtraTabbedMdi): tab pages
// as plain panels, and the header geometry that the inline rename reads. Written from the project's calls, not the
// vendor's code.

namespace DevExpress.XtraTab
{
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.XtraTab.ViewInfo;

    public interface IXtraTabPage { }

    /// <summary>A page as a panel; its header (read by reflection as PageViewInfo) is a strip along its top edge.</summary>
    public class XtraTabPage : Panel, IXtraTabPage
    {
        internal BaseTabPageViewInfo PageViewInfo => new BaseTabPageViewInfo(this, new Rectangle(Left, Top, Width, Font.Height + 8));
    }
}

namespace DevExpress.XtraTab.ViewInfo
{
    using System.Collections;
    using System.Drawing;

    public class BaseTabControlViewInfo
    {
        internal BaseTabControlViewInfo(BaseTabHeaderViewInfo headerInfo) => HeaderInfo = headerInfo;

        public BaseTabHeaderViewInfo HeaderInfo { get; }
    }

    public class BaseTabHeaderViewInfo
    {
        internal BaseTabHeaderViewInfo(IEnumerable visiblePages) => VisiblePages = visiblePages;

        public IEnumerable VisiblePages { get; }
    }

    public class BaseTabPageViewInfo
    {
        internal BaseTabPageViewInfo(IXtraTabPage page, Rectangle bounds)
        {
            Page = page;
            Bounds = bounds;
        }

        public Rectangle Bounds { get; }
        public IXtraTabPage Page { get; }
    }
}

namespace DevExpress.XtraTabbedMdi
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using DevExpress.XtraTab;
    using DevExpress.XtraTab.ViewInfo;

    /// <summary>The tab of an MDI child form; its Text is the form's.</summary>
    public class XtraMdiTabPage : IXtraTabPage
    {
        private readonly Form form;

        internal XtraMdiTabPage(XtraTabbedMdiManager tabControl, Form form)
        {
            TabControl = tabControl;
            this.form = form;
        }

        public Form MdiChild => form;
        public XtraTabbedMdiManager TabControl { get; }

        public string Text
        {
            get { return form.Text; }
            set { form.Text = value; }
        }
    }

    public class XtraMdiTabPageCollection : List<XtraMdiTabPage>
    {
        public XtraMdiTabPage this[Form form] => Find(p => p.MdiChild == form);
    }

    /// <summary>A page per MDI child of MdiParent; their headers lie side by side along the top of its MDI client area.</summary>
    public class XtraTabbedMdiManager : Component
    {
        private const int HeaderWidth = 120;
        private Form mdiParent;

        public XtraMdiTabPageCollection Pages { get; } = new XtraMdiTabPageCollection();
        public Control OwnerControl { get; internal set; }

        public Form MdiParent
        {
            get => mdiParent;
            set
            {
                mdiParent = value;
                OwnerControl = value?.Controls.OfType<MdiClient>().FirstOrDefault();
                Pages.Clear();
                if (OwnerControl == null)
                {
                    return;
                }
                Pages.AddRange(value.MdiChildren.Select(f => new XtraMdiTabPage(this, f)));
                OwnerControl.ControlAdded += (s, e) => Pages.Add(new XtraMdiTabPage(this, (Form)e.Control));
                OwnerControl.ControlRemoved += (s, e) => Pages.RemoveAll(p => p.MdiChild == e.Control);
            }
        }

        public BaseTabControlViewInfo ViewInfo
        {
            get
            {
                int height = (OwnerControl?.Font ?? Control.DefaultFont).Height + 8;
                IEnumerable<BaseTabPageViewInfo> pages =
                    Pages.Select((p, i) => new BaseTabPageViewInfo(p, new Rectangle(i * HeaderWidth, 0, HeaderWidth, height)));
                return new BaseTabControlViewInfo(new BaseTabHeaderViewInfo(pages.ToList()));
            }
        }
    }
}
