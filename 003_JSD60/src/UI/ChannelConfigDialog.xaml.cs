/*
 * Lets the user pick one of six channel configurations for an auditorium. The choice is kept in a
 * local copy of Config.ChannelConfig and exposed as six bool properties that act as a group:
 * setting one to true selects it and re-raises all six. The choice is written back only when
 * CloseDialog runs with a true parameter. Two Visibility properties show or hide parts of the
 * dialog according to the unit's output board.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using JSD60.DefaultSkin.Views;
using JSD60Lib.Model;
using static JSD60Lib.Model.Config;

namespace JSD60.UI
{
    /// <summary>
    /// Interaction logic for ChannelConfigDialog.xaml
    /// </summary>
    public partial class ChannelConfigDialog : INotifyPropertyChanged
    {
        private readonly Auditorium _auditorium;
        /// <summary>
        /// Working copy of the configuration; the auditorium's Config stays untouched until the
        /// dialog closes with a true parameter.
        /// </summary>
        private ChannelConfiguration _channelConfig;

        public ChannelConfigDialog(Auditorium auditorium)
        {

            // DataContext is set last, after _channelConfig is loaded, so the bindings resolve
            // against the auditorium's current configuration.
            InitializeComponent();
            _auditorium = auditorium;
            _channelConfig = _auditorium.Config.ChannelConfig;
            DataContext = this;
        }

        #region INotify

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }


        #endregion

        #region Menu
        public bool ChannelsDiveIn
        {
            get { return _channelConfig == ChannelConfiguration.chConfigDriveIn; }
            set
            {
                // Only true changes the selection; false is ignored, so unchecking a choice never
                // leaves none selected.
                if (value)
                {
                    _channelConfig = ChannelConfiguration.chConfigDriveIn;
                    UpdateMenuSelection();
                }
            }
        }

        public bool Channels5_1
        {
            get { return _channelConfig == ChannelConfiguration.ChConfig5_1; }
            set
            {
                if (value)
                {
                    _channelConfig = ChannelConfiguration.ChConfig5_1;
                    UpdateMenuSelection();
                }
            }
        }

        public bool Channels5_1Biamp
        {
            get { return _channelConfig == ChannelConfiguration.ChConfig5_1Biamp; }
            set
            {
                if (value)
                {
                    _channelConfig = ChannelConfiguration.ChConfig5_1Biamp;
                    UpdateMenuSelection();
                }
            }
        }

        public bool Channels7_1SDDS
        {
            get { return _channelConfig == ChannelConfiguration.ChConfig7_1SDDS; }
            set
            {
                if (value)
                {
                    _channelConfig = ChannelConfiguration.ChConfig7_1SDDS;
                    UpdateMenuSelection();
                }
            }
        }

        public bool Channels7_1DS
        {
            get { return _channelConfig == ChannelConfiguration.ChConfig7_1DS; }
            set
            {
                if (value)
                {
                    _channelConfig = ChannelConfiguration.ChConfig7_1DS;
                    UpdateMenuSelection();
                }
            }
        }
        public bool Channels7_1DSBiamp
        {
            get { return _channelConfig == ChannelConfiguration.chConfig7_1DSBiamp; }
            set
            {
                if (value)
                {
                    _channelConfig = ChannelConfiguration.chConfig7_1DSBiamp;
                    UpdateMenuSelection();
                }
            }
        }

        /// <summary>
        /// Raises all six names because turning one choice on turns the previous one off: after
        /// Channels5_1 is set true, Channels5_1 reads true and the other five read false.
        /// </summary>
        private void UpdateMenuSelection()
        {
            RaisePropertyChanged("ChannelsDiveIn");
            RaisePropertyChanged("Channels5_1");
            RaisePropertyChanged("Channels5_1Biamp");
            RaisePropertyChanged("Channels7_1SDDS");
            RaisePropertyChanged("Channels7_1DS");
            RaisePropertyChanged("Channels7_1DSBiamp");
        }
        #endregion
        /// <summary>
        /// Shown for either Analog8 board, plain or with crossover (BiAmp).
        /// </summary>
        public Visibility Analog8_Present
        {
            get
            {
                // Read from the unit's current output board on each get; no PropertyChanged is
                // raised for this property or for Xcrossover_Present, so the view takes the value
                // when the binding reads it.
                if (_auditorium.UnitControl.OutputBoard == UnitControl.OutputBoards.Analog8 ||
                    _auditorium.UnitControl.OutputBoard == UnitControl.OutputBoards.BiAmp)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Same as Analog8_Present except that the plain Analog8 board is left out, leaving BiAmp.
        /// </summary>
        public Visibility Xcrossover_Present
        {
            get
            {
                if (_auditorium.UnitControl.OutputBoard == UnitControl.OutputBoards.BiAmp)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Only "True" or "False" text parses; the chosen configuration is saved only for true,
            // and the window closes either way.
            if (bool.Parse((string)e.Parameter))
            {
                // Assigns the whole configuration at once, so selecting a choice and then
                // cancelling leaves Config.ChannelConfig as it was.
                _auditorium.Config.ChannelConfig = _channelConfig;
            }
            Close();
        }

    }
}
