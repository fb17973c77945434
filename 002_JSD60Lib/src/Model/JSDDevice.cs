using System;

namespace JSD60Lib.Model
{
    /// <summary>
    /// Command names and delta bits of the unit that the channel and format models use.
    /// </summary>
    public static class JSDDevice
    {
        /// <summary>
        /// Command names as sent on the wire and written to config files.
        /// </summary>
        public static class JSDCommands
        {
            public const string jsd60_sys_channel_name = "jsd60.sys.channel_name";
            public const string jsd60_sys_channel_output_trim = "jsd60.sys.channel_output_trim";
            public const string jsd60_sys_channel_mute = "jsd60.sys.channel_mute";
            public const string jsd60_sys_channel_phase = "jsd60.sys.channel_phase";
            public const string jsd60_sys_channel_delay = "jsd60.sys.channel_delay";
            public const string jsd60_sys_aes_error = "jsd60.sys.aes_error";
        }

        /// <summary>
        /// Bit indices in the jsd60.sys.delta reply (used as 1 &lt;&lt; n); the same bits as
        /// Connection.DeltaFlags.
        /// </summary>
        public enum Delta
        {
            channelsgain = 10,      // Connection.DeltaFlags.OutputTrim
            surdelay = 11,          // Connection.DeltaFlags.SurroundDelay
            aes_error = 14,         // Connection.DeltaFlags.AESErr
            channelsinvert = 15,    // Connection.DeltaFlags.OutputInvert
            channelsmute = 16,      // Connection.DeltaFlags.OutputMute
            channelsname = 17       // Connection.DeltaFlags.OutputName
        }
    }

    /// <summary>
    /// Main PIC firmware versions (date codes yymmdd) from which a feature is supported; compared
    /// with the version number the unit reports.
    /// </summary>
    public static class JSDolphinVersion
    {
        public const int JSD60_130529 = 130529;
        public const int JSD60_140424 = 140424;
        public const int JSD60_160302 = 160302;
        public const int JSD60_160519 = 160519;
    }
}
