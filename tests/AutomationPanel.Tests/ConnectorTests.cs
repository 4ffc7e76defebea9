/*
 * Drives the connectors (lines, corners, curves and images) of the single layout that the main
 * window opens in design mode. It reaches the layout's menu items and mouse handlers by
 * reflection, the way a user's clicks would. InDesignMode runs each test on the UI thread between
 * setting and resetting the static design flag. Add puts the cursor where the new connector
 * appears and clicks a hidden menu item, and Drag sends down, move and up events in layout
 * coordinates. The checks read coordinates, selection, the Master of a line's first end, the undo
 * manager and the XML that ReadWrite writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Console;
using Console.Shared;
using DevExpress.XtraBars;
using Xunit;
using CD = Console.ConnectorDraw;

namespace AutomationPanel.Tests
{
    /// <summary>Connectors on the sample layout in design mode, made and changed with the layout's menu and mouse.</summary>
    public class ConnectorTests
    {
        /// <summary>
        /// Non-public instance members: the layout's menu item fields, BarItem.OnClick and
        /// Control's OnMouse handlers.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        private static void InDesignMode(Action<frmMain, LayoutForm> test)
        {
            TestSupport.Ui(() =>
            {
                // Set before the main window is built, and put back in finally even when an
                // assertion throws, because the flag is static and other tests open windows at run
                // time.
                AppInfo.DesignMode = true;
                try
                {
                    using (frmMain main = new frmMain(null))
                    {
                        main.Show();
                        TestSupport.Pump();
                        test(main, main.Layouts.Single());
                    }
                }
                finally
                {
                    AppInfo.DesignMode = false;
                }
            });
        }

        /// <summary>New Connector → the item named, with the mouse at a layout point.</summary>
        private static T Add<T>(LayoutForm lf, string button, int x, int y) where T : CD.CDItem
        {
            // A new connector appears at the mouse, so the layout point is first turned into
            // screen coordinates; a line added at (300, 300) runs from there to (400, 400).
            Cursor.Position = lf.PointToScreen(new Point(x, y));
            typeof(BarItem).GetMethod("OnClick", Hidden).Invoke(typeof(LayoutForm).GetField(button, Hidden).GetValue(lf), null);
            return (T)lf.Connectors.Items.Last();
        }

        private static void Mouse(LayoutForm lf, string Event, int x, int y)
        {
            // DisplayRectangle.X and Y hold the scroll offset (zero or negative), which turns a
            // layout point into a client point: scrolled down by 100, layout y 300 is sent as
            // client y 200.
            var args = new MouseEventArgs(MouseButtons.Left, 1, x + lf.DisplayRectangle.X, y + lf.DisplayRectangle.Y, 0);
            typeof(Control).GetMethod("OnMouse" + Event, Hidden).Invoke(lf, new object[] { args });
        }

        /// <summary>A left button drag in layout coordinates (a click when it does not move).</summary>
        private static void Drag(LayoutForm lf, int x1, int y1, int x2, int y2)
        {
            Mouse(lf, "Down", x1, y1);
            if (x1 != x2 || y1 != y2)
            {
                Mouse(lf, "Move", (x1 + x2) / 2, (y1 + y2) / 2);
                Mouse(lf, "Move", x2, y2);
            }
            Mouse(lf, "Up", x2, y2);
            TestSupport.Pump();
        }

        /// <summary>A line from (400, 300) whose first end is dragged onto the bottom middle handle (160, 190) of the Engine panel.</summary>
        private static CD.CDLine ConnectedLine(LayoutForm lf)
        {
            var line = Add<CD.CDLine>(lf, "btnAddLine", 400, 300);
            // A click at (450, 350), the middle of the new line from (400, 300) to (500, 400),
            // selects it so that its end can be dragged.
            Drag(lf, 450, 350, 450, 350);
            // Drops the first end at (162, 187), a few pixels off the handle; the tests expect it
            // snapped to (160, 190).
            Drag(lf, 400, 300, 162, 187);
            return line;
        }

        /// <summary>
        /// The item enumerates its points, and the first is the line's first end: a child point
        /// carrying its own ID and the Master handle it is tied to.
        /// </summary>
        private static CD.CDChildPoint End(CD.CDItem item) => (CD.CDChildPoint)((IEnumerable<CD.CDPoint>)item).First();

        private static string Xml(ConnectorDraw cd)
        {
            var node = new XmlDocument().CreateElement("Connectors");
            // With false the connectors are written into the detached element, which is then read
            // back as text.
            cd.ReadWrite(false, node);
            return node.OuterXml;
        }

        [Fact]
        public void ANewConnectorIsSelectedByAClickMovedByADragAndBothAreUndone()
        {
            InDesignMode((main, lf) =>
            {
                var line = Add<CD.CDLine>(lf, "btnAddLine", 300, 300);
                Assert.Equal(new[] { 300, 300, 400, 400 }, new[] { line.X1, line.Y1, line.X2, line.Y2 });

                Drag(lf, 350, 350, 350, 350);
                Assert.True(line.Selected);
                // A drag by (50, 20) from the line's middle moves both ends, so (300, 300, 400,
                // 400) becomes (350, 320, 450, 420).
                Drag(lf, 350, 350, 400, 370);
                Assert.Equal(new[] { 350, 320, 450, 420 }, new[] { line.X1, line.Y1, line.X2, line.Y2 });

                // The first undo takes back only the move, and the second takes back the add.
                main.UndoManager.UndoRedo(true);
                Assert.Equal(new[] { 300, 300, 400, 400 }, new[] { line.X1, line.Y1, line.X2, line.Y2 });
                main.UndoManager.UndoRedo(true);
                Assert.DoesNotContain(line, lf.Connectors.Items);
            });
        }

        [Fact]
        public void ASelectedConnectorsGroupAndImageFileAreEditedInThePropertyManagerUndoneAndSaved()
        {
            InDesignMode((main, lf) =>
            {
                var image = Add<CD.CDImage>(lf, "btnAddImage", 400, 400);
                Drag(lf, 400, 500, 400, 500);
                var grid = main.Controls.OfType<Console.Shared.PropertyManager>().Single().propertyGridControl1;
                Assert.IsType<FilePathEditor>(TypeDescriptor.GetProperties(image)["ImageFile"].GetEditor(typeof(UITypeEditor)));
                foreach (var edit in new[] { ("ImageFile", @"$SUPPORTDIR\logo.png"), ("GroupID", "Pics") })
                {
                    var row = grid.GetRowByFieldName(edit.Item1);
                    Assert.True(row.Visible);
                    grid.FocusedRow = row;
                    // Each value is set in the focused grid row as a user would set it; the undo
                    // below takes the last edit, GroupID, back to an empty string.
                    grid.SetCellValue(row, 0, edit.Item2);
                }
                Assert.Contains(@"File=""$SUPPORTDIR\logo.png"" Group=""Pics""", Xml(lf.Connectors));
                main.UndoManager.UndoRedo(true);
                Assert.Equal("", image.GroupID);
            });
        }

        [Fact]
        public void AnEndDroppedOnAPanelHandleConnectsUndoesAndFollowsThePanel()
        {
            InDesignMode((main, lf) =>
            {
                var line = ConnectedLine(lf);
                Assert.Equal(new[] { 160, 190 }, new[] { line.X1, line.Y1 });
                Assert.Contains(End(line).Master, lf.Panels[0].ConnectorHandles);

                // Undo returns the end to (400, 300) and unties it; redo ties it again so the
                // panel move below has something to follow.
                main.UndoManager.UndoRedo(true);
                Assert.Equal(new[] { 400, 300 }, new[] { line.X1, line.Y1 });
                Assert.Null(End(line).Master);
                main.UndoManager.UndoRedo(false);

                // Moving the panel by (40, 100) carries the tied end with it, from (160, 190) to
                // (200, 290).
                lf.Panels[0].Location = new Point(lf.Panels[0].Left + 40, lf.Panels[0].Top + 100);
                TestSupport.Pump();
                Assert.Equal(new[] { 200, 290 }, new[] { line.X1, line.Y1 });
            });
        }

        [Fact]
        public void CopyThenPasteConnectsTheCopiesUnderFreshIDs()
        {
            InDesignMode((main, lf) =>
            {
                var line = ConnectedLine(lf);
                ChildForm panel = lf.Panels[0];
                // The panel and the line are copied together so the pasted line can tie to the
                // pasted panel rather than to the original.
                lf.CopyPanels(new List<object> { panel, line });
                lf.PastePanels();
                TestSupport.Pump();

                var copy = (CD.CDLine)lf.Connectors.Items.Last();
                ChildForm panelCopy = lf.Panels.Last();
                Assert.NotSame(line, copy);
                Assert.NotEqual(End(line).ID, End(copy).ID);
                Assert.Contains(End(copy).Master, panelCopy.ConnectorHandles);
                Assert.Contains(End(line).Master, panel.ConnectorHandles);
                Assert.Equal(new[] { End(copy).Master.X, End(copy).Master.Y }, new[] { copy.X1, copy.Y1 });
            });
        }

        [Fact]
        public void ASavedScrolledLayoutReadsBackItsConnectorsAndConnections()
        {
            InDesignMode((main, lf) =>
            {
                var line = ConnectedLine(lf);
                Add<CD.CDCorner>(lf, "btnAddCorner", 100, 400);
                Add<CD.CDVSCurve>(lf, "btnAddVSCurve", 200, 400);
                Add<CD.CDHSCurve>(lf, "btnAddHSCurve", 300, 400);
                Add<CD.CDImage>(lf, "btnAddImage", 400, 400);
                // A scroll offset of 100 is in force while saving. Equal XML after reading back
                // shows that positions are stored in layout coordinates, not shifted by the
                // scroll.
                lf.AutoScrollMinSize = new Size(2000, 2000);
                lf.AutoScrollPosition = new Point(0, 100);
                string path = Path.Combine(TestSupport.Dir, "Layouts", "Connectors.layout");
                lf.Save(path);

                LayoutForm read = main.OpenLayout(path);
                File.Delete(path); // it loads on startup, as Engine does
                Assert.Equal(Xml(lf.Connectors), Xml(read.Connectors));
                // The five are the connected line, the corner, the two curves and the image;
                // Items[0] is the line, still tied to the read panel's handle.
                Assert.Equal(5, read.Connectors.ItemCount);
                Assert.Contains(End(read.Connectors.Items[0]).Master, read.Panels[0].ConnectorHandles);
            });
        }

        /// <summary>
        /// The line runs from (300, 300) to (400, 400). (353, 350) is about 2.1 pixels from it and
        /// (356, 350) about 4.2, so the tolerance lies between them. The band (290, 290) to (410,
        /// 410) holds both ends, while (290, 290) to (390, 410) leaves (400, 400) outside it.
        /// </summary>
        [Theory]
        [InlineData(350, 350, 350, 350, true)]  // a click on the line
        [InlineData(353, 350, 353, 350, true)]  // within its tolerance
        [InlineData(356, 350, 356, 350, false)] // beyond it
        [InlineData(290, 290, 410, 410, true)]  // a band round it
        [InlineData(290, 290, 390, 410, false)] // a band across it
        public void AClickSelectsAConnectorNearItAndABandOneInside(int x1, int y1, int x2, int y2, bool selected)
        {
            InDesignMode((main, lf) =>
            {
                var line = Add<CD.CDLine>(lf, "btnAddLine", 300, 300);
                Drag(lf, x1, y1, x2, y2);
                Assert.Equal(selected, line.Selected);
            });
        }
    }
}
