/*
 * Exercises the native wrappers (RDB, RealtimeValue, RDBLimitChannelReader, WinBC, SysLog,
 * FindHelper, SecurityHelper) against the channels and files the test fixture provides. Tests that
 * change a channel, a static setting or a file put the old state back in a finally block, so the
 * next test starts from the same values. Numeric fields are compared as text made by Read, and
 * RealtimeValue is driven through Update, which refreshes the shared readers before the value
 * pulls its new data.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Console.Shared;
using Xunit;

namespace AutomationPanel.Tests
{
    /// <summary>Issue 3 [native]: the first commit's wrappers over the native stand-ins.</summary>
    public class NativeTests
    {
        /// <summary>
        /// Reads TestSupport.Dir and discards it, so whatever its getter does has happened before
        /// each test of this class runs.
        /// </summary>
        public NativeTests() { _ = TestSupport.Dir; }

        /// <summary>
        /// The value column must match the literal the switch writes for that type, since the
        /// switch writes fixed values and never uses value: for INT16_TYPE it writes 1, so "1" is
        /// expected.
        /// </summary>
        [Theory]
        [InlineData("voTorqueSetpoint", "Flags", RDB.FieldType.INT16_TYPE, "1")]
        [InlineData("vsOperatorNote", "Long String Max Length", RDB.FieldType.INT_TYPE, "3000")]
        [InlineData("voTorqueSetpoint", "Alias", RDB.FieldType.STRING_TYPE, "Trq")]
        [InlineData("voTorqueSetpoint", "High Warning", RDB.FieldType.FLOAT_TYPE, "450.5")]
        [InlineData("voTorqueSetpoint", "dEU", RDB.FieldType.DOUBLE_TYPE, "123.25")]
        public void RdbReadsAndWritesEachFieldTypeByHandle(string chan, string field, RDB.FieldType type, string value)
        {
            // t and h are filled by RDBGetHandle, which returns 0 on success; h starts at -1 so a
            // failed lookup is visible.
            short t = 0;
            int h = -1;
            Assert.Equal(0, RDB.RDBGetHandle(chan, field, ref t, ref h));
            Assert.Equal(type, (RDB.FieldType)t);
            // The old value is kept as text so the finally block can restore it by name whatever
            // the field type.
            string before = Read(h, type), after;
            try
            {
                switch (type)
                {
                    // Each size argument matches its variable: 2 bytes for short, 4 for int and
                    // float.
                    case RDB.FieldType.INT16_TYPE: short s = 1; Assert.Equal(0, RDB.RDBWrite(h, ref s, 2)); break;
                    case RDB.FieldType.INT_TYPE: int i = 3000; Assert.Equal(0, RDB.RDBWrite(h, ref i, 4)); break;
                    case RDB.FieldType.STRING_TYPE: Assert.Equal(0, RDB.RDBWrite(h, "Trq")); break;
                    case RDB.FieldType.FLOAT_TYPE: float f = 450.5f; Assert.Equal(0, RDB.RDBWrite(h, ref f, 4)); break;
                    // Only DOUBLE_TYPE reaches the default; RDBWriteDouble takes no size.
                    default: double d = 123.25; Assert.Equal(0, RDB.RDBWriteDouble(h, ref d)); break;
                }
                after = Read(h, type);
            }
            finally
            {
                // Restoring in finally puts the field back even when a write or read assertion has
                // failed.
                RDB.RDBGetHandleWriteUsingString(chan, field, before);
            }
            Assert.Equal(value, after);
            // Proves the text round trip restores the exact value, e.g. a float must format and
            // parse back unchanged.
            Assert.Equal(before, Read(h, type));
            // A failed lookup returns nonzero and sets h back to -1, even though h held a valid
            // handle from the first call.
            Assert.NotEqual(0, RDB.RDBGetHandle(chan, "No Such Field", ref t, ref h));
            Assert.Equal(-1, h);
            Assert.NotEqual(0, RDB.RDBGetHandle("voNoSuchChannel", field, ref t, ref h));
            Assert.Equal(-1, h);
        }

        /// <summary>
        /// Reads the field with the overload for its type and returns it as text; the length
        /// written to len is not used.
        /// </summary>
        private static string Read(int h, RDB.FieldType type)
        {
            short len = 0;
            switch (type)
            {
                case RDB.FieldType.INT16_TYPE: short s = 0; RDB.RDBRead(h, ref s, ref len, 2); return s.ToString();
                case RDB.FieldType.INT_TYPE: int i = 0; RDB.RDBRead(h, ref i, ref len, 4); return i.ToString();
                case RDB.FieldType.STRING_TYPE: string str; RDB.RDBRead(h, out str); return str;
                case RDB.FieldType.FLOAT_TYPE: float f = 0; RDB.RDBRead(h, ref f, ref len, 4); return f.ToString();
                default: double d = 0; RDB.RDBReadDouble(h, ref d); return d.ToString();
            }
        }

        /// <summary>
        /// Spaces and hyphens are illegal, a leading digit is an invalid first character, and
        /// underscore, dot and brackets pass; with duplicate true the name is also checked against
        /// existing channels, so voOilTemp is a Duplicate and voOilTempNew is OK.
        /// </summary>
        [Theory]
        [InlineData("", false, RDB.ValidChanNameResult.Empty)]
        [InlineData("voOil Temp", false, RDB.ValidChanNameResult.IllegalChar)]
        [InlineData("vo-Oil", false, RDB.ValidChanNameResult.IllegalChar)]
        [InlineData("1voOil", false, RDB.ValidChanNameResult.InvalidFirstChar)]
        [InlineData("vo_Oil.T[2]", false, RDB.ValidChanNameResult.OK)]
        [InlineData("voOilTemp", true, RDB.ValidChanNameResult.Duplicate)]
        [InlineData("voOilTempNew", true, RDB.ValidChanNameResult.OK)]
        public void IsValidChanNameChecksTheNameRules(string name, bool duplicate, RDB.ValidChanNameResult expected)
        {
            Assert.Equal(expected, RDB.IsValidChanName(name, duplicate));
            // The one-argument overload gives TooLong for a name one character over MaxStrLength;
            // every row checks this.
            Assert.Equal(RDB.ValidChanNameResult.TooLong, RDB.IsValidChanName(new string('v', RDB.MaxStrLength + 1)));
        }

        [Theory]
        [InlineData("vsCctStatus[2]", true, 2, "vsCctStatus")]
        [InlineData("vsCctStatus", false, -1, "vsCctStatus")]
        public void IndexedChannelNameGivesItsIndexAndItsBareName(string name, bool indexed, int index, string bare)
        {
            int i = -1;
            // "vsCctStatus[2]" gives true and index 2; a bare name gives false and leaves i at -1.
            Assert.Equal(indexed, RDB.RDBParseIndexedName(name, ref i, true));
            Assert.Equal(index, i);
            // The ref overload cuts the bracketed index off name in place.
            Assert.Equal(indexed, RDB.RDBParseIndexedName(ref name, true));
            Assert.Equal(bare, name);
        }

        [Theory]
        [InlineData("vsSysSchName", "Cooldown.sc2")]
        [InlineData("vsCctStatus[2]", "Running")]
        [InlineData("vsOperatorNote", null)]
        public void StringChannelsAreWrittenAndReadByName(string chan, string text)
        {
            // The null row stands for 600 characters of text ("long note " is 10 characters,
            // repeated 60 times).
            text = text ?? string.Concat(Enumerable.Repeat("long note ", 60));
            string before = RDB.RDBGetHandleReadStr(chan);
            try
            {
                Assert.Equal(0, RDB.RDBGetHandleWriteStr(chan, text));
                Assert.Equal(text, RDB.RDBGetHandleReadStr(chan));
                // Writing element [2] must leave element [1] at "Idle".
                Assert.Equal("Idle", RDB.RDBGetHandleReadStr("vsCctStatus[1]"));
            }
            finally
            {
                RDB.RDBGetHandleWriteStr(chan, before);
            }
            // Reading an unknown channel gives an empty string, and a string write to
            // voOilPressure is refused with -1.
            Assert.Equal("", RDB.RDBGetHandleReadStr("voNoSuchChannel"));
            Assert.Equal(-1, RDB.RDBGetHandleWriteStr("voOilPressure", "x"));
        }

        [Fact]
        public void ReplaceChannelValuesPutsTheValuesInTheText()
        {
            // Each %<name>% becomes the channel's value, an unknown name becomes "???", and a
            // trailing "%<" with no closing marker stays as it is.
            Assert.Equal("P=3.50 bar, PTDB, ??? %<", RDB.ReplaceChannelValues("P=%<voOilPressure>% bar, %<vsSysPTDatabaseNameGeneric>%, %<voNoSuch>% %<"));
            // Custom delimiters "[" and "]" take the place of %< and >%.
            Assert.Equal("T2=22.0", RDB.ReplaceChannelValues("T2=[voCellTemp]", "[", "]", 2));
        }

        [Fact]
        public void RealtimeValueShowsANumericChannelAndClipsWhatIsWrittenToIt()
        {
            // The surrounding spaces are trimmed; Label shows the channel name until LabelField is
            // switched to ALIAS.
            RealtimeValue rv = RealtimeValue.Create(" voTorqueSetpoint ");
            Update(rv);
            Assert.False(rv.IsString);
            Assert.Equal("voTorqueSetpoint", rv.Label);
            Assert.Equal("Nm", rv.Units);
            rv.LabelField = RealtimeValue.LABEL_FIELD_TYPE.ALIAS;
            Assert.Equal("TrqSP", rv.Label);
            try
            {
                // 600 is above the maximum of 500, so with ClipInputValue on the write succeeds
                // and stores 500.
                Assert.True(rv.WriteInput(600));
                Update(rv);
                Assert.Equal("500.0", rv.Value);
                // With clipping off, ValidateInput returns the range message for 0 to 500 and
                // WriteInput refuses -5.
                RealtimeValue.ClipInputValue = false;
                double v = -5;
                Assert.Equal(string.Format(Resources.ERROR_INPUT_OUT_OF_RANGE, 0, 500), rv.ValidateInput(ref v));
                Assert.False(rv.WriteInput(-5));
                Assert.True(rv.WriteInput(12.34));
                Update(rv);
                Assert.Equal("12.3", rv.Value);
                rv.UnitSystem = RealtimeValue.UNIT_SYSTEM_TYPE.ENGLISH;
                Assert.Equal("lbf.ft", rv.Units);
                // English units divide by 1.3558179483314, the N·m per lbf·ft factor: 12.34 /
                // 1.3558 ≈ 9.10, shown as "9.1".
                Assert.Equal((12.34 / 1.3558179483314).ToString("F1"), rv.Value);
            }
            finally
            {
                // ClipInputValue is static, so it is reset here, together with the setpoint,
                // before other tests run.
                RealtimeValue.ClipInputValue = true;
                RDB.RDBGetHandleWriteDouble("voTorqueSetpoint", 0);
            }

            RealtimeValue speed = RealtimeValue.Create("voEngineSpeed");
            float status = 0;
            try
            {
                // 7500 breaks the critical high limit and turns LimitsActive on; 650 then breaks
                // only the low warning limit.
                Assert.True(speed.Write(7500.0));
                Update(speed);
                speed.GetFieldValue(RealtimeValue.RTField.LimitStatus, ref status);
                Assert.Equal((float)RealtimeValue.LimitStatus.BROKEN_CRITICAL_HI, status);
                Assert.True(speed.LimitsActive);
                Assert.True(speed.Write(650.0));
                Update(speed);
                speed.GetFieldValue(RealtimeValue.RTField.LimitStatus, ref status);
                Assert.Equal((float)RealtimeValue.LimitStatus.BROKEN_WARNING_LO, status);
            }
            finally
            {
                speed.Write(850.0);
            }
            // Create returns null for a channel that does not exist.
            Assert.Null(RealtimeValue.Create("voNoSuchChannel"));

            RDBLimitChannelReader limits = (RDBLimitChannelReader)RDBReaderHelper.Create(RDB.FieldType.VOA_LIMIT_TYPE);
            // AddFixedValue returns the slot of the value; a slot added after a ReadMany is filled
            // by the next ReadMany, and both come back as doubles.
            int lo = limits.AddFixedValue(600);
            limits.ReadMany();
            int hi = limits.AddFixedValue(6000);
            limits.ReadMany();
            Assert.Equal(new object[] { 600.0, 6000.0 }, new[] { limits.Value(lo), limits.Value(hi) });
        }

        [Fact]
        public void RealtimeValueShowsAStringChannel()
        {
            RealtimeValue rv = RealtimeValue.Create("vsSysPTDatabaseNameGeneric");
            Assert.True(rv.IsString);
            Update(rv);
            Assert.Equal("PTDB", rv.Value);
            Assert.Equal("", rv.Units);
            Assert.Equal("vsSysPTDatabaseNameGeneric", rv.Label);
        }

        /// <summary>One tick of the program's update timer for this value (frmMain.UpdateLayouts).</summary>
        private static void Update(RealtimeValue rv)
        {
            // Either shared reader may be null, so the null-conditional call skips it.
            RealtimeValue.SharedDoubleReader?.ReadMany();
            RealtimeValue.SharedStringReader?.ReadMany();
            Assert.True(rv.OnUpdateData());
        }

        [Theory]
        [InlineData("Cct1", 1)]
        [InlineData("cct2", 2)]
        [InlineData("Cct3", -1)]
        public void CircuitsAreFoundByIdAndIndex(string id, int index)
        {
            // Ids match without regard to case ("cct2" gives 2); an unknown id gives -1, and index
            // 3 maps back to "".
            Assert.Equal(index, WinBC.GetCircuitIndex(id));
            Assert.Equal(index < 0 ? "" : "Cct" + index, WinBC.GetCircuitIDFromIndex(index < 0 ? 3 : index));
        }

        [Fact]
        public void SysLogReadsTheEventsOfALogAndExportsThemToCsv()
        {
            string log = Path.Combine(TestSupport.Dir, "Logs", "System.log"), csv = Path.Combine(TestSupport.Dir, "Logs", "System.csv");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            // "#TYPE" lines name the event types; an event line holds time, type and text
            // separated by tabs; "[Run 2]" is not an event; and "\t" in the text becomes a tab.
            File.WriteAllText(log, "#TYPE -1 Error\n#TYPE -3 Log\n2024-01-02 03:04:05.250000\t-3\tStarted\n[Run 2]\n"
                + "2024-01-02 03:05:00\t-1\tPump failed\\tnow\n2024-01-02 03:06:00\t-9\tOdd\n");
            SysLog sl = new SysLog();
            Assert.True(sl.Open(log));
            Assert.Equal(3, sl.Info.nEvents);
            SysLogEvent e = new SysLogEvent();
            IntPtr h = sl.GetFirstEventHandle(-1);
            Assert.True(sl.GetNextEvent(ref h, ref e));
            // Times are read as UTC and shown in local time; ".250000" is 250 ms.
            Assert.Equal(new object[] { (short)-3, "Log", "Started", new DateTime(2024, 1, 2, 3, 4, 5, 250, DateTimeKind.Utc).ToLocalTime() },
                new object[] { e.Type, e.TypeText, e.Text, e.Time });
            // Starting from 1 the walk begins at the second event; type -9 has no #TYPE line, so
            // it reads "Unknown".
            h = sl.GetFirstEventHandle(1);
            Assert.True(sl.GetNextEvent(ref h, ref e));
            Assert.Equal("Error: Pump failed\tnow", e.TypeText + ": " + e.Text);
            Assert.True(sl.GetNextEvent(ref h, ref e));
            Assert.Equal("Unknown", e.TypeText);
            Assert.False(sl.GetNextEvent(ref h, ref e));
            sl.Close();

            // A start of 03:04:30 leaves out the 03:04:05 event, so 2 of the 3 events are
            // exported.
            string msg = null, start = new DateTime(2024, 1, 2, 3, 4, 30, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            Assert.True(SysLog.SysLogExportToCSV(log, start, "", csv, null, ref msg));
            Assert.Contains("2 events", msg);
            string[] lines = File.ReadAllLines(csv);
            Assert.Equal(3, lines.Length);
            Assert.EndsWith(",\"Error\",\"Pump failed\tnow\"", lines[1]);
            // Exporting a missing log returns false.
            Assert.False(SysLog.SysLogExportToCSV(log + ".none", "", "", csv, null, ref msg));
        }

        /// <summary>
        /// WholeWord matches without regard to case but leaves voOilTempMax, x.voOilTemp and
        /// voOilTemperature alone; Text replaces every substring.
        /// </summary>
        [Theory]
        [InlineData(PropertyManager.FindTypeEnum.WholeWord, "voOilTemp+voOilTempMax*x.voOilTemp", "voOilP+voOilTempMax*x.voOilTemp")]
        [InlineData(PropertyManager.FindTypeEnum.Text, "voOilTemp+voOilTempMax*x.voOilTemp", "voOilP+voOilPMax*x.voOilP")]
        [InlineData(PropertyManager.FindTypeEnum.WholeWord, "(VOOILTEMP)-voOilTemp", "(voOilP)-voOilP")]
        [InlineData(PropertyManager.FindTypeEnum.WholeWord, "voOilTemperature", "voOilTemperature")]
        public void FindAndReplaceChannelNamesInALine(PropertyManager.FindTypeEnum type, string line, string replaced)
        {
            var found = FindHelper.FindChanInLine(line, "voOilTemp", type);
            // When nothing is found, line stays unchanged.
            if (found != null)
                FindHelper.ReplaceChanInLine(ref line, "voOilTemp", "voOilP", found);
            Assert.Equal(replaced, line);
            Assert.Null(FindHelper.FindChanInLine(line, "", type));  // an empty name is found nowhere
        }

        [Fact]
        public void CheckMenuFollowsThePermissionsFileAndAlertsWhenRefused()
        {
            string file = Path.Combine(TestSupport.Dir, "Permissions.ini");
            // With no Permissions.ini the menu is granted.
            Assert.True(SecurityHelper.CheckMenu("Edit Layout", false));
            // Drains the mailbox so that Single below sees only the alert raised by the refusal.
            Mailbox.Receive("softpanel");
            File.WriteAllText(file, "[Menus]\n*=deny\nRun Script=allow\n");
            try
            {
                Assert.True(SecurityHelper.CheckMenu("Run Script"));
                // "*=deny" refuses every menu the file does not allow; a refusal posts a level 3
                // $NOTIFY to "softpanel".
                Assert.False(SecurityHelper.CheckMenu("Edit Layout"));
                Assert.Equal("$NOTIFY;LEVEL=3;TEXT=" + string.Format(Resources.ResourceManager.GetString("SecurityAlert_Not_Authorized"), "Edit Layout"),
                    Mailbox.Receive("softpanel").Single().Value);
                File.WriteAllText(file, "[Menus]\nEdit Layout=deny\n");
                Assert.False(SecurityHelper.CheckMenu("Edit Layout", false));  // an unlisted "AP: All Tasks" is not granted
            }
            finally
            {
                // Deleting the file puts CheckMenu back to its no-file behaviour for other tests.
                File.Delete(file);
            }
        }
    }
}
