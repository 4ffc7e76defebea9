/*
 * Checks the panel's shared helpers without a form or mail slot: the undo manager and its item
 * kinds, Python function and mailslot message parsing, XML property persistence, cloning,
 * command-line splitting and the string and enum converters. Each test builds its own objects;
 * only the script test writes a file, in TestSupport.Dir. Undo tests drive a Box's V property so
 * each undo and redo can be checked as a plain number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Console;
using Console.Shared;
using Xunit;

namespace AutomationPanel.Tests
{
    /// <summary>Issue 2 [build]: the first commit's own logic that the build makes work.</summary>
    public class BuildTests
    {
        /// <summary>
        /// Target for undo items, which set V by its property name.
        /// </summary>
        public class Box { public int V { get; set; } }

        /// <summary>
        /// The value is discarded; only the access matters, so whatever TestSupport does on first
        /// use has happened before a test writes into its directory.
        /// </summary>
        public BuildTests() { _ = TestSupport.Dir; }

        [Fact]
        public void UndoManagerUndoesAndRedoesInOrderAndTracksTheSavedState()
        {
            // Changes are recorded after the fact: Add does not apply them, so b.V starts at 2,
            // the value after 0→1→2.
            UndoManager m = new UndoManager();
            int changed = 0;
            m.Changed += (s, e) => changed++;
            Box b = new Box { V = 2 };
            m.Add(new UndoPropertyChange(b, "V", 0, 1));
            m.Add(new UndoPropertyChange(b, "V", 1, 2));
            Assert.True(m.IsDirty);
            // Marks the current state as saved; reaching it again by undo and redo clears IsDirty,
            // as checked below.
            m.IsDirty = false;
            Assert.False(m.IsDirty);

            m.UndoRedo(true);
            Assert.Equal(1, b.V);
            Assert.True(m.IsDirty);
            m.UndoRedo(true);
            Assert.Equal(0, b.V);
            Assert.False(m.CanUndoRedo(true));
            m.UndoRedo(false);
            m.UndoRedo(false);
            Assert.Equal(2, b.V);
            Assert.False(m.IsDirty);
            Assert.False(m.CanUndoRedo(false));

            // A new change after an undo discards the redo history.
            m.UndoRedo(true);
            m.Add(new UndoPropertyChange(b, "V", 1, 5));
            Assert.False(m.CanUndoRedo(false));
            // Nine matches one Changed per call: two adds, the IsDirty reset, four undo or redo
            // steps, the last undo and the last add.
            Assert.Equal(9, changed);

            Box one = new Box { V = 4 };       // a combo box's item chosen where none was
            ComboBox combo = new ComboBox();
            combo.Items.Add(one);
            combo.SelectedItem = one;
            // Old value null, new value the item: undoing clears the combo's selection and writes
            // null back to b.V, which the test expects to read as 0 on the int.
            m.Add(new UndoComboBoxPropertyChange(combo, "SelectedItem", b, "V", null, one));
            m.UndoRedo(true);
            Assert.Equal(0, b.V);
            Assert.Null(combo.SelectedItem);

            List<string> names = new List<string> { "a" };
            // Records a removal of "a"; the test removes it from the list itself, and undo puts
            // "a" back.
            m.Add(new UndoListAddRemoveAssoc<string>(names, false, "a", null, null));
            names.Remove("a");
            m.UndoRedo(true);
            Assert.Equal(new[] { "a" }, names);

            m.Add(new UndoListAddRemoveMany<string>(new List<string>(), true, new List<KeyValuePair<string, int>> { new KeyValuePair<string, int>("b", 0) }));
            Assert.ThrowsAny<ArgumentException>(() => m.UndoRedo(true));  // its item is no longer in the list
            // After the failed undo the manager still accepts changes, is not left undoing, and
            // the new change is the last undo item.
            m.Add(new UndoPropertyChange(b, "V", 0, 1));
            Assert.True(m.CanUndoRedo(true) && !m.IsUndoing);
            Assert.IsType<UndoPropertyChange>(m._UndoItems.Last());
        }

        /// <summary>
        /// Undoing a batch runs its items last first: 1→2 back to 1, then 0→1 back to 0; in the
        /// other order V would end at 1. Redo applies them forward, back to 2.
        /// </summary>
        [Fact]
        public void UndoBatchUndoesItsItemsInReverseAndCollapsesSmallBatches()
        {
            UndoManager m = new UndoManager();
            Box b = new Box { V = 2 };
            m.BatchBegin();
            m.Add(new UndoPropertyChange(b, "V", 0, 1));
            m.Add(new UndoPropertyChange(b, "V", 1, 2));
            m.BatchEnd();
            Assert.IsType<UndoItemBatch>(Assert.Single(m._UndoItems));
            m.UndoRedo(true);
            Assert.Equal(0, b.V);
            m.UndoRedo(false);
            Assert.Equal(2, b.V);

            // A batch with one item is stored as that item and an empty batch adds nothing, so the
            // list holds the first batch and this one change.
            UndoPropertyChange one = new UndoPropertyChange(b, "V", 2, 3);
            m.BatchBegin();
            m.Add(one);
            m.BatchEnd();
            m.BatchBegin();
            m.BatchEnd();
            Assert.Equal(2, m._UndoItems.Count);
            Assert.Same(one, m._UndoItems.Last());
        }

        /// <summary>
        /// Remove(a) undoes a's changes and drops each item about a, including its entry in the
        /// many-change item, which then disappears; the batch of b and c stays.
        /// </summary>
        [Fact]
        public void UndoRemoveOfAnObjectDropsItsItemsAlsoInsideBatches()
        {
            UndoManager m = new UndoManager();
            Box a = new Box { V = 1 }, b = new Box { V = 1 }, c = new Box { V = 1 };
            m.Add(new UndoPropertyChange(a, "V", 0, 1));
            m.BatchBegin();
            m.Add(new UndoPropertyChange(b, "V", 0, 1));
            m.Add(new UndoPropertyChange(c, "V", 0, 1));
            m.BatchEnd();
            UndoPropertyChangeMany many = new UndoPropertyChangeMany();
            many.Add(a, "V", 0, 1);
            m.Add(many);

            m.Remove(a);
            Assert.Equal(0, a.V);              // its pending changes are undone and dropped
            Assert.IsType<UndoItemBatch>(Assert.Single(m._UndoItems));
            Assert.False(m.HasUndoFor(a));

            // Removing b takes it out of the batch, so undoing the batch resets c only and leaves
            // b at the 7 set afterwards.
            m.Remove(b);
            b.V = 7;
            m.UndoRedo(true);
            Assert.Equal(7, b.V);              // the removed object is no longer touched by the batch
            Assert.Equal(0, c.V);
        }

        /// <summary>
        /// Accepted: int, str, float and bool annotations (shown as Int, Str, Float, Bool), a
        /// default value, and *rest, which marks the function as varargs with an Unspecified
        /// argument. Refused: any other type, a trailing comma, a keyword other than def, or a
        /// missing colon.
        /// </summary>
        [Theory]
        [InlineData("def f(a:int, b:str, c:float, d:bool):", "f a:Int b:Str c:Float d:Bool")]
        [InlineData("def g(x:int=3, *rest):", "g* x:Int *rest:Unspecified")]
        [InlineData("def h():", "h")]
        [InlineData("def f(a:list):", null)]
        [InlineData("def f(a,):", null)]
        [InlineData("define f():", null)]
        [InlineData("def f(a)", null)]
        public void PythonFunctionParseReadsTypedArgumentsAndVarargs(string line, string expected)
        {
            PythonFunction pf;
            bool ok = PythonFunction.Parse(line, out pf);
            Assert.Equal(expected != null, ok);
            // The result is written as the name, a star if varargs, then name:type for each
            // argument.
            if (ok)
                Assert.Equal(expected, string.Join(" ", new[] { pf.Name + (pf.VarArgs ? "*" : "") }
                    .Concat(pf.Arguments.Select(x => x.Name + ":" + x.ArgType))));
        }

        [Fact]
        public void PythonScriptTakesTheCommentAboveADefinitionAsItsDescription()
        {
            string file = Path.Combine(TestSupport.Dir, "describe.py");
            // The two comment lines above start become its description; the stray comment is cut
            // off by x = 1, the comment above the refused bad function is not carried to after,
            // and stop has no comment, so those descriptions are empty.
            File.WriteAllLines(file, new[] { "# Starts the engine", "#at speed", "def start(speed:int):", "    pass",
                "# stray", "x = 1", "def stop():", "# before a bad one", "def bad(a:list):", "def after():" });
            List<PythonFunction> fs = new PythonScript { FilePath = file }.Functions;
            Assert.Equal(new[] { "start", "stop", "after" }, fs.Select(f => f.Name));
            // Only the # is removed: the space after it stays, and the lines are joined with a
            // newline.
            Assert.Equal(" Starts the engine\nat speed", fs[0].Description);
            Assert.Equal("", fs[1].Description);
            Assert.Equal("", fs[2].Description);
        }

        /// <summary>
        /// The slot name must be PythonEngine in any case, the verb must be SPAWN, and tabs or
        /// several spaces may separate the parts. Arguments split on commas outside quotes, are
        /// trimmed and keep their quotes; unseparated words, an unclosed quote, an empty argument
        /// or a missing ) are refused, and empty parentheses give no arguments.
        /// </summary>
        [Theory]
        [InlineData(@"\\.\mailslot\PythonEngine>>SPAWN  Engine	Start(1, ""a, b"" ,x)", "Engine|Start|1|\"a, b\"|x")]
        [InlineData(@"\\.\mailslot\pythonengine>>SPAWN Engine Stop()", "Engine|Stop")]
        [InlineData(@"\\.\mailslot\Other>>SPAWN Engine Stop()", null)]
        [InlineData(@"\\.\mailslot\PythonEngine>>RUN Engine Stop()", null)]
        [InlineData(@"\\.\mailslot\PythonEngine>>SPAWN Engine Stop(a b)", null)]
        [InlineData(@"\\.\mailslot\PythonEngine>>SPAWN Engine Stop(""a, 1)", null)]
        [InlineData(@"\\.\mailslot\PythonEngine>>SPAWN Engine Stop(1,,2)", null)]
        [InlineData(@"\\.\mailslot\PythonEngine>>SPAWN Engine Stop(1", null)]
        public void PythonMailslotMessageParsesQuotedArgumentsAndRefusesMalformedOnes(string text, string expected)
        {
            PythonMailslotMessage m = new PythonMailslotMessage();
            bool ok = m.Parse(text);
            Assert.Equal(expected != null, ok);
            if (ok)
                Assert.Equal(expected, string.Join("|", new[] { m.ScriptName, m.FunctionName }.Concat(m.Arguments)));
        }

        [Fact]
        public void XmlWritesAndReadsBackElementsAndAttributes()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Layout"));
            // Reading with true only looks the path up and returns null when it is absent; false
            // creates Panel/Props, and the same node is then found.
            Assert.Null(Xml.CreateSelectNode(true, doc.DocumentElement, "Panel/Props"));
            XmlNode node = Xml.CreateSelectNode(false, doc.DocumentElement, "Panel/Props");
            Assert.Same(node, Xml.CreateSelectNode(true, doc.DocumentElement, "Panel/Props"));

            Label src = new Label { Text = "Oil", ForeColor = Color.FromArgb(10, 20, 30), MinimumSize = new Size(40, 50), TextAlign = ContentAlignment.BottomRight, TabIndex = 7, UseMnemonic = false };
            // Text and ForeColor go into child elements, the rest into attributes of node.
            Xml.ReadWritePropertyElement(false, node, src, "Text", "");
            Xml.ReadWritePropertyElement(false, node, src, "ForeColor", Color.Black);
            Xml.ReadWriteAttribute(false, node, src, "MinimumSize", Size.Empty);
            Xml.ReadWriteAttribute(false, node, src, "TextAlign", ContentAlignment.TopLeft);
            Xml.ReadWriteAttribute(false, node, src, "TabIndex", 0);
            Xml.ReadWriteAttributeBoolYesNo(false, node, src, "UseMnemonic", true);
            // Bools are stored as Yes/No and enums by member name.
            Assert.Equal("No", node.Attributes["UseMnemonic"].Value);
            Assert.Equal("BottomRight", node.Attributes["TextAlign"].Value);

            XmlDocument back = new XmlDocument();
            // Reloading from the text shows the values survive serialization, not just the
            // in-memory node.
            back.LoadXml(doc.OuterXml);
            node = back.SelectSingleNode("Layout/Panel/Props");
            Label dst = new Label();
            Xml.ReadWritePropertyElement(true, node, dst, "Text", "");
            Xml.ReadWritePropertyElement(true, node, dst, "ForeColor", Color.Black);
            Xml.ReadWriteAttribute(true, node, dst, "MinimumSize", Size.Empty);
            Xml.ReadWriteAttribute(true, node, dst, "TextAlign", ContentAlignment.TopLeft);
            Xml.ReadWriteAttribute(true, node, dst, "TabIndex", 0);
            Xml.ReadWriteAttributeBoolYesNo(true, node, dst, "UseMnemonic", true);
            Assert.Equal(new object[] { "Oil", src.ForeColor.ToArgb(), new Size(40, 50), ContentAlignment.BottomRight, 7, false },
                new object[] { dst.Text, dst.ForeColor.ToArgb(), dst.MinimumSize, dst.TextAlign, dst.TabIndex, dst.UseMnemonic });
            // A missing child element yields the given default.
            Assert.Equal(5, Xml.ReadChildElement(node, "Missing", 5));
            // An attribute that is present but doesn't read as a DockStyle also yields the
            // default.
            Assert.Equal(DockStyle.Left, Xml.ReadAttribute(node, "MinimumSize", DockStyle.Left));
        }

        [Fact]
        public void CloneCopiesThroughXmlICloneableOrTheFields()
        {
            // The top-bar message comes back as a new object with its text, message and module
            // name.
            TopBar.MailMsg mm = new TopBar.MailMsg { Text = "Go", Message = @"\\.\mailslot\x>>go", ModuleName = "Cell" };
            TopBar.MailMsg mc = mm.Clone();
            Assert.NotSame(mm, mc);
            Assert.Equal(new[] { "Go", @"\\.\mailslot\x>>go", "Cell" }, new[] { mc.Text, mc.Message, mc.ModuleName });

            string[] arr = { "a" };
            Assert.NotSame(arr, arr.Clone<string[]>());

            Box b = new Box();
            UndoPropertyChange pc = new UndoPropertyChange(b, "V", 1, 2);
            // The copy is shallow: it keeps the same target object, property name and values.
            UndoPropertyChange pcc = pc.Clone();
            Assert.NotSame(pc, pcc);
            Assert.Same(b, pcc.Object);
            Assert.Equal("V", pcc.PropertyName);
            Assert.Equal(2, pcc.NewValue);

            List<int> list = new List<int> { 4, 5 };
            List<int> lc = list.Clone();
            Assert.NotSame(list, lc);
            Assert.Equal(list, lc);
        }

        /// <summary>
        /// A quoted program keeps the text after the closing quote as it is, leading space
        /// included; an unquoted one splits at the first space, which is dropped. An unclosed quote
        /// still ends the program at the first space, and empty input gives two empty strings.
        /// </summary>
        [Theory]
        [InlineData("\"C:\\Program Files\\x.exe\" -a b", "C:\\Program Files\\x.exe", " -a b")]
        [InlineData("notepad.exe a.txt b", "notepad.exe", "a.txt b")]
        [InlineData("notepad.exe", "notepad.exe", "")]
        [InlineData("\"abc def", "abc", "def")]
        [InlineData("\"abc", "abc", "")]
        [InlineData("", "", "")]
        public void SplitCmdLineSeparatesTheProgramFromItsArguments(string cmd, string file, string args)
        {
            string f, a;
            ProcessHelper.SplitCmdLine(cmd, out f, out a);
            Assert.Equal(file, f);
            Assert.Equal(args, a);
        }

        /// <summary>
        /// AddValue(value, name) pairs a stored value with its shown name, and AddValue(value)
        /// shows the value itself. Unknown text passes through ConvertFrom unchanged, and the
        /// standard values are the stored ones in the order added.
        /// </summary>
        [Fact]
        public void BaseStringConverterShowsNamesAndStoresValues()
        {
            BaseStringConverter c = new BaseStringConverter(false);
            c.AddValue("1", "One");
            c.AddValue("2");
            Assert.Equal("1", c.ConvertFrom("One"));
            Assert.Equal("x", c.ConvertFrom("x"));
            Assert.Equal("One", c.ConvertTo("1", typeof(string)));
            Assert.Equal("2", c.ConvertTo("2", typeof(string)));
            Assert.Equal(new[] { "1", "2" }, c.GetStandardValues().Cast<string>());
            // Not exclusive, so a value outside the list is allowed.
            Assert.False(c.GetStandardValuesExclusive());
        }

        /// <summary>
        /// ConvertToString gives an enum member's description text, and ConvertFromString accepts
        /// either that text or the member name: ENGLISH shows as US/UK, and both strings read back
        /// as ENGLISH.
        /// </summary>
        [Theory]
        [InlineData(typeof(RealtimeValue.LABEL_FIELD_TYPE), "ALIAS", "Alias")]
        [InlineData(typeof(RealtimeValue.LABEL_FIELD_TYPE), "CUSTOMER_NAME", "Customer Name")]
        [InlineData(typeof(RealtimeValue.LABEL_FIELD_TYPE), "AUTO", "Auto")]
        [InlineData(typeof(RDB.UNITSYSTEM), "ENGLISH", "US/UK")]
        [InlineData(typeof(RealtimeValue.PRECISION_TYPE), "THREE", "3")]
        public void EnumDescriptionConverterTurnsValuesIntoTheirDescriptionAndBack(Type type, string name, string text)
        {
            TypeConverter tc = TypeDescriptor.GetConverter(type);
            object value = Enum.Parse(type, name);
            Assert.Equal(text, tc.ConvertToString(value));
            Assert.Equal(value, tc.ConvertFromString(text));
            Assert.Equal(value, tc.ConvertFromString(name));
            // GetLabelField gives the same text for each label field except AUTO.
            if (type == typeof(RealtimeValue.LABEL_FIELD_TYPE) && name != "AUTO")
                Assert.Equal(text, RealtimeValue.GetLabelField((RealtimeValue.LABEL_FIELD_TYPE)value));
        }
    }
}
