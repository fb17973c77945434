/*
 * Models the equalizer of one channel: a list of EQBand objects, one per enum value from _Bass
 * through _Treble, plus the owning channel and, once assigned, the auditorium. Settings travel to
 * and from the unit as tab-separated jsd60.sys.eq command lines, and also as eq_f and eq_q lines
 * for frequency and Q when the unit control reports SupportsEqParamArray; otherwise each EQBand
 * reports and exchanges its own data. Each value-carrying line lists the bands from _40 up to the
 * one before _Treble, then bass, then treble, and the three response parsers read tokens back in
 * that same order. AssignAuditorium must run before reporting, exchanging, delta updates or
 * pattern changes, because all of them reach the connection or unit control through _auditorium.
 */
using System;
using System.Collections.ObjectModel;
using JSD60Lib.Properties;

namespace JSD60Lib.Model
{
    [Serializable]
    public class EQ : BindableObject
    {
        /// <summary>
        /// Chosen by ApplyPattern; each value selects one switch case that rewrites the band gains.
        /// </summary>
        public enum EQPattern { PatternFlat, PatternPeakToPeak, PatternZigZag, PatternXCurve, PatternAutoEQ }

        /// <summary>
        /// Being non-serialized, this field is null after deserialization until AssignAuditorium
        /// runs again, which is why BandsEnable checks it.
        /// </summary>
        [NonSerialized]
        private Auditorium _auditorium;  // non-serializable because there's a reference from Auditorium and that will cause recursion

        private Channel _channel;  // back pointer to the channel object
        private double _gain;
        /// <summary>
        /// Filled in enum order in the constructor, and every lookup indexes it with (int)band, so
        /// list position must equal the enum value; that holds while _Bass is the enum's first
        /// value at zero and the values run without gaps.
        /// </summary>
        private ObservableCollection<EQBand> _bands;

        /// <summary>
        /// The bands are created up front, and nothing in this class adds or removes them later, so
        /// the index lookups in the other methods stay in range.
        /// </summary>
        public EQ(Channel channel)
        {
            _channel = channel;
            _gain = 0.0;
            _bands = new ObservableCollection<EQBand>();
            for (EQBand.Bands band = EQBand.Bands._Bass; band <= EQBand.Bands._Treble; band++)
                _bands.Add(new EQBand(channel, band));
        }

        /// <summary>
        /// Passes the same auditorium to every band, so the bands and this object use one
        /// connection and unit control.
        /// </summary>
        internal void AssignAuditorium(Auditorium auditorium)
        {
            _auditorium = auditorium;
            foreach (var band in _bands)
                band.AssignAuditorium(auditorium);
        }

        /// <summary>
        /// Builds a text block: a comment header, then the gain line, then either the eq_f and eq_q
        /// array lines or each band's own report, depending on what the unit control supports.
        /// </summary>
        public string ReportEqConfiguration()
        {
            string result = string.Format("# EQ {0} channel.\r\n", _channel.ChannelId);
            string chpath = _channel.ChannelIdCode;
            // The gain line is written whatever the unit supports; only the frequency and Q data
            // switch between array lines and per-band reports.
            result += string.Format("jsd60.sys.eq\t{0}\t0", chpath);
            // Graphic bands go first, from _40 up to the one before _Treble; bass and treble are
            // appended after them, matching the order GetEQResp expects.
            for (EQBand.Bands band = EQBand.Bands._40; band < EQBand.Bands._Treble; band++)
                result += string.Format("\t{0}", _bands[(int)band].Value.ToUnitLong());
            result += string.Format("\t{0}", _bands[(int)(EQBand.Bands._Bass)].Value.ToUnitLong());
            result += string.Format("\t{0}\r\n", _bands[(int)(EQBand.Bands._Treble)].Value.ToUnitLong());

            // Throws if AssignAuditorium has not run, since _auditorium is dereferenced here.
            if (_auditorium.UnitControl.SupportsEqParamArray)
            {
                result += string.Format("jsd60.sys.eq_f\t{0}\t0", chpath);
                for (EQBand.Bands band = EQBand.Bands._40; band < EQBand.Bands._Treble; band++)
                    result += string.Format("\t{0}", _bands[(int)band].Freq.ToUnitInt());
                result += string.Format("\t{0}", _bands[(int)(EQBand.Bands._Bass)].Freq.ToUnitInt());
                result += string.Format("\t{0}\r\n", _bands[(int)(EQBand.Bands._Treble)].Freq.ToUnitInt());

                result += string.Format("jsd60.sys.eq_q\t{0}\t0", chpath);
                for (EQBand.Bands band = EQBand.Bands._40; band < EQBand.Bands._Treble; band++)
                    result += string.Format("\t{0}", _bands[(int)band].Q.ToUnitLong());
                result += string.Format("\t{0}", _bands[(int)(EQBand.Bands._Bass)].Q.ToUnitLong());
                result += string.Format("\t{0}\r\n", _bands[(int)(EQBand.Bands._Treble)].Q.ToUnitLong());
            }
            else
            {
                for (EQBand.Bands band = EQBand.Bands._Bass; band <= EQBand.Bands._Treble; band++)
                    result += _bands[(int)band].ReportEqConfiguration();
            }

            return result;
        }

        /// <summary>
        /// With send true, the current values are written to the unit; with send false, the same
        /// commands go out with only the channel code and the replies are parsed into the bands.
        /// Each command blocks until WaitForResponse returns before the next is built, so the array
        /// path makes three round trips in the order gain, frequency, Q.
        /// </summary>
        public void ExchangeDeviceParams(bool send)
        {
            // LFE channels are skipped entirely; nothing is sent or read for them.
            if (_channel.ChannelId == Channel.Channels.LFE1 || _channel.ChannelId == Channel.Channels.LFE2)
                return;

            JSDCommand cmd;

            string str = string.Format("jsd60.sys.eq\t{0}", _channel.ChannelIdCode);
            // A query carries no values; a write adds a 0 field and then the values in the shared
            // band order.
            if (send)
            {
                str += "\t0";
                for (EQBand.Bands band = EQBand.Bands._40; band < EQBand.Bands._Treble; band++)
                    str += "\t" + _bands[(int)band].Value.ToUnitLong().ToString();
                str += "\t" + _bands[(int)(EQBand.Bands._Bass)].Value.ToUnitLong().ToString();
                str += "\t" + _bands[(int)(EQBand.Bands._Treble)].Value.ToUnitLong().ToString();
            }
            cmd = new JSDCommand(_auditorium.Connection, str);

            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            // Replies to writes are not parsed, so a write never changes local values.
            if (cmd.WaitForResponse() && !send)
                GetEQResp(cmd);

            // The else branch hands frequency and Q, and whatever else each band exchanges, to the
            // individual EQBand objects.
            if (_auditorium.UnitControl.SupportsEqParamArray)
            {
                str = "jsd60.sys.eq_f\t" + _channel.ChannelIdCode;
                if (send)
                {
                    str += "\t0";
                    for (EQBand.Bands band = EQBand.Bands._40; band < EQBand.Bands._Treble; band++)
                        str += "\t" + _bands[(int)band].Freq.ToUnitInt().ToString();
                    str += "\t" + _bands[(int)(EQBand.Bands._Bass)].Freq.ToUnitInt().ToString();
                    str += "\t" + _bands[(int)(EQBand.Bands._Treble)].Freq.ToUnitInt().ToString();
                }
                cmd = new JSDCommand(_auditorium.Connection, str);

                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (cmd.WaitForResponse() && !send)
                    GetEqFreqResp(cmd);

                str = "jsd60.sys.eq_q\t" + _channel.ChannelIdCode;
                if (send)
                {
                    str += "\t0";
                    for (EQBand.Bands band = EQBand.Bands._40; band < EQBand.Bands._Treble; band++)
                        str += "\t" + _bands[(int)band].Q.ToUnitLong().ToString();
                    str += "\t" + _bands[(int)(EQBand.Bands._Bass)].Q.ToUnitLong().ToString();
                    str += "\t" + _bands[(int)(EQBand.Bands._Treble)].Q.ToUnitLong().ToString();
                }
                cmd = new JSDCommand(_auditorium.Connection, str);

                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (cmd.WaitForResponse() && !send)
                    GetEqQResp(cmd);
            }
            else
            {
                for (EQBand.Bands band = EQBand.Bands._Bass; band <= EQBand.Bands._Treble; band++)
                    _bands[(int)band].ExchangeDeviceParams(send);
            }
        }

        /// <summary>
        /// Only the Equalization bit of delta matters here. It triggers a fresh gain query alone;
        /// frequency and Q are not re-read on this path.
        /// </summary>
        internal void UpdateDelta(long delta)
        {
            if ((delta & (long)Connection.DeltaFlags.Equalization) != 0)
            {
                string str = string.Format("jsd60.sys.eq\t{0}", _channel.ChannelIdCode);
                JSDCommand cmd = new JSDCommand(_auditorium.Connection, str);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (cmd.WaitForResponse())
                    GetEQResp(cmd);
            }
        }

        /// <summary>
        /// Tokens are consumed strictly in send order, _40 through the band before _Treble, then
        /// bass, then treble, so a reply must list the values in that order to land on the right
        /// bands.
        /// </summary>
        private void GetEQResp(JSDCommand cmd)
        {
            long val;
            var it = cmd.Result.GetEnumerator();

            for (EQBand.Bands band = EQBand.Bands._40; band < EQBand.Bands._Treble; band++)
            {
                it.MoveNext();
                // A value that fails to parse or falls outside -600..600 is logged, and that band
                // keeps its value.
                if (!long.TryParse(it.Current.Trim(), out val) || val < -600 || val > 600)
                    JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, it.Current, cmd.ToCommandString().TrimEnd('\r')));
                else
                    _bands[(int)band].Value = val.FromUnitLong();
            }
            it.MoveNext();
            // Bass and treble use the same range check and logging as the graphic bands.
            if (!long.TryParse(it.Current.Trim(), out val) || val < -600 || val > 600)
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, it.Current, cmd.ToCommandString().TrimEnd('\r')));
            else
                _bands[(int)(EQBand.Bands._Bass)].Value = val.FromUnitLong();
            it.MoveNext();
            if (!long.TryParse(it.Current.Trim(), out val) || val < -600 || val > 600)
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, it.Current, cmd.ToCommandString().TrimEnd('\r')));
            else
                _bands[(int)(EQBand.Bands._Treble)].Value = val.FromUnitLong();
        }

        private void GetEqFreqResp(JSDCommand cmd)
        {
            int val;
            var it = cmd.Result.GetEnumerator();

            for (EQBand.Bands band = EQBand.Bands._40; band < EQBand.Bands._Treble; band++)
            {
                it.MoveNext();
                // Frequency values are accepted from 4000 to 1600000 in device units. As with
                // gains, a bad value is logged and that band keeps its value.
                if (!int.TryParse(it.Current.Trim(), out val) || val < 4000 || val > 1600000)
                    JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, it.Current, cmd.ToCommandString().TrimEnd('\r')));
                else
                    _bands[(int)band].Freq = val.FromUnitInt();
            }
            it.MoveNext();
            // Bass and treble get the same frequency range check as the graphic bands.
            if (!int.TryParse(it.Current.Trim(), out val) || val < 4000 || val > 1600000)
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, it.Current, cmd.ToCommandString().TrimEnd('\r')));
            else
                _bands[(int)(EQBand.Bands._Bass)].Freq = val.FromUnitInt();
            it.MoveNext();
            if (!int.TryParse(it.Current.Trim(), out val) || val < 4000 || val > 1600000)
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, it.Current, cmd.ToCommandString().TrimEnd('\r')));
            else
                _bands[(int)(EQBand.Bands._Treble)].Freq = val.FromUnitInt();
        }

        /// <summary>
        /// Same token order as GetEQResp, but Q values must fall in 0..600: a negative value is
        /// rejected, unlike gains.
        /// </summary>
        private void GetEqQResp(JSDCommand cmd)
        {
            long val;
            var it = cmd.Result.GetEnumerator();

            for (EQBand.Bands band = EQBand.Bands._40; band < EQBand.Bands._Treble; band++)
            {
                it.MoveNext();
                // A value that fails to parse or falls outside 0..600 is logged with the command
                // text, and that band keeps its Q.
                if (!long.TryParse(it.Current.Trim(), out val) || val < 0 || val > 600)
                    JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, it.Current, cmd.ToCommandString().TrimEnd('\r')));
                else
                    _bands[(int)band].Q = val.FromUnitLong();
            }
            it.MoveNext();
            if (!long.TryParse(it.Current.Trim(), out val) || val < 0 || val > 600)
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, it.Current, cmd.ToCommandString().TrimEnd('\r')));
            else
                _bands[(int)(EQBand.Bands._Bass)].Q = val.FromUnitLong();
            it.MoveNext();
            if (!long.TryParse(it.Current.Trim(), out val) || val < 0 || val > 600)
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, it.Current, cmd.ToCommandString().TrimEnd('\r')));
            else
                _bands[(int)(EQBand.Bands._Treble)].Q = val.FromUnitLong();
        }

        /// <summary>
        /// Turns on every band, but only after an auditorium is known; calling it earlier does
        /// nothing.
        /// </summary>
        public void BandsEnable()
        {
            if (_auditorium != null)
            {  // can't call this from Constructor cause we don't have a reference then...
                for (EQBand.Bands band = EQBand.Bands._Bass; band <= EQBand.Bands._Treble; band++)
                    _bands[(int)band].BandEnable = true;
            }
        }

        /// <summary>
        /// Delegates to each band in enum order; what is cleared and kept for RestoreBandSettings
        /// is decided inside EQBand.
        /// </summary>
        public void ClearBandSettings()
        {
            for (EQBand.Bands band = EQBand.Bands._Bass; band <= EQBand.Bands._Treble; band++)
                _bands[(int)band].ClearBandSettings();
        }

        public void RestoreBandSettings()
        {
            for (EQBand.Bands band = EQBand.Bands._Bass; band <= EQBand.Bands._Treble; band++)
                _bands[(int)band].RestoreBandSettings();
        }

        /// <summary>
        /// Exposes the live collection, so views bound to it see band objects directly rather than
        /// copies.
        /// </summary>
        public ObservableCollection<EQBand> Bands { get { return _bands; } }

        /// <summary>
        /// Always true; ApplyPattern raises a change notice for it so bound views re-read the band
        /// values.
        /// </summary>
        public bool PatternChanged { get { return true; } }

        public double Gain
        {
            get { return _gain; }
            // Stores only when the value differs, and raises no change notification, so bindings
            // on Gain are not told of updates.
            set { if (_gain != value) _gain = value; }
        }

        /// <summary>
        /// Rewrites all band gains to a preset shape, then sends the whole set once if connected.
        /// LFE channels are left untouched, and they return before _auditorium is used.
        /// </summary>
        public void ApplyPattern(EQPattern pattern)
        {
            long max = 600;
            long min = -600;
            double val;
            bool rising = false;

            if (_channel.ChannelId == Channel.Channels.LFE1 || _channel.ChannelId == Channel.Channels.LFE2)
                return;

            // The band writes below happen while Config.DeferUnitUpdate is true; it is cleared
            // before the single ExchangeDeviceParams call that sends the whole pattern.
            _auditorium.Config.DeferUnitUpdate = true;

            switch (pattern)
            {
                case EQPattern.PatternFlat:
                    {
                        foreach (EQBand band in Bands)
                            band.Value = 0;
                        break;
                    }
                // Bass and treble are not changed. Starting from val = 600.FromUnitLong(), the
                // sign flips before each write, so the first graphic band gets minus that value,
                // the second gets plus it, and so on.
                case EQPattern.PatternPeakToPeak:
                    {
                        val = max.FromUnitLong();
                        foreach (EQBand band in Bands)
                        {
                            if (band.Band != EQBand.Bands._Bass && band.Band != EQBand.Bands._Treble)
                            {
                                val = -val;
                                band.Value = val;
                            }
                        }
                        break;
                    }
                // Bass and treble are not changed. Starting at 600.FromUnitLong() and falling,
                // each graphic band gets one less than the previous, so with a start value M the
                // bands read M-1, M-2 and so on; the direction reverses when val equals the
                // converted min or max.
                case EQPattern.PatternZigZag:
                    {
                        val = max.FromUnitLong();
                        foreach (EQBand band in Bands)
                        {
                            if (band.Band != EQBand.Bands._Bass && band.Band != EQBand.Bands._Treble)
                            {
                                val = rising ? val + 1 : val - 1;
                                band.Value = val;
                                if (val == min.FromUnitLong() || val == max.FromUnitLong())
                                    rising = !rising;
                            }
                        }
                        break;
                    }
                // Fixed gains taper from 0 in the middle bands down through the upper bands to -12
                // on treble, with small cuts at the low end; any band not named gets 0.
                case EQPattern.PatternXCurve:
                    {
                        foreach (EQBand band in Bands)
                        {
                            switch (band.Band)
                            {
                                case EQBand.Bands._Bass: band.Value = -3; break;
                                case EQBand.Bands._40: band.Value = -2; break;
                                case EQBand.Bands._50: band.Value = -1; break;
                                case EQBand.Bands._2500: band.Value = -1; break;
                                case EQBand.Bands._3150: band.Value = -2; break;
                                case EQBand.Bands._4000: band.Value = -3; break;
                                case EQBand.Bands._5000: band.Value = -4; break;
                                case EQBand.Bands._6300: band.Value = -5; break;
                                case EQBand.Bands._8000: band.Value = -6; break;
                                case EQBand.Bands._10000: band.Value = -7; break;
                                case EQBand.Bands._12500: band.Value = -9; break;
                                case EQBand.Bands._16000: band.Value = -11; break;
                                case EQBand.Bands._Treble: band.Value = -12; break;
                                default: band.Value = 0; break;
                            }
                        }
                        break;
                    }
                // Cuts only the extremes: bass and treble at -6, _40 and _16000 at -3, _50 at -1,
                // every other band at 0.
                case EQPattern.PatternAutoEQ:
                    {
                        foreach (EQBand band in Bands)
                        {
                            switch (band.Band)
                            {
                                case EQBand.Bands._Bass: band.Value = -6; break;
                                case EQBand.Bands._40: band.Value = -3; break;
                                case EQBand.Bands._50: band.Value = -1; break;
                                case EQBand.Bands._16000: band.Value = -3; break;
                                case EQBand.Bands._Treble: band.Value = -6; break;
                                default: band.Value = 0; break;
                            }
                        }
                        break;
                    }
            }
            _auditorium.Config.DeferUnitUpdate = false;
            // When disconnected, the new values stay local and nothing is sent.
            if (_auditorium.Connection.Connected)
                ExchangeDeviceParams(true);
            RaisePropertyChanged("PatternChanged");
        }

        public string Name { get { return "Test"; } }
    }
}
