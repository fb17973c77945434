/*
 * Models one band of a channel's graphic equaliser and keeps it in step with the unit over the
 * auditorium's connection. The setters for gain, Q and frequency update local state. Unless the
 * configuration defers unit updates or the connection is down, they then dispatch a command
 * through the shared IOCP dispatcher without waiting. ExchangeDeviceParams either writes or reads
 * frequency and Q and waits for each reply; the read path parses and range-checks the response.
 * The constructor does not set the auditorium, so AssignAuditorium must be called before any
 * member that touches the connection or configuration.
 */
using System;

namespace JSD60Lib.Model
{
    [Serializable]
    public class EQBand : BindableObject
    {
        [NonSerialized]
        private Auditorium _auditorium;

        private Channel _channel;
        private Bands _band;
        private double _value;
        private long _unitValue;
        private double _q;
        private int _freq;
        private bool _bandEnable;

        [NonSerialized]
        private int[] DefaultBandFreq = new int[] {300, 40, 50, 63,
            80, 100, 125, 160,200, 250, 315, 400,
            500, 630, 800, 1000,1250, 1600, 2000, 2500,
            3150, 4000, 5000, 6300,8000, 10000, 12500, 16000, 3000};

        /// <summary>
        /// Ordinals 1 to 27 are the graphic bands. _Bass and _Treble sit at both ends of the enum
        /// but use command indexes 27 and 28; see BandCmdIndex.
        /// </summary>
        public enum Bands
        {
            _Bass,
            _40,
            _50,
            _63,
            _80,
            _100,
            _125,
            _160,
            _200,
            _250,
            _315,
            _400,
            _500,
            _630,
            _800,
            _1000,
            _1250,
            _1600,
            _2000,
            _2500,
            _3150,
            _4000,
            _5000,
            _6300,
            _8000,
            _10000,
            _12500,
            _16000,
            _Treble

        }

        //command index of Bass = 27, Treble = 28



        public EQBand(Channel channel, Bands band)
        {
            _channel = channel;
            _band = band;
            
            _value = 0.0;
            // Gain starts at zero with its unit-value copy matching, so the first non-zero Value
            // assignment is seen as a change and sent.
            _unitValue = _value.ToUnitLong();

            _freq = DefaultBandFreq[(int)band];
            // Bass and treble start with Q 0.5, and every graphic band starts with 4.31.
            if (band == Bands._Bass || band == Bands._Treble)
                _q = 0.5;
            else
                _q = 4.31;

            _bandEnable = true;
        }

        internal void AssignAuditorium(Auditorium auditorium)
        {
            _auditorium = auditorium;   //cant be set in ctor because the instances are created initially in Channel's ctor and cannot take the Auditorium reference as a param
        }

        public string ReportEqConfiguration()
        {
            string s = "";

            //which unit
            if (!_auditorium.UnitControl.SupportsLFE2 && _channel.ChannelId == Channel.Channels.LFE2)
                return s;       //stop

            int bandIndex = BandCmdIndex(_band);

            // Produces two tab-separated, CRLF-terminated lines, one setting frequency (f) and one
            // setting Q (q), in the same command format that ExchangeDeviceParams sends.
            s = string.Format("jsd60.sys.geq_filter\t{0}\t{1}\tf\t{2}\r\n", this._channel.ChannelIdCode, bandIndex, Freq.ToUnitInt());
            s += string.Format("jsd60.sys.geq_filter\t{0}\t{1}\tq\t{2}\r\n", this._channel.ChannelIdCode, bandIndex, Q.ToUnitLong());
            return s;
        }

        public void ExchangeDeviceParams(bool send)
        {
            //which unit
            if (!_auditorium.UnitControl.SupportsLFE2 && _channel.ChannelId == Channel.Channels.LFE2)
                return;
            
            JSDCommand cmd;
            int bandIndex = BandCmdIndex(_band);
            string s = string.Format("jsd60.sys.geq_filter\t{0}\t{1}\tf", _channel.ChannelIdCode, bandIndex);
            // Without a value the command text is a query. With send, the current field is
            // appended, so the unit is set instead.
            if (send)
                s += string.Format("\t{0}", _freq.ToUnitInt());
            
            cmd = new JSDCommand(this._auditorium.Connection, s);       //get freq of band
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            // Each wait blocks until the reply arrives, and frequency is exchanged before Q. A
            // failed wait leaves the local field unchanged.
            if (cmd.WaitForResponse() && !send)
                GetGeqFreqResp(cmd);

            s = string.Format("jsd60.sys.geq_filter\t{0}\t{1}\tq", _channel.ChannelIdCode, bandIndex);
            if (send)
                s += string.Format("\t{0}", _q.ToUnitLong());

            cmd = new JSDCommand(this._auditorium.Connection, s);       //get q of band
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse() && !send)
                GetGeqQResp(cmd);

        }



        private void GetGeqFreqResp(JSDCommand cmd)
        {
            int ret;

            //parse result
            if (!int.TryParse(cmd.Result[0].Trim(), out ret) || ret < 4000 || ret > 1600000)
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                return;
            }

            this._freq = ret.FromUnitInt();
        }

        private void GetGeqQResp(JSDCommand cmd)
        {
            long ret;

            //parse result
            if (!long.TryParse(cmd.Result[0].Trim(), out ret) || ret < 0 || ret > 600)
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format(Properties.Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                return;
            }

            this._q = ret.FromUnitLong();
        }


        public int BandCmdIndex(Bands band)
        {
            int retVal = 0;
            //command index of band
            if (band > Bands._Bass && band <Bands._Treble)
                retVal = (int)band - 1;
            else if (band == Bands._Bass)
                retVal = 27;
            else if (band == Bands._Treble)
                retVal = 28;

            return retVal;
        }

        public void ClearBandSettings()
        {
            // Goes through the setter, so a non-zero gain is cleared locally and, when allowed,
            // sent to the unit.
            this.Value = 0.0;
        }

        public void RestoreBandSettings()
        {
            _value = 0;   //dont use the setter because it wont trigger an unit update
            _unitValue = 0;
            RaisePropertyChanged("Value");  //update the gui binding
            // Unit commands are skipped when updates are deferred or the connection is down; the
            // local gain is still zeroed and the GUI notified.
            if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
            {
                //set band to 0
                int bandIndex = BandCmdIndex(_band);
                // "a 0" zeroes the band gain on the unit; _unitValue was reset with _value above, so
                // setting the old gain again is sent.
                string s = string.Format("jsd60.sys.geq_filter\t{0}\t{1}\ta\t0", _channel.ChannelIdCode, bandIndex);

                JSDCommand cmd = new JSDCommand(this._auditorium.Connection, s);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);

                //set the freq and q to defaults in case they are tweeked
                if (bandIndex >= 0 && bandIndex <= 7)       //only if geq set to 28 bands with fc>=300
                {
                    _freq = DefaultBandFreq[(int)_band];
                    _q = 4.31;
                    s = string.Format("jsd60.sys.geq_filter\t{0}\t{1}\tf\t{2}", _channel.ChannelIdCode, bandIndex, _freq.ToUnitInt());
                    cmd = new JSDCommand(this._auditorium.Connection, s);
                    JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);

                    // The literal 431 is sent here rather than a conversion of _q.
                    s = string.Format("jsd60.sys.geq_filter\t{0}\t{1}\tq\t431", _channel.ChannelIdCode, bandIndex);
                    cmd = new JSDCommand(this._auditorium.Connection, s);
                    JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                }
            }
        }

        public Bands Band
        {
            get { return _band; }
        }

        public int BandIndex
        {
            get { return (int)_band; }
        }

        public double Value
        {
            get { return _value; }
            set
            {
                if (value != _value)
                {
                    long UnitMax = 600;         //+-6.0dB
                    long UnitMin = -600; 
                    // Clamping happens after the change check, so an out-of-range assignment still
                    // passes that check and is then limited to ±600 unit steps before it is
                    // stored.
                    if (value > UnitMax.FromUnitLong())
                        value = UnitMax.FromUnitLong();
                    if (value < UnitMin.FromUnitLong())
                        value = UnitMin.FromUnitLong();

                    _value = value;
                    RaisePropertyChanged("Value");
                    
                    //using unit unts to compare for changes
                    if (_unitValue != value.ToUnitLong())
                    {
                        _unitValue = value.ToUnitLong();
                        if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                        {
                            string s = string.Format("jsd60.sys.eq\t{0}\t{1}\t{2}", _channel.ChannelIdCode, BandCmdIndex(_band), _unitValue.ToString());
                            JSDCommand cmd = new JSDCommand(this._auditorium.Connection, s);
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                        }
                    }
                }
            }
        }

        public double Q
        {
            get { return _q; }
            set
            {
                // Unlike Value, the Q and Freq setters raise no PropertyChanged and apply no range
                // limit before sending.
                if (_q != value)
                {
                    _q = value;
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        string s = string.Format("jsd60.sys.geq_filter\t{0}\t{1}\tq\t{2}", _channel.ChannelIdCode, BandCmdIndex(_band), _q.ToUnitLong());
                        JSDCommand cmd = new JSDCommand(this._auditorium.Connection, s);
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                    }
                }
            }
        }

        public int Freq
        {
            get { return _freq; }
            set
            {
                if (_freq != value)
                {
                    _freq = value;
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        string s = string.Format("jsd60.sys.geq_filter\t{0}\t{1}\tf\t{2}", _channel.ChannelIdCode, BandCmdIndex(_band), _freq.ToUnitInt());
                        JSDCommand cmd = new JSDCommand(this._auditorium.Connection, s);
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                    }
                }
            }
        }

        public bool BandEnable
        {
            get { return _bandEnable; }
            set
            {
                if (value != _bandEnable)
                {
                    _bandEnable = value;
                    RaisePropertyChanged("BandEnable");         //update gui only.  
                }
            }
        }

    }
}
