/*
 * Models one output channel of the unit: its name, output trim gain, mute and phase invert, plus
 * the ChannelFilter that holds its filter settings. Values move three ways.
 * ReportChannelConfiguration renders them as tab-separated config lines. ExchangeDeviceParams
 * either pushes them to the unit or reads them back through the Get...Resp parsers. UpdateDelta
 * re-reads only the fields whose bits are set in a change mask. Property setters notify bound
 * views and, unless the configuration defers unit updates or the connection is down, dispatch one
 * set command at once; AssignAuditorium must run first, since these paths read the auditorium's
 * connection and configuration.
 */
using System;

using System.Windows;


using JSD60Lib;
using JSD60Lib.Model;
using System.Collections.Generic;
using JSD60Lib.Properties;

namespace JSD60Lib.Model
{
    [Serializable()]
    public class Channel : BindableObject
    {
        #region members

        /// <summary>
        /// Excluded from serialization like the other [NonSerialized] fields, so a restored Channel
        /// has no auditorium until AssignAuditorium is called again.
        /// </summary>
        [NonSerialized()]
        private Auditorium _auditorium;

        /// <summary>
        /// Which output this is; its integer value indexes DefaultName here and the configuration's
        /// CrossoverCol in the Gain setter.
        /// </summary>
        private Channels _channel;
        /// <summary>
        /// Gain as the UI shows it; _unitValue holds the same level as the whole number exchanged
        /// with the unit, kept in step through ToUnitLong(1) and FromUnitLong.
        /// </summary>
        private double _gain;
        // 27-April V18.4. Added unit value to keep precision of the the value.
        private long _unitValue;

        private bool _mute;
        private bool _invert;
        private bool _active;
        private string _name;
        /// <summary>
        /// Channel number written into every command and config line for this channel; the
        /// constructor derives it from _channel with ToUnitChannelId.
        /// </summary>
        private string _channelIdCode = "0";

        private bool _advanceEqSettingsAvail;
        private bool _channelXoverAvail;

        /// <summary>
        /// Starts true; ExchangeDeviceParams clears it once the name exchange with the unit has
        /// run.
        /// </summary>
        [NonSerialized()]
        private bool _NameReadOnly = true;
        [NonSerialized()]
        private bool _generatorActive;

        /// <summary>
        /// Default names in Channels order, index 0 Left through index 10 VI, so every Channels
        /// value has an entry.
        /// </summary>
        [NonSerialized()]
        private string[] DefaultName = new string[] { "Left", "Right", "Center", "LFE 1", "LFE 2", "Ls", "Rs", "EX1", "EX2", "HI", "VI" };

        [NonSerialized()]
        private ChannelFilter _channelFilter;


        #endregion

        #region public enums
        /// <summary>
        /// Values run 0 to 10 in this order; Left through LFE2 are the channels given a crossover
        /// by the constructor and SetDefault.
        /// </summary>
        public enum Channels
        {
            Left = 0,
            Right,
            Center,
            LFE1,
            LFE2,
            LS,
            RS,
            EX1,
            EX2,
            HI,
            VN
        }

        /// <summary>
        /// Channel numbers used in config files: LS to BSR are those of the surround delays
        /// (channel_delay 4 to 7), LFE and LS also the two low-only outputs' crossovers; INVALID
        /// marks a number that could not be read.
        /// </summary>
        public enum ChannelIds
        {
            INVALID = -1,
            LFE = 3,
            LS = 4,
            RS = 5,
            BSL = 6,
            BSR = 7
        }
        #endregion

        #region public methods

        #region ctors and initializers
        /// <summary>
        /// Sets up a new channel as active, with its default name, advanced EQ off and a crossover
        /// only for Left, Right, Center, LFE1 and LFE2. Example: Channels.LS gets the name "Ls" and
        /// _channelXoverAvail false.
        /// </summary>
        public Channel(Channels channel)
        {
            this._channel = channel;
            this._channelIdCode = _channel.ToUnitChannelId();
            this._active = true;
            this._name = DefaultName[(int)channel];
            this._advanceEqSettingsAvail = false;
            this._channelFilter = new ChannelFilter(channel);

            switch (this._channel)
            {
                case Channels.Left:
                case Channels.Right:
                case Channels.Center:
                case Channels.LFE1:
                case Channels.LFE2:
                    this._channelXoverAvail = true;
                    break;
                default:
                    this._channelXoverAvail = false;
                    break;
            }
        }

        private static class Const
        {  
            /// <summary>
            /// Longest channel name kept; the Name setter cuts longer input down to this many
            /// characters.
            /// </summary>
            public static int MaxChannelName = 19;
        }

        /// <summary>
        /// Passes the auditorium on to the filter so both use the same connection and
        /// configuration.
        /// </summary>
        internal void AssignAuditorium(Auditorium auditorium)
        {
            this._auditorium = auditorium;
            this._channelFilter.AssignAuditorium(auditorium);
        }
        #endregion

        #region Report device Functions
        /// <summary>
        /// Builds the channel's block for the config file: a header, four lines of command, channel
        /// code and value, then the filter's own lines. Mute is written 1/0 and invert -1/1, the
        /// same values the unit replies with. For LFE2 on a unit without LFE2 support it returns an
        /// empty string, leaving that channel out entirely.
        /// </summary>
        public string ReportChannelConfiguration()
        {
            string ret = "";
            if (!this._auditorium.UnitControl.SupportsLFE2 && _channel == Channels.LFE2)
                return ret;

            ret = string.Format("# Channel {0} configuration.\r\n", ChannelId);

            string ch = ChannelIdCode;

            ret += string.Format("{0}\t{1}\t{2}\r\n",
                JSDDevice.JSDCommands.jsd60_sys_channel_name,
                ch,
                this._name);
            ret += string.Format("{0}\t{1}\t{2}\r\n",
                JSDDevice.JSDCommands.jsd60_sys_channel_output_trim,
                ch,
                this._unitValue);
            ret += string.Format("{0}\t{1}\t{2}\r\n",
                JSDDevice.JSDCommands.jsd60_sys_channel_mute,
                ch,
                (this._mute) ? "1" : "0");
            ret += string.Format("{0}\t{1}\t{2}\r\n",
                JSDDevice.JSDCommands.jsd60_sys_channel_phase,
                ch,
                (this._invert) ? "-1" : "1");

            ret += _channelFilter.ReportChannelFilterConfiguration();
            return ret;
        }
        #endregion

        #region Exchange Device parameters
        /// <summary>
        /// With send true each command carries the current value and sets it on the unit; with send
        /// false the command has no value, acting as a query, and the reply is parsed back into the
        /// fields. The exchanges run in order name, trim, mute, phase, each followed by
        /// WaitForResponse, and the filter goes last. Nothing is exchanged for LFE2 on a unit
        /// without LFE2 support.
        /// </summary>
        public void ExchangeDeviceParams(Boolean send)
        {

            if (!this._auditorium.UnitControl.SupportsLFE2 && _channel == Channels.LFE2)
                return;

            JSDCommand cmd;
            // Channel number...
            string cmd_str =
                (string.Format("{0}\t{1}", JSDDevice.JSDCommands.jsd60_sys_channel_name, ChannelIdCode));
            if (send)
            {
                cmd_str += "\t" + this._name;
            }
            cmd = new JSDCommand(_auditorium.Connection, cmd_str);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            // Only block if we're booting...the associated response will update the changed value.
            if (cmd.WaitForResponse() && !send)
                GetChannelNameResp(cmd);

            // Name editing is opened once the name exchange has been attempted, whether or not a
            // reply arrived.
            NameReadOnly = false;
            cmd_str =
                (string.Format("{0}\t{1}", JSDDevice.JSDCommands.jsd60_sys_channel_output_trim, ChannelIdCode));
            if (send)
            {
                cmd_str += "\t" + this._unitValue.ToString();
            }
            cmd = new JSDCommand(_auditorium.Connection, cmd_str);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            // WaitForResponse is evaluated first in both modes, so a send also waits for its
            // reply; only the parse is skipped when sending.
            if (cmd.WaitForResponse() && !send) // only waits if not sending
                GetOutputTrimResp(cmd);

            cmd_str =
                (string.Format("{0}\t{1}", JSDDevice.JSDCommands.jsd60_sys_channel_mute, ChannelIdCode));
            if (send)
                cmd_str += "\t" + ((this._mute) ? "1" : "0");
            cmd = new JSDCommand(_auditorium.Connection, cmd_str);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse() && !send) // only waits if not sending
                GetMuteResp(cmd);

            cmd_str =
                (string.Format("{0}\t{1}", JSDDevice.JSDCommands.jsd60_sys_channel_phase, ChannelIdCode));
            if (send)
                cmd_str += "\t" + ((this._invert) ? "-1" : "1");
            cmd = new JSDCommand(_auditorium.Connection, cmd_str);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse() && !send) // only waits if not sending
                GetInvertResp(cmd);

            // Do the channel filter..

            this._channelFilter.ExchangeDeviceParams(send);
        }
        #endregion

        #region State Report UpdateDelta
        /// <summary>
        /// Handles a change mask from the unit's state report: each set bit, tested as 1 shifted
        /// left by the Delta index, triggers a query of trim, mute, phase or name, in that order,
        /// and the reply updates the field. A reply that does not arrive returns at once, skipping
        /// the later fields and the filter's UpdateDelta.
        /// </summary>
        internal void UpdateDelta(long delta)
        {
            JSDCommand cmd;
            // Shorted most common thigns first...

            if ((delta & ((1 << (int)JSDDevice.Delta.channelsgain))) != 0)
            {

                cmd = new JSDCommand(_auditorium.Connection,
                    JSDDevice.JSDCommands.jsd60_sys_channel_output_trim + "\t" + ChannelIdCode);

                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (!cmd.WaitForResponse())
                    return; // bail.
                GetOutputTrimResp(cmd);
            }

            if ((delta & ((1 << (int)JSDDevice.Delta.channelsmute))) != 0)
            {

                cmd = new JSDCommand(_auditorium.Connection,
                    JSDDevice.JSDCommands.jsd60_sys_channel_mute + "\t" + ChannelIdCode);

                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (!cmd.WaitForResponse())
                    return; // bail.
                GetMuteResp(cmd);
            }

            if ((delta & ((1 << (int)JSDDevice.Delta.channelsinvert))) != 0)
            {

                cmd = new JSDCommand(_auditorium.Connection,
                    JSDDevice.JSDCommands.jsd60_sys_channel_phase + "\t" + ChannelIdCode);

                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (!cmd.WaitForResponse())
                    return; // bail.
                GetInvertResp(cmd);
            }

            if ((delta & ((1 << (int)JSDDevice.Delta.channelsname))) != 0)
            {

                cmd = new JSDCommand(_auditorium.Connection,
                    JSDDevice.JSDCommands.jsd60_sys_channel_name + "\t" + ChannelIdCode);

                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (!cmd.WaitForResponse())
                    return; // bail.
                GetChannelNameResp(cmd);

            }



            // The filter tests the same mask for its own bits.
            this._channelFilter.UpdateDelta(delta);
        }
        #endregion

        #region Get Device params
        /// <summary>
        /// Takes the first reply field, trimmed, as the name and copies it to the matching BLUlink
        /// source's OutputName so both stay in step. An empty reply is logged and the name is left
        /// as it was.
        /// </summary>
        private void GetChannelNameResp(JSDCommand cmd)
        {
            if (cmd.Result.Count > 0)
            {
                this._name = cmd.Result[0].Trim();
                _auditorium.Config.BluLink.BLUlinkSourceChannelCol[_channelIdCode.FromChannelIdToBluLinkSource()].OutputName = _name;
                RaisePropertyChanged("Name");
            }
            else
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.MalformedDeviceResponse, cmd.ToCommandString().TrimEnd(new char[] { '\r' })));
        }

        private void GetOutputTrimResp(JSDCommand cmd)
        {
            // Accepts -2400 to 600; a value outside that range is logged but still kept, and an
            // unparsable reply leaves _unitValue at 0, the value TryParse assigns on failure. The
            // gain is then recomputed from whatever _unitValue holds.
            if (!long.TryParse(cmd.Result[0].Trim(), out this._unitValue) || this._unitValue < -2400 || this._unitValue > 600)
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd(new char[] { '\r' })));

            this._gain = this._unitValue.FromUnitLong();
            RaisePropertyChanged("Gain");
        }

        private void GetMuteResp(JSDCommand cmd)
        {
            long reply;
            if (!long.TryParse(cmd.Result[0].Trim(), out reply) ||
                (reply != 0x01 && reply != 0x00))
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd(new char[] { '\r' })));
            }

            // Zero means unmuted and any other number muted; an unparsable reply leaves reply at
            // 0, so the channel reads as unmuted.
            this._mute = (reply == 0x00) ? false : true;
            RaisePropertyChanged("Mute");
        }

        private void GetInvertResp(JSDCommand cmd)
        {
            long reply;
            if (!long.TryParse(cmd.Result[0].Trim(), out reply) ||
                ( reply != 1 && reply != -1))
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd(new char[] { '\r' })));
            }

            // Only -1 sets invert; 1, any other number or an unparsable reply (reply 0) leaves the
            // channel in normal phase.
            this._invert = (reply == -1);
            RaisePropertyChanged("Invert");
        }

        #endregion
        #region Notify formats
        /// <summary>
        /// Raises Gain without changing it so views re-read and re-display the value.
        /// </summary>
        internal void NotifyFormatChanged()
        {
            this.RaisePropertyChanged("Gain");
        }
        #endregion

        #endregion

        #region Properties
        // Need for command execution
        public Auditorium Auditorium
        {
            get { return this._auditorium; }
        }

        public Channels ChannelId
        {
            get
            {
                if ((int)_channel < 0 && (int)_channel > (int)Channels.EX2)
                    _channel = Channels.Left;

                return this._channel;
            }
        }

        public string ChannelIdCode
        {
            get { return _channelIdCode; }
        }

        public string Name
        {
            get { return this._name; }
            // Input longer than MaxChannelName is cut, so a 25-character name keeps its first 19.
            // The BLUlink output name follows the new name, and a set command goes to the unit
            // only when there is an auditorium, updates are not deferred and the connection is up.
            set
            {
                if (value != this._name)
                {
                    this._name = (value.Length > Const.MaxChannelName)
                                    ? value.Remove(Const.MaxChannelName) : value.NotNullEmpty();
                    if (this._auditorium != null)
                        _auditorium.Config.BluLink.BLUlinkSourceChannelCol[_channelIdCode.FromChannelIdToBluLinkSource()].OutputName = _name;
                    this.RaisePropertyChanged("Name");


                    if (this._auditorium != null && !this._auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        string cmd_str =
                            (string.Format("{0}\t{1}\t{2}", JSDDevice.JSDCommands.jsd60_sys_channel_name, ChannelIdCode, this._name));
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, cmd_str));
                    }
                }
            }
        }


        public double Gain
        {
            get { return this._gain; }
            // Stores and announces the gain, copies it to the crossover at the same index so its
            // bands get the channel gain, then converts it to a unit value. The set command is
            // built only when that unit value changes, so two gains that convert to the same
            // number send nothing the second time. Unlike Name, this needs an assigned auditorium.
            set
            {
                if (value != this._gain) // notify it always to get around changing formats
                {
                    this._gain = value;
                    this.RaisePropertyChanged("Gain");


                    this._auditorium.Config.CrossoverCol[(int)this._channel].ChannelGain = this._gain;

                    if (this._unitValue != this._gain.ToUnitLong(1))
                    {
                        this._unitValue = this._gain.ToUnitLong(1);
                        if (!this._auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                        {
                            string cmd_str =
                                (string.Format("{0}\t{1}\t{2}", JSDDevice.JSDCommands.jsd60_sys_channel_output_trim, ChannelIdCode, this._unitValue.ToString()));
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, cmd_str));
                        }
                    }
                }
            }
        }

        public bool GeneratorActive
        {
            get { return this._generatorActive; }
            // A change is passed on to the configuration through NotifyGeneratorChanged; nothing
            // is sent to the unit from here.
            set
            {
                if (value != this._generatorActive) // notify it always to get around changing formats
                {
                    this._generatorActive = value;
                    this.RaisePropertyChanged("GeneratorActive");
                    this._auditorium.Config.NotifyGeneratorChanged();
                }
            }
        }

        public bool Mute
        {
            get { return this._mute; }
            // Sends 1 for muted and 0 for unmuted, the encoding the report and GetMuteResp also
            // use.
            set
            {
                if (value != this._mute)
                {
                    this._mute = value;
                    this.RaisePropertyChanged("Mute");
                    if (!this._auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        string cmd_str =
                            (string.Format("{0}\t{1}\t{2}", JSDDevice.JSDCommands.jsd60_sys_channel_mute, ChannelIdCode, (value) ? "1" : "0"));
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, cmd_str));
                    }
                }
            }
        }

        public bool Invert
        {
            get { return this._invert; }
            // Sends -1 for inverted and 1 for normal phase, matching GetInvertResp.
            set
            {
                if (value != this._invert)
                {
                    this._invert = value;
                    this.RaisePropertyChanged("Invert");
                    if (!this._auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        string cmd_str =
                            (string.Format("{0}\t{1}\t{2}", JSDDevice.JSDCommands.jsd60_sys_channel_phase, ChannelIdCode, (value) ? "-1" : "1"));
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, cmd_str));
                    }
                }
            }
        }

        public bool Active
        {
            get { return this._active; }
            // VisibleState is raised as well because it is computed from _active.
            set
            {
                if (value != this._active)
                {
                    this._active = value;
                    this.RaisePropertyChanged("Active");
                    this.RaisePropertyChanged("VisibleState");
                }
            }
        }

        public Visibility VisibleState
        {
            get
            {
                if (!this._active) return Visibility.Collapsed;
                else return Visibility.Visible;
            }
        }

        // Name editting properties
        public bool NameReadOnly
        {
            get { return this._NameReadOnly; }
            set
            {
                if (value != this._NameReadOnly)
                {
                    this._NameReadOnly = value;
                    this.RaisePropertyChanged("NameReadOnly");
                }
            }
        }

        public bool AdvanceEqSettingsAvail
        {
            get { return this._advanceEqSettingsAvail; }
            set
            {
                if (value != this._advanceEqSettingsAvail)
                {
                    this._advanceEqSettingsAvail = value;
                }
            }
        }


        public bool ChannelXoverAvail
        {
            get { return this._channelXoverAvail; }
            set
            {
                if (value != this._channelXoverAvail)
                {
                    this._channelXoverAvail = value;
                    this.RaisePropertyChanged("ChannelXoverAvail");
                }
            }
        }


        /// <summary>
        /// Resets the channel, active flag, default name and the EQ and crossover flags without
        /// notifying views; _channelIdCode, gain, mute, invert and the filter keep their earlier
        /// values.
        /// </summary>
        public void SetDefault(Channels channel)
        {
            this._channel = channel;

            this._active = true;
            this._name = DefaultName[(int)channel];
            this._advanceEqSettingsAvail = false;
            // As in the constructor, only Left through LFE2 have a crossover.
            if (channel <= Channels.LFE2)
                this._channelXoverAvail = true;
            else
                this._channelXoverAvail = false;
        }

        public ChannelFilter ChannelFilter { get { return this._channelFilter; } }
        #endregion
    }

}
