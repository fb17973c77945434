using System;
using JSD60Lib.Model;
using Xunit;

namespace JSD60.Tests
{
    /// <summary>
    /// The conversions as Config, Format, Channel and ConfigFile's parsers use them (only paths
    /// that do not log: logging needs JSDDataSource, which cannot start here).
    /// </summary>
    public class ConversionTests
    {
        [Theory]
        [InlineData(7.46, 2, 746)]
        [InlineData(7.46, 1, 750)]
        [InlineData(-1.0, 2, -100)]
        [InlineData(0.29, 2, 29)]
        public void UnitValueIsTheDisplayValueTimes100(double display, int digits, long unit)
        {
            Assert.Equal(unit, display.ToUnitLong(digits));
            Assert.Equal(Math.Round(display, digits), unit.FromUnitLong(), 6);
        }

        [Fact]
        public void WholeNumberValuesAndFileParsersScaleBy100()
        {
            Assert.Equal(4000, 40.ToUnitInt());
            Assert.Equal(40, 4000.FromUnitInt());
            Assert.Equal(-3.5, "-350".FromUnitDoubleString("xofilter"));
            Assert.Equal(40, "4000".FromUnitIntString("geq_filter"));
            Assert.Equal(12, "12".FromIntString("input_name"));
            Assert.Equal(-70, "-70".FromIntString("channel_mix"));
        }

        [Fact]
        public void ChannelIdCodesUseTheChannelsIndexSpace()
        {
            Assert.Equal("3", Channel.Channels.LFE1.ToUnitChannelId());
            Assert.Equal((int)Channel.ChannelIds.LS, "4".FromChannelIntString("channel_delay"));
            Assert.Equal(-1, "x".FromUnitChannelId());
        }

        [Fact]
        public void FileFormatAndDecodeValues()
        {
            Assert.Equal(Format.Formats.FormatDig3, "2".FromFormatIntString("power_on_format"));
            Assert.Equal(Format.Formats.LastSelected, "128".FromFormatIntString("power_on_format"));
            Assert.Equal(Format.AudioDecodes.ACTIVE_MATRIX, "3".FromAudioDecodes());
            Assert.Equal(Format.AudioDecodes.SIMPLE_MATRIX, "9".FromAudioDecodes());   // the caller assigns without a check
            Assert.Equal("3", Format.AudioDecodes.ACTIVE_MATRIX.ToAudioDecodes());
            Assert.Equal(Format.InputSources.MIC_AES, "8".FromInputSources());
            Assert.Equal(Config.ChannelConfiguration.ChConfig5_1Biamp, Config.ChannelConfiguration.ChConfig5_1Biamp.ToChannelConfig().FromChannelConfig());
            Assert.Equal(Config.ChannelConfiguration.INVALID, "6".FromChannelConfig());
        }

        [Theory]
        [InlineData(0.0, Format.BypassSources.NS1)]
        [InlineData(-6.0, Format.BypassSources.NS2)]
        [InlineData(-20.0, Format.BypassSources.NS3)]
        public void NonSyncBypassSourceFollowsTheInputTrim(double trim, Format.BypassSources source)
        {
            Assert.Equal(source, Format.Formats.FormatAnalog2.ToBypassSource(trim));
        }

        [Fact]
        public void BluLinkValuesAreOneBasedForTheUser()
        {
            Assert.Equal("0", "1".ToBluLinkUnitValue());
            Assert.Equal("128", "127".FromBluLinkUnitValue());
            Assert.Equal("", "-1".FromBluLinkUnitValue());
        }

        [Fact]
        public void BitsBooleansTimesAndEmptyText()
        {
            Assert.Equal(0x21, 1.SetBit(5));
            Assert.Equal(8, 3.IntToBit());
            Assert.Equal("1", true.ToUnitBoolString());
            Assert.False("0".FromUnitBoolString());
            DateTime t = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            Assert.Equal(1577934245.0, t.ToUnixTime());
            Assert.Equal(t, (1577934245.0).ToDateTime().ToUniversalTime());
            // JSDCommand drops empty fields, so an empty value would turn a set into a read.
            Assert.False(string.IsNullOrEmpty("".NotNullEmpty()));
            Assert.Equal("abc", "abc".NotNullEmpty());
        }
    }
}
