/*
 * Holds the list of Format objects together with settings shared by all of them: the Ls/Rs and
 * Bsl/Bsr surround delays, the power-up level and the AES error flag, which is read from the unit
 * and spread across the first four formats. Each surround delay is one model value sent to a pair
 * of unit channels (ChannelIds LS and RS, BSL and BSR). Report, exchange and delta-update methods
 * handle the shared values first and then hand over to each Format in turn. AssignAuditorium must
 * run first, and it reaches only formats already in the list.
 */
using System;

using System.ComponentModel;
using System.Collections.ObjectModel;

using JSD60Lib;
using JSD60Lib.Model;
using JSD60Lib.Properties;

	namespace JSD60Lib.Model
	{
		[Serializable()]
		public class FormatCollection : ObservableCollection<Format>
		{
	        [NonSerialized()]
	        private Auditorium _auditorium;

	        /// <summary>
	        /// One delay covers both channels of each pair, while the unit keeps them as separate
	        /// channel_delay entries.
	        /// </summary>
	        private double _surroundDelayLsRs;
	        private double _surroundDelayBslBsr;
	        /// <summary>
	        /// Power-up level in model form and unit form; it starts at 7 and is converted with
	        /// ToUnitLong.
	        /// </summary>
	        private double _powerupLevel;
            private long _unitPowerUpLevel;
			
			public FormatCollection()
			{
                _surroundDelayLsRs = 0;
                _surroundDelayBslBsr = 0;
                _powerupLevel = 7;
                _unitPowerUpLevel = this._powerupLevel.ToUnitLong();
			}

            internal void AssignAuditorium(Auditorium auditorium)
            {
                this._auditorium = auditorium;

                foreach (Format format in this)
                {
                    format.AssignAuditorium(this._auditorium);
                }
            }

            #region Report functions
            /// <summary>
            /// Writes one delay line per channel id 4 to 7, with LS and RS sharing one converted
            /// value and BSL and BSR another, followed by each format's lines.
            /// </summary>
            public string ReportFomatsConfiguration()
            {
                string ret = "# Format Configuration\r\n";

                long UnitValue = this._surroundDelayLsRs.ToUnitLong();
                ret += string.Format("jsd60.sys.channel_delay\t{0}\t{1}\r\n", (int)Channel.ChannelIds.LS, UnitValue);
                ret += string.Format("jsd60.sys.channel_delay\t{0}\t{1}\r\n", (int)Channel.ChannelIds.RS, UnitValue);

                UnitValue = this._surroundDelayBslBsr.ToUnitLong();
                ret += string.Format("jsd60.sys.channel_delay\t{0}\t{1}\r\n", (int)Channel.ChannelIds.BSL, UnitValue);
                ret += string.Format("jsd60.sys.channel_delay\t{0}\t{1}\r\n", (int)Channel.ChannelIds.BSR, UnitValue);

                // Poweup level is not in the config file
                foreach (Format format in this)
                {
                    ret += format.ReportFormatConfiguration();
                }

                return ret;
            }
            #endregion

           #region Exchange Device parameters
            /// <summary>
            /// When sending, each pair's value is written to both of its channels; when reading,
            /// only LS and BSL are queried and their replies set the pair values. Reading also
            /// fetches the AES error state. Formats exchange last, after the shared values.
            /// </summary>
            internal void ExchangeDeviceParams(Boolean send)
            {
                string cmd_str;
                JSDCommand cmd;

                cmd_str =
                    (string.Format("{0}\t{1}", JSDDevice.JSDCommands.jsd60_sys_channel_delay, (int)Channel.ChannelIds.LS));
                if (send)
                {
                    long UnitValue = this._surroundDelayLsRs.ToUnitLong();
                    cmd_str += "\t" + (UnitValue).ToString();
                }
                cmd = new JSDCommand(_auditorium.Connection, cmd_str);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                // Only block if we're booting...the associated response will update the changed value.
                if (cmd.WaitForResponse() && !send)
                    GetRsLsSurDelayResp(cmd);

                // Not sure why we need to send it twice - here's the rs setting...
                if (send)
                {
                    cmd_str =
                        (string.Format("{0}\t{1}", JSDDevice.JSDCommands.jsd60_sys_channel_delay, (int)Channel.ChannelIds.RS));
                    long UnitDelayValue = this._surroundDelayLsRs.ToUnitLong();
                    cmd_str += "\t" + (UnitDelayValue).ToString();
                    cmd = new JSDCommand(_auditorium.Connection, cmd_str);
                    JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                    // Waits for the RS reply but does not parse it; the model value was already
                    // sent for LS.
                    cmd.WaitForResponse();
                }

                cmd_str =
                    (string.Format("{0}\t{1}", JSDDevice.JSDCommands.jsd60_sys_channel_delay, (int)Channel.ChannelIds.BSL));
                if (send)
                {
                    long UnitValue = this._surroundDelayBslBsr.ToUnitLong();
                    cmd_str += "\t" + (UnitValue).ToString();
                }
                cmd = new JSDCommand(_auditorium.Connection, cmd_str);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (cmd.WaitForResponse() && !send)
                    GetBslBsrSurDelayResp(cmd);

                if (send)
                {

                    cmd_str =
                        (string.Format("{0}\t{1}", JSDDevice.JSDCommands.jsd60_sys_channel_delay, (int)Channel.ChannelIds.BSR));
                    long UnitValue = this._surroundDelayBslBsr.ToUnitLong();
                    cmd_str += "\t" + (UnitValue).ToString();
                    cmd = new JSDCommand(_auditorium.Connection, cmd_str);
                    JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                    cmd.WaitForResponse();
                }

                if (!send)
                {
                    cmd_str =
                        (string.Format("{0}", JSDDevice.JSDCommands.jsd60_sys_aes_error));
                    cmd = new JSDCommand(_auditorium.Connection, cmd_str);
                    JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                    if (cmd.WaitForResponse() && !send)
                        GetAESErrorResp(cmd);
                }

                foreach (Format format in this)
                {
                    format.ExchangeDeviceParams(send);
                }
            }
            #endregion

            #region State Report UpdateDelta
            /// <summary>
            /// Re-reads only what the mask flags: the aes_error bit queries AES status, the
            /// surdelay bit re-reads LS and then BSL. A reply that does not arrive returns at once,
            /// so later queries and the formats' own updates are skipped.
            /// </summary>
            internal void UpdateDelta(long delta)
            {
                JSDCommand cmd;

                if ( ( delta & ((1 << (int)JSDDevice.Delta.aes_error )) ) != 0 )
                {
                    cmd = new JSDCommand(_auditorium.Connection, JSDDevice.JSDCommands.jsd60_sys_aes_error);
                    JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                    if (!cmd.WaitForResponse())
                        return; // bail.
                    GetAESErrorResp(cmd);
                }
                if ((delta & ((1 << (int)JSDDevice.Delta.surdelay)) ) != 0)
                {
                    cmd = new JSDCommand(_auditorium.Connection, JSDDevice.JSDCommands.jsd60_sys_channel_delay + "\t" + ((int)Channel.ChannelIds.LS).ToString());
                    JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                    if (!cmd.WaitForResponse())
                        return; // bail.
                    GetRsLsSurDelayResp(cmd);
                    cmd = new JSDCommand(_auditorium.Connection, JSDDevice.JSDCommands.jsd60_sys_channel_delay + "\t" + ((int)Channel.ChannelIds.BSL).ToString());
                    JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                    if (!cmd.WaitForResponse())
                        return; // bail.
                    GetBslBsrSurDelayResp(cmd);
                }

                foreach (Format format in this)
                {
                    format.UpdateDelta(delta);
                }
            }

            public void UpdateDeltaChannelMix()
            {
                    foreach (Format format in this)
                    {
                        format.UpdateDeltaChannelMix();
                    }

            }
            #endregion

            #region Get Device params
            private void GetRsLsSurDelayResp(JSDCommand cmd)
            {
                long UnitValue;
                // Accepts 0 to 15000; an out-of-range value is logged but kept, and an unparsable
                // reply gives 0 through TryParse. OnPropertyChanged is the ObservableCollection
                // hook that raises PropertyChanged for the named property.
                if (!long.TryParse(cmd.Result[0].Trim(), out UnitValue) || UnitValue < 0 || UnitValue > 15000)
                    JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd(new char[] { '\r' })));

                this._surroundDelayLsRs = UnitValue.FromUnitLong();
                OnPropertyChanged(
                  new PropertyChangedEventArgs("SurroundDelayLsRs"));
            }

            private void GetBslBsrSurDelayResp(JSDCommand cmd)
            {
                long UnitValue;
                if (!long.TryParse(cmd.Result[0].Trim(), out UnitValue) || UnitValue < 0 || UnitValue > 15000)
                    JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd(new char[] { '\r' })));

                this._surroundDelayBslBsr = UnitValue.FromUnitLong();
                OnPropertyChanged(
                  new PropertyChangedEventArgs("SurroundDelayBslBsr"));
            }

            private void GetPowerOnLevelResp(JSDCommand cmd)
            {
                // Accepts 0 to 1000, with the same log-and-keep handling as the delay replies.
                if (!long.TryParse(cmd.Result[0].Trim(), out this._unitPowerUpLevel) || this._unitPowerUpLevel < 0 || this._unitPowerUpLevel > 1000)
                    JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd(new char[] { '\r' })));

                this._powerupLevel = this._unitPowerUpLevel.FromUnitLong();
                OnPropertyChanged(
                  new PropertyChangedEventArgs("PowerUpLevel"));
            }

            /// <summary>
            /// Needs at least four reply fields; with fewer it logs a malformed reply and leaves
            /// every flag as it was. Otherwise all flags are cleared, field 3 is parsed as a byte
            /// and bit 0x80 marks formats 0 to 3 in error. Example: "130" is 0x82, so the bit is
            /// set; "2" leaves all clear; "300" does not fit a byte, is logged and leaves all
            /// clear.
            /// </summary>
            private void GetAESErrorResp(JSDCommand cmd)
            {
                byte status = 0x80;
                if (cmd.Result.Count >= 4)
                {
                    foreach (Format format in this)
                    {
                        format.AESError = false; // start by assuming that there is no error.
                    }

                    if (!byte.TryParse(cmd.Result[3], out status))
                        JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, cmd.Result[3], cmd.ToCommandString().TrimEnd(new char[] { '\r' })));
                    else
                    {
                        if ((status & 0x80) > 0)
                        {
                            // Indexes 0 to 3 require the collection to hold at least four formats.
                            this[0].AESError = true;
                            this[1].AESError = true;
                            this[2].AESError = true;
                            this[3].AESError = true;
                        }
                    }

                    // no advise, since it isn't stored.
                }
                else
                {
                    JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.MalformedDeviceResponse, cmd.ToCommandString().TrimEnd(new char[] { '\r' })));
                }

            }
            #endregion 

            #region Notify formats
            public void NotiyChannelConfigurationChange()
            {
                foreach (Format format in this)
                {
                    format.NotifyChannelConfigurationChange();
                }
            }
            #endregion

            #region Properties
            public double SurroundDelayLsRs
            {
                get { return _surroundDelayLsRs; }
                // Sends the converted value to LS and to RS as two separate commands; Value is a
                // double holding the whole number from ToUnitLong, so it is formatted without a
                // fraction.
                set
                {
                    if (value != _surroundDelayLsRs)
                    {
                        _surroundDelayLsRs = value;
                        OnPropertyChanged(
                            new PropertyChangedEventArgs("SurroundDelayLsRs"));

                        if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                        {
                            double Value;
                            Value = _surroundDelayLsRs.ToUnitLong();
                            string cmd_str =
                                (string.Format("{0}\t{1}\t{2}", JSDDevice.JSDCommands.jsd60_sys_channel_delay, (int)Channel.ChannelIds.LS, Value));
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, cmd_str));
                            cmd_str =
                                (string.Format("{0}\t{1}\t{2}", JSDDevice.JSDCommands.jsd60_sys_channel_delay, (int)Channel.ChannelIds.RS, Value));
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, cmd_str));
                        }
                    }
                }
            }

            public double SurroundDelayBslBsr
            {
                get { return _surroundDelayBslBsr; }
                // Works like SurroundDelayLsRs, for the BSL and BSR pair.
                set
                {
                    if (value != _surroundDelayBslBsr)
                    {
                        _surroundDelayBslBsr = value;
                        OnPropertyChanged(
                            new PropertyChangedEventArgs("SurroundDelayBslBsr"));

                        if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                        {
                            double Value;
                            Value = _surroundDelayBslBsr.ToUnitLong();
                            string cmd_str =
                                (string.Format("{0}\t{1}\t{2}", JSDDevice.JSDCommands.jsd60_sys_channel_delay, (int)Channel.ChannelIds.BSL, Value));
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, cmd_str));
                            cmd_str =
                                (string.Format("{0}\t{1}\t{2}", JSDDevice.JSDCommands.jsd60_sys_channel_delay, (int)Channel.ChannelIds.BSR, Value));
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, cmd_str));
                        }

                    }
                }
            }

            /// <summary>
            /// Zeroes the delay of channel numbers 0 through 8 (Left to EX2) on the unit when
            /// updates are live, then clears both surround delays in the model and notifies views,
            /// connected or not.
            /// </summary>
            public void ClearChannelDelays()
            {
                if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                {
                    for (int ch = (int)Channel.Channels.Left; ch <= (int)Channel.Channels.EX2; ch++)
                    {
                        // Put the these to zero even though they are clobbered by the u-code.
                        string cmd_str = string.Format("{0}\t{1}\t{2}",
                            JSDDevice.JSDCommands.jsd60_sys_channel_delay, ch, 0);
                        JSDCommand cmd = new JSDCommand(_auditorium.Connection, cmd_str);
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                    }
                }
                this._surroundDelayLsRs = 0;
                this._surroundDelayBslBsr = 0;
                OnPropertyChanged(
                  new PropertyChangedEventArgs("SurroundDelayLsRs"));
                OnPropertyChanged(
                  new PropertyChangedEventArgs("SurroundDelayBslBsr"));

            }
            #endregion
		}
	}
