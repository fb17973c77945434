/*
 * Models one of the device's seven input formats. It holds that format's settings: fader preset,
 * sync delay, input trim, fade rates, input source, audio decode and input name. Each numeric
 * setting is kept as a display double and as the long sent to the device, and the format also owns
 * one input mix per output channel. The constructor seeds format-specific defaults, and
 * AssignAuditorium must run before any setter, exchange or report, since they all reach the device
 * through the auditorium's connection. Setters push each change as a tab-separated command,
 * ExchangeDeviceParams writes or reads every setting in a fixed order, UpdateDelta re-reads only
 * flagged groups, and the Get*Resp handlers parse replies back into fields.
 */
using JSD60Lib;
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Text;
using System.Windows;

namespace JSD60Lib.Model
{
	#region Format
	/// <summary>
	/// Fields marked NonSerialized are not persisted, so after deserialization _auditorium is null
	/// until AssignAuditorium runs again, and selection, AES error and mixer image return to their
	/// defaults.
	/// </summary>
	[Serializable]
	public class Format : BindableObject
	{
		#region Enumerations
		/// <summary>
		/// Values 0 through 6 are the format index written into every device command. LastSelected
		/// matches no constructor case, so a Format built with it keeps default field values.
		/// </summary>
		public enum Formats
		{
			FormatDig1, FormatDig2, FormatDig3, FormatDig4
			, FormatAnalog1, FormatAnalog2, FormatAnalog3,
			LastSelected = 128
		};

		public enum BypassSources
		{
			Analog, AESEBU, SPDIF1, SPDIF2, SPDIF3, NS1,
			NS2, NS3, Aux
		};

		public enum BSSources
		{
			EX, CH_7_8, AES_11_12, LS_RS
		};

		public enum LcRcSources
		{
			CH_7_8, L_R_C, LRC_LP, Silent
		};

		public enum HIVISources
		{
			LRC_CH_8, LRC_AES_16, CH_7_8, AES_15_16
		};

		public enum FaderPresets
		{
			Off, Last, Preset
		};

		/// <summary>
		/// Values are explicit and not contiguous: MIC_AES is 8, so 6 and 7 are unused.
		/// </summary>
		public enum InputSources
		{
			AES_EBU = 0, COAX = 1, TOSLINK = 2, ANALOG = 3, NONSYNC = 4, MIC = 5,
			MIC_AES = 8
		};

		/// <summary>
		/// INVALID marks a reply that FromAudioDecodes could not map, and GetAudioDecodeResp
		/// replaces it. DPL2 and INVALID are never offered in AudioDecodeCol.
		/// </summary>
		public enum AudioDecodes
		{
			L_R, L_C_R, SIMPLE_MATRIX, ACTIVE_MATRIX, DPL2, INVALID = -1
		};

		/// <summary>
		/// UNKNOWN is the last format index a config file may name (FormatsCol holds 7 formats).
		/// </summary>
		public enum AudioFormat
		{
			UNKNOWN = 6
		};

		/// <summary>
		/// Number of output channels a config file's input mix line may address.
		/// </summary>
		public enum ChannelCounts
		{
			TEN = 10
		};

		/// <summary>
		/// ChannelMixImage picks one of these. DRIVE_IN_ variants apply under the drive-in channel
		/// configuration; AES and analog have a single image each, and the other sources split into
		/// an active image and a simple image, where any decode other than ACTIVE_MATRIX counts as
		/// simple.
		/// </summary>
		public enum MixerImages
		{
			AES_MIX, COAX_ACTIVE_MIX, COAX_SIMPLE_MIX, TOSLINK_ACTIVE_MIX, TOSLINK_SIMPLE_MIX,
			ANALOG_6CHANNEL_MIX, NONSYNC_ACTIVE_MIX, NONSYNC_SIMPLE_MIX,
			MIC_ACTIVE_MIX, MIC_SIMPLE_MIX, DRIVE_IN_AES_MIX, DRIVE_IN_COAX_ACTIVE_MIX,
			DRIVE_IN_COAX_SIMPLE_MIX, DRIVE_IN_TOSLINK_ACTIVE_MIX, DRIVE_IN_TOSLINK_SIMPLE_MIX,
			DRIVE_IN_ANALOG_6CHANNEL_MIX, DRIVE_IN_NONSYNC_ACTIVE_MIX, DRIVE_IN_NONSYNC_SIMPLE_MIX,
			DRIVE_IN_MIC_ACTIVE_MIX, DRIVE_IN_MIC_SIMPLE_MIX
		};

		#endregion Enumerations

		#region Fields

		/// <summary>
		/// Owner that supplies the connection, config and unit capabilities. It is null from
		/// construction until AssignAuditorium, and every setter, report and exchange dereferences
		/// it.
		/// </summary>
		[NonSerialized]
		Auditorium _auditorium;

        [NonSerialized]
        bool _selected;

		Format.Formats _format;
		/// <summary>
		/// The double is what the UI binds to; the long is what commands carry. PresetLevel and
		/// GetFaderPresetResp keep the two in step.
		/// </summary>
		double _presetLevel;
		long _unitPresetLevel;

		double _inputDelay;
		/// <summary>
		/// Unit form of the sync delay, converted with ToUnitLong(0), while preset level and trim
		/// use ToUnitLong(1).
		/// </summary>
		long _unitInputDelay;

		bool _inputTrimAvail;
		double _inputTrim;
		/// <summary>
		/// Replies are accepted in the range -2400 to 1200; values outside are logged but still
		/// stored.
		/// </summary>
		long _unitInputTrim;

        /// <summary>
        /// Stored as doubles but always sent as an int cast, and only replies from 0 to 100 are
        /// stored.
        /// </summary>
        double _fadeUpRate;
        double _fadeDownRate;
        /// <summary>
        /// Starts true; ExchangeDeviceParams replaces it with the unit's capability before deciding
        /// whether to exchange fade times.
        /// </summary>
        bool _fadeUpDownAvail = true;

		InputMixCollection _InputChannelMixes;
		/// <summary>
		/// These option lists are static, built once in the static constructor and shared by every
		/// Format instance, so a change to one list shows in every format's UI.
		/// </summary>
		static ObservableCollection<Format.InputSources> _inputSources;
		Format.InputSources _inputSource;
		/// <summary>
		/// Toggling this through its property has side effects: turning it off restores the
		/// format's default source, and turning it on resets the input name.
		/// </summary>
		bool _enableInputSourceSelection;

		static ObservableCollection<Format.AudioDecodes> _audioDecodes;
		Format.AudioDecodes _audioDecode;

		static ObservableCollection<Format.FaderPresets> _faderPresets;
		Format.FaderPresets _faderPreset;

		Format.BypassSources _bypassSource;
		string _inputName;
		[NonSerialized]
		bool _aesError;
		[NonSerialized]
		private MixerImages _mixerImage;
		#endregion Fields

		#region Constants
		private static class Const
		{
			/// <summary>
			/// InputName truncates longer names to this many characters before storing or sending
			/// them.
			/// </summary>
			public static int MaxInputName = 13;
		}
		#endregion Constants

		#region Constructors

		/// <summary>
		/// Add order sets the order shown in the UI lists. Fader presets are listed Preset, Last,
		/// Off, the reverse of their enum order, and the decode list holds four of the six enum
		/// members.
		/// </summary>
		static Format()
		{
			Format._inputSources = new ObservableCollection<Format.InputSources>();
			Format._inputSources.Add(InputSources.AES_EBU);
			Format._inputSources.Add(InputSources.COAX);
			Format._inputSources.Add(InputSources.TOSLINK);
			Format._inputSources.Add(InputSources.ANALOG);
			Format._inputSources.Add(InputSources.NONSYNC);
			Format._inputSources.Add(InputSources.MIC);
			Format._inputSources.Add(InputSources.MIC_AES);

			Format._audioDecodes = new ObservableCollection<Format.AudioDecodes>();
			Format._audioDecodes.Add(AudioDecodes.L_R);
			Format._audioDecodes.Add(AudioDecodes.L_C_R);
			Format._audioDecodes.Add(AudioDecodes.SIMPLE_MATRIX);
			Format._audioDecodes.Add(AudioDecodes.ACTIVE_MATRIX);

			Format._faderPresets = new ObservableCollection<Format.FaderPresets>();
			Format._faderPresets.Add(FaderPresets.Preset);
			Format._faderPresets.Add(FaderPresets.Last);
			Format._faderPresets.Add(FaderPresets.Off);
		}

		/// <summary>
		/// Every format starts with the Last fader preset, level 7.0, zero delay and L_R decode,
		/// and the switch sets the bypass source, name and input source. For example, FormatAnalog2
		/// gets bypass NS1, name NON/SYNC and source NONSYNC. Only FormatDig4 starts with source
		/// selection enabled, even though its source equals its own default.
		/// </summary>
		public Format(Format.Formats format)
		{
			// init the format
			_format = format;

			// setup fader presets
			_faderPreset = FaderPresets.Last;

			// setup the minimum fader preset level
			_presetLevel = 7.0;
			// The unit value is derived here as well because reports and exchanges send the long
			// and never the double.
			_unitPresetLevel = _presetLevel.ToUnitLong(1);

			// setup a minimum input delay
			_inputDelay = 0;
			_unitInputDelay = _inputDelay.ToUnitLong(0);

			// init Audio Decode
			switch (format)
			{
				case Formats.FormatDig1:
					_bypassSource = BypassSources.SPDIF1;
					_inputName = "COAX";
					_inputSource = InputSources.COAX;
					_enableInputSourceSelection = false;
					_audioDecode = AudioDecodes.L_R;
					break;

				case Formats.FormatDig2:
					_bypassSource = BypassSources.SPDIF3;
					_inputName = "TOSLINK";
					_inputSource = InputSources.TOSLINK;
					_enableInputSourceSelection = false;
					_audioDecode = AudioDecodes.L_R;
					break;

				case Formats.FormatDig3:
					_bypassSource = BypassSources.AESEBU;
					_inputName = "Digital 8";
					_inputSource = InputSources.AES_EBU;
					_enableInputSourceSelection = false;
					_audioDecode = AudioDecodes.L_R;
					break;

				case Formats.FormatDig4:
					_bypassSource = BypassSources.AESEBU;
					_inputName = "Option";
					_inputSource = InputSources.AES_EBU;
					_enableInputSourceSelection = true;
					_audioDecode = AudioDecodes.L_R;
					break;

				case Formats.FormatAnalog1:
					_bypassSource = BypassSources.Analog;
					_inputName = "Analog 8";
					_inputSource = InputSources.ANALOG;
					_enableInputSourceSelection = false;
					_audioDecode = AudioDecodes.L_R;
					break;

				case Formats.FormatAnalog2:
					_bypassSource = BypassSources.NS1;
					_inputName = "NON/SYNC";
					_inputSource = InputSources.NONSYNC;
					_enableInputSourceSelection = false;
					_audioDecode = AudioDecodes.L_R;
					break;

				case Formats.FormatAnalog3:
					_bypassSource = BypassSources.Analog;
					_inputName = "MIC";
					_inputSource = InputSources.MIC;
					_enableInputSourceSelection = false;
					_audioDecode = AudioDecodes.L_R;
					break;
			}

			// Runs after the switch because it reads the source just chosen. FormatAnalog2
			// (NONSYNC) and FormatAnalog3 (MIC) start with trim available; the other formats do
			// not.
			UpdateInputTrimAvail();
			// One mix is built per channel, seeded with this format's source and decode. The mixes
			// get the auditorium only later, through AssignAuditorium.
			_InputChannelMixes = new InputMixCollection();
			// One mix per output channel from Left through VN inclusive, each seeded with
			// this format's default source and decode.
			for (Channel.Channels i = Channel.Channels.Left; i <= Channel.Channels.VN; ++i)
			{
				InputMix m = new InputMix(_format, i, _inputSource, _audioDecode);
				_InputChannelMixes.Add(m);
			}
			// No auditorium is assigned yet, so ChannelMixImage falls back to the 5.1
			// configuration and picks a non-drive-in image.
			ChannelMixImage();
		}

		/// <summary>
		/// Must be called before any member that touches the device, and it passes the same
		/// auditorium on to every input mix.
		/// </summary>
		internal void AssignAuditorium(Auditorium auditorium)
		{
			_auditorium = auditorium;
			_InputChannelMixes.AssignAuditorium(_auditorium);
		}
		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Builds a text block using the same keys that ExchangeDeviceParams sends, one
		/// tab-separated line each, ending in CRLF, followed by the mixers' lines. For FormatDig2
		/// (index 1) the sync delay line reads jsd60.sys.sync_delay, tab, 1, tab, the unit delay.
		/// </summary>
		public string ReportFormatConfiguration()
		{
			// add the configuration comment line
			string s = String.Format("# Format {0} configuration.\r\n", _format.ToFormatName());

			// Every key uses this index except config_int, which uses index plus one. FormatDig1,
			// index 0, therefore writes config_int 1.
			int i = (int)_format;

			// add fader configuration
			s += String.Format("jsd60.sys.fader_preset_enable\t{0}\t{1}\t{2}\r\n", i, (int)_faderPreset, _unitPresetLevel);

			// add input source
			s += String.Format("jsd60.sys.input_source\t{0}\t{1}\r\n", i, _inputSource.ToInputSources());

			// Sync delay
			s += String.Format("jsd60.sys.sync_delay\t{0}\t{1}\r\n", i, _unitInputDelay);

			// Input name
			s += String.Format("jsd60.sys.input_name\t{0}\t{1}\r\n", i, _inputName);

			// Input trim
			s += String.Format("jsd60.sys.input_trim\t{0}\t{1}\r\n", i, _unitInputTrim);

			// Audio Decode
			s += String.Format("jsd60.sys.config_int\t{0}\t{1}\r\n", i + 1, _audioDecode.ToAudioDecodes());

			// active matrix
			s += String.Format("jsd60.sys.active_matrix\t{0}\t{1}\r\n", i, (_audioDecode == AudioDecodes.ACTIVE_MATRIX ? "1" : "0"));

			// Fade lines appear only when the unit reports fade support, which reads the
			// auditorium and so requires it to be assigned.
			if (_auditorium.UnitControl.SupportsFadeUpFadeDown)
			{
				// Fade Up Rate
				s += String.Format("jsd60.sys.fade_up_time\t{0}\t{1}\r\n", i, (int)_fadeUpRate);

				// Fade Down Rate
				s += String.Format("jsd60.sys.fade_down_time\t{0}\t{1}\r\n", i, (int)_fadeDownRate);
			}

			// Mixer lines come after every format-level line.
			s += _InputChannelMixes.ReportMixersConfiguration();

			return s;
		}

		/// <summary>
		/// With send true, each command carries the current value after the format index. With send
		/// false, it carries only the key and index and acts as a query whose reply the matching
		/// Get*Resp parses. Each command is dispatched and then waited on, so they run strictly in
		/// sequence. A failed wait skips that parse, and the sequence still continues.
		/// </summary>
		public void ExchangeDeviceParams(bool send)
		{
			// Refreshed first because it decides below whether fade times are exchanged at all.
			FadeUpDownAvail = _auditorium.UnitControl.SupportsFadeUpFadeDown;

			// update the fader preset
			JSDCommand cmd;
			string command;
			// Decimal format index shared by every command here except config_int.
			string format = ((int)_format).ToString();
			command = "jsd60.sys.fader_preset_enable\t" + format;
			if (send)
			{
				command += "\t";
				command += ((int)_faderPreset).ToString();
				command += "\t" + _unitPresetLevel.ToString();
			}
			cmd = new JSDCommand(_auditorium.Connection, command);
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
			// On a failed or timed-out wait the local value is left as it was.
			if (cmd.WaitForResponse())
			{
				if (!send)
					GetFaderPresetResp(cmd);
			}

			// sync delay
			command = "jsd60.sys.sync_delay\t" + format;
			if (send)
				command += "\t" + _unitInputDelay.ToString();
			cmd = new JSDCommand(_auditorium.Connection, command);
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
			if (cmd.WaitForResponse())
			{
				if (!send)
					GetSyncDelayResp(cmd);
			}

			// Input Trim
			command = "jsd60.sys.input_trim\t" + format;
			if (send)
				command += "\t" + _unitInputTrim.ToString();
			cmd = new JSDCommand(_auditorium.Connection, command);
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
			if (cmd.WaitForResponse())
			{
				if (!send)
				{
					GetInputTrimResp(cmd);
				}
			}

			// update input sources
			command = "jsd60.sys.input_source\t" + format;
			if (send)
				command += "\t" + _inputSource.ToInputSources();
			cmd = new JSDCommand(_auditorium.Connection, command);
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
			if (cmd.WaitForResponse())
			{
				// On a read, the reply can change EnableInputSourceSelection through
				// IsInputSourceModified, and turning it on resets the input name. The name query
				// that follows then restores the device's real name.
				if (!send)
					GetInputSourceResp(cmd);
			}

			// Get Input Name
			command = "jsd60.sys.input_name\t" + format;
			if (send)
				command += "\t" + _inputName;
			cmd = new JSDCommand(_auditorium.Connection, command);
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
			if (cmd.WaitForResponse())
			{
				if (!send)
					GetInputNameResp(cmd);
			}

			// update audio decoding
			command = String.Format("jsd60.sys.config_int\t{0}", 1 + (int)_format);
			// config_int takes index plus one, unlike the other keys.
			if (send)
				command += "\t" + _audioDecode.ToAudioDecodes();
			cmd = new JSDCommand(_auditorium.Connection, command);
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
			if (cmd.WaitForResponse())
			{
				if (!send)
					GetAudioDecodeResp(cmd);
			}
			// AudioDecodeAvail depends only on the input source, which a read above may have
			// changed.
			RaisePropertyChanged("AudioDecodeAvail");

			// Uses the capability refreshed at the top of this method.
			if (FadeUpDownAvail)
			{
				// Fade up
				command = "jsd60.sys.fade_up_time\t" + format;
				if (send)
					command += "\t" + ((int)_fadeUpRate).ToString();
				cmd = new JSDCommand(_auditorium.Connection, command);
				JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				if (cmd.WaitForResponse())
				{
					if (!send)
						GetFadeUpTimeResp(cmd);
				}

				// fade down
				command = "jsd60.sys.fade_down_time\t" + format;
				if (send)
					command += "\t" + ((int)_fadeDownRate).ToString();
				cmd = new JSDCommand(_auditorium.Connection, command);
				JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				if (cmd.WaitForResponse())
				{
					if (!send)
						GetFadeDownTimeResp(cmd);
				}
			}

			// setup active matrix for this format
			command = "jsd60.sys.active_matrix\t" + format;
			// Sent as 1 only for ACTIVE_MATRIX. On a read, a reply of 1 overrides the decode
			// parsed just before.
			if (send)
				command += "\t" + (_audioDecode == AudioDecodes.ACTIVE_MATRIX ? "1" : "0");
			cmd = new JSDCommand(_auditorium.Connection, command);
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
			if (cmd.WaitForResponse())
			{
				if (!send)
					GetActiveMatrixResp(cmd);
			}
			// Mixes are exchanged after every format-level value. The image is then recomputed
			// because a read may have changed the source or decode.
			_InputChannelMixes.ExchangeDeviceParams(send);
			ChannelMixImage();
		}
		#endregion Public Methods

		#region Internal Methods

		/// <summary>
		/// The delta value is a bitmask of Connection.DeltaFlags, and each set bit re-queries one
		/// group in a fixed order. Any failed wait returns at once and skips every later group. For
		/// example, if the FaderPreset and SyncDelay bits are both set and the fader preset wait
		/// fails, the sync delay is never queried.
		/// </summary>
		internal void UpdateDelta(Int64 delta)
		{
			// get the fader presets
			JSDCommand cmd;
			if ((delta & (long)Connection.DeltaFlags.FaderPreset) != 0)
			{
				cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.fader_preset_enable\t" + ((int)_format).ToString());
				JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				if (!cmd.WaitForResponse())
					return;
				GetFaderPresetResp(cmd);
			}

			// update input trim
			if ((delta & (long)Connection.DeltaFlags.InputTrim) != 0)
			{
				cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.input_trim\t" + ((int)_format).ToString());
				JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				if (!cmd.WaitForResponse())
					return;
				GetInputTrimResp(cmd);
			}

			// update fade up/down rate
			if ((delta & (long)Connection.DeltaFlags.FadeRate) != 0)
			{
				// Both fade times share one flag; if the fade-up wait fails, fade-down is not
				// queried.
				cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.fade_up_time\t" + ((int)_format).ToString());
				JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				if (!cmd.WaitForResponse())
					return;
				GetFadeUpTimeResp(cmd);
				cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.fade_down_time\t" + ((int)_format).ToString());
				JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				if (!cmd.WaitForResponse())
					return;
				GetFadeDownTimeResp(cmd);
			}

			// update input name
			if ((delta & (long)Connection.DeltaFlags.InputModeName) != 0)
			{
				cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.input_name\t" + ((int)_format).ToString());
				JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				if (!cmd.WaitForResponse())
					return;
				GetInputNameResp(cmd);
			}

			// update sync delay
			if ((delta & (long)Connection.DeltaFlags.SyncDelay) != 0)
			{
				cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.sync_delay\t" + ((int)_format).ToString());
				JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				if (!cmd.WaitForResponse())
					return;
				GetSyncDelayResp(cmd);
			}

			// Both the source flag and the decode flag lead to the same full channel-mix refresh.
			if ((delta & (int)Connection.DeltaFlags.InputSource) != 0)
			{
				UpdateDeltaChannelMix();
			}
			if ((delta & (int)Connection.DeltaFlags.DecodeMode) != 0) // update audio decode config
			{
				UpdateDeltaChannelMix();
			}
		}

		/// <summary>
		/// Queries source, then decode, then active matrix, in that order, so the active-matrix
		/// reply can override the decode. Unlike UpdateDelta, a failed wait only skips that one
		/// parse and the rest still runs. The method ends by updating the mixes and recomputing the
		/// image.
		/// </summary>
		public void UpdateDeltaChannelMix()
		{
			// update the input source
			JSDCommand cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.input_source\t" + ((int)_format).ToString());
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
			if (cmd.WaitForResponse())
				GetInputSourceResp(cmd);

			cmd = new JSDCommand(_auditorium.Connection, String.Format("jsd60.sys.config_int\t{0}", 1 + (int)_format));
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
			if (cmd.WaitForResponse())
				GetAudioDecodeResp(cmd);
			RaisePropertyChanged("AudioDecodeAvail");

			cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.active_matrix\t" + ((int)_format).ToString());
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
			if (cmd.WaitForResponse())
				GetActiveMatrixResp(cmd);
			_InputChannelMixes.UpdateDelta();
			ChannelMixImage();
		}
		#endregion Internal Methods

		#region Private Methods
		/// <summary>
		/// The input trim control is available only when the source is non-sync, mic, or mic over AES.
		/// </summary>
		private void UpdateInputTrimAvail()
		{
			// Trim is available for MIC, NONSYNC and MIC_AES. The property setter raises a
			// notification only when availability actually flips.
			if (InputSource == InputSources.MIC || InputSource == InputSources.NONSYNC || InputSource == InputSources.MIC_AES)
			{
				InputTrimAvail = true;
			}
			else
			{
				InputTrimAvail = false;
			}
		}
		/// <summary>
		/// Accepts 0 to 3. An out-of-range or unparsable reply is logged, but the value is still
		/// handed to FromAudioDecodes (a failed TryParse leaves it at 0). When that yields INVALID,
		/// the decode falls back to SIMPLE_MATRIX and is written back, followed by active_matrix 0.
		/// Both writes are waited on before the mixes are re-sourced.
		/// </summary>
		private void GetAudioDecodeResp(JSDCommand cmd)
		{
			int i;
			if (!int.TryParse(cmd.Result[0].Trim(), out i) || i < 0 || i > 3)
			{
				// Logs the raw reply and the command text with its trailing carriage return
				// removed.
				JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
			}
			_audioDecode = i.FromAudioDecodes(cmd);
			if (_audioDecode == AudioDecodes.INVALID)
			{
				// Example: a reply that maps to INVALID for FormatDig1 sends config_int 1 with the
				// simple-matrix value, then active_matrix 0 0.
				_audioDecode = AudioDecodes.SIMPLE_MATRIX;

				cmd = new JSDCommand(_auditorium.Connection,
					String.Format("jsd60.sys.config_int\t{0}\t{1}", 1 + (int)_format, _audioDecode.ToAudioDecodes()));
				JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				cmd.WaitForResponse();

				// update active matrix appropriately
				cmd = new JSDCommand(_auditorium.Connection,
					String.Format("jsd60.sys.active_matrix\t{0}\t{1}", (int)_format, _audioDecode == AudioDecodes.ACTIVE_MATRIX ? "1" : "0"));
				JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
				cmd.WaitForResponse();
			}
			// update the channel mixer
			_InputChannelMixes.MixerChannelsSource(_inputSource, _audioDecode);
			RaisePropertyChanged("AudioDecodeSel");
		}

		/// <summary>
		/// A reply of 1 forces ACTIVE_MATRIX, while 0 leaves the decode read earlier unchanged. An
		/// unparsable reply also yields 0 and so changes nothing. No change notification is raised
		/// here.
		/// </summary>
		private void GetActiveMatrixResp(JSDCommand cmd)
		{
			long i;
			if (!long.TryParse(cmd.Result[0].Trim(), out i) || (i != 0 && i != 1))
			{
				JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
			}
			if (i != 0)
				_audioDecode = AudioDecodes.ACTIVE_MATRIX;
		}

		/// <summary>
		/// Needs at least one reply field; an empty reply is logged and nothing changes. The field
		/// is assigned directly rather than through InputSource, so the setter's device write,
		/// status warning and name reset are not triggered. Mixes are re-sourced with the current
		/// decode.
		/// </summary>
		private void GetInputSourceResp(JSDCommand cmd)
		{
			if (cmd.Result.Count > 0)
			{
				_inputSource = cmd.Result[0].Trim().FromInputSources(cmd);
				_InputChannelMixes.MixerChannelsSource(_inputSource, _audioDecode);

				RaisePropertyChanged("MicOverAesAvail");
				RaisePropertyChanged("InputSource");
				RaisePropertyChanged("AudioDecodeAvail");
				IsInputSourceModified();
				UpdateInputTrimAvail();
			}
			else
			{
				JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.MalformedDeviceResponse, cmd.ToCommandString().TrimEnd('\r')));
				return;
			}
		}

		/// <summary>
		/// Reads two fields, mode 0 to 2 and level 0 to 1000. The mode is cast straight to
		/// FaderPresets, so 0 is Off, 1 is Last and 2 is Preset. Out-of-range values are logged but
		/// still stored.
		/// </summary>
		private void GetFaderPresetResp(JSDCommand cmd)
		{
			long i;
			if (!long.TryParse(cmd.Result[0], out i) || i < 0 || i > 2)
			{
				JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
			}
			_faderPreset = (FaderPresets)(int)(i);
			// get the preset level, store and convert
			if (!long.TryParse(cmd.Result[1].Trim(), out _unitPresetLevel) || _unitPresetLevel < 0 || _unitPresetLevel > 1000)
			{
				JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.ParseResultFailed, cmd.Result[1], cmd.ToCommandString().TrimEnd('\r')));
			}
			// The display level is always rederived from the parsed unit value, so the two cannot
			// drift.
			_presetLevel = _unitPresetLevel.FromUnitLong();
			RaisePropertyChanged("FaderPresetSel");
			RaisePropertyChanged("PresetLevel");
		}

		/// <summary>
		/// Accepts 0 to 20000 units; anything outside is logged but kept, then converted for
		/// display.
		/// </summary>
		private void GetSyncDelayResp(JSDCommand cmd)
		{
			// get the sync delay, store and convert
			if (!long.TryParse(cmd.Result[0].Trim(), out _unitInputDelay) || _unitInputDelay < 0 || _unitInputDelay > 20000)
			{
				JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
			}
			_inputDelay = _unitInputDelay.FromUnitLong();
			RaisePropertyChanged("InputDelay");
		}

		/// <summary>
		/// Only a parsed value from 0 to 100 replaces the rate and notifies. Anything else is
		/// logged and the previous rate stays.
		/// </summary>
		private void GetFadeUpTimeResp(JSDCommand cmd)
		{
			int i;
			bool valid = true;
			if (int.TryParse(cmd.Result[0].Trim(), out i))
			{
				// convert to local values
				if (i >= 0 && i <= 100)
				{
					_fadeUpRate = i;
					RaisePropertyChanged("FadeUpRate");
				}
				else
				{
					valid = false;
				}
			}
			else
			{
				valid = false;
			}
			if (!valid)
			{
				JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
			}
		}

		/// <summary>
		/// Same rule as fade-up: values from 0 to 100 are stored, anything else is logged and
		/// ignored.
		/// </summary>
		private void GetFadeDownTimeResp(JSDCommand cmd)
		{
			int i;
			bool valid = true;
			if (int.TryParse(cmd.Result[0].Trim(), out i))
			{
				if (i >= 0 && i <= 100)
				{
					_fadeDownRate = i;
					RaisePropertyChanged("FadeDownRate");
				}
				else
				{
					valid = false;
				}
			}
			else
			{
				valid = false;
			}
			if (!valid)
			{
				JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
			}
		}

		private void GetInputNameResp(JSDCommand cmd)
		{
			if (cmd.Result.Count > 0)
			{
				// Surrounding whitespace is removed before the name is stored.
				_inputName = cmd.Result[0].Trim();
			}
			else
			{
				// the device will respond with an empty string when the input name is empty, so we keep it as a space.
				_inputName = " ";
			}
			RaisePropertyChanged("InputName");
		}

		/// <summary>
		/// Accepts -2400 to 1200 units; anything outside is logged but kept, then converted for
		/// display.
		/// </summary>
		private void GetInputTrimResp(JSDCommand cmd)
		{
			// get the input trim level, store and convert
			if (!long.TryParse(cmd.Result[0].Trim(), out _unitInputTrim) || _unitInputTrim < -2400 || _unitInputTrim > 1200)
			{
				JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
			}
			_inputTrim = _unitInputTrim.FromUnitLong();
			RaisePropertyChanged("InputTrim");
		}

		/// <summary>
		/// Under drive-in, the decode is forced to L_R through AudioDecodeSel, which may also write
		/// it to the device. The mixes are then reset to their defaults again and the image is
		/// recomputed for the new configuration.
		/// </summary>
		public void NotifyChannelConfigurationChange()
		{
			if (_auditorium.Config.ChannelConfig == Config.ChannelConfiguration.chConfigDriveIn)
			{
				AudioDecodeSel = AudioDecodes.L_R;
			}
			_InputChannelMixes.MixerChannelDefualt(_inputSource, _audioDecode);
			RaisePropertyChanged("AudioDecodeAvail");
			ChannelMixImage();
		}

		/// <summary>
		/// Resets every mix to the defaults for the current source and decode, with no device write
		/// here.
		/// </summary>
		public void SetDefaultChannelMix()
		{
			_InputChannelMixes.MixerChannelDefualt(_inputSource, _audioDecode);
		}

		/// <summary>
		/// The channel configuration defaults to 5.1 while no auditorium is assigned. MIC_AES has
		/// no case in either switch, so the previous image is kept. Example: COAX with DPL2 selects
		/// COAX_SIMPLE_MIX, because only ACTIVE_MATRIX picks the active image.
		/// </summary>
		private void ChannelMixImage()
		{
			Config.ChannelConfiguration channelConfig = Config.ChannelConfiguration.ChConfig5_1;

			if (_auditorium != null)
			{
				channelConfig = _auditorium.Config.ChannelConfig;
			}

			if (channelConfig != Config.ChannelConfiguration.chConfigDriveIn)
			{
				switch (_inputSource)
				{
					case InputSources.AES_EBU:
						MixerImage = MixerImages.AES_MIX;
						break;
					case InputSources.COAX:
						MixerImage = (_audioDecode == AudioDecodes.ACTIVE_MATRIX) ? MixerImages.COAX_ACTIVE_MIX : MixerImages.COAX_SIMPLE_MIX;
						break;
					case InputSources.TOSLINK:
						MixerImage = (_audioDecode == AudioDecodes.ACTIVE_MATRIX) ? MixerImages.TOSLINK_ACTIVE_MIX : MixerImages.TOSLINK_SIMPLE_MIX;
						break;
					case InputSources.ANALOG:
						MixerImage = MixerImages.ANALOG_6CHANNEL_MIX;
						break;
					case InputSources.NONSYNC:
						MixerImage = (_audioDecode == AudioDecodes.ACTIVE_MATRIX) ? MixerImages.NONSYNC_ACTIVE_MIX : MixerImages.NONSYNC_SIMPLE_MIX;
						break;
					case InputSources.MIC:
						MixerImage = (_audioDecode == AudioDecodes.ACTIVE_MATRIX) ? MixerImages.MIC_ACTIVE_MIX : MixerImages.MIC_SIMPLE_MIX;
						break;
				}
			}
			else
			{
				switch (_inputSource)
				{
					case InputSources.AES_EBU:
						MixerImage = MixerImages.DRIVE_IN_AES_MIX;
						break;
					case InputSources.COAX:
						MixerImage = (_audioDecode == AudioDecodes.ACTIVE_MATRIX) ? MixerImages.DRIVE_IN_COAX_ACTIVE_MIX : MixerImages.DRIVE_IN_COAX_SIMPLE_MIX;
						break;
					case InputSources.TOSLINK:
						MixerImage = (_audioDecode == AudioDecodes.ACTIVE_MATRIX) ? MixerImages.DRIVE_IN_TOSLINK_ACTIVE_MIX : MixerImages.DRIVE_IN_TOSLINK_SIMPLE_MIX;
						break;
					case InputSources.ANALOG:
						MixerImage = MixerImages.DRIVE_IN_ANALOG_6CHANNEL_MIX;
						break;
					case InputSources.NONSYNC:
						MixerImage = (_audioDecode == AudioDecodes.ACTIVE_MATRIX) ? MixerImages.DRIVE_IN_NONSYNC_ACTIVE_MIX : MixerImages.DRIVE_IN_NONSYNC_SIMPLE_MIX;
						break;
					case InputSources.MIC:
						MixerImage = (_audioDecode == AudioDecodes.ACTIVE_MATRIX) ? MixerImages.DRIVE_IN_MIC_ACTIVE_MIX : MixerImages.DRIVE_IN_MIC_SIMPLE_MIX;
						break;
				}
			}
		}

		/// <summary>
		/// Goes through the InputSource property, so the full setter path runs: mix update, name
		/// reset, image and a possible device write. A source already at its default is a no-op.
		/// </summary>
		private void SetDefaultInputSources()
		{
			switch (_format)
			{
				case Formats.FormatDig1:
					InputSource = InputSources.COAX;
					break;
				case Formats.FormatDig2:
					InputSource = InputSources.TOSLINK;
					break;
				case Formats.FormatDig3:
					InputSource = InputSources.AES_EBU;
					break;
				case Formats.FormatDig4:
					InputSource = InputSources.AES_EBU;
					break;
				case Formats.FormatAnalog1:
					InputSource = InputSources.ANALOG;
					break;
				case Formats.FormatAnalog2:
					InputSource = InputSources.NONSYNC;
					break;
				case Formats.FormatAnalog3:
					InputSource = InputSources.MIC;
					break;
			}
		}

		private void IsInputSourceModified()
		{
			/* EnableInputSourceSelection is true when the current input source differs
			 * from the default input source of the format, otherwise false.
			*/
			InputSources src = InputSources.AES_EBU;
			// This mapping repeats the defaults in the constructor and in SetDefaultInputSources,
			// so all three must change together. LastSelected falls through to AES_EBU.
			switch (_format)
			{
				case Formats.FormatDig1:
					src = InputSources.COAX;
					break;
				case Formats.FormatDig2:
					src = InputSources.TOSLINK;
					break;
				case Formats.FormatDig3:
					src = InputSources.AES_EBU;
					break;
				case Formats.FormatDig4:
					src = InputSources.AES_EBU;
					break;
				case Formats.FormatAnalog1:
					src = InputSources.ANALOG;
					break;
				case Formats.FormatAnalog2:
					src = InputSources.NONSYNC;
					break;
				case Formats.FormatAnalog3:
					src = InputSources.MIC;
					break;
			}
			if (src != _inputSource)
			{
				EnableInputSourceSelection = true;
			}
			else
			{
				EnableInputSourceSelection = false;
			}
		}

		/// <summary>
		/// Uses the InputName property, so a connected, non-deferred unit also receives the name
		/// and a display refresh. MIC_AES has no case and leaves the name unchanged.
		/// </summary>
		private void SetDefualtInputName()
		{
			switch (_inputSource)
			{
				case InputSources.TOSLINK:
					InputName = "TOSLINK";
					break;
				case InputSources.AES_EBU:
					if (_format == Format.Formats.FormatDig3)
						InputName = "Digital 8";
					else if (_format == Format.Formats.FormatDig4)
						InputName = "Option";
					else
						InputName = "AES/EBU";
					break;
				case InputSources.COAX:
					InputName = "COAX1";
					break;
				case InputSources.ANALOG:
					InputName = "Analog 8";
					break;
				case InputSources.NONSYNC:
					InputName = "NON/SYNC";
					break;
				case InputSources.MIC:
					InputName = "MIC";
					break;
			}
		}
		#endregion Private Methods

		#region Properties

		/// <summary>
		/// Only a change to true sends input_mode with the format index, and it does so without
		/// waiting for a reply. Deselecting only notifies.
		/// </summary>
		public bool FormatSelected
		{
			get { return _selected; }
			set
			{
				if (value != _selected)
				{
					_selected = value;
					RaisePropertyChanged("FormatSelected");
					if (value == true && !_auditorium.Config.DeferUnitUpdate)
						if (_auditorium.Connection.Connected)
						{
							JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection,
																			String.Format("jsd60.sys.input_mode\t{0}", (int)_format)));
						}
				}
			}
		}

		public Format.Formats FormatType
		{
			get { return _format; }
		}

		#region Fader Preset
		public ObservableCollection<Format.FaderPresets> FaderPresetsCol
		{
			get { return _faderPresets; }
		}

		/// <summary>
		/// The fader preset command always carries both the mode and the current unit level, so
		/// changing either one resends both.
		/// </summary>
		public Format.FaderPresets FaderPresetSel
		{
			get { return _faderPreset; }
			set
			{
				if (value != _faderPreset)
				{
					_faderPreset = value;
					RaisePropertyChanged("FaderPresetSel");
					if (!_auditorium.Config.DeferUnitUpdate)
						if (_auditorium.Connection.Connected)
						{
							JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection,
								String.Format("jsd60.sys.fader_preset_enable\t{0}\t{1}\t{2}", (int)_format, (int)_faderPreset, _unitPresetLevel)));
						}
				}
			}
		}

		/// <summary>
		/// A notification is raised for any change of the double, but a command is sent only when
		/// the value maps to a different unit long. Two values that convert to the same long do not
		/// resend.
		/// </summary>
		public double PresetLevel
		{
			get { return _presetLevel; }
			set
			{
				if (value != _presetLevel)
				{
					_presetLevel = value;
					RaisePropertyChanged("PresetLevel");
					if (_unitPresetLevel != value.ToUnitLong(1))
					{
						_unitPresetLevel = value.ToUnitLong(1);
						if (!_auditorium.Config.DeferUnitUpdate)
							if (_auditorium.Connection.Connected)
							{
								JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection,
									String.Format("jsd60.sys.fader_preset_enable\t{0}\t{1}\t{2}",
										(int)_format, (int)_faderPreset, _unitPresetLevel)));
							}
					}
				}
			}
		}
		#endregion Fader Preset

		#region Input Delay

		/// <summary>
		/// Same pattern as PresetLevel, converted with ToUnitLong(0).
		/// </summary>
		public double InputDelay
		{
			get { return _inputDelay; }
			set
			{
				if (value != _inputDelay)
				{
					_inputDelay = value;
					RaisePropertyChanged("InputDelay");
					if (_unitInputDelay != value.ToUnitLong(0))
					{
						_unitInputDelay = value.ToUnitLong(0);
						if (!_auditorium.Config.DeferUnitUpdate)
							if (_auditorium.Connection.Connected)
							{
								JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection,
									String.Format("jsd60.sys.sync_delay\t{0}\t{1}", ((int)_format).ToString(), _unitInputDelay.ToString())));
							}
					}
				}
			}
		}
		#endregion Input Delay

        #region Fade up/down times
        /// <summary>
        /// Purely a UI flag here; writing it sends nothing to the device.
        /// </summary>
        public bool FadeUpDownAvail
        {
            get { return _fadeUpDownAvail; }
            set
            {
                if (value != _fadeUpDownAvail)
                {
                    _fadeUpDownAvail = value;
                    RaisePropertyChanged("FadeUpDownAvail");
                }
            }
        }
        #region Fade Up Rate
        /// <summary>
        /// Sent as an int cast, which truncates toward zero: 12.7 goes out as 12, while the stored
        /// double stays 12.7.
        /// </summary>
        public double FadeUpRate
        {
            get { return _fadeUpRate; }
            set
            {
                if (value != _fadeUpRate)
                {
                    _fadeUpRate = value;
                    RaisePropertyChanged("FadeUpRate");
                    if (!_auditorium.Config.DeferUnitUpdate)
                        if (_auditorium.Connection.Connected)
                        {
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection,
                                 String.Format("jsd60.sys.fade_up_time\t{0}\t{1}", ((int)_format).ToString(), ((int)_fadeUpRate).ToString())));
                        }
                }
            }
        }
        #endregion Fade Up Rate

        #region Fade Down Rate
        /// <summary>
        /// Like FadeUpRate, the device receives the truncated int value.
        /// </summary>
        public double FadeDownRate
        {
            get { return _fadeDownRate; }
            set
            {
                if (value != _fadeDownRate)
                {
                    _fadeDownRate = value;
                    RaisePropertyChanged("FadeDownRate");
                    if (!_auditorium.Config.DeferUnitUpdate)
                        if (_auditorium.Connection.Connected)
                        {
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection,
                                String.Format("jsd60.sys.fade_down_time\t{0}\t{1}", ((int)_format).ToString(), (int)_fadeDownRate)));
                        }
                }
            }
        }
        #endregion Fade Down Rate
        #endregion Fade up/down times

        #region Bypass Source
        /// <summary>
        /// Plain setter with no notification and no device write. For FormatAnalog2, the InputTrim
        /// setter changes this value too.
        /// </summary>
        public Format.BypassSources BypassSource
		{
			get { return _bypassSource; }
			set
			{
				_bypassSource = value;
			}
		}
		#endregion Bypass Source

		#region Input Mix
		public InputMixCollection InputChannelMixes
		{
			get { return _InputChannelMixes; }
		}
		#endregion Input Mix

		#region Input Source
		/// <summary>
		/// Turning this off restores the default source through InputSource. That setter calls
		/// IsInputSourceModified, which computes false, equal to the value just stored, so it does
		/// not recurse. Turning it on resets the input name for the current source.
		/// </summary>
		public bool EnableInputSourceSelection
		{
			get { return _enableInputSourceSelection; }
			set
			{
				if (value != _enableInputSourceSelection)
				{
					_enableInputSourceSelection = value;
					RaisePropertyChanged("EnableInputSourceSelection");
					if (value == false)
						SetDefaultInputSources();
					else
						SetDefualtInputName();
				}
			}
		}

		public ObservableCollection<Format.InputSources> InputSourceCol
		{
			get { return _inputSources; }
		}

		/// <summary>
		/// Mixes are re-sourced first, then the selection flag, name, image and trim availability
		/// are recomputed. Because the name reset goes through InputName, a connected unit receives
		/// the new name before the source command. A mixer-settings warning is shown on the status
		/// bar before the source is sent.
		/// </summary>
		public Format.InputSources InputSource
		{
			get
			{
				return _inputSource;
			}
			set
			{
				if (value != _inputSource)
				{
					_inputSource = value;
					_InputChannelMixes.MixerChannelsSource(_inputSource, _audioDecode);
					RaisePropertyChanged("InputSource");
					RaisePropertyChanged("AudioDecodeAvail");
					IsInputSourceModified();
					SetDefualtInputName();
					ChannelMixImage();
					UpdateInputTrimAvail();
					if (!_auditorium.Config.DeferUnitUpdate)
						if (_auditorium.Connection.Connected)
						{
							_auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("WarningMixerSettings"),
								Properties.Resources.mixer_warning_64x64, 8000);

							JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection,
								String.Format("jsd60.sys.input_source\t{0}\t{1}", (int)_format, _inputSource.ToInputSources())));
						}
				}
			}
		}

		/// <summary>
		/// Always true.
		/// </summary>
		public bool InputSourceListBoxAvail
		{
			get { return true; }
		}
		#endregion Input Source

		#region Audio Decode
		public ObservableCollection<Format.AudioDecodes> AudioDecodeCol
		{
			get { return _audioDecodes; }
		}

		/// <summary>
		/// Unlike the source setter, this resets the mixes to their defaults. It then writes
		/// config_int, at index plus one, and active_matrix, which is 1 only for ACTIVE_MATRIX.
		/// AudioDecodeAvail is not raised here because it depends only on the source.
		/// </summary>
		public Format.AudioDecodes AudioDecodeSel
		{
			get { return _audioDecode; }
			set
			{
				if (value != _audioDecode)
				{
					_audioDecode = value;
					// update channel mixes
					_InputChannelMixes.MixerChannelDefualt(_inputSource, _audioDecode);
					RaisePropertyChanged("AudioDecodeSel");
					ChannelMixImage();
					if (!_auditorium.Config.DeferUnitUpdate)
						if (_auditorium.Connection.Connected)
						{
							string s = String.Format("jsd60.sys.config_int\t{0}\t{1}", 1 + (int)_format, _audioDecode.ToAudioDecodes());
							JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, s));

							// update active matrix appropriately
							s = String.Format("jsd60.sys.active_matrix\t{0}\t{1}", (int)_format,
								_audioDecode == AudioDecodes.ACTIVE_MATRIX ? "1" : "0");
							JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, s));
						}
				}
			}
		}

		/// <summary>
		/// True for COAX, TOSLINK, MIC and NONSYNC; false for AES_EBU, ANALOG and MIC_AES.
		/// </summary>
		public bool AudioDecodeAvail
		{
			get
			{
				if (_inputSource == Format.InputSources.COAX
					|| _inputSource == Format.InputSources.TOSLINK
					|| _inputSource == Format.InputSources.MIC
					|| _inputSource == Format.InputSources.NONSYNC)
					return true;
				return false;
			}
		}
		#endregion Audio Decode

		#region Input Type

		/// <summary>
		/// Always true.
		/// </summary>
		public bool InputTypeAvail
		{
			get { return true; }
		}
		#endregion Input Type

		#region InputTrim
		/// <summary>
		/// Input Trim
		/// </summary>
		/// <remarks>
		/// Input trim is the attenuation/boost for the analog signal on the BNC connectors of the JSD-60C. 
		/// The control only applies to the AES-01 slot and the Ch 1-8 I/O. The control has a range of
		/// -24.0dB to +12.0dB.
		/// </remarks>
		public bool InputTrimAvail
		{
			get { return _inputTrimAvail; }
			private set
			{
				if (value != _inputTrimAvail)
				{
					_inputTrimAvail = value;
					RaisePropertyChanged("InputTrimAvail");
				}
			}
		}
		/// <summary>
		/// Same unit-change pattern as PresetLevel, using ToUnitLong(1). For FormatAnalog2, the
		/// bypass source is also derived from the new trim and sent only when it differs. That
		/// check runs even when the unit trim did not change.
		/// </summary>
		public double InputTrim
		{
			get { return _inputTrim; }
			set
			{
				if (value != _inputTrim)
				{
					_inputTrim = value;
					RaisePropertyChanged("InputTrim");
					if (_unitInputTrim != value.ToUnitLong(1))
					{
						_unitInputTrim = _inputTrim.ToUnitLong(1);
						if (!_auditorium.Config.DeferUnitUpdate)
							if (_auditorium.Connection.Connected)
							{
								JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection,
									String.Format("jsd60.sys.input_trim\t{0}\t{1}", ((int)_format).ToString(), _unitInputTrim.ToString())));
							}
					}

					if (_format == Format.Formats.FormatAnalog2)
					{
						// update the surround setting.  This is required per devices and their setup.
						BypassSources bypassSrc = _format.ToBypassSource(_inputTrim);
						if (_bypassSource != bypassSrc)
						{
							_bypassSource = bypassSrc;
							if (!_auditorium.Config.DeferUnitUpdate)
								if (_auditorium.Connection.Connected)
								{
									JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection,
										String.Format("jsd60.sys.bypass_audio_source\t{0}\t{1}", ((int)_format).ToString(), _bypassSource.ToBypassSource())));
								}
						}
					}
				}
			}
		}
		#endregion InputTrim

		#region Input Name
		/// <summary>
		/// Names longer than 13 characters keep their first 13; a 20-character name is cut to 13.
		/// After sending the name, a display refresh command follows so the unit shows it.
		/// </summary>
		public string InputName
		{
			get
			{
				return _inputName;
			}
			set
			{
				if (value != _inputName)
				{
					_inputName = (value.Length > Const.MaxInputName ? value.Remove(Const.MaxInputName) : value.NotNullEmpty());
					RaisePropertyChanged("InputName");
					if (!_auditorium.Config.DeferUnitUpdate)
						if (_auditorium.Connection.Connected)
						{
							string s = String.Format("jsd60.sys.input_name\t{0}\t{1}", ((int)_format).ToString(), _inputName);
							JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, s));
							// update the format name on the display
							s = "jsd60.sys.display_refresh";
							JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, s));
						}
				}
			}
		}
		#endregion Input Name

		/// <summary>
		/// Reports true while no auditorium is assigned, otherwise the unit status.
		/// </summary>
		public bool DI84Installed
		{
			get
			{
				if (_auditorium == null)
					return true;
				return _auditorium.UnitStatus.DI84Installed;
			}
		}

		/// <summary>
		/// Reads the unit's capability, so it requires an assigned auditorium.
		/// </summary>
		public bool MicOverAesAvail
		{
			get { return _auditorium.UnitControl.SupportsMicOverAES; }
		}

		public bool Analog8ChannelAvail
		{
			get { return _auditorium.UnitControl.Supports8ChannelAnalog; }
		}

		public bool AESError
		{
			get { return _aesError; }
			set
			{
				if (_aesError != value)
				{
					_aesError = value;

					RaisePropertyChanged("AESError");
				}
			}
		}

		/// <summary>
		/// The setter ignores its value and only raises a notification, so bindings re-read the
		/// config.
		/// </summary>
		public bool BackSurroundsAvail
		{
			get { return _auditorium.Config.BackSurroundsChannelsAvail; }
			set { RaisePropertyChanged("BackSurroundsAvail"); }
		}

		/// <summary>
		/// Raises a notification only when the image actually changes, so repeated ChannelMixImage
		/// calls do not re-notify.
		/// </summary>
		public MixerImages MixerImage
		{
			get { return _mixerImage; }
			set
			{
				if (value != _mixerImage)
				{
					_mixerImage = value;
					RaisePropertyChanged("MixerImage");
				}
			}
		}
		#endregion Properties
	}
	#endregion Format
}
