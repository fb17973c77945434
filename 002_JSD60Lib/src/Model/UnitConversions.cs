using System;
using System.Globalization;

namespace JSD60Lib.Model
{
    /// <summary>
    /// Extension methods that turn model values into the text and numbers the unit and the
    /// configuration file use, and back. A unit value is the display value times 100, so 7.5 dB
    /// is sent as 750. Number text is read and written with the invariant culture.
    /// </summary>
    public static class UnitConversions
    {
        #region Unit values

        /// <summary>
        /// Rounds the value to the given number of decimals, then scales it by 100. With one
        /// decimal, 7.46 becomes 750; with the default of two, 7.46 becomes 746.
        /// </summary>
        public static long ToUnitLong(this double value, int digits = 2)
        {
            return (long)Math.Round(Math.Round(value, digits, MidpointRounding.AwayFromZero) * 100);
        }

        public static long ToUnitLong(this int value, int digits = 2)
        {
            return ((double)value).ToUnitLong(digits);
        }

        /// <summary>
        /// Unit value back to the display value: 750 becomes 7.5.
        /// </summary>
        public static double FromUnitLong(this long value)
        {
            return value / 100.0;
        }

        /// <summary>
        /// Whole-number values such as frequencies: 40 Hz is sent as 4000.
        /// </summary>
        public static int ToUnitInt(this int value)
        {
            return value * 100;
        }

        /// <summary>
        /// 4000 becomes 40; any fraction of a whole number is dropped.
        /// </summary>
        public static int FromUnitInt(this int value)
        {
            return value / 100;
        }

        #endregion Unit values

        #region Configuration file parsers

        /// <summary>
        /// Returns -1, after logging the value with the command name, when the text is not a
        /// number. Negative numbers are read (mix levels run -100..100); callers that need an
        /// index refuse any negative result.
        /// </summary>
        public static int FromIntString(this string value, string command)
        {
            int result;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                LogParseFailed(value, command);
                return -1;
            }
            return result;
        }

        /// <summary>
        /// Reads a channel id code as written by ToUnitChannelId and returns the channel index.
        /// Only the configured channels Left to EX2 are accepted; anything else is logged and
        /// returns Channel.ChannelIds.INVALID.
        /// </summary>
        public static int FromChannelIntString(this string value, string command)
        {
            int result;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ||
                result < (int)Channel.Channels.Left || result > (int)Channel.Channels.EX2)
            {
                LogParseFailed(value, command);
                return (int)Channel.ChannelIds.INVALID;
            }
            return result;
        }

        /// <summary>
        /// Unit value text to display value, "-350" gives -3.5. Text that is not a number is
        /// logged and gives 0.
        /// </summary>
        public static double FromUnitDoubleString(this string value, string command)
        {
            long result;
            if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                LogParseFailed(value, command);
            return result.FromUnitLong();
        }

        /// <summary>
        /// Unit value text to a whole display value, "4000" gives 40. Text that is not a number
        /// is logged and gives 0.
        /// </summary>
        public static int FromUnitIntString(this string value, string command)
        {
            int result;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                LogParseFailed(value, command);
            return result.FromUnitInt();
        }

        /// <summary>
        /// Same rule as Config.GetPowerOnFormatResp: 0..142 is accepted, anything else is logged
        /// and an unreadable value gives 0. Values above 5 mean LastSelected.
        /// </summary>
        public static Format.Formats FromFormatIntString(this string value, string command)
        {
            int result;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) || result < 0 || result > 142)
                LogParseFailed(value, command);
            return (result <= 5) ? (Format.Formats)result : Format.Formats.LastSelected;
        }

        /// <summary>
        /// A value that is not a bypass source is logged but still returned, as the unit reply
        /// handlers do; unreadable text gives Analog (0).
        /// </summary>
        public static Format.BypassSources FromBypassSource(this string value, string command)
        {
            int result;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ||
                !Enum.IsDefined(typeof(Format.BypassSources), result))
                LogParseFailed(value, command);
            return (Format.BypassSources)result;
        }

        #endregion Configuration file parsers

        #region BLUlink

        /// <summary>
        /// The unit numbers BLUlink channels 0-127 where the user sees 1-128, so "1" is sent as
        /// "0". An empty (unassigned) or unreadable entry is sent as "-1"; an empty field would be
        /// dropped by JSDCommand and shift the values after it.
        /// </summary>
        public static string ToBluLinkUnitValue(this string value)
        {
            int result;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return "-1";
            return (result - 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unit channel 0-127 back to 1-128: "0" gives "1". A negative or unreadable value gives
        /// "", which means unassigned.
        /// </summary>
        public static string FromBluLinkUnitValue(this string value)
        {
            int result;
            if (!int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) || result < 0)
                return "";
            return (result + 1).ToString(CultureInfo.InvariantCulture);
        }

        #endregion BLUlink

        #region Channels

        /// <summary>
        /// Index into BLUlink.BLUlinkSourceChannelCol for each channel id code 0..8: Left, Right,
        /// Center and LFE 1 keep their place, LFE 2 is the last source, and Ls, Rs, EX1 and EX2
        /// are the sources Ls, Rs, Lrs and Rrs.
        /// </summary>
        private static readonly int[] BluLinkSourceIndex = new int[] { 0, 1, 2, 3, 11, 4, 5, 6, 7 };

        /// <summary>
        /// The unit addresses a channel by its Channel.Channels number, so LFE1 is "3".
        /// </summary>
        public static string ToUnitChannelId(this Channel.Channels channel)
        {
            return ((int)channel).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Channel id code back to the Channel.Channels number; -1 when the text is not a number.
        /// </summary>
        public static int FromUnitChannelId(this string value)
        {
            int result;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return -1;
            return result;
        }

        public static int FromChannelIdToBluLinkSource(this string channelIdCode)
        {
            return BluLinkSourceIndex[int.Parse(channelIdCode, CultureInfo.InvariantCulture)];
        }

        #endregion Channels

        #region Format settings

        /// <summary>
        /// The unit's audio decode numbers are the enum values 0..3.
        /// </summary>
        public static string ToAudioDecodes(this Format.AudioDecodes decode)
        {
            return ((int)decode).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 0..3 map to L_R..ACTIVE_MATRIX. Any other number is logged with the command and
        /// returns INVALID, which GetAudioDecodeResp replaces with SIMPLE_MATRIX.
        /// </summary>
        public static Format.AudioDecodes FromAudioDecodes(this int value, JSDCommand cmd)
        {
            if (value < (int)Format.AudioDecodes.L_R || value > (int)Format.AudioDecodes.ACTIVE_MATRIX)
            {
                LogParseFailed(value.ToString(CultureInfo.InvariantCulture), cmd.ToCommandString().TrimEnd('\r'));
                return Format.AudioDecodes.INVALID;
            }
            return (Format.AudioDecodes)value;
        }

        /// <summary>
        /// Configuration file form: a decode that does not map becomes SIMPLE_MATRIX, the same
        /// replacement GetAudioDecodeResp makes for the unit's reply.
        /// </summary>
        public static Format.AudioDecodes FromAudioDecodes(this string value)
        {
            int result;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ||
                result < (int)Format.AudioDecodes.L_R || result > (int)Format.AudioDecodes.ACTIVE_MATRIX)
                return Format.AudioDecodes.SIMPLE_MATRIX;
            return (Format.AudioDecodes)result;
        }

        /// <summary>
        /// The unit's input source numbers are the enum values, MIC_AES included as 8.
        /// </summary>
        public static string ToInputSources(this Format.InputSources source)
        {
            return ((int)source).ToString(CultureInfo.InvariantCulture);
        }

        public static Format.InputSources FromInputSources(this string value)
        {
            int result;
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return (Format.InputSources)result;
        }

        /// <summary>
        /// A value that is not an input source is logged with the command but still returned,
        /// as the other reply handlers do; an unreadable reply gives AES_EBU (0).
        /// </summary>
        public static Format.InputSources FromInputSources(this string value, JSDCommand cmd)
        {
            int result;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ||
                !Enum.IsDefined(typeof(Format.InputSources), result))
                LogParseFailed(value, cmd.ToCommandString().TrimEnd('\r'));
            return (Format.InputSources)result;
        }

        public static string ToBypassSource(this Format.BypassSources source)
        {
            return ((int)source).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Bypass source of the non-sync format for an input trim in dB: NS1 from 0 dB up, NS2
        /// from -12 dB up to 0 dB, and NS3 below -12 dB. Only FormatAnalog2 calls this; the
        /// format is not otherwise consulted.
        /// </summary>
        public static Format.BypassSources ToBypassSource(this Format.Formats format, double inputTrim)
        {
            if (inputTrim >= 0)
                return Format.BypassSources.NS1;
            if (inputTrim >= -12)
                return Format.BypassSources.NS2;
            return Format.BypassSources.NS3;
        }

        public static string ToFormatName(this Format.Formats format)
        {
            switch (format)
            {
                case Format.Formats.FormatDig1: return Properties.Resources.DigFormat1;
                case Format.Formats.FormatDig2: return Properties.Resources.DigFormat2;
                case Format.Formats.FormatDig3: return Properties.Resources.DigFormat3;
                case Format.Formats.FormatDig4: return Properties.Resources.DigFormat4;
                case Format.Formats.FormatAnalog1: return Properties.Resources.AnalogFormat1;
                case Format.Formats.FormatAnalog2: return Properties.Resources.AnalogFormat2;
                case Format.Formats.FormatAnalog3: return Properties.Resources.AnalogFormat3;
                default: return format.ToString();
            }
        }

        #endregion Format settings

        #region Unit configuration

        /// <summary>
        /// The unit's channel layout numbers are the enum values, so 5.1 is "1".
        /// </summary>
        public static string ToChannelConfig(this Config.ChannelConfiguration config)
        {
            return ((int)config).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A number below NumConfigurations gives that layout; anything else gives INVALID.
        /// </summary>
        public static Config.ChannelConfiguration FromChannelConfig(this string value)
        {
            int result;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ||
                result < 0 || result >= (int)Config.ChannelConfiguration.NumConfigurations)
                return Config.ChannelConfiguration.INVALID;
            return (Config.ChannelConfiguration)result;
        }

        /// <summary>
        /// As FromChannelConfig(string), and an INVALID result is logged with the command.
        /// </summary>
        public static Config.ChannelConfiguration FromChannelConfig(this string value, JSDCommand cmd)
        {
            Config.ChannelConfiguration result = value.FromChannelConfig();
            if (result == Config.ChannelConfiguration.INVALID)
                LogParseFailed(value, cmd.ToCommandString().TrimEnd('\r'));
            return result;
        }

        public static string ToUnitBoolString(this bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>
        /// Any non-zero number is true, as with the unit's other on/off replies.
        /// </summary>
        public static bool FromUnitBoolString(this string value)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) && result != 0;
        }

        #endregion Unit configuration

        #region Bits, time and text

        /// <summary>
        /// Returns value with bit number bit set: 0.SetBit(3) is 8.
        /// </summary>
        public static int SetBit(this int value, int bit)
        {
            return value | (1 << bit);
        }

        /// <summary>
        /// The mask of bit number bit: 3 gives 8.
        /// </summary>
        public static int IntToBit(this int bit)
        {
            return 1 << bit;
        }

        /// <summary>
        /// The unit counts UTC seconds since 1970-01-01; the result is local time.
        /// </summary>
        public static DateTime ToDateTime(this double unixSeconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixSeconds).ToLocalTime();
        }

        /// <summary>
        /// Local (or unspecified) time to UTC seconds since 1970-01-01.
        /// </summary>
        public static double ToUnixTime(this DateTime dateTime)
        {
            return (dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// Null or empty text becomes a single space, so a cleared name is still sent as a value:
        /// JSDCommand drops empty fields, which would turn the set into a read.
        /// </summary>
        public static string NotNullEmpty(this string value)
        {
            return String.IsNullOrEmpty(value) ? " " : value;
        }

        #endregion Bits, time and text

        private static void LogParseFailed(string value, string command)
        {
            JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.ParseResultFailed, value, command));
        }
    }
}
