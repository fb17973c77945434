/*
 * Holds one output channel's input mix: sixteen integer levels (eight AES, six analog, two N/S
 * mic) that say how much of each input feeds this channel. It keeps them in step with the
 * connected unit through tab-separated "jsd60.sys.input_mix" commands. The constructor fills a
 * default mix for a 5.1 layout before any auditorium is attached, so nothing is sent then;
 * AssignAuditorium must run before the methods that read the auditorium's configuration, unit
 * capabilities or connection without a null check. Level setters store a value, raise change
 * notification for binding and push the whole mix, while DefaultMix sets the shared
 * DeferUnitUpdate flag so its many assignments go out as one send. Values read back from the unit
 * go straight into the fields and are then announced, so they are not echoed back, and
 * MixerChannelsSource with the Visibility properties decides which groups of level controls are
 * shown.
 */
using System;
using System.Windows;

namespace JSD60Lib.Model
{
    /// <summary>
    /// Only fields without NonSerialized form the serialized state: the channel, source, decode
    /// mode, the sixteen levels and the four availability flags. The auditorium link, format,
    /// names, unit channel id and ChannelMixerAvail are excluded, so they are not carried over into
    /// a restored object.
    /// </summary>
    [Serializable]
    public class InputMix : BindableObject
    {
        /// <summary>
        /// Back reference to the owning auditorium; null until AssignAuditorium runs.
        /// SendChannelMix, GetChannelMix, DefaultMix and MixerChannelsSource test it for null, but
        /// MixerChannelAvail, SetChannelNames, ReportMixerConfiguration, ExchangeDeviceParams and
        /// UpdateDelta (through SetChannelNames) dereference it directly.
        /// </summary>
        [NonSerialized]
        private Auditorium _auditorium;

        /// <summary>
        /// Format this mix belongs to; its integer value is the first argument after the command
        /// name in every input_mix command, ahead of the unit channel id.
        /// </summary>
        [NonSerialized]
        private Format.Formats _format;

        /// <summary>
        /// The constructor, DefaultMix and SetChannelNames look names up by (int)_channel, so the
        /// entries must follow the enum's numeric order; with 11 entries, a channel value of 11 or
        /// more throws IndexOutOfRangeException.
        /// </summary>
        [NonSerialized] 
        private string[] _channelNames = new string[] {"L", "R", "C", "LFE 1", "LFE 2", "Ls", "Rs", "EX1", "EX2", "HI", "VI-N"};

        /// <summary>
        /// Row label; starts as the table name and is replaced by DefaultMix or SetChannelNames
        /// with a resource string when the channel configuration is drive-in or one of the 7.1
        /// layouts.
        /// </summary>
        [NonSerialized]
        private string _channelName;

        // Default text
        private const string NSLeftText = "N/S L";
        /// <summary>
        /// Label for the first mic column; MixerChannelsSource resets it to NSLeftText for ANALOG
        /// and to MicLeftText for MIC_AES, and leaves it unchanged for every other source.
        /// </summary>
        [NonSerialized]
        private string _nsMicLeftName = NSLeftText;

        private const string NSRightText = "N/S R";
        /// <summary>
        /// Right-hand counterpart of _nsMicLeftName, switched by MixerChannelsSource in the same
        /// two cases.
        /// </summary>
        [NonSerialized]
        private string _nsMicRightName = NSRightText;

        // Used to send and get unit changes
        [NonSerialized]
        private string _chId;
        
        /// <summary>
        /// Labels used for the two mic columns when the source is MIC_AES, in place of the N/S
        /// texts.
        /// </summary>
        private const string MicLeftText = "Mic L";
        private const string MicRightText = "Mic R";
        
        /// <summary>
        /// Output channel this mix feeds; fixed by the constructor and used to choose default
        /// levels, names, the unit channel id and the LFE2 capability checks.
        /// </summary>
        private Channel.Channels _channel;

        /// <summary>
        /// Last source passed to MixerChannelsSource; serialized with the mix.
        /// </summary>
        private Format.InputSources _inputSource;

        /// <summary>
        /// Stored together with _inputSource by MixerChannelsSource.
        /// </summary>
        private Format.AudioDecodes _audioDecode;

        /// <summary>
        /// Whether this channel's mixer row is usable; starts true and is recomputed by
        /// MixerChannelAvail from the channel configuration and the unit's LFE2 support.
        /// </summary>
        [NonSerialized]
        private bool _channelMixerAvail;

        /// <summary>
        /// Levels of AES inputs 1..8 in this channel's mix, sent in this order right after the
        /// channel id. The Aes1 setter only accepts -100..100; values from the unit or from the
        /// other setters are stored without a range check.
        /// </summary>
        private int _aes1;

        private int _aes2;

        private int _aes3;

        private int _aes4;

        private int _aes5;

        private int _aes6;

        private int _aes7;

        private int _aes8;

        /// <summary>
        /// Levels of analog inputs 1..6; every command carries them after the eight AES values and
        /// before the two mic values.
        /// </summary>
        private int _analog1;

        private int _analog2;

        private int _analog3;

        private int _analog4;

        private int _analog5;

        private int _analog6;

        /// <summary>
        /// Mic levels (N/S, or plain mic under MIC_AES); the last two values of every set command
        /// and entries 14 and 15 of a reply.
        /// </summary>
        private int _nsMicLeft;

        private int _nsMicRight;
        
        /// <summary>
        /// Availability flags set by MixerChannelsSource and exposed as Visibility through
        /// NsMicAvail, AnalogAvail, AES1_6Avail and AES7_8Avail; unlike the mic labels, they are
        /// serialized.
        /// </summary>
        private bool _nsMicAvail;

        private bool _analogAvail;

        /// <summary>
        /// AES inputs 1..6 and 7..8 have separate flags: for COAX, TOSLINK, NONSYNC and MIC,
        /// ACTIVE_MATRIX shows only 1..6 and any other decode mode only 7..8, matching the inputs
        /// DefaultMix fills in those modes.
        /// </summary>
        private bool _aes1_6Avail;

        private bool _aes7_8Avail;

        /// <summary>
        /// Builds the mix with no auditorium, so DefaultMix neither defers nor sends and each
        /// setter's SendChannelMix returns at once. The defaults are always those for ChConfig5_1;
        /// a later DefaultMix call after AssignAuditorium is what applies another configuration and
        /// sends it.
        /// </summary>
        public InputMix(Format.Formats Format, Channel.Channels Channel, Format.InputSources InputSource, Format.AudioDecodes AudioDecode)
        {
            // Set channel
            _format = Format;
            _channel = Channel;
            // Computed once here; ReportMixerConfiguration, ExchangeDeviceParams, GetChannelMix
            // and SendChannelMix all use this cached id.
            _chId = this._channel.ToUnitChannelId();
            // Every channel starts usable; MixerChannelAvail narrows this once an auditorium is
            // known.
            _channelMixerAvail = true;
            // Starting label from the table by enum value.
            _channelName = _channelNames[(int)_channel];
            // Set default mix
            DefaultMix(InputSource, AudioDecode, Config.ChannelConfiguration.ChConfig5_1);
            // Runs after DefaultMix; with _auditorium still null, its ANALOG branch treats the N/S
            // mic as available.
            MixerChannelsSource(InputSource, AudioDecode);
        }

        /// <summary>
        /// Sets ChannelMixerAvail from the auditorium's channel configuration: under drive-in,
        /// Center, LFE1, LFE2 and EX2 are disabled and every other channel enabled; otherwise only
        /// LFE2 can be disabled, when the unit lacks LFE2 support. Requires AssignAuditorium first.
        /// </summary>
        public void MixerChannelAvail()
        {
            if(_auditorium.Config.ChannelConfig == Config.ChannelConfiguration.chConfigDriveIn)
            {
                switch (_channel)
                {
                    case Channel.Channels.Center:
                    case Channel.Channels.LFE1:
                    case Channel.Channels.LFE2:
                    case Channel.Channels.EX2:
                        this.ChannelMixerAvail = false;
                        break;
                    default:
                        this.ChannelMixerAvail = true;
                        break;
                }
            }
            else
            {
                // Outside drive-in the LFE2 row follows unit capability, the same test
                // ReportMixerConfiguration and ExchangeDeviceParams use to skip LFE2.
                if (_channel == Channel.Channels.LFE2)
                {
                    if(_auditorium.UnitControl.SupportsLFE2)
                    {
                        this.ChannelMixerAvail = true;
                    }
                    else
                    {
                        this.ChannelMixerAvail = false;
                    }
                }
                else
                {
                    this.ChannelMixerAvail = true;
                }
                
            }
        }

        /// <summary>
        /// Replaces the whole mix with defaults for this channel, chosen first by input source,
        /// then for COAX, TOSLINK, NONSYNC and MIC by decode mode, and within that by whether
        /// chnlConfig is drive-in or a 7.1 layout. Many branches also rename the surround and EX
        /// channels. A source matching no branch leaves all sixteen levels at zero.
        /// </summary>
        public void DefaultMix(Format.InputSources inputSource, Format.AudioDecodes audioDecode, Config.ChannelConfiguration chnlConfig)
        {
            // Each level setter calls SendChannelMix, which does nothing while DeferUnitUpdate is
            // true; raising the flag here turns the many assignments below into a single send at
            // the end.
            if(_auditorium != null)
                _auditorium.Config.DeferUnitUpdate = true;

            // Zero all
            Aes1 = 0;
            Aes2 = 0;
            Aes3 = 0;
            Aes4 = 0;
            Aes5 = 0;
            Aes6 = 0;
            Aes7 = 0;
            Aes8 = 0;
            Analog1 = 0;
            Analog2 = 0;
            Analog3 = 0;
            Analog4 = 0;
            Analog5 = 0;
            Analog6 = 0;
            NSMicLeft = 0;
            NSMicRight = 0;

            if (inputSource == Format.InputSources.AES_EBU)
            {
                // AES_EBU outside drive-in gives each channel one AES input at 100: L from 1, R
                // from 2, C from 3, both LFEs from 4, Ls from 5, Rs from 6, EX1 from 7, EX2 and VN
                // from 8. Drive-in spreads several inputs into L, R and the renamed surround and
                // EX1 rows and leaves C and the LFEs silent.
                switch (_channel)
                {
                    case Channel.Channels.Left:
                        // Drive-in example for L: AES 1 at 70, 3 at 50, 4 at 25 and 5 at 35; Right
                        // mirrors it with inputs 2 and 6 in place of 1 and 5.
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            Aes1 = 70;
                            Aes3 = 50;
                            Aes4 = 25;
                            Aes5 = 35;
                        }
                        else
                        {
                            Aes1 = 100;
                        }
                        break;
                    case Channel.Channels.Right:
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            Aes2 = 70;
                            Aes3 = 50;
                            Aes4 = 25;
                            Aes6 = 35;
                        }
                        else
                        {
                            Aes2 = 100;
                        }
                        break;
                    // C and the LFEs get nothing under drive-in, in line with MixerChannelAvail,
                    // which disables those rows in that configuration.
                    case Channel.Channels.Center:
                        if (chnlConfig != Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            Aes3 = 100;
                        }
                        break;
                    case Channel.Channels.LFE1:
                        if (chnlConfig != Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            Aes4 = 100;
                        }
                        break;
                    // LFE2 copies LFE1 and also takes AES input 4.
                    case Channel.Channels.LFE2:
                        if (chnlConfig != Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            Aes4 = 100;
                        }
                        break;
                    // Under drive-in Ls, Rs and EX1 take the same blend (36, 36, 50, 25, 18, 18
                    // over AES 1..6) and are renamed from the ChannelNameField, ChannelNameSBar
                    // and ChannelNameMonitor resources.
                    case Channel.Channels.LS:
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameField;
                            Aes1 = 36;
                            Aes2 = 36;
                            Aes3 = 50;
                            Aes4 = 25;
                            Aes5 = 18;
                            Aes6 = 18;

                        }
                        else
                        {
                            // Restoring the table name matters when DefaultMix runs again after a
                            // drive-in configuration had replaced it.
                            ChannelName = _channelNames[(int)_channel];
                            Aes5 = 100;
                        }
                        break;
                    case Channel.Channels.RS:
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameSBar;
                            Aes1 = 36;
                            Aes2 = 36;
                            Aes3 = 50;
                            Aes4 = 25;
                            Aes5 = 18;
                            Aes6 = 18;
                        }
                        else
                        {
                            ChannelName = _channelNames[(int)_channel];
                            Aes6 = 100;
                        }
                        break;
                    // EX1's name depends on the layout: ChannelNameLrs for ChConfig7_1DS and
                    // chConfig7_1DSBiamp, ChannelNameLC for ChConfig7_1SDDS, the table name
                    // otherwise; outside drive-in its level is AES 7 at 100 in all three.
                    case Channel.Channels.EX1:
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameMonitor;
                            Aes1 = 36;
                            Aes2 = 36;
                            Aes3 = 50;
                            Aes4 = 25;
                            Aes5 = 18;
                            Aes6 = 18;
                        }
                        else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameLrs;
                            Aes7 = 100;
                        }
                        else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameLC;
                            Aes7 = 100;
                        }
                        else
                        {
                            ChannelName = _channelNames[(int)_channel];
                            Aes7 = 100;
                        }
                        break;
                    // EX2 takes AES 8 at 100 in every configuration, drive-in included, and is
                    // renamed like EX1 with the right-side resources.
                    case Channel.Channels.EX2:
                        Aes8 = 100;
                        if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameRrs;
                        }
                        else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameRC;
                        }
                        else
                        {
                            ChannelName = _channelNames[(int)_channel];
                        }
                        break;
                    // HI gets a fixed blend of AES 1 and 2 at 25 and AES 3 at 50 whatever the
                    // configuration; VN takes AES 8 alone.
                    case Channel.Channels.HI:
                        Aes1 = 25;
                        Aes2 = 25;
                        Aes3 = 50;
                        break;
                    case Channel.Channels.VN:
                        Aes8 = 100;
                        break;
                }
            }
            else if (inputSource == Format.InputSources.MIC_AES)
            {
                // MIC_AES uses the same inputs as AES_EBU at lower levels (single-input channels
                // drop from 100 to 20) and adds the mics: L takes mic left at 80, R mic right at
                // 80, and HI and VN both mics at 50.
                switch (_channel)
                {
                    case Channel.Channels.Left:
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            Aes1 = 20;
                            Aes3 = 16;
                            Aes4 = 8;
                            Aes5 = 11;
                        }
                        else
                        {
                            Aes1 = 20;
                        }
                        // Non-drive-in L example: AES 1 at 20 plus mic left at 80, so the two
                        // levels sum to 100.
                        NSMicLeft = 80;
                        break;
                    case Channel.Channels.Right:
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            Aes2 = 20;
                            Aes3 = 16;
                            Aes4 = 8;
                            Aes6 = 11;
                        }
                        else
                        {
                            Aes2 = 20;
                        }
                        NSMicRight = 80;
                        break;
                    case Channel.Channels.Center:
                        if (chnlConfig != Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            Aes3 = 20;
                        }
                        break;
                    case Channel.Channels.LFE1:
                        if (chnlConfig != Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            Aes4 = 20;
                        }
                        break;
                    case Channel.Channels.LFE2:
                        if (chnlConfig != Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            Aes4 = 20;
                        }
                        break;
                    case Channel.Channels.LS:
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameField;
                            Aes1 = 11;
                            Aes2 = 11;
                            Aes3 = 8;
                            Aes4 = 8;
                            Aes5 = 4;
                            Aes6 = 4;
                        }
                        else
                        {
                            ChannelName = _channelNames[(int)_channel];
                            Aes5 = 20;
                        }
                        break;
                    case Channel.Channels.RS:
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameSBar;
                            Aes1 = 11;
                            Aes2 = 11;
                            Aes3 = 8;
                            Aes4 = 8;
                            Aes5 = 4;
                            Aes6 = 4;
                        }
                        else
                        {
                            ChannelName = _channelNames[(int)_channel];
                            Aes6 = 20;
                        }
                        break;
                    case Channel.Channels.EX1:
                        // Drive-in EX1 differs from Ls and Rs only in AES 5 and 6, at 6 each
                        // instead of 4.
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameMonitor;
                            Aes1 = 11;
                            Aes2 = 11;
                            Aes3 = 8;
                            Aes4 = 8;
                            Aes5 = 6;
                            Aes6 = 6;
                        }
                        else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameLrs;
                            Aes7 = 20;
                        }
                        else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameLC;
                            Aes7 = 20;
                        }
                        else
                        {
                            ChannelName = _channelNames[(int)_channel];
                            Aes7 = 20;
                        }
                        break;
                    case Channel.Channels.EX2:
                        Aes8 = 20;
                        if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameRrs;
                        }
                        else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameRC;
                        }
                        else
                        {
                            ChannelName = _channelNames[(int)_channel];
                        }
                        break;
                    // HI and VN mix both mics at 50 on top of their AES inputs.
                    case Channel.Channels.HI:
                        Aes1 = 6;
                        Aes2 = 6;
                        Aes3 = 12;
                        NSMicLeft = 50;
                        NSMicRight = 50;
                        break;
                    case Channel.Channels.VN:
                        Aes8 = 20;
                        NSMicLeft = 50;
                        NSMicRight = 50;
                        break;
                }

            }
            else if (inputSource == Format.InputSources.COAX ||
                     inputSource == Format.InputSources.TOSLINK ||
                     inputSource == Format.InputSources.NONSYNC ||
                     inputSource == Format.InputSources.MIC)
            {
                // COAX, TOSLINK, NONSYNC and MIC pick defaults by decode mode: ACTIVE_MATRIX uses
                // AES 1..6 and the other three modes only AES 7 and 8, in step with the
                // AES1_6Avail and AES7_8Avail flags MixerChannelsSource sets for these sources. A
                // decode mode matching none of the four branches leaves every level at 0.
                if (audioDecode == Format.AudioDecodes.ACTIVE_MATRIX)
                {
                    switch (_channel)
                    {
                        // Active matrix: each main channel takes its own AES input at 100, the
                        // LFEs sharing input 4, and C, LFE1 and LFE2 are filled even under
                        // drive-in.
                        case Channel.Channels.Left:
                            Aes1 = 100;
                            break;
                        case Channel.Channels.Right:
                            Aes2 = 100;
                            break;
                        case Channel.Channels.Center:
                            Aes3 = 100;
                            break;
                        case Channel.Channels.LFE1:
                            Aes4 = 100;
                            break;
                        case Channel.Channels.LFE2:
                            Aes4 = 100;
                            break;
                        // Drive-in surrounds take AES 1 and 2 at 50 each.
                        case Channel.Channels.LS:
                            if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameField;
                                Aes1 = 50;
                                Aes2 = 50;
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                                Aes5 = 100;
                            }
                            break;
                        case Channel.Channels.RS:
                            if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameSBar;
                                Aes1 = 50;
                                Aes2 = 50;
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                                Aes6 = 100;
                            }
                            break;
                        // EX1 and EX2 get AES 5 and 6 at 50 each under the 7.1 DS layouts; apart
                        // from EX1 under drive-in they get no input otherwise.
                        case Channel.Channels.EX1:
                            if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameMonitor;
                                Aes1 = 50;
                                Aes2 = 50;
                            }
                            else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameLrs;
                                Aes5 = 50;
                                Aes6 = 50;
                            }
                            else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameLC;
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                            }
                            break;
                        case Channel.Channels.EX2:
                            if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameRrs;
                                Aes5 = 50;
                                Aes6 = 50;
                            }
                            else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameRC;
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                            }
                            break;
                        // HI and VN both take AES 1 and 2 at 25 and AES 3 at 50.
                        case Channel.Channels.HI:
                            Aes1 = 25;
                            Aes2 = 25;
                            Aes3 = 50;
                            break;
                        case Channel.Channels.VN:
                            Aes1 = 25;
                            Aes2 = 25;
                            Aes3 = 50;
                            break;
                    }
                }
                else if (audioDecode == Format.AudioDecodes.SIMPLE_MATRIX)
                {
                    // Simple matrix: L and R take AES 7 and 8 at 100, C and LFE1 half of each;
                    // there is no LFE2 case, so LFE2 stays at 0 in this mode.
                    switch (_channel)
                    {
                        case Channel.Channels.Left:
                            Aes7 = 100;
                            break;
                        case Channel.Channels.Right:
                            Aes8 = 100;
                            break;
                        case Channel.Channels.Center:
                            Aes7 = 50;
                            Aes8 = 50;
                            break;
                        case Channel.Channels.LFE1:
                            Aes7 = 50;
                            Aes8 = 50;
                            break;
                        // Outside drive-in Ls and Rs both take AES 7 at 70 and AES 8 at -70, so
                        // the two inputs enter with opposite signs; levels may be negative, down
                        // to the -100 bound Aes1 checks.
                        case Channel.Channels.LS:
                            if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameField;
                                Aes7 = 50;
                                Aes8 = 50;
                            }
	                        else
	                        {
                                ChannelName = _channelNames[(int)_channel];
                                Aes7 = 70;
	                            Aes8 = -70;
	                        }
                            break;
                        case Channel.Channels.RS:
                            if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameSBar;
                                Aes7 = 50;
                                Aes8 = 50;
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                                Aes7 = 70;
                                Aes8 = -70;
                            }
                            break;
                        // EX1 and EX2 are only renamed here outside drive-in; their levels stay at
                        // 0.
                        case Channel.Channels.EX1:
                            if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameMonitor;
                                Aes7 = 50;
                                Aes8 = 50;
                            }
                            else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameLrs;
                            }
                            else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameLC;
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                            }
                            break;
                        case Channel.Channels.EX2:
                            if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameRrs;
                            }
                            else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameRC;
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                            }
                            break;
                        case Channel.Channels.HI:
                            Aes7 = 50;
                            Aes8 = 50;
                            break;
                        case Channel.Channels.VN:
                            Aes7 = 50;
                            Aes8 = 50;
                            break;
                    }
                }
                else if (audioDecode == Format.AudioDecodes.DPL2)
                {
                    // DPL2: L and R take AES 7 and 8 alone; C, LFE1 and LFE2 have no case and stay
                    // at 0, and the surrounds take both inputs at 50 with or without drive-in.
                    switch (_channel)
                    {
                        case Channel.Channels.Left:
                            Aes7 = 100;
                            break;
                        case Channel.Channels.Right:
                            Aes8 = 100;
                            break;
                        case Channel.Channels.LS:
                            if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameField;
                                Aes7 = 50;
                                Aes8 = 50;
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                                Aes7 = 50;
                                Aes8 = 50;
                            }
                            break;
                        case Channel.Channels.RS:
                            if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameSBar;
                                Aes7 = 50;
                                Aes8 = 50;
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                                Aes7 = 50;
                                Aes8 = 50;
                            }
                            break;
                        case Channel.Channels.EX1:
                            if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameMonitor;
                                Aes7 = 50;
                                Aes8 = 50;
                            }
                            else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameLrs;
                            }
                            else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameLC;
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                            }
                            break;
                        case Channel.Channels.EX2:
                            if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameRrs;
                            }
                            else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameRC;
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                            }
                            break;
                        case Channel.Channels.HI:
                            Aes7 = 50;
                            Aes8 = 50;
                            break;
                        case Channel.Channels.VN:
                            Aes7 = 50;
                            Aes8 = 50;
                            break;
                    }
                }
                else if (audioDecode == Format.AudioDecodes.L_C_R)
                {
                    // L_C_R matches the simple matrix for L, R, C and LFE1, adds LFE2 at 50/50,
                    // and gives the surrounds both inputs at 50 instead of the opposite-sign pair.
                    switch (_channel)
                    {
                        case Channel.Channels.Left:
                            Aes7 = 100;
                            break;
                        case Channel.Channels.Right:
                            Aes8 = 100;
                            break;
                        case Channel.Channels.Center:
                            Aes7 = 50;
                            Aes8 = 50;
                            break;
                        case Channel.Channels.LFE1:
                            Aes7 = 50;
                            Aes8 = 50;
                            break;
                        case Channel.Channels.LFE2:
                            Aes7 = 50;
                            Aes8 = 50;
                            break;
                        case Channel.Channels.LS:
                            if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameField;
                                Aes7 = 50;
                                Aes8 = 50;
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                                Aes7 = 50;
                                Aes8 = 50;
                            }
                            break;
                        case Channel.Channels.RS:
                            if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameSBar;
                                Aes7 = 50;
                                Aes8 = 50;
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                                Aes7 = 50;
                                Aes8 = 50;
                            }
                            break;
                        case Channel.Channels.EX1:
                            if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameMonitor;
                                Aes7 = 50;
                                Aes8 = 50;
                            }
                            else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameLrs;
                            }
                            else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameLC;
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                            }
                            break;
                        case Channel.Channels.EX2:
                            if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                            {
                                ChannelName = JSD60Lib.Properties.Resources.ChannelNameRrs;
                            }
                            else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                            {
                                // This case sets the literal "Rc" where the other branches use the
                                // ChannelNameRC resource, so a change to that resource does not
                                // reach it.
                                ChannelName = "Rc";
                            }
                            else
                            {
                                ChannelName = _channelNames[(int)_channel];
                            }
                            break;
                        case Channel.Channels.HI:
                            Aes7 = 50;
                            Aes8 = 50;
                            break;
                        case Channel.Channels.VN:
                            Aes7 = 50;
                            Aes8 = 50;
                            break;
                    }

                }
            }
            else if (inputSource == Format.InputSources.ANALOG)
            {
                // ANALOG mirrors the AES_EBU defaults on analog inputs 1..6, with LFE1 and LFE2
                // sharing one case on Analog4. No channel gets a seventh or eighth input, EX1 and
                // EX2 take Analog5 and 6 at 50 under the 7.1 DS layouts, and non-drive-in Ls and
                // Rs are named from the ChannelNameLS and ChannelNameRS resources rather than the
                // table.
                switch (_channel)
                {
                    case Channel.Channels.Left:
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            Analog1 = 70;
                            Analog3 = 50;
                            Analog4 = 25;
                            Analog5 = 35;
                        }
                        else
                        {
                            Analog1 = 100;
                        }
                        break;
                    case Channel.Channels.Right:
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            Analog2 = 70;
                            Analog3 = 50;
                            Analog4 = 25;
                            Analog6 = 35;
                        }
                        else
                        {
                            Analog2 = 100;
                        }
                        break;
                    case Channel.Channels.Center:
                        if (chnlConfig != Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            Analog3 = 100;
                        }
                        break;
                    case Channel.Channels.LFE1:
                    case Channel.Channels.LFE2:
                        if (chnlConfig != Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            Analog4 = 100;
                        }
                        break;
                    case Channel.Channels.LS:
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameField;
                            Analog1 = 36;
                            Analog2 = 36;
                            Analog3 = 50;
                            Analog4 = 25;
                            Analog5 = 18;
                            Analog6 = 18;
                        }
                        else
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameLS;
                            Analog5 = 100;
                        }
                        break;
                    case Channel.Channels.RS:
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameSBar;
                            Analog1 = 36;
                            Analog2 = 36;
                            Analog3 = 50;
                            Analog4 = 25;
                            Analog5 = 18;
                            Analog6 = 18;
                        }
                        else
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameRS;
                            Analog6 = 100;
                        }
                        break;
                    case Channel.Channels.EX1:
                        if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameMonitor;
                            Analog1 = 36;
                            Analog2 = 36;
                            Analog3 = 50;
                            Analog4 = 25;
                            Analog5 = 18;
                            Analog6 = 18;
                        }
                        else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameLrs;
                            Analog5 = 50;
                            Analog6 = 50;
                        }
                        else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameLC;
                        }
                        else
                        {
                            ChannelName = _channelNames[(int)_channel];
                        }
                        break;
                    case Channel.Channels.EX2:
                        if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameRrs;
                            Analog5 = 50;
                            Analog6 = 50;
                        }
                        else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                        {
                            ChannelName = JSD60Lib.Properties.Resources.ChannelNameRC;
                        }
                        else
                        {
                            ChannelName = _channelNames[(int)_channel];
                        }
                        break;
                    case Channel.Channels.HI:
                        Analog1 = 25;
                        Analog2 = 25;
                        Analog3 = 50;
                        break;
                    case Channel.Channels.VN:
                        Analog1 = 25;
                        Analog2 = 25;
                        Analog3 = 50;
                        break;
                }
            }
            // With an auditorium, the shared flag is cleared whatever its earlier value and the
            // full mix is sent once. SendChannelMix still checks the connection, so offline
            // defaults are kept locally but not sent.
            if(_auditorium != null)
            {
                _auditorium.Config.DeferUnitUpdate = false;
                // Send default
                SendChannelMix();
            }
        }

        /// <summary>
        /// Recomputes ChannelName from the auditorium's current channel configuration alone,
        /// independent of source and decode mode. Non-drive-in surrounds get the ChannelNameLS and
        /// ChannelNameRS resources, as the ANALOG defaults do, while the other sources' defaults
        /// use the table names. Needs AssignAuditorium first.
        /// </summary>
        public void SetChannelNames()
        {
            Config.ChannelConfiguration chnlConfig = _auditorium.Config.ChannelConfig;

            switch (_channel)
            {
                // Main, LFE, HI and VN rows always keep their table names.
                case Channel.Channels.Left:
                case Channel.Channels.Right:
                case Channel.Channels.Center:
                case Channel.Channels.LFE1:
                case Channel.Channels.LFE2:
                case Channel.Channels.HI:
                case Channel.Channels.VN:
                    ChannelName = _channelNames[(int)_channel];
                    break;
                case Channel.Channels.LS:
                    if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                    {
                        ChannelName = JSD60Lib.Properties.Resources.ChannelNameField;
                    }
                    else
                    {
                        ChannelName = JSD60Lib.Properties.Resources.ChannelNameLS;
                    }
                    break;
                case Channel.Channels.RS:
                    if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                    {
                        ChannelName = JSD60Lib.Properties.Resources.ChannelNameSBar;
                    }
                    else
                    {
                        ChannelName = JSD60Lib.Properties.Resources.ChannelNameRS;
                    }
                    break;
                case Channel.Channels.EX1:
                    if (chnlConfig == Config.ChannelConfiguration.chConfigDriveIn)
                    {
                        ChannelName = JSD60Lib.Properties.Resources.ChannelNameMonitor;
                    }
                    else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                    {
                        ChannelName = JSD60Lib.Properties.Resources.ChannelNameLrs;
                    }
                    else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                    {
                        ChannelName = JSD60Lib.Properties.Resources.ChannelNameLC;
                    }
                    else
                    {
                        ChannelName = _channelNames[(int)_channel];
                    }
                    break;
                case Channel.Channels.EX2:
                    if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1DS || chnlConfig == Config.ChannelConfiguration.chConfig7_1DSBiamp)
                    {
                        ChannelName = JSD60Lib.Properties.Resources.ChannelNameRrs;
                    }
                    else if (chnlConfig == Config.ChannelConfiguration.ChConfig7_1SDDS)
                    {
                        ChannelName = JSD60Lib.Properties.Resources.ChannelNameRC;
                    }
                    else
                    {
                        ChannelName = _channelNames[(int)_channel];
                    }
                    break;
            }
        }
        /// <summary>
        /// Links the mix to its auditorium and nothing more; availability, names and defaults are
        /// not recomputed here, and MixerChannelAvail, SetChannelNames and DefaultMix read the new
        /// link when next called.
        /// </summary>
        public void AssignAuditorium(Auditorium Auditorium)
        {
            this._auditorium = Auditorium;
        }

        /// <summary>
        /// Builds the set command for this mix as one CRLF-terminated line without sending it:
        /// command name, format number, unit channel id, then the eight AES, six analog and two mic
        /// levels, tab-separated, 19 fields in all. Returns an empty string for LFE2 on a unit
        /// without LFE2 support. Requires an auditorium.
        /// </summary>
        public string ReportMixerConfiguration() 
        {
            string cmd = "";

            if (!_auditorium.UnitControl.SupportsLFE2 && _channel == Channel.Channels.LFE2)
                return cmd;

            cmd = string.Format("jsd60.sys.input_mix\t{0}\t{1}", (int)_format, _chId);

            // Example: Left after the AES_EBU 5.1 defaults yields 100 followed by fifteen 0
            // levels.
            cmd += string.Format("\t{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}", _aes1, _aes2, _aes3, _aes4, _aes5, _aes6, _aes7, _aes8);
            cmd += string.Format("\t{0}\t{1}\t{2}\t{3}\t{4}\t{5}", _analog1, _analog2, _analog3, _analog4, _analog5, _analog6);
            cmd += string.Format("\t{0}\t{1}\r\n", _nsMicLeft, _nsMicRight);

            return cmd;
        }
        /// <summary>
        /// With send true, pushes the full mix with no wait for a reply; with send false, queries
        /// with only format and channel id, waits, loads any reply through GetChannelMixResp and
        /// refreshes ChannelName. Unlike SendChannelMix and GetChannelMix it checks neither
        /// DeferUnitUpdate nor Connected, and it returns early for LFE2 on units without LFE2
        /// support.
        /// </summary>
        public void ExchangeDeviceParams(bool send)
        {
            if (!_auditorium.UnitControl.SupportsLFE2 && _channel == Channel.Channels.LFE2)
                return;

            string cmd;
            JSDCommand c;
            
            if (send)
            {
                cmd = string.Format("jsd60.sys.input_mix\t{0}\t{1}", (int)_format, _chId);
                cmd += string.Format("\t{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}", _aes1, _aes2, _aes3, _aes4, _aes5, _aes6, _aes7, _aes8);
                cmd += string.Format("\t{0}\t{1}\t{2}\t{3}\t{4}\t{5}", _analog1, _analog2, _analog3, _analog4, _analog5, _analog6);
                cmd += string.Format("\t{0}\t{1}", _nsMicLeft, _nsMicRight);

                // The command is dispatched and the method returns; no reply is awaited in this
                // branch.
                c = new JSDCommand(_auditorium.Connection, cmd);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(c);
            }
            else
            {
                cmd = string.Format("jsd60.sys.input_mix\t{0}\t{1}", (int)_format, _chId);
                c = new JSDCommand(_auditorium.Connection, cmd);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(c);

                // If the wait fails the levels stay as they were, but the name is still recomputed
                // from the configuration.
                if (c.WaitForResponse()) GetChannelMixResp(c);
                SetChannelNames();
            }
        }

        /// <summary>
        /// Refreshes from the unit: GetChannelMix may do nothing (no auditorium, deferred updates
        /// or no connection), while SetChannelNames always runs and needs _auditorium set.
        /// </summary>
        public void UpdateDelta()
        {
            this.GetChannelMix();
            this.SetChannelNames();
        }

        /// <summary>
        /// Records source and decode mode and sets which input groups are shown; no level changes,
        /// so DefaultMix is the call that fills matching values. Flags and labels are written to
        /// fields directly, so the six notifications at the end are what make the bound Visibility
        /// and label properties refresh.
        /// </summary>
        public void MixerChannelsSource(Format.InputSources Source, Format.AudioDecodes decodeSelection)
        {
            _inputSource = Source;
            _audioDecode = decodeSelection;

            switch (Source)
            {
                case Format.InputSources.AES_EBU:
                    _aes1_6Avail = true;
                    _aes7_8Avail = true;
                    _analogAvail = false;
                    _nsMicAvail = false;
                    break;
                case Format.InputSources.COAX:
                case Format.InputSources.TOSLINK:
                    // For COAX and TOSLINK, as for NONSYNC and MIC below, ACTIVE_MATRIX shows AES
                    // 1..6 and any other decode mode shows AES 7..8.
                    if (decodeSelection == Format.AudioDecodes.ACTIVE_MATRIX)
                    {
                        _aes1_6Avail = true;
                        _aes7_8Avail = false;
                    }
                    else
                    {
                        _aes1_6Avail = false;
                        _aes7_8Avail = true;
                    }
                    _analogAvail = false;
                    _nsMicAvail = false;
                    break;
                case Format.InputSources.ANALOG:
                    _aes1_6Avail = false;
                    _aes7_8Avail = false;
                    _analogAvail = true;
                    // With no auditorium, as during construction, the mic columns are shown; with
                    // one, only on units reporting 8-channel analog support. The labels go back to
                    // the N/S texts.
                    if ((_auditorium == null) || (_auditorium.UnitControl.Supports8ChannelAnalog))
                    {
                        _nsMicAvail = true;
                        _nsMicLeftName = NSLeftText;
                        _nsMicRightName = NSRightText;
                    }
                    else
                    {
                        _nsMicAvail = false;
                    }
                    break;
                case Format.InputSources.NONSYNC:
                case Format.InputSources.MIC:
                    if (decodeSelection == Format.AudioDecodes.ACTIVE_MATRIX)
                    {
                        _aes1_6Avail = true;
                        _aes7_8Avail = false;
                    }
                    else
                    {
                        _aes1_6Avail = false;
                        _aes7_8Avail = true;
                    }
                    _analogAvail = false;
                    _nsMicAvail = false;
                    break;
                // MIC_AES shows both AES groups and the mics, relabelled Mic L and Mic R.
                case Format.InputSources.MIC_AES:
                    _aes1_6Avail = true;
                    _aes7_8Avail = true;
                    _analogAvail = false;
                    _nsMicAvail = true;
                    _nsMicLeftName = MicLeftText;
                    _nsMicRightName = MicRightText;
                    break;
            }
            // These strings must match the property names exactly for bound controls to refresh;
            // NsMicAvail differs in case from NSMicLeftName.
            RaisePropertyChanged("AES1_6Avail");
            RaisePropertyChanged("AES7_8Avail");
            RaisePropertyChanged("AnalogAvail");
            RaisePropertyChanged("NsMicAvail");
            RaisePropertyChanged("NSMicLeftName");
            RaisePropertyChanged("NSMicRightName");
        }

        /// <summary>
        /// Queries the unit for this channel's mix and blocks in WaitForResponse; on success the
        /// reply is loaded through GetChannelMixResp. Skipped silently with no auditorium, while
        /// updates are deferred, or when disconnected.
        /// </summary>
        public void GetChannelMix()
        {
            if (_auditorium != null && _auditorium.Config.DeferUnitUpdate == false)
            {
                if (_auditorium.Connection.Connected)
                {
                    // The query carries only format and channel id; the reply holds the levels.
                    var cmd = string.Format("jsd60.sys.input_mix\t{0}\t{1}", (int)_format, _chId);
                    JSDCommand c = new JSDCommand(_auditorium.Connection, cmd);
                    JSDDataSource.Instance.IOCP.DispatchJSDCommand(c);
                    if (c.WaitForResponse())
                        GetChannelMixResp(c);
                }
            }
        }

        /// <summary>
        /// Parses a reply whose Result holds the sixteen levels in command order: entries 0..7 AES,
        /// 8..13 analog, 14 and 15 the mics. With fewer than 16 entries nothing changes and nothing
        /// is announced; entries past 15 are ignored.
        /// </summary>
        public void GetChannelMixResp(JSDCommand cmd)
        {
            int value;

            if (cmd.Result.Count >= 16)
            {
                // Only a bad first value is logged, with the entry and the command text minus its
                // trailing carriage return; a bad entry anywhere else silently keeps the old
                // level.
                if (!Int32.TryParse(cmd.Result[0].Trim(), out value))
                {
                    JSDDataSource.Instance.LogSystemMessage(String.Format(JSD60Lib.Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd(new char[] { '\r' })));
                }
                else
                {
                    // Fields are written directly rather than through the setters, so values just
                    // read are not sent back to the unit and the Aes1 range check does not apply.
                    _aes1 = value;
                }
                if (Int32.TryParse(cmd.Result[1].Trim(), out value)) _aes2 = value;
                if (Int32.TryParse(cmd.Result[2].Trim(), out value)) _aes3 = value;
                if (Int32.TryParse(cmd.Result[3].Trim(), out value)) _aes4 = value;
                if (Int32.TryParse(cmd.Result[4].Trim(), out value)) _aes5 = value;
                if (Int32.TryParse(cmd.Result[5].Trim(), out value)) _aes6 = value;
                if (Int32.TryParse(cmd.Result[6].Trim(), out value)) _aes7 = value;
                if (Int32.TryParse(cmd.Result[7].Trim(), out value)) _aes8 = value;
                if (Int32.TryParse(cmd.Result[8].Trim(), out value)) _analog1 = value;
                if (Int32.TryParse(cmd.Result[9].Trim(), out value)) _analog2 = value;
                if (Int32.TryParse(cmd.Result[10].Trim(), out value)) _analog3 = value;
                if (Int32.TryParse(cmd.Result[11].Trim(), out value)) _analog4 = value;
                if (Int32.TryParse(cmd.Result[12].Trim(), out value)) _analog5 = value;
                if (Int32.TryParse(cmd.Result[13].Trim(), out value)) _analog6 = value;
                if (Int32.TryParse(cmd.Result[14].Trim(), out value)) _nsMicLeft = value;
                if (Int32.TryParse(cmd.Result[15].Trim(), out value)) _nsMicRight = value;

                // Notify all listeners, that the value has changed
                RaisePropertyChanged("Aes1");
                RaisePropertyChanged("Aes2");
                RaisePropertyChanged("Aes3");
                RaisePropertyChanged("Aes4");
                RaisePropertyChanged("Aes5");
                RaisePropertyChanged("Aes6");
                RaisePropertyChanged("Aes7");
                RaisePropertyChanged("Aes8");
                RaisePropertyChanged("Analog1");
                RaisePropertyChanged("Analog2");
                RaisePropertyChanged("Analog3");
                RaisePropertyChanged("Analog4");
                RaisePropertyChanged("Analog5");
                RaisePropertyChanged("Analog6");
                RaisePropertyChanged("NSMicLeft");
                RaisePropertyChanged("NSMicRight");
            }
        }

        /// <summary>
        /// Pushes the full mix as a set command with no wait for a reply, with the same fields as
        /// ReportMixerConfiguration but no trailing CRLF. Every level setter and DefaultMix call
        /// it; it does nothing without an auditorium, while DeferUnitUpdate is true or when
        /// disconnected, and it does not apply the LFE2 support test the report and exchange
        /// methods use.
        /// </summary>
        private void SendChannelMix()
        {
            if (_auditorium != null && _auditorium.Config.DeferUnitUpdate == false)
            {
                if (_auditorium.Connection.Connected)
                {
                    var cmd = string.Format("jsd60.sys.input_mix\t{0}\t{1}", (int)_format, _chId);
                    cmd += string.Format("\t{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}", _aes1, _aes2, _aes3, _aes4, _aes5, _aes6, _aes7, _aes8);
                    cmd += string.Format("\t{0}\t{1}\t{2}\t{3}\t{4}\t{5}", _analog1, _analog2, _analog3, _analog4, _analog5, _analog6);
                    cmd += string.Format("\t{0}\t{1}", _nsMicLeft, _nsMicRight);
                    JSDCommand c = new JSDCommand(_auditorium.Connection, cmd);
                    JSDDataSource.Instance.IOCP.DispatchJSDCommand(c);
                }
            }
        }

        /// <summary>
        /// The channel's enum value as text, the same number that indexes _channelNames.
        /// </summary>
        public string ChannelNumber
        {
            get { return ((int)_channel).ToString(); }
        }

        /// <summary>
        /// Announces a change only when the text differs; names are never sent to the unit.
        /// </summary>
        public string ChannelName
        {
            get { return _channelName; }
            set
            {
                if (value != _channelName)
                {
                    _channelName = value;
                    RaisePropertyChanged("ChannelName");
                }
            }
        } 
        
        /// <summary>
        /// Visible only on the Left channel's mix, so among a set of channel rows only that one
        /// shows it.
        /// </summary>
        public Visibility RowTitle
        {
            get { return (_channel == Channel.Channels.Left ? Visibility.Visible : Visibility.Collapsed); }
        }

        /// <summary>
        /// Read-only views of the availability flags; bound controls learn of changes only when
        /// MixerChannelsSource raises these names.
        /// </summary>
        public Visibility AES1_6Avail
        {
            get { return (_aes1_6Avail ? Visibility.Visible : Visibility.Collapsed); }
        }

        public Visibility AES7_8Avail
        {
            get { return (_aes7_8Avail ? Visibility.Visible : Visibility.Collapsed); }
        }

        public Visibility AnalogAvail
        {
            get { return (_analogAvail ? Visibility.Visible : Visibility.Collapsed); }
        }

        public Visibility NsMicAvail
        {
            get { return (_nsMicAvail ? Visibility.Visible : Visibility.Collapsed); }
        }

        /// <summary>
        /// Stores a new level, announces it and sends the whole mix. Only this setter rejects
        /// values outside -100..100, silently and with no notification, so a bound control may keep
        /// showing the rejected number; the other level setters accept any int.
        /// </summary>
        public int Aes1
        {
            get { return _aes1; }
            set
            {
                if (value != _aes1 && value >= -100 && value <= 100)
                {
                    _aes1 = value;
                    RaisePropertyChanged("Aes1");
                    SendChannelMix();
                }
            }
        }

        /// <summary>
        /// Same pattern as Aes1 without the range check: a changed value is stored, announced and
        /// sent through SendChannelMix, which DefaultMix holds back with DeferUnitUpdate.
        /// </summary>
        public int Aes2
        {
            get { return _aes2; }
            set
            {
                if (value != _aes2)
                {
                    _aes2 = value;
                    RaisePropertyChanged("Aes2");
                    SendChannelMix();
                }
            }
        }

        public int Aes3
        {
            get { return _aes3; }
            set
            {
                if (value != _aes3)
                {
                    _aes3 = value;
                    RaisePropertyChanged("Aes3");
                    SendChannelMix();
                }
            }
        }

        public int Aes4
        {
            get { return _aes4; }
            set
            {
                if (value != _aes4)
                {
                    _aes4 = value;
                    RaisePropertyChanged("Aes4");
                    SendChannelMix();
                }
            }
        }

        public int Aes5
        {
            get { return _aes5; }
            set
            {
                if (value != _aes5)
                {
                    _aes5 = value;
                    RaisePropertyChanged("Aes5");
                    SendChannelMix();
                }
            }
        }

        public int Aes6
        {
            get { return _aes6; }
            set
            {
                if (value != _aes6)
                {
                    _aes6 = value;
                    RaisePropertyChanged("Aes6");
                    SendChannelMix();
                }
            }
        }

        public int Aes7
        {
            get { return _aes7; }
            set
            {
                if (value != _aes7)
                {
                    _aes7 = value;
                    RaisePropertyChanged("Aes7");
                    SendChannelMix();
                }
            }
        }

        public int Aes8
        {
            get { return _aes8; }
            set
            {
                if (value != _aes8)
                {
                    _aes8 = value;
                    RaisePropertyChanged("Aes8");
                    SendChannelMix();
                }
            }
        }

        /// <summary>
        /// Analog levels follow the Aes2 pattern; DefaultMix fills them only for the ANALOG source.
        /// </summary>
        public int Analog1
        {
            get { return _analog1; }
            set
            {
                if (value != _analog1)
                {
                    _analog1 = value;
                    RaisePropertyChanged("Analog1");
                    SendChannelMix();
                }
            }
        }

        public int Analog2
        {
            get { return _analog2; }
            set
            {
                if (value != _analog2)
                {
                    _analog2 = value;
                    RaisePropertyChanged("Analog2");
                    SendChannelMix();
                }
            }
        }

        public int Analog3
        {
            get { return _analog3; }
            set
            {
                if (value != _analog3)
                {
                    _analog3 = value;
                    RaisePropertyChanged("Analog3");
                    SendChannelMix();
                }
            }
        }

        public int Analog4
        {
            get { return _analog4; }
            set
            {
                if (value != _analog4)
                {
                    _analog4 = value;
                    RaisePropertyChanged("Analog4");
                    SendChannelMix();
                }
            }
        }

        public int Analog5
        {
            get { return _analog5; }
            set
            {
                if (value != _analog5)
                {
                    _analog5 = value;
                    RaisePropertyChanged("Analog5");
                    SendChannelMix();
                }
            }
        }

        public int Analog6
        {
            get { return _analog6; }
            set
            {
                if (value != _analog6)
                {
                    _analog6 = value;
                    RaisePropertyChanged("Analog6");
                    SendChannelMix();
                }
            }
        }

        /// <summary>
        /// Label only: a change is announced but never sent to the unit.
        /// </summary>
        public string NSMicLeftName
        {
            get { return _nsMicLeftName; }
            set
            {
                if(value != _nsMicLeftName)
                {
                    _nsMicLeftName = value;
                    RaisePropertyChanged("NSMicLeftName");
                }
            }
        }

        public string NSMicRightName
        {
            get { return _nsMicRightName; }
            set
            {
                if (value != _nsMicRightName)
                {
                    _nsMicRightName = value;
                    RaisePropertyChanged("NSMicRightName");
                }
            }
        }
        
        /// <summary>
        /// Mic levels follow the same store, announce and send pattern; MixerChannelsSource decides
        /// whether their columns show and under which labels.
        /// </summary>
        public int NSMicLeft
        {
            get { return _nsMicLeft; }
            set
            {
                if (value != _nsMicLeft)
                {
                    _nsMicLeft = value;
                    RaisePropertyChanged("NSMicLeft");
                    SendChannelMix();
                }
            }
        }

        public int NSMicRight
        {
            get { return _nsMicRight; }
            set
            {
                if (value != _nsMicRight)
                {
                    _nsMicRight = value;
                    RaisePropertyChanged("NSMicRight");
                    SendChannelMix();
                }
            }
        }
        /// <summary>
        /// Announced on change but not sent; MixerChannelAvail sets it from the configuration.
        /// </summary>
        public bool ChannelMixerAvail
        {
            get { return _channelMixerAvail; }
            set
            {
                if(value != _channelMixerAvail)
                {
                    _channelMixerAvail = value;
                    RaisePropertyChanged("ChannelMixerAvail");
                }
            }
        }
    }
}
