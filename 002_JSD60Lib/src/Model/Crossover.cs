/*
 * Holds the three crossover bands (low, mid, high) of one channel and fans settings out to them.
 * Construction fills per-channel defaults, CrossoverMode switches bands and their filter sections
 * on or off, and ChannelGain copies the channel gain into each band. The report and exchange
 * methods loop over the bands in Low, Mid, High order. AssignAuditorium must be called before the
 * bands can talk to the unit, and YMIN, a plot setting kept as a whole number, is reset to -60 on
 * construction, assignment and exchange.
 */
using System;

using System.Collections.ObjectModel;
using System.Windows;


using JSD60Lib;
using JSD60Lib.Model;
using JSD60Lib.Properties;

	namespace JSD60Lib.Model
	{
		[Serializable()]
		public class Crossover : BindableObject
		{
	        #region enums
	        #region public enums
	        /// <summary>
	        /// numBands is not a band but the count, used as the loop bound when the bands are
	        /// built and walked.
	        /// </summary>
	        public enum Bands
	        {
	            Low,
	            Mid,
	            High,
	            numBands
	        };
	        #endregion
	        #endregion

			#region Private members
			/// <summary>
			/// Indexed by (int)Bands, so the list order Low, Mid, High must match the enum.
			/// </summary>
			private ObservableCollection<CrossoverBand> _bands;			

            /// <summary>
            /// _channelXoverAvail fixes whether this channel has a crossover at all;
            /// _crossoverAvail is the current on/off state that CrossoverMode changes.
            /// </summary>
            private bool _channelXoverAvail;
            private bool _crossoverAvail;
            /// <summary>
            /// Copied into every band by the ChannelGain setter; Channel.Gain writes it through the
            /// configuration's CrossoverCol.
            /// </summary>
            private double _chGain;  // Channel temporary gain.

            [NonSerialized()]
            private double _YMIN;  // Variable buried to translate the lower bound of the Y-Axis for plotting a value between -100.1 which is effectively -inf and -60.0dB.  1/8/09


            private Channel.Channels _channel;


            [NonSerialized()]
            private Auditorium _auditorium;
            
			#endregion


            #region public methods

            #region ctor and initiaslize
            /// <summary>
            /// Both availability flags start from crossoverAvail, every band is built with it, and
            /// setDefaultSettings then fills in the frequencies and gains.
            /// </summary>
            public Crossover(Channel.Channels channel, bool crossoverAvail)
            {
                this._channel = channel;

                _channelXoverAvail = this._crossoverAvail = crossoverAvail;
                _bands = new ObservableCollection<CrossoverBand>();
                for (Bands band = Bands.Low; band < Bands.numBands; band++)
                {
                    this._bands.Add(new CrossoverBand(channel, band, crossoverAvail));
                }
                _YMIN = -60; // 1/8/09
                this.setDefaultSettings();

            }

            /// <summary>
            /// Loads default values: LS and RS get a full-range low band (HP 20, LP 20000); LFE1
            /// gets mid LP 20000 and low PEQ at 30; every other channel, LFE2 included, gets low LP
            /// 200, mid LP 1600 and low PEQ at 60. The remaining values are the same for all
            /// channels.
            /// </summary>
            private void setDefaultSettings()
            {
                CrossoverBand low  =  _bands[(int)Bands.Low ];
                CrossoverBand mid  =  _bands[(int)Bands.Mid ];
                CrossoverBand high =  _bands[(int)Bands.High];    

                if (this._channel == Channel.Channels.LS ||
				    this._channel == Channel.Channels.RS )
                {
                    low.HPFreq = 20;
                    low.LPFreq = 20000;
                }
                else if (this._channel == Channel.Channels.LFE1 )
                {
                    mid.LPFreq = 20000;
                    low.PEQFreq_1 = 30;
                }
                else
                {
                    low.LPFreq = 200;
                    mid.LPFreq = 1600;
                    low.PEQFreq_1 = 60;
                }
                low.Gain = 0;
                low.Delay = 0;
                low.PEQQ_1 = 2.0f;
                low.PEQGain_1 = 0;
                mid.HPFreq = 316;
                mid.Gain = 0;
                mid.Delay = 0;
                mid.PEQFreq_1 = 800;
                mid.PEQQ_1 = 1.0f;
                mid.PEQGain_1 = 0;
                mid.PEQFreq_2 = 800;
                mid.PEQQ_2 = 1.0f;
                mid.PEQGain_2 = 0;
                high.HPFreq = 2500;
                high.LPFreq = 1600;
                high.Gain = 0;
                high.Delay = 0;
                high.SEQFreq = 10000;
                high.HEQFreq = 10000;
                high.SEQGain = 0;
                high.HEQGain = 0;
                high.PEQFreq_1 = 3000;
                high.PEQQ_1 = 1.0f;
                high.PEQGain_1 = 0;
                high.PEQFreq_2 = 3000;
                high.PEQQ_2 = 0;
                high.PEQGain_2 = 0;
                // _chGain starts at 0, so at construction this assignment changes nothing and the
                // bands keep their own channel gain.
                this.ChannelGain = 0;
            }
            #endregion

            #region Report
            /// <summary>
            /// The header uses the channel's enum number, so Center gives "# Crossover channel 2."
            /// followed by each band's lines.
            /// </summary>
            public string ReportCrossoverConfiguration()
            {
                string ret = string.Format("# Crossover channel {0}.\r\n", (int)_channel);
                foreach (CrossoverBand band in BandCol)
                {
                    ret += band.ReportCrossoverBandConfiguration();
                }

                return ret;
            }
            #endregion

            #region Device i/o functions
            /// <summary>
            /// Resets the plot floor, then lets each band send (send true) or read back (send
            /// false) its own settings.
            /// </summary>
            public void ExchangeDeviceParams(bool send)
            {
                    this.YMIN = -60; // 1/8/09
                foreach (CrossoverBand band in BandCol)
                {
                    band.ExchangeDeviceParams(send);
                }
            }           
            
            /// <summary>
            /// Takes no mask, so every band is read back in full whatever changed.
            /// </summary>
            public void UpdateDelta()
            {
                foreach (CrossoverBand band in BandCol)
                {
                    band.ExchangeDeviceParams(false);
                }
            }

            public void UpdateDeltaMuteInv()
            {
                foreach (CrossoverBand band in BandCol)
                {
                    band.UpdateMuteInv();
                }
            }
            #endregion


            #endregion

            #region private methods
            private void SetBandsAvailability(bool Avail)
            {
                for (Bands band = Bands.Low; band < Bands.numBands; band++)
                {
                    this._bands[(int)band].CrossoverAvailable = Avail;
                }
            }
            #endregion
            #region Properties
            public ObservableCollection<CrossoverBand> BandCol
            {
                get { return _bands; }
            }

            /// <summary>
            /// Every band gets the same auditorium as the crossover.
            /// </summary>
            internal void AssignAuditorium(Auditorium auditorium)
            {
                this._auditorium = auditorium;
                for (Bands band = Bands.Low; band < Bands.numBands; band++)
                {
                    this._bands[(int)band].AssignAuditorium(this._auditorium);
                }
                _YMIN = -60; // 1/8/09
            }

          	/// <summary>
          	/// Does nothing for channels built without a crossover. LFE1 and LFE2 ignore the mode:
          	/// only the low band stays active, all its filter and EQ sections are disabled, and the
          	/// bands stay available. For other channels Triamp activates mid and disables the low
          	/// band's second PEQ, Biamp deactivates mid and enables it, and NoXover makes all bands
          	/// unavailable. Any mode other than NoXover, including one these branches don't name,
          	/// ends with the bands available.
          	/// </summary>
          	public void CrossoverMode(CrossoverCollection.CrossoverModes mode)
            {
                if (this._channelXoverAvail)
                {
                    //PS6.0 Bug#747:Options>pref>crossovermode>3-way UI blank
                    //When the crossover mode is set to 3-Way, the UI should not shown blank, but gray out instead. 
                    if(this._channel == Channel.Channels.LFE1 || this._channel == Channel.Channels.LFE2)
                    {
                        foreach (CrossoverBand band in BandCol)
                        {
                            if (band.Band == Crossover.Bands.Low)
                                band.BandActive = true;
                            else
                                band.BandActive = false;

                            band.HPFreqEnable = false;
                            band.LPFreqEnable = false;
                            band.ParametricEnable_1 = false;
                            band.ParametricEnable_2 = false;
                            band.SEQFreqEnable = false;
                            band.HEQFreqEnable = false;
                        }

                        this.SetBandsAvailability(true);
                        this.CrossoverAvailable = true;                    
                    }
                    else
                    {       
                        if (mode == CrossoverCollection.CrossoverModes.Triamp)
                        {
                            this._bands[(int)Crossover.Bands.Mid].BandActive = true;
                            this._bands[(int)Crossover.Bands.Low].ParametricEnable_2 = false;
                            foreach (CrossoverBand band in BandCol)
                            {
                                band.CrossoverMode = CrossoverCollection.CrossoverModes.Triamp;
                            }
                        }
                        else if (mode == CrossoverCollection.CrossoverModes.Biamp)
                        {
                            this._bands[(int)Crossover.Bands.Mid].BandActive = false;
                            this._bands[(int)Crossover.Bands.Low].ParametricEnable_2 = true;
                            foreach (CrossoverBand band in BandCol)
                            {
                                band.CrossoverMode = CrossoverCollection.CrossoverModes.Biamp;
                            }
                        }
                        if (mode == CrossoverCollection.CrossoverModes.NoXover)
                        {
                            this.SetBandsAvailability(false);
                            this.CrossoverAvailable = false;
                            foreach (CrossoverBand band in BandCol)
                            {
                                band.CrossoverMode = CrossoverCollection.CrossoverModes.NoXover;
                            }
                        }
                        else
                        {
                            this.SetBandsAvailability(true);
                            this.CrossoverAvailable = true;
                        }
                    }
                }
            }

            // Need for command execution
            public Auditorium Auditorium
            {
                get { return this._auditorium;  }
            }

            public Channel.Channels ChannelName
            {
                get { return this._channel; }
                set { this._channel = value; }
            }

            public double ChannelGain
            {
                get { return this._chGain; }
                // Only a changed value reaches the bands, so setting the same gain twice updates
                // them once.
                set
                {
                    if (value != this._chGain)
                    {
                        this._chGain = value;
                        this._bands[(int)Bands.Low].ChannelGain = this._chGain;
                        this._bands[(int)Bands.Mid].ChannelGain = this._chGain;
                        this._bands[(int)Bands.High].ChannelGain = this._chGain;
                    }
                }
            }

            public bool ChannelXoverAvailable
            {
                get { return this._channelXoverAvail; }
            }

           	public bool CrossoverAvailable
             {
                 get { return this._crossoverAvail; }
                 // CrossoverPlotEnable is raised too because it is derived from this flag.
                 set
                 {
                     if (value != this._crossoverAvail)
                     {
                         this._crossoverAvail = value;
                         RaisePropertyChanged("CrossoverAvailable");
                         RaisePropertyChanged("CrossoverPlotEnable");
                     }
                 }
             }

            public bool CrossoverPlotEnable
            {
                get 
                {
                    if( this._channel == Channel.Channels.LFE1 || this._channel == Channel.Channels.LFE2 )
                        return false; // Not enabled xover plot for LFE channel.

                    return this._crossoverAvail;
                }
            }


            public Visibility VisibleState
            {
                // Hidden for LFE channels and for channels without a crossover, even while
                // CrossoverAvailable is true.
                get 
                {
                    if( this._channel == Channel.Channels.LFE1 || this._channel == Channel.Channels.LFE2 )
                        return Visibility.Collapsed;
                    if (!_channelXoverAvail)
                        return Visibility.Collapsed;
                    else
                        return Visibility.Visible;
                }
            }

            

           // These need to be here so that the UI sort can grab them
            public CrossoverBand LowBand { get { return this._bands[(int)Bands.Low]; } }
            public CrossoverBand MidBand { get { return this._bands[(int)Bands.Mid]; } }
            public CrossoverBand HighBand { get { return this._bands[(int)Bands.High]; } }

            // Y min translation
            public double YMIN
            {
               get { return _YMIN; }
               // Both values are cut to int before comparing and only the int is stored: -60.7 is
               // stored as -60, and setting -60.4 while -60 is held raises nothing.
               set 
                { 
                    int oldone = (int)_YMIN;
                    int newone = (int)value;
                    if (oldone != newone)
                    {
                        this._YMIN = newone;
                        RaisePropertyChanged("YMIN");
                    }
                }
            }
            #endregion
        }
	}
