/*
 * Tests the property manager against the main window's layout tree and also the Python spawn form
 * and the numeric channel editor. All of them run on the shared UI thread. WithManager builds a
 * shown frmMain plus a PropertyManager in its own host form, pumps messages, then hands both to
 * the test. PanelNodes and Edit select tree nodes and write grid cells the way a user would, so
 * each edit goes through the manager's own undo recording. The IsMatch cases run without any
 * window, but they need the support folder and the database connection that TestSupport.Dir sets
 * up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Console;
using Console.Shared;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraVerticalGrid.Rows;
using Xunit;
using PropertyManager = Console.Shared.PropertyManager;

namespace AutomationPanel.Tests
{
    /// <summary>A panel type of the panel layout tool: the Layout category of its sub-objects is hidden.</summary>
    public class SimpleTextPanel : UserControl
    {
        /// <summary>
        /// Marks Inner as a sub-object whose properties the manager lists; the row-visibility test
        /// expects its Layout category to be hidden and its Behavior category shown.
        /// </summary>
        [ConsoleBrowsableObjects]
        public ConsolePanelBase Inner { get; } = new ConsolePanelBase();
    }

    public class PropertyTests
    {
        /// <summary>
        /// These three properties are read only through reflection by the IsMatch cases, where the
        /// property's name decides how the text is scanned.
        /// </summary>
        public string Channel { get; set; }
        public string ChannelNames { get; set; }
        public string Caption { get; set; }

        /// <summary>A PropertyManager showing the main window's tree (each layout with its panels), as the docked one does.</summary>
        private static void WithManager(Action<frmMain, PropertyManager> action)
        {
            // Windows must be created and used on the single STA thread that Ui runs work on;
            // creating them on the test thread would fail.
            TestSupport.Ui(() =>
            {
                using (frmMain main = new frmMain(null))
                using (Form host = new Form())
                {
                    // Showing the main window opens its layouts, and the manager's tree is built
                    // from them, so this must come before ShowProperties.
                    main.Show();
                    PropertyManager pm = new PropertyManager(main) { Dock = DockStyle.Fill, _ap = main };
                    host.Controls.Add(pm);
                    host.Show();
                    // With null, the tree lists the main window's layouts and their panels; Pump
                    // then lets the controls handle their pending messages before the test reads
                    // them.
                    pm.ShowProperties(null);
                    TestSupport.Pump();
                    // The action runs inside both using blocks, so the windows are disposed after
                    // it returns or throws.
                    action(main, pm);
                }
            });
        }

        private static TreeListNode[] PanelNodes(PropertyManager pm)
        {
            // The children of the first layout node are its panels in layout order, so nodes[0]
            // belongs to Layouts[0].Panels[0]; the undo test relies on this pairing.
            return pm.treeList1.Nodes[0].Nodes.Cast<TreeListNode>().ToArray();
        }

        /// <summary>Focuses the row (the manager then keeps the old values) and sets the value, as the grid's editor does.</summary>
        private static void Edit(PropertyManager pm, string field, object value)
        {
            BaseRow row = pm.propertyGridControl1.GetRowByFieldName(field);
            pm.propertyGridControl1.FocusedRow = row;
            // Record 0 is the single value column shown for all selected objects, so with two
            // nodes selected one write changes both panels.
            pm.propertyGridControl1.SetCellValue(row, 0, value);
        }

        [Fact]
        public void AnEditIsUndoneAndRedoneOnEachSelectedObject()
        {
            WithManager((main, pm) =>
            {
                // Starting state from the support files: panel 0 is named Engine with GroupID
                // Engine, and panel 1 has an empty GroupID.
                TreeListNode[] nodes = PanelNodes(pm);
                ConsolePanelBase[] panels = main.Layouts[0].Panels.Select(cf => (ConsolePanelBase)cf.Panel).ToArray();
                pm.treeList1.Selection.Set(new[] { nodes[0] });
                Edit(pm, "DisplayName", "Motor");
                Assert.Equal("Motor", nodes[0].GetValue("Name"));

                pm.treeList1.Selection.Set(nodes);
                Edit(pm, "GroupID", "Both");
                Assert.Equal(new[] { "Both", "Both" }, panels.Select(p => p.GroupID));
                pm.UndoManager.UndoRedo(true);
                // Undo restores each object's own old value (Engine and the empty string), not one
                // shared value, and it restores the two-node selection.
                Assert.Equal(new[] { "Engine", "" }, panels.Select(p => p.GroupID));
                Assert.Equal(2, pm.treeList1.Selection.Count);
                pm.UndoManager.UndoRedo(false);
                Assert.Equal(new[] { "Both", "Both" }, panels.Select(p => p.GroupID));
                Edit(pm, "GroupID", null);      // a cleared cell
                // A null cell is recorded as the empty string, and the undo text counts both
                // selected objects.
                Assert.Equal(@"""Group ID"" changed to """" for 2 object(s)", pm.UndoManager._UndoItems.Last().ToString());
                pm.UndoManager.UndoRedo(true);
                Assert.Equal(new[] { "Both", "Both" }, panels.Select(p => p.GroupID));

                // These two undos first revert the GroupID edit to Both and then the rename, which
                // brings back Engine and reselects the single node that was renamed.
                pm.UndoManager.UndoRedo(true);
                pm.UndoManager.UndoRedo(true);
                Assert.Equal("Engine", panels[0].DisplayName);
                Assert.Same(nodes[0], pm.treeList1.Selection[0]);
            });
        }

        [Fact]
        public void OnlyConsoleBrowsableRowsAreShownLessThoseTheMainWindowHidesAndTheSimplePanelLayout()
        {
            // Writes GroupID into the HideProperties section so the main window hides that row;
            // the finally block writes null back so later tests see the row again.
            INI.Write("", "HideProperties", "GroupID", "");
            try
            {
                WithManager((main, pm) =>
                {
                    pm.treeList1.Selection.Set(new[] { PanelNodes(pm)[0] });
                    // BackColor is not console-browsable, so it gets no row at all, whereas
                    // GroupID gets a row that is hidden.
                    Assert.Null(pm.propertyGridControl1.GetRowByFieldName("BackColor"));
                    Assert.False(pm.propertyGridControl1.GetRowByFieldName("GroupID").Visible);
                    Assert.True(pm.propertyGridControl1.GetRowByFieldName("ParentVisible").Visible);

                    // Rebuilds the tree for a lone SimpleTextPanel; its first node's categories
                    // are then checked on the grid's top-level rows.
                    pm.ShowProperties(new SimpleTextPanel(), "Simple");
                    pm.treeList1.Selection.Set(new[] { pm.treeList1.Nodes[0].FirstNode });
                    BaseRow[] categories = pm.propertyGridControl1.Rows.Cast<BaseRow>().ToArray();
                    Assert.False(categories.Single(r => r.Name == "categoryLayout").Visible);
                    Assert.True(categories.Single(r => r.Name == "categoryBehavior").Visible);
                });
            }
            finally
            {
                INI.Write("", "HideProperties", null, "");
            }
        }

        /// <summary>
        /// An automation-enabled property shows the panel ID and property name joined by a dot, for
        /// example Tiles1.ChannelNames; GroupID shows an empty label.
        /// </summary>
        [Theory]
        [InlineData("ChannelNames", "Tiles1.ChannelNames")]
        [InlineData("GroupID", "")]
        public void TheIdOfAnAutomationEnabledPropertyIsShownUnderTheGrid(string field, string id)
        {
            WithManager((main, pm) =>
            {
                pm.treeList1.Selection.Set(new[] { PanelNodes(pm)[0] });
                pm.SelectProperty(field, false);
                // The manager holds exactly one LabelControl, and Single fails if there are none
                // or several.
                Assert.Equal(id, pm.Controls.OfType<LabelControl>().Single().Text);
            });
        }

        /// <summary>
        /// WholeWord matches voEngineSpeed inside %&lt;...&gt;% but not as a prefix of
        /// voEngineSpeedMax. Text matches any substring. Invalid flags any unknown channel in
        /// Channel, in a comma list or in a Caption token. Unassigned flags a blank Channel but not
        /// an empty Caption.
        /// </summary>
        [Theory]
        [InlineData(PropertyManager.FindTypeEnum.WholeWord, "Caption", "Speed %<voEngineSpeed>%", "voEngineSpeed", true)]
        [InlineData(PropertyManager.FindTypeEnum.WholeWord, "Caption", "voEngineSpeedMax", "voEngineSpeed", false)]
        [InlineData(PropertyManager.FindTypeEnum.Text, "Caption", "voEngineSpeedMax", "EngineSpeed", true)]
        [InlineData(PropertyManager.FindTypeEnum.Text, "Channel", "voOilTemp", "Speed", false)]
        [InlineData(PropertyManager.FindTypeEnum.Invalid, "Channel", "voNoSuchChannel", "", true)]
        [InlineData(PropertyManager.FindTypeEnum.Invalid, "Channel", "voOilTemp", "", false)]
        [InlineData(PropertyManager.FindTypeEnum.Invalid, "ChannelNames", "voOilTemp,voNoSuchChannel", "", true)]
        [InlineData(PropertyManager.FindTypeEnum.Invalid, "Caption", "Oil %<voOilTemp>% %<voNoSuchChannel>%", "", true)]
        [InlineData(PropertyManager.FindTypeEnum.Invalid, "Caption", "Oil %<voOilTemp>%", "", false)]
        [InlineData(PropertyManager.FindTypeEnum.Unassigned, "Channel", " ", "", true)]
        [InlineData(PropertyManager.FindTypeEnum.Unassigned, "Channel", "voOilTemp", "", false)]
        [InlineData(PropertyManager.FindTypeEnum.Unassigned, "Caption", "", "", false)]
        public void IsMatchFindsWordsTextsInvalidAndUnassignedChannels(PropertyManager.FindTypeEnum type, string property, string text, string search, bool match)
        {
            // Reading Dir copies the support folder and connects the database, so the Invalid
            // cases can look channels up.
            _ = TestSupport.Dir;
            // The PropertyInfo comes from this class by name, and the search list holds a single
            // term.
            Assert.Equal(match, PropertyManager.IsMatch(type, new List<string> { search }, typeof(PropertyTests).GetProperty(property), text));
        }

        private static IEnumerable<Control> All(Control c)
        {
            // Depth-first with each parent before its children, because the grid sits nested
            // inside other controls.
            return c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));
        }

        [Fact]
        public void PythonFormBuildsTheSpawnMessageQuotingAnArgumentWithASpaceAndAnEmptyOne()
        {
            TestSupport.Ui(() =>
            {
                using (PythonForm form = new PythonForm())
                {
                    // The two parameters x and y become the two rows of the Value grid.
                    Assert.True(form.ParseMessage(@"\\.\mailslot\PythonEngine>>SPAWN sample greet(x,y)"));
                    Assert.True(form.EnumerateScripts() && form.IsEditable);
                    form.Show();
                    TestSupport.Pump();
                    GridView view = (GridView)All(form).OfType<GridControl>().Single().MainView;
                    GridColumn value = view.Columns.Cast<GridColumn>().Single(c => c.FieldName == "Value");
                    view.SetRowCellValue(0, value, "a b");
                    view.SetRowCellValue(1, value, "");
                    // "a b" is quoted because it contains a space, and the empty value becomes a
                    // pair of quotes, so neither one is lost from the argument list.
                    Assert.Equal(@"\\.\mailslot\PythonEngine>>SPAWN sample greet(""a b"","""")", form.DestinationAndMessage);
                }
            });
        }

        [Fact]
        public void TheNumericChannelEditorRefusesAStringChannelAndAsksAgain()
        {
            TestSupport.Ui(() =>
            {
                // the answers to the dialogs: the channel dialog, the refusal (closed), the channel dialog again
                var answers = new Queue<string>(new[] { "vsOperatorNote", null, "voOilTemp" });
                var seen = new List<string>();
                Form last = null;
                // A Forms timer ticks on this thread even while a modal dialog runs its own
                // message loop, which lets it answer the dialogs that EditValue opens.
                using (Timer timer = new Timer { Interval = 100 })
                {
                    timer.Tick += (s, e) =>
                    {
                        Form f = Application.OpenForms.Cast<Form>().LastOrDefault();
                        // last keeps the same dialog from being answered twice across ticks, and a
                        // form that is not yet visible is left for a later tick.
                        if (f == null || f == last || !f.Visible)
                            return;
                        last = f;
                        seen.Add(f.GetType().Name);
                        string answer = answers.Count > 0 ? answers.Dequeue() : null;
                        TextBox filter = f.Controls.OfType<TextBox>().FirstOrDefault();
                        // The refusal message box has no TextBox, and an exhausted queue yields
                        // null, so either case simply closes the form.
                        if (answer == null || filter == null)
                        {
                            f.Close();
                            return;
                        }
                        filter.Text = answer;
                        ((Button)f.AcceptButton).PerformClick();
                    };
                    timer.Start();
                    // The string channel is refused, the dialog opens again, and the second
                    // answer, voOilTemp, is what EditValue returns.
                    Assert.Equal("voOilTemp", new NumericChannelEditor().EditValue("", "voTorqueSetpoint"));
                }
                Assert.Equal(new[] { "Form", "MessageBoxForm", "Form" }, seen);
            });
        }
    }
}
