// Stand-in for the DevExpress WinForms toolkit (DevExpress.Utils, LookAndFeel, Skins, UserSkins and the
// namespaces the code only names in using directives). Written from the project's calls, not the vendor's code.

namespace DevExpress.LookAndFeel
{
    using System.Drawing;

    public static class LookAndFeelHelper
    {
        /// <summary>
        /// Returns the given color unchanged, whereas DevExpress resolves it against the active
        /// skin, so skin colors never show up here.
        /// </summary>
        public static Color GetSystemColor(UserLookAndFeel lookAndFeel, Color color) => color;
    }

    /// <summary>Look-and-feel settings: stored, they change nothing on screen.</summary>
    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new UserLookAndFeel();
        public bool UseDefaultLookAndFeel { get; set; } = true;
        public UserLookAndFeel ActiveLookAndFeel => UseDefaultLookAndFeel ? Default : this;
        internal string SkinName { get; private set; }

        public void SetSkinStyle(string skinName)
        {
            SkinName = skinName;
            UseDefaultLookAndFeel = false;
        }
    }
}

namespace DevExpress.Skins
{
    using System.Collections.Generic;
    using System.Reflection;

    public class SkinManager
    {
        private readonly List<Assembly> assemblies = new List<Assembly>();

        public static SkinManager Default { get; } = new SkinManager();
        internal static bool FormSkinsEnabled { get; private set; }

        /// <summary>
        /// Only sets a flag that nothing here reads; in DevExpress this call makes XtraForm windows
        /// draw skinned title bars and borders.
        /// </summary>
        public static void EnableFormSkins() => FormSkinsEnabled = true;
        /// <summary>
        /// The list is kept but never read; DevExpress takes the skins defined in the registered
        /// assembly and makes them selectable by name.
        /// </summary>
        public void RegisterAssembly(Assembly assembly) => assemblies.Add(assembly);
    }
}

namespace DevExpress.UserSkins
{
    public static class BonusSkins
    {
        internal static bool Registered { get; private set; }

        /// <summary>
        /// Only records the call; DevExpress adds the bonus skins so that SetSkinStyle can pick
        /// them by name.
        /// </summary>
        public static void Register() => Registered = true;
    }
}

namespace DevExpress.Utils
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public enum DefaultBoolean { True, False }

    public enum GroupStyle { Title }

    public enum HorzAlignment { Near, Center }

    public enum Trimming { Character }

    public enum WordWrap { Wrap, NoWrap }

    /// <summary>Appearance settings: stored, they change nothing on screen.</summary>
    public class AppearanceObject
    {
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();

        public TextOptions GetTextOptions() => TextOptions;
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseTextOptions { get; set; }
    }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
        public Trimming Trimming { get; set; }
        public WordWrap WordWrap { get; set; }
    }

    public class StateAppearances
    {
        public AppearanceObject Normal { get; } = new AppearanceObject();
    }

    public class DXMouseEventArgs : MouseEventArgs
    {
        internal DXMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta)
            : base(button, clicks, x, y, delta)
        {
        }

        public bool Handled { get; set; }
    }

    public class ImageCollection : Component
    {
        public Images Images { get; } = new Images();
    }

    public class Images
    {
        internal readonly List<Image> List = new List<Image>();

        internal event Action<Image> Added;

        public int Count => List.Count;

        public int Add(Image image)
        {
            List.Add(image);
            Added?.Invoke(image);
            return List.Count - 1;
        }
    }

    /// <summary>Walks a control and its descendants, present and future, once per control.</summary>
    internal static class ControlTree
    {
        internal static void Hook(Control root, Action<Control> hook, ConditionalWeakTable<Control, object> seen)
        {
            object mark;
            if (root == null || seen.TryGetValue(root, out mark))
            {
                return;
            }
            seen.Add(root, null);
            hook(root);
            root.ControlAdded += (s, e) => Hook(e.Control, hook, seen);
            foreach (Control child in root.Controls)
            {
                Hook(child, hook, seen);
            }
        }

        /// <summary>The items and, depth first, what children() gives for each of them.</summary>
        internal static IEnumerable<T> Flatten<T>(IEnumerable items, Func<T, IEnumerable> children)
        {
            foreach (T item in items)
            {
                yield return item;
                foreach (T child in Flatten(children(item), children))
                {
                    yield return child;
                }
            }
        }

        /// <summary>The mouse event of an inner control with its location in the outer control's client coordinates.</summary>
        internal static MouseEventArgs Translate(Control outer, Control inner, MouseEventArgs e)
        {
            Point p = outer.PointToClient(inner.PointToScreen(e.Location));
            return new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
        }
    }
}

namespace DevExpress.Utils.Drawing
{
    using System.Drawing;

    public class GraphicsInfo
    {
        public GraphicsCache Cache { get; private set; }

        /// <summary>Measures with the given Graphics, or with a screen-compatible one when null.</summary>
        public void AddGraphics(Graphics graphics)
        {
            Cache = new GraphicsCache(graphics ?? Graphics.FromImage(new Bitmap(1, 1)));
        }
    }

    public class GraphicsCache
    {
        internal GraphicsCache(Graphics graphics) => Graphics = graphics;

        internal Graphics Graphics { get; }
    }
}

namespace DevExpress.Utils.Menu
{
    using System.Windows.Forms;

    public interface IDXMenuManager { }

    public class DXPopupMenu
    {
        internal DXPopupMenu(ToolStripItemCollection items) => Items = new DXMenuItemCollection(items);

        public DXMenuItemCollection Items { get; }
    }

    public class DXMenuItemCollection
    {
        private readonly ToolStripItemCollection items;

        internal DXMenuItemCollection(ToolStripItemCollection items) => this.items = items;
        public void Clear() => items.Clear();
    }
}

// Namespaces the code imports without using a type from them.
namespace DevExpress.Data
{
    internal static class NamespaceAnchor { }
}

namespace DevExpress.Data.Filtering
{
    internal static class NamespaceAnchor { }
}

namespace DevExpress.Utils.Design
{
    internal static class NamespaceAnchor { }
}

namespace DevExpress.Utils.Svg
{
    internal static class NamespaceAnchor { }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    internal static class NamespaceAnchor { }
}

namespace DevExpress.XtraGrid.Repository
{
    internal static class NamespaceAnchor { }
}

namespace DevExpress.XtraGrid.Views.BandedGrid
{
    internal static class NamespaceAnchor { }
}

namespace DevExpress.XtraGrid.Views.BandedGrid.ViewInfo
{
    internal static class NamespaceAnchor { }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    internal static class NamespaceAnchor { }
}
