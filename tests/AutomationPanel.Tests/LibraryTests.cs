/*
 * Tests the shared library's channel, file, log, UI and collection helpers with xUnit. Many tests
 * go through shared state: the RDB channel database, INI files and folders under TestSupport.Dir.
 * Tests that change a channel, INI key or flag set it back, either in a finally block or as their
 * last steps, so later tests start from the same values. UI tests run inside TestSupport.Ui and
 * call TestSupport.Pump after showing a form, so the controls have bounds before any coordinates
 * are read. Input is simulated by calling a control's protected On* methods through Raise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Console.Shared;
using Microsoft.Win32;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTab;
using DevExpress.XtraTabbedMdi;
using DevExpress.XtraTreeList;
using Xunit;

namespace AutomationPanel.Tests
{
    /// <summary>The shared library's calls that the program itself does not make: circuits, system log, LabCentral, helpers.</summary>
    public class LibraryTests
    {
        /// <summary>
        /// Root folder for every file these tests write and for several paths they check.
        /// </summary>
        private static string Dir => TestSupport.Dir;

        /// <summary>
        /// Creates any missing folders in relPath, so a nested file such as Specimen/B100.sc2 needs
        /// only one call. It overwrites an existing file and returns the full path so callers can
        /// pass it on.
        /// </summary>
        private static string Write(string relPath, string text)
        {
            string path = Path.Combine(Dir, relPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Reads a channel's dEU value as a double. The status is asserted to be 0, so a missing
        /// channel fails here instead of handing back the NaN start value.
        /// </summary>
        private static double Num(string chan)
        {
            double d = double.NaN;
            Assert.Equal(0, RDB.RDBGetHandleRead(chan, "dEU", ref d));
            return d;
        }

        /// <summary>
        /// Finds a protected Control method such as OnMouseDown by name and invokes it, so handlers
        /// attached to the control's events run. A misspelled name makes GetMethod return null, and
        /// the Invoke call then throws NullReferenceException.
        /// </summary>
        private static void Raise(Control c, string on, EventArgs e)
        {
            typeof(Control).GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        }

        /// <summary>
        /// Click count 1 and wheel delta 0. Only the button and position matter to these tests.
        /// </summary>
        private static MouseEventArgs Mouse(MouseButtons b, int x, int y) => new MouseEventArgs(b, 1, x, y, 0);

        /// <summary>Starts the rename, types the text into the editor that shows on the host and presses the key.</summary>
        private static Rectangle Rename<T>(InlineRenameBase<T> rename, T item, Control host, string text, Keys key)
        {
            Assert.True(rename.BeginRename(item));
            // Single throws unless exactly one TextEdit on the host is visible, so a rename that
            // shows no editor, or more than one, fails here.
            TextEdit edit = host.Controls.OfType<TextEdit>().Single(e => e.Visible);
            // The bounds are taken before the key is pressed, because the editor hides once the
            // key is handled.
            Rectangle bounds = edit.Bounds;
            edit.Text = text;
            // The key goes to the editor's first child control, not to the TextEdit itself.
            Raise(edit.Controls[0], "OnKeyDown", new KeyEventArgs(key));
            // Both Return and Escape must hide the editor. Whether the text was applied is checked
            // by the caller.
            Assert.False(edit.Visible);
            return bounds;
        }

        /// <summary>
        /// Rows: a name already carrying the target circuit's prefix is unchanged; a Cct0 prefix
        /// becomes the circuit's own prefix (Cct0 → Cct2 for circuit 2); vsTestName gets the index
        /// [2] unless it already has one; voCellTemp is left as is; circuit -1 changes nothing.
        /// </summary>
        [Theory]
        [InlineData("Cct2.StateInfo.CurStep", 2, "Cct2.StateInfo.CurStep")]
        [InlineData("Cct0.StateInfo.CurStep", 2, "Cct2.StateInfo.CurStep")]
        [InlineData("vsTestName", 2, "vsTestName[2]")]
        [InlineData("vsTestName[1]", 2, "vsTestName[1]")]
        [InlineData("voCellTemp", 2, "voCellTemp")]
        [InlineData("Cct0.StateInfo.CurStep", -1, "Cct0.StateInfo.CurStep")]
        public void CircuitChannelNameIsPersonModeOrTheCircuitsArrayElement(string name, int circuit, string expected)
        {
            _ = Dir;
            Assert.Equal(expected, WinBC.GetWinBCChannelName(name, circuit));
        }

        [Fact]
        public void CircuitChannelsAreWrittenAsStringElseNumberAndCopiedBetweenKinds()
        {
            _ = Dir;
            // Exactly two circuits are expected, and in this order.
            Assert.Equal(new[] { "Cct1", "Cct2" }, WinBC.GetCircuitNames());
            // A string circuit channel stores the text as given. A numeric one parses "7.5" and is
            // read back through the array element name voCellTemp[2].
            WinBC.SetCircuitChannel("vsTestName", 2, "Endurance");
            Assert.Equal("Endurance", WinBC.GetCircuitChanStrValue("vsTestName", 2));
            WinBC.SetCircuitChannel("voCellTemp", 2, "7.5");
            Assert.Equal(7.5, Num("voCellTemp[2]"));

            // Copying a channel into a string circuit channel stores the source value as text, so
            // voOilPressure must hold 3.5 for this assertion to pass.
            WinBC.SetCircuitChanChan("vsTestName", 2, "voOilPressure");
            Assert.Equal("3.5", WinBC.GetCircuitChanStrValue("vsTestName", 2));
            // Copying a string channel into a numeric one parses it: "12.5" gives 12.5. The later
            // "Idle" cannot be parsed, so the target keeps 12.5 instead of becoming 0.
            WinBC.SetCircuitChannel("vsTestName", 1, "12.5");
            WinBC.SetCircuitChanChan("voCellTemp", 2, "vsTestName[1]");
            Assert.Equal(12.5, Num("voCellTemp[2]"));
            WinBC.SetCircuitChannel("vsTestName", 1, "Idle");
            WinBC.SetCircuitChanChan("voCellTemp", 2, "vsTestName[1]");
            Assert.Equal(12.5, Num("voCellTemp[2]"));
            // Puts voCellTemp[2] back to 22, the value the other tests also restore.
            WinBC.SetCircuitChannel("voCellTemp", 2, "22");

            // 3725.5 s is 1 h 2 min 5.5 s, shown with one decimal. 59.9 s with no decimals shows
            // 59, so seconds are truncated, not rounded. 1.05 s with two decimals keeps both.
            Assert.Equal("01:02:05.5", WinBC.GetTimeFormat(3725.5, 1));
            Assert.Equal("00:00:59", WinBC.GetTimeFormat(59.9, 0));
            Assert.Equal("00:00:01.05", WinBC.GetTimeFormat(1.05, 2));
        }

        [Fact]
        public void BatteryDataFillsTheCircuitChannelsAndIniWhichReloadsThem()
        {
            // Only keys between [STARTCONTENTS] and [ENDCONTENTS] are loaded, so the voCellTemp=1
            // after the end marker must not replace 31.5. The Table line holds a tab and is later
            // shown not to reach the INI.
            Write(@"Specimen/B100.sc2", "[STARTCONTENTS]\nvsTestName=Cycle life\nvoCellTemp=31.5\nvoTorqueSetpoint=42\nTable=a\tb\n[ENDCONTENTS]\nvoCellTemp=1\n");
            // Variable list that declares vsTestName as a String channel.
            Write(@"varlists/Cct.uvl", "vsTestName\tString\n");
            WinBC.LoadBatteryData("B100", "Cct2");
            Assert.Equal("Cycle life", WinBC.GetCircuitChanStrValue("vsTestName", 2));
            Assert.Equal(31.5, Num("voCellTemp[2]"));
            // voTorqueSetpoint is read without an index, so it is set as a plain channel rather
            // than a circuit element. The test writes it back to 0 at the end.
            Assert.Equal(42, Num("voTorqueSetpoint"));
            // Loading also writes the values to Cct2.ini in Dir. The Table key is absent there, so
            // its read returns the "" default.
            string ini = Path.Combine(Dir, "Cct2.ini");
            Assert.Equal("Cycle life", INI.Read("vsTestName", "", ini));
            Assert.Equal("31.5", INI.Read("voCellTemp", "", ini));
            Assert.Equal("", INI.Read("Table", "", ini));

            // After two calls, the second id is current and the first has moved to vsBattIDPrev,
            // both in the channel and in the INI.
            WinBC.SetCircuitBatteryID("Cct2", "B200", "", 2, false);
            WinBC.SetCircuitBatteryID("Cct2", "B300", "", 2, false);
            Assert.Equal("B300", WinBC.GetCircuitChanStrValue("vsBattID", 2));
            Assert.Equal("B200", WinBC.GetCircuitChanStrValue("vsBattIDPrev", 2));
            Assert.Equal("B200", INI.Read("vsBattIDPrev", "", ini));

            // Overwrites the channels so the reload below can be seen restoring the INI values:
            // the text, the battery id and 31.5.
            WinBC.SetCircuitChannel("vsTestName", 2, "");
            WinBC.SetCircuitChannel("vsBattID", 2, "x");
            WinBC.SetCircuitChannel("voCellTemp", 2, "22");
            Assert.True(WinBC.ReloadChannelsFromINI("Cct2"));
            Assert.Equal("Cycle life", WinBC.GetCircuitChanStrValue("vsTestName", 2));
            Assert.Equal("B300", WinBC.GetCircuitChanStrValue("vsBattID", 2));
            Assert.Equal(31.5, Num("voCellTemp[2]"));
            // A circuit with no INI file makes the reload return false.
            Assert.False(WinBC.ReloadChannelsFromINI("Cct9"));
            WinBC.SetCircuitChannel("voCellTemp", 2, "22");
            RDB.RDBGetHandleWriteDouble("voTorqueSetpoint", 0);
        }

        [Fact]
        public void ScheduleHeaderLoadsOnlyTheListPages()
        {
            // Two pages are declared before the contents: Settings as LIST and Steps as TABLE. The
            // header load applies only the LIST page's section, so vsTestName is set and the
            // voCellTemp=99 under Steps is skipped.
            Write(@"Schedules/Warmup.sc2", "pagetype=LIST\nname= Settings\npagetype=TABLE\nname= Steps\n[STARTCONTENTS]\n[Settings]\nvsTestName=Warmup run\n[Steps]\nvoCellTemp=99\n[ENDCONTENTS]\n");
            WinBC.LoadSC2Header("Warmup", "Cct2");
            Assert.Equal("Warmup run", WinBC.GetCircuitChanStrValue("vsTestName", 2));
            Assert.NotEqual(99, Num("voCellTemp[2]"));
        }

        [Fact]
        public void ParameterDbFilesAndComboItemsComeFromTheSolutionFiles()
        {
            // Only North.db exists in the DB folder. The INI list names North and South and ends
            // with a trailing comma.
            Write(@"DB/North.db", "");
            INI.Write(null, "BTSPARAMDBFILES", "North.db,South.db,", null);
            try
            {
                // Without an argument, every listed name is returned without .db and the empty
                // entry after the trailing comma is skipped. With true, only files that exist on
                // disk are returned.
                Assert.Equal(new[] { "North", "South" }, WinBC.GetBTSParameterDBFiles());
                Assert.Equal(new[] { "North" }, WinBC.GetBTSParameterDBFiles(true));
            }
            finally
            {
                // Clears the key again so no other test sees the list.
                INI.Write(null, "BTSPARAMDBFILES", null, null);
            }
            RepositoryItemComboBox cbo = new RepositoryItemComboBox();
            // Each line gives one item: the text before any comma, trimmed. So "Charge,1" gives
            // Charge and " Rest " gives Rest.
            WinBC.FillComboboxFromFile(ref cbo, Write("steps.csv", "Charge,1\n Rest \n"));
            Assert.Equal(new object[] { "Charge", "Rest" }, Enumerable.Range(0, cbo.Items.Count).Select(i => cbo.Items[i]));
        }

        [Fact]
        public void SystemLogHasItsTypesInfoAndTheEventsOfASection()
        {
            // #TYPE lines map type codes to text, and [Run 2] starts a second section. The C#
            // "\\n" writes a backslash and n into the file, which the event text must turn into a
            // real line break.
            string path = Write("sys.log", "#TYPE -1 Error\n#TYPE -3 Log\n2024-01-02 03:04:05.25\t-3\tstarted\n[Run 2]\n"
                + "2024-01-02 03:05:00\t-1\tline1\\nline2\n2024-01-02 03:06:00\t-9\todd\n");
            SysLog log = new SysLog();
            Assert.True(log.Open(path));
            // Sorting by descending key puts -1 (Error) before -3 (Log).
            Assert.Equal("Error,Log", string.Join(",", log.mapTypeText.OrderBy(t => -t.Key).Select(t => t.Value)));
            // Three event lines in two sections. FirstTime is Unix seconds, so the .25 fraction of
            // the first time is dropped. The comparison in UTC shows the file time is taken as
            // UTC.
            Assert.Equal(3, log.Info.nEvents);
            Assert.Equal(2, log.Info.nSections);
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc), DateTimeOffset.FromUnixTimeSeconds(log.Info.FirstTime).UtcDateTime);

            // Section 1 is the one after [Run 2], so its first event is the -1 line.
            IntPtr h = log.GetFirstEventHandle(1);
            SysLogEvent e = new SysLogEvent();
            Assert.True(log.GetNextEvent(ref h, ref e));
            Assert.Equal("Error/line1\nline2", e.TypeText + "/" + e.Text);
            // The event time is the file's UTC time converted to local time.
            Assert.Equal(new DateTime(2024, 1, 2, 3, 5, 0, DateTimeKind.Utc).ToLocalTime(), e.Time);
            Assert.Equal(16, e.TypeImage.Width);
            Assert.True(log.GetNextEvent(ref h, ref e));
            // Code -9 has no #TYPE line, so its text is Unknown, yet it still gets an image.
            Assert.Equal("Unknown/odd", e.TypeText + "/" + e.Text);
            Assert.NotNull(e.TypeImage);
            // The handle reaches the end after the section's two events.
            Assert.False(log.GetNextEvent(ref h, ref e));
            log.Close();
        }

        [Fact]
        public void DisplaySettingsGoToTheirChannelAndTheIni()
        {
            _ = Dir;
            float f = 0;
            // Each tuple is label type value, expected name display text, expected units display
            // text and units value. The two cases move both settings each way, so a setting that
            // is never written fails.
            foreach (var c in new[] { Tuple.Create(2f, "Customer Name", "SI Units", 0f), Tuple.Create(0f, "Channel Name", "Original Units", 3f) })
            {
                DisplayUtil.SetVoSysDisplayLabelType(c.Item1);
                DisplayUtil.SetVoSysDisplayUnits(c.Item4);
                RDB.RDBGetHandleRead("voSysDisplayLabelType", "EU", ref f);
                Assert.Equal(c.Item1, f);
                RDB.RDBGetHandleRead("voSysDisplayUnitsType", "EU", ref f);
                Assert.Equal(c.Item4, f);
                Assert.Equal(c.Item2, INI.Read("CurrentChannelNameDisplay", "", null));
                Assert.Equal(c.Item3, INI.Read("CurrentChannelUnitsDisplay", "", null));
            }

            // Without SolutionType the active schedule name channel is vsSysSchName. With WinBC,
            // circuit 2 maps to vsTestName[2], while circuit -1 still gives vsSysSchName.
            Assert.Equal("vsSysSchName", DisplayUtil.GetActiveScheduleNameChannel(2));
            INI.Write(null, "SolutionType", "WinBC", null);
            try
            {
                Assert.Equal("vsTestName[2]", DisplayUtil.GetActiveScheduleNameChannel(2));
                Assert.Equal("vsSysSchName", DisplayUtil.GetActiveScheduleNameChannel(-1));
            }
            finally
            {
                // Resets SolutionType so other tests take the default path again.
                INI.Write(null, "SolutionType", "", null);
            }
        }

        [Fact]
        public void LabCentralServerConnectionAndFileStore()
        {
            string cfg = Path.Combine(INI.SystemDir, "Config.ini");
            // The server name is taken from this UNC path, so the test expects its host part.
            INI.Write(null, "ICENTRAL", @"\\labserver\share", cfg);
            try
            {
                Assert.Equal("labserver", iCentralAPI.GetServerName());
                // Connecting fails while flgSysICentral is 0, and still fails with the flag set
                // but no port. Only once the port is set does the call go on to COM activation.
                Assert.False(iCentralAPI.ConnectToiCentral("", "", "", 0));
                RDB.RDBGetHandleWriteDouble("flgSysICentral", 1);
                Assert.False(iCentralAPI.ConnectToiCentral("", "", "", 0));
                INI.Write(null, "ICentralServerPort", "4000", cfg);
                // Mono has no COM activation: GetTypeFromProgID("iCentralAPI.TestData") throws (see README)
                Assert.Throws<NotImplementedException>(() => iCentralAPI.ConnectToiCentral("", "", "", 0));
            }
            finally
            {
                // Clears the flag and both Config.ini keys even if an assertion failed.
                RDB.RDBGetHandleWriteDouble("flgSysICentral", 0);
                INI.Write(null, "ICENTRAL", null, cfg);
                INI.Write(null, "ICentralServerPort", null, cfg);
            }

            // The local file store is the LabCentral folder under Dir.
            string local = Write("r1.txt", "report one"), other = Write("r2.txt", "report two");
            ulong flags = 0;
            string id = "", who = "";
            // An empty id stores a new file. The copy keeps the local file name, which comes back
            // as the id.
            Assert.True(iCentralAPI.PutFile("", local, ref flags, ref id, "first", "op"));
            Assert.Equal("r1.txt", id);
            // Equality is by content: "report two" has the same length but other bytes, and
            // "report" is shorter, so both compare unequal.
            Assert.True(iCentralAPI.AreFilesEqual(local, Path.Combine(Dir, "LabCentral", "r1.txt")));
            Assert.False(iCentralAPI.AreFilesEqual(local, other));
            Assert.False(iCentralAPI.AreFilesEqual(local, Write("r3.txt", "report")));
            // A lock is a sidecar file named after the stored file plus .lock. Its first line is
            // returned through who as the locking user.
            Assert.False(iCentralAPI.FileLocked("r1.txt", ref who));
            Write("LabCentral/r1.txt.lock", "alice\n");
            Assert.True(iCentralAPI.FileLocked("r1.txt", ref who));
            Assert.Equal("alice", who);
            // Putting a new version over a locked id fails.
            Assert.False(iCentralAPI.PutFile("r1.txt", other, ref flags, ref id, "second", "op"));

            // The capacity of 4 is smaller than the report, yet the whole text is expected back.
            StringBuilder sb = new StringBuilder(4);
            // The URL's last path segment, without the query, selects the stored r1.txt and the
            // call returns 0. A name with no stored file returns -1.
            Assert.Equal(0, iCentralAPI.GetReport("http://labserver/reports/r1.txt?id=7", sb, "op", ""));
            Assert.Equal("report one", sb.ToString());
            Assert.Equal(-1, iCentralAPI.GetReport("http://labserver/none.txt", sb, "op", ""));
        }

        [Fact]
        public void PerformanceCountersGoToTheirChannelsAndTheLog()
        {
            // The perf log is written to the logs folder under Dir. The finally block deletes it.
            string logs = Directory.CreateDirectory(Path.Combine(Dir, "logs")).FullName;
            // Logging is on only while this test runs.
            AppInfo.PerfLogEnabled = true;
            try
            {
                // The counters build up across tests, so the count is compared with its value
                // before this Start/End pair.
                double n = Num("voSysPerfTotal.n");
                Console.PerfLog.Start("Lib");
                Console.PerfLog.End("Lib");
                Console.PerfLog.Write("lib.perf.log");
                Assert.Equal(n + 1, Num("voSysPerfTotal.n"));
                Assert.True(Num("voSysPerfTotal.t") > 0);
                // The file has a header row, a row for the timer (its name in lower case) and a
                // Total row.
                string[] lines = File.ReadAllLines(Path.Combine(logs, "lib.perf.log"));
                Assert.StartsWith("Name\tElapsed (ms)", lines[0]);
                Assert.Contains(lines, l => l.StartsWith("lib\t"));
                Assert.Contains(lines, l => l.StartsWith("Total\t"));
            }
            finally
            {
                AppInfo.PerfLogEnabled = false;
                Directory.Delete(logs, true);
            }
        }

        /// <summary>
        /// Data row for the grid test. C is bound to a hidden column.
        /// </summary>
        public class Row
        {
            public string A { get; set; }
            public string B { get; set; }
            public int C { get; set; }
        }

        [Fact]
        public void GridPastesTabSeparatedLinesFromTheFocusedCellAndExportsVisibleColumns()
        {
            TestSupport.Ui(() =>
            {
                using (Form form = new Form())
                {
                    var rows = new BindingList<Row> { new Row { A = "a0", B = "b0" }, new Row { A = "a1" }, new Row { A = "a2" } };
                    GridControl grid = new GridControl { Dock = DockStyle.Fill };
                    GridView view = new GridView();
                    grid.MainView = view;
                    // C is hidden, so it is left out of the export but still takes pasted values.
                    view.Columns.AddRange(new[] { new GridColumn { FieldName = "A" }, new GridColumn { FieldName = "B" }, new GridColumn { FieldName = "C", Visible = false } });
                    grid.DataSource = rows;
                    form.Controls.Add(grid);
                    form.Show();
                    TestSupport.Pump();
                    // The grid's first child is a DataGridView. Its current cell is the focused
                    // cell the paste starts from: row 1, column A.
                    DataGridView dgv = (DataGridView)grid.Controls[0];
                    dgv.CurrentCell = dgv[0, 1];
                    // The first line has four fields and the second has two.
                    Clipboard.SetText("x\ty\t5\t9\r\np\tq");
                    // '\x16' is the Ctrl+V character. From row 1: x→A, y→B, 5→the hidden C, and 9
                    // falls past the last column. The next line fills row 2.
                    Assert.True(GridViewHelper.HandleGridViewPaste(view, new KeyPressEventArgs('\x16')));
                    Assert.Equal("x y 5 p q", string.Join(" ", rows[1].A, rows[1].B, rows[1].C, rows[2].A, rows[2].B));

                    string file = Path.Combine(Dir, "grid.txt");
                    // Only the visible columns A and B appear in the header.
                    Assert.True(GridViewHelper.ExportToFile(grid, file));
                    Assert.Equal("A\tB", File.ReadAllLines(file)[0]);
                    // With check-box selection, the export adds a Selected column first. Moving
                    // the current cell to row 0 makes only that row Checked.
                    view.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CheckBoxRowSelect;
                    dgv.CurrentCell = dgv[0, 0];
                    Assert.True(GridViewHelper.ExportToFile(grid, file));
                    Assert.Equal(new[] { "Selected\tA\tB", "Checked\ta0\tb0", "Unchecked\tx\ty", "Unchecked\tp\tq" }, File.ReadAllLines(file));
                }
            });
        }

        [Fact]
        public void ItemsAreCopiedAsXmlWithTheirTypesToADataObjectOrTheClipboard()
        {
            TestSupport.Ui(() =>
            {
                using (Console.Panels.TilePanel tile = new Console.Panels.TilePanel { ChannelNames = "voOilTemp" })
                {
                    DataObject o = new DataObject();
                    // The XML is stored under the given format name: an Items root with one Item
                    // per object, holding the assembly-qualified ItemType and a Properties element
                    // with one child per property.
                    ClipboardHelper.CopyItem("AP.Items", tile, o);
                    XmlDocument d = new XmlDocument();
                    d.LoadXml((string)o.GetData("AP.Items"));
                    Assert.Equal(typeof(Console.Panels.TilePanel).AssemblyQualifiedName, d.SelectSingleNode("/Items/Item/ItemType").InnerText);
                    Assert.Equal("voOilTemp", d.SelectSingleNode("/Items/Item/Properties/ChannelNames").InnerText);

                    // This overload writes to the clipboard. The same tile listed twice gives two
                    // Item elements, so duplicates are kept.
                    ClipboardHelper.CopyItems("AP.Items", new List<IXmlNodeSerialize> { tile, tile });
                    d.LoadXml((string)Clipboard.GetData("AP.Items"));
                    Assert.Equal(2, d.SelectNodes("/Items/Item").Count);
                }
            });
        }

        [Fact]
        public void PlainClickOnATreeListNodeLeavesOnlyThatNodeSelected()
        {
            TestSupport.Ui(() =>
            {
                using (Form form = new Form())
                {
                    TreeList tl = new TreeList { Dock = DockStyle.Fill };
                    form.Controls.Add(tl);
                    var nodes = new[] { "n0", "n1", "n2" }.Select(n => tl.AppendNode(n, null)).ToList();
                    form.Show();
                    TestSupport.Pump();
                    // All three nodes start selected, so the test can see which clicks reduce the
                    // selection.
                    nodes.ForEach(n => n.Selected = true);
                    // The hit point is taken from the inner TreeView's node bounds and converted
                    // to TreeList client coordinates, as the helper expects.
                    TreeView tv = (TreeView)tl.Controls[0];
                    var r = tv.Nodes[1].Bounds;
                    var p = tl.PointToClient(tv.PointToScreen(new Point(r.X + 2, r.Y + r.Height / 2)));
                    // A right click leaves the multiple selection as it is. A left click on the
                    // same point leaves only node 1 selected.
                    TreeListHelper.FixMultiSelect(tl, new MouseEventArgs(MouseButtons.Right, 1, p.X, p.Y, 0));
                    Assert.Equal(3, tl.Selection.Count);
                    TreeListHelper.FixMultiSelect(tl, new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
                    Assert.Same(nodes[1], tl.Selection.Cast<object>().Single());
                }
            });
        }

        [Fact]
        public void ImagesAreLoadedFromFileOrArtAndResizedWithOrWithoutAspectRatio()
        {
            // A 40×20 red PNG is saved in the Art folder under the system folder, and an icon in
            // Dir.
            string art = Path.Combine(INI.SystemDir, "Art"), path;
            Directory.CreateDirectory(art);
            using (Bitmap red = new Bitmap(40, 20))
            {
                using (Graphics g = Graphics.FromImage(red))
                    g.Clear(Color.Red);
                red.Save(Path.Combine(art, "lib.png"), System.Drawing.Imaging.ImageFormat.Png);
            }
            using (FileStream fs = File.Create(Path.Combine(Dir, "lib.ico")))
                SystemIcons.Application.Save(fs);
            Image png;
            try
            {
                // A bare file name is looked up in the Art folder, and the path it was found at is
                // returned. The file is deleted even if this fails.
                png = ImageHelper.FromFile("lib.png", out path);
                Assert.Equal(Path.Combine(art, "lib.png"), path);
            }
            finally
            {
                File.Delete(Path.Combine(art, "lib.png"));
            }
            // A full path is loaded as given, including an .ico. An unknown name gives null.
            Assert.True(ImageHelper.FromFile(Path.Combine(Dir, "lib.ico"), out path).Width > 0);
            Assert.Null(ImageHelper.FromFile("none.png", out path));

            // Fitting 40×20 into 20×20 while keeping the aspect ratio gives a 20×10 image with
            // transparent space above it, so (10,2) has alpha 0 and (10,10) is red. Without the
            // ratio the image is stretched and (10,2) is red.
            Bitmap kept = (Bitmap)ImagePlacement.resizeImage(20, 20, png, true);
            Bitmap full = (Bitmap)ImagePlacement.resizeImage(20, 20, png, false);
            Assert.Equal(0, kept.GetPixel(10, 2).A);
            Assert.Equal(Color.Red.ToArgb(), kept.GetPixel(10, 10).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), full.GetPixel(10, 2).ToArgb());
            // Zoom maps to the editors' Squeeze placement.
            Assert.Equal(DevExpress.XtraEditors.ImageLocation.Squeeze, ImageLocationEx.Zoom.ToImageLocation());

            // A rectangle wholly off screen is centred in the primary working area at its own
            // size: left = wa.Left + (wa.Width − 100) / 2. A visible rectangle is left unchanged.
            Rectangle off = new Rectangle(-5000, -5000, 100, 50), on = new Rectangle(10, 10, 100, 50);
            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            DrawingHelper.EnsureVisible(ref off);
            DrawingHelper.EnsureVisible(ref on);
            Assert.Equal(new Rectangle(wa.Left + (wa.Width - 100) / 2, wa.Top + (wa.Height - 50) / 2, 100, 50), off);
            Assert.Equal(new Rectangle(10, 10, 100, 50), on);
        }

        [Fact]
        public void ApplicationSettingsSetTheUiLanguageAndTheBrowserEmulation()
        {
            const string Key = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
            // With the key removed, the first call has to create it. The second call finds it
            // present and overwrites the value.
            Registry.CurrentUser.DeleteSubKeyTree(Key, false); // the key is made for a user who has none yet
            // The value is named after the AppDomain's friendly name and holds the number passed
            // in.
            ConsoleAppHelper.SetBrowserControlEmulationVersion(11000);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key))
                Assert.Equal(11000, (int)key.GetValue(AppDomain.CurrentDomain.FriendlyName));
            Registry.CurrentUser.CreateSubKey(Key).Close();
            ConsoleAppHelper.SetBrowserControlEmulationVersion(11001);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key, true))
            {
                Assert.Equal(11001, (int)key.GetValue(AppDomain.CurrentDomain.FriendlyName));
                // The value is removed afterwards so the user's registry keeps no entry from the
                // test.
                key.DeleteValue(AppDomain.CurrentDomain.FriendlyName);
            }
            // Called only to check that it does not throw.
            ConsoleAppHelper.EnableSkins();

            // LANGID is read from \powertek.app\config.ini: the product's folder at the root of the drive
            System.Globalization.CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
            // Recorded so the finally block deletes the root folder only if this test created it.
            bool existed = Directory.Exists("/powertek.app");
            try
            {
                Directory.CreateDirectory("/powertek.app");
            }
            catch (UnauthorizedAccessException)
            {
                // Without rights to create the folder the test ends here with no language checks.
                return;
            }
            try
            {
                File.WriteAllText("/powertek.app/config.ini", "LANGID=1031\n");
                // The call returns the LANGID it read and sets the thread's UI culture to it. An
                // ID that is not a valid culture returns -1.
                Assert.Equal(1031, ConsoleAppHelper.SetGUILanguage());
                Assert.Equal(1031, Thread.CurrentThread.CurrentUICulture.LCID);
                File.WriteAllText("/powertek.app/config.ini", "LANGID=12345678\n");
                Assert.Equal(-1, ConsoleAppHelper.SetGUILanguage());
            }
            finally
            {
                // The UI culture is put back so later tests on this thread are not affected.
                Thread.CurrentThread.CurrentUICulture = ui;
                File.Delete("/powertek.app/config.ini");
                if (!existed)
                    Directory.Delete("/powertek.app");
            }
        }

        [Fact]
        public void DragBeginsPastTheClipSizeUnlessRefused()
        {
            using (Panel c = new Panel())
            {
                DragHelper drag = new DragHelper(c);
                // refuse sets CanDrag's Cancel and cancel sets BeginDrag's Cancel. begun counts
                // how often BeginDrag is raised.
                bool refuse = true, cancel = false;
                int begun = 0;
                drag.CanDrag += (s, e) => e.Cancel = refuse;
                drag.BeginDrag += (s, e) => { begun++; e.Cancel = cancel; };
                // While CanDrag cancels, even a 20 px move starts no drag.
                Raise(c, "OnMouseDown", Mouse(MouseButtons.Left, 10, 10));
                Raise(c, "OnMouseMove", Mouse(MouseButtons.Left, 30, 30));
                Assert.Equal(0, begun);
                refuse = false;
                Raise(c, "OnMouseDown", Mouse(MouseButtons.Left, 10, 10));
                // A move of 5 px in each direction starts no drag, nor does a far move with the
                // right button. A move of 6 px in x with the left button does.
                Raise(c, "OnMouseMove", Mouse(MouseButtons.Left, 15, 5));
                Raise(c, "OnMouseMove", Mouse(MouseButtons.Right, 30, 30));
                Assert.Equal(0, begun);
                Raise(c, "OnMouseMove", Mouse(MouseButtons.Left, 16, 10));
                Assert.Equal(1, begun);
                // BeginPoint is the mouse-down point, not the point where the drag began.
                Assert.Equal(new Point(10, 10), drag.BeginPoint);
                cancel = true;
                // With BeginDrag now cancelled, the two further moves raise it only once more.
                Raise(c, "OnMouseMove", Mouse(MouseButtons.Left, 17, 10));
                Raise(c, "OnMouseMove", Mouse(MouseButtons.Left, 18, 10));
                Assert.Equal(2, begun);
                Raise(c, "OnMouseDown", Mouse(MouseButtons.Left, 10, 10));
                // Releasing the button sets BeginPoint back to Point.Empty.
                Raise(c, "OnMouseUp", Mouse(MouseButtons.Left, 10, 10));
                Assert.Equal(Point.Empty, drag.BeginPoint);
            }
        }

        [Fact]
        public void RightClickSelectsTheItemUnderTheMouseAndWhiteSpaceNone()
        {
            TestSupport.Ui(() =>
            {
                using (Form form = new Form())
                {
                    UserControl uc = new UserControl { Dock = DockStyle.Fill };
                    Panel pnl = new Panel { Dock = DockStyle.Fill };
                    // Two items side by side, leaving space to their right for the click on blank
                    // panel.
                    ConsolePanelBase[] items = { new ConsolePanelBase { Bounds = new Rectangle(0, 0, 50, 50) }, new ConsolePanelBase { Bounds = new Rectangle(60, 0, 50, 50) } };
                    pnl.Controls.AddRange(items);
                    uc.Controls.Add(pnl);
                    form.Controls.Add(uc);
                    BarManager bm = new BarManager();
                    SelectionMgr mgr = new SelectionMgr();
                    // Popup queries for the user control go to SelectionMgr, which updates the
                    // selection before the menu shows.
                    bm.QueryShowPopupMenu += (s, e) => mgr.HandleQueryShowPopupMenu(uc, s, e);
                    bm.SetPopupContextMenu(uc, new PopupMenu(bm));
                    form.Show();
                    TestSupport.Pump();

                    items[0].Selected = true;
                    // Outside design mode, a right click on an unselected item replaces the
                    // selection with that item.
                    Raise(items[1], "OnMouseUp", Mouse(MouseButtons.Right, 5, 5));
                    Assert.Equal(new Control[] { items[1] }, mgr.GetSelection(uc));
                    AppInfo.DesignMode = true;
                    try
                    {
                        // In design mode, a right click on an item that is already selected keeps
                        // both items selected.
                        items[0].Selected = true;
                        Raise(items[0], "OnMouseUp", Mouse(MouseButtons.Right, 5, 5));
                        Assert.Equal(2, mgr.GetSelection(uc).Count);
                    }
                    finally
                    {
                        AppInfo.DesignMode = false;
                    }
                    // A right click on blank panel space clears the selection.
                    Raise(pnl, "OnMouseUp", Mouse(MouseButtons.Right, 200, 100));
                    Assert.Empty(mgr.GetSelection(uc));
                }
            });
        }

        [Fact]
        public void CollectionsAddRangesNotifyRemovalsAndFindMessagesById()
        {
            SmartCollection<int> smart = new SmartCollection<int>(new[] { 1 });
            var changes = new List<string>();
            // Each entry records the action and the contents at the time it is raised.
            smart.CollectionChanged += (s, e) => changes.Add(e.Action + ":" + string.Join(",", smart));
            smart.AddRange(new[] { 2, 3 });
            smart.Reset(new[] { 4 });
            // AddRange and Reset each raise one Reset, after the items have changed.
            Assert.Equal(new[] { "Reset:1,2,3", "Reset:4" }, changes);

            BindingListEx<string> list = new BindingListEx<string> { "a", "b" };
            // BeforeRemove is raised while the item is still present: index 1, item b, count 2.
            list.BeforeRemove += (s, e) => changes.Add(e.NewIndex + ":" + list[e.NewIndex] + "/" + list.Count);
            list.RemoveAt(1);
            Assert.Equal("1:b/2", changes.Last());

            BaseGridCollection grid = new BaseGridCollection(typeof(MailMsg));
            grid.ListChanged += (s, e) => changes.Add(e.ListChangedType + " " + e.NewIndex);
            MailMsg m0 = new MailMsg("s", "zero"), m1 = new MailMsg("s", "one"), m2 = new MailMsg("s", "two");
            // Add returns the new index, 0 then 1, which sum to 1. Insert at 0 then moves m1 to
            // index 2.
            Assert.Equal(1, grid.Add(m0) + grid.Add(m1));
            grid.Insert(0, m2);
            Assert.Equal(2, grid.IndexOf(m1));
            Assert.True(grid.Contains(m2));
            grid.Remove(m0);
            // After m0 is removed the list is m2, m1. An index past the end returns null instead
            // of throwing.
            Assert.Same(m1, grid[1]);
            Assert.Null(grid[2]);
            Assert.Contains("displaymsg", ((ITypedList)grid).GetItemProperties(null).Cast<PropertyDescriptor>().Select(p => p.Name));
            grid.Clear();
            Assert.Equal(0, grid.Count);
            // The first three entries come from the earlier collections. The Insert is expected to
            // add no entry, Remove of m0 at index 1 gives ItemDeleted 1, and Clear gives Reset
            // with index -1.
            Assert.Equal(new[] { "ItemAdded 0", "ItemAdded 1", "ItemDeleted 1", "Reset -1" }, changes.Skip(3));
            // Reads the list from another thread and reports whether the read finished within 5 s.
            // It is run after each throwing call, so a call that throws must not stop the list
            // from being read from another thread.
            Func<bool> free = () => System.Threading.Tasks.Task.Run(() => grid[0]).Wait(5000);
            Assert.Throws<ArgumentOutOfRangeException>(() => grid.RemoveAt(0));
            Assert.True(free());
            // A ListChanged handler that throws makes Add throw too.
            grid.ListChanged += (s, e) => throw new InvalidOperationException();
            Assert.Throws<InvalidOperationException>(() => grid.Add(m0));
            Assert.True(free());
        }

        [Theory]
        [InlineData("8, 6", null)]
        [InlineData("0,0", null)]
        [InlineData("8", "Separate the arrow width and height with a comma, for example 8, 6.")]
        [InlineData("-1,6", "Enter the arrow size as two numbers of 0 or more: width, height.")]
        [InlineData("a,b", "Enter the arrow size as two numbers of 0 or more: width, height.")]
        [InlineData("", "Enter the arrow size as two numbers of 0 or more: width, height.")]
        public void ArrowSizeIsTwoNumbersOfZeroOrMore(string value, string error)
        {
            // The validation attribute is looked up by name in the assembly that holds RDB and
            // created with no arguments.
            var rule = (System.ComponentModel.DataAnnotations.ValidationAttribute)Activator.CreateInstance(typeof(RDB).Assembly.GetType("Console.ArrowSizeValidation"));
            var result = rule.GetValidationResult(value, new System.ComponentModel.DataAnnotations.ValidationContext(this));
            // A null result means the value is valid, hence the null-conditional read. A missing
            // comma has its own message, while negative, non-numeric and empty values share the
            // other.
            Assert.Equal(error, result?.ErrorMessage);
        }

        [Fact]
        public void InlineRenameOfTabPagesDockPanelsAndFormsTakesEnterNotEscapeNorAnEmptyName()
        {
            TestSupport.Ui(() =>
            {
                using (XtraForm form = new XtraForm { IsMdiContainer = true, Size = new Size(600, 400) })
                {
                    // The host panel holds a tab page, a dock panel and a non-top-level form. An
                    // MDI manager gives the child form a tab page.
                    Panel host = new Panel { Bounds = new Rectangle(0, 0, 300, 200) };
                    XtraTabPage page = new XtraTabPage { Text = "Page", Bounds = new Rectangle(10, 20, 200, 100) };
                    DockPanel dock = new DockPanel { Text = "Dock", Location = new Point(20, 30) };
                    XtraForm panel = new XtraForm { TopLevel = false, Text = "Panel", Location = new Point(40, 50) };
                    host.Controls.AddRange(new Control[] { page, dock, panel });
                    form.Controls.Add(host);
                    XtraTabbedMdiManager mdi = new XtraTabbedMdiManager { MdiParent = form };
                    Form child = new Form { MdiParent = form, Text = "Child" };
                    form.Show();
                    child.Show();
                    panel.Show();
                    TestSupport.Pump();

                    var renamed = new List<object>();
                    TabPageRename tabRename = new TabPageRename();
                    tabRename.Renamed += (s, e) => renamed.Add(s);
                    // Escape applies nothing. The tab page editor is inset 2 px from the page
                    // (10,20 → 12,22), is 4 px narrower and is the font height plus 6 tall.
                    Assert.Equal(new Rectangle(12, 22, 196, page.Font.Height + 6), Rename(tabRename, page, host, "First", Keys.Escape));
                    // A name of only whitespace is rejected and the old text stays.
                    Rename(tabRename, page, host, " ", Keys.Return);
                    Assert.Equal("Page", page.Text);
                    Rename(tabRename, page, host, "First", Keys.Return);
                    Assert.Equal("First", page.Text);
                    // Renamed is raised only for the accepted name, with the page as sender.
                    Assert.Equal(new object[] { page }, renamed);
                    // Windows moves the focus off the editor that a key hides (Leave); Mono does not, so Leave is raised here
                    TextEdit editor = host.Controls.OfType<TextEdit>().Single();
                    // Raising Leave when the editor hides lets the test check that Escape followed
                    // by Leave still applies nothing, while Return followed by Leave renames only
                    // once.
                    editor.VisibleChanged += (s, e) => { if (!editor.Visible) Raise(editor, "OnLeave", EventArgs.Empty); };
                    Rename(tabRename, page, host, "Cancelled", Keys.Escape);
                    Rename(tabRename, page, host, "Again", Keys.Return);
                    Assert.Equal(new object[] { page, page }, renamed);
                    Assert.Equal("Again", page.Text);

                    // The MDI tab page editor is shown on the form itself, not on the host panel.
                    Rename(new MdiTabPageRename(), mdi.Pages[child], form, "Second", Keys.Return);
                    // Dock panel and form editors sit 4 px right of and below the control's
                    // location and are 100×24.
                    Assert.Equal(new Rectangle(24, 34, 100, 24), Rename(new DockPanelRename(), dock, host, "Third", Keys.Return));
                    Assert.Equal(new Rectangle(44, 54, 100, 24), Rename(new XtraFormRename(), panel, host, "Fourth", Keys.Return));
                    Assert.Equal("Second Third Fourth", string.Join(" ", child.Text, dock.Text, panel.Text));
                }
            });
        }
    }
}
