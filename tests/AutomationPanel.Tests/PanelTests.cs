/*
 * Checks panel listing, loading of old panel types, and saving and reloading a layout, building
 * each frmMain inside TestSupport.Ui and disposing it through using. Tree flattens a selector's
 * TreeList into names, with children in parentheses, e.g. "Templates(Local(Torque)),Tile Panel".
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Console;
using Console.Panels;
using Console.Shared;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Xunit;

namespace AutomationPanel.Tests
{
    public class PanelTests
    {
        private static string Tree(IEnumerable<TreeListNode> nodes)
        {
            // Recurses into each node that has children.
            return string.Join(",", nodes.Select(n => n.GetValue("Name") + (n.HasChildren ? "(" + Tree(n.Nodes.Cast<TreeListNode>()) + ")" : "")));
        }

        private static string Tree(PanelSelect ps)
        {
            return Tree(ps.Controls.OfType<TreeList>().Single().Nodes.Cast<TreeListNode>());
        }

        [Fact]
        public void PanelSelectListsThePanelsAndTemplatesOrOnlyTheTypesOfItsFilter()
        {
            string tile = typeof(TilePanel).AssemblyQualifiedName;
            // GetPanels lists TilePanel under its assembly-qualified name with the display name
            // "Tile Panel".
            Assert.Contains(PanelSelect.GetPanels(), p => p.Type == tile && p.DisplayName == "Tile Panel");
            TestSupport.Ui(() =>
            {
                using (frmMain main = new frmMain(null))
                using (PanelSelect all = new PanelSelect(main))
                using (PanelSelect some = new PanelSelect(main, new List<string> { "Console.Panels.GaugePanel, AutomationPanel.Panels", tile }))
                {
                    // Without a filter, templates come first; with the filter, GaugePanel is not
                    // listed and templates are left out, so only Tile Panel remains.
                    Assert.Equal("Templates(Local(Torque)),Tile Panel", Tree(all));
                    Assert.Equal("Tile Panel", Tree(some));
                    some.Show();
                    // Clicking OK records the selected type and its index.
                    some.Controls.OfType<Button>().Single(b => b.Name == "btnOK").PerformClick();
                    Assert.Equal(tile, some.SelectedType);
                    Assert.Equal(1, some.GetSelectedIndex());
                }
            });
        }

        /// <summary>A panel that cannot be made here: its constructor fails, as when its device is missing.</summary>
        public class DevicePanel : ConsolePanelBase
        {
            public DevicePanel() => throw new System.InvalidOperationException("No device.");
        }

        [Theory]
        [InlineData("Console.Panels.ButtonPanel, AutomationPanel.Panels, Version=2.1.0.0, Culture=neutral, PublicKeyToken=null", true)]
        [InlineData("Console.Panels.GaugePanel, AutomationPanel.Panels, Version=2.1.0.0, Culture=neutral, PublicKeyToken=null", false)]
        public void AnOldPanelTypeLoadsAsTheTilePanelAndATypeThatDoesNotLoadIsRefused(string type, bool loads)
        {
            // The old ButtonPanel name, version included, resolves to TilePanel; the GaugePanel
            // name resolves to null, and CheckInstanceLimit agrees.
            Assert.Equal(loads ? typeof(TilePanel) : null, PanelItem.GetPanelType(type));
            TestSupport.Ui(() =>
            {
                using (frmMain main = new frmMain(null))
                {
                    main.Show();
                    Assert.Equal(loads, main.Layouts.Single().CheckInstanceLimit(type));
                    // AddPanel returns null when the constructor throws, and the layout keeps its
                    // two panels.
                    Assert.Null(main.Layouts.Single().AddPanel(typeof(DevicePanel).AssemblyQualifiedName, null)); // a panel that cannot be made is not added
                    Assert.Equal(2, main.Layouts.Single().Panels.Count);
                }
            });
        }

        [Fact]
        public void ALayoutSavedAndLoadedAgainKeepsItsPanels()
        {
            TestSupport.Ui(() =>
            {
                using (frmMain main = new frmMain(null))
                {
                    main.Show();
                    LayoutForm lf = main.Layouts.Single();
                    TilePanel tp = (TilePanel)lf.Panels[1].Panel;
                    tp.DisplayName = "Cell";
                    tp.GroupID = "G2";
                    tp.ParentVisible = false;
                    tp.ChannelNames = "voCellTemp";
                    lf.Panels[1].Location = new System.Drawing.Point(350, 220);
                    lf.FileName = "Saved";
                    // Saving also writes a "Saved.layout.png" image next to the layout.
                    Assert.True(lf.Save(false));
                    Assert.True(File.Exists(Path.Combine(TestSupport.Dir, "Layouts", "Saved.layout.png")));

                    LayoutForm copy = main.OpenLayout("Saved");
                    File.Delete(Path.Combine(TestSupport.Dir, "Layouts", "Saved.layout")); // it loads on startup, as Engine does
                    TestSupport.Pump();
                    System.Func<LayoutForm, string> describe = l => string.Join("|", l.Panels.Select(cf =>
                    {
                        TilePanel p = (TilePanel)cf.Panel;
                        return string.Join(";", p.GetType(), cf.Bounds, p.DisplayName, p.GroupID, p.ParentVisible, p.ChannelNames, p.APID);
                    }));
                    Assert.Equal(describe(lf), describe(copy));
                    // The saved location keeps the default 300 by 180 size, and the panel keeps
                    // its APID "Tiles2".
                    Assert.Contains("{X=350,Y=220,Width=300,Height=180};Cell;G2;False;voCellTemp;Tiles2", describe(copy));
                }
            });
        }
    }
}
