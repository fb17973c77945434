/*
 * Reads and writes the controller's text configuration. LoadConfiguration walks the file line by
 * line and keeps only lines whose first two dot- or tab-separated tokens are "jsd60" and "sys". It
 * collects the rest of each such line into the shared cmdParams list, and ProcessFileCommands then
 * picks a Config_ handler by cmdParams[0]. Each handler reads its arguments from set positions in
 * that list and writes them into the Config taken from the auditorium. The list is filled,
 * dispatched and cleared once per line, so handlers only see the current line. SaveConfiguration
 * writes a '#' header, which the loader skips, then the report strings of the auditorium's parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace JSD60Lib
{
    namespace Model
    {


        /// <summary>
        /// Save a loaded jsd-60 configuration to a text file
        /// </summary>
        public class ConfigFile
        {
            /// <summary>
            /// Auditorium passed to the constructor; SaveConfiguration reads its component, network
            /// and configuration reports, and Config_geq_filter reaches the EQ and PEQ data through
            /// it.
            /// </summary>
            private Auditorium _auditorium;
            /// <summary>
            /// Config object that every Config_ handler writes into and that LoadConfiguration
            /// returns; it is taken from the auditorium once, in the constructor.
            /// </summary>
            private Config _config;
            /// <summary>
            /// Stream open only inside SaveConfiguration's using block; WriteFileData writes
            /// through it, so it may only be called while that block runs.
            /// </summary>
            private FileStream _fileStream;
            /// <summary>
            /// Reader for the file being loaded; it stays null until the StreamReader is created,
            /// which lets the catch block in LoadConfiguration tell whether there is anything to
            /// close.
            /// </summary>
            private TextReader _configFile = null;
            /// <summary>
            /// Current raw line of the file being loaded, refreshed by each ReadLine; null marks
            /// the end of the file and ends the loop.
            /// </summary>
            private string _strLine = null;
            /// <summary>
            /// Arguments of the line being processed: index 0 holds the command name and later
            /// indexes its values, with the "jsd60" and "sys" tokens and blank tokens removed.
            /// LoadConfiguration fills it, ProcessFileCommands and the handlers read it, and it is
            /// cleared after each line.
            /// </summary>
            private List<string> cmdParams;


            /// <summary>
            /// Model Configuration File constructor.
            /// </summary>
            public ConfigFile(Auditorium auditorium)
            {
                // Both the auditorium and its Config are kept, so handlers write to _config while
                // saving reads the auditorium's reports.
                _auditorium = auditorium;
                _config = auditorium.Config;
                _configFile = null;
                _strLine = null;
                // The list is created once and reused for every line, cleared between lines
                // instead of reallocated.
                cmdParams = new List<string>();
            }

            /// <summary>
            /// Loads a configuration file
            /// </summary>
            /// <param name="fileName">File Name</param>
            /// <returns></returns>
            public Config LoadConfiguration(string fileName)
            {
                // Set before any line is applied; this method does not set it back to false.
                _config.DeferUnitUpdate = true;
                try
                {
                    // If an exception is thrown in the loop, control jumps straight to the catch
                    // block, which closes the reader, and loading stops at the failing line.
                    _configFile = new StreamReader(fileName);

                    // Priming read before the loop; the matching read at the bottom of the loop
                    // advances to the next line, and a null from either ends the loop.
                    _strLine = _configFile.ReadLine();
                    while (_strLine != null)
                    {
                        // Lines starting with "#" are skipped, which covers the header
                        // SaveConfiguration writes; lines of 12 characters or fewer are also
                        // skipped without being split, so "jsd60.sys.ab" (12 characters) is
                        // ignored while a 13-character line is parsed.
                        if (!_strLine.StartsWith("#") && _strLine.Length > 12)
                        {
                            // split with delimiters configfile.pcm\t100 ms\t200 ms\t50 ms\t50 ms\t32\t32\t32\t32\t32\t32\t32\t32\t32\t32\t32
                            string strBufferTrimmed = _strLine.Trim('\r', '\n');
                            // Splitting on both '.' and tab makes "jsd60.sys.sync_delay\t2\t500"
                            // yield jsd60, sys, sync_delay, 2, 500; a value that contains a dot
                            // therefore arrives as several tokens, which Config_ntp relies on to
                            // rebuild an address.
                            string[] strCmd = strBufferTrimmed.Split(new Char[] {'.', '\t' });
                            // Only system commands are applied; other lines are dropped. A line
                            // with no delimiter gives a one-element array, so strCmd[1] throws and
                            // the catch block ends the load.
                            if (strCmd[0] == "jsd60" && strCmd[1] == "sys")
                            {
                                
                                // nCount++ compares before incrementing, so the test fails for the
                                // tokens at positions 0 and 1 ("jsd60" and "sys") and passes from
                                // position 2 on; in the example above cmdParams becomes
                                // sync_delay, 2, 500.
                                int nCount = 0;
                                foreach (string s in strCmd)
                                {
                                    if (nCount++ > 1)
                                    {
                                        // Empty and blank tokens, such as those from two tabs in a
                                        // row, are dropped rather than stored, so later values
                                        // move down one position instead of leaving a gap.
                                        if (s.Trim() != "")
                                            cmdParams.Add(s);
                                    }
                                }

                                // Called once per matching line, with cmdParams holding only that
                                // line's tokens.
                                ProcessFileCommands();
                            }

                            // Clearing here, after the handler returns, stops one line's values
                            // from being read with the next. Because an exception skips this step,
                            // the catch block can still find the failing command name in
                            // cmdParams[0].
                            cmdParams.Clear();

                        }

                        // Advances the read-ahead; a null from ReadLine at the end of the file
                        // ends the loop.
                        _strLine = _configFile.ReadLine();
                    }


                    // Closes the reader on the normal path; the exception path closes it in the
                    // catch block.
                    _configFile.Close();

                }
                catch (System.Exception)
                {
                    // The null check covers a failure in the StreamReader constructor, for example
                    // a missing file, when no reader exists yet.
                    if (_configFile != null)
                        _configFile.Close();
                    // Logs the command name of the failing line if one was collected, or an empty
                    // name when the failure came before any token was stored, such as when opening
                    // the file fails.
                    JSDDataSource.Instance.LogSystemMessage(string.Format( "Load configuration file error, command '{0}'", cmdParams.Count > 0 ? cmdParams[0] : ""));
                }

                // Returns the same Config object the handlers wrote into, also after an error, so
                // every line applied before the failure keeps its values.
                return _config;
            }

            /// <summary>
            /// Main method to process the file commands
            /// Each command can have multiple parameters separated by tabs
            /// </summary>
            public void ProcessFileCommands()
            {
                // Dispatch on the command name. cmdParams is filled only by LoadConfiguration, so
                // calling this on an empty list throws at cmdParams[0]; names with no case here
                // fall through to the logging default.
                switch (cmdParams[0])
                {
                    case "theater_name":
                        Config_theater_name();
                        break;
                    case "theater_number":
                        Config_theater_number();
                        break;
                    case "auditorium":
                        Config_auditorium();
                        break;
                    case "dcs":
                        Config_dcs();
                        break;
                    case "projector":
                        Config_projector();
                        break;
                    case "automation":
                        Config_automation();
                        break;
                    case "comments":
                        Config_comments();
                        break;
                    case "config_int":
                        // config_int carries a sub-index in cmdParams[1] and its value in
                        // cmdParams[2]: 0 sets the channel layout, 1 to 7 select an audio decode
                        // for a format, 8 chooses parametric or graphic EQ, and any other number
                        // is ignored without a log entry.
                        switch (cmdParams[1].FromIntString("config_int"))
                        {
                            case 0:
                                Config_channel_config();
                                break;
                            case 1:
                            case 2:
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                            case 7:
                                // Sub-indexes 1 to 7 share one handler, which uses the sub-index
                                // itself to choose the format.
                                Config_audio_decode();
                                break;
                            case 8:
                                Config_Use_ParametricEQ();
                                break;
                        }
                        break;
                    case "config_string":
                        Config_config_string();
                        break;
                    case "headroom":
                        Config_headroom();
                        break;
                    case "power_up_input_mode":
                        Config_power_up_input_mode();
                        break;
                    case "ntp":
                        Config_ntp();
                        break;
                    case "snmp":
                        // SNMP lines carry their field name in cmdParams[1]; a field not listed
                        // below is ignored without logging.
                        switch (cmdParams[1])
                        {
                            case "community":
                                Config_community();
                                break;
                            case "contact":
                                Config_contact();
                                break;
                            case "description":
                                Config_description();
                                break;
                            case "location":
                                Config_location();
                                break;
                        }
                        break;
                    case "channel_delay":
                        Config_channel_delay();
                        break;
                    case "fader_preset_enable":
                        Config_fader_preset_enable();
                        break;
                    case "input_source":
                        Config_input_source();
                        break;
                    case "sync_delay":
                        Config_sync_delay();
                        break;
                    case "input_name":
                        Config_input_name();
                        break;
                    case "input_trim":
                        Config_input_trim();
                        break;
                    case "input_mix":
                        Config_input_mix();
                        break;
                    case "fade_up_time":
                        Config_fade_up_time();
                        break;
                    case "fade_down_time":
                        Config_fade_down_time();
                        break;
                    case "channel_name":
                        Config_channel_name();
                        break;
                    case "channel_output_trim":
                        Config_channel_output_trim();
                        break;
                    case "channel_mute":
                        Config_channel_mute();
                        break;
                    case "channel_phase":
                        Config_channel_phase();
                        break;
                    case "channel_filter_type":
                        Config_channel_filter_type();
                        break;
                    case "channel_lpf":
                        Config_channel_lpf();
                        break;
                    case "channel_hpf":
                        Config_channel_hpf();
                        break;
                    case "xofilter":
                        Config_xofilter();
                        break;
                    case "channel_output_trim_low":
                        Config_channel_output_trim_low();
                        break;
                    case "channel_output_trim_high":
                        Config_channel_output_trim_high();
                        break;
                    case "channel_delay_low":
                        Config_channel_delay_low();
                        break;
                    case "channel_delay_high":
                        Config_channel_delay_high();
                        break;
                    case "channel_mute_low":
                        Config_channel_mute_low();
                        break;
                    case "channel_mute_high":
                        Config_channel_mute_high();
                        break;
                    case "channel_phase_low":
                        Config_channel_phase_low();
                        break;
                    case "channel_phase_high":
                        Config_channel_phase_high();
                        break;
                    case "eq":
                        Config_eq();
                        break;
                    case "eq_f":
                        Config_eq_f();
                        break;
                    case "eq_q":
                        Config_eq_q();
                        break;
                    case "geq_filter":
                        Config_geq_filter();
                        break;
                    case "blu_link_assign":
                        Config_BluLink_AssignChannels();
                        break;
                    case "blu_link_monitor_name":
                        Config_BluLink_MonitorName();
                        break;
                    case "blu_link_monitor_slot":
                        Config_BluLink_MonitorSlot();
                        break;
                    case "blu_link_monitor_select":
                        Config_BluLink_MonitorSelect();
                        break;
                    case "active_matrix":
                    case "host":
                    case "ip":
                    case "mask":
                    case "gateway":
                    case "tz":
                    case "community":
                    case "biamp":
                    case "fader_disable":
                    case "rta_gain":
                    case "rta_decay":
                    case "bar_x":
                    case "bar_source":
                    case "bar_color":
                    case "bar_label":
                    case "bar_label_x":
                        // These commands are recognised and not applied, so they do not produce
                        // the "not processed" log entry of the default case.
                        break;   // ignore all this ip stuff
                    default:
                        // The message format comes from the resource manager under
                        // "ConfigCmdNotProcessed", with the unknown command name inserted; loading
                        // carries on with the next line.
                        JSDDataSource.Instance.LogSystemMessage( string.Format(JSDDataSource.Instance.resourceManager.GetString( "ConfigCmdNotProcessed"), cmdParams[0]));
                        break;
                }
            }

            #region BluLink

            /// <summary>
            /// Applies a blu_link_assign line: one BLUlink channel per source channel, taken from
            /// cmdParams[1] onward in source order.
            /// </summary>
            private void Config_BluLink_AssignChannels()
            {
                // The line must carry one value per source channel plus the command name: with N
                // source channels, at least N + 1 entries; a shorter line changes nothing.
                if (cmdParams.Count >= _config.BluLink.BLUlinkSourceChannelCol.Count + 1)
                {
                    // Set for the duration of the writes and cleared once the loop ends.
                    _config.BluLink.LoadingParamters = true;

                    // Source i takes cmdParams[i + 1], because index 0 is the command name; values
                    // past the last source are ignored.
                    for (int i = 0; i < _config.BluLink.BLUlinkSourceChannelCol.Count; i++)
                        _config.BluLink.BLUlinkSourceChannelCol[i].BlulinkChannel = cmdParams[i + 1].FromBluLinkUnitValue();

                    _config.BluLink.LoadingParamters = false;
                }
            }

            /// <summary>
            /// Sets a monitor's name from cmdParams[2]; the monitor number in cmdParams[1] is used
            /// directly as the index into BLUlinkMonitorCol.
            /// </summary>
            private void Config_BluLink_MonitorName()
            {
                int mon;
                // Needs the command, the monitor number and the name; with fewer entries, or a
                // monitor number that does not parse, nothing changes.
                if (cmdParams.Count >= 3)
                    if (int.TryParse(cmdParams[1], out mon))
                        _config.BluLink.BLUlinkMonitorCol[mon].Name = cmdParams[2];
            }

            /// <summary>
            /// Same layout as the name command, with cmdParams[2] converted by FromBluLinkUnitValue
            /// into the monitor's slot.
            /// </summary>
            private void Config_BluLink_MonitorSlot()
            {
                int mon;
                if (cmdParams.Count >= 3)
                    if (int.TryParse(cmdParams[1], out mon))
                    {
                        // The slot write is bracketed by LoadingParamters just as the channel
                        // assignment is.
                        _config.BluLink.LoadingParamters = true;
                        _config.BluLink.BLUlinkMonitorCol[mon].Slot = cmdParams[2].FromBluLinkUnitValue();
                        _config.BluLink.LoadingParamters = false;
                    }
            }

            /// <summary>
            /// Unlike the other BLUlink handlers, this one always assigns a value: a missing or
            /// non-numeric selection resets the output selection to 0.
            /// </summary>
            private void Config_BluLink_MonitorSelect()
            {
                int mon;
                if (cmdParams.Count >= 2)
                {
                    if (int.TryParse(cmdParams[1], out mon))
                    {
                        _config.BluLink.BluLinkMonitorOutSelection = mon;
                    }
                    else
                    {
                        _config.BluLink.BluLinkMonitorOutSelection = 0;
                    }
                }
                else
                {
                    _config.BluLink.BluLinkMonitorOutSelection = 0;
                }

            }

            #endregion BluLink

            /// <summary>
            /// Theater Name, usually the Theater UID
            /// </summary>
            private void Config_theater_name()
            {
                // A theater-info command with no value, after blank tokens were dropped, sets the
                // field to an empty string rather than keeping the previous one; the five handlers
                // that follow work the same way.
                if (cmdParams.Count >= 2)
                    _config.TheaterInfo.TheaterName = cmdParams[1];
                else
                    _config.TheaterInfo.TheaterName = ""; 
            }

            /// <summary>
            /// Theater number
            /// </summary>
            private void Config_theater_number()
            {
                if (cmdParams.Count >= 2)
                    _config.TheaterInfo.TheaterNumber = cmdParams[1];
                else
                    _config.TheaterInfo.TheaterNumber = "";
            }

            /// <summary>
            /// Auditorium Number
            /// </summary>
            private void Config_auditorium()
            {
                if (cmdParams.Count >= 2)
                    _config.TheaterInfo.ScreenNumber = cmdParams[1];
                else
                    _config.TheaterInfo.ScreenNumber = ""; 
            }

            /// <summary>
            /// Digital content server information
            /// </summary>
            private void Config_dcs()
            {
                if (cmdParams.Count >= 2)
                    _config.TheaterInfo.DigitalServer = cmdParams[1];
                else
                    _config.TheaterInfo.DigitalServer = ""; 
            }

            /// <summary>
            /// Projector model information
            /// </summary>
            private void Config_projector()
            {
                if (cmdParams.Count >= 2)
                    _config.TheaterInfo.ProjectorModel = cmdParams[1];
                else
                    _config.TheaterInfo.ProjectorModel = ""; 
            }

            /// <summary>
            /// Automation system information
            /// </summary>
            private void Config_automation()
            {
                if (cmdParams.Count >= 2)
                    _config.TheaterInfo.AutomationSystem = cmdParams[1];
                else
                    _config.TheaterInfo.AutomationSystem = ""; 
            }

            /// <summary>
            /// Theater and auditorium comments field
            /// </summary>
            private void Config_comments()
            {
                if (cmdParams.Count >= 2)
                    _config.TheaterInfo.Comments = cmdParams[1];
                else
                    _config.TheaterInfo.Comments = ""; 
            }

            /// <summary>
            /// Channel Configuration
            /// </summary>
            private void Config_channel_config()
            {
                // The value sits at cmdParams[2] because cmdParams[1] holds the config_int
                // sub-index 0; a result of INVALID leaves the current layout unchanged.
                Config.ChannelConfiguration channelConfig = cmdParams[2].FromChannelConfig();
                if (channelConfig != Config.ChannelConfiguration.INVALID)
                    _config.ChannelConfig = channelConfig;
            }

            /// <summary>
            /// Audio decode for all input formats
            /// 6 channel and 7.1 channel decode are supported
            /// </summary>
            private void Config_audio_decode()
            {
                // analog, digital8, prologic, DD, DD EX, DTS, DTS ES, DTS ES DISC, DTS ES MATRIX, DTS Express, SDDS, DSD, PCM, UNKONWN
                int format = cmdParams[1].FromIntString("audio_decode");  // some formats not supported yet (analog fallback & no sound), defaulton load analog
                format -= 1; // command string index starts at 1, strip 1 to index into array
                // Example: "config_int\t3\t..." gives sub-index 3, so format becomes 2 and
                // FormatsCol[2] receives the decode parsed from cmdParams[2]; any result outside 0
                // to UNKNOWN after the shift is ignored.
                if (format >= 0 && format <= (int)Format.AudioFormat.UNKNOWN)
                    _config.FormatsCol[format].AudioDecodeSel = cmdParams[2].FromAudioDecodes();
            }

            /// <summary>
            /// Parametric Equalizer or graphic equalizer
            /// </summary>
            private void Config_Use_ParametricEQ()
            {
                // Sub-index 8 of config_int; the boolean in cmdParams[2] chooses parametric EQ,
                // and SaveConfiguration uses the same flag to pick which EQ section to write.
                _config.ParametricEQ = cmdParams[2].FromUnitBoolString();
            }

            /// <summary>
            /// JSD-60 configuration information
            /// Description: FPGA Configuration Data: build id, Factory test mode enable, backup FPGA image loading enables, 
            /// Flash page write  protect,  BIAMP MIDI enable, reserved 
            /// </summary>
            private void Config_config_string()
            {
                // The config_string line is accepted but nothing in it is applied.
                return;
            }

            /// <summary>
            /// The headroom or unity gain in dB
            /// </summary>
            private void Config_headroom()
            {
                long headroom;
                // The headroom only changes when cmdParams[1] parses as a whole number;
                // FromUnitLong then converts the file's integer to the value stored in Config.
                if (long.TryParse(cmdParams[1], out headroom))
                    _config.Headroom = headroom.FromUnitLong();
            }

            /// <summary>
            /// Power up input mode
            /// </summary>
            private void Config_power_up_input_mode()
            {
                // cmdParams[1] is converted by FromFormatIntString into the power-on format, with
                // the command name passed as its label.
                _config.PowerOnFormat = cmdParams[1].FromFormatIntString("power_up_input_mode");
            }

            /// <summary>
            /// Network Time IP Address
            /// </summary>
            private void Config_ntp()
            {
                if (cmdParams.Count >= 5)
                    _config.NtpIpAddress = cmdParams[1] + '.' + cmdParams[2] + '.' + cmdParams[3] + '.' + cmdParams[4];
            }

            /// <summary>
            /// SNMP Community information
            /// </summary>
            private void Config_community()
            {
                // cmdParams[1] is "community", cmdParams[2] chooses read or write and cmdParams[3]
                // holds the string; any other word in cmdParams[2] changes nothing.
                if (cmdParams[2] == "write")
                    _config.SNMP_CommunityWrite = cmdParams[3];
                else if (cmdParams[2] == "read")
                    _config.SNMP_CommunityRead = cmdParams[3];
            }

            /// <summary>
            /// SNMP Contact information
            /// </summary>
            private void Config_contact()
            {
                // The value is at cmdParams[2] because cmdParams[1] holds the SNMP field name; the
                // description and location handlers below use the same layout.
                _config.SNMP_Contact = cmdParams[2];
            }

            /// <summary>
            /// SNMP Description information
            /// </summary>
            private void Config_description()
            {
                _config.SNMP_Description = cmdParams[2];
            }

            /// <summary>
            /// SNMP Location information
            /// </summary>
            private void Config_location()
            {
                _config.SNMP_Location = cmdParams[2];
            }

            /// <summary>
            /// Channel surround delays
            /// </summary>
            private void Config_channel_delay()
            {
                // Sets a surround delay shared by a pair of channels, chosen by the channel named
                // in cmdParams[1].
                int channelIndex = cmdParams[1].FromChannelIntString("channel_surround_delay");

                long unitDelay;
                if (channelIndex != (int)Channel.ChannelIds.INVALID)
                {
                    // The range 0 to 15000 is checked on the raw integer from the file, before
                    // FromUnitLong converts it; a value that fails to parse or lies outside is
                    // ignored.
                    if (long.TryParse(cmdParams[2], out unitDelay) && (unitDelay >= 0 && unitDelay <= 15000))
                    {
                        double delay = unitDelay.FromUnitLong();
                        // Only the LS/RS and BSL/BSR pairs are stored, and each pair has one
                        // field, so when both channels of a pair appear the later line wins; other
                        // channels are ignored.
                        switch (channelIndex)
                        {
                            case (int)Channel.ChannelIds.LS:   
                            case (int)Channel.ChannelIds.RS:
                                _config.FormatsCol.SurroundDelayLsRs = delay;
                                break;
                            case (int)Channel.ChannelIds.BSL:
                            case (int)Channel.ChannelIds.BSR:
                                _config.FormatsCol.SurroundDelayBslBsr = delay;
                                break;
                        }
                    }
                }
            }

            /// <summary>
            /// Fader Preset Enavle
            /// Auto power up knob is on, fade on/off buttons present (enabled)
            /// On - always fada on, once loaded
            /// Off - always fade off
            /// Loadsetting - fade on at input load, off at settings load
            /// </summary>
            private void Config_fader_preset_enable()
            {
                // Unlike the audio decode handler, the format index here is used without
                // subtracting one, so "fader_preset_enable\t0\t..." writes FormatsCol[0].
                int formatIndex = cmdParams[1].FromIntString("fader_preset_enable");
                // cmdParams[2] goes through Convert.ToInt32, which throws on text that is not a
                // number; the exception ends the whole load in LoadConfiguration's catch block,
                // before the level is read.
                if (formatIndex >= 0 && formatIndex <= (int)Format.AudioFormat.UNKNOWN)
                    _config.FormatsCol[formatIndex].FaderPresetSel = (Format.FaderPresets)Convert.ToInt32( cmdParams[2]);

                long unitLevel;
                // The preset level is checked on its own: its raw value must parse and lie in 0 to
                // 1000, otherwise only the preset selection from the line above is applied.
                if (formatIndex >= 0 && formatIndex <= (int)Format.AudioFormat.UNKNOWN)
                    if (long.TryParse(cmdParams[3], out unitLevel) && (unitLevel >= 0 && unitLevel <= 1000))
                        _config.FormatsCol[formatIndex].PresetLevel = unitLevel.FromUnitLong();
            }

            /// <summary>
            /// Input Source, which XILINX port is selected
            /// </summary>
            private void Config_input_source()
            {
                // cmdParams[2] is converted by FromInputSources; an index outside 0 to UNKNOWN
                // leaves every format unchanged.
                int formatIndex = cmdParams[1].FromIntString("input_source");
                if (formatIndex >= 0 && formatIndex <= (int)Format.AudioFormat.UNKNOWN)
                    _config.FormatsCol[formatIndex].InputSource = cmdParams[2].FromInputSources();
            }

            /// <summary>
            /// Sync Delay value for input
            /// </summary>
            private void Config_sync_delay()
            {
                long unitDelay;
                int formatIndex = cmdParams[1].FromIntString("sync_delay");
                // Raw sync delays from 0 to 20000 are converted with FromUnitLong and stored;
                // out-of-range or non-numeric values are skipped.
                if (formatIndex >= 0 && formatIndex <= (int)Format.AudioFormat.UNKNOWN)
                    if (long.TryParse(cmdParams[2], out unitDelay) && (unitDelay >= 0 && unitDelay <= 20000))
                        _config.FormatsCol[formatIndex].InputDelay = unitDelay.FromUnitLong();
            }

            /// <summary>
            /// Input name
            /// </summary>
            private void Config_input_name()
            {
                // The name is the single token after the index; any text after a dot or tab in the
                // file lands in later tokens, which this handler does not read.
                int formatIndex = cmdParams[1].FromIntString("input_name");
                if (formatIndex >= 0 && formatIndex <= (int)Format.AudioFormat.UNKNOWN)
                    _config.FormatsCol[formatIndex].InputName = cmdParams[2];
            }

            /// <summary>
            /// Analog input trim
            /// </summary>
            private void Config_input_trim()
            {
                long unitTrim;
                // Raw trim values from -2400 to 1200 are converted with FromUnitLong and stored;
                // anything else is skipped.
                int formatIndex = cmdParams[1].FromIntString("input_trim");
                if (formatIndex >= 0 && formatIndex <= (int)Format.AudioFormat.UNKNOWN)
                    if (long.TryParse(cmdParams[2], out unitTrim) && (unitTrim >= -2400 && unitTrim <= 1200))
                        _config.FormatsCol[formatIndex].InputTrim = unitTrim.FromUnitLong();
            }

            /// <summary>
            /// Bypass audio sources to the mixes
            /// Source can be audio inputs, microphone, or no source (none)
            /// </summary>
            private void Config_bypass_audio_source()
            {
                // Sets a format's bypass source from cmdParams[2] through FromBypassSource, with
                // the same index position and label as the input trim handler.
                int formatIndex = cmdParams[1].FromIntString("input_trim");
                if (formatIndex >= 0 && formatIndex <= (int)Format.AudioFormat.UNKNOWN)
                    _config.FormatsCol[formatIndex].BypassSource = cmdParams[2].FromBypassSource("input_trim");
            }


            /// <summary>
            /// Mix input channels,aes input channels 1-8, analog input channels 1-6 and microphone channels L-R
            /// </summary>
            private void Config_input_mix()
            {
               // An input_mix line sets, for one format and one output channel, the level of every
               // input feeding that channel.
               int formatIndex = cmdParams[1].FromIntString("input_name");
               if (formatIndex >= 0 && formatIndex <= (int)Format.AudioFormat.UNKNOWN)
               {
                   int channelMixCount = (int)Format.ChannelCounts.TEN; //LEFT, RIGHT, CENTER, SURR LEFT, SURR RIGHT, SL, SR, BSL, BSR, LFE  
                   // cmdParams[2] names the output channel that this mix row belongs to.
                   int channelIndex = cmdParams[2].FromUnitChannelId();
                   // The line must hold 19 entries: the command, the format index, the channel,
                   // eight AES values, six analog values and two microphone values (1 + 1 + 1 + 8
                   // + 6 + 2 = 19); a shorter line is ignored as a whole.
                   if (channelIndex >= 0 && channelIndex <= channelMixCount && cmdParams.Count >= 19)
                   {
                        // Positions 3 to 10 are AES inputs 1 to 8; each value is converted with
                        // the command name as the FromIntString label.
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].Aes1 = cmdParams[3].FromIntString(cmdParams[0]);
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].Aes2 = cmdParams[4].FromIntString(cmdParams[0]);
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].Aes3 = cmdParams[5].FromIntString(cmdParams[0]);
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].Aes4 = cmdParams[6].FromIntString(cmdParams[0]);
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].Aes5 = cmdParams[7].FromIntString(cmdParams[0]);
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].Aes6 = cmdParams[8].FromIntString(cmdParams[0]);
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].Aes7 = cmdParams[9].FromIntString(cmdParams[0]);
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].Aes8 = cmdParams[10].FromIntString(cmdParams[0]);
                       
                        // Positions 11 to 16 are analog inputs 1 to 6.
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].Analog1 = cmdParams[11].FromIntString(cmdParams[0]);
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].Analog2 = cmdParams[12].FromIntString(cmdParams[0]);
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].Analog3 = cmdParams[13].FromIntString(cmdParams[0]);
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].Analog4 = cmdParams[14].FromIntString(cmdParams[0]);
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].Analog5 = cmdParams[15].FromIntString(cmdParams[0]);
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].Analog6 = cmdParams[16].FromIntString(cmdParams[0]);
                   
                        // Positions 17 and 18 are the left and right microphone inputs.
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].NSMicLeft    = cmdParams[17].FromIntString(cmdParams[0]);
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].NSMicRight   = cmdParams[18].FromIntString(cmdParams[0]);
                        // Called only after all sixteen inputs are set, so the channel names are
                        // derived from the finished mix row.
                        _config.FormatsCol[formatIndex].InputChannelMixes[channelIndex].SetChannelNames();
                   }
               }
            }

            /// <summary>
            /// Fade Up Time
            /// </summary>
            private void Config_fade_up_time()
            {
                int formatIndex = cmdParams[1].FromIntString("fade_up_time");
                int rate;
                // Fade up rates from 0 to 100 are accepted; the fade down handler below requires
                // only that the value parses.
                if (formatIndex >= 0 && formatIndex <= (int)Format.AudioFormat.UNKNOWN)
                    if (int.TryParse(cmdParams[2], out rate) && (rate >= 0 && rate <= 100))
                        _config.FormatsCol[formatIndex].FadeUpRate = rate;
            }

            /// <summary>
            /// Fade Down Time
            /// </summary>
            private void Config_fade_down_time()
            {
                int formatIndex = cmdParams[1].FromIntString("fade_down_time");
                int rate;
                if (formatIndex >= 0 && formatIndex <= (int)Format.AudioFormat.UNKNOWN)
                    if (int.TryParse(cmdParams[2], out rate))
                        _config.FormatsCol[formatIndex].FadeDownRate = rate;
            }


            /// <summary>
            /// Channel name, must be in list provided in SMPTE speaker assignment channels
            /// </summary>
            private void Config_channel_name()
            {
                // The channel id from cmdParams[1] indexes ChannelsCol directly; INVALID leaves
                // all names unchanged.
                int channelId = cmdParams[1].FromChannelIntString("channel_name");
                if (channelId != (int)Channel.ChannelIds.INVALID)
                    _config.ChannelsCol[channelId].Name = cmdParams[2];
            }

            /// <summary>
            /// Channel output trim gain, ingnored if crossover enabled
            /// </summary>
            private void Config_channel_output_trim()
            {
                // Raw gains from -2400 to 600 are converted with FromUnitLong and stored; other
                // values are skipped.
                long gain;
                int channelId = cmdParams[1].FromChannelIntString("channel_output_trim");
                if (channelId != (int)Channel.ChannelIds.INVALID)
                    if (long.TryParse(cmdParams[2], out gain) && (gain >= -2400 && gain <= 600))
                        _config.ChannelsCol[channelId].Gain = gain.FromUnitLong();
            }

            /// <summary>
            /// Channel Mute State
            /// </summary>
            private void Config_channel_mute()
            {
                int channelId = cmdParams[1].FromChannelIntString("channel_mute");
                if (channelId != (int)Channel.ChannelIds.INVALID)
                    _config.ChannelsCol[channelId].Invert = (Convert.ToInt32( cmdParams[2]) > 0) ? true : false;  //yes it's hacked, even though this function set channel "invert"
            }

            /// <summary>
            /// Channel Phase Invert
            /// </summary>
            private void Config_channel_phase()
            {
                // A value above 0 clears Invert, and 0 or a negative value sets it;
                // Convert.ToInt32 throws on non-numeric text, which ends the load.
                int channelId = cmdParams[1].FromChannelIntString("channel_phase");
                if (channelId != (int)Channel.ChannelIds.INVALID)
                    _config.ChannelsCol[channelId].Invert = (Convert.ToInt32(cmdParams[2]) > 0) ? false : true;
            }

            /// <summary>
            /// Channel filter type, none, 2nd order filter or XO
            /// </summary>
            private void Config_channel_filter_type()
            {
                // The integer in cmdParams[2] is cast straight to FilterTypes.
                int channelId = cmdParams[1].FromChannelIntString("channel_filter_type");
                if (channelId != (int)Channel.ChannelIds.INVALID)
                    _config.ChannelsCol[channelId].ChannelFilter.FilterType = (ChannelFilter.FilterTypes)cmdParams[2].FromIntString("channel_filter_type");
            }

            /// <summary>
            /// Channel Low Pass Filter
            /// </summary>
            private void Config_channel_lpf()
            {
                // Low-pass settings arrive as a key in cmdParams[2] ("f", "q" or "a") and a raw
                // value in cmdParams[3]; an unknown key is ignored.
                int channelId = cmdParams[1].FromChannelIntString("channel_channel_lpf");
                if (channelId != (int)Channel.ChannelIds.INVALID)
                {
                    switch (cmdParams[2])
                    {
                        case "f":      // frequency
                            long unitFreq;
                            int freq;
                            if (long.TryParse(cmdParams[3], out unitFreq))
                            {
                                // The converted frequency is cast to int, dropping any fraction,
                                // then compared with the channel filter's own limits; an
                                // out-of-range value leaves the current setting.
                                freq = (int)unitFreq.FromUnitLong();
                                if (freq >= _config.ChannelsCol[channelId].ChannelFilter.LPFreqMin && freq <= _config.ChannelsCol[channelId].ChannelFilter.LPFreqMax)
                                    _config.ChannelsCol[channelId].ChannelFilter.LPFreq = freq;
                            }
                            break;
                        case "q":      // Q
                            long unitQ;
                            double q;
                            if (long.TryParse(cmdParams[3], out unitQ))
                            {
                                q = unitQ.FromUnitLong();
                                // Q and gain follow the same pattern as frequency but keep the
                                // converted value as a double.
                                if (q >= _config.ChannelsCol[channelId].ChannelFilter.LPFQMin && q <= _config.ChannelsCol[channelId].ChannelFilter.LPFQMax)
                                    _config.ChannelsCol[channelId].ChannelFilter.LPFQ = q;
                            }
                            break;
                        case "a":      // gain
                            long unitGain;
                            double gain;
                            if (long.TryParse(cmdParams[3], out unitGain))
                            {
                                gain = unitGain.FromUnitLong();
                                if (gain >= _config.ChannelsCol[channelId].ChannelFilter.LPFGainMin && gain <= _config.ChannelsCol[channelId].ChannelFilter.LPFGainMax)
                                    _config.ChannelsCol[channelId].ChannelFilter.LPFGain = gain;
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Channel High Pass Filter
            /// </summary>
            private void Config_channel_hpf()
            {
                // Same key and limit scheme as the low-pass handler, writing the high-pass fields.
                int channelId = cmdParams[1].FromChannelIntString("channel_channel_hpf");
                if (channelId != (int)Channel.ChannelIds.INVALID)
                {
                    switch (cmdParams[2])
                    {
                        case "f":      // frequency
                            long unitFreq;
                            int freq;
                            if (long.TryParse(cmdParams[3], out unitFreq))
                            {
                                freq = (int)unitFreq.FromUnitLong();
                                if (freq >= _config.ChannelsCol[channelId].ChannelFilter.HPFreqMin && freq <= _config.ChannelsCol[channelId].ChannelFilter.HPFreqMax)
                                    _config.ChannelsCol[channelId].ChannelFilter.HPFreq = freq;
                            }
                            break;
                        case "q":      // Q
                            long unitQ;
                            double q;
                            if (long.TryParse(cmdParams[3], out unitQ))
                            {
                                q = unitQ.FromUnitLong();
                                if (q >= _config.ChannelsCol[channelId].ChannelFilter.HPFQMin && q <= _config.ChannelsCol[channelId].ChannelFilter.HPFQMax)
                                    _config.ChannelsCol[channelId].ChannelFilter.HPFQ = q;
                            }
                            break;
                        case "a":      // gain
                            long unitGain;
                            double gain;
                            if (long.TryParse(cmdParams[3], out unitGain))
                            {
                                gain = unitGain.FromUnitLong();
                                if (gain >= _config.ChannelsCol[channelId].ChannelFilter.HPFGainMin && gain <= _config.ChannelsCol[channelId].ChannelFilter.HPFGainMax)
                                    _config.ChannelsCol[channelId].ChannelFilter.HPFGain = gain;
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Speaker crossover or XOVER filter
            /// </summary>
            private void Config_xofilter()
            {
                // Crossover lines carry the channel in cmdParams[1], a filter number in
                // cmdParams[2], a key in cmdParams[3] and the value in cmdParams[4].
                int speakerIndex = cmdParams[1].FromChannelIntString("xofilter");

                if (speakerIndex != (int)Channel.ChannelIds.INVALID)
                {
                    int subFilter = cmdParams[2].FromIntString("xofilter");

                    // Numbers 0 to 2 write the low band (BandCol[0]) and 4 to 8 the high band
                    // (BandCol[2]); 3 and any other number are ignored. Unlike the output trim and
                    // delay handlers, no range check is made here before storing.
                    switch (subFilter)
                    {
                        // Only the frequency of the low-pass filter is read from the file.
                        case 0:      // low pass filter
                            switch (cmdParams[3])
                            {
                                case "f": _config.CrossoverCol[speakerIndex].BandCol[0].LPFreq = cmdParams[4].FromUnitIntString("xofilter"); break; // frequency
                            }
                            break;

                        case 1:      // peak EQ fitler 1
                            switch (cmdParams[3])
                            {
                                case "f": _config.CrossoverCol[speakerIndex].BandCol[0].PEQFreq_1 = cmdParams[4].FromUnitIntString("xofilter"); break;   // frequency
                                case "a": _config.CrossoverCol[speakerIndex].BandCol[0].PEQGain_1 = cmdParams[4].FromUnitDoubleString("xofilter"); break;     // gain
                                case "q": _config.CrossoverCol[speakerIndex].BandCol[0].PEQQ_1 = cmdParams[4].FromUnitDoubleString("xofilter"); break;        // Q
                            }
                            break;

                        case 2:      // peak EQ filter 2
                            switch (cmdParams[3])
                            {
                                case "f": _config.CrossoverCol[speakerIndex].BandCol[0].PEQFreq_2 = cmdParams[4].FromUnitIntString("xofilter"); break;   // frequency
                                case "a": _config.CrossoverCol[speakerIndex].BandCol[0].PEQGain_2 = cmdParams[4].FromUnitDoubleString("xofilter"); break;     // gain
                                case "q": _config.CrossoverCol[speakerIndex].BandCol[0].PEQQ_2 = cmdParams[4].FromUnitDoubleString("xofilter"); break;        // Q
                            }
                            break;

                        // Likewise only the high-pass frequency is read for the high band.
                        case 4:      // High pass filter
                            switch (cmdParams[3])
                            {
                                case "f": _config.CrossoverCol[speakerIndex].BandCol[2].HPFreq = cmdParams[4].FromUnitIntString("xofilter"); break; // frequency
                            }    
                            break;

                        case 5:      // peak EQ filter 1
                            switch (cmdParams[3])
                            {
                                case "f": _config.CrossoverCol[speakerIndex].BandCol[2].PEQFreq_1 = cmdParams[4].FromUnitIntString("xofilter"); break;   // frequency
                                case "a": _config.CrossoverCol[speakerIndex].BandCol[2].PEQGain_1 = cmdParams[4].FromUnitDoubleString("xofilter"); break;     // gain
                                case "q": _config.CrossoverCol[speakerIndex].BandCol[2].PEQQ_1 = cmdParams[4].FromUnitDoubleString("xofilter"); break;        // Q
                            }
                            break;

                        case 6:      // peak EQ filter 2
                            switch (cmdParams[3])
                            {
                                case "f": _config.CrossoverCol[speakerIndex].BandCol[2].PEQFreq_2 = cmdParams[4].FromUnitIntString("xofilter"); break;      // frequency
                                case "a": _config.CrossoverCol[speakerIndex].BandCol[2].PEQGain_2 = cmdParams[4].FromUnitDoubleString("xofilter"); break;   // gain
                                case "q": _config.CrossoverCol[speakerIndex].BandCol[2].PEQQ_2 = cmdParams[4].FromUnitDoubleString("xofilter"); break;      // Q
                            }
                            break;

                        // The HEQ and shelf filters use "s" for slope where the peak filters use
                        // "q".
                        case 7:      // HEQ filter
                            switch (cmdParams[3])
                            {
                                case "f": _config.CrossoverCol[speakerIndex].BandCol[2].HEQFreq = cmdParams[4].FromUnitIntString("xofilter"); break;       // frequency
                                case "a": _config.CrossoverCol[speakerIndex].BandCol[2].HEQGain = cmdParams[4].FromUnitDoubleString("xofilter"); break;     // gain
                                case "s": _config.CrossoverCol[speakerIndex].BandCol[2].HEQSlope = cmdParams[4].FromUnitDoubleString("xofilter"); break;    // slope
                            }
                            break;

                        case 8:      // Shelf EQ fitler 2
                            switch (cmdParams[3])
                            {
                                case "f": _config.CrossoverCol[speakerIndex].BandCol[2].SEQFreq = cmdParams[4].FromUnitIntString("xofilter"); break;     // frequency
                                case "a": _config.CrossoverCol[speakerIndex].BandCol[2].SEQGain = cmdParams[4].FromUnitDoubleString("xofilter"); break;  // gain
                                case "s": _config.CrossoverCol[speakerIndex].BandCol[2].SEQSlope = cmdParams[4].FromUnitDoubleString("xofilter"); break;  // slope
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Channel Low Output Level
            /// </summary>
            private void Config_channel_output_trim_low()
            {
                long gn;
                int channelId = cmdParams[1].FromChannelIntString("channel_output_trim_low");

                // The converted gain must fall within BandCol[0]'s GainMin and GainMax; otherwise
                // the low band keeps its gain.
                if (channelId != (int)Channel.ChannelIds.INVALID)
                    if (long.TryParse(cmdParams[2], out gn))
                    {
                        double gainLow = gn.FromUnitLong();
                        if (gainLow >= _config.CrossoverCol[channelId].BandCol[0].GainMin && gainLow <= _config.CrossoverCol[channelId].BandCol[0].GainMax)
                            _config.CrossoverCol[channelId].BandCol[0].Gain = gainLow;
                    }
            }

            /// <summary>
            /// Channel high level output gain
            /// </summary>
            private void Config_channel_output_trim_high()
            {
                long gn;
                int channelId = cmdParams[1].FromChannelIntString("channel_output_trim_high");

                if (channelId != (int)Channel.ChannelIds.INVALID)
                    if (long.TryParse(cmdParams[2], out gn))
                    {
                        double gainHigh = gn.FromUnitLong();
                        // The limits checked are those of BandCol[2], whichever band then receives
                        // the value.
                        if (gainHigh >= _config.CrossoverCol[channelId].BandCol[2].GainMin && gainHigh <= _config.CrossoverCol[channelId].BandCol[2].GainMax)
                        {
                            // low only speakers use next higher band crossover index
                            if (channelId == (int)Channel.ChannelIds.LFE)
                                _config.CrossoverCol[channelId].BandCol[1].Gain = gainHigh;
                            else
                                _config.CrossoverCol[channelId].BandCol[2].Gain = gainHigh;
                        }
                    }
            }

            /// <summary>
            /// Channel low output delay
            /// </summary>
            private void Config_channel_delay_low()
            {
                // Same parse, convert and limit check as the low-band gain, applied to the delay
                // fields.
                long gn;
                int channelId = cmdParams[1].FromChannelIntString("channel_delay_low");

                if (channelId != (int)Channel.ChannelIds.INVALID)
                    if (long.TryParse(cmdParams[2], out gn))
                    {
                        double delayLow = gn.FromUnitLong();
                        if (delayLow >= _config.CrossoverCol[channelId].BandCol[0].DelayMin && delayLow <= _config.CrossoverCol[channelId].BandCol[0].DelayMax)
                            _config.CrossoverCol[channelId].BandCol[0].Delay = delayLow;
                    }
            }

            /// <summary>
            /// Channel high output delay
            /// </summary>
            private void Config_channel_delay_high()
            {
                long gn;
                int channelId = cmdParams[1].FromChannelIntString("channel_delay_high");

                if (channelId != (int)Channel.ChannelIds.INVALID)
                    if (long.TryParse(cmdParams[2], out gn))
                    {
                        double delayHigh = gn.FromUnitLong();
                        // As with the high gain, band 2's limits are checked; LFE and LS then
                        // store into band 1, and every other channel into band 2.
                        if (delayHigh >= _config.CrossoverCol[channelId].BandCol[2].DelayMin && delayHigh <= _config.CrossoverCol[channelId].BandCol[2].DelayMax)
                        {
                            // low only speakers use next higher band crossover index
                            if (channelId == (int)Channel.ChannelIds.LFE)
                                _config.CrossoverCol[channelId].BandCol[1].Delay = delayHigh;
                            else if (channelId == (int)Channel.ChannelIds.LS)
                                _config.CrossoverCol[channelId].BandCol[1].Delay = delayHigh;
                            else
                                _config.CrossoverCol[channelId].BandCol[2].Delay = delayHigh;
                        }
                    }
            }

            /// <summary>
            /// Channel low band amplitude mute
            /// </summary>
            private void Config_channel_mute_low()
            {
                int channelId = cmdParams[1].FromChannelIntString("channel_mute_low");

                int checkVal;
                // Only a value of exactly 1 mutes the low band; any other integer unmutes it, and
                // text that does not parse leaves it unchanged.
                if (channelId != (int)Channel.ChannelIds.INVALID)
                    if (int.TryParse(cmdParams[2], out checkVal))
                        _config.CrossoverCol[channelId].BandCol[0].Mute = ((checkVal == 1) ? true : false);
            }

            /// <summary>
            /// Channel high band amplitude mute
            /// </summary>
            private void Config_channel_mute_high()
            {
                int channelId = cmdParams[1].FromChannelIntString("channel_mute_high");

                int checkVal;
                // Same rule for the high band, with LFE written to band 1.
                if (channelId != (int)Channel.ChannelIds.INVALID)
                    if (int.TryParse(cmdParams[2], out checkVal))
                    {
                        // low only speakers use next higher band crossover index
                        if (channelId == (int)Channel.ChannelIds.LFE)
                            _config.CrossoverCol[channelId].BandCol[1].Mute = ((checkVal == 1) ? true : false);
                        else
                            _config.CrossoverCol[channelId].BandCol[2].Mute = ((checkVal == 1) ? true : false);
                    }
            }

            /// <summary>
            /// Channel low band phase invert
            /// </summary>
            private void Config_channel_phase_low()
            {
                int channelId = cmdParams[1].FromChannelIntString("channel_phase_low");

                int checkVal;
                // Phase values map the other way round to mute: 1 clears Invert and any other
                // integer sets it.
                if (channelId != (int)Channel.ChannelIds.INVALID)
                    if (int.TryParse(cmdParams[2], out checkVal))
                        _config.CrossoverCol[channelId].BandCol[0].Invert = ((checkVal == 1) ? false : true);
            }

            /// <summary>
            /// Channel high band phase invert
            /// </summary>
            private void Config_channel_phase_high()
            {
                int channelId = cmdParams[1].FromChannelIntString("channel_phase_High");

                int checkVal;
                // Same mapping for the high band; LFE and LS write band 1 and the rest band 2,
                // matching channel_delay_high.
                if (channelId != (int)Channel.ChannelIds.INVALID)
                    if (int.TryParse(cmdParams[2], out checkVal))
                    {
                        // low only speakers use next higher band crossover index
                        if (channelId == (int)Channel.ChannelIds.LFE)
                            _config.CrossoverCol[channelId].BandCol[1].Invert = ((checkVal == 1) ? false : true);
                        else if (channelId == (int)Channel.ChannelIds.LS)
                            _config.CrossoverCol[channelId].BandCol[1].Invert = ((checkVal == 1) ? false : true);
                        else
                            _config.CrossoverCol[channelId].BandCol[2].Invert = ((checkVal == 1) ? false : true);
                    }
            }

            /// <summary>
            /// Equalizer configuration
            /// Can be graphic EQ or parametric EQ
            /// </summary>
            private void Config_eq()
            {
                // EQ gains come in two layouts: a short line setting one band, or a long line
                // listing every band.
                int channelId = cmdParams[1].FromChannelIntString("eq");

                if (channelId != (int)Channel.ChannelIds.INVALID)
                {
                    EQ eq = _config.GetEQ(channelId);
                    // Four or fewer entries mean the short form: command, channel, band index and
                    // one raw gain.
                    if (cmdParams.Count <= 4)
                    {
                        int eqIndex = cmdParams[2].FromIntString("eq");
                        long gn;
                        if (eqIndex >= 0 && eqIndex <= 28 && long.TryParse(cmdParams[3], out gn))
                        {
                            // File indexes 0 to 26 address Bands[index + 1], so index 5 writes
                            // Bands[6]; 27 writes Bands[0] and 28 writes Bands[28]. An index
                            // outside 0 to 28 or a gain that does not parse changes nothing.
                            if (eqIndex < 27)
                                eq.Bands[eqIndex + 1].Value = gn.FromUnitLong();
                            else if (eqIndex == 27)
                                eq.Bands[0].Value = gn.FromUnitLong();
                            else if (eqIndex == 28)
                                eq.Bands[28].Value = gn.FromUnitLong();
                        }
                    }
                    else
                    {
                        // Long form: the values run in band order from _40 through 27, then band
                        // 0, then band 28.
                        try
                        {
                            long eqVal;
                            IEnumerator<string> eqBand = cmdParams.GetEnumerator();
                            // Three MoveNext calls leave the enumerator on cmdParams[2], the start
                            // index 0 that the writer puts before the values. The loop's first
                            // MoveNext then reaches the first band value at cmdParams[3].
                            eqBand.MoveNext();
                            eqBand.MoveNext();
                            eqBand.MoveNext();  // Skip over out channelId and the eq command
                            // The loop is bounded by the band number, so it reads one value for
                            // each band from _40 up to 27.
                            for (EQBand.Bands BandIndex = EQBand.Bands._40; (int)BandIndex < 28; BandIndex++)
                            {
                                eqBand.MoveNext();
                                // A value that fails to parse or lies outside -600 to 600 is
                                // logged, yet the band is still written on the next line; after a
                                // failed parse eqVal is 0, so the band receives FromUnitLong(0).
                                if (!long.TryParse(eqBand.Current.Trim(), out eqVal) || eqVal < -600 || eqVal > 600)
                                    JSDDataSource.Instance.LogSystemMessage( string.Format( "Loading configfile EQ band value error."));
                                eq.Bands[(int)BandIndex].Value = eqVal.FromUnitLong();
                            }
                            // The two values after the loop belong to band 0 and band 28, in that
                            // order, with the same check and log.
                            eqBand.MoveNext();
                            if (!long.TryParse(eqBand.Current.Trim(), out eqVal) || eqVal < -600 || eqVal > 600)
                                JSDDataSource.Instance.LogSystemMessage(string.Format("Loading configfile EQ band value error."));
                            eq.Bands[0].Value = eqVal.FromUnitLong();
                            eqBand.MoveNext();
                            if (!long.TryParse(eqBand.Current.Trim(), out eqVal) || eqVal < -600 || eqVal > 600)
                                JSDDataSource.Instance.LogSystemMessage(string.Format("Loading configfile EQ band value error."));
                            eq.Bands[28].Value = eqVal.FromUnitLong();
                        }
                        catch 
                        {
                            // A line with too few values fails inside the try and is logged here;
                            // bands written before the failure keep their new values and loading
                            // continues with the next line.
                            JSDDataSource.Instance.LogSystemMessage(string.Format("Index error: reading configuration file, EQ bands."));
                        } 

                    }

                }
            }

            /// <summary>
            /// Equalizer Frequency config setting
            /// </summary>
            private void Config_eq_f()
            {
                int channelId = cmdParams[1].FromChannelIntString("eq_f");
                if (channelId != (int)Channel.ChannelIds.INVALID)
                {
                    EQ eq = _config.GetEQ(channelId);
                    // Same short and long layouts as the gain command, but frequencies are parsed
                    // as int and converted with FromUnitInt.
                    if (cmdParams.Count <= 4)
                    {
                        int eqIndex = cmdParams[2].FromIntString("eq_f");
                        int val;
                        if (eqIndex >= 0 && eqIndex <= 28 && int.TryParse(cmdParams[3], out val))
                        {
                            
                            // Same index mapping as the gain command: 0 to 26 go to Bands[index +
                            // 1], 27 to Bands[0], 28 to Bands[28].
                            if (eqIndex < 27)
                                eq.Bands[eqIndex + 1].Freq = val.FromUnitInt();
                            else if (eqIndex == 27)
                                eq.Bands[0].Freq = val.FromUnitInt();
                            else if (eqIndex == 28)
                                eq.Bands[28].Freq = val.FromUnitInt();
                            
                        }
                    }
                    else
                    {
                        try
                        {
                            IEnumerator<string> eqBand = cmdParams.GetEnumerator();
                            eqBand.MoveNext();
                            eqBand.MoveNext();
                            eqBand.MoveNext();  // Skip over out channelId and the eq command
                            for (EQBand.Bands BandIndex = EQBand.Bands._40; (int)BandIndex < 28; BandIndex++)
                            {
                                eqBand.MoveNext();
                                int eqVal;
                                // Raw frequencies outside 4000 to 1600000, or text that does not
                                // parse, are logged but still stored, as in the gain handler.
                                if (!int.TryParse(eqBand.Current.Trim(), out eqVal) || eqVal < 4000 || eqVal > 1600000)
                                    JSDDataSource.Instance.LogSystemMessage(string.Format("Loading configfile EQ band frequency value error."));
                                eq.Bands[(int)BandIndex].Freq = eqVal.FromUnitInt();
                            }
                            eqBand.MoveNext();
                            int eqVal2;
                            // Band 0 and band 28 follow the loop with their own variables and the
                            // same check.
                            if (!int.TryParse(eqBand.Current.Trim(), out eqVal2) || eqVal2 < 4000 || eqVal2 > 1600000)
                                JSDDataSource.Instance.LogSystemMessage(string.Format("Loading configfile EQ band frequency value error."));
                            eq.Bands[0].Freq = eqVal2.FromUnitInt();
                            eqBand.MoveNext();
                            int eqVal3;
                            if (!int.TryParse(eqBand.Current.Trim(), out eqVal3) || eqVal3 < 4000 || eqVal3 > 1600000)
                                JSDDataSource.Instance.LogSystemMessage(string.Format("Loading configfile EQ band frequency value error."));
                            eq.Bands[28].Freq = eqVal3.FromUnitInt();
                        }
                        catch
                        {
                            JSDDataSource.Instance.LogSystemMessage(string.Format("Index error: reading configuration file, EQ bands Frequency."));
                        }
                        
                    }
                }
            }

            /// <summary>
            /// Equalizer Q configuration
            /// </summary>
            private void Config_eq_q()
            {
                int channelId = cmdParams[1].FromChannelIntString("eq_q");

                if (channelId != (int)Channel.ChannelIds.INVALID)
                {
                    EQ eq = _config.GetEQ(channelId);
                    // Short and long layouts again; in the long form Q values are checked against
                    // the same raw range of -600 to 600 as the gains.
                    if (cmdParams.Count <= 4)
                    {
                        int eqIndex = cmdParams[2].FromIntString("eq");
                        long q;
                        if (eqIndex >= 0 && eqIndex <= 28 && long.TryParse(cmdParams[3], out q))
                        {
                            if (eqIndex < 27)
                                eq.Bands[eqIndex + 1].Q = q.FromUnitLong();
                            else if (eqIndex == 27)
                                eq.Bands[0].Q = q.FromUnitLong();
                            else if (eqIndex == 28)
                                eq.Bands[28].Q = q.FromUnitLong();
                        }
                    }
                    else
                    { 
                        try
                        {
                            IEnumerator<string> eqBand = cmdParams.GetEnumerator();
                            eqBand.MoveNext();
                            eqBand.MoveNext();
                            eqBand.MoveNext();  // Skip over out channelId and the eq command
                            for (EQBand.Bands BandIndex = EQBand.Bands._40; (int)BandIndex < 28; BandIndex++)
                            {
                                eqBand.MoveNext();
                                long eqVal;
                                // Out-of-range or unparsable Q values are logged and still
                                // written.
                                if (!long.TryParse(eqBand.Current.Trim(), out eqVal) || eqVal < -600 || eqVal > 600)
                                    JSDDataSource.Instance.LogSystemMessage(string.Format("Loading configfile EQ band Q value error."));
                                eq.Bands[(int)BandIndex].Q = eqVal.FromUnitLong();
                            }
                            eqBand.MoveNext();
                            long eqVal2;
                            if (!long.TryParse(eqBand.Current.Trim(), out eqVal2) || eqVal2 < -600 || eqVal2 > 600)
                                JSDDataSource.Instance.LogSystemMessage(string.Format("Loading configfile EQ band Q value error."));
                            eq.Bands[0].Q = eqVal2.FromUnitLong();
                            eqBand.MoveNext();
                            long eqVal3;
                            if (!long.TryParse(eqBand.Current.Trim(), out eqVal3) || eqVal3 < -600 || eqVal3 > 600)
                                JSDDataSource.Instance.LogSystemMessage(string.Format("Loading configfile EQ band Q value error."));
                            eq.Bands[28].Q = eqVal3.FromUnitLong();
                        }
                        catch
                        {
                            JSDDataSource.Instance.LogSystemMessage(string.Format("Index error: reading configuration file, EQ bands Q."));
                        } 
                        
                    }
                }
            }

            /// <summary>
            /// Graphic Equalizer Filter Configuration
            /// </summary>
            private void Config_geq_filter()
            {
                // Sets one band's gain, Q or frequency in the graphic EQ and, for some bands, in
                // the matching parametric EQ slot as well.
                int channelId = 0;
                int geqIndex = 0, peqIndex = -1;
                channelId = cmdParams[1].FromChannelIntString("geq_filter");
                if (channelId != (int)Channel.ChannelIds.INVALID)
                {
                    // Both EQ objects are fetched for the channel; the graphic band and PEQ slot
                    // are then chosen from the id in cmdParams[2].
                    EQ eq = _auditorium.Config.GetEQ(channelId);
                    PEQ peq = _auditorium.Config.PEQs[channelId];
                    int geq_id = cmdParams[2].FromIntString("geq_filter");

                    // Id 27 maps to graphic band 0 and PEQ slot 0, id 28 to graphic band 28 and
                    // PEQ slot 9, and ids 0 to 26 to index id + 1 in both. Example: id 3 gives
                    // band 4 and slot 4, id 10 gives band 11 and slot 11; a negative id leaves
                    // band 0 and slot -1.
                    if (geq_id == 27)
                    {
                        geqIndex = 0;
                        peqIndex = 0;
                    }
                    else if (geq_id == 28)
                    {
                        geqIndex = 28;
                        peqIndex = 9;
                    }
                    else if (geq_id >= 0)
                        geqIndex = peqIndex = geq_id + 1;

                    // The key in cmdParams[3] picks the field and cmdParams[4] holds the raw
                    // value; an unknown key changes nothing.
                    switch (cmdParams[3])
                    {

                        case "a":      // gain
                            eq.Bands[geqIndex].Value = cmdParams[4].FromUnitDoubleString("geq_filter");
                            break;
                        case "q":      // Q
                            eq.Bands[geqIndex].Q = cmdParams[4].FromUnitDoubleString("geq_filter");
                            break;
                        case "f":      // frequency
                            eq.Bands[geqIndex].Freq = cmdParams[4].FromUnitIntString("geq_filter");
                            break;
                    }

                    // PEQ slots 0..8 are written, and slot 9, the treble, from id 28 only. Ids 8 to
                    // 26, which map to slot 9 or higher, update only the graphic EQ.
                    if ((peqIndex >= 0 && peqIndex <= 8) || geq_id == 28)
                    {
                        // The same key and value are written to the PEQ slot, so both EQ views
                        // hold the same setting for these bands.
                        switch (cmdParams[3])
                        {

                            case "a":      // gain
                                peq[peqIndex].Gain = cmdParams[4].FromUnitDoubleString("geq_filter");
                                break;
                            case "q":      // Q
                                peq[peqIndex].Q = cmdParams[4].FromUnitDoubleString("geq_filter");
                                break;
                            case "f":      // frequency
                                peq[peqIndex].Freq = cmdParams[4].FromUnitIntString("geq_filter");
                                break;
                        }
                    }
                }
            }

            #region Save Configuration

            /// <summary>
            /// Save configured jsd-60, ontop project file for now
            /// </summary>
            /// <param name="fileName"></param>
            public void SaveConfiguration(string fileName)
            {
                // The old file is deleted first, so opening with FileMode.Append below starts from
                // an empty file rather than adding to it.
                if (File.Exists(fileName))
                    File.Delete(fileName);

                DateTime nowTime;
                // The stream is kept in the field so WriteFileData can reach it; the using block
                // disposes it even if a report call throws.
                using (_fileStream = new FileStream(fileName, FileMode.Append, FileAccess.Write))
                {
                    nowTime = System.DateTime.Now;
                    // The header line starts with '#', which LoadConfiguration skips when the file
                    // is read back.
                    WriteFileData(string.Format("# JSD-60 Configuration file created on: {0}\r\n", nowTime.ToString()));
                    // Each report string is written as returned, in this order; since the loader
                    // applies lines in file order, a later line for the same setting overwrites an
                    // earlier one.
                    WriteFileData(_auditorium.ComponentInfo.ReportComponentInformation());
                    WriteFileData(_auditorium.Config.NetworkInfo.ReportNetworkConfiguration());
                    WriteFileData(_auditorium.Config.TheaterInfo.ReportTheaterInfoConfiguration());
                    WriteFileData(_auditorium.Config.ReportConfiguration());
                    WriteFileData(_auditorium.Config.FormatsCol.ReportFomatsConfiguration());
                    WriteFileData(_auditorium.Config.ChannelsCol.ReportChannelsConfiguration());
                    WriteFileData(_auditorium.Config.CrossoverCol.ReportCrossoversConfiguration());

                    // Only one EQ section is written, chosen by ParametricEQ, the same flag that a
                    // config_int 8 line sets on loading.
                    if (_auditorium.Config.ParametricEQ)
                        WriteFileData(_auditorium.Config.PEQs.ReportPEQConfiguration()); // save peq separately, since it's stored inside the eq object
                    else
                        WriteFileData(_auditorium.Config.ReportEqsConfiguration());

                    // BLUlink settings are written last.
                    WriteFileData(_auditorium.Config.BluLink.ReportBLUlinkConfiguration());
                    _fileStream.Close();
                }
            }



            /// <summary>
            /// Write configuration data to file
            /// </summary>
            /// <param name="fileConfigData"></param>
            private void WriteFileData(string fileConfigData)
            {
                byte[] data;
                // UTF8Encoding(true) asks for a byte-order mark, but GetBytes returns only the
                // encoded text, so no mark is written into the file.
                data = new UTF8Encoding(true).GetBytes(fileConfigData);
                // Each string is written in full at the stream's current end; line breaks come
                // from the strings themselves.
                _fileStream.Write(data, 0, data.Length);
            }

            #endregion Save Configuration 
        }
    }
}
