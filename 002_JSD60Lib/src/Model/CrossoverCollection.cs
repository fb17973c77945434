/*
 * Holds crossovers and passes collection-wide operations on to them: assigning the owning
 * auditorium, building a text report, exchanging parameters with the device, reacting to change
 * flags and switching the crossover mode. The report, exchange and change-flag methods skip
 * crossovers whose availability flag is false, while AssignAuditorium and the mode setter reach
 * each element. A speaker library file is loaded only in Biamp mode and only when it describes two
 * bands. It writes into the crossover that the channel selects in the auditorium's configuration,
 * so AssignAuditorium must run first.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;

namespace JSD60Lib.Model
{
    [Serializable]
    public class CrossoverCollection : ObservableCollection<Crossover>
    {
        /// <summary>
        /// Not serialized, so after deserialization it stays null until AssignAuditorium sets it
        /// again, and LoadBiampSpeaker dereferences it.
        /// </summary>
        [NonSerialized]
        Auditorium _auditorium;
        public enum CrossoverModes { NoXover, Biamp, Triamp }

        /// <summary>
        /// Public and not serialized. BinaryFormatter does not run the constructor, so a
        /// deserialized collection starts at the enum's default, NoXover. Writing this field
        /// directly skips the propagation that the CrossoverMode setter performs.
        /// </summary>
        [NonSerialized]
        public CrossoverModes _crossoverMode;

        public CrossoverCollection()
        {
            _crossoverMode = CrossoverModes.NoXover;
        }
        /// <summary>
        /// Hands the auditorium to each crossover present at the time of the call; crossovers added
        /// afterwards are not updated by it.
        /// </summary>
        internal void AssignAuditorium(Auditorium auditorium)
        {
            _auditorium = auditorium;
            foreach (Crossover xov in this)
            {
                xov.AssignAuditorium(_auditorium);
            }
        }

        public string ReportCrossoversConfiguration()
        {
            // The header is always returned, so an empty collection, or one where no crossover is
            // available, yields just this line.
            string rptline = "# Crossovers Configuration.\r\n";

            foreach (Crossover xover in this)
            {
                if (xover.ChannelXoverAvailable)
                {
                    rptline += xover.ReportCrossoverConfiguration();
                }
            }
            return rptline;
        }

        /// <summary>
        /// Passes the direction flag through unchanged, and only to crossovers whose
        /// ChannelXoverAvailable is true.
        /// </summary>
        public void ExchangeDeviceParams(bool send)
        {
            foreach (Crossover xover in this)
            {
                if (xover.ChannelXoverAvailable)
                {
                    xover.ExchangeDeviceParams(send);
                }
            }
        }

        public void UpdateDelta(long delta)
        {
            // The XO flag takes precedence: a delta with both the XO and OutputMute bits calls
            // only UpdateDelta, never UpdateDeltaMuteInv, and a delta with none of the three bits
            // does nothing. This method filters on CrossoverAvailable, not ChannelXoverAvailable.
            if ((delta & (long)Connection.DeltaFlags.XO) != 0)
            {
                foreach (Crossover xover in this)
                {
                    if (xover.CrossoverAvailable)
                    {
                        xover.UpdateDelta();
                    }
                }
            }
            else if (((delta & (long)Connection.DeltaFlags.OutputInvert) != 0) || ((delta & (long)Connection.DeltaFlags.OutputMute) != 0))
            {
                foreach (Crossover xover in this)
                {
                    if (xover.CrossoverAvailable)
                    {
                        xover.UpdateDeltaMuteInv();
                    }
                }
            }
        }

        #region Properties
        public CrossoverModes CrossoverMode
        {
            get { return _crossoverMode; }
            set
            {
                // Assigning the current mode again still pushes it to every crossover, available
                // or not.
                _crossoverMode = value;
                foreach (var xov in this)
                {
                    xov.CrossoverMode(_crossoverMode);
                }
            }
        }

        #endregion
        public void SpeakerLibReadFile(string fname, Channel.Channels channel)
        {
            IniParser spkrFile = new IniParser(fname);
            int bands = spkrFile.GetIntSetting("Model", "Bands");
            // Any other combination, such as a three-band file or a two-band file outside Biamp
            // mode, is rejected: the message is logged and a modal warning box blocks the calling
            // thread until it is dismissed.
            if ((bands == 2) && (_crossoverMode == CrossoverModes.Biamp))
            {
                LoadBiampSpeaker(spkrFile, channel);
            }
            else
            {
                JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("SpeakerLibraryBandError"));
                MessageBox.Show(JSDDataSource.Instance.resourceManager.GetString("PromptLibraryFileTypeError"), JSD60Lib.Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        private void LoadBiampSpeaker(IniParser spkrFile, Channel.Channels channel)
        {
            // The channel's value indexes the crossover list. The band list is read at slots 0
            // and 2, so it needs at least three entries.
            int ch = (int)channel;
            // The target is taken from the auditorium's configuration through _auditorium, not
            // from this collection.
            Crossover xover = _auditorium.Config.CrossoverCol[ch];
            CrossoverBand lfBand = xover.BandCol[(int)Crossover.Bands.Low];
            CrossoverBand hfBand = xover.BandCol[(int)Crossover.Bands.High];
            
            // Frequencies are read as integers, while gains, delays and Q values are read as
            // doubles. The low band gets LPFreq, Gain, Delay and two PEQ sets.
            string idSection = "Low Band";
            lfBand.LPFreq = spkrFile.GetIntSetting(idSection, "LPFreq");
            lfBand.Gain = spkrFile.GetDoubleSetting(idSection, "Gain");
            lfBand.Delay = spkrFile.GetDoubleSetting(idSection, "Delay");

            lfBand.PEQFreq_1 = spkrFile.GetIntSetting(idSection, "PEQ1Freq");
            lfBand.PEQQ_1 = spkrFile.GetDoubleSetting(idSection, "PEQ1Q");
            lfBand.PEQGain_1 = spkrFile.GetDoubleSetting(idSection, "PEQ1Gain");

            lfBand.PEQFreq_2 = spkrFile.GetIntSetting(idSection, "PEQ2Freq");
            lfBand.PEQQ_2 = spkrFile.GetDoubleSetting(idSection, "PEQ2Q");
            lfBand.PEQGain_2 = spkrFile.GetDoubleSetting(idSection, "PEQ2Gain");
            
            idSection = "High Band";
            hfBand.HPFreq = spkrFile.GetIntSetting(idSection, "HPFreq");
            hfBand.Gain = spkrFile.GetDoubleSetting(idSection, "Gain");
            hfBand.Delay = spkrFile.GetDoubleSetting(idSection, "Delay");

            hfBand.PEQFreq_1 = spkrFile.GetIntSetting(idSection, "PEQ1Freq");
            hfBand.PEQQ_1 = spkrFile.GetDoubleSetting(idSection, "PEQ1Q");
            hfBand.PEQGain_1 = spkrFile.GetDoubleSetting(idSection, "PEQ1Gain");

            hfBand.PEQFreq_2 = spkrFile.GetIntSetting(idSection, "PEQ2Freq");
            hfBand.PEQQ_2 = spkrFile.GetDoubleSetting(idSection, "PEQ2Q");
            hfBand.PEQGain_2 = spkrFile.GetDoubleSetting(idSection, "PEQ2Gain");

            // The SEQ and HEQ keys are read for the high band only.
            hfBand.SEQFreq = spkrFile.GetIntSetting(idSection, "SEQFreq");
            hfBand.SEQGain = spkrFile.GetDoubleSetting(idSection, "SEQGain");

            hfBand.HEQFreq = spkrFile.GetIntSetting(idSection, "HEQFreq");
            hfBand.HEQGain = spkrFile.GetDoubleSetting(idSection, "HEQGain");
        }

    }

}
