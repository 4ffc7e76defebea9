/*
 * Checks the program's settings file access, mailslot messages, how softpanel, event and operator
 * messages are typed and queued, the event log reader, translation, and the dialogs that the type
 * editors and the property manager open. Most tests call static members directly against files in
 * TestSupport.Dir. The dialog tests run on the UI thread through TestSupport.Ui and answer each
 * dialog through EditorHost or from a timer that finds the open form. The event queue and the
 * "InfraTest" mailslot are shared, so these tests empty them before use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Console;
using Console.Shared;
using Xunit;
using PropertyManager = Console.Shared.PropertyManager;

namespace AutomationPanel.Tests
{
    /// <summary>Issue 4 [infra]: settings, mailslots, message queues, translation and the dialogs the code opens.</summary>
    public class InfraTests
    {
        /// <summary>
        /// Reads the property only for its getter, so whatever it prepares in the solution folder
        /// is in place before each test.
        /// </summary>
        public InfraTests() { _ = TestSupport.Dir; }

        [Fact]
        public void IniReadsKeysDefaultsAndMacroPathsAndWritesKeys()
        {
            Assert.Equal("Cct1,Cct2", INI.Read("Circuits", "x", ""));
            Assert.Equal("dflt", INI.Read("NoSuchKey", "dflt", null));
            // With a null key the default itself comes back as a path, with $SUPPORTDIR expanded
            // to the solution folder and $EXECUTEDIR to INI.SystemDir.
            Assert.Equal(TestSupport.Dir + "\\Layouts\\x.layout", INI.Read(null, "$SUPPORTDIR\\Layouts\\x.layout", ""));
            Assert.Equal(INI.SystemDir + "\\Art", INI.Read(null, "$EXECUTEDIR\\Art", ""));
            Assert.True(INI.ReadBOOL("APClipInputValue", false));

            string file = "$SUPPORTDIR\\Infra.ini";
            INI.Write("Cell", "Name", "A", file);
            INI.Write("Cell", "Name", "B", file);
            // A null section puts the key ahead of every section. The value is stored with its
            // macro and expanded only when read, as the read of Top shows.
            INI.Write(null, "Top", "$SUPPORTDIR", file);
            INI.Write("Other", "Count", "7", file);
            StringBuilder sb = new StringBuilder(8);
            INI.INIRead("Cell", "Name", "", sb, sb.Capacity, file);
            Assert.Equal("B", sb.ToString());
            Assert.Equal(TestSupport.Dir, INI.Read("Top", "", file));
            // "Name" exists only inside [Cell], so a read without a section finds nothing and
            // returns the null default.
            Assert.Null(INI.Read("Name", null, file));
            int n = 0;
            INI.INIReadLong("Other", "Count", 0, ref n, file);
            Assert.Equal(7, n);
            // A null value deletes the key but leaves the empty [Cell] section in place, as the
            // file check below shows.
            INI.Write("Cell", "Name", null, file);
            INI.INIRead("Cell", "Name", "gone", sb, sb.Capacity, file);
            Assert.Equal("gone", sb.ToString());
            Assert.Equal(new[] { "Top=$SUPPORTDIR", "[Cell]", "[Other]", "Count=7" }, File.ReadAllLines(Path.Combine(TestSupport.Dir, "Infra.ini")));
        }

        [Fact]
        public void ReplacePathWithMacrosTurnsFoldersOfTheSolutionAndProgramIntoMacros()
        {
            string layout = Path.Combine(TestSupport.Dir, "Layouts", "a.layout"), art = Path.Combine(INI.SystemDir, "Art", "x.png");
            // A path under the solution or program folder gets that folder replaced by a macro and
            // its separators turned to '/'. Reading it back through INI.Read restores the full
            // path.
            Assert.Equal("$SUPPORTDIR/Layouts/a.layout", INI.ReplacePathWithMacros(layout));
            Assert.Equal("$SYSTEMDIR/Art/x.png", INI.ReplacePathWithMacros(art));
            Assert.Equal(layout, INI.Read(null, INI.ReplacePathWithMacros(layout), ""));
            // A sibling folder whose name merely begins with the solution folder's name is left as
            // it is, and so is a path outside both folders.
            Assert.Equal(TestSupport.Dir + "X/a", INI.ReplacePathWithMacros(TestSupport.Dir + "X/a"));
            Assert.Equal("/elsewhere/a", INI.ReplacePathWithMacros("/elsewhere/a"));
        }

        [Fact]
        public void MessageHelperSendsMailslotMessagesAndOtherHostsAreRefused()
        {
            // Receiving first empties the slot of anything left earlier; the final assertion shows
            // that a read leaves it empty.
            Mailbox.Receive("InfraTest");
            // A message has the form "slot>>text". An empty string counts as sent, while a slot
            // with no ">>" part and an http address with the out-of-range port 99999 are refused.
            Assert.True(MessageHelper.Send(@"\\.\mailslot\InfraTest>>$SHOWGROUP;2"));
            Assert.True(MessageHelper.Send(""));
            Assert.False(MessageHelper.Send(@"\\.\mailslot\InfraTest"));
            Assert.False(MessageHelper.Send("http://cell7:99999/start"));
            Assert.Equal(new KeyValuePair<string, string>(AppInfo.Name, "$SHOWGROUP;2"), Mailbox.Receive(@"\\.\mailslot\infratest").Single());
            // A slot on another host gives a non-zero result from Mailbox.Send and false from
            // MessageHelper, and nothing reaches the local slot.
            Assert.NotEqual(0, Mailbox.Send("me", @"\\cell7\mailslot\InfraTest", "x"));
            Assert.False(MessageHelper.Send(@"\\cell7\mailslot\InfraTest>>x"));
            Assert.Empty(Mailbox.Receive("InfraTest"));
        }

        /// <summary>
        /// Matching ignores case, and limit wording wins over warning: "low warning on voOilTemp"
        /// is a limit while "Warning: oil low" is a warning. "Procedure" on its own does not make a
        /// procedure message.
        /// </summary>
        [Theory]
        [InlineData("Engine: HIGH LIMIT ON voEngineSpeed", SoftpanelMsg.MSG_TYPE.MSG_LIMIT)]
        [InlineData("low warning on voOilTemp", SoftpanelMsg.MSG_TYPE.MSG_LIMIT)]
        [InlineData("Script error in line 3", SoftpanelMsg.MSG_TYPE.MSG_ERROR)]
        [InlineData("Pump start FAILED", SoftpanelMsg.MSG_TYPE.MSG_ERROR)]
        [InlineData("Warning: oil low", SoftpanelMsg.MSG_TYPE.MSG_WARN)]
        [InlineData("Starting procedure Warmup", SoftpanelMsg.MSG_TYPE.MSG_PROC)]
        [InlineData("Procedure Warmup", SoftpanelMsg.MSG_TYPE.MSG_OTHER)]
        public void SoftpanelMsgTakesItsTypeFromTheText(string text, SoftpanelMsg.MSG_TYPE type)
        {
            Assert.Equal(type, new SoftpanelMsg("Cell", text).MsgType);
        }

        /// <summary>
        /// The fields are timestamp, a number, text, action, the type field and sender. "#1FF8800"
        /// gives a yellow event with the custom colour #FF8800, and a plain "2" gives a red one
        /// with no colour. Line breaks are dropped from the text, and an empty unquoted second
        /// field is accepted.
        /// </summary>
        [Theory]
        [InlineData("\"2024-01-02 03:04:05\", \"17\", \"Pump started\", \"ack\", \"#1FF8800\", \"Cell1\"", EventMsg.MSG_TYPE.EVENT_YELLOW, "Pump started|ack|Cell1|#FF8800")]
        [InlineData("\"2024-01-02 03:04:05\", , \"Pump\r\nfailed\", \"\", \"2\", \"Cell2\"", EventMsg.MSG_TYPE.EVENT_RED, "Pumpfailed||Cell2|")]
        public void EventMsgReadsAnEventViewerLogLine(string line, EventMsg.MSG_TYPE type, string expected)
        {
            EventMsg e = new EventMsg(@"\\.\mailslot\EventViewer", line);
            Assert.Equal(type, e.MsgType);
            Assert.Equal(expected, string.Join("|", e.displaymsg, e.action, e.sender, e.MsgUseCustomColor ? ColorTranslator.ToHtml(e.MsgCustomColor) : ""));
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), e.timestamp);
        }

        [Fact]
        public void MailMsgQueueCountsTypesAndDropsTheOldestAtMaxCount()
        {
            Assert.Equal("Check oil", new OperatorMsg("Cell", "$OPMESSAGE;Check oil").displaymsg);
            // With MaxCount 3 and four messages, the oldest error is dropped and m[1] moves to the
            // front. The type counts fall with it to one error, one warning and one other, and
            // LastID still follows the newest message.
            MailMsgQueue q = new MailMsgQueue(typeof(SoftpanelMsg)) { MaxCount = 3 };
            SoftpanelMsg[] m = { new SoftpanelMsg("a", "x error"), new SoftpanelMsg("a", "y error"), new SoftpanelMsg("a", "warning"), new SoftpanelMsg("a", "z") };
            foreach (SoftpanelMsg x in m)
                q.Add(x);
            Assert.Equal(3, q.Count);
            Assert.Same(m[1], q[0]);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { SoftpanelMsg.MSG_TYPE.MSG_ERROR, SoftpanelMsg.MSG_TYPE.MSG_WARN, SoftpanelMsg.MSG_TYPE.MSG_OTHER }.Select(t => q.GetCountOfType((int)t)));
            Assert.Equal(m[3].id, q.LastID);
        }

        [Fact]
        public void EventMessageReaderReadsTheNewestLogLinesUpToTheMaxCount()
        {
            string dir = Path.Combine(TestSupport.Dir, "EvLogs"), ini = Path.Combine(TestSupport.Dir, "EventViewer.ini");
            Directory.CreateDirectory(dir);
            // The reader takes its folder and its limit of four from EventViewer.ini in the
            // solution folder.
            File.WriteAllText(ini, "logPath=$SUPPORTDIR\\EvLogs\nmaxmessagecount=4\n");
            Func<string, string> line = t => "\"2024-01-02 03:04:05\", \"1\", \"" + t + "\", \"\", \"0\", \"Cell\"";
            File.WriteAllLines(Path.Combine(dir, "EventViewer_1.log"), new[] { line("A1"), line("A2") });
            File.WriteAllLines(Path.Combine(dir, "EventViewer_2.log"), new[] { line("B1"), "garbage", line("B2\\nnext") });
            MailMsgQueue q = MessageQueues.Event;
            Action clear = () => { while (q.Count > 0) q.RemoveAt(0); };   // keeps the type counts right
            clear();
            try
            {
                EventMessageReader.ReadLogs();
                // The four newest lines across both files are A2, B1, "garbage" and B2. The
                // garbage line yields no message, so three remain, and the literal "\n" in B2's
                // text is removed.
                Assert.Equal(new[] { "A2", "B1", "B2next" }, q.Cast<EventMsg>().Select(e => e.displaymsg));
            }
            finally
            {
                clear();
                File.Delete(ini);
            }
        }

        [Fact]
        public void TranslateStringUsesTheDictionaryWhenThereIsOne()
        {
            string file = Path.Combine(TestSupport.Dir, "Translate.txt"), longText = new string('x', 5000);
            // No dictionary file exists yet, so the text comes back unchanged; once the file is
            // written, the next calls use it, a 5000-character value comes back whole and null
            // gives an empty string.
            Assert.Equal("Hello", Translate.TranslateString("Hello"));
            File.WriteAllText(file, "Hello=Hallo\nLong=" + longText + "\n");
            try
            {
                Assert.Equal("Hallo", Translate.TranslateString("Hello"));
                Assert.Equal(longText, Translate.TranslateString("Long"));
                Assert.Equal("", Translate.TranslateString(null));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>What the property grid hands a UITypeEditor: the edited object and the dialog service.</summary>
        private class EditorHost : ITypeDescriptorContext, IWindowsFormsEditorService
        {
            /// <summary>
            /// The host is its own edited object (Instance) and answers every service request
            /// (GetService). The editor therefore reads MessageType here and shows its dialog
            /// through ShowDialog, which records the form and returns whatever Answer gives.
            /// </summary>
            public string MessageType { get; set; }
            public Func<Form, DialogResult> Answer;
            public Form Shown;
            public object Instance => this;
            public IContainer Container => null;
            public PropertyDescriptor PropertyDescriptor => null;
            public void OnComponentChanged() { }
            public bool OnComponentChanging() => true;
            public object GetService(Type t) => this;
            public void CloseDropDown() { }
            public void DropDownControl(Control c) { }
            public DialogResult ShowDialog(Form f) { Shown = f; return Answer(f); }
        }

        /// <summary>
        /// Engine.py declares start with two typed parameters and many with only *args. A call to
        /// start in a PythonScript message opens the Python form; many, and any Mailslot message,
        /// open the plain message form. With OK or Cancel alike, the message comes back unchanged.
        /// </summary>
        [Theory]
        [InlineData("PythonScript", "SPAWN Engine start(1500,\"a b\")", "PythonForm", DialogResult.OK)]
        [InlineData("PythonScript", "SPAWN Engine many(1)", "MessageForm", DialogResult.OK)]
        [InlineData("Mailslot", "SPAWN Engine start(1)", "MessageForm", DialogResult.Cancel)]
        public void MessageEditorOpensThePythonFormForAnEditableScriptCallElseTheMessageForm(string type, string call, string form, DialogResult answer)
        {
            Directory.CreateDirectory(Path.Combine(TestSupport.Dir, "PythonScripts"));
            File.WriteAllLines(Path.Combine(TestSupport.Dir, "PythonScripts", "Engine.py"), new[] { "# Starts it", "def start(speed:int, note:str):", "def many(*args):" });
            string message = @"\\.\mailslot\PythonEngine>>" + call, result = null;
            // Answer shows the dialog without blocking and pumps messages, then returns the chosen
            // result in place of a user.
            EditorHost host = new EditorHost { MessageType = type, Answer = f => { f.Show(); TestSupport.Pump(); return answer; } };
            TestSupport.Ui(() =>
            {
                result = (string)new MessageEditor().EditValue(host, host, message);
                host.Shown.Dispose();
            });
            Assert.Equal(form, host.Shown.GetType().Name);
            Assert.Equal(message, result);
        }

        [Theory]
        [InlineData("OILP", "voOilPressure")]
        [InlineData(null, "voOilTemp")]
        public void ChannelEditorPicksAChannelInTheSelectionDialog(string filter, string expected)
        {
            string shown = null, result = null;
            TestSupport.Ui(() =>
            {
                // EditValue blocks inside a modal dialog, so a 50 ms timer looks for the window
                // titled for panel P1 and works it from inside.
                using (Timer t = new Timer { Interval = 50 })
                {
                    t.Tick += (s, e) =>
                    {
                        Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text == "Select Channel - P1");
                        if (f == null)
                            return;
                        t.Stop();
                        shown = f.Controls.OfType<ListBox>().Single().SelectedItem as string;
                        // The list starts on the current value, voOilTemp. Cancel keeps that old
                        // value, while typing "OILP" leaves voOilPressure to be accepted.
                        if (filter == null)
                        {
                            ((Button)f.CancelButton).PerformClick();
                            return;
                        }
                        f.Controls.OfType<TextBox>().Single().Text = filter;
                        ((Button)f.AcceptButton).PerformClick();
                    };
                    t.Start();
                    result = (string)new ChannelEditor().EditValue("P1", "voOilTemp");
                }
            });
            Assert.Equal("voOilTemp", shown);
            Assert.Equal(expected, result);
        }

        [Fact]
        public void PropertyManagerOpensTheUndoDebuggerOverItsUndoManager()
        {
            TestSupport.Ui(() =>
            {
                using (Form host = new Form())
                {
                    PropertyManager pm = new PropertyManager(null) { Dock = DockStyle.Fill };
                    host.Controls.Add(pm);
                    host.Show();
                    TestSupport.Pump();
                    pm.UndoManager.Add(new UndoPropertyChange(host, "Text", "", "Cell"));
                    MethodInfo toggle = typeof(PropertyManager).GetMethod("UndoDebugger", BindingFlags.NonPublic | BindingFlags.Instance);
                    toggle.Invoke(pm, null);    // Ctrl+Shift+D
                    ListBox list = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Undo Debugger").Controls.OfType<UndoDebugger>().Single().Controls.OfType<ListBox>().Single();
                    Assert.Equal(new[] { "Undo (1)", "    " + typeof(UndoPropertyChange).FullName, "Redo (0)" }, list.Items.Cast<string>());
                    pm.UndoManager.UndoRedo(true);
                    Assert.Equal(new[] { "Undo (0)", "Redo (1)" }, list.Items.Cast<string>().Where(x => !x.StartsWith(" ")));
                    toggle.Invoke(pm, null);
                    Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Text == "Undo Debugger");
                }
            });
        }
    }
}
