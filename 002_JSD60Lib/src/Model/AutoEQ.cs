using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace JSD60Lib.Model
{
    /// <summary>
    /// Automatic room EQ and the microphone calibration of one auditorium.
    /// </summary>
    public class AutoEQ
    {
        // The section of a microphone calibration file; its keys are MicGain, MicOffset and one
        // "Band<Hz>Hz" key per RTA band.
        private const string MicSection = "Microphone";

        private const int SettleTime = 2000;        // ms the levels get to settle before each reading
        private const double TargetSPL = 85;        // dB, the cinema reference level of pink noise on one channel
        private const double SplTolerance = 1;      // dB
        private const double NoiseMargin = 10;      // dB the pink noise must stand above the background
        private const double ReferenceFader = 7;    // the main fader level a unit starts with
        private const double FaderStep = 0.1;       // the fader's resolution (one decimal)
        private const int FaderPasses = 30;         // from the reference 7 up to the fader's top 10
        private const double Step = 1;              // dB a band moves in one pass
        private const double Tolerance = 1;         // dB a band may lie off the curve
        private const double MaxGain = 6;           // dB, the band limit (+-600 unit counts, EQBand.Value)
        private const int MaxPasses = 12;           // enough to move a band from one limit to the other

        private Auditorium _auditorium;
        private double[] _micResp = new double[UnitControl.RTAOctaves.Count];
        private Thread _thread;
        private ManualResetEvent _stop;

        public AutoEQ(Auditorium auditorium)
        {
            _auditorium = auditorium;
        }

        /// <summary>
        /// The microphone's response correction in dB per RTA band (UnitControl.RTAOctaves order),
        /// added to each RTA level in UnitControl.GetRTALevelsResp.
        /// </summary>
        public double[] MicResp
        {
            get { return _micResp; }
        }

        #region automatic EQ

        /// <summary>
        /// Starts a run on a worker thread for the selected channel. The answer is the one given to
        /// AutoEQWarning: true starts from the auto EQ pattern, false from the EQ as it is.
        /// </summary>
        public void AutoEqStart(bool answer)
        {
            // The selection is a view of the caller's (UI) thread, so it is read here, not on the
            // worker.
            Channel chnl = _auditorium.Config.SelectedChannel;
            EQ eq = _auditorium.Config.GetEQ((int)chnl.ChannelId);
            ManualResetEvent stop = _stop = new ManualResetEvent(false);

            _thread = new Thread(delegate() { Run(answer, chnl, eq, stop); });
            _thread.Name = "Auto EQ";
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Ends a running run at its next wait; the run then turns the generator off and reports
        /// AutoEQExit.
        /// </summary>
        public void AutoEqStop()
        {
            if (_thread != null && _thread.IsAlive)
            {
                _auditorium.UnitControl.AutoEqStatusMessage = Properties.Resources.AutoEQCanceled;
                _stop.Set();
            }
        }

        /// <summary>
        /// The band step rule of one equalization pass. band.Value is the band's RTA level; a band
        /// more than Tolerance off its target moves Step dB against the error, within +-MaxGain.
        /// Sets band.SampleStatus to whether the level is within tolerance and band.UpdateEnable to
        /// whether the gain moved, and returns the new gain.
        /// </summary>
        public static double BandStep(AutoEQData band, double target, double gain)
        {
            double error = band.Value - target;
            double newGain = gain;
            if (error > Tolerance)
                newGain = Math.Max(gain - Step, -MaxGain);
            else if (error < -Tolerance)
                newGain = Math.Min(gain + Step, MaxGain);

            band.SampleStatus = Math.Abs(error) <= Tolerance;
            band.UpdateEnable = newGain != gain;
            return newGain;
        }

        private void Run(bool answer, Channel chnl, EQ eq, ManualResetEvent stop)
        {
            try
            {
                _auditorium.UnitControl.AutoEqStatusMessage = RunSteps(answer, chnl, eq, stop);
            }
            catch (Exception ex)
            {
                JSDDataSource.Instance.LogException(ex);
            }
            finally
            {
                chnl.GeneratorActive = false;
                // A run that ended by itself releases the toggle; one that AutoEqStop ended, or
                // that a newer run replaced, is left to the setter.
                JSDDataSource.Instance.SyncContext.Post(delegate
                {
                    if (_stop == stop)
                        _auditorium.UnitControl.AutoEqEnded();
                }, null);
            }
        }

        /// <summary>
        /// The steps of a run; returns the message it ends with.
        /// </summary>
        private string RunSteps(bool answer, Channel chnl, EQ eq, ManualResetEvent stop)
        {
            UnitControl unit = _auditorium.UnitControl;
            ChannelCollection channels = _auditorium.Config.ChannelsCol;

            if (answer)
                eq.ApplyPattern(EQ.EQPattern.PatternAutoEQ);

            // Background level with every generator off.
            foreach (Channel c in channels)
                c.GeneratorActive = false;
            if (!Sleep(stop, Properties.Resources.AutoEQStart))
                return Properties.Resources.AutoEQExit;
            double noise = unit.MicSPL;
            if (noise > TargetSPL - NoiseMargin)
                return Properties.Resources.AutoEQNoiseLevelTooHigh;

            // Pink noise on the channel at the reference fader level.
            channels.GenMode = ChannelCollection.GeneratorMode.Pink;
            chnl.GeneratorActive = true;
            unit.MainFader = ReferenceFader;
            if (!Sleep(stop, Properties.Resources.AutoEQSettingAuditoriumSPL))
                return Properties.Resources.AutoEQExit;
            if (unit.MicSPL < noise + NoiseMargin)
                return Properties.Resources.AutoEQNoSoundPresent;

            // Main fader in FaderStep steps until the SPL is within tolerance of the target. Past
            // FaderPasses the fader is out of range: still too loud means the amplifier is set too
            // high, still too quiet that the fader would have to go past its top.
            for (int pass = 0; ; pass++)
            {
                double spl = unit.MicSPL;
                if (Math.Abs(spl - TargetSPL) <= SplTolerance)
                    break;
                if (pass == FaderPasses)
                    return spl > TargetSPL ? Properties.Resources.AutoEQAplifierHigh : Properties.Resources.AutoEQFaderLevelPinkNoiseHigh;
                double fader = Math.Round(unit.MainFader + (spl < TargetSPL ? FaderStep : -FaderStep), 1);
                unit.MainFader = fader;
                if (!Sleep(stop, string.Format("{0} {1:0.0} dB, {2} {3:0.0}", Properties.Resources.AutoEQAdjSPL, spl,
                                               Properties.Resources.AutoEQAdjMainFader, fader)))
                    return Properties.Resources.AutoEQExit;
            }

            // RTA data offset: lays the graphic bands' levels on the response curve on average.
            // Graphic band _40 is RTA band 2 (40 Hz), so each band's RTA index is its enum value + 1.
            double error = 0;
            for (EQBand.Bands b = EQBand.Bands._40; b < EQBand.Bands._Treble; b++)
                error += unit.RTAData[(int)b + 1].Value - unit.RTAData[(int)b + 1].CurveValue;
            unit.RTAOffset -= error / (EQBand.Bands._Treble - EQBand.Bands._40);
            if (!Sleep(stop, string.Format("{0} {1:0.0}", Properties.Resources.AutoEQAdjRTADataOffset, unit.RTAOffset)))
                return Properties.Resources.AutoEQExit;

            // Equalization. RTAData already holds the levels corrected by MicResp, MicOffset and
            // RTAOffset (GetRTALevelsResp); the bass and treble shelves are left as they are.
            for (int pass = 1; pass <= MaxPasses; pass++)
            {
                bool inTolerance = true;
                bool moved = false;
                for (EQBand.Bands b = EQBand.Bands._40; b < EQBand.Bands._Treble; b++)
                {
                    RTAData rta = unit.RTAData[(int)b + 1];
                    AutoEQData data = new AutoEQData();
                    data.Value = rta.Value;
                    eq.Bands[(int)b].Value = BandStep(data, rta.CurveValue, eq.Bands[(int)b].Value);
                    inTolerance &= data.SampleStatus;
                    moved |= data.UpdateEnable;
                }
                if (inTolerance)
                    break;
                if (!moved)
                    return Properties.Resources.AutoEQNoGainChange;
                if (!Sleep(stop, Properties.Resources.AutoEQAdjEquilization + " " + pass))
                    return Properties.Resources.AutoEQExit;
            }
            return Properties.Resources.AutoEQComplete;
        }

        /// <summary>
        /// Shows the step with SleepStatusMsg and waits SettleTime for the levels to settle.
        /// Returns false, after showing SleepExit, when AutoEqStop ended the wait.
        /// </summary>
        private bool Sleep(ManualResetEvent stop, string step)
        {
            _auditorium.UnitControl.AutoEqStatusMessage = step + " " + Properties.Resources.SleepStatusMsg;
            if (!stop.WaitOne(SettleTime))
                return true;
            _auditorium.UnitControl.AutoEqStatusMessage = Properties.Resources.SleepExit;
            return false;
        }

        #endregion // automatic EQ

        #region microphone calibration

        /// <summary>
        /// Reads a file written by WriteMicCalFile into MicResp and the unit's MicGain and
        /// MicOffset.
        /// </summary>
        public void MicLibReadFile(string fileName)
        {
            IniParser micFile = new IniParser(fileName);
            for (int i = 0; i < _micResp.Length; i++)
                _micResp[i] = micFile.GetDoubleSetting(MicSection, "Band" + UnitControl.RTAOctaves[i] + "Hz");
            _auditorium.UnitControl.MicGain = micFile.GetDoubleSetting(MicSection, "MicGain");
            _auditorium.UnitControl.MicOffset = micFile.GetDoubleSetting(MicSection, "MicOffset");
        }

        /// <summary>
        /// Writes MicResp with the unit's MicGain and MicOffset as an .ini of one section.
        /// </summary>
        public void WriteMicCalFile(string fileName)
        {
            List<string> lines = new List<string>();
            lines.Add("[" + MicSection + "]");
            lines.Add("MicGain=" + _auditorium.UnitControl.MicGain.ToString(CultureInfo.InvariantCulture));
            lines.Add("MicOffset=" + _auditorium.UnitControl.MicOffset.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < _micResp.Length; i++)
                lines.Add("Band" + UnitControl.RTAOctaves[i] + "Hz=" + _micResp[i].ToString(CultureInfo.InvariantCulture));
            File.WriteAllLines(fileName, lines);
        }

        #endregion // microphone calibration
    }
}
