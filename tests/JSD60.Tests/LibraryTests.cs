using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using JSD60Lib;
using JSD60Lib.Model;
using Xunit;

namespace JSD60.Tests
{
    public class JSDCommandTests
    {
        [Theory]
        [InlineData("jsd60.sys.dcs\tABC", "jsd60.sys.dcs\tABC\r")]
        [InlineData("jsd60.sys.dcs\t", "jsd60.sys.dcs\r")]                     // an empty value turns a set into a read
        [InlineData("jsd60.sys.geq\t2\t\t5", "jsd60.sys.geq\t2\t5\r")]
        public void WireFormDropsEmptyFieldsAndEndsInCR(string command, string wire)
        {
            Assert.Equal(wire, new JSDCommand(null, command).ToCommandString());
        }

        [Fact]
        public void ReplyEchoOfTheParametersIsStrippedFromTheResult()
        {
            JSDCommand cmd = new JSDCommand(null, "jsd60.sys.channel_mute\t5");
            cmd.GetResponseParams("5\t1\t7\r2\t9\r");
            Assert.Equal(new[] { "1", "7" }, cmd.Result);
        }

        [Fact]
        public void EmptyReplyGivesOneEmptyResult()
        {
            JSDCommand cmd = new JSDCommand(null, "jsd60.sys.display_refresh");
            cmd.GetResponseParams("\r");
            Assert.Equal(new[] { "" }, cmd.Result);
        }

        [Fact]
        public async Task CommandSentWhileDisconnectedReleasesItsWaiterWithFailure()
        {
            JSDCommand cmd = new JSDCommand(new Connection(null), "jsd60.sys.dcs");
            cmd.SendCommand();
            Task<bool> wait = Task.Run(() => cmd.WaitForResponse());
            Assert.Same(wait, await Task.WhenAny(wait, Task.Delay(5000)));   // else it never returns
            Assert.False(await wait);
        }
    }

    public class DiagnosticsTests
    {
        [Fact]
        public void StopLoggingKeepsTheTraceLinesWrittenBeforeIt()
        {
            // Built without its constructor: the constructor starts a timer that needs
            // JSDDataSource, which cannot start here.
            Diagnostics diag = (Diagnostics)RuntimeHelpers.GetUninitializedObject(typeof(Diagnostics));
            GC.SuppressFinalize(diag);
            string path = Path.GetTempFileName();
            try
            {
                Assert.True(diag.StartLogging(path));
                Trace.WriteLine("trace line before stop");
                diag.StopLogging();
                Assert.False(diag.LoggingEnabled);
                Assert.Contains("trace line before stop", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    public class UnitTimeZoneTests
    {
        [Theory]
        [InlineData("-3", "30", "-12600")]
        [InlineData("5", "30", "19800")]
        public void CommandArgumentsCarryTheSignedOffsetInSeconds(string hours, string minutes, string seconds)
        {
            UnitTimeZone tz = new UnitTimeZone(hours, minutes, "NST", "NDT", true);
            Assert.Equal(seconds + "\t1\tNST\tNDT", tz.GetTimeZoneCmdArgs());
        }

        [Fact]
        public void SecondsFromTheUnitGiveHoursWithSignAndUnsignedMinutes()
        {
            UnitTimeZone tz = new UnitTimeZone("0", "00", "UTC", "UTC", false);
            tz.SetTimeZoneSeconds(-12600);
            Assert.Equal("-3", tz.Hours);
            Assert.Equal("30", tz.Minutes);
        }

        [Fact]
        public void NamesAreCutToNineCharacters()
        {
            UnitTimeZone tz = new UnitTimeZone("1", "00", "CET", "CEST", false);
            tz.StdNameTimeZone = "CentralEuropean";
            Assert.Equal("CentralEu", tz.StdNameTimeZone);
        }
    }

    public class IniParserTests
    {
        [Fact]
        public void ReadsSectionsAndKeysAsNumbers()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] { "; speaker", "[Model]", "Bands = 2", "[Band1]", "Gain=-3.5", "[Band2]", "Gain=1" });
            try
            {
                IniParser ini = new IniParser(path);
                Assert.Equal(2, ini.GetIntSetting("Model", "Bands"));
                Assert.Equal(-3.5, ini.GetDoubleSetting("band1", "gain"));
                Assert.Equal(1.0, ini.GetDoubleSetting("Band2", "Gain"));
                Assert.ThrowsAny<Exception>(() => ini.GetIntSetting("Band2", "Delay"));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    public class BarLabelDisplayTests
    {
        /// <summary>
        /// SetBarGraphDisplay sends ten labels per layout and reads a high half only from the
        /// first three rows of the biamp layouts.
        /// </summary>
        [Theory]
        [InlineData("_driveInBarSourceLabels", 0)]
        [InlineData("_5_1BarSourceLabels", 0)]
        [InlineData("_5_1BiampBarSourceLabels", 3)]
        [InlineData("_7_1DSBarSourceLabels", 0)]
        [InlineData("_7_1SDDSBarSourceLabels", 0)]
        [InlineData("_7_1DSBiampBarSourceLabels", 3)]
        public void EachLayoutHasTenRowsAndSplitRowsFirst(string table, int splitRows)
        {
            Array rows = (Array)typeof(BarLabelDisplay).GetField(table, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(new BarLabelDisplay());
            Assert.Equal(10, rows.Length);
            int[] high = rows.Cast<object>().Select(r => (int)r.GetType().GetField("SourceH").GetValue(r)).ToArray();
            Assert.All(high.Take(splitRows), s => Assert.NotEqual(-1, s));
            Assert.All(high.Skip(splitRows), s => Assert.Equal(-1, s));
            Assert.All(rows.Cast<object>(), r => Assert.False(string.IsNullOrEmpty((string)r.GetType().GetField("Label").GetValue(r))));
        }
    }
}
