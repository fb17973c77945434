/*
 * Holds the unit-wide state of one connected processor: mute, main fader, clock and time zone, the
 * level bars, the real-time analyser bins with their target response curve, microphone gain and
 * SPL, auto-EQ run state, bypass, and firmware-dependent feature flags. Most setters store the
 * value, raise PropertyChanged and, when the auditorium is connected and not deferring unit
 * updates, dispatch a "jsd60.sys.*" command through JSDDataSource.Instance.IOCP without waiting
 * for it. Data from the unit flows the other way: QueryDevice and UpdateDelta send blocking
 * queries and hand each reply to a Get...Resp parser, which mostly writes backing fields directly
 * so the value is not sent back. A thread-pool timer advances a local copy of the unit clock each
 * second, under a lock shared with the code that resynchronises it. The octave and response-curve
 * tables are static and shared by every instance, and RespCurveFile overwrites them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.IO;
using System.Windows.Resources;
using System.Windows.Interop;
using System.Drawing.Imaging;

namespace JSD60Lib.Model
{
    public class UnitControl : BindableObject
    {
        /// <summary>
        /// The minimum and maximum are used only through OutputLevelRange (20 - (-28) = 48), which
        /// scales each raw bar level in GetOutputLevelsResp.
        /// </summary>
        private const int OutputLevelMinimum = -28;
        private const int OutputLevelMaximum = 20;
        /// <summary>
        /// Sizes all three bar collections in the constructor, and is the least field count
        /// GetOutputLevelsResp accepts; SetBarGraphOuputs writes indexes up to NumOutputLevels - 1,
        /// so it relies on this size.
        /// </summary>
        private const int NumOutputLevels = 14;
        private const double OutputLevelRange = OutputLevelMaximum - OutputLevelMinimum;

        #region enumerations

        /// <summary>
        /// The order matters: OutputBoardName indexes OutputBoardNames by the enum's integer value,
        /// so both lists must stay aligned.
        /// </summary>
        public enum OutputBoards
        {
            Analog8,
            BiAmp,
            AES,
            BLUlink
        }

        /// <summary>
        /// Each member is also a position in the version reply and in Versions; numItems is not a
        /// version but the count (7), used to size Versions and as the least reply length
        /// GetUnitVersionResp accepts.
        /// </summary>
        public enum VersionItem
        {
            MainPCB,
            Bootloader,
            MainPIC,
            DSP,
            FrontPIC,
            RearType,
            RearPCB,
            numItems
        }

        public enum AesOutputSampleRates
        {
            AES48KHZ,
            AES96KHZ
        }

        /// <summary>
        /// Per-bar band kind; the bi-amp configurations in SetBarGraphOuputs mark paired outputs as
        /// Low and High, the others mark every output Full.
        /// </summary>
        public enum BarGraphBand
        {
            Full,
            Low,
            High
        }

        #endregion

        #region fields

        /// <summary>
        /// Indexed by (int)_outputBoard, so entry i must name OutputBoards member i.
        /// </summary>
        private readonly string[] OutputBoardNames = { "Analog 8", "Bi-amp", "AES", "BLUlink" };

        // Version-dependent features.
        private bool _supportsFadeUpFadeDown = true;
        /// <summary>
        /// Each flag starts true and changes only when GetUnitVersionResp gets a reply with at
        /// least seven fields, so a unit that never answers the version query keeps every feature
        /// enabled.
        /// </summary>
        private bool _supportsMicOverAES = true;
        private bool _supports8ChannelAnalog = true;
        private bool _supportsLFE2 = true;
        private bool _supportsParametricEQ = true;
        private bool _supportsEqParamArray = true;

        /// <summary>
        /// Owner of this object; its Config.DeferUnitUpdate and Connection.Connected decide whether
        /// setters send commands, and its Connection is the target of every command built here.
        /// </summary>
        private Auditorium _auditorium;
        private bool _muted;
        /// <summary>
        /// The fader as shown in the view; _unitLevel is the same value in the unit's integer form,
        /// produced by ToUnitLong(1) and read back by FromUnitLong. GetFaderResp treats 0 to 1000
        /// as the unit's valid range.
        /// </summary>
        private double _faderLevel;
        private long _unitLevel;
        /// <summary>
        /// Kept in a field so the timer object stays referenced for the life of this instance; it
        /// ticks every 1000 ms starting 1000 ms after construction.
        /// </summary>
        private Timer _timer;
        private DateTime _dateTime;
        /// <summary>
        /// Guards only the writes to _dateTime, from the timer tick, the DateTime setter and
        /// GetTimeResp, so a tick cannot overwrite a freshly synchronised time with an older value
        /// plus one second.
        /// </summary>
        private readonly object _dateTimeLock = new object();
        private string _jsdDate;
        private string _jsdTime;
        /// <summary>
        /// The clock in the unit's numeric form: what the DateTime setter sends, and what
        /// GetTimeResp last parsed.
        /// </summary>
        private long _unitDateTime;
        private UnitTimeZone _timezone;
        /// <summary>
        /// Per instance, so each unit control's Version shows its own unit's firmware versions.
        /// </summary>
        public List<string> Versions;
        /// <summary>
        /// Parsed from version field 2 (MainPIC); 0 when that field is not an integer, which turns
        /// off every version-gated feature.
        /// </summary>
        private int _mainPicVer;
        private OutputBoards _outputBoard;
        private int _unitChannels;
        private ObservableCollection<BarGraphBand> _barGraphBands;  // List of all bars, bands and card types.
        /// <summary>
        /// Parallel to _barGraphBands: entry i decides whether bar i is shown for the current
        /// channel configuration.
        /// </summary>
        private ObservableCollection<Visibility> _visibleBarGraphBands;
        /// <summary>
        /// Bar heights as fractions produced by GetOutputLevelsResp; raw level divided by 48 and
        /// capped at 0.889.
        /// </summary>
        private ObservableCollection<double> _outputLevels;
        private ObservableCollection<RTAData> _rtaData;
        /// <summary>
        /// GetRTADecayResp accepts only 0 to 250 from the unit.
        /// </summary>
        private long _rtaDecay;
        /// <summary>
        /// Added to every analyser bin as each RTA reply is parsed; it does not affect the overall
        /// SPL reading.
        /// </summary>
        private double _rtaOffset;
        private string _rtaSource;
        /// <summary>
        /// Shift applied on top of the static response-curve tables; see RTACurveOffset for how it
        /// is applied without accumulating.
        /// </summary>
        private double _rtaCurveOffset;
        /// <summary>
        /// Display value of the microphone gain; _unitMicGain holds the unit form from
        /// ToUnitLong(3). GetRTAGainResp treats -7350 to 1200 as the valid unit range.
        /// </summary>
        private double _micGain;
        /// <summary>
        /// Added both to every analyser bin and to the overall SPL reading when an RTA reply is
        /// parsed.
        /// </summary>
        private double _micOffset;
        private long _unitMicGain;
        /// <summary>
        /// Overall SPL derived from the last field of the RTA reply; the auto-EQ enable checks
        /// treat anything below 10 as no microphone.
        /// </summary>
        private double _micSPL;
        private bool _splEnable;
        /// <summary>
        /// Set only by a full pass of SetAutoEqEnable and cleared by QueryDevice;
        /// UpdateAutoEqEnable re-enables SPL and auto-EQ only while it is true.
        /// </summary>
        private bool _splCalibrated;
        private AutoEQ _autoEQ;
        private bool _autoEqEnable;
        /// <summary>
        /// True while a run is marked as started; the setter treats false and null alike and stops
        /// the run for either.
        /// </summary>
        private bool? _autoEqRun;
        private string _autoEqStatusMessage;
        private bool _genFreqAvail;

        /// <summary>
        /// Thirty third-octave centre frequencies, 25 Hz to 20 kHz. Index i in this list, in the
        /// three curve lists, in _iniBandNames and in _rtaData all refer to the same band.
        /// </summary>
        public static List<double> RTAOctaves = new List<double>();
        /// <summary>
        /// Static, so one set of curves is shared by every UnitControl in the process: a curve
        /// loaded by RespCurveFile on one instance becomes the base for all later instances and for
        /// every instance's RTACurveOffset.
        /// </summary>
        private static List<double> ResponseCurve = new List<double>();
        private static List<double> ResponseCurveLower = new List<double>();
        private static List<double> ResponseCurveUpper = new List<double>();
        /// <summary>
        /// Each error flag limits logging to the first bad field; any well-parsed field clears it
        /// again, so a later bad field is logged anew.
        /// </summary>
        private bool _outputLvlErrReported;
        private bool _rtaLvlErrReported;
        private bool _CrossoverRtaView;

        /// <summary>
        /// Fills the four static tables once, before the first instance is built; each row appends
        /// to all four lists so their indexes stay aligned.
        /// </summary>
        static UnitControl()
        {
            #region RTA octaves

            // Each row is frequency, target level, upper limit and lower limit; at 25 Hz the
            // target is -3 with limits 0 and -8. Through the midrange the window is target +3 to
            // target -3.
            RTAOctaves.Add(25); ResponseCurve.Add(-3); ResponseCurveUpper.Add(0); ResponseCurveLower.Add(-8);
            RTAOctaves.Add(31); ResponseCurve.Add(-2); ResponseCurveUpper.Add(1); ResponseCurveLower.Add(-7);
            RTAOctaves.Add(40); ResponseCurve.Add(-1); ResponseCurveUpper.Add(2); ResponseCurveLower.Add(-6);
            RTAOctaves.Add(50); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-5);
            RTAOctaves.Add(63); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-4);
            RTAOctaves.Add(80); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(100); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(125); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(160); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(200); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(250); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(315); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(400); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(500); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(630); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(800); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(1000); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(1250); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(1600); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(2000); ResponseCurve.Add(0); ResponseCurveUpper.Add(3); ResponseCurveLower.Add(-3);
            RTAOctaves.Add(2500); ResponseCurve.Add(-1); ResponseCurveUpper.Add(2); ResponseCurveLower.Add(-4);
            RTAOctaves.Add(3150); ResponseCurve.Add(-2); ResponseCurveUpper.Add(1); ResponseCurveLower.Add(-5);
            RTAOctaves.Add(4000); ResponseCurve.Add(-3); ResponseCurveUpper.Add(0); ResponseCurveLower.Add(-6);
            RTAOctaves.Add(5000); ResponseCurve.Add(-4); ResponseCurveUpper.Add(-1); ResponseCurveLower.Add(-7);
            RTAOctaves.Add(6300); ResponseCurve.Add(-5); ResponseCurveUpper.Add(-2); ResponseCurveLower.Add(-8);
            RTAOctaves.Add(8000); ResponseCurve.Add(-6); ResponseCurveUpper.Add(-3); ResponseCurveLower.Add(-9);
            RTAOctaves.Add(10000); ResponseCurve.Add(-7); ResponseCurveUpper.Add(-4); ResponseCurveLower.Add(-10);
            RTAOctaves.Add(12500); ResponseCurve.Add(-9); ResponseCurveUpper.Add(-6); ResponseCurveLower.Add(-14);
            RTAOctaves.Add(16000); ResponseCurve.Add(-11); ResponseCurveUpper.Add(-8); ResponseCurveLower.Add(-17);
            RTAOctaves.Add(20000); ResponseCurve.Add(-13); ResponseCurveUpper.Add(-10); ResponseCurveLower.Add(-20);

            #endregion // RTA octaves
        }

        /// <summary>
        /// Section names for the response-curve file, one per entry of RTAOctaves in the same
        /// order; RespCurveFile reads keys Value, Max and Min from each section.
        /// </summary>
        private readonly string[] _iniBandNames = { "Band25Hz", "Band31Hz", "Band40Hz","Band50Hz","Band63Hz","Band80Hz","Band100Hz",
                                                 "Band125Hz","Band160Hz","Band200Hz","Band250Hz","Band315Hz","Band400Hz",
                                                 "Band500Hz","Band630Hz","Band800Hz","Band1kHz","Band1.25kHz","Band1.6kHz",
                                                 "Band2kHz","Band2.5kHz","Band3.15kHz","Band4kHz","Band5kHz","Band6.3kHz",
                                                 "Band8kHz","Band10kHz","Band12.5kHz","Band16kHz","Band20kHz"};
        
        #endregion // fields

        #region constructors

        public UnitControl(Auditorium auditorium)
        {
            _auditorium = auditorium;

            // One empty string per VersionItem before numItems (7 in all), so Versions[(int)item]
            // is valid before any version reply arrives.
            Versions = new List<string>();
            for (VersionItem v = VersionItem.MainPCB; (int)v < (int)VersionItem.numItems; v++)
            {
                Versions.Add("");
            }
            // Defaults that GetUnitVersionResp replaces when the unit reports its rear card type.
            _unitChannels = 9;
            _outputBoard = OutputBoards.BLUlink;
            _muted = false;
            _faderLevel = 7;
            // Derives the unit form from the default fader of 7 so the two fields agree before the
            // first fader reply.
            _unitLevel = _faderLevel.ToUnitLong(1);

            _barGraphBands = new ObservableCollection<BarGraphBand>();
            _visibleBarGraphBands = new ObservableCollection<Visibility>();
            _outputLevels = new ObservableCollection<double>();
            // Every bar starts full-band, visible and at zero; later code replaces items by index
            // and never adds or removes them.
            for (int i = 0; i < NumOutputLevels; i++)
            {
                _outputLevels.Add(0.0);
                _barGraphBands.Add(BarGraphBand.Full);
                _visibleBarGraphBands.Add(Visibility.Visible);
            }

            // One bin per octave, starting at -60 with the unshifted static curve values;
            // RTACurveOffset later rewrites the curve fields in place.
            _rtaData = new ObservableCollection<RTAData>();
            int index = 0;
            foreach (double octave in RTAOctaves)
            {
                _rtaData.Add(new RTAData(-60, ResponseCurve[index], ResponseCurveUpper[index], ResponseCurveLower[index]));
                index++;
            }
            // Default analyser source; RTASource changes it and sends it to the unit.
            _rtaSource = "cal";
            _rtaCurveOffset = 0.0;
            _micGain = 0;
            _unitMicGain = 0L;
            _micOffset = 0;
            _micSPL = 0;
            _splEnable = false;
            _splCalibrated = false;
            // The AutoEQ engine shares the same auditorium; AutoEqRun starts and stops it.
            _autoEQ = new AutoEQ(auditorium);
            _autoEqEnable = true;
            _autoEqRun = false;
            _autoEqStatusMessage = "";
            _genFreqAvail = true;
            _CrossoverRtaView = false;
            // Set the unit time to the PC time and periodically update it.
            _dateTime = new DateTime(DateTime.Now.Ticks);
            // The timer runs on a thread-pool thread and advances the local clock by one second
            // per tick, raising DateTime from that thread. The clock is resynchronised only when
            // GetTimeResp or the DateTime setter runs; the lock keeps a tick from undoing that.
            _timer = new Timer((a) =>
            {
                lock (_dateTimeLock) _dateTime = _dateTime + new TimeSpan(0, 0, 1);  // Add one second.
                RaisePropertyChanged("DateTime");
            }, null, 1000, 1000);
            // The display strings are set once here with "HH:mm:ss"; the timer tick raises only
            // DateTime, so JsdDate and JsdTime change only when the DateTime setter or GetTimeResp
            // runs. Those use TimeSpan.ToString(), which appends a fraction when the time carries
            // sub-second ticks.
            _jsdDate = _dateTime.ToString("MM/dd/yyyy");
            _jsdTime = _dateTime.ToString("HH:mm:ss");
            _timezone = new UnitTimeZone();

            _Bypass = false;
            _CalibrationStatus = false;
        } 

        #endregion

        /// <summary>
        /// Sets which bars are shown and which band each output bar represents for a channel
        /// configuration. Only items are replaced, so bound views see per-item changes. A
        /// configuration with no case here leaves both collections as they were, and visibility
        /// entries that a case does not write keep their previous value.
        /// </summary>
        public void SetBarGraphOuputs(Config.ChannelConfiguration chnlConfig)
        {
            switch (chnlConfig)
            {
                case Config.ChannelConfiguration.chConfigDriveIn:
                    {
                        // Bars 0 to 5 are outputs and 6 to 9 inputs; bars 10 and up are hidden in
                        // this layout.
                        for (int i = 0; i < 6; i++)
                        {    // Outputs L, R, C, RS, SW 1,2
                            _barGraphBands[i] = BarGraphBand.Full;
                        }
                        // Inputs AL, AR, DL, DR  
                        for (int i = 6; i < 10; i++)
                        {
                            _visibleBarGraphBands[i] = Visibility.Visible;
                        }
                        // LFE bars
                        for (int i = 10; i < NumOutputLevels; i++)
                        {      
                            _visibleBarGraphBands[i] = Visibility.Collapsed;
                        }
                        break;
                    }
                case Config.ChannelConfiguration.ChConfig5_1:
                    {
                        for (int i = 0; i < 6; i++)//Outputs L, R, C, RS, FL, FR 
                        {
                            _barGraphBands[i] = BarGraphBand.Full;
                        }
                        // Bars 5 and 6 are shown explicitly, then 7 to 9, so bars 5 to 9 end up
                        // visible.
                        _visibleBarGraphBands[5] = Visibility.Visible;
                        _visibleBarGraphBands[6] = Visibility.Visible;

                        //Inputs AL, AT, DL, DR
                        for (int i = 7; i < 10; i++)
                        {
                            _visibleBarGraphBands[i] = Visibility.Visible;
                        }
                        // LFE's
                        for (int i = 10; i < NumOutputLevels; i++)
                        {      
                            _visibleBarGraphBands[i] = Visibility.Collapsed;
                        }
                        break;
                    }

                case Config.ChannelConfiguration.ChConfig5_1Biamp:
                    {
                        // The body also increments i, so each pass covers a pair: i = 0 writes [0]
                        // = Low and [1] = High, then the loop moves i to 2, giving pairs (0,1),
                        // (2,3) and (4,5).
                        for (int i = 0; i < 6; i++)  // Outputs LB, LL, RB, RL, CB, CL
                        {
                            _barGraphBands[i++] = BarGraphBand.Low;
                            _barGraphBands[i] = BarGraphBand.High; 
                        }
                        // Inputs DL and DR on VU Meter
                        _visibleBarGraphBands[6] = Visibility.Visible;
                        // Only two inputs are shown in this layout; bars 8 and 9 are collapsed and
                        // the bars from 10 up are shown.
                        _visibleBarGraphBands[7] = Visibility.Visible;
                        _visibleBarGraphBands[8] = Visibility.Collapsed;
                        _visibleBarGraphBands[9] = Visibility.Collapsed;
                        // LFE bars
                        for (int i = 10; i < NumOutputLevels; i++)
                        {
                            _visibleBarGraphBands[i] = Visibility.Visible;
                        }
                        break;
                    }

                case Config.ChannelConfiguration.ChConfig7_1DS:
                    {
                        for (int i = 0; i < 6; i++)
                        {    // Outputs L, R, C, RS, SW 1, 2
                            _barGraphBands[i] = BarGraphBand.Full;
                        }
                        // Inputs AL, AR, DL, DR
                        for (int i = 6; i < 10; i++)
                        {
                            _visibleBarGraphBands[i] = Visibility.Visible;
                        }
                        // LFEs and Screen Left/Right
                        for (int i = 10; i < NumOutputLevels; i++)
                        {     
                            _visibleBarGraphBands[i] = Visibility.Collapsed;
                        }
                        break;
                    }
                case Config.ChannelConfiguration.chConfig7_1DSBiamp:
                    {
                        // Same pairing as the 5.1 bi-amp case: each pass writes two bars as Low
                        // then High.
                        for (int i = 0; i < 6; i++) // Outputs LB, LL, RB, RL, CB, CL
                        {
                            _barGraphBands[i++] = BarGraphBand.Low;
                            _barGraphBands[i] = BarGraphBand.High; 
                        }
                        // Inputs, LFEs and Screen Left/Right
                        for (int i = 6; i < NumOutputLevels; i++)
                        {     
                            _visibleBarGraphBands[i] = Visibility.Visible;
                        }
                        break;
                    }
                case Config.ChannelConfiguration.ChConfig7_1SDDS:
                    {
                        for (int i = 0; i < 6; i++)
                        {    // Outputs L, R, C, RS, SW 1,2
                            _barGraphBands[i] = BarGraphBand.Full;
                        }
                        //Inputs FL, FR, AL, AR, DL, DR
                        for (int i = 5; i < 10; i++)
                        {
                            _visibleBarGraphBands[i] = Visibility.Visible;
                        }
                        //LFE's 
                        for (int i = 10; i < NumOutputLevels; i++)
                        {      
                            _visibleBarGraphBands[i] = Visibility.Collapsed;
                        }
                        break;
                    }
            }
        }

        #region register-mapped properties (behaviors)

        public OutputBoards OutputBoard
        {
            get { return _outputBoard; }
            // Stores the board without raising PropertyChanged or sending a command;
            // OutputBoardName does not notify either.
            set
            {
                if (value != _outputBoard)
                {
                    _outputBoard = value;
                }
            }
        }

        public int UnitChannels
        {
            get { return _unitChannels; }
            // Local only: no notification and no command.
            set
            {
                if (value != _unitChannels)
                {
                    _unitChannels = value;
                }
            }
        }
        public void SystemMuteToggle()
        {
            // Goes through the property so the toggle is both notified and sent to the unit.
            Muted = !Muted;
        }
        public bool Muted
        {
            get { return _muted; }
            // The view is notified first, then "jsd60.sys.mute" with 1 or 0 is sent. While updates
            // are deferred or the link is down only local state changes, and nothing in this class
            // resends it later.
            set
            {
                if (value != _muted)
                {
                    _muted = value;
                    RaisePropertyChanged("Muted");
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        int i = _muted ? 1 : 0;
                        JSDCommand cmd = new JSDCommand(_auditorium.Connection,
                                             "jsd60.sys.mute" + '\t' + i.ToString());
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);        //fire and forget
                    }
                }
            }
        }

        public double MainFader
        {
            get { return _faderLevel; }
            // Keeps _unitLevel in step with the new display value, then sends the unit form, not
            // the display value, with "jsd60.sys.fader".
            set
            {
                if (value != _faderLevel)
                {
                    _faderLevel = value;
                    RaisePropertyChanged("MainFader");
                    if (_unitLevel != value.ToUnitLong(1))
                    {
                        _unitLevel = value.ToUnitLong(1);
                    }
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        JSDCommand cmd = new JSDCommand(_auditorium.Connection,
                                                        "jsd60.sys.fader" + '\t' + _unitLevel.ToString());
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);    //fire and forget
                    }
                }
            }
        }

        public DateTime DateTime
        {
            get { return _dateTime; }
            // Setting the clock from the view updates the unit form and both display strings, then
            // sends the time to the unit. Reads through the getter are not locked; only writes
            // are.
            set
            {
                if (value != _dateTime)
                {
                    lock (_dateTimeLock) _dateTime = value;
                    // The unit receives the time as a Unix-time number, and GetTimeResp reads the
                    // same form back.
                    _unitDateTime = (long)_dateTime.ToUnixTime();
                    JsdDate = _dateTime.ToString("MM/dd/yyyy");
                    JsdTime = _dateTime.TimeOfDay.ToString();
                    RaisePropertyChanged("DateTime");
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        string args = "jsd60.sys.time\t" + _unitDateTime;
                        JSDCommand cmd = new JSDCommand(_auditorium.Connection, args);
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);  //fire and forget
                    }
                }
            }
        }

        public UnitTimeZone TimeZone
        {
            get { return _timezone; }
            set
            {
                // The command is sent before PropertyChanged is raised; the argument text comes
                // from the time zone object itself.
                if (value != _timezone)
                {
                    _timezone = value;
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        string args = "jsd60.sys.tz" + '\t' + _timezone.GetTimeZoneCmdArgs();
                        JSDCommand cmd = new JSDCommand(_auditorium.Connection, args);
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);  //fire and forget
                    }
                    RaisePropertyChanged("TimeZone");
                }
            }
        }
        /// <summary>
        /// The three bar collections are exposed for binding only; their items are replaced in
        /// place by this class and never reassigned.
        /// </summary>
        public ObservableCollection<BarGraphBand> BarGraphBands
        {
            get { return _barGraphBands; }
        }

        public ObservableCollection<Visibility> VisibleBarGraphBands
        {
            get { return _visibleBarGraphBands; }
        }

        public ObservableCollection<double> OutputLevels
        {
            get { return _outputLevels; }
        }

        #endregion // register-mapped properties (behaviors)

        #region RTA properties

        public ObservableCollection<RTAData> RTAData
        {
            get { return _rtaData; }
        }
        /// <summary>
        /// Each offset is applied to the static base curve, not to the current bin values, so
        /// offsets do not accumulate: with a base of -3, an offset of 2 gives -1 and a later offset
        /// of 5 gives 2, not 4. The loops write _rtaData by the index of the static lists, so both
        /// must hold the same 30 entries.
        /// </summary>
        public double RTACurveOffset
        {
            get { return _rtaCurveOffset; }
            set
            {
                if (value != _rtaCurveOffset)
                {
                    _rtaCurveOffset = value;
                    int index = 0;
                    foreach (double curveValue in ResponseCurve)
                    {
                        _rtaData[index++].CurveValue = curveValue + _rtaCurveOffset;
                    }
                    index = 0;
                    foreach (double curveValue in ResponseCurveUpper)
                    {
                        _rtaData[index++].CurveUpperLimit = curveValue + _rtaCurveOffset;
                    }

                    index = 0;
                    foreach (double curveValue in ResponseCurveLower)
                    {
                        _rtaData[index++].CurveLowerLimit = curveValue + _rtaCurveOffset;
                    }
                    RaisePropertyChanged("RTACurveOffset");
                }
            }
        }

        public long RTADecay
        {
            get { return _rtaDecay; }
            // Changing the decay sends "jsd60.sys.rta_decay"; GetRTADecayResp also goes through
            // this setter, so a decay read from the unit that differs from the local value is sent
            // back when updates are not deferred.
            set
            {
                if (value != _rtaDecay)
                {
                    _rtaDecay = value;
                    RaisePropertyChanged("RTADecay");
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        string args = "jsd60.sys.rta_decay" + '\t' + _rtaDecay;
                        JSDCommand cmd = new JSDCommand(_auditorium.Connection, args);
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);  //fire and forget
                    }
                }
            }
        }

        public double RTAOffset
        {
            get { return _rtaOffset; }
            // Local only; it takes effect when the next RTA reply is parsed.
            set
            {
                if (value != _rtaOffset)
                {
                    _rtaOffset = value;
                    RaisePropertyChanged("RTAOffset");
                }
            }
        }

        public string RTASource
        {
            get { return _rtaSource; }
            set
            {
                if (value != _rtaSource)
                {
                    _rtaSource = value;
                    RaisePropertyChanged("RTASource");
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        string args = "jsd60.sys.rta_source" + '\t' + _rtaSource;
                        JSDCommand cmd = new JSDCommand(_auditorium.Connection, args);
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);  //fire and forget
                    }
                }
            }
        }

        /// <summary>
        /// Loads a target response curve from an INI file with one section per band. The name used
        /// in log messages is the text after the last backslash, or the whole path when there is
        /// none.
        /// </summary>
        public void RespCurveFile(string fileName)
        {
            int i = fileName.LastIndexOf('\\');
            string iniName=fileName.Substring(i + 1);
            
            try
            {
                if (File.Exists(fileName))
                {
                    IniParser CurveFileSettings = new IniParser(fileName);  //Instantiate parser, read in all lines
                    // The chained assignment writes both the shared static table and this
                    // instance's bin. The loaded values are written without _rtaCurveOffset, so a
                    // non-zero offset is not applied to them until RTACurveOffset changes.
                    for (int j = 0; j < RTAOctaves.Count; j++)
                    {
                        _rtaData[j].CurveValue = ResponseCurve[j] = CurveFileSettings.GetDoubleSetting(_iniBandNames[j], "Value");
                        _rtaData[j].CurveUpperLimit = ResponseCurveUpper[j] = CurveFileSettings.GetDoubleSetting(_iniBandNames[j], "Max");
                        _rtaData[j].CurveLowerLimit = ResponseCurveLower[j] = CurveFileSettings.GetDoubleSetting(_iniBandNames[j], "Min");
                    }
                    JSDDataSource.Instance.LogSystemMessage(Properties.Resources.ResponseCurveFile + " " + iniName);
                }
                else
                    JSDDataSource.Instance.LogSystemMessage(Properties.Resources.FileOpenError + " " + iniName);
            }
            catch { JSDDataSource.Instance.LogSystemMessage(Properties.Resources.FileOpenError + " " + iniName); }  
        }

        #endregion // RTA properties

        #region other stuff (not necessarily behaviors)

        /// <summary>
        /// Reads all system-level settings from the unit in a fixed sequence. Each query blocks the
        /// calling thread until WaitForResponse returns, and each reply is parsed only when that
        /// call returns true, so a failed query leaves the previous value in place and the sequence
        /// carries on.
        /// </summary>
        internal void QueryDevice()
        {
            _auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("ReceivingSystemControlParams"), Properties.Resources.pngConnecting);
            // Clear deltas.
            JSDCommand cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.delta");
            // The delta request goes first, and its reply is not examined.
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            cmd.WaitForResponse();      // It doesn't matter what it says.

            cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.ver");
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())  // blocks
                GetUnitVersionResp(cmd);

            cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.time");
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())  // blocks
                GetTimeResp(cmd);

            cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.tz");
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())  // blocks
                GetTimeZoneResp(cmd);

            cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.mute");
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())  // blocks
                GetMuteResp(cmd);

            cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.fader");
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())  // blocks
                GetFaderResp(cmd);

            cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.bar_height");
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())  // blocks
                GetOutputLevelsResp(cmd);
            
            cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.rta");
            // Only the analyser query is allowed to retry its read.
            cmd.ShouldRetryRead = true;
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())  // blocks
                GetRTALevelsResp(cmd);

            cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.rta_decay");
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())  // blocks
                GetRTADecayResp(cmd);

            cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.rta_gain");
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())  // blocks
                GetRTAGainResp(cmd);

            // After a fresh read the SPL meter and auto-EQ start disabled, and calibration must be
            // redone by SetAutoEqEnable before UpdateAutoEqEnable re-enables them.
            _splCalibrated = false;
            SPLEnable = false;
            AutoEqEnable = false;

            //Calibration
            cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.bypass");
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())  // blocks
                GetBypassResp(cmd);

            // Component info and unit status refresh after the system settings are in place.
            _auditorium.ComponentInfo.UpdateComponentInfo();   
            _auditorium.UnitStatus.UpdateUnitStatus();
        }

        /// <summary>
        /// Re-reads only what the delta bit mask reports as changed, so both fader and mute are
        /// queried when both bits are set. A failed fader query returns at once, so a mute change
        /// in the same delta is not read until a later delta.
        /// </summary>
        internal void UpdateDelta(long delta)
        {
            if ((delta & (long)Connection.DeltaFlags.FaderLevel) != 0)  // fader changed
            {
                JSDCommand cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.fader");
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (!cmd.WaitForResponse())  // blocks
                    return;
                GetFaderResp(cmd);
            }
            if ((delta & (long)Connection.DeltaFlags.Mute) != 0)  // mute changed
            {
                JSDCommand cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.mute");
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (!cmd.WaitForResponse())  // blocks
                    return;
                GetMuteResp(cmd);
            }

        }

        /// <summary>
        /// Ignores the whole reply unless it has at least seven fields; the fields are taken by
        /// position in VersionItem order.
        /// </summary>
        private void GetUnitVersionResp(JSDCommand cmd)
        {
            if (cmd.Result.Count >= (int)VersionItem.numItems)
            {
                Versions[(int)VersionItem.MainPCB] = cmd.Result[0];
                Versions[(int)VersionItem.Bootloader] = cmd.Result[1];
                Versions[(int)VersionItem.MainPIC] = cmd.Result[2];
                Versions[(int)VersionItem.DSP] = cmd.Result[3];
                Versions[(int)VersionItem.FrontPIC] = cmd.Result[4];
                Versions[(int)VersionItem.RearType] = cmd.Result[5];
                Versions[(int)VersionItem.RearPCB] = cmd.Result[6];

                if (!int.TryParse(cmd.Result[2].Trim(), out _mainPicVer))
                    _mainPicVer = 0;

                // handle version-dependent features
                int mainPicVer = _mainPicVer;
                // Each feature flag compares the main PIC version against a JSDolphinVersion
                // constant; fade and mic-over-AES share one threshold, as do LFE2 and parametric
                // EQ.
                if (mainPicVer >= JSDolphinVersion.JSD60_140424)
                    _supportsFadeUpFadeDown = true;
                else
                    _supportsFadeUpFadeDown = false;

                if (mainPicVer >= JSDolphinVersion.JSD60_140424)
                    _supportsMicOverAES = true;
                else
                    _supportsMicOverAES = false;

                if (mainPicVer >= JSDolphinVersion.JSD60_130529)
                    _supports8ChannelAnalog = true;
                else
                    _supports8ChannelAnalog = false;

                if (mainPicVer >= JSDolphinVersion.JSD60_160302)
                    _supportsLFE2 = true;
                else
                    _supportsLFE2 = false;

                if (mainPicVer >= JSDolphinVersion.JSD60_160302)
                    _supportsParametricEQ = true;
                else
                    _supportsParametricEQ = false;

                if (mainPicVer >= JSDolphinVersion.JSD60_160519)
                    _supportsEqParamArray = true;
                else
                    _supportsEqParamArray = false;

                // REAR TYPE should be None, x, a, or n.
                string result;
                // The rear type is lowercased, and an empty value becomes "None", which the case
                // list matches directly.
                if (string.IsNullOrEmpty(Versions[(int)VersionItem.RearType].ToLower()))
                    result = "None";
                else
                    result = Versions[(int)VersionItem.RearType].ToLower();
                // Each known card sets the board and uses 9 channels when LFE2 is supported, else
                // 8. An unrecognised letter falls to Analog8 with 9 channels whatever the
                // firmware. Board and channel count are written to fields, so no PropertyChanged
                // is raised for them.
                switch (result)
                {
                    case "none":
                    case "None":
                        {
                            _outputBoard = OutputBoards.Analog8;
                            if (_supportsLFE2)
                                _unitChannels = 9;
                            else
                                _unitChannels = 8;
                            break;
                        }
                    case "x":
                        {
                            _outputBoard = OutputBoards.BiAmp;
                            if (_supportsLFE2)
                                _unitChannels = 9;
                            else
                                _unitChannels = 8;
                            break;
                        }
                    case "a":
                        {
                            _outputBoard = OutputBoards.AES;
                            if (_supportsLFE2)
                                _unitChannels = 9;
                            else
                                _unitChannels = 8;
                            break;
                        }
                    case "n":
                        {
                            _outputBoard = OutputBoards.BLUlink;
                            if (_supportsLFE2)
                                _unitChannels = 9;
                            else
                                _unitChannels = 8;
                            break;
                        }
                    default:
                        {
                            _outputBoard = OutputBoards.Analog8;
                            _unitChannels = 9;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Same list object as the public Versions field.
        /// </summary>
        public List<string> Version
        {
            get { return Versions; }
        }

        public bool SupportsFadeUpFadeDown
        {
            get { return _supportsFadeUpFadeDown; }
        }

        public bool SupportsMicOverAES
        {
            get { return _supportsMicOverAES; }
        }

        public bool Supports8ChannelAnalog
        {
            get { return _supports8ChannelAnalog; }
        }
        public bool SupportsLFE2
        {
            get { return _supportsLFE2; }
        }

        public bool SupportsParametricEQ
        {
            get { return _supportsParametricEQ; }
        }
        public bool SupportsEqParamArray
        {
            get { return _supportsEqParamArray; }
        }

        /// <summary>
        /// Resynchronises the local clock from the unit, blocking until the reply arrives.
        /// </summary>
        public void GetUnitTime()
        {
            JSDCommand cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.time");
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())  // blocks
                GetTimeResp(cmd);
        }
        /// <summary>
        /// Reads field 0 with no count check, so the reply must have at least one field. A
        /// non-numeric value is logged and the local clock keeps running unchanged.
        /// </summary>
        private void GetTimeResp(JSDCommand cmd)
        {
            double time;
            if (!double.TryParse(cmd.Result[0].Trim(), out time))
            {
                JSDDataSource.Instance.LogSystemMessage(
                    String.Format(Properties.Resources.ParseResultFailed,
                                  cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                return;
            }

            _unitDateTime = (long)time;
            // Written through the field, not the DateTime setter, so the time just read is not
            // sent back to the unit.
            lock (_dateTimeLock) _dateTime = time.ToDateTime();
            JsdDate = _dateTime.ToString("MM/dd/yyyy");
            JsdTime = _dateTime.TimeOfDay.ToString();
            RaisePropertyChanged("DateTime");

        }
        public string JsdTime        //Holds the string to display in the widget
        {
            get { return _jsdTime; }
            set
            {
                if (value != _jsdTime)
                {
                    _jsdTime = value;
                    RaisePropertyChanged("JsdTime");
                }
            }
        }
        public string JsdDate        //Holds the string to display in the widget
        {
            get { return _jsdDate; }
            set
            {
                if (value != _jsdDate)
                {
                    _jsdDate = value;
                    RaisePropertyChanged("JsdDate");
                }
            }
        }
        /// <summary>
        /// Sends the current time zone without a new object being assigned, and raises TimeZone
        /// even when nothing is sent because updates are deferred or the link is down.
        /// </summary>
        public void SetUnitTimeZone()
        {
            if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
            {
                string args = "jsd60.sys.tz" + '\t' + _timezone.GetTimeZoneCmdArgs();
                JSDCommand cmd = new JSDCommand(_auditorium.Connection, args);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);   //fire and forget
            }

            RaisePropertyChanged("TimeZone");
        }
        public void GetUnitTimeZone()
        {
            JSDCommand cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.tz");
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())      // blocks
                GetTimeZoneResp(cmd);
        }

        /// <summary>
        /// Expects four fields: an offset in seconds, a DST flag, the standard-time name and the
        /// daylight-time name. With fewer the reply is logged and ignored.
        /// </summary>
        private void GetTimeZoneResp(JSDCommand cmd)
        {
            if (cmd.Result.Count < 4)
            {
                JSDDataSource.Instance.LogSystemMessage(
                    String.Format(Properties.Resources.ParseResultFailed,
                                  cmd.Result.Count, cmd.ToCommandString().TrimEnd('\r')));
                return;
            }

            long seconds;
            // A bad offset is logged but parsing continues; TryParse leaves seconds at 0, so the
            // zone is then set to a zero offset.
            if (!long.TryParse(cmd.Result[0].Trim(), out seconds))
            {
                JSDDataSource.Instance.LogSystemMessage(
                    String.Format(Properties.Resources.ParseResultFailed,
                                  cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
            }

            _timezone.SetTimeZoneSeconds(seconds);
            // Only the exact text "1" counts as observing DST; the displayed name is then field 3,
            // otherwise field 2. Both names are stored either way.
            if (cmd.Result[1] == "1")
            {
                _timezone.DstIsObserved = true;
                _timezone.TimeZoneName = cmd.Result[3]; //Show on GUI
            }
            else
            {
                _timezone.DstIsObserved = false;
                _timezone.TimeZoneName = cmd.Result[2]; //Show on GUI
            }
            _timezone.StdNameTimeZone = cmd.Result[2];
            _timezone.DstNameTimeZone = cmd.Result[3];

            RaisePropertyChanged("TimeZone");
        }

        /// <summary>
        /// Values other than 0 and 1 are logged but still applied: an unparsable value leaves
        /// muteValue at 0 and unmutes, while 2 is logged and mutes. The field is set directly, so
        /// no mute command goes back.
        /// </summary>
        private void GetMuteResp(JSDCommand cmd)
        {
            // Check if parse is legal.  If not, log.
            long muteValue;
            if (!long.TryParse(cmd.Result[0].Trim(), out muteValue) || (muteValue != 1 && muteValue != 0))
            {
                JSDDataSource.Instance.LogSystemMessage(
                    String.Format(Properties.Resources.ParseResultFailed,
                                  cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
            }

            _muted = ((muteValue == 0) ? false : true);
            RaisePropertyChanged("Muted");
        }

        /// <summary>
        /// TryParse writes straight into _unitLevel, so a bad value leaves it at 0 and a value
        /// outside 0 to 1000 is logged but kept; the fader display is then derived from whatever
        /// was stored.
        /// </summary>
        private void GetFaderResp(JSDCommand cmd)
        {
            // Check if parse is legal.  If not, log.
            if (!long.TryParse(cmd.Result[0].Trim(), out _unitLevel) || _unitLevel < 0 || _unitLevel > 1000)
            {
                JSDDataSource.Instance.LogSystemMessage(
                    String.Format(Properties.Resources.ParseResultFailed,
                                  cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
            }

            _faderLevel = _unitLevel.FromUnitLong();
            RaisePropertyChanged("MainFader");
        }
        /// <summary>
        /// Needs at least 14 fields; fewer logs the count and leaves all bars unchanged.
        /// </summary>
        public void GetOutputLevelsResp(JSDCommand cmd)
        {
            if (cmd.Result.Count >= NumOutputLevels)  // 9 outputs + 5 inputs
            {
                for (int i = 0; i < NumOutputLevels; i++)  // 9 outputs + 5 inputs
                {
                    double l;
                    // A field that fails to parse leaves l at 0, so that bar drops to zero for
                    // this reply.
                    if (!double.TryParse(cmd.Result[i].Trim(), out l))
                    {
                        if (!_outputLvlErrReported)
                        {
                            JSDDataSource.Instance.LogSystemMessage(
                                String.Format(Properties.Resources.ParseResultFailed,
                                              cmd.Result[i],
                                              cmd.ToCommandString().TrimEnd('\r')));
                            _outputLvlErrReported = true;
                        }
                    }
                    else
                        _outputLvlErrReported = false;

                    // Scales by the 48-unit level range: 24 gives 0.5, while 45 gives 0.9375,
                    // which is above 0.9 and so is capped to 0.889.
                    double real = l * (1 / OutputLevelRange);
                    if (real > .9)  // Addresses line color change if peak level above 0.
                        real = .889;
                    OutputLevels[i] = real;
                }
            }
            else
            {
                JSDDataSource.Instance.LogSystemMessage(
                    String.Format(Properties.Resources.ParseResultFailed,
                                  cmd.Result.Count, cmd.ToCommandString().TrimEnd('\r')));
                _outputLvlErrReported = true;
            }
        }

        /// <summary>
        /// Needs 31 fields: 30 octave bins in RTAOctaves order, then one overall level.
        /// </summary>
        public void GetRTALevelsResp(JSDCommand cmd)
        {
            int RTABands = 31;
            if (cmd.Result.Count >= RTABands)  // 30 octaves + 1 overall  
            {
                for (int i = 0; i < RTABands; i++)
                {
                    long l;
                    // A field that fails to parse leaves l at 0 and is still applied, giving the
                    // converted zero plus the offsets.
                    if (!long.TryParse(cmd.Result[i].Trim(), out l))
                    {
                        if (!_rtaLvlErrReported)
                        {
                            JSDDataSource.Instance.LogSystemMessage(
                                String.Format(Properties.Resources.ParseResultFailed,
                                              cmd.Result[i],
                                              cmd.ToCommandString().TrimEnd('\r')));
                            _rtaLvlErrReported = true;
                        }
                    }
                    else
                        _rtaLvlErrReported = false;

                    // Each bin combines the converted level with the microphone correction for
                    // that band from AutoEQ.MicResp, the microphone offset and the analyser
                    // offset. The overall field adds a fixed 67 and the microphone offset but not
                    // the analyser offset.
                    if (i < (RTABands - 1))
                        _rtaData[i].Value = l.FromUnitLong() + AutoEQ.MicResp[i] + _micOffset + _rtaOffset; // update octave bins
                    else
                        MicSPL = (l.FromUnitLong() + 67.0 + _micOffset); //update Overall bin to put Mic SPL Meter in RTA Readout
                }
            }
            else
            {
                JSDDataSource.Instance.LogSystemMessage(
                    String.Format(Properties.Resources.ParseResultFailed,
                                  cmd.Result.Count, cmd.ToCommandString().TrimEnd('\r')));
                _rtaLvlErrReported = true;
            }
        }

        public void GetRTADecayResp(JSDCommand cmd)
        {
            long l;
            // Out-of-range or unparsable values are logged and dropped, leaving the decay
            // unchanged.
            if (!long.TryParse(cmd.Result[0].Trim(), out l) || (l < 0 || l > 250))
            {
                JSDDataSource.Instance.LogSystemMessage(
                    String.Format(Properties.Resources.ParseResultFailed,
                                  cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                return;
            }
            RTADecay = l;
        }

        private void GetRTAGainResp(JSDCommand cmd)
        {
            long l;
            // Unlike the decay, an out-of-range or unparsable gain is logged but still stored (0
            // when unparsable). The fields are set directly, so no gain command goes back and
            // SPLEnable is not touched as it is in the MicGain setter.
            if (!long.TryParse(cmd.Result[0].Trim(), out l) || (l < -7350 || l > 1200))
            {
                JSDDataSource.Instance.LogSystemMessage(
                    String.Format(Properties.Resources.ParseResultFailed,
                                  cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
            }
            _unitMicGain = l;
            _micGain = l.FromUnitLong();
            RaisePropertyChanged("MicGain");
        }

        private void GetBypassResp(JSDCommand cmd)
        {
            // An empty reply is ignored. A bad value is logged and treated as 0 (bypass off);
            // other non-zero values turn bypass on.
            if (cmd.Result.Count > 0)
            {
                long l;
                if ((!long.TryParse(cmd.Result[0].Trim(), out l)) || (l != 1 && l != 0))
                {
                    JSDDataSource.Instance.LogSystemMessage(
                        String.Format(Properties.Resources.ParseResultFailed,
                                      cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                }
                // Bypass is set through its field so no command goes back, while CalibrationStatus
                // goes through its property so its binding is notified.
                _Bypass = ((l == 0) ? false : true);
                CalibrationStatus = _Bypass;
                RaisePropertyChanged("Bypass");
            }
        }
        /// <summary>
        /// Zeroes the bar at each configured channel's ChannelId, which must therefore be below 14,
        /// and drops every analyser bin to -100. The SPL reading is left as it is.
        /// </summary>
        public void ClearLevels()
        {
            foreach (Channel chnl in _auditorium.Config.ChannelsCol)
            {
                int i = (int)chnl.ChannelId;
                OutputLevels[i] = 0;
            }
            foreach (RTAData bin in _rtaData)
            {
                bin.Value = -100.0;
            }
        }
        /// <summary>
        /// CrossoverRtaView and CrossoverPlotView share one flag and are always opposites, so each
        /// setter raises both names.
        /// </summary>
        public bool CrossoverRtaView
        {
            get { return _CrossoverRtaView; }
            set
            {
                if (value != _CrossoverRtaView)
                {
                    _CrossoverRtaView = value;
                    RaisePropertyChanged("CrossoverRtaView");
                    RaisePropertyChanged("CrossoverPlotView");
                }
            }
        }

        public bool CrossoverPlotView
        {
            get { if (_CrossoverRtaView) return false; else return true; }
            // Unlike CrossoverRtaView, this setter raises both names even when the value does not
            // change.
            set
            {
                if (value == true)
                    _CrossoverRtaView = false;
                else
                    _CrossoverRtaView = true;
                RaisePropertyChanged("CrossoverPlotView");
                RaisePropertyChanged("CrossoverRtaView");
            }
        }


        //Calibration status if on or off
        private bool _CalibrationStatus = false;
        /// <summary>
        /// Mirrors Bypass and the auto-EQ run state; set from the Bypass setter, GetBypassResp,
        /// AutoEqRun and AutoEqEnded.
        /// </summary>
        public bool CalibrationStatus
        {
            get { return _CalibrationStatus; }
            set
            {
                if (value != _CalibrationStatus)
                {
                    _CalibrationStatus = value;
                    RaisePropertyChanged("CalibrationStatus");        
                }
            }
        }

        private bool _Bypass = false;
        public bool Bypass
        {
            get { return _Bypass; }
            // Turning bypass on or off also sets CalibrationStatus. Unlike the other setters it
            // waits for the unit's reply, blocking the caller, though the reply is not checked.
            set
            {
                if (value != _Bypass)
                {
                    _Bypass = value;
                    CalibrationStatus = value;
                    RaisePropertyChanged("Bypass");
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        int i = _Bypass ? 1 : 0;
                        JSDCommand cmd = new JSDCommand(_auditorium.Connection,
                                             "jsd60.sys.bypass" + '\t' + i.ToString());
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                        cmd.WaitForResponse();
                    }
                }
            }
        }

        //When True, the gen freq controls are enabled.  Set to false when the user starts auto eq and
        //set to true again when the user hits stop.
        public bool GenFreqAvail
        {
            get { return _genFreqAvail; }
            set
            {
                if (value != _genFreqAvail)
                {
                    _genFreqAvail = value;
                    RaisePropertyChanged("GenFreqAvail");
                }
            }
        }

        public bool SPLEnable
        {
            get { return _splEnable; }
            // Local only; set by MicGain, the auto-EQ enable checks and QueryDevice.
            set
            {
                if (value != _splEnable)
                {
                    _splEnable = value;
                    RaisePropertyChanged("SPLEnable");
                }
            }
        }

        public AutoEQ AutoEQ { get { return _autoEQ; } }

        public bool AutoEqEnable
        {
            // The getter has a side effect: while disconnected it clears the stored flag without
            // raising PropertyChanged, so after reconnecting it stays false until something sets
            // it true again.
            get
            {
                if (!_auditorium.Connection.Connected)
                {
                    _autoEqEnable = false;
                    return false;
                }
                else
                    return _autoEqEnable;
            }
            set
            {
                if (value != _autoEqEnable)
                {
                    _autoEqEnable = value;
                    RaisePropertyChanged("AutoEqEnable");
                }
            }
        }
        /// <summary>
        /// Checks in order: no auditorium, parametric EQ on, an LFE channel selected, then a
        /// microphone level below 10. The first failing check disables auto-EQ (the microphone
        /// check also disables SPL); only a full pass marks SPL as calibrated and enables both.
        /// </summary>
        public void SetAutoEqEnable()  //set by connection/disconnection
        {
            if (_auditorium == null) { AutoEqEnable = false; return; }
            Channel chnl = _auditorium.Config.SelectedChannel;

            if (_auditorium.Config.ParametricEQ == true)
            { AutoEqEnable = false; return; }

            if (chnl.ChannelId == Channel.Channels.LFE1 || chnl.ChannelId == Channel.Channels.LFE2)
            { AutoEqEnable = false; return; }

            // With _micSPL at 9.5 this branch turns off both SPL and auto-EQ; at 10 or more the
            // calibration step below runs.
            if (_micSPL < 10)  //Need Mic
            { SPLEnable = false; AutoEqEnable = false; return; }

            _splCalibrated = true;
            SPLEnable = true;
            AutoEqEnable = true;
        }

        public void UpdateAutoEqEnable()  //Differs from SetAutoEqEnable in that it doesn't set _splCalibrated = true,
        {                                   //and there's no parametric EQ check.
            if (_auditorium == null) { AutoEqEnable = false; return; }
            Channel chnl = _auditorium.Config.SelectedChannel;

            if (chnl.ChannelId == Channel.Channels.LFE1 || chnl.ChannelId == Channel.Channels.LFE2)
            { AutoEqEnable = false; return; }

            if (_micSPL < 10)  //Need Mic
            { SPLEnable = false; AutoEqEnable = false; return; }

            // When calibration has never passed and every check succeeds, both flags are left as
            // they were.
            if (_splCalibrated)
            {
                SPLEnable = true;
                AutoEqEnable = true;
            }
        }

        public bool? AutoEqRun
        {
            get
            {
                return _autoEqRun;
            }
            set
            {
                // Setting true while connected asks the user a Yes/No question; both answers start
                // a run, passing true for Yes and false for No, mark calibration on and lock the
                // generator frequency controls. While disconnected the value is reset to false,
                // and PropertyChanged still fires so a bound toggle returns to off.
                if (value != _autoEqRun)
                {
                    _autoEqRun = value;
                    if (_autoEqRun == true)
                    {
                        if (_auditorium.Connection.Connected)
                        {
                            if (MessageBox.Show(Properties.Resources.AutoEQWarning,
                                                Properties.Resources.Warning,
                                                MessageBoxButton.YesNo,
                                                MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.Yes)
                            {
                                _autoEQ.AutoEqStart(true);
                                CalibrationStatus = true;
                                GenFreqAvail = false;
                            }
                            else
                            {
                                _autoEQ.AutoEqStart(false);
                                CalibrationStatus = true;
                                GenFreqAvail = false;
                            }
                        }
                        else
                            _autoEqRun = false;
                    }
                    else
                    {
                        _autoEQ.AutoEqStop();
                        CalibrationStatus = false;
                        GenFreqAvail = true;
                    }
                    RaisePropertyChanged("AutoEqRun");
                }
            }
        }

        /// <summary>
        /// A run has ended by itself: the toggle shows stopped and the generator frequency controls
        /// unlock, as the AutoEqRun setter's stop branch does, keeping the run's own message.
        /// </summary>
        internal void AutoEqEnded()
        {
            // Acts only while a run is marked as started, so a repeat call or a call after a
            // manual stop does nothing. It does not call AutoEqStop, and it leaves
            // AutoEqStatusMessage alone.
            if (_autoEqRun == true)
            {
                _autoEqRun = false;
                CalibrationStatus = false;
                GenFreqAvail = true;
                RaisePropertyChanged("AutoEqRun");
            }
        }

        public string AutoEqStatusMessage
        {
            get
            {
                return _autoEqStatusMessage;
            }
            // Raises PropertyChanged on every assignment, even when the text is unchanged.
            set
            {
                _autoEqStatusMessage = value;
                RaisePropertyChanged("AutoEqStatusMessage");
            }
        }

        public double MicGain
        {
            get { return _micGain; }
            set
            {
                // Recomputes the unit form with ToUnitLong(3) and sends it with
                // "jsd60.sys.rta_gain". SPLEnable is turned on for any change, even when no
                // command is sent.
                if (value != _micGain)
                {
                    _micGain = value;
                    if (_unitMicGain != value.ToUnitLong(3))
                    {
                        _unitMicGain = value.ToUnitLong(3);
                    }
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        JSDCommand cmd = new JSDCommand(_auditorium.Connection,
                                                        "jsd60.sys.rta_gain" + '\t' + _unitMicGain.ToString());
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);    //fire and forget
                    }
                    SPLEnable = true;
                    RaisePropertyChanged("MicGain");
                }
            }
        }

        public double MicOffset
        {
            get { return _micOffset; }
            // Local only and not notified; it takes effect when the next RTA reply is parsed.
            set
            {
                if (value != _micOffset)
                {
                    _micOffset = value;
                }
            }
        }

        public double MicSPL
        {
            get { return _micSPL; }
            // Set from the last field of each RTA reply; the auto-EQ enable checks read the
            // backing field.
            set
            {
                if (value != _micSPL)
                {
                    _micSPL = value;
                    RaisePropertyChanged("MicSPL");
                }
            }
        }
        #endregion // other stuff (not necessarily behaviors)

        /// <summary>
        /// Looks up the display name by board index; it raises no notification of its own when the
        /// board changes.
        /// </summary>
        public string OutputBoardName
        {
            get { return OutputBoardNames[(int)_outputBoard]; }
        }

    }
}
