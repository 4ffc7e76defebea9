/*
 * Exercises the editing jobs of layouts that are written as XML into the solution's Layouts folder
 * and opened by the main window at run time or in design mode. Write turns groups of seven values
 * into tile panels. Open runs the test on the UI thread with the design flag set, always resets
 * the flag, and hands over the last layout opened. Clicks go to hidden menu item fields, window
 * messages straight to WndProc, and mouse events to the layout's handlers in client coordinates.
 * Some tests run the real message loop, start external processes or answer modal boxes from
 * timers.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Console;
using Console.Shared;
using DevExpress.XtraBars;
using Xunit;
using PropertyManager = Console.Shared.PropertyManager;

namespace AutomationPanel.Tests
{
    /// <summary>The editing jobs of a layout (LayoutForm) and its panel windows (ChildForm), in the main window.</summary>
    public class LayoutEditTests
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// The assembly-qualified type written into every panel's Type element, so that each panel
        /// is made as a tile panel.
        /// </summary>
        private const string Tile = "Console.Panels.TilePanel, AutomationPanel.Panels, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null";

        /// <summary>Writes a layout of tile panels (name, x, y, width, height, parent visible, group) into the solution folder.</summary>
        private static void Write(string Name, string Settings, params object[] Panels)
        {
            string panels = "";
            // Each group of seven is name, x, y, width, height, parent visible and group. With the
            // type and the layout name ahead of them they fill placeholders 0 to 8, so APID joins
            // the layout and panel names, for example "EditP1".
            for (int i = 0; i < Panels.Length; i += 7)
                panels += string.Format("<Panel><Type>{0}</Type><Position><X>{3}</X><Y>{4}</Y><Width>{5}</Width><Height>{6}</Height></Position>" +
                    "<DisplayName>{2}</DisplayName><ParentVisible>{7}</ParentVisible><GroupID>{8}</GroupID><Properties><ChannelNames>voOilTemp</ChannelNames>" +
                    "<APID>{1}{2}</APID></Properties></Panel>", new[] { Tile, Name }.Concat(Panels.Skip(i).Take(7)).ToArray());
            // The file is named after the layout, which is how Open's names find it.
            File.WriteAllText(Path.Combine(TestSupport.Dir, "Layouts", Name + ".layout"),
                "<Layout><DisplayName>" + Name + "</DisplayName>" + Settings + "<Panels>" + panels + "</Panels></Layout>");
        }

        /// <summary>Three bordered panels P1, P2, P3 (P3 smaller).</summary>
        private static void WriteEdit() => Write("Edit", "<ShowPanelBorder>True</ShowPanelBorder>",
            "P1", 10, 10, 200, 120, true, "", "P2", 300, 40, 200, 120, true, "", "P3", 600, 80, 150, 100, true, "");

        /// <summary>Opens the layouts named ("a|b") in the main window, at run time or in design mode; the test gets the last one.</summary>
        private static void Open(string Layouts, bool Design, Action<frmMain, LayoutForm> Test)
        {
            TestSupport.Ui(() =>
            {
                // Set before the window is built and reset in finally, because the flag is static
                // and shared with the other tests.
                AppInfo.DesignMode = Design;
                try
                {
                    using (frmMain main = new frmMain(Layouts))
                    {
                        main.Show();
                        TestSupport.Pump();
                        // With "Engine|Edit" the test gets Edit, while main.Layouts.First() is
                        // Engine.
                        Test(main, main.Layouts.Last());
                    }
                }
                finally
                {
                    AppInfo.DesignMode = false;
                }
            });
        }

        private static ChildForm Panel(LayoutForm lf, string Name) => lf.Panels.Single(cf => cf.Text == Name);

        /// <summary>A click on an item of the layout's menus.</summary>
        private static void Click(LayoutForm lf, string Item) => Click((BarItem)typeof(LayoutForm).GetField(Item, Hidden).GetValue(lf));

        private static void Click(BarItem Item) => typeof(BarItem).GetMethod("OnClick", Hidden).Invoke(Item, null);

        /// <summary>A message handled by the window as if sent to it.</summary>
        private static void Send(Control c, int Msg, int WParam, Point LParam)
        {
            // LParam packs x into the low 16 bits and y into the high 16, as Windows mouse
            // messages do. The message is handed to WndProc directly instead of going through the
            // queue.
            object[] args = { Message.Create(c.Handle, Msg, (IntPtr)WParam, (IntPtr)(LParam.X | (LParam.Y << 16))) };
            typeof(Control).GetMethod("WndProc", Hidden).Invoke(c, args);
        }

        /// <summary>A left-button drag on the layout (rubber band in design mode), in client coordinates.</summary>
        private static void Band(LayoutForm lf, int x1, int y1, int x2, int y2)
        {
            // Down, one move and up, with no pump between them; no scroll offset is added to the
            // points.
            foreach (var step in new[] { ("Down", x1, y1), ("Move", x2, y2), ("Up", x2, y2) })
                typeof(Control).GetMethod("OnMouse" + step.Item1, Hidden).Invoke(lf, new object[] { new MouseEventArgs(MouseButtons.Left, 1, step.Item2, step.Item3, 0) });
            TestSupport.Pump();
        }

        [Fact]
        public void PanelsAreSelectedAndMovedWithMouseAndKeysOnTheGridAndTheMovesUndone()
        {
            WriteEdit();
            Open("Edit", true, (main, lf) =>
            {
                ChildForm p1 = Panel(lf, "P1"), p2 = Panel(lf, "P2"), p3 = Panel(lf, "P3");
                // The band from (5, 5) to (520, 170) holds P1 (10..210, 10..130) and P2 (300..500,
                // 40..160), but not P3, which starts at x 600.
                Band(lf, 5, 5, 520, 170);
                Assert.Equal(new[] { p1, p2 }, lf.SelectedPanels.OrderBy(cf => cf.Text));

                // the caption of P1 dragged by (43, 27): Mono's window manager moves it, the grid snaps it, P2 follows
                Point grab = p1.PointToScreen(new Point(60, -8));
                // (60, -8) in P1's client coordinates lies above the client area, on the caption.
                // The moves carry Point.Empty, so the distance of (43, 27) comes from where the
                // cursor is put.
                Cursor.Position = grab;
                Send(p1, 0xA1 /*WM_NCLBUTTONDOWN*/, 2 /*HTCAPTION*/, grab);
                Cursor.Position = grab + new Size(43, 27);
                Send(p1, 0x200 /*WM_MOUSEMOVE*/, 1, Point.Empty);
                Send(p1, 0x202 /*WM_LBUTTONUP*/, 0, Point.Empty);
                // (10, 10) plus (43, 27) is (53, 37), which snaps to (50, 40); P2 moves by the
                // same (40, 30) to (340, 70).
                Assert.Equal(new Point(50, 40), p1.Location);
                Assert.Equal(new Point(340, 70), p2.Location);
                Assert.True(lf.IsDirty);
                main.UndoManager.UndoRedo(true);
                Assert.Equal(new[] { new Point(10, 10), new Point(300, 40) }, new[] { p1.Location, p2.Location });
                main.UndoManager.UndoRedo(false);
                Assert.Equal(new[] { new Point(50, 40), new Point(340, 70) }, new[] { p1.Location, p2.Location });

                // the arrow keys move the selection by the grid, or by a pixel without it; each press is undone
                Band(lf, 590, 70, 760, 190);
                Assert.Equal(p3, lf.SelectedPanels.Single());
                // Each press sends WM_KEYDOWN (0x100) and then WM_KEYUP (0x101). P3 starts at x
                // 600: with the grid on a press takes it to 610, with the grid off one more pixel
                // takes it to 611, and one undo goes back to 610.
                foreach (bool snap in new[] { true, false })
                {
                    lf.SnapToGrid = snap;
                    lf.MovePanels(Keys.Right, Message.Create(lf.Handle, 0x100, (IntPtr)Keys.Right, IntPtr.Zero));
                    lf.MovePanels(Keys.Right, Message.Create(lf.Handle, 0x101, (IntPtr)Keys.Right, IntPtr.Zero));
                }
                Assert.Equal(new Point(611, 80), p3.Location);
                main.UndoManager.UndoRedo(true);
                Assert.Equal(new Point(610, 80), p3.Location);
            });
        }

        /// <summary>
        /// Every panel is selected and P2, at (300, 40) and 200 by 120, is the reference. Centre:
        /// P2's middle x of 400 less half of P3's 150 gives 325. Right: 500 less 150 gives 350.
        /// Middle: 100 less half of P3's 100 gives 50. Bottom: 160 less 100 gives 60. Across: P1
        /// ends at 210 and P3 starts at 600, leaving 390 around P2's 200, so gaps of 95 put P2 at
        /// 305. Down: P2 goes to P1's bottom, 130, and P3 to P2's new bottom, 250.
        /// </summary>
        [Theory]
        [InlineData("menuAlignLeft", 300, 10, 300, 40, 300, 80)]
        [InlineData("menuAlignCenter", 300, 10, 300, 40, 325, 80)]
        [InlineData("menuAlignRight", 300, 10, 300, 40, 350, 80)]
        [InlineData("menuAlignTop", 10, 40, 300, 40, 600, 40)]
        [InlineData("menuAlignMiddle", 10, 40, 300, 40, 600, 50)]
        [InlineData("menuAlignBottom", 10, 40, 300, 40, 600, 60)]
        [InlineData("menuSpaceEvenlyAcross", 10, 10, 305, 40, 600, 80)]
        [InlineData("menuSpaceEvenlyDown", 10, 10, 300, 130, 600, 250)]
        public void AlignAndSpaceEvenlyPlaceTheSelectedPanelsAndAreUndone(string Item, int x1, int y1, int x2, int y2, int x3, int y3)
        {
            WriteEdit();
            Open("Edit", true, (main, lf) =>
            {
                Band(lf, 5, 5, 760, 190);
                lf.Panel_ContextMenu(Panel(lf, "P2"), EventArgs.Empty); // aligned to the panel the menu was opened on
                Click(lf, Item);
                Assert.Equal(new[] { new Point(x1, y1), new Point(x2, y2), new Point(x3, y3) }, lf.Panels.Select(cf => cf.Location));
                main.UndoManager.UndoRedo(true);
                Assert.Equal(new[] { new Point(10, 10), new Point(300, 40), new Point(600, 80) }, lf.Panels.Select(cf => cf.Location));
            });
        }

        /// <summary>
        /// P1 is 200 by 120 and P3 is 150 by 100, so P3 takes P1's width, its height or both.
        /// </summary>
        [Theory]
        [InlineData("menuMakeSameSizeWidth", 200, 100)]
        [InlineData("menuMakeSameSizeHeight", 150, 120)]
        [InlineData("menuMakeSameSizeBoth", 200, 120)]
        public void MakeSameSizeSizesTheSelectedPanelsLikeThePanelTheMenuWasOpenedOn(string Item, int Width, int Height)
        {
            WriteEdit();
            Open("Edit", true, (main, lf) =>
            {
                Band(lf, 5, 5, 760, 190);
                lf.Panel_ContextMenu(Panel(lf, "P1"), EventArgs.Empty);
                Click(lf, Item);
                Assert.Equal(new Size(Width, Height), Panel(lf, "P3").Size);
            });
        }

        [Fact]
        public void OrderCutCopyPasteAndDeleteAreUndone()
        {
            WriteEdit();
            Open("Edit", true, (main, lf) =>
            {
                ChildForm p1 = Panel(lf, "P1");
                Band(lf, 5, 5, 220, 140);
                lf.Panel_ContextMenu(p1, EventArgs.Empty);
                // Moved to the top, P1 becomes child 0, the front of the Windows Forms z-order,
                // and the last entry of Panels; moving it to the bottom makes it first in Panels
                // again.
                Click(lf, "menuMoveToTop");
                Assert.Equal(new[] { 0, 2 }, new[] { lf.Controls.GetChildIndex(p1), lf.Panels.IndexOf(p1) });
                Click(lf, "menuMoveToBottom");
                Assert.Equal(0, lf.Panels.IndexOf(p1));
                main.UndoManager.UndoRedo(true);
                // Two undos take back both moves, ending at index 0 where it began.
                main.UndoManager.UndoRedo(true);
                Assert.Equal(0, lf.Panels.IndexOf(p1));

                Click(lf, "menuCopy");
                // The copy goes on the clipboard as panel XML under the "CF_PANELS" format.
                Assert.Contains("<DisplayName>P1</DisplayName>", (string)Clipboard.GetData("CF_PANELS"));
                Click(lf, "menuPaste");
                ChildForm copy = lf.Panels.Last();
                // The paste lands offset by (10, 10) from P1's (10, 10), at (20, 20), as a fourth
                // panel.
                Assert.Equal(new object[] { 4, "P1", new Point(20, 20) }, new object[] { lf.Panels.Count, copy.Text, copy.Location });
                main.UndoManager.UndoRedo(true);
                Assert.Equal(3, lf.Panels.Count);

                // a drop of several panels asks which one; cancelled, it adds nothing and leaves no undo batch open
                // (without the update timer: the automated properties of earlier tests' run-time layouts are still registered)
                ((Timer)typeof(frmMain).GetField("_Timer", Hidden).GetValue(main)).Stop();
                Band(lf, 5, 5, 520, 170);
                Click(lf, "menuCopy");
                // The undo count before the drop, compared afterwards to show that the cancelled
                // drop opened no step.
                int undos = main.UndoManager._UndoItems.Count;
                using (Timer answer = new Timer { Interval = 100 })
                {
                    // Closing the selection dialog that the drop opens acts as its cancel.
                    answer.Tick += (s, e) => Application.OpenForms.OfType<PanelSelect>().FirstOrDefault(f => f.Visible)?.Close();
                    answer.Start();
                    // The copied XML of P1 and P2 is dropped at (400, 300) as "CF_ADDPANEL" data.
                    typeof(Control).GetMethod("OnDragDrop", Hidden).Invoke(lf, new object[] { new DragEventArgs(
                        new DataObject("CF_ADDPANEL", Clipboard.GetData("CF_PANELS")), 0, 400, 300, DragDropEffects.Copy, DragDropEffects.Copy) });
                }
                Assert.Equal(new[] { 3, undos }, new[] { lf.Panels.Count, main.UndoManager._UndoItems.Count });

                Band(lf, 5, 5, 220, 140);
                Click(lf, "menuCut");
                Assert.DoesNotContain(p1, lf.Panels);
                Assert.False(p1.IsHandleCreated); // no window of its own outside the layout
                Click(lf, "menuRemove"); // nothing left selected
                Assert.Equal(2, lf.Panels.Count);
                // A single undo brings P1 back, so the remove with nothing selected added no undo
                // step of its own.
                main.UndoManager.UndoRedo(true);
                Assert.Contains(p1, lf.Panels);
                Assert.Same(lf, p1.Parent);

                // This band holds only P2.
                Band(lf, 290, 30, 510, 170);
                Click(lf, "menuRemove");
                Assert.Equal(new[] { "P1", "P3" }, lf.Panels.Select(cf => cf.Text).OrderBy(t => t));
                main.UndoManager.UndoRedo(true);
                Assert.Equal(3, lf.Panels.Count);
            });
        }

        [Fact]
        public void AGridEditMarksTheLayoutChangedIsSavedAndIsUndoneInOrderWithTheLayoutEdits()
        {
            WriteEdit();
            Open("Edit", true, (main, lf) =>
            {
                PropertyManager pm = main.Controls.OfType<PropertyManager>().Single();
                Band(lf, 5, 5, 220, 140);
                var row = pm.propertyGridControl1.GetRowByFieldName("DisplayName");
                pm.propertyGridControl1.FocusedRow = row;
                pm.propertyGridControl1.SetCellValue(row, 0, "Motor");
                Assert.True(lf.IsDirty);
                Band(lf, 290, 30, 510, 170);
                Click(lf, "menuRemove");

                // The first undo takes back the later removal of P2 and keeps the rename. The
                // second takes back the rename, and with both undone the layout counts as
                // unchanged.
                Click(lf, "menuUndo");
                Assert.Equal(new[] { "Motor", "P2", "P3" }, lf.Panels.Select(cf => ((ConsolePanelBase)cf.Panel).DisplayName).OrderBy(n => n));
                Click(lf, "menuUndo");
                Assert.Equal("P1", ((ConsolePanelBase)Panel(lf, "P1").Panel).DisplayName);
                Assert.False(lf.IsDirty);
                // Redo restores the rename before the save, so the file keeps "Motor".
                Click(lf, "menuRedo");
                Assert.True(lf.Save());
                Assert.Contains("<DisplayName>Motor</DisplayName>", File.ReadAllText(Path.Combine(TestSupport.Dir, "Layouts", "Edit.layout")));
            });
        }

        [Fact]
        public void CtrlZRightAfterTheMenusDeleteBringsThePanelBack()
        {
            WriteEdit();
            Open("Edit", true, (main, lf) =>
            {
                Band(lf, 290, 30, 510, 170);
                Panel(lf, "P2").Panel.Focus();
                Click(lf, "menuRemove"); // the deleted panel had the focus
                Assert.Equal(2, lf.Panels.Count);

                // the keys as the user types them, through the program's message loop (without the update timer: the
                // automated properties of earlier tests' run-time layouts are still registered)
                ((Timer)typeof(frmMain).GetField("_Timer", Hidden).GetValue(main)).Stop();
                ApplicationContext loop = new ApplicationContext();
                Timer timer = new Timer { Interval = 100 };
                int ticks = 0;
                // Ends the loop once P2 is back, or after 50 ticks of 100 ms (about five seconds),
                // so a lost key press fails the test instead of hanging it.
                timer.Tick += (s, e) => { if (++ticks > 50 || lf.Panels.Count == 3) { loop.MainForm = main; loop.ExitThread(); } };
                // (the form: Mono posts the loop's end to its thread, else to the thread that first used WinForms)
                timer.Start();
                // xdotool types Ctrl+Z into the focused X window, so the key travels the same path
                // as a user's.
                System.Diagnostics.Process.Start("xdotool", "key ctrl+z");
                // Blocks here, running the message loop until the timer exits it.
                Application.Run(loop);
                timer.Dispose();
                Assert.Equal(3, lf.Panels.Count);
            });
        }

        [Fact]
        public void PanelMenuRenamesInPlaceDuplicatesToTheOtherLayoutAndShowsTheProperties()
        {
            WriteEdit();
            Open("Engine|Edit", false, (main, lf) =>
            {
                // In the run-time Edit layout, P3 is renamed through the in-place text box; Return
                // commits the text to both the window text and DisplayName.
                ChildForm p3 = Panel(lf, "P3");
                lf.Panel_ContextMenu(p3, EventArgs.Empty);
                Click(lf, "menuRename");
                var editor = lf.Controls.OfType<DevExpress.XtraEditors.TextEdit>().Single(t => t.Visible);
                Assert.Equal("P3", editor.Text);
                editor.Text = "Tank";
                typeof(Control).GetMethod("OnKeyDown", Hidden).Invoke(editor, new object[] { new KeyEventArgs(Keys.Return) });
                Assert.Equal(new[] { "Tank", "Tank" }, new[] { p3.Text, p3.DisplayName });
                Assert.True(lf.IsDirty);
                lf.Panel_ContextMenu(p3, EventArgs.Empty); // the menu opened again lists each other layout once

                BarSubItem duplicate = (BarSubItem)typeof(LayoutForm).GetField("menuDuplicate", Hidden).GetValue(lf);
                // Links is read by reflection, and each link's item holds its target layout in
                // Tag.
                var targets = ((System.Collections.IEnumerable)typeof(BarSubItem).GetProperty("Links", Hidden).GetValue(duplicate)).Cast<BarItemLink>();
                LayoutForm engine = main.Layouts.First();
                Click(targets.Single(l => l.Item.Tag == engine).Item);
                ChildForm copy = engine.Panels.Last();
                // Engine had two panels and gets the copy as its third, with P3's new name and its
                // bounds.
                Assert.Equal(new object[] { 3, "Tank", p3.Bounds }, new object[] { engine.Panels.Count, copy.Text, copy.Bounds });
            });
            Open("Edit", true, (main, lf) =>
            {
                Band(lf, 590, 70, 760, 190);
                lf.Panel_ContextMenu(Panel(lf, "P3"), EventArgs.Empty);
                Click(lf, "menuProperties");
                // Properties puts the panel control inside P3, not the window itself, into the
                // property manager.
                Assert.Equal(Panel(lf, "P3").Panel, main.Controls.OfType<PropertyManager>().Single().SelectedObjects.Single());
            });
        }

        /// <summary>A borderless layout on circuit Cct2 with a red wallpaper and a maximum size: A and B in group G1, Hidden (G2) invisible.</summary>
        private static void WriteSpecial()
        {
            Directory.CreateDirectory(Path.Combine(TestSupport.Dir, "Art"));
            // An 8 by 8 image cleared to red, so every pixel of the stretched wallpaper is red.
            using (Bitmap red = new Bitmap(8, 8))
            {
                using (Graphics g = Graphics.FromImage(red))
                    g.Clear(Color.Red);
                red.Save(Path.Combine(TestSupport.Dir, "Art", "red.png"), System.Drawing.Imaging.ImageFormat.Png);
            }
            // MaxSize "500, 300" is the area hatched in design mode. The seven-value groups make
            // Hidden not visible and place it in group G2.
            Write("Special", "<CircuitID>Cct2</CircuitID><WallpaperFile>$SUPPORTDIR\\Art\\red.png</WallpaperFile><WallpaperSizeMode>Stretch</WallpaperSizeMode>" +
                "<ShowPanelBorder>False</ShowPanelBorder><MaxSize>500, 300</MaxSize>",
                "A", 10, 10, 200, 120, true, "G1", "B", 220, 10, 200, 120, true, "G1", "Hidden", 10, 150, 200, 120, false, "G2");
        }

        [Fact]
        public void SpecialLayoutShowsInvisiblePanelsGroupsByMailslotCircuitWallpaperAndNoBordersAtRunTime()
        {
            WriteSpecial();
            Open("Special", false, (main, lf) =>
            {
                ChildForm a = Panel(lf, "A"), b = Panel(lf, "B"), hidden = Panel(lf, "Hidden");
                // The title names the circuit in parentheses and follows SetCircuit, and the
                // panel's CircuitIndex comes from WinBC for the new name.
                Assert.Equal("Special (Cct2)", lf.Text);
                lf.SetCircuit("Cct1");
                Assert.Equal("Special (Cct1)", lf.Text);
                Assert.Equal(WinBC.GetCircuitIndex("Cct1"), ((ConsolePanelBase)a.Panel).CircuitIndex);
                Assert.Equal(Color.Red.ToArgb(), ((Bitmap)lf.BackgroundImage).GetPixel(4, 4).ToArgb());
                Assert.Equal(ImageLayout.Stretch, lf.WallpaperSizeMode);
                Assert.All(lf.Panels, cf => Assert.Equal(FormBorderStyle.None, cf.FormBorderStyle));
                Assert.False(lf.CheckAddPanel(false)); // no new panels in a borderless layout at run time

                Assert.Equal(new[] { true, true, false }, new[] { a.Visible, b.Visible, hidden.Visible });
                // The menu item toggles: a second click hides the invisible panel again.
                Click(lf, "menuShowInvisiblePanels");
                Assert.True(hidden.Visible);
                Click(lf, "menuShowInvisiblePanels");
                Assert.False(hidden.Visible);

                lf.AddPanel(typeof(UserControl).AssemblyQualifiedName, null); // a panel that is no ConsolePanelBase has no group
                // Commands sent to the program's own mailslot take effect on UpdateLayouts. Group
                // names match without regard to case, so "g2" shows G2.
                Mailbox.Send("test", Mailbox.MAILSLOT_NAME, "$HIDEGROUP;G1");
                Mailbox.Send("test", Mailbox.MAILSLOT_NAME, "$SHOWGROUP;g2");
                main.UpdateLayouts();
                Assert.Equal(new[] { false, false, true }, new[] { a.Visible, b.Visible, hidden.Visible });
                Assert.Same(lf, hidden.Parent);
            });
        }

        [Fact]
        public void MaxSizeIsHatchedInDesignMode()
        {
            WriteSpecial();
            Open("Special", true, (main, lf) =>
            {
                // The snap grid is off so that its dots cannot colour the sampled pixels.
                lf.ShowSnapGrid = false;
                using (Bitmap shot = new Bitmap(lf.ClientSize.Width, lf.ClientSize.Height))
                {
                    lf.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
                    // (480, 280) lies inside the 500 by 300 area and shows the red wallpaper;
                    // (520, 320) lies outside it and shows the black or gray hatching.
                    Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(480, 280).ToArgb());
                    Assert.Contains(shot.GetPixel(520, 320).ToArgb(), new[] { Color.Black.ToArgb(), Color.Gray.ToArgb() });
                }
            });
        }

        [Theory]
        [InlineData("", false)]
        [InlineData("Operators", true)] // the user's group (channel GroupName) may manage this layout's panels
        public void RefusedManagePanelsFixesThePanelsAndNotifiesUnlessTheUsersGroupMayModify(string Group, bool Allowed)
        {
            string permissions = Path.Combine(TestSupport.Dir, "Permissions.ini");
            File.WriteAllText(permissions, "[Menus]\nAP: Manage Panels=deny\n"); // a single deny: "AP: All Tasks" is not granted unless listed
            Write("Perm", "<ShowPanelBorder>True</ShowPanelBorder><ModifyPropertiesGroup>" + Group + "</ModifyPropertiesGroup>",
                "P1", 10, 10, 200, 120, true, "", "P2", 300, 40, 200, 120, true, "");
            try
            {
                // Empties the softpanel slot so that the check at the end sees only this test's
                // notice.
                Mailbox.Receive("softpanel");
                Open("Perm", false, (main, lf) =>
                {
                    ChildForm p1 = Panel(lf, "P1");
                    Assert.Equal(Allowed, lf.HasPermission("AP: Manage Panels"));
                    // Without the permission the panels get a fixed border instead of a sizable
                    // one.
                    Assert.Equal(Allowed ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog, p1.FormBorderStyle);

                    // a drag of the caption: the window answers the hit test, Mono's window manager moves it only on the caption
                    Point grab = p1.PointToScreen(new Point(60, -8));
                    object[] hit = { Message.Create(p1.Handle, 0x84 /*WM_NCHITTEST*/, IntPtr.Zero, (IntPtr)(grab.X | (grab.Y << 16))) };
                    Cursor.Position = grab;
                    typeof(Control).GetMethod("WndProc", Hidden).Invoke(p1, hit);
                    // The hit test's result becomes the button-down code. With the permission, the
                    // drag by (40, 30) takes P1 from (10, 10) to (50, 40); without it, P1 stays
                    // where it is.
                    Send(p1, 0xA1, ((Message)hit[0]).Result.ToInt32(), grab);
                    Cursor.Position = grab + new Size(40, 30);
                    Send(p1, 0x200, 1, Point.Empty);
                    Send(p1, 0x202, 0, Point.Empty);
                    Assert.Equal(Allowed ? new Point(50, 40) : new Point(10, 10), p1.Location);

                    // Closing P2 removes it only with the permission. Without it, CheckAddPanel
                    // gives false and the refusal sends one $NOTIFY to the softpanel slot.
                    Panel(lf, "P2").Close();
                    Assert.Equal(Allowed ? 1 : 2, lf.Panels.Count);
                    Assert.Equal(Allowed, lf.CheckAddPanel(true));
                    Assert.Equal(Allowed ? new string[0] : new[] { "$NOTIFY;LEVEL=3;TEXT=You are not authorized to use AP: Manage Panels." },
                        Mailbox.Receive("softpanel").Select(m => m.Value));
                });
            }
            finally
            {
                File.Delete(permissions);
            }
        }

        [Fact]
        public void EditLayoutStartsTheEditorClosingAsksOnlyWhenChangedAndANewLayoutIsSavedUnderItsName()
        {
            WriteEdit();
            string fresh = Path.Combine(TestSupport.Dir, "Layouts", "Fresh.layout");
            // No Fresh.layout exists, so "Fresh" opens as a new layout with no file name; edit is
            // Edit, the last one opened.
            File.Delete(fresh);
            Open("Fresh|Edit", false, (main, edit) =>
            {
                Assert.False(edit.IsDirty);
                Click(edit, "menuEditLayout");
                // The editor process is kept in a private static field of SolutionBuilderLock.
                var editor = (System.Diagnostics.Process)typeof(SolutionBuilderLock).GetField("_Editor", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                try
                {
                    Assert.EndsWith("Edit.layout\" /design", editor.StartInfo.Arguments);
                    // While that editor runs, this window is denied Manage Panels; the process is
                    // killed in finally so it does not outlive the test.
                    Assert.False(edit.HasPermission("AP: Manage Panels")); // while the editor has it
                }
                finally
                {
                    editor.Kill();
                    editor.WaitForExit();
                }
                // a change that cannot be saved (the disk is full): closing shows the error and keeps the layout open, changed
                string file = Path.Combine(TestSupport.Dir, "Layouts", "Edit.layout");
                File.Delete(file);
                // A symbolic link to /dev/full makes every write to the layout file fail as if the
                // disk were full.
                System.Diagnostics.Process.Start("ln", "-s /dev/full \"" + file + "\"").WaitForExit();
                edit.IsDirty = true;
                int boxes = 0;
                Form last = null;
                using (Timer answer = new Timer { Interval = 100 })
                {
                    answer.Tick += (s, e) =>
                    {
                        // Only a visible modal form that has not been answered yet counts, so each
                        // box gets one answer and boxes counts how many came up.
                        Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                        if (box != null && box != last)
                            (last = box).DialogResult = ++boxes == 1 ? DialogResult.Yes : DialogResult.OK; // save the changes; the error read
                    };
                    answer.Start();
                    edit.Close();
                }
                File.Delete(file);
                Assert.Equal(new object[] { 2, 2, true }, new object[] { boxes, main.Layouts.Count, edit.IsDirty });
                edit.IsDirty = false;
                edit.Close(); // unchanged: no question
                Assert.Equal(1, main.Layouts.Count);

                LayoutForm lf = main.Layouts.Single();
                Assert.Equal("", lf.FileName);
                lf.DisplayName = "Fresh";
                // A layout with no file name is saved under its DisplayName, so the file becomes
                // Fresh.layout in the Layouts folder.
                Assert.True(lf.Save());
                Assert.Equal("Fresh", lf.FileName);
                Assert.Contains("<DisplayName>Fresh</DisplayName>", File.ReadAllText(fresh));
            });
        }
    }
}
