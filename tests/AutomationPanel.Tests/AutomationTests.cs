/*
 * Drives the panel's automation paths end to end: mailslot commands that set and read panel
 * properties, channels that feed panel properties, HTTP and permission results reported to the
 * Softpanel slot, message queues with a size cap, and top-bar items that show or scroll channel
 * values. The tests share process-wide state: mail slots, RDB channels, the static queues and the
 * automation registry. So each test that reads a slot drains it first, and the channels, queue
 * settings, registrations and files a test changes are put back, mostly in a finally block. Tests
 * that need the main form run it through TestSupport.Ui and let it load with TestSupport.Pump.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Console;
using Console.Shared;
using DevExpress.XtraBars;
using Xunit;

namespace AutomationPanel.Tests
{
    public class AutomationTests
    {
        /// <summary>
        /// Mail slot the property test asks its answers to be sent to.
        /// </summary>
        private const string Reply = "AutomationTestsReply";

        /// <summary>
        /// Returns the slot's pending mail as "sender&gt;text" strings. Without Wait it returns at
        /// once, even when empty, which is how tests clear a slot before acting. With Wait it polls
        /// every 100 ms and gives up after 100 polls, about ten seconds, returning an empty array.
        /// </summary>
        private static string[] Messages(string Slot, bool Wait = false)
        {
            for (int i = 0; ; i++)
            {
                string[] l = Mailbox.Receive(Slot).Select(kv => kv.Key + ">" + kv.Value).ToArray();
                if (l.Length > 0 || !Wait || i == 100)
                    return l;
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Answers are a status followed by a value: 0 with the value read back after a set, or -1
        /// with the requested ID, as the test expects for Tiles3.
        /// </summary>
        [Theory]
        [InlineData("Tiles1.ChannelNames", "voOilPressure", "0,voOilPressure")]
        [InlineData("Tiles2.PanelLocation", "40,50", "0,40,50")]
        [InlineData("Tiles3.ChannelNames", "voOilPressure", "-1,Tiles3.ChannelNames")]
        public void MailslotSetsAndGetsAPanelPropertyByItsID(string ID, string Value, string Answer)
        {
            TestSupport.Ui(() =>
            {
                using (frmMain main = new frmMain(null))
                {
                    main.Show();
                    TestSupport.Pump();
                    // Drains stale replies so only this exchange is compared.
                    Messages(Reply);
                    Mailbox.Send("test", Mailbox.MAILSLOT_NAME, $"SetItemProperty({ID},{Value})");
                    // The get names the reply slot by its full mailslot path; the set asks for no
                    // reply.
                    Mailbox.Send("test", Mailbox.MAILSLOT_NAME, $@"GetItemProperty({ID},\\.\mailslot\{Reply})");
                    // The reply is compared right after this call without waiting, so the test
                    // relies on UpdateLayouts having handled both queued commands in the order
                    // sent, set before get.
                    main.UpdateLayouts();
                    // The recorded sender is the AutomationPanel slot path, and the text wraps the
                    // answer in Response(GetItemProperty,...).
                    Assert.Equal(new[] { $@"\\.\mailslot\AutomationPanel>Response(GetItemProperty,{Answer})" }, Messages(Reply));
                }
            });
        }

        /// <summary>
        /// Minimal automation target: only the two AutomationEnabled properties are settable by ID,
        /// and Items, marked ConsoleBrowsableObjects, lets the registry reach sub-items by their
        /// own APID.
        /// </summary>
        public class Item : IAutomationSupport
        {
            public string APID { get; set; } = "AutomationTestsItem";
            public IAutomationSupport AutomationParent { get; set; }
            [AutomationEnabled] public ContentAlignment Align { get; set; }
            [AutomationEnabled] public bool On { get; set; }
            [ConsoleBrowsableObjects] public List<Item> Items { get; set; }
        }

        /// <summary>
        /// Enum names match ignoring case (bottomRight), a number picks the member with that value
        /// (4 is ContentAlignment.TopRight), and a fractional number such as 0.7 still sets a bool
        /// to True.
        /// </summary>
        [Theory]
        [InlineData("Align", "bottomRight", "BottomRight")]
        [InlineData("Align", "4", "TopRight")]
        [InlineData("On", "0.7", "True")]
        public void SetItemPropertyTakesEnumsByNameOrNumberAndBoolsAsNumbers(string Prop, string Value, string Result)
        {
            Item item = new Item();
            // Registration makes the item addressable as APID.Property, here
            // AutomationTestsItem.Align or AutomationTestsItem.On.
            AutomatedProperties.Add(item);
            try
            {
                AutomatedProperties.GetSet(item.APID + "." + Prop, Value, true);
                Assert.Equal(Result, typeof(Item).GetProperty(Prop).GetValue(item).ToString());
            }
            finally
            {
                AutomatedProperties.Remove(item);       // its sub-objects hold null
            }

            // Second pass: the same set reaches an item held only in the parent's Items list,
            // addressed by the sub-item's APID alone, with only the parent registered.
            item.Items = new List<Item> { new Item { APID = "AutomationTestsSub" } };
            AutomatedProperties.Add(item);
            AutomatedProperties.GetSet("AutomationTestsSub." + Prop, Value, true);
            AutomatedProperties.Remove(item);
            // Checked after Remove, so the value stays on the sub-item once it is unregistered.
            Assert.Equal(Result, typeof(Item).GetProperty(Prop).GetValue(item.Items[0]).ToString());
        }

        /// <summary>
        /// Writing 0 to the channel named Tiles2.ParentVisible hides the panel whose ID is Tiles2
        /// on the next UpdateLayouts; the finally block writes 1 back so the shared channel doesn't
        /// carry into later tests.
        /// </summary>
        [Fact]
        public void APropertyFollowsTheChannelNamedLikeItsID()
        {
            TestSupport.Ui(() =>
            {
                using (frmMain main = new frmMain(null))
                {
                    main.Show();
                    TestSupport.Pump();
                    // Tiles2 is taken as the second panel of the only layout the main form loads.
                    ConsolePanelBase tiles2 = (ConsolePanelBase)main.Layouts.Single().Panels[1].Panel;
                    try
                    {
                        RDB.RDBGetHandleWriteDouble("Tiles2.ParentVisible", 0);
                        main.UpdateLayouts();
                        Assert.False(tiles2.ParentVisible);
                    }
                    finally
                    {
                        RDB.RDBGetHandleWriteDouble("Tiles2.ParentVisible", 1);
                        main.UpdateLayouts();
                    }
                    Assert.True(tiles2.ParentVisible);
                }
            });
        }

        /// <summary>
        /// A 200 answer is reported as OK and a 500 as text starting with "Error: ", while Send
        /// itself returns true in both cases; the report goes to the Softpanel slot keyed by the
        /// URL.
        /// </summary>
        [Theory]
        [InlineData(200, "OK")]
        [InlineData(500, "Error: ")]
        public void HttpMessageReportsItsResultToTheSoftpanelSlot(int Status, string Result)
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so HttpListener can take that port.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            using (HttpListener http = new HttpListener())
            {
                http.Prefixes.Add($"http://localhost:{port}/");
                http.Start();
                // Serves exactly one request with the chosen status and closes the response.
                http.BeginGetContext(ar =>
                {
                    HttpListenerContext c = http.EndGetContext(ar);
                    c.Response.StatusCode = Status;
                    c.Response.Close();
                }, null);
                Messages("Softpanel");
                string url = $"http://localhost:{port}/start?cell=1";
                Assert.True(MessageHelper.Send(url));
                // Polls with Wait because the report may arrive after Send returns; StartsWith
                // allows further text after "Error: ".
                Assert.StartsWith(url + ">" + Result, Messages("Softpanel", true).Single());
            }
        }

        /// <summary>
        /// Each case names a field of MessageQueues and, by that word plus Msg, the message class;
        /// the third value is the type number the queue counts.
        /// </summary>
        [Theory]
        [InlineData("Softpanel", "Low limit on voEngineSpeed", (int)SoftpanelMsg.MSG_TYPE.MSG_LIMIT)]
        [InlineData("Operator", "$OPMESSAGE;Check the oil", 0)]
        [InlineData("Event", "\"2024-01-02 10:00:00\", \"1\", \"Door open\", \"\", \"2\", \"Cell\"", (int)EventMsg.MSG_TYPE.EVENT_RED)]
        public void QueueCountsTypesAndDropsTheOldestAtMaxCount(string Queue, string Text, int MsgType)
        {
            MailMsgQueue queue = (MailMsgQueue)typeof(MessageQueues).GetField(Queue).GetValue(null);
            Type msgType = typeof(MailMsg).Assembly.GetType("Console.Shared." + Queue + "Msg");
            List<ListChangedType> changes = new List<ListChangedType>();
            ListChangedEventHandler handler = (s, e) => changes.Add(e.ListChangedType);
            int max = queue.MaxCount;
            // Emptied before the baseline count so messages from earlier tests don't affect it.
            while (queue.Count > 0)
                queue.RemoveAt(0);
            int before = queue.GetCountOfType(MsgType);
            // With a cap of 2, the third Add must remove the oldest first: ListChanged then
            // reports two adds, a delete and an add, and the type count rises by 2, not 3, so the
            // dropped message is no longer counted.
            queue.MaxCount = 2;
            queue.ListChanged += handler;
            try
            {
                MailMsg[] msgs = Enumerable.Range(0, 3).Select(i => (MailMsg)Activator.CreateInstance(msgType, "test", Text, DateTime.Now)).ToArray();
                foreach (MailMsg m in msgs)
                    queue.Add(m);
                Assert.Equal(new object[] { msgs[1], msgs[2] }, new[] { queue[0], queue[1] });
                Assert.Equal(before + 2, queue.GetCountOfType(MsgType));
                Assert.Equal(new[] { ListChangedType.ItemAdded, ListChangedType.ItemAdded, ListChangedType.ItemDeleted, ListChangedType.ItemAdded }, changes.ToArray());
            }
            finally
            {
                queue.ListChanged -= handler;
                // Restores the original cap and leaves the shared queue empty.
                queue.MaxCount = max;
                while (queue.Count > 0)
                    queue.RemoveAt(0);
            }
        }

        /// <summary>
        /// The cases straddle the limits of voEngineSpeed: 850 green, 650 and 6500 yellow, 400 and
        /// 7500 red, so a low and a high value are checked for each warning colour.
        /// </summary>
        [Theory]
        [InlineData(850, "<color=green>850</color>")]
        [InlineData(650, "<color=yellow>650</color>")]
        [InlineData(6500, "<color=yellow>6500</color>")]
        [InlineData(400, "<color=red>400</color>")]
        [InlineData(7500, "<color=red>7500</color>")]
        public void IndicatorShowsTheValueInTheColourOfItsLimitStatus(double Value, string Text)
        {
            double old = 0;
            // The channel's current value is saved and written back in finally, since other tests
            // read the same channel.
            RDB.RDBGetHandleRead("voEngineSpeed", "dEU", ref old);
            TopBar.Indicator indicator = (TopBar.Indicator)TopBar.BaseBarItem.Create("Indicator");
            indicator.Name = "voEngineSpeed";
            try
            {
                RDB.RDBGetHandleWriteDouble("voEngineSpeed", Value);
                Assert.True(indicator.CreateRealtimeValue());
                // Called before OnUpdateData so the indicator sees the value just written.
                RealtimeValue.SharedDoubleReader.ReadMany();
                indicator.OnUpdateData();
                // The text is the channel name in bold, a line break, the coloured value and the
                // unit.
                Assert.Equal("<b>voEngineSpeed<br>" + Text + " rpm", indicator.GetValue());
            }
            finally
            {
                RDB.RDBGetHandleWriteDouble("voEngineSpeed", old);
            }
        }

        [Fact]
        public void TickerScrollsItsChannelExpandedText()
        {
            // The expected text is built from the channel's present value with two decimals,
            // matching how the ticker expands %<voOilPressure>%.
            double pressure = 0;
            RDB.RDBGetHandleRead("voOilPressure", "dEU", ref pressure);
            string text = $"Oil {pressure:F2} bar";
            TopBar.Ticker ticker = (TopBar.Ticker)TopBar.BaseBarItem.Create("Ticker");
            ticker.Name = "Oil %<voOilPressure>% bar";
            // The ticker is given a static bar item before its realtime value is created.
            ticker.CreateStaticItem(new BarManager());
            Assert.True(ticker.CreateRealtimeValue());
            ticker.OnUpdateData();
            string start = ticker.GetValue();
            // The first frame is the text preceded by a run of spaces, so the text scrolls in from
            // the right.
            int spaces = start.Length - text.Length;
            Assert.True(spaces > 0);
            Assert.Equal(new string(' ', spaces) + text, start);
            // Each Tick drops one leading character: after spaces + 4 ticks the padding and "Oil "
            // are gone, so with 3 spaces that takes 7 ticks.
            for (int i = 0; i < spaces + 4; i++)
                ticker.Tick();
            Assert.Equal(text.Substring(4), ticker.GetValue());
            // After spaces + text.Length ticks in all, the ticker shows the first frame again.
            for (int i = 4; i < text.Length; i++)
                ticker.Tick();
            Assert.Equal(start, ticker.GetValue());
        }

        /// <summary>
        /// Each item is made by name, one property is set by reflection, and the item is written
        /// into an XML element and read into a fresh item made from GetName, which must name the
        /// same class for the property to come back.
        /// </summary>
        [Theory]
        [InlineData("MailMsg", "Message", @"\\.\mailslot\Softpanel>>Start")]
        [InlineData("Indicator", "Name", "voOilTemp")]
        [InlineData("Ticker", "Width", 240)]
        public void TopBarItemIsCreatedByNameAndKeptAsXml(string Name, string Prop, object Value)
        {
            TopBar.BaseBarItem item = TopBar.BaseBarItem.Create(Name);
            item.GetType().GetProperty(Prop).SetValue(item, Value);
            item.ModuleName = "Cell";
            XmlDocument doc = new XmlDocument();
            XmlNode node = doc.AppendChild(doc.CreateElement("Item"));
            // false writes the item into node; the true below reads it back.
            item.ReadWrite(false, node);
            TopBar.BaseBarItem copy = TopBar.BaseBarItem.Create(TopBar.BaseBarItem.GetName(item));
            copy.ReadWrite(true, node);
            Assert.Equal(Value, copy.GetType().GetProperty(Prop).GetValue(copy));
            Assert.Equal("Cell", copy.ModuleName);
        }

        /// <summary>
        /// With a deny for the menu and an allow for AP: All Tasks the check passes and nothing is
        /// sent; with *=deny it fails, and a $NOTIFY notice naming the menu goes to the Softpanel
        /// slot with an empty sender.
        /// </summary>
        [Theory]
        [InlineData("AP: Manage Layouts=deny\nAP: All Tasks=allow", true, new string[0])]
        [InlineData("*=deny", false, new[] { ">$NOTIFY;LEVEL=3;TEXT=You are not authorized to use AP: Manage Layouts." })]
        public void CheckMenuSendsASecurityNoticeWhenDenied(string Menus, bool Allowed, string[] Notice)
        {
            // CheckMenu is expected to read Permissions.ini from the test directory, under a
            // [Menus] section; the file is deleted afterwards.
            string ini = Path.Combine(TestSupport.Dir, "Permissions.ini");
            File.WriteAllText(ini, "[Menus]\n" + Menus + "\n");
            try
            {
                Messages("Softpanel");
                Assert.Equal(Allowed, SecurityHelper.CheckMenu("AP: Manage Layouts"));
                // Read without waiting, so the notice must be sent before CheckMenu returns.
                Assert.Equal(Notice, Messages("Softpanel"));
            }
            finally
            {
                File.Delete(ini);
            }
        }

        /// <summary>
        /// With flgSysICentral at 0 the call returns false without trying the COM object; with 1 it
        /// tries, fails, and either posts an error to the Softpanel slot or throws.
        /// </summary>
        [Fact]
        public void ConnectToiCentralTriesTheLabCentralObjectOnlyWhenTheFlagIsSet()
        {
            Messages("Softpanel");
            Assert.False(iCentralAPI.ConnectToiCentral("labcentral", "", "", 8080));
            RDB.RDBGetHandleWriteDouble("flgSysICentral", 1);
            try
            {
                Exception x = Record.Exception(() => Assert.False(iCentralAPI.ConnectToiCentral("labcentral", "", "", 8080)));
                // Without the COM object: Windows finds no type and reports it; Mono can't activate COM at all.
                if (x == null)
                    Assert.Equal(new[] { "AutomationPanel>Error: Faild to load iCentralAPI.dll" }, Messages("Softpanel"));
                else
                    Assert.IsType<NotImplementedException>(x);
            }
            finally
            {
                // Resets the flag so later tests start with it off.
                RDB.RDBGetHandleWriteDouble("flgSysICentral", 0);
            }
        }
    }
}
