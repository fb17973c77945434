/*
 * Holds one channel's filter setup (the filter type, plus frequency, Q and gain for the low-pass
 * and high-pass sections and their limits) as a bindable model. It keeps that setup in step with
 * the unit through tab-separated jsd60.sys.channel_* commands on the auditorium's connection. The
 * type, frequency and Q setters store the value and, unless updates are deferred or the link is
 * down, queue the matching command at once. ExchangeDeviceParams pushes or pulls the whole set one
 * command at a time, UpdateDelta re-reads it when the delta marks filters as changed, and
 * ReportChannelFilterConfiguration writes it out as text. AssignAuditorium must run first, because
 * all of these dereference _auditorium.
 */
using System;
using System.Collections.ObjectModel;

namespace JSD60Lib.Model
{
    [Serializable]
    public class ChannelFilter : BindableObject
    {
        /// <summary>
        /// Each value is sent to the unit as its integer. GetChannelFilterTypeResp accepts only 0
        /// up to LFE (5), so a member added after LFE would be rejected in replies unless that
        /// bound moves.
        /// </summary>
        public enum FilterTypes
        {
            None = 0,
            LPF = 1,
            HPF = 2,
            NOTCH = 3,
            BPF = 4,
            LFE = 5,
        }

        /// <summary>
        /// Not serialized, so after deserialization this is null until AssignAuditorium runs again.
        /// </summary>
        [NonSerialized]
        private Auditorium _auditorium = null;
        /// <summary>
        /// Also not serialized, so a deserialized instance has 0 here instead of the -60.0 set in
        /// the constructor.
        /// </summary>
        [NonSerialized]
        private double _YMIN;
        /// <summary>
        /// Exposed through FilterTypeCol in the order LPF, HPF, NOTCH, BPF, LFE, None, so None
        /// comes last here although it is 0 in the enum.
        /// </summary>
        private ObservableCollection<FilterTypes> _filterTypeCol;
        private FilterTypes _filterType;
        private bool _filterEnable;
        private bool _LPFEnable;
        private int _LPFreq;
        private double _LPFQ;
        private double _LPFGain;
        private int _LPFreqMax;
        private int _LPFreqMin;
        private double _LPFQMax;
        private double _LPFQMin;
        private double _LPFGainMax;
        private double _LPFGainMin;
        private int _HPFreq;
        private double _HPFQ;
        private double _HPFGain;
        private bool _HPFEnable;
        private int _HPFreqMax;
        private int _HPFreqMin;
        private double _HPFQMax;
        private double _HPFQMin;
        private double _HPFGainMax;
        private double _HPFGainMin;
        private Channel.Channels _channel;
        private string _chanId;

        /// <summary>
        /// Starts with type None and both section enables off, even though the LPF and HPF values
        /// already hold the same defaults that DefaultFilterSettings gives to LPF and HPF. The
        /// channel id is computed once here and used in every command string.
        /// </summary>
        public ChannelFilter(Channel.Channels channel)
        {
            _channel = channel;
            _chanId = channel.ToUnitChannelId();
            _YMIN = -60.0;
            _filterTypeCol = new ObservableCollection<FilterTypes>();
            _filterTypeCol.Add(FilterTypes.LPF);
            _filterTypeCol.Add(FilterTypes.HPF);
            _filterTypeCol.Add(FilterTypes.NOTCH);
            _filterTypeCol.Add(FilterTypes.BPF);
            _filterTypeCol.Add(FilterTypes.LFE);
            _filterTypeCol.Add(FilterTypes.None);

            _LPFreq = 19000;
            _LPFQ = 0.707;
            _LPFGain = 0.0;
            _LPFreqMax = 20000;
            _LPFreqMin = 0;
            _LPFQMax = 2.0;
            _LPFQMin = 0.5;
            _LPFGainMax = 6.0;
            _LPFGainMin = -12.0;

            _HPFreq = 30;
            _HPFQ = 0.707;
            _HPFGain = 0.0;
            _HPFreqMax = 20000;
            _HPFreqMin = 0;
            _HPFQMax = 2.0;
            _HPFQMin = 0.5;
            _HPFGainMax = 6.0;
            _HPFGainMin = -12.0;

            _filterType = FilterTypes.None;
            _filterEnable = true;
            _LPFEnable = false;
            _HPFEnable = false;
        }

        /// <summary>
        /// Called by the FilterType setter after the new type is stored. It writes through the
        /// properties, so a value that is in range and differs from the current one is also sent to
        /// the unit and notified. Gains are only stored. For example, switching to NOTCH sets
        /// LPFreq 500 and HPFreq 1000, each sent as its own command. None and any unlisted type
        /// leave all values as they are.
        /// </summary>
        private void DefaultFilterSettings()
        {
            switch (_filterType)
            {
                default:
                    break;
                case FilterTypes.LPF:
                    LPFreq = 19000;
                    LPFQ = 0.707;
                    LPFGain = 0.0;
                    break;
                case FilterTypes.HPF:
                    HPFreq = 30;
                    HPFQ = 0.707;
                    HPFGain = 0.0;
                    break;
                case FilterTypes.BPF:
                    LPFreq = 19000;
                    LPFQ = 0.707;
                    LPFGain = 0.0;
                    HPFreq = 30;
                    HPFQ = 0.707;
                    HPFGain = 0.0;
                    break;
                case FilterTypes.NOTCH:
                    LPFreq = 500;
                    LPFQ = 0.707;
                    LPFGain = 0.0;
                    HPFreq = 1000;
                    HPFQ = 0.707;
                    HPFGain = 0.0;
                    break;
                case FilterTypes.LFE:
                    LPFreq = 125;
                    LPFQ = 0.707;
                    LPFGain = 0.0;
                    break;
            }
        }

        internal void AssignAuditorium(Auditorium auditorium)
        {
            _auditorium = auditorium;
        }

        /// <summary>
        /// Returns an empty string for LFE2 when the unit does not support LFE2. Otherwise it
        /// returns five CRLF-terminated lines: the type, then low-pass f and q, then high-pass f
        /// and q. Gains are not included. Frequencies are cast to double so they go through the
        /// same ToUnitLong(2) conversion as Q.
        /// </summary>
        public string ReportChannelFilterConfiguration()
        {
            string cmdStr = "";
            if ((!_auditorium.UnitControl.SupportsLFE2) && (_channel == Channel.Channels.LFE2))
            {
                return cmdStr;
            }

            cmdStr = string.Format("jsd60.sys.channel_filter_type\t{0}\t{1}\r\n", _chanId, (int)_filterType);
            cmdStr += string.Format("jsd60.sys.channel_lpf\t{0}\tf\t{1}\r\n", _chanId, ((double)_LPFreq).ToUnitLong(2));
            cmdStr += string.Format("jsd60.sys.channel_lpf\t{0}\tq\t{1}\r\n", _chanId, _LPFQ.ToUnitLong(2));
            cmdStr += string.Format("jsd60.sys.channel_hpf\t{0}\tf\t{1}\r\n", _chanId, ((double)_HPFreq).ToUnitLong(2));
            cmdStr += string.Format("jsd60.sys.channel_hpf\t{0}\tq\t{1}\r\n", _chanId, _HPFQ.ToUnitLong(2));
            return cmdStr;
        }

        /// <summary>
        /// With send true, each command carries the local value and sets it on the unit, and
        /// replies are not parsed. With send false, each command is a bare query and its reply is
        /// stored by the matching Get...Resp method. Seven commands go out in a fixed order: type,
        /// low-pass f, q and a, then high-pass f, q and a. Each one waits in WaitForResponse before
        /// the next is built. A false result only skips parsing, and the sequence still continues.
        /// </summary>
        public void ExchangeDeviceParams(bool send)
        {
            if ((!_auditorium.UnitControl.SupportsLFE2) && (_channel == Channel.Channels.LFE2))
            {
                return;
            }

            // Without a value argument, the command is a read of the current type.
            string cmdStr = "jsd60.sys.channel_filter_type\t" + _chanId;
            if (send)
            {
                cmdStr += '\t' + ((int)_filterType).ToString();
            }

            JSDCommand cmd = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())
            {
                if (!send)
                    GetChannelFilterTypeResp(cmd);
            }
            cmdStr = "jsd60.sys.channel_lpf\t" + _chanId + "\tf";
            if (send)
            {
                cmdStr += "\t" + ((double)_LPFreq).ToUnitLong(2).ToString();
            }
            cmd = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())
            {
                if (!send)
                    GetChannelFilterLpfResp(cmd);
            }
            cmdStr = "jsd60.sys.channel_lpf\t" + _chanId + "\tq";
            if (send)
            {
                cmdStr += "\t" + _LPFQ.ToUnitLong(2).ToString();
            }
            cmd = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())
            {
                if (!send)
                    GetChannelFilterLpqResp(cmd);
            }
            cmdStr = "jsd60.sys.channel_lpf\t" + _chanId + "\ta";
            if (send)
            {
                cmdStr += "\t" + _LPFGain.ToUnitLong(2).ToString();
            }
            cmd = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())
            {
                if (!send)
                    GetChannelFilterLpaResp(cmd);
            }
            cmdStr = "jsd60.sys.channel_hpf\t" + _chanId + "\tf";
            if (send)
            {
                cmdStr += "\t" + ((double)_HPFreq).ToUnitLong(2).ToString();
            }
            cmd = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())
            {
                if (!send)
                    GetChannelFilterHpfResp(cmd);
            }
            cmdStr = "jsd60.sys.channel_hpf\t" + _chanId + "\tq";
            if (send)
            {
                cmdStr += "\t" + _HPFQ.ToUnitLong(2).ToString();
            }
            cmd = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())
            {
                if (!send)
                    GetChannelFilterHpqResp(cmd);
            }
            cmdStr = "jsd60.sys.channel_hpf\t" + _chanId + "\ta";
            if (send)
            {
                cmdStr += "\t" + _HPFGain.ToUnitLong(2).ToString();
            }
            cmd = new JSDCommand(_auditorium.Connection, cmdStr);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())
            {
                if (!send)
                    GetChannelFilterHpaResp(cmd);
            }
        }

        /// <summary>
        /// Runs only when the ChannelFilter bit is set in delta. For example, a delta with only
        /// other flags does nothing. It re-reads five values (type and the two sections' f and q),
        /// not the gains, parsing each reply as it arrives.
        /// </summary>
        internal void UpdateDelta(long delta)
        {
            if (((long)Connection.DeltaFlags.ChannelFilter & delta) != 0)
            {
                string cmdStr = "jsd60.sys.channel_filter_type\t" + _chanId;
                JSDCommand cmd = new JSDCommand(_auditorium.Connection, cmdStr);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (cmd.WaitForResponse())
                {
                    GetChannelFilterTypeResp(cmd);
                }
                cmdStr = "jsd60.sys.channel_lpf\t" + _chanId + "\tf";
                cmd = new JSDCommand(_auditorium.Connection, cmdStr);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (cmd.WaitForResponse())
                {
                    GetChannelFilterLpfResp(cmd);
                }
                cmdStr = "jsd60.sys.channel_lpf\t" + _chanId + "\tq";
                cmd = new JSDCommand(_auditorium.Connection, cmdStr);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (cmd.WaitForResponse())
                {
                    GetChannelFilterLpqResp(cmd);
                }
                cmdStr = "jsd60.sys.channel_hpf\t" + _chanId + "\tf";
                cmd = new JSDCommand(_auditorium.Connection, cmdStr);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (cmd.WaitForResponse())
                {
                    GetChannelFilterHpfResp(cmd);
                }
                cmdStr = "jsd60.sys.channel_hpf\t" + _chanId + "\tq";
                cmd = new JSDCommand(_auditorium.Connection, cmdStr);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (cmd.WaitForResponse())
                {
                    GetChannelFilterHpqResp(cmd);
                }
            }
        }

        /// <summary>
        /// Acts only on a reply with exactly one field, and ignores any other count without
        /// logging. The value must parse as an int in 0..5, or it is logged with the command text
        /// (trailing CR removed) and dropped. On success the field is written directly instead of
        /// through FilterType, so nothing is sent back to the unit and DefaultFilterSettings does
        /// not run. Only the section enables are recomputed.
        /// </summary>
        private void GetChannelFilterTypeResp(JSDCommand cmd)
        {
            if (cmd.Result.Count == 1)
            {
                int num;
                if (!int.TryParse(cmd.Result[0].Trim(), out num) || (num < 0) || (num > (int)FilterTypes.LFE))
                {
                    JSDDataSource.Instance.LogSystemMessage(
                        string.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                    return;
                }
                _filterType = (FilterTypes)num;
                UpdateFilterEnables();
                RaisePropertyChanged("FilterType");
            }
        }

        /// <summary>
        /// TryParse leaves num at 0 on failure, and 0 lies in 0..20000, so a reply that does not
        /// parse is logged and dropped. A parsed reply is converted with FromUnitLong, cut to int
        /// by the cast, and stored directly, which bypasses the setter's range check and avoids
        /// sending the value back.
        /// </summary>
        private void GetChannelFilterLpfResp(JSDCommand cmd)
        {
            if (cmd.Result.Count == 1)
            {
                long num;
                if (!long.TryParse(cmd.Result[0].Trim(), out num) && (num >= _LPFreqMin) && (num <= _LPFreqMax))
                {
                    JSDDataSource.Instance.LogSystemMessage(
                        string.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                    return;
                }
                _LPFreq = (int)num.FromUnitLong();
                RaisePropertyChanged("LPFreq");
            }
        }

        /// <summary>
        /// Same one-field rule and parse handling as the low-pass frequency reply. The converted
        /// value is kept as a double in _LPFQ without going through the LPFQ setter, so the
        /// 0.5..2.0 limits are not applied here.
        /// </summary>
        private void GetChannelFilterLpqResp(JSDCommand cmd)
        {
            if (cmd.Result.Count == 1)
            {
                long num;
                if (!long.TryParse(cmd.Result[0].Trim(), out num) && (num >= _LPFreqMin) && (num <= _LPFreqMax))
                {
                    JSDDataSource.Instance.LogSystemMessage(
                        string.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                    return;
                }
                _LPFQ = num.FromUnitLong();
                RaisePropertyChanged("LPFQ");
            }
        }

        /// <summary>
        /// Read only by ExchangeDeviceParams with send false. The converted value goes straight
        /// into _LPFGain and raises LPFGain, which the LPFGain setter itself never does.
        /// </summary>
        private void GetChannelFilterLpaResp(JSDCommand cmd)
        {
            if (cmd.Result.Count == 1)
            {
                long num;
                if (!long.TryParse(cmd.Result[0].Trim(), out num) && (num >= _LPFreqMin) && (num <= _LPFreqMax))
                {
                    JSDDataSource.Instance.LogSystemMessage(
                        string.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                    return;
                }
                _LPFGain = num.FromUnitLong();
                RaisePropertyChanged("LPFGain");
            }
        }

        /// <summary>
        /// Like the low-pass frequency reply, the converted value is cut to int and stored directly
        /// in _HPFreq, so no command is sent back to the unit.
        /// </summary>
        private void GetChannelFilterHpfResp(JSDCommand cmd)
        {
            if (cmd.Result.Count == 1)
            {
                long num;
                if (!long.TryParse(cmd.Result[0].Trim(), out num) && (num >= _LPFreqMin) && (num <= _LPFreqMax))
                {
                    JSDDataSource.Instance.LogSystemMessage(
                        string.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                    return;
                }
                _HPFreq = (int)num.FromUnitLong();
                RaisePropertyChanged("HPFreq");
            }
        }

        /// <summary>
        /// Stores the converted high-pass Q directly and notifies, without applying the HPFQ
        /// setter's limits.
        /// </summary>
        private void GetChannelFilterHpqResp(JSDCommand cmd)
        {
            if (cmd.Result.Count == 1)
            {
                long num;
                if (!long.TryParse(cmd.Result[0].Trim(), out num) && (num >= _LPFreqMin) && (num <= _LPFreqMax))
                {
                    JSDDataSource.Instance.LogSystemMessage(
                        string.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                    return;
                }
                _HPFQ = num.FromUnitLong();
                RaisePropertyChanged("HPFQ");
            }
        }

        /// <summary>
        /// Read only by ExchangeDeviceParams with send false. The converted value goes straight
        /// into _HPFGain and raises HPFGain.
        /// </summary>
        private void GetChannelFilterHpaResp(JSDCommand cmd)
        {
            if (cmd.Result.Count == 1)
            {
                long num;
                if (!long.TryParse(cmd.Result[0].Trim(), out num) && (num >= _LPFreqMin) && (num <= _LPFreqMax))
                {
                    JSDDataSource.Instance.LogSystemMessage(
                        string.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                    return;
                }
                _HPFGain = num.FromUnitLong();
                RaisePropertyChanged("HPFGain");
            }
        }

        /// <summary>
        /// Maps the type to the sections that are in use. LPF turns on low-pass only, HPF turns on
        /// high-pass only, NOTCH and BPF turn on both, and LFE and None turn on neither, although
        /// DefaultFilterSettings still sets a 125 low-pass frequency for LFE. The properties raise
        /// notifications only when a flag actually changes.
        /// </summary>
        private void UpdateFilterEnables()
        {
            switch (_filterType)
            {
                case FilterTypes.LPF:
                    LPFEnable = true;
                    HPFEnable = false;
                    break;
                case FilterTypes.HPF:
                    LPFEnable = false;
                    HPFEnable = true;
                    break;
                case FilterTypes.NOTCH:
                case FilterTypes.BPF:
                    LPFEnable = true;
                    HPFEnable = true;
                    break;
                case FilterTypes.LFE:
                    LPFEnable = false;
                    HPFEnable = false;
                    break;
                case FilterTypes.None:
                    LPFEnable = false;
                    HPFEnable = false;
                    break;
                default:
                    LPFEnable = false;
                    HPFEnable = false;
                    break;
            }
        }

        /// <summary>
        /// The same collection instance is returned every time, so changes made through it are seen
        /// by every holder.
        /// </summary>
        public ObservableCollection<FilterTypes> FilterTypeCol
        {
            get { return _filterTypeCol; }
        }

        public FilterTypes FilterType
        {
            get
            {
                return _filterType;
            }
            // The value is not range-checked. The order matters: the type command is queued first,
            // then enables are recomputed, then DefaultFilterSettings may queue more low-pass and
            // high-pass commands after it, and the notification comes last.
            set
            {
                if (value != _filterType)
                {
                    _filterType = value;
                    // When updates are deferred or the link is down, the change stays local until
                    // something sends it, such as ExchangeDeviceParams with send true.
                    if (!_auditorium.Config.DeferUnitUpdate)
                    {
                        if (_auditorium.Connection.Connected)
                        {
                            string cmdStr = string.Format("jsd60.sys.channel_filter_type\t{0}\t{1}", _chanId, (int)_filterType);
                            JSDCommand cmd = new JSDCommand(_auditorium.Connection, cmdStr);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                        }
                    }
                    UpdateFilterEnables();
                    DefaultFilterSettings();
                    RaisePropertyChanged("FilterType");
                }
            }
        }

        public bool FilterEnable
        {
            get
            {
                return _filterEnable;
            }
            // A local flag only, with no command to the unit.
            set
            {
                if (value != _filterEnable)
                {
                    _filterEnable = value;
                    RaisePropertyChanged("FilterEnable");
                }
            }
        }

        public int LPFreq
        {
            get
            {
                return _LPFreq;
            }
            // A value that equals the current one or lies outside 0..20000 is ignored with no
            // notification. For example, 25000 is dropped, while 0 is accepted and sent.
            set
            {
                if ((value != _LPFreq) && (value >= _LPFreqMin) && (value <= _LPFreqMax))
                {
                    _LPFreq = value;
                    if (!_auditorium.Config.DeferUnitUpdate)
                    {
                        if (_auditorium.Connection.Connected)
                        {
                            double lpFreq = _LPFreq;
                            // The int is widened to double so it can use ToUnitLong(2), like the Q
                            // values.
                            string cmdStr = string.Format("jsd60.sys.channel_lpf\t{0}\tf\t{1}", _chanId, lpFreq.ToUnitLong(2));
                            JSDCommand cmd = new JSDCommand(_auditorium.Connection, cmdStr);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                        }
                    }
                    RaisePropertyChanged("LPFreq");
                }
            }
        }

        public int LPFreqMax
        {
            get
            {
                return _LPFreqMax;
            }
        }

        public int LPFreqMin
        {
            get
            {
                return _LPFreqMin;
            }
        }
        
        public double LPFQ
        {
            get
            {
                return _LPFQ;
            }
            // Accepts only values from 0.5 to 2.0 that differ from the current one. For example,
            // 0.4 is ignored and 0.707 is accepted.
            set
            {
                if ((value != _LPFQ) && (value >= _LPFQMin) && (value <= _LPFQMax))
                {
                    _LPFQ = value;
                    if (!_auditorium.Config.DeferUnitUpdate)
                    {
                        if (_auditorium.Connection.Connected)
                        {
                            string cmdStr = string.Format("jsd60.sys.channel_lpf\t{0}\tq\t{1}", _chanId, _LPFQ.ToUnitLong(2));
                            JSDCommand cmd = new JSDCommand(_auditorium.Connection, cmdStr);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                        }
                    }
                    RaisePropertyChanged("LPFQ");
                }
            }
        }

        public double LPFQMax
        {
            get
            {
                return _LPFQMax;
            }
        }

        public double LPFQMin
        {
            get
            {
                return _LPFQMin;
            }
        }

        public bool LPFEnable
        {
            get
            {
                return _LPFEnable;
            }
            // Set by UpdateFilterEnables whenever the type changes, and never sent to the unit.
            set
            {
                if (value != _LPFEnable)
                {
                    _LPFEnable = value;
                    RaisePropertyChanged("LPFEnable");
                }
            }
        }

        public int HPFreq
        {
            get
            {
                return _HPFreq;
            }
            // Same rules as LPFreq: the value must differ from the current one and lie in
            // 0..20000, or it is ignored without notification.
            set
            {
                if ((value != _HPFreq) && (value >= _HPFreqMin) && (value <= _HPFreqMax))
                {
                    _HPFreq = value;
                    if (!_auditorium.Config.DeferUnitUpdate)
                    {
                        if (_auditorium.Connection.Connected)
                        {
                            if ((_HPFreq >= _HPFreqMin) && (_HPFreq <= _HPFreqMax))
                            {
                                double hpFreq = _HPFreq;
                                string cmdStr = string.Format("jsd60.sys.channel_hpf\t{0}\tf\t{1}", _chanId, hpFreq.ToUnitLong(2));
                                JSDCommand cmd = new JSDCommand(_auditorium.Connection, cmdStr);
                                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                            }
                        }
                    }
                    RaisePropertyChanged("HPFreq");
                }
            }
        }

        public int HPFreqMax
        {
            get
            {
                return _HPFreqMax;
            }
        }

        public int HPFreqMin
        {
            get
            {
                return _HPFreqMin;
            }
        }

        public double HPFQ
        {
            get
            {
                return _HPFQ;
            }
            // Limited to 0.5..2.0 like LPFQ, and sent as the q field of the channel_hpf command.
            set
            {
                if ((value != _HPFQ) && (value >= _HPFQMin) && (value <= _HPFQMax))
                {
                    _HPFQ = value;
                    if (!_auditorium.Config.DeferUnitUpdate)
                    {
                        if (_auditorium.Connection.Connected)
                        {
                            string cmdStr = string.Format("jsd60.sys.channel_hpf\t{0}\tq\t{1}", _chanId, _HPFQ.ToUnitLong(2));
                            JSDCommand cmd = new JSDCommand(_auditorium.Connection, cmdStr);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                        }
                    }
                    RaisePropertyChanged("HPFQ");
                }
            }
        }
        public double HPFQMax
        {
            get
            {
                return _HPFQMax;
            }
        }

        public double HPFQMin
        {
            get
            {
                return _HPFQMin;
            }
        }

        public double LPFGain
        {
            get
            {
                return _LPFGain;
            }
            // Stores any value: there is no range check, no command and no notification. The gain
            // reaches the unit only through ExchangeDeviceParams with send true.
            set
            {
                if (value != _LPFGain)
                {
                    _LPFGain = value;
                }
            }
        }

        /// <summary>
        /// Only exposed; no setter or parser in this class compares the gain against these limits.
        /// </summary>
        public double LPFGainMax
        {
            get
            {
                return _LPFGainMax;
            }
        }

        public double LPFGainMin
        {
            get
            {
                return _LPFGainMin;
            }
        }

        public double HPFGain
        {
            get
            {
                return _HPFGain;
            }
            // Same as LPFGain: the value is only stored, and it goes out only through
            // ExchangeDeviceParams when sending.
            set
            {
                if (value != _HPFGain)
                {
                    _HPFGain = value;
                }
            }
        }

        public double HPFGainMax
        {
            get
            {
                return _HPFGainMax;
            }
        }

        public double HPFGainMin
        {
            get
            {
                return _HPFGainMin;
            }
        }
        
        public bool HPFEnable
        {
            get
            {
                return _HPFEnable;
            }
            // Set by UpdateFilterEnables whenever the type changes, and never sent to the unit.
            set
            {
                if (value != _HPFEnable)
                {
                    _HPFEnable = value;
                    RaisePropertyChanged("HPFEnable");
                }
            }
        }

        public double YMIN
        {
            get { return _YMIN; }
            // Compares and stores only the integer part, truncated toward zero. For example, with
            // -60 stored, setting -60.7 does nothing, while -61.2 stores -61.0 and notifies. The
            // value stays local and is not sent to the unit.
            set
            {
                int oldValue = (int)_YMIN;
                int newValue = (int)value;
                if (oldValue != newValue)
                {
                    _YMIN = newValue;
                    RaisePropertyChanged("YMIN");
                }
            }
        }
    }
}
