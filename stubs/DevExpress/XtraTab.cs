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

        public XtraTabbedMdiManager TabControl { get; }

        public string Text
        {
            get { return form.Text; }
            set { form.Text = value; }
        }
    }

    /// <summary>Holds the pages given to it; their headers lie side by side along the top of the owner control.</summary>
    public class XtraTabbedMdiManager : Component
    {
        private const int HeaderWidth = 120;

        internal List<XtraMdiTabPage> Pages { get; } = new List<XtraMdiTabPage>();
        public Control OwnerControl { get; internal set; }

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
