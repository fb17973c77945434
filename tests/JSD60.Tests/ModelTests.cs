/*
 * Checks library model classes against the values they keep locally: BLU link assignment parsing,
 * channel defaults, parametric and graphic EQ band settings, and EQ band restore. Tests that touch
 * setters first attach an auditorium from OfflineAuditorium. That auditorium is built without
 * constructors and given only a config and a connection object, so its setters keep values
 * locally. Private members are reached through reflection, either to call a response handler
 * directly or to read a cached field.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using JSD60Lib;
using JSD60Lib.Model;
using Xunit;

namespace JSD60.Tests
{
    /// <summary>
    /// An auditorium that is not connected and does not defer updates, so the setters keep their
    /// values locally and send nothing. Config's constructor needs a dispatcher (NOTES.md), so the
    /// auditorium, its config and its connection are bare objects.
    /// </summary>
    internal static class OfflineAuditorium
    {
        public static Auditorium Create()
        {
            // Only the config and connection fields are set. Every other field of the three
            // objects keeps its default.
            Auditorium auditorium = (Auditorium)RuntimeHelpers.GetUninitializedObject(typeof(Auditorium));
            typeof(Auditorium).GetField("_config", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(auditorium, RuntimeHelpers.GetUninitializedObject(typeof(Config)));
            typeof(Auditorium).GetField("_connection", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(auditorium, RuntimeHelpers.GetUninitializedObject(typeof(Connection)));
            return auditorium;
        }
    }

    public class BLUlinkTests
    {
        /// <summary>
        /// The reply carries the sixteen values 10 to 25, and the sources must read 11 to 22. The
        /// first value is skipped, the twelve after it fill the sources in order, and 23 to 25 are
        /// left over.
        /// </summary>
        [Fact]
        public void AssignmentReplyWithMoreThanTwelveValuesFillsTheTwelveSources()
        {
            BLUlink link = new BLUlink();
            link.LoadingParamters = true;       // as ExchangeDeviceParams sets it while reading
            JSDCommand cmd = new JSDCommand(null, "jsd60.sys.blu_link_assign");
            // Parses a tab-separated line ended by a carriage return into the command's response
            // values, the form in which a reply from the unit arrives.
            cmd.GetResponseParams(string.Join("\t", Enumerable.Range(10, 16)) + "\r");

            // The private response handler is invoked directly, so no connection or command queue
            // is involved.
            typeof(BLUlink).GetMethod("GetBluLinkAssignResp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { cmd });

            Assert.Equal(Enumerable.Range(11, 12).Select(n => n.ToString()), link.BLUlinkSourceChannelCol.Select(s => s.BlulinkChannel));
        }
    }

    public class ChannelDefaultTests
    {
        /// <summary>
        /// Each channel starts as Left and is then reset to another id. A crossover flag left over
        /// from Left would show as a mismatch against a channel built directly with that id.
        /// </summary>
        [Fact]
        public void SetDefaultGivesACrossoverToTheSameChannelsAsTheConstructor()
        {
            foreach (Channel.Channels id in Enum.GetValues(typeof(Channel.Channels)))
            {
                Channel channel = new Channel(Channel.Channels.Left);
                channel.SetDefault(id);
                Assert.Equal(new Channel(id).ChannelXoverAvail, channel.ChannelXoverAvail);
            }
        }
    }

    public class PEQBandTests
    {
        [Fact]
        public void GraphicSettingsPutTheShelvesAt300And3000Hz()
        {
            PEQ peq = new PEQ(Channel.Channels.Left);
            peq.AssignAuditorium(OfflineAuditorium.Create());

            peq.SetGraphicBandSettings();

            // Band 0 of the graphic layout starts at 40 Hz, while the shelves sit at 300 and 3000
            // Hz.
            Assert.Equal(300, peq[(int)PEQBand.peqbands.bass].Freq);
            Assert.Equal(40, peq[(int)PEQBand.peqbands.band0].Freq);
            Assert.Equal(3000, peq[(int)PEQBand.peqbands.treble].Freq);
        }

        [Fact]
        public void RestoringTheBassShelfZeroesItsGainAndKeepsItsFrequency()
        {
            PEQ peq = new PEQ(Channel.Channels.Left);
            peq.AssignAuditorium(OfflineAuditorium.Create());
            peq.SetGraphicBandSettings();
            PEQBand bass = peq[(int)PEQBand.peqbands.bass];
            bass.Gain = 3.0;

            // Restoring returns the gain to 0 but must leave the shelf at the 300 Hz that the
            // graphic settings gave it.
            bass.RestoreBandSettings();

            Assert.Equal(0.0, bass.Gain);
            Assert.Equal(300, bass.Freq);
        }
    }

    public class EQBandTests
    {
        [Fact]
        public void RestoreResetsTheCachedUnitGainSoThePreviousGainIsSentAgain()
        {
            EQBand band = new EQBand(new Channel(Channel.Channels.Left), EQBand.Bands._1000);
            band.AssignAuditorium(OfflineAuditorium.Create());
            band.Value = 2.5;

            band.RestoreBandSettings();

            // The Value setter sends only when the new gain differs from this cached unit value.
            long cached = (long)typeof(EQBand).GetField("_unitValue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(band);
            Assert.Equal(0.0, band.Value);
            // The cache is a long. With it back at 0, setting 2.5 again differs from the cache and
            // so goes out again.
            Assert.Equal(0L, cached);
        }
    }
}
