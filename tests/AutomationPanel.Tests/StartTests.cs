/*
 * Starts the main window on the shared UI thread against the copied support folder. It checks the
 * layouts opened at startup, panel updates from database values, the performance log, mailslot
 * commands and design mode. Each test creates its own frmMain, shows it and pumps messages before
 * reading state. Tests that add layout files or set AppInfo flags undo them in finally blocks, so
 * the next test again starts with only the Engine layout and the default flags.
 */
using System.IO;
using System.Windows.Forms;
using System.Linq;
using Console;
using Console.Shared;
using DevExpress.XtraTreeList.Nodes;
using Xunit;

namespace AutomationPanel.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowOpensTheDefaultLayoutAndItsTimerUpdatesThePanels()
        {
            TestSupport.Ui(() =>
            {
                using (frmMain main = new frmMain(null))
                {
                    main.Show();
                    TestSupport.Pump();
                    // With no layout named, only the default Engine layout opens, and Single fails
                    // on any other count.
                    LayoutForm lf = main.Layouts.Single();
                    Assert.Equal("Engine", lf.FileName);
                    Assert.Equal(2, lf.Panels.Count);
                    // A layout just loaded from file counts as unchanged.
                    Assert.False(lf.IsDirty);

                    RDB.RDBGetHandleWriteDouble("voEngineSpeed", 1234);
                    // A single update pass is called directly instead of waiting for the window's
                    // timer tick, so the new value reaches the tile at once.
                    main.UpdateLayouts();
                    Label tile = lf.Panels[0].Panel.Controls[0].Controls.OfType<Label>().First();
                    Assert.Contains("1234 rpm", tile.Text);
                    Assert.Contains("123456789", lf.Panels[1].Panel.Controls[0].Controls.OfType<Label>().Last().Text);

                    // a layout file that is not well-formed opens no layout
                    string bad = Path.Combine(TestSupport.Dir, "Layouts", "Bad.layout");
                    File.WriteAllText(bad, "<Layout><Panels>");
                    // Malformed XML is thrown to the caller rather than swallowed, and the main
                    // window keeps the same single layout instance.
                    Assert.Throws<System.Xml.XmlException>(() => main.OpenLayout("Bad"));
                    File.Delete(bad);
                    Assert.Same(lf, main.Layouts.Single());
                }
            });
        }

        [Fact]
        public void WithNoLayoutNamedTheLayoutsThatLoadOnStartupOpenWithTheDefaultOne()
        {
            string dir = Path.Combine(TestSupport.Dir, "Layouts");
            // Only a layout whose LoadOnStartup is True opens together with the default;
            // NotAtStart must stay closed.
            File.WriteAllText(Path.Combine(dir, "AtStart.layout"), "<Layout><LoadOnStartup>True</LoadOnStartup><Panels /></Layout>");
            File.WriteAllText(Path.Combine(dir, "NotAtStart.layout"), "<Layout><LoadOnStartup>False</LoadOnStartup><Panels /></Layout>");
            try
            {
                TestSupport.Ui(() =>
                {
                    using (frmMain main = new frmMain(null))
                    {
                        main.Show();
                        TestSupport.Pump();
                        // The startup layouts come before the default one in the Layouts list.
                        Assert.Equal(new[] { "AtStart", "Engine" }, main.Layouts.Select(lf => lf.FileName));
                    }
                });
            }
            finally
            {
                File.Delete(Path.Combine(dir, "AtStart.layout"));
                File.Delete(Path.Combine(dir, "NotAtStart.layout"));
            }
        }

        [Fact]
        public void ThePerformanceLogIsWrittenToTheSolutionsLogsFolderWithTheTotal()
        {
            // The flag is process-wide, so the finally block turns it off for later tests.
            AppInfo.PerfLogEnabled = true;
            try
            {
                TestSupport.Ui(() =>
                {
                    using (frmMain main = new frmMain(null))
                    {
                        main.Show();
                        TestSupport.Pump();
                        // One update pass records the timing of every panel that gets written to
                        // the log.
                        main.UpdateLayouts();
                    }
                });
                PerfLog.Write("test.perf.log");
                // Write takes only a file name, and the file ends up in the Logs folder of the
                // copied support directory.
                string[] lines = File.ReadAllLines(Path.Combine(TestSupport.Dir, "Logs", "test.perf.log"));
                Assert.StartsWith("Total\t", lines[1]);
                // Panel rows are keyed by their lower-case type name.
                Assert.Contains(lines, l => l.StartsWith("panel.console.panels.tilepanel\t"));
            }
            finally
            {
                AppInfo.PerfLogEnabled = false;
            }
        }

        [Fact]
        public void TheMailslotHandsGroupsToTheLayoutsAndAnswersGetItemProperty()
        {
            TestSupport.Ui(() =>
            {
                using (frmMain main = new frmMain(null))
                {
                    main.Show();
                    TestSupport.Pump();
                    LayoutForm lf = main.Layouts.Single();
                    // Drains any earlier messages on the reply slot so the later Receive returns
                    // only these two answers.
                    Mailbox.Receive("start-reply");
                    Mailbox.Send("test", Mailbox.MAILSLOT_NAME, "$HIDEGROUP;Engine");
                    Mailbox.Send("test", Mailbox.MAILSLOT_NAME, @"GetItemProperty(Tiles2.ChannelNames,\\.\mailslot\start-reply)");
                    Mailbox.Send("test", Mailbox.MAILSLOT_NAME, @"GetItemProperty(NoSuchID.ChannelNames,\\.\mailslot\start-reply)");
                    // The queued mailslot commands are handled during this update pass, not when
                    // they are sent.
                    main.UpdateLayouts();
                    Assert.Equal(new[] { false, true }, lf.Panels.Select(cf => cf.Visible));
                    // An existing ID answers with status 0 and the property's value, and an
                    // unknown ID answers -1 with the requested path.
                    Assert.Equal(new[] { "Response(GetItemProperty,0,vsTestName, voCellTemp, voSysTotalCycles)", "Response(GetItemProperty,-1,NoSuchID.ChannelNames)" },
                        Mailbox.Receive("start-reply").Select(kv => kv.Value));

                    Mailbox.Send("test", Mailbox.MAILSLOT_NAME, "$SHOWGROUP;Engine");
                    main.UpdateLayouts();
                    Assert.True(lf.Panels[0].Visible);
                }
            });
        }

        [Fact]
        public void TheDesignSwitchOpensTheLayoutWithThePropertyManagerDocked()
        {
            TestSupport.Ui(() =>
            {
                // DesignMode is set on the UI thread before the window is built and is cleared in
                // the finally block.
                AppInfo.DesignMode = true;
                try
                {
                    using (frmMain main = new frmMain(null))
                    {
                        main.Show();
                        TestSupport.Pump();
                        Assert.Equal("Engine", main.Layouts.Single().FileName);
                        Assert.NotNull(main.UndoManager);
                        var pm = main.Controls.OfType<Console.Shared.PropertyManager>().Single();
                        Assert.Equal(DockStyle.Right, pm.Dock);
                        // The tree has one node per open layout, and the Engine layout has its two
                        // panels below it.
                        TreeListNode layout = pm.treeList1.Nodes.Cast<TreeListNode>().Single();
                        Assert.Equal(2, layout.Nodes.Count);
                    }
                }
                finally
                {
                    AppInfo.DesignMode = false;
                }
            });
        }
    }
}
