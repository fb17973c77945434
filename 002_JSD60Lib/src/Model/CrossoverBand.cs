using System;
using JSD60Lib.Properties;
namespace JSD60Lib.Model {
	[Serializable]
	public class CrossoverBand : BindableObject {
		#region Constructors
		/// <summary>
		/// Defaults depend on both band and channel. LFE channels get a 20 to 160 Hz low-pass range
		/// and PEQ limits of 120 Hz. Only main-channel High bands enable the screen and horn EQ
		/// flags. Mid starts inactive, and LFE High is also made inactive.
		/// </summary>
		public CrossoverBand(Channel.Channels channel, Crossover.Bands band, Boolean crossoverAvail) {
			_channel = channel;
			// The unit channel id is computed once here and used in every command. Changing
			// _channel later would not update it.
			_chId = _channel.ToUnitChannelId();
			_band = band;
			// LFE channels take their name from the LFE list regardless of band. Other channels
			// index the band names by the band's numeric value, so that value must stay below the
			// length of _bandNames.
			if (channel == Channel.Channels.LFE1)
				_bandName = _LFEbandNames[0];
			else if (channel == Channel.Channels.LFE2)
				_bandName = _LFEbandNames[1];
			else
				_bandName = _bandNames[(UInt32)_band];
			_crossoverAvail = crossoverAvail;
			_crossoverMode = CrossoverCollection.CrossoverModes.Biamp;
			if (_band == Crossover.Bands.Mid)
				_bandActive = false;
			else
				_bandActive = true;

			_ChannelGain = 0.0;
			_mute = false;
			_invert = false;

			_hpFreq = 2500;
			_hpFreqMax = 4000;
			_hpFreqMin = 130;
			_lpFreq = 200;
			_lpFreqMax = 4000;
			_lpFreqMin = 200;
			_gain = 0.0;
			_gainMax = 6.0;
			_gainMin = -12.0;
			_delay = 0.0;
			_delayMax = 10.0;
			_delayMin = 0.0;
			_peqFreq_1 = 1000;
			_peqFreqMax_1 = 20000;
			_peqFreqMin_1 = 40;
			_peqQ_1 = 1.0;
			_peqQMax_1 = 10.0;
			_peqQMin_1 = 0.5;
			_peqGain_1 = 0.0;
			_peqGainMax_1 = 6.0;
			_peqGainMin_1 = -12.0;
			_peqFreq_2 = 3000;
			_peqFreqMax_2 = 20000;
			_peqFreqMin_2 = 300;
			_peqQ_2 = 1.0;
			_peqQMax_2 = 10.0;
			_peqQMin_2 = 0.5;
			_peqGain_2 = 0.0;
			_peqGainMax_2 = 6.0;
			_peqGainMin_2 = -12.0;
			_seqFreq = 10000;
			_seqFreqMax = 15000;
			_seqFreqMin = 1000;
			_seqSlope = 0.5;
			_seqSlopeMax = 1.0;
			_seqSlopeMin = 0.1;
			_seqGain = 0.0;
			_seqGainMax = 6.0;
			_seqGainMin = 0.0;
			_heqFreq = 10000;
			_heqFreqMax = 15000;
			_heqFreqMin = 1000;
			_heqSlope = 0.5;
			_heqSlopeMax = 1.0;
			_heqSlopeMin = 0.1;
			_heqGain = 0.0;
			_heqGainMax = 6.0;
			_heqGainMin = 0.0;
			_paramentricEnable_1 = true;
			// The enable flags are set through their properties. These only store the value, so
			// nothing is sent to the unit during construction.
			SEQFreqEnable = false;
			HEQFreqEnable = false;
			if (band == Crossover.Bands.Low) {
				HPFreqEnable = false;
				LPFreqEnable = true;
				if (channel == Channel.Channels.LFE1 || channel == Channel.Channels.LFE2) {
					_lpFreq = 120;
					_lpFreqMax = 160;
					_lpFreqMin = 20;
					_peqFreq_1 = 30;
					_peqFreqMax_1 = 120;
					_peqFreqMin_1 = 20;
					_peqFreq_2 = 60;
					_peqFreqMax_2 = 120;
					_peqFreqMin_2 = 20;
					_paramentricEnable_0 = true;
					_paramentricEnable_1 = false;
				} else {
					_peqFreq_1 = 60;
					_peqFreqMax_1 = 4000;
					_peqFreqMin_1 = 20;
					_peqFreq_2 = 80;
					_peqFreqMax_2 = 4000;
					_peqFreqMin_2 = 20;
					_paramentricEnable_0 = false;
					_paramentricEnable_1 = true;
				}
				// Both branches set the same value, so the Low band always starts with the third
				// parametric slot disabled.
				if (channel == Channel.Channels.LFE1 || channel == Channel.Channels.LFE2)
					_paramentricEnable_2 = false;
				else
					_paramentricEnable_2 = false;
			} else if (band == Crossover.Bands.Mid) {
				if (channel == Channel.Channels.LFE1 || channel == Channel.Channels.LFE2) {
					_lpFreq = 120;
					_lpFreqMax = 160;
					_lpFreqMin = 20;
					_bandActive = false;
					_peqFreq_1 = 30;
					_peqFreqMax_1 = 120;
					_peqFreqMin_1 = 20;
					_peqFreq_2 = 60;
					_peqFreqMax_2 = 120;
					_peqFreqMin_2 = 20;
					_paramentricEnable_0 = true;
					_paramentricEnable_1 = false;
				} else {
					_peqFreq_1 = 800;
					_peqFreqMax_1 = 4000;
					_peqFreqMin_1 = 100;
					_paramentricEnable_0 = false;
					_paramentricEnable_1 = true;
					HPFreqEnable = true;
					_hpFreq = 300;
					_hpFreqMax = 1000;
					_hpFreqMin = 130;
					_peqFreq_2 = 1000;
					_peqFreqMax_2 = 4000;
					_peqFreqMin_2 = 20;
					LPFreqEnable = true;
					_paramentricEnable_2 = true;
				}
			} else {
				if (channel == Channel.Channels.LFE1 || channel == Channel.Channels.LFE2) {
					_bandActive = false;
					_lpFreq = 120;
					_lpFreqMax = 160;
					_lpFreqMin = 20;
					_peqFreq_1 = 30;
					_peqFreqMax_1 = 120;
					_peqFreqMin_1 = 20;
					_paramentricEnable_0 = true;
					_paramentricEnable_1 = false;
					_paramentricEnable_2 = false;
				} else {
					_peqFreq_1 = 3000;
					_peqFreqMax_1 = 20000;
					_peqFreqMin_1 = 300;
					_paramentricEnable_0 = false;
					_paramentricEnable_1 = true;
					HPFreqEnable = true;
					_hpFreq = 2500;
					_hpFreqMax = 4000;
					_hpFreqMin = 200;
					LPFreqEnable = false;
					SEQFreqEnable = true;
					HEQFreqEnable = true;
					_paramentricEnable_2 = true;
				}
			}
		}
		#endregion Constructors

		#region Internal Methods
		/// <summary>
		/// Until this is called, the Send methods do nothing. The query methods and the report
		/// dereference _auditorium without a check.
		/// </summary>
		internal void AssignAuditorium(Auditorium auditorium) {
			_auditorium = auditorium;
		}
		#endregion Internal Methods

		#region Public & Protect Properties & Methods

		public Double ChannelGain {
			get { return (_ChannelGain); }
			set {
				if (value != _ChannelGain) {
					_ChannelGain = value;
					RaisePropertyChanged("ChannelGain");
				}
			}
		}
		/// <summary>
		/// Maps a filter to the unit's register number as a string for this channel and band. LFE
		/// channels use a separate table in which High has no registers at all. GAIN, DELAY, INV
		/// and MUTE share one register per band. "-1" marks a filter the band lacks, and callers
		/// compare against that exact text.
		/// </summary>
		private String GetRegNumber(FilterName fName) {
			Int32 ret;
			if (_channel == Channel.Channels.LFE1 || _channel == Channel.Channels.LFE2) {
				switch (fName) {
					case FilterName.LP:
						if (_band == Crossover.Bands.Low)
							ret = 3;
						else
							ret = -1;
						break;
					case FilterName.PEQ1:
						if (_band == Crossover.Bands.High)
							ret = -1;
						else if (_band == Crossover.Bands.Mid)
							ret = 5;
						else
							ret = 1;
						break;
					case FilterName.PEQ2:
						if (_band == Crossover.Bands.High)
							ret = -1;
						else if (_band == Crossover.Bands.Mid)
							ret = 6;
						else
							ret = 2;
						break;
					case FilterName.HORN:
						if (_band == Crossover.Bands.High)
							ret = -1;
						else
							ret = -1;
						break;
					case FilterName.SCREEN:
						if (_band == Crossover.Bands.High)
							ret = -1;
						else
							ret = -1;
						break;
					// On LFE the Mid band reuses the registers of the main channels' upper band
					// and Low reuses those of their low band. The pairs are 5/6/9 and 1/2/3.
					case FilterName.GAIN:
					case FilterName.DELAY:
					case FilterName.INV:
					case FilterName.MUTE:
						if (_band == Crossover.Bands.High)
							ret = -1;
						else if (_band == Crossover.Bands.Mid)
							ret = 9;
						else
							ret = 3;
						break;
					default:
						ret = -1;
						break;
				}
			} else {
				switch (fName) {
					case FilterName.LP:
						if (_band == Crossover.Bands.Mid)
							ret = 0;	// register for lowest LP is 0
						else if (_band == Crossover.Bands.Low)
							ret = 0;	// register for lowest LP is 0
						else
							ret = -1;
						break;
					case FilterName.HP:
						if (_band == Crossover.Bands.High)
							ret = 4;	// register for highest HP
						else if (_band == Crossover.Bands.Mid)
							ret = 4;	// register for lowest HP
						else
							ret = -1;
						break;
					case FilterName.PEQ1:
						if (_band == Crossover.Bands.High)
							ret = 5;	// register for highest PEQ1
						else if (_band == Crossover.Bands.Mid)
							ret = 2;	// register for lowest PEQ1 (SW_PEQ2)
						else
							ret = 1;	// register for lowest PEQ1 (SW_PEQ2)
						break;
					case FilterName.PEQ2:
						if (_band == Crossover.Bands.High)
							ret = 6;	// register for highest PEQ2
						else if (_band == Crossover.Bands.Mid)
							ret = 6;	// register for highest PEQ2 (SW_PEQ1)
						else
							ret = 2;	// register for lowest PEQ2 (SW_PEQ1)
						break;
					case FilterName.HORN:
						if (_band == Crossover.Bands.High)
							ret = 7;	// register for highest Horn
						else
							ret = -1;
						break;
					case FilterName.SCREEN:
						if (_band == Crossover.Bands.High)
							ret = 8;	// register for highest Screen
						else
							ret = -1;
						break;
					case FilterName.GAIN:
					case FilterName.DELAY:
					case FilterName.INV:
					case FilterName.MUTE:
						if (_band == Crossover.Bands.High)
							ret = 9;
						else if (_band == Crossover.Bands.Mid)
							ret = 9;	// register for highest Delay
						else
							ret = 3;	// register for lowest Delay
						break;
					default:
						ret = -1;
						break;
				}
			}
			return (ret.ToString());
		}
		/// <summary>
		/// These letters are the unit's parameter codes. An unknown parameter gives a single space.
		/// </summary>
		private String GetParamId(ParameterName paramName) {
			String paramId;
			switch (paramName) {
				case ParameterName.Freq:
					paramId = "f";
					break;
				case ParameterName.Gain:
					paramId = "a";
					break;
				case ParameterName.Q:
					paramId = "q";
					break;
				case ParameterName.Slope:
					paramId = "s";
					break;
				case ParameterName.Delay:
					paramId = "d";
					break;
				default:
					paramId = " ";
					break;
			}
			return (paramId);
		}
		/// <summary>
		/// For LFE channels the letters run in reverse order to the main channels. Low maps to "h"
		/// and High to "l".
		/// </summary>
		private String GetBandIdentifier() {
			if (_channel != Channel.Channels.LFE1 && _channel != Channel.Channels.LFE2) {
				switch (_band) {
					case Crossover.Bands.Low:
						return "l";
					case Crossover.Bands.Mid:
						return "m";
					case Crossover.Bands.High:
						return "h";
					default:
						return "l";
				}
			} else {
				switch (_band) {
					case Crossover.Bands.Low:
						return "h";
					case Crossover.Bands.Mid:
						return "m";
					case Crossover.Bands.High:
						return "l";
					default:
						return "h";
				}
			}
		}
		/// <summary>
		/// This only sends. The model field is already updated by the caller, and the command is
		/// not awaited.
		/// </summary>
		private void SendBandFilterValue(FilterName fName, ParameterName pName, Double setting) {
			String cmdString;
			String regNum;
			String paramId;
			Int64 outValue;

			//Send CC
			if (_auditorium != null) {
				// Changes are only pushed live when updates are not deferred and a connection is
				// up. Otherwise only the model changes, and the values reach the unit later
				// through ExchangeDeviceParams or the report script.
				if (_auditorium.Config.DeferUnitUpdate == false && _auditorium.Connection.Connected) {
					cmdString = "";
					regNum = GetRegNumber(fName);
					paramId = GetParamId(pName);
					// The setting is converted to the unit's integer scale before sending. The
					// same conversion is used by every command in this class, and FromUnitLong is
					// its inverse when reading.
					outValue = setting.ToUnitLong();
					// The command fields are tab separated: channel id, register, parameter
					// letter, value.
					cmdString = String.Format("jsd60.sys.xofilter\t{0}\t{1}\t{2}\t{3}", _chId, regNum, paramId, outValue);
					var cmd = new JSDCommand(_auditorium.Connection, cmdString);
					JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				}
			}
		}

		private void SendBandGainValue(Double setting) {
			String cmdString;
			Int64 outValue;

			//Send CC
			if (_auditorium != null) {
				// Gain, delay, mute and phase are pushed only when a crossover is available.
				// Filter values in SendBandFilterValue are not gated this way.
				if (_crossoverAvail && _auditorium.Config.DeferUnitUpdate == false && _auditorium.Connection.Connected) {
					outValue = setting.ToUnitLong();
					// The unit has only low and high trim commands, so Mid and High bands both use
					// the high one.
					if (_band == Crossover.Bands.Low)
						cmdString = String.Format("jsd60.sys.channel_output_trim_low\t{0}\t{1}", _chId, outValue);
					else
						cmdString = String.Format("jsd60.sys.channel_output_trim_high\t{0}\t{1}", _chId, outValue);
					var cmd = new JSDCommand(_auditorium.Connection, cmdString);
					JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				}
			}
		}

		/// <summary>
		/// With send true this writes the current Gain. With send false it omits the value, which
		/// turns the command into a query, and stores the reply in the field directly. That raises
		/// Gain's change notice without re-sending it through the setter. Unlike the Send methods,
		/// it needs _auditorium to be set.
		/// </summary>
		public void BandGainValue(Boolean send) {
			String cmdString;
			Int64 outValue;

			if (_band == Crossover.Bands.Low)
				cmdString = "jsd60.sys.channel_output_trim_low\t";
			else
				cmdString = "jsd60.sys.channel_output_trim_high\t";
			cmdString = cmdString + _chId;
			if (send == true) {
				outValue = Gain.ToUnitLong();
				cmdString = cmdString + '\t' + outValue.ToString();
			}

			var cmd = new JSDCommand(_auditorium.Connection, cmdString);
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
			// The reply is only used for a query that got a response. A reply with other than
			// exactly one item leaves Gain unchanged.
			if (cmd.WaitForResponse() == true && send == false) {
				if (cmd.Result.Count == 1) {
					if (Int64.TryParse(cmd.Result[0].Trim(), out outValue) == false) {
						JSDDataSource.Instance.LogSystemMessage(String.Format(JSD60Lib.Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd(new char[] { '\x0d' })));
						return;
					}
					// The field is written directly so the value just read from the unit is not
					// range-checked or sent back.
					_gain = outValue.FromUnitLong();
					RaisePropertyChanged("Gain");
				}
			}
		}


		/// <summary>
		/// The delay register is addressed by the channel id code from the auditorium
		/// configuration, indexed by the channel's numeric value.
		/// </summary>
		private void SendBandDelayValue(Double setting) {
			String cmdString;
			String channelIdCode;
			Int64 outValue;

			//Send CC
			if (_auditorium != null) {
				if (_crossoverAvail && _auditorium.Config.DeferUnitUpdate == false && _auditorium.Connection.Connected) {
					channelIdCode = _auditorium.Config.ChannelsCol[(Int32)_channel].ChannelIdCode;
					outValue = setting.ToUnitLong();
					if (_band == Crossover.Bands.Low)
						cmdString = String.Format("jsd60.sys.channel_delay_low\t{0}\t{1}", channelIdCode, outValue);
					else
						cmdString = String.Format("jsd60.sys.channel_delay_high\t{0}\t{1}", channelIdCode, outValue);
					var cmd = new JSDCommand(_auditorium.Connection, cmdString);
					JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				}
			}
		}

		/// <summary>
		/// Works the same way as BandGainValue, but for delay. Send false queries the unit, and the
		/// reply goes straight into _delay.
		/// </summary>
		public void BandDelayValue(Boolean send) {
			String cmdString;
			Int64 outValue;

			if (_band == Crossover.Bands.Low)
				cmdString = "jsd60.sys.channel_delay_low\t";
			else
				cmdString = "jsd60.sys.channel_delay_high\t";
			cmdString = cmdString + _chId;
			if (send == true) {
				outValue = Delay.ToUnitLong();
				cmdString = cmdString + '\t' + outValue.ToString();
			}

			var cmd = new JSDCommand(_auditorium.Connection, cmdString);
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
			if (cmd.WaitForResponse() == true && send == false) {
				if (cmd.Result.Count == 1) {
					if (Int64.TryParse(cmd.Result[0].Trim(), out outValue) == false) {
						JSDDataSource.Instance.LogSystemMessage(String.Format(JSD60Lib.Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd(new char[] { '\x0d' })));
						return;
					}
					// This bypasses the Delay setter, so a value read from the unit is neither
					// range-checked nor echoed back.
					_delay = outValue.FromUnitLong();
					RaisePropertyChanged("Delay");
				}
			}
		}


		/// <summary>
		/// Unlike BandFilterValue, this builds text only and needs no connection.
		/// </summary>
		private String BandFilterCommand(FilterName fName, ParameterName param, Double fValue) {
			String ret;
			String regNum = GetRegNumber(fName);
			String paramId = GetParamId(param);
			ret = "";
			// GetRegNumber returns "-1" for any filter this channel and band have no register for.
			// Such filters yield an empty string, so the report script skips them without leaving
			// a blank line.
			if (regNum != "-1")										// any unit has applicable crossover value to be sent?
			{
				ret = String.Format("jsd60.sys.xofilter\t{0}\t{1}\t{2}\t{3}\x0d\x0a", _chId, regNum, paramId, fValue.ToUnitLong());
			}
			return (ret);
		}

		private Double BandFilterValue(FilterName fName, ParameterName param, Double fValue, Boolean send) {
			String regNum;
			String paramId;
			String cmdString;
			Int64 outValue;

			regNum = GetRegNumber(fName);
			paramId = GetParamId(param);
			cmdString = "jsd60.sys.xofilter\t" + _chId + '\t' + regNum + '\t' + paramId;
			// A "-1" register means the unit has no such filter here, so nothing is sent and the
			// caller's value comes back unchanged.
			if (regNum != "-1")	// any unit has applicable crossover that value to be sent?
			{
				if (send == true) {
					outValue = fValue.ToUnitLong();
					cmdString = cmdString + '\t' + outValue.ToString();
				}
				var cmd = new JSDCommand(_auditorium.Connection, cmdString);
				JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				// A reply is only read when querying. When sending, the value passed in is
				// returned, so the setter sees no change and does not echo a second write.
				if (cmd.WaitForResponse() == true && send == false) {
					if (cmd.Result.Count == 1) {
						if (Int64.TryParse(cmd.Result[0].Trim(), out outValue) == false) {
							JSDDataSource.Instance.LogSystemMessage(String.Format(JSD60Lib.Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd(new char[] { '\x0d' })));
							// If the reply does not parse, the current value is returned, so a bad
							// reply never overwrites the model.
							return (fValue);
						}
						// A reply with any count other than one falls through to return the
						// caller's value unchanged.
						return (outValue.FromUnitLong());
					}
				}
			}
			return (fValue);
		}

		//****************************************************
		//Channel property: Mute
		//Sent to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		public void SendMuteValue() {
			String cmdString;

			//Send CC
			if (_auditorium != null) {
				if (_crossoverAvail && _auditorium.Config.DeferUnitUpdate == false && _auditorium.Connection.Connected) {
					if (_band == Crossover.Bands.Low)
						cmdString = "jsd60.sys.channel_mute_low\t";
					else
						cmdString = "jsd60.sys.channel_mute_high\t";
					cmdString = cmdString + _chId;
					cmdString = cmdString + '\t' + (Mute ? "1" : "0");
					var cmd = new JSDCommand(_auditorium.Connection, cmdString);
					JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				}
			}
		}
		/// <summary>
		/// Returns the mute state for the caller to assign, rather than setting it here. Assigning
		/// it through Mute then sends only if the value actually changed. When send is true, or
		/// there is no usable reply, the current _mute is returned.
		/// </summary>
		public Boolean MuteValue(Boolean send) {
			String channelIdCode = _auditorium.Config.ChannelsCol[(Int32)_channel].ChannelIdCode;

			String cmdString;
			Int64 outValue;

			if (_band == Crossover.Bands.Low)
				cmdString = "jsd60.sys.channel_mute_low\t";
			else
				cmdString = "jsd60.sys.channel_mute_high\t";
			cmdString = cmdString + channelIdCode;
			if (send) {
				cmdString = cmdString + '\t' + (Mute ? "1" : "0");
			}
			var cmd = new JSDCommand(_auditorium.Connection, cmdString);
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
			if (cmd.WaitForResponse() == true && send == false) {
				if (cmd.Result.Count == 1) {
					if (Int64.TryParse(cmd.Result[0].Trim(), out outValue) == false) {
						JSDDataSource.Instance.LogSystemMessage(String.Format(JSD60Lib.Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd(new char[] { '\x0d' })));
						return (_mute);
					}
					// Any nonzero reply counts as muted, matching the "1"/"0" encoding used when
					// sending.
					return (outValue != 0);
				}
			}
			return (_mute);
		}

		//****************************************************
		//Channel property: Invert
		//Sent to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		public void SendInvertValue() {
			String cmdString;

			//Send CC
			if (_auditorium != null) {
				if (_crossoverAvail && _auditorium.Config.DeferUnitUpdate == false && _auditorium.Connection.Connected) {
					if (_band == Crossover.Bands.Low)
						cmdString = "jsd60.sys.channel_phase_low\t";
					else
						cmdString = "jsd60.sys.channel_phase_high\t";
					cmdString = cmdString + _chId;
					// Phase goes to the unit as -1 when inverted and 1 otherwise, not as 0/1 like
					// mute.
					cmdString = cmdString + '\t' + (Invert ? "-1" : "1");
					var cmd = new JSDCommand(_auditorium.Connection, cmdString);
					JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				}
			}
		}
		/// <summary>
		/// Same pattern as MuteValue for phase. The result is meant to be assigned to Invert by the
		/// caller.
		/// </summary>
		public Boolean InvertValue(Boolean send) {
			String cmdString;
			Int64 outValue;
			if (_band == Crossover.Bands.Low)
				cmdString = "jsd60.sys.channel_phase_low\t";
			else
				cmdString = "jsd60.sys.channel_phase_high\t";
			cmdString = cmdString + _chId;
			if (send) {
				cmdString = cmdString + '\t' + (Invert ? "-1" : "1");
			}
			var cmd = new JSDCommand(_auditorium.Connection, cmdString);
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
			if (cmd.WaitForResponse() == true && send == false) {
				if (cmd.Result.Count == 1) {
					if (Int64.TryParse(cmd.Result[0].Trim(), out outValue) == false) {
						JSDDataSource.Instance.LogSystemMessage(String.Format(JSD60Lib.Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd(new char[] { '\x0d' })));
						return (_invert);
					}
					// The unit reports phase as 1 for normal and -1 for inverted, the same
					// encoding the send path uses, so any reply other than 1 is read as inverted.
					return (outValue != 1);
				}
			}
			return (_invert);
		}

		/// <summary>
		/// Builds CR LF terminated command lines that restore this band on the unit. It returns an
		/// empty string for bands that have no part in the report. These are LFE2 on units without
		/// LFE2 support, the LFE High band, the Mid band of a main channel, and the LFE Mid band
		/// when LFE2 is supported. Requires _auditorium to be assigned.
		/// </summary>
		public String ReportCrossoverBandConfiguration() {
			var ret = "";

			if (_auditorium.UnitControl.SupportsLFE2 == false && _channel == Channel.Channels.LFE2)
				return (ret);
			if (_channel == Channel.Channels.LFE1 || _channel == Channel.Channels.LFE2) {
				// When the unit supports LFE2, each LFE channel reports only its Low band.
				if (_auditorium.UnitControl.SupportsLFE2) {
					if (_band == Crossover.Bands.Low) {
						ret = "# Crossover " + _bandName + " band.\x0d\x0a";
						ret = ret + BandFilterCommand(FilterName.PEQ1, ParameterName.Freq, PEQFreq_1);
						ret = ret + BandFilterCommand(FilterName.PEQ1, ParameterName.Q, PEQQ_1);
						ret = ret + BandFilterCommand(FilterName.PEQ1, ParameterName.Gain, PEQGain_1);
						ret = ret + BandFilterCommand(FilterName.PEQ2, ParameterName.Freq, PEQFreq_2);
						ret = ret + BandFilterCommand(FilterName.PEQ2, ParameterName.Q, PEQQ_2);
						ret = ret + BandFilterCommand(FilterName.PEQ2, ParameterName.Gain, PEQGain_2);
						ret = ret + "jsd60.sys.channel_output_trim_low\t" + _chId + '\t' + Gain.ToUnitLong().ToString() + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_delay_low\t" + _chId + '\t' + Delay.ToUnitLong().ToString() + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_mute_low\t" + _chId + '\t' + (Mute ? "1" : "0") + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_phase_low\t" + _chId + '\t' + (Invert ? "-1" : "1") + "\x0d\x0a";
					}
				} else {
					// Without LFE2 support, LFE Mid is reported too, and its trim, delay, mute and
					// phase go to the high commands.
					if (_band == Crossover.Bands.Low || _band == Crossover.Bands.Mid) {
						ret = "# Crossover " + _bandName + " band.\x0d\x0a";
						ret = ret + BandFilterCommand(FilterName.PEQ1, ParameterName.Freq, PEQFreq_1);
						ret = ret + BandFilterCommand(FilterName.PEQ1, ParameterName.Q, PEQQ_1);
						ret = ret + BandFilterCommand(FilterName.PEQ1, ParameterName.Gain, PEQGain_1);
						ret = ret + BandFilterCommand(FilterName.PEQ2, ParameterName.Freq, PEQFreq_2);
						ret = ret + BandFilterCommand(FilterName.PEQ2, ParameterName.Q, PEQQ_2);
						ret = ret + BandFilterCommand(FilterName.PEQ2, ParameterName.Gain, PEQGain_2);
					}
					if (_band == Crossover.Bands.Low) {
						ret = ret + "jsd60.sys.channel_output_trim_low\t" + _chId + '\t' + Gain.ToUnitLong().ToString() + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_delay_low\t" + _chId + '\t' + Delay.ToUnitLong().ToString() + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_mute_low\t" + _chId + '\t' + ((Mute) ? "1" : "0") + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_phase_low\t" + _chId + '\t' + ((Invert) ? "-1" : "1") + "\x0d\x0a";
					} else if (_band == Crossover.Bands.Mid) {
						ret = ret + "jsd60.sys.channel_output_trim_high\t" + _chId + '\t' + Gain.ToUnitLong().ToString() + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_delay_high\t" + _chId + '\t' + Delay.ToUnitLong().ToString() + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_mute_high\t" + _chId + '\t' + ((Mute) ? "1" : "0") + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_phase_high\t" + _chId + '\t' + ((Invert) ? "-1" : "1") + "\x0d\x0a";
					}
				}
			} else {
				// Main channels report only Low and High. The Mid band's filters have registers
				// but are not included in this script.
				if (_band == Crossover.Bands.Low || _band == Crossover.Bands.High) {
					ret = "# Crossover " + _bandName + " band.\x0d\x0a";
					if (_band == Crossover.Bands.Low)
						ret = ret + BandFilterCommand(FilterName.LP, ParameterName.Freq, LPFreq);
					else
						ret = ret + BandFilterCommand(FilterName.HP, ParameterName.Freq, HPFreq);
					ret = ret + BandFilterCommand(FilterName.PEQ1, ParameterName.Freq, PEQFreq_1);
					ret = ret + BandFilterCommand(FilterName.PEQ1, ParameterName.Q, PEQQ_1);
					ret = ret + BandFilterCommand(FilterName.PEQ1, ParameterName.Gain, PEQGain_1);
					ret = ret + BandFilterCommand(FilterName.PEQ2, ParameterName.Freq, PEQFreq_2);
					ret = ret + BandFilterCommand(FilterName.PEQ2, ParameterName.Q, PEQQ_2);
					ret = ret + BandFilterCommand(FilterName.PEQ2, ParameterName.Gain, PEQGain_2);
					// HORN and SCREEN resolve to "-1" on the Low band, so those lines drop out
					// there.
					ret = ret + BandFilterCommand(FilterName.HORN, ParameterName.Freq, HEQFreq);
					ret = ret + BandFilterCommand(FilterName.HORN, ParameterName.Slope, HEQSlope);
					ret = ret + BandFilterCommand(FilterName.HORN, ParameterName.Gain, HEQGain);
					ret = ret + BandFilterCommand(FilterName.SCREEN, ParameterName.Freq, SEQFreq);
					ret = ret + BandFilterCommand(FilterName.SCREEN, ParameterName.Slope, SEQSlope);
					ret = ret + BandFilterCommand(FilterName.SCREEN, ParameterName.Gain, SEQGain);
					if (_band == Crossover.Bands.Low) {
						ret = ret + "jsd60.sys.channel_output_trim_low\t" + _chId + '\t' + Gain.ToUnitLong().ToString() + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_delay_low\t" + _chId + '\t' + Delay.ToUnitLong().ToString() + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_mute_low\t" + _chId + '\t' + ((Mute) ? "1" : "0") + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_phase_low\t" + _chId + '\t' + ((Invert) ? "-1" : "1") + "\x0d\x0a";
					} else {
						ret = ret + "jsd60.sys.channel_output_trim_high\t" + _chId + '\t' + Gain.ToUnitLong().ToString() + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_delay_high\t" + _chId + '\t' + Delay.ToUnitLong().ToString() + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_mute_high\t" + _chId + '\t' + ((Mute) ? "1" : "0") + "\x0d\x0a";
						ret = ret + "jsd60.sys.channel_phase_high\t" + _chId + '\t' + ((Invert) ? "-1" : "1") + "\x0d\x0a";
					}
				}
			}

			return (ret);
		}

		/// <summary>
		/// Pushes every value of this band to the unit (send true), or reads every value back from
		/// it (send false), in the same band selection as the report script. Any exception ends the
		/// exchange part-way and is logged, so values handled before the failure keep their new
		/// state and the rest keep their old one.
		/// </summary>
		public void ExchangeDeviceParams(Boolean send) {
			if (_auditorium.UnitControl.SupportsLFE2 == false && _channel == Channel.Channels.LFE2)
				return;
			try {
				if (_channel == Channel.Channels.LFE1 || _channel == Channel.Channels.LFE2) {
					if (_band == Crossover.Bands.Low || _band == Crossover.Bands.Mid) {
						// The setters only accept values within the band's limits. A value read
						// from the unit that falls outside them is silently ignored and the model
						// keeps its old value.
						PEQFreq_1 = (Int32)BandFilterValue(FilterName.PEQ1, ParameterName.Freq, PEQFreq_1, send);
						PEQQ_1 = BandFilterValue(FilterName.PEQ1, ParameterName.Q, PEQQ_1, send);
						PEQGain_1 = BandFilterValue(FilterName.PEQ1, ParameterName.Gain, PEQGain_1, send);
						PEQFreq_2 = (Int32)BandFilterValue(FilterName.PEQ2, ParameterName.Freq, PEQFreq_2, send);
						PEQQ_2 = BandFilterValue(FilterName.PEQ2, ParameterName.Q, PEQQ_2, send);
						PEQGain_2 = BandFilterValue(FilterName.PEQ2, ParameterName.Gain, PEQGain_2, send);
						BandGainValue(send);
						BandDelayValue(send);
						// Gain and delay update their own fields inside BandGainValue and
						// BandDelayValue. Mute and phase are returned and assigned here instead.
						Mute = MuteValue(send);
						Invert = InvertValue(send);
					}
				} else {
					if (_band == Crossover.Bands.Low || _band == Crossover.Bands.High) {
						if (_band == Crossover.Bands.Low)
							LPFreq = (Int32)BandFilterValue(FilterName.LP, ParameterName.Freq, LPFreq, send);
						else if (_band == Crossover.Bands.High)
							HPFreq = (Int32)BandFilterValue(FilterName.HP, ParameterName.Freq, HPFreq, send);
						PEQFreq_1 = (Int32)BandFilterValue(FilterName.PEQ1, ParameterName.Freq, PEQFreq_1, send);
						PEQQ_1 = BandFilterValue(FilterName.PEQ1, ParameterName.Q, PEQQ_1, send);
						PEQGain_1 = BandFilterValue(FilterName.PEQ1, ParameterName.Gain, PEQGain_1, send);
						PEQFreq_2 = (Int32)BandFilterValue(FilterName.PEQ2, ParameterName.Freq, PEQFreq_2, send);
						PEQQ_2 = BandFilterValue(FilterName.PEQ2, ParameterName.Q, PEQQ_2, send);
						PEQGain_2 = BandFilterValue(FilterName.PEQ2, ParameterName.Gain, PEQGain_2, send);
						SEQFreq = (Int32)BandFilterValue(FilterName.SCREEN, ParameterName.Freq, SEQFreq, send);
						HEQFreq = (Int32)BandFilterValue(FilterName.HORN, ParameterName.Freq, HEQFreq, send);
						SEQSlope = BandFilterValue(FilterName.SCREEN, ParameterName.Slope, SEQSlope, send);
						HEQSlope = BandFilterValue(FilterName.HORN, ParameterName.Slope, HEQSlope, send);
						SEQGain = BandFilterValue(FilterName.SCREEN, ParameterName.Gain, SEQGain, send);
						HEQGain = BandFilterValue(FilterName.HORN, ParameterName.Gain, HEQGain, send);
						BandGainValue(send);
						BandDelayValue(send);
						Mute = MuteValue(send);
						Invert = InvertValue(send);
					}
				}
			} catch (Exception ex) { JSDDataSource.Instance.LogException(ex); }
		}

		/// <summary>
		/// Re-reads mute and phase from the unit. Each assignment sends only if the value read back
		/// differs from the model.
		/// </summary>
		public void UpdateMuteInv() {
			Mute = MuteValue(false);
			Invert = InvertValue(false);
		}
		#endregion Public & Protect Properties & Methods

		//****************************************************

		public CrossoverCollection.CrossoverModes CrossoverMode {
			// No change notice is raised and nothing is sent, so bindings do not see updates to
			// this value.
			get { return (_crossoverMode); }
			set {
				if (value != _crossoverMode) {
					_crossoverMode = value;
				}
			}
		}
		//****************************************************
		//Channel property: BandActive
		public Boolean BandActive {
			get { return (_bandActive); }
			set {
				if (value != _bandActive) {
					_bandActive = value;
					RaisePropertyChanged("BandActive");
				}
			}
		}

		//****************************************************
		//Channel property: CrossoverAvailable
		public Boolean CrossoverAvailable {
			get { return (_crossoverAvail); }
			set {
				if (value != _crossoverAvail) {
					_crossoverAvail = value;
					RaisePropertyChanged("CrossoverAvailable");
				}
			}
		}
		//****************************************************
		//Channel property: ParametricEnable_0
		private Boolean _paramentricEnable_0;
		public Boolean ParametricEnable_0 {
			get { return (_paramentricEnable_0); }
			set {
				if (value != _paramentricEnable_0) {
					_paramentricEnable_0 = value;
					RaisePropertyChanged("ParametricEnable_0");
				}
			}
		}
		//****************************************************
		//Channel property: ParametricEnable_1
		private Boolean _paramentricEnable_1;
		public Boolean ParametricEnable_1 {
			get { return (_paramentricEnable_1); }
			set {
				if (value != _paramentricEnable_1) {
					_paramentricEnable_1 = value;
					RaisePropertyChanged("ParametricEnable_1");
				}
			}
		}
		//****************************************************
		//Channel property: ParametricEnable_2
		private Boolean _paramentricEnable_2;
		public Boolean ParametricEnable_2 {
			get { return (_paramentricEnable_2); }
			set {
				if (value != _paramentricEnable_2) {
					_paramentricEnable_2 = value;
					RaisePropertyChanged("ParametricEnable_2");
				}
			}
		}

		//****************************************************
		//Band property: HPFreqEnable
		//Send to device by xover_tab
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Boolean _hpFreqEnable;
		/// <summary>
		/// The enable flags are plain stored values. They raise no change notice and send nothing.
		/// </summary>
		public Boolean HPFreqEnable {
			get { return (_hpFreqEnable); }
			set {
				_hpFreqEnable = value;
			}
		}

		//****************************************************
		//Band property: LPFreqEnable
		//Send to device by xover_tab
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Boolean _lpFreqEnable;
		public Boolean LPFreqEnable {
			get { return (_lpFreqEnable); }
			set {
				_lpFreqEnable = value;
			}
		}

		//****************************************************
		//Band property: SEQFreqEnable
		//Send to device by xover_tab
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Boolean _seqFreqEnable;
		public Boolean SEQFreqEnable {
			get { return (_seqFreqEnable); }
			set {
				_seqFreqEnable = value;
			}
		}

		//****************************************************
		//Band property: HEQFreqEnable
		//Send to device by xover_tab
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Boolean _heqFreqEnable;
		public Boolean HEQFreqEnable {
			get { return (_heqFreqEnable); }
			set {
				_heqFreqEnable = value;
			}
		}

		//****************************************************
		//Band property: HPFreq
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Int32 _hpFreq;
		public Int32 HPFreq {
			get { return (_hpFreq); }
			set {
				if (value != _hpFreq) {
					// Values outside the band's limits are dropped without notice. The property
					// keeps its old value and nothing is sent.
					if (value >= _hpFreqMin && value <= _hpFreqMax) {
						_hpFreq = value;
						if (_band == Crossover.Bands.Low)
							SendBandFilterValue(FilterName.HP, ParameterName.Freq, _hpFreq);
						else
							SendBandFilterValue(FilterName.HP, ParameterName.Freq, _hpFreq);
						RaisePropertyChanged("HPFreq");
					}
				}
			}
		}

		//****************************************************
		//Band property: HPFreqMax
		//Sent to GUI only
		//No setting, no sending to device
		private Int32 _hpFreqMax;
		public Int32 HPFreqMax { get { return (_hpFreqMax); } }

		//****************************************************
		//Band property: HPFreqMin
		//Sent to GUI only
		//No setting, no sending to device
		private Int32 _hpFreqMin;
		public Int32 HPFreqMin { get { return (_hpFreqMin); } }

		//****************************************************
		//Band property: LPFreq
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Int32 _lpFreq;
		public Int32 LPFreq {
			get { return (_lpFreq); }
			set {
				if (value != _lpFreq) {
					if (value >= _lpFreqMin && value <= _lpFreqMax) {
						_lpFreq = value;
						SendBandFilterValue(FilterName.LP, ParameterName.Freq, _lpFreq);
						RaisePropertyChanged("LPFreq");
					}
				}
			}
		}

		//****************************************************
		//Band property: LPFreqMax
		//Sent to GUI only
		//No setting, no sending to device
		private Int32 _lpFreqMax;
		public Int32 LPFreqMax { get { return (_lpFreqMax); } }

		//****************************************************
		//Band property: LPFreqMin
		//Sent to GUI only
		//No setting, no sending to device
		private Int32 _lpFreqMin;
		public Int32 LPFreqMin { get { return (_lpFreqMin); } }

		//****************************************************
		//Band property: Gain
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Double _gain;
		/// <summary>
		/// Each range-checked setter first updates the field, then sends to the unit if live
		/// updates apply, then raises its change notice. Bindings therefore see the value even when
		/// nothing was sent.
		/// </summary>
		public Double Gain {
			get { return (_gain); }
			set {
				if (value != _gain) {
					if (value >= _gainMin && value <= _gainMax) {
						_gain = value;
						SendBandGainValue(_gain);
						RaisePropertyChanged("Gain");
					}
				}
			}
		}

		//****************************************************
		//Band property: GainMax
		//Sent to GUI only
		//No setting, no sending to device
		private Double _gainMax;
		public Double GainMax { get { return (_gainMax); } }

		//****************************************************
		//Band property: GainMin
		//Sent to GUI only
		//No setting, no sending to device
		private Double _gainMin;
		public Double GainMin { get { return (_gainMin); } }

		//****************************************************
		//Band property: Delay
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Double _delay;
		public Double Delay {
			get { return (_delay); }
			set {
				if (value != _delay) {
					if (value >= _delayMin && value <= _delayMax) {
						_delay = value;
						SendBandDelayValue(_delay);
						RaisePropertyChanged("Delay");
					}
				}
			}
		}

		//****************************************************
		//Band property: DelayMax
		//Sent to GUI only
		//No setting, no sending to device
		private Double _delayMax;
		public Double DelayMax { get { return (_delayMax); } }


		//****************************************************
		//Band property: DelayMin
		//Sent to GUI only
		//No setting, no sending to device
		private Double _delayMin;
		public Double DelayMin { get { return (_delayMin); } }

		//****************************************************
		//Band property: SEQFreq
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Int32 _seqFreq;
		public Int32 SEQFreq {
			get { return (_seqFreq); }
			set {
				if (value != _seqFreq) {
					if (value >= _seqFreqMin && value <= _seqFreqMax) {
						_seqFreq = value;
						SendBandFilterValue(FilterName.SCREEN, ParameterName.Freq, _seqFreq);
						RaisePropertyChanged("SEQFreq");
					}
				}
			}
		}

		//****************************************************
		//Band property: SeqFreqMax
		//Sent to GUI only
		//No setting, no sending to device
		private Int32 _seqFreqMax;
		public Int32 SeqFreqMax { get { return (_seqFreqMax); } }

		//****************************************************
		//Band property: SeqFreqMin
		//Sent to GUI only
		//No setting, no sending to device
		private Int32 _seqFreqMin;
		public Int32 SeqFreqMin { get { return (_seqFreqMin); } }

		//****************************************************
		//Band property: SEQSlope
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Double _seqSlope;
		public Double SEQSlope {
			get { return (_seqSlope); }
			set {
				if (value != _seqSlope) {
					if (value >= _seqSlopeMin && value <= _seqSlopeMax) {
						_seqSlope = value;
						SendBandFilterValue(FilterName.SCREEN, ParameterName.Slope, _seqSlope);
						RaisePropertyChanged("SEQSlope");
					}
				}
			}
		}

		//****************************************************
		//Band property: SEQSlopeMax
		//Sent to GUI only
		//No setting, no sending to device
		private Double _seqSlopeMax;
		public Double SEQSlopeMax { get { return (_seqSlopeMax); } }

		//****************************************************
		//Band property: SEQSlopeMin
		//Sent to GUI only
		//No setting, no sending to device
		private Double _seqSlopeMin;
		public Double SEQSlopeMin { get { return (_seqSlopeMin); } }

		//****************************************************
		//Band property: SEQGain
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Double _seqGain;
		public Double SEQGain {
			get { return (_seqGain); }
			set {
				if (value != _seqGain) {
					// For SEQGain the minimum is 0, so the screen EQ accepts only boost, from 0 to
					// 6.
					if (value >= _seqGainMin && value <= _seqGainMax) {
						_seqGain = value;
						SendBandFilterValue(FilterName.SCREEN, ParameterName.Gain, _seqGain);
						RaisePropertyChanged("SEQGain");
					}
				}
			}
		}

		//****************************************************
		//Band property: SEQGainMax
		//Sent to GUI only
		//No setting, no sending to device
		private Double _seqGainMax;
		public Double SEQGainMax { get { return (_seqGainMax); } }

		//****************************************************
		//Band property: SEQGainMin
		//Sent to GUI only
		//No setting, no sending to device
		private Double _seqGainMin;
		public Double SEQGainMin { get { return (_seqGainMin); } }

		//****************************************************
		//Band property: HEQFreq
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Int32 _heqFreq;
		public Int32 HEQFreq {
			get { return (_heqFreq); }
			set {
				if (value != _heqFreq) {
					if (value >= _heqFreqMin && value <= _heqFreqMax) {
						_heqFreq = value;
						SendBandFilterValue(FilterName.HORN, ParameterName.Freq, _heqFreq);
						RaisePropertyChanged("HEQFreq");
					}
				}
			}
		}

		//****************************************************
		//Band property: HeqFreqMax
		//Sent to GUI only
		//No setting, no sending to device
		private Int32 _heqFreqMax;
		public Int32 HEQFreqMax { get { return (_heqFreqMax); } }

		//****************************************************
		//Band property: HeqFreqMin
		//Sent to GUI only
		//No setting, no sending to device
		private Int32 _heqFreqMin;
		public Int32 HEQFreqMin { get { return (_heqFreqMin); } }

		//****************************************************
		//Band property: HEQSlope
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Double _heqSlope;
		public Double HEQSlope {
			get { return (_heqSlope); }
			set {
				if (value != _heqSlope) {
					if (value >= _heqSlopeMin && value <= _heqSlopeMax) {
						_heqSlope = value;
						SendBandFilterValue(FilterName.HORN, ParameterName.Slope, _heqSlope);
						RaisePropertyChanged("HEQSlope");
					}
				}
			}
		}

		//****************************************************
		//Band property: HEQSlopeMax
		//Sent to GUI only
		//No setting, no sending to device
		private Double _heqSlopeMax;
		public Double HEQSlopeMax { get { return (_heqSlopeMax); } }

		//****************************************************
		//Band property: HEQSlopeMin
		//Sent to GUI only
		//No setting, no sending to device
		private Double _heqSlopeMin;
		public Double HEQSlopeMin { get { return (_heqSlopeMin); } }

		//****************************************************
		//Band property: HEQGain
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Double _heqGain;
		public Double HEQGain {
			get { return (_heqGain); }
			set {
				if (value != _heqGain) {
					// HEQGain has the same 0 to 6 range, so negative gains are rejected.
					if (value >= _heqGainMin && value <= _heqGainMax) {
						_heqGain = value;
						SendBandFilterValue(FilterName.HORN, ParameterName.Gain, _heqGain);
						RaisePropertyChanged("HEQGain");
					}
				}
			}
		}

		//****************************************************
		//Band property: HEQGainMax
		//Sent to GUI only
		//No setting, no sending to device
		private Double _heqGainMax;
		public Double HEQGainMax { get { return (_heqGainMax); } }

		//****************************************************
		//Band property: HEQGainMin
		//Sent to GUI only
		//No setting, no sending to device
		private Double _heqGainMin;
		public Double HEQGainMin { get { return (_heqGainMin); } }

		//****************************************************
		//Band property: PEQFreq1
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Int32 _peqFreq_1;
		public Int32 PEQFreq_1 {
			get { return (_peqFreq_1); }
			set {
				if (value != _peqFreq_1) {

					if (value >= _peqFreqMin_1 && value <= _peqFreqMax_1) {
						_peqFreq_1 = value;
						SendBandFilterValue(FilterName.PEQ1, ParameterName.Freq, _peqFreq_1);
						RaisePropertyChanged("PEQFreq_1");
					}
				}
			}
		}

		//****************************************************
		//Band property: PEQFreqMax
		//Sent to GUI only
		//No setting, no sending to device
		private Int32 _peqFreqMax_1;
		public Int32 PEQFreqMax_1 { get { return (_peqFreqMax_1); } }

		//****************************************************
		//Band property: PEQFreqMin
		//Sent to GUI only
		//No setting, no sending to device
		private Int32 _peqFreqMin_1;
		public Int32 PEQFreqMin_1 { get { return (_peqFreqMin_1); } }

		//****************************************************
		//Band property: PEQQ1
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Double _peqQ_1;
		public Double PEQQ_1 {
			get { return (_peqQ_1); }
			set {
				if (value != _peqQ_1) {

					if (value >= _peqQMin_1 && value <= _peqQMax_1) {
						_peqQ_1 = value;
						SendBandFilterValue(FilterName.PEQ1, ParameterName.Q, _peqQ_1);
						RaisePropertyChanged("PEQQ_1");
					}
				}
			}
		}

		//****************************************************
		//Band property: PEQQMax1
		//Sent to GUI only
		//No setting, no sending to device
		private Double _peqQMax_1;
		public Double PEQQMax_1 { get { return (_peqQMax_1); } }

		//****************************************************
		//Band property: PEQQMin1
		//Sent to GUI only
		//No setting, no sending to device
		private Double _peqQMin_1;
		public Double PEQQMin_1 { get { return (_peqQMin_1); } }

		//****************************************************
		//Band property: PEQGain1
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Double _peqGain_1;
		public Double PEQGain_1 {
			get { return (_peqGain_1); }
			set {
				if (value != _peqGain_1) {
					if (value >= _peqGainMin_1 && value <= _peqGainMax_1) {
						_peqGain_1 = value;
						SendBandFilterValue(FilterName.PEQ1, ParameterName.Gain, _peqGain_1);
						RaisePropertyChanged("PEQGain_1");
					}
				}
			}
		}

		//****************************************************
		//Band property: PEQGainMax1
		//Sent to GUI only
		//No setting, no sending to device
		private Double _peqGainMax_1;
		public Double PEQGainMax_1 { get { return (_peqGainMax_1); } }

		//****************************************************
		//Band property: PEQGainMin1
		//Sent to GUI only
		//No setting, no sending to device
		private Double _peqGainMin_1;
		public Double PEQGainMin_1 { get { return (_peqGainMin_1); } }

		//****************************************************
		//Band property: PEQFreq2
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Int32 _peqFreq_2;
		public Int32 PEQFreq_2 {
			get { return (_peqFreq_2); }
			set {
				if (value != _peqFreq_2) {

					if (value >= _peqFreqMin_2 && value <= _peqFreqMax_2) {
						_peqFreq_2 = value;
						SendBandFilterValue(FilterName.PEQ2, ParameterName.Freq, _peqFreq_2);
						RaisePropertyChanged("PEQFreq_2");
					}
				}
			}
		}

		//****************************************************
		//Band property: PEQFreqMax2
		//Sent to GUI only
		//No setting, no sending to device
		private Int32 _peqFreqMax_2;
		public Int32 PEQFreqMax_2 { get { return (_peqFreqMax_2); } }

		//****************************************************
		//Band property: PEQFreqMin2
		//Sent to GUI only
		//No setting, no sending to device
		private Int32 _peqFreqMin_2;
		public Int32 PEQFreqMin_2 { get { return (_peqFreqMin_2); } }

		//****************************************************
		//Band property: PEQQ2
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Double _peqQ_2;
		public Double PEQQ_2 {
			get { return (_peqQ_2); }
			set {
				if (value != _peqQ_2) {

					if (value >= _peqQMin_2 && value <= _peqQMax_2) {
						_peqQ_2 = value;
						SendBandFilterValue(FilterName.PEQ2, ParameterName.Q, _peqQ_2);
						RaisePropertyChanged("PEQQ_2");
					}
				}
			}
		}

		//****************************************************
		//Band property: PEQQMax2
		//Sent to GUI only
		//No setting, no sending to device
		private Double _peqQMax_2;
		public Double PEQQMax_2 { get { return (_peqQMax_2); } }

		//****************************************************
		//Band property: PEQQMin2
		//Sent to GUI only
		//No setting, no sending to device
		private Double _peqQMin_2;
		public Double PEQQMin_2 { get { return (_peqQMin_2); } }

		//****************************************************
		//Band property: PEQGain2
		//Send to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Double _peqGain_2;
		public Double PEQGain_2 {
			get { return (_peqGain_2); }
			set {
				if (value != _peqGain_2) {
					if (value >= _peqGainMin_2 && value <= _peqGainMax_2) {
						_peqGain_2 = value;
						SendBandFilterValue(FilterName.PEQ2, ParameterName.Gain, _peqGain_2);
						RaisePropertyChanged("PEQGain_2");
					}
				}
			}
		}

		//****************************************************
		//Band property: PEQGainMax2
		//Sent to GUI only
		//No setting, no sending to device
		private Double _peqGainMax_2;
		public Double PEQGainMax_2 { get { return (_peqGainMax_2); } }

		//****************************************************
		//Band property: PEQGainMin2
		//Sent to GUI only
		//No setting, no sending to device
		private Double _peqGainMin_2;
		public Double PEQGainMin_2 { get { return (_peqGainMin_2); } }

		//****************************************************
		//Band property: Mute
		//Sent to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Boolean _mute;
		/// <summary>
		/// Setting Mute always goes through SendMuteValue, which sends only if live updates apply.
		/// </summary>
		public Boolean Mute {
			get { return (_mute); }
			set {
				if (value != _mute) {
					_mute = value;
					SendMuteValue();
					RaisePropertyChanged("Mute");
				}
			}
		}

		//****************************************************
		//Band property: Invert
		//Sent to device by Set, Read by Get
		//  - Set never critical nor time sensitive
		//  - Get never occurs for designer control
		private Boolean _invert;
		public Boolean Invert {
			get { return (_invert); }
			set {
				if (value != _invert) {
					_invert = value;
					SendInvertValue();
					RaisePropertyChanged("Invert");
				}
			}
		}

		//****************************************************
		//Band property: BandName string
		public String BandName { get { return (_bandName); } }

		//****************************************************
		//Band property: Band
		public Crossover.Bands Band { get { return (_band); } }
		//****************************************************

		//Channel property: CrossoverChannel
		public Channel.Channels CrossoverChannel { get { return (_channel); } }

		#region Data Items
		//****************************************************
		// local variables
		[NonSerialized]
		private Auditorium _auditorium;
		private Channel.Channels _channel;
		private String _chId;
		private Crossover.Bands _band;
		private String _bandName;
		private Boolean _bandActive;
		private Boolean _crossoverAvail;
		private CrossoverCollection.CrossoverModes _crossoverMode;
		private Double _ChannelGain;

		/// <summary>
		/// The name tables are not serialized either. A deserialized instance keeps _bandName but
		/// not these arrays.
		/// </summary>
		[NonSerialized]
		private String[] _bandNames = {
			"Low Band", "Mid Band", "High Band", "EX Band"
		};

		[NonSerialized]
		private String[] _LFEbandNames = {
			 "LFE 1", "LFE 2", "LFE 3", "LFE 4"
		};

		[NonSerialized]
		private String[] _LsbandNames = {
			 "Ls", "Ls ", "Ls 1", "Ls 1"
		};

		[NonSerialized]
		private String[] _RsbandNames = {
			 "Rs", "Rs ", "Rs 1", "Rs 1"
		};
		#endregion Data Items

		//****************************************************
		//local structure
		public enum HighFilterNum {
			/// <summary>
			/// These numbers match the register numbers that GetRegNumber returns for the High band
			/// of a main channel.
			/// </summary>
			nHP = 4,
			nPEQ1 = 5,
			nPEQ2 = 6,
			nHORN = 7,
			nSCREEN = 8,
			nDELAY = 9,
		};

		public enum MidFilterNum {
			nHP = 4,
			nLP = 0,
			nPEQ1 = 2,
			nPEQ2 = 6,
			nDELAY = 9,
		};

		public enum LowFilterNum {
			nLP = 0,
			nPEQ1 = 1,
			nPEQ2 = 2,
			nDELAY = 3,
		};

		/// <summary>
		/// The SW entries match the LFE register numbers in GetRegNumber: 1/2/3 for Low and 5/6/9
		/// for Mid.
		/// </summary>
		public enum SwFilterNum {
			nSW1 = 1,
			nSW2 = 2,
			nSW3 = 5,
			nSW4 = 6,
			nSW1DELAY = 3,
			nSW2DELAY = 3,
			nSW3DELAY = 9,
			nSW4Delay = 9,
		};

		/// <summary>
		/// GetRegNumber maps each of these names to a register, so a new name needs a case there or
		/// it resolves to "-1".
		/// </summary>
		public enum FilterName {
			LP,
			HP,
			PEQ1,
			PEQ2,
			HORN,
			SCREEN,
			GAIN,
			DELAY,
			INV,
			MUTE,
		}
		public enum ParameterName {
			Freq,
			Q,
			Slope,
			Gain,
			Delay
		}
	}
}
