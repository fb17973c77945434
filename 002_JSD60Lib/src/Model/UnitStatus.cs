/*
 * Polls a unit for temperature, received AES sample rate, digital input board status and per-pair
 * AES error flags, and exposes the answers as bindable properties and observable status lists.
 * Each query builds a JSDCommand on the auditorium's connection, dispatches it, waits for the
 * reply and parses the result strings. UpdateUnitStatus runs the queries in a fixed order so that
 * the decode text can use the sample rate it has just fetched. AES error words are decoded into
 * five status items per pair, held in four collections that a shared list indexes by pair number.
 * The file also holds AesStatus, a single notifying status item, and PEQCollection, which hands
 * equalizer operations to each channel's PEQ.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Timers;


namespace JSD60Lib.Model
{
    /// <summary>
    /// Caches the last answers from the unit; the getters return cached values and only the Get and
    /// Update methods refresh them from the device.
    /// </summary>
    public class UnitStatus : BindableObject
    {
        /// <summary>
        /// Supplies the Connection that every command is built on; a null auditorium makes each
        /// query throw inside its own try, so its catch path runs.
        /// </summary>
        private Auditorium _auditorium;
        private string _temperature;
        private bool _di80Installed;
        private string _di84Status;
        private string _di84Decode;
        /// <summary>
        /// Last rate read by GetAesEncodeFreq; zero means no rate is known, and it makes the DI84
        /// decode text fall back to waiting-for-data.
        /// </summary>
        private int _aesSampleRate;
       
        private bool _di84Installed;
        private int _aesStatus;		


		public ObservableCollection<AesStatus> _aes1StatusCol;
        public ObservableCollection<AesStatus> _aes2StatusCol;
        public ObservableCollection<AesStatus> _aes3StatusCol;
        public ObservableCollection<AesStatus> _aes4StatusCol;
        public ObservableCollection<AesStatus> _aes5StatusCol;
        public ObservableCollection<AesStatus> _aes6StatusCol;
        public ObservableCollection<AesStatus> _aes7StatusCol;
        public ObservableCollection<AesStatus> _aes8StatusCol;
        /// <summary>
        /// Indexes the four created pair lists by zero-based pair number so that
        /// UpdateAESErrorStatus can choose a list from its channel argument.
        /// </summary>
        public List<ObservableCollection<AesStatus>> _aesStatusColList;

        #region Helper Enums

        /// <summary>
        /// Positions of the five items in each pair list; the constructor adds exactly five entries
        /// per list, so each value is a valid index.
        /// </summary>
        public enum AesStatusItems
        {
            DATA = 0,
            VAILID = 1,
            PCM = 2,
            PARITY_BIPHASE = 3,
            PLL = 4
        }  


        public enum AesChnlPairs
        {
            AES_CH_PAIR1 = 0,
            AES_CH_PAIR2 = 1,
            AES_CH_PAIR3 = 2,
            AES_CH_PAIR4 = 3,
            AES_CH_PAIR5 = 4,
            AES_CH_PAIR6 = 5,
            AES_CH_PAIR7 = 6,
            AES_CH_PAIR8 = 7
        }

        /// <summary>
        /// Masks tested against a pair's error word: a set bit marks the matching item BAD and a
        /// clear bit marks it GOOD. The low three bits are never read, so 0x07 alone leaves every
        /// item GOOD.
        /// </summary>
        public enum AesErrorBits
        {
            DATA_STATUS_BIT = 0x08,
            VALID_STATUS_BIT = 0x10,
            PCM_STATUS_BIT = 0x20,
            PARITY_BIPHASE_STATUS_BIT = 0x40,
            PLL_STATUS_BIT = 0x80
        }

        /// <summary>
        /// Fields are written directly, so no change events fire during construction.
        /// </summary>
        public UnitStatus(Auditorium auditorium)
        {
            _auditorium = auditorium;
            // The text fields start as the localized Unknown string until the first poll replaces
            // them.
            _temperature = JSDDataSource.Instance.resourceManager.GetString("Unknown");
            _di84Status = JSDDataSource.Instance.resourceManager.GetString("Unknown");
            _di84Decode = JSDDataSource.Instance.resourceManager.GetString("Unknown");
            _aesSampleRate = 0;
            _di84Installed = false;

            _aes1StatusCol = new ObservableCollection<AesStatus>();
            _aes2StatusCol = new ObservableCollection<AesStatus>();
            _aes3StatusCol = new ObservableCollection<AesStatus>();
            _aes4StatusCol = new ObservableCollection<AesStatus>();
            // Five entries per list, one for each AesStatusItems value, each starting as UNKNOWN.
            for (int x = 0; x < 5; x++ )
            {
                _aes1StatusCol.Add(new AesStatus());
                _aes2StatusCol.Add(new AesStatus());
                _aes3StatusCol.Add(new AesStatus());
                _aes4StatusCol.Add(new AesStatus());
            }

            // List order fixes pair numbering: index 0 is _aes1StatusCol and index 3 is
            // _aes4StatusCol.
            _aesStatusColList = new List<ObservableCollection<AesStatus>>();
            _aesStatusColList.Add(_aes1StatusCol);
            _aesStatusColList.Add(_aes2StatusCol);
            _aesStatusColList.Add(_aes3StatusCol);
            _aesStatusColList.Add(_aes4StatusCol);
        }
        #endregion

        /// <summary>
        /// Order matters: GetAesEncodeFreq runs before GetUnitDIstatus because the decode text for
        /// reply code 0, and for unrecognized codes, depends on _aesSampleRate being above zero.
        /// </summary>
        public void UpdateUnitStatus()
        {
            GetUnitTemperature();
            GetAesEncodeFreq();
            GetUnitDIstatus();
            GetAesStatus();
        }

        private void GetUnitTemperature()
        {
            string command = "jsd60.sys.temperature";
            try
            {
                // Every query follows this pattern: build the command on the auditorium
                // connection, dispatch it through JSDDataSource's IOCP, then wait; a false wait
                // means there is no usable reply.
                JSDCommand jsdCommand = new JSDCommand(_auditorium.Connection, command);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(jsdCommand);
                // With no reply the previous temperature text is kept rather than reset.
                if (!jsdCommand.WaitForResponse())
                    return;

                // The text is built from the first two values, so replies "21" and "70" give "21°C
                // / 70°F".
                if (jsdCommand.Result.Count > 0)
                {
                    this.UnitTemperature = jsdCommand.Result[0] + "°C / " + jsdCommand.Result[1] + "°F";
                }
            }
            catch 
            {
                // Any exception thrown while dispatching or reading the reply puts the text back
                // to Unknown.
                this.UnitTemperature = JSDDataSource.Instance.resourceManager.GetString("Unknown");
            }
        }

        private void GetUnitDIstatus()
        {
            string command = "jsd60.sys.di84";

            try
            {
                JSDCommand jsdCommand = new JSDCommand(_auditorium.Connection, command);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(jsdCommand);
                if (!jsdCommand.WaitForResponse())
                    return;

                if (jsdCommand.Result.Count > 0)
                {
                    // Codes 0, 2, 3, 4 and 8 mark the board present. Code 0 shows AES or
                    // waiting-for-data depending on the last sample rate, and the other four fix
                    // the format text. Any other code marks the board not present and uses the
                    // same AES fallback as code 0.
                    switch (jsdCommand.Result[0])
                    {
                        case "0":
                            this.DI84Status = Properties.Resources.Present;
                            if (_aesSampleRate > 0)
                                this.DI84Decode = "AES";
                            else
                                this.DI84Decode = Properties.Resources.AESwaitingForData;
                            this.DI84Installed = true;
                            break;
                        case "2":
                            this.DI84Status = Properties.Resources.Present;
                            this.DI84Decode = "PCM";
                            this.DI84Installed = true;
                            break;
                        case "3":
                            this.DI84Status = Properties.Resources.Present;
                            this.DI84Decode = "AC3";
                            this.DI84Installed = true;
                            break;
                        case "4":
                            this.DI84Status = Properties.Resources.Present;
                            this.DI84Decode = "DTS";
                            this.DI84Installed = true;
                            break;
                        case "8":
                            this.DI84Status = Properties.Resources.Present;
                            this.DI84Decode = "AAC";
                            this.DI84Installed = true;
                            break;
                        default:
                            this.DI84Status = Properties.Resources.NotPresent;
                            if (_aesSampleRate > 0)
                                this.DI84Decode = "AES";
                            else
                                this.DI84Decode = Properties.Resources.AESwaitingForData;
                            this.DI84Installed = false;
                            break;
                    }
                }
                else
                {
                    // An empty result sets both texts to Unknown and logs the count together with
                    // the command text stripped of its trailing carriage return; DI84Installed
                    // keeps its earlier value.
                    this.DI84Status = Properties.Resources.Unknown;
                    this.DI84Decode = Properties.Resources.Unknown;
                    JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.ParseResultFailed,
                            jsdCommand.Result.Count, jsdCommand.ToCommandString().TrimEnd('\r')));
                }
            }
            catch 
            {
                // On an exception only the status text is reset; DI84Decode and DI84Installed keep
                // their earlier values.
                this.DI84Status = Properties.Resources.Unknown;
                JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.CommandNotRecognized, "jsd60.sys.di84"));
            }
        }

        public void GetAesStatus()
        {
            string command = "jsd60.sys.aes_error";
            try
            {
                JSDCommand jsdCommand = new JSDCommand(_auditorium.Connection, command);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(jsdCommand);
                // Unlike the other queries, a missing reply clears every AES item to UNKNOWN
                // instead of leaving stale results on screen.
                if (!jsdCommand.WaitForResponse())
                {
                    ClearAesStatus();
                    return;
                }
                // Expects one error word per pair for the four pairs held, and any extra values
                // are ignored. Convert.ToInt32 throws on non-numeric text, and the catch then
                // clears the items and logs.
                if (jsdCommand.Result.Count >= 4)
                {
                    UpdateAESErrorStatus(0, Convert.ToInt32(jsdCommand.Result[0]));
                    UpdateAESErrorStatus(1, Convert.ToInt32(jsdCommand.Result[1]));
                    UpdateAESErrorStatus(2, Convert.ToInt32(jsdCommand.Result[2]));
                    UpdateAESErrorStatus(3, Convert.ToInt32(jsdCommand.Result[3]));
                }
                else
                {
                    ClearAesStatus();
                    JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.ParseResultFailed,
                            jsdCommand.Result.Count, jsdCommand.ToCommandString().TrimEnd('\r')));
                }
            }
            catch 
            {
                ClearAesStatus();
                JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.CommandNotRecognized, "jsd60.sys.aes_error"));
            }
        }

        /// <summary>
        /// Chnl is a zero-based pair index from 0 to 3 into _aesStatusColList, and each of the five
        /// items is set on its own from its mask. For example, errorBits 0x48 sets DATA and
        /// PARITY_BIPHASE to BAD, and VAILID, PCM and PLL to GOOD.
        /// </summary>
        public void UpdateAESErrorStatus(int Chnl, int errorBits)
        {

            if ((errorBits & (int)AesErrorBits.DATA_STATUS_BIT) == 0)
            { _aesStatusColList[Chnl][(int)AesStatusItems.DATA].StatusType = AesStatus.AesStatusTypes.GOOD;  }
            else {_aesStatusColList[Chnl][(int)AesStatusItems.DATA].StatusType =  AesStatus.AesStatusTypes.BAD;}

            if ((errorBits & (int)AesErrorBits.VALID_STATUS_BIT) == 0)
            { _aesStatusColList[Chnl][(int)AesStatusItems.VAILID].StatusType = AesStatus.AesStatusTypes.GOOD; }
            else { _aesStatusColList[Chnl][(int)AesStatusItems.VAILID].StatusType = AesStatus.AesStatusTypes.BAD; }

            if ((errorBits & (int)AesErrorBits.PCM_STATUS_BIT) == 0)
            { _aesStatusColList[Chnl][(int)AesStatusItems.PCM].StatusType = AesStatus.AesStatusTypes.GOOD; }
            else { _aesStatusColList[Chnl][(int)AesStatusItems.PCM].StatusType = AesStatus.AesStatusTypes.BAD; }

            if ((errorBits & (int)AesErrorBits.PARITY_BIPHASE_STATUS_BIT) == 0)
            { _aesStatusColList[Chnl][(int)AesStatusItems.PARITY_BIPHASE].StatusType = AesStatus.AesStatusTypes.GOOD; }
            else { _aesStatusColList[Chnl][(int)AesStatusItems.PARITY_BIPHASE].StatusType = AesStatus.AesStatusTypes.BAD; }

            if ((errorBits & (int)AesErrorBits.PLL_STATUS_BIT) == 0)
            { _aesStatusColList[Chnl][(int)AesStatusItems.PLL].StatusType = AesStatus.AesStatusTypes.GOOD; }
            else { _aesStatusColList[Chnl][(int)AesStatusItems.PLL].StatusType = AesStatus.AesStatusTypes.BAD; }


        }

        /// <summary>
        /// Sets every item in the four pair lists to UNKNOWN; each assignment raises a StatusType
        /// change even when the item was already UNKNOWN.
        /// </summary>
        public void ClearAesStatus()
        {
            foreach (AesStatus status in _aes1StatusCol)
            {
                status.StatusType = AesStatus.AesStatusTypes.UNKNOWN;
            }
            foreach (AesStatus status in _aes2StatusCol)
            {
                status.StatusType = AesStatus.AesStatusTypes.UNKNOWN;
            }
            foreach (AesStatus status in _aes3StatusCol)
            {
                status.StatusType = AesStatus.AesStatusTypes.UNKNOWN;
            }
            foreach (AesStatus status in _aes4StatusCol)
            {
                status.StatusType = AesStatus.AesStatusTypes.UNKNOWN;
            }

          
        }

       
        private void GetAesEncodeFreq()
        {
            string command = "jsd60.sys.rxrate";
            try
            {
                JSDCommand jsdCommand = new JSDCommand(_auditorium.Connection, command);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(jsdCommand);
                if (!jsdCommand.WaitForResponse())
                    return;

                if (jsdCommand.Result.Count > 0)
                {
                    long value;
                    // A non-numeric reply is logged with its raw text and leaves AESSampleRate
                    // unchanged.
                    if (!long.TryParse(jsdCommand.Result[0].Trim(), out value))
                    {
                        JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.ParseResultFailed,
                                jsdCommand.Result[0], jsdCommand.ToCommandString().TrimEnd('\r')));
                        return;
                    }
                    
                    // The parsed long goes through FromUnitLong before being narrowed to int for
                    // the property.
                    this.AESSampleRate = (int)value.FromUnitLong();
                }
            }
            catch
            {
                // Any exception sets the rate to zero, which makes the later DI84 decode text show
                // waiting-for-data for code 0 and for unrecognized codes.
                this.AESSampleRate = 0;
            }
        }
        #region Public Properties

        /// <summary>
        /// This setter and most of the others raise PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public string UnitTemperature
        {
            get { return _temperature; }
            set
            {
                if (value != _temperature)
                {
                    _temperature = value;
                    RaisePropertyChanged("UnitTemperature");
                }
            }
        }

        /// <summary>
        /// DI80Installed and DI84Installed store changes without raising PropertyChanged, so
        /// bindings to them are not refreshed by their setters.
        /// </summary>
        public bool DI80Installed
        {
            get { return _di80Installed; }
            set
            {
                if (value != _di80Installed)
                {
                    _di80Installed = value;
                }
            }
        }
        public bool DI84Installed
        {
            get { return _di84Installed; }
            set
            {
                if (value != _di84Installed)
                {
                    _di84Installed = value;
                }
            }
        }

        public int AESStatus
        {
            get { return _aesStatus; }
            set
            {
                if (value != _aesStatus)
                {
                    _aesStatus = value;
                    RaisePropertyChanged("AESStatus");
                }
            }
        }
        public string DI84Status
        {
            get { return _di84Status; }
            set
            {
                if (value != _di84Status)
                {
                    _di84Status = value;
                    RaisePropertyChanged("DI84Status");
                }
            }
        }
   
        public string DI84Decode
        {
            get { return _di84Decode; }
            set
            {
                if (value != _di84Decode)
                {
                    _di84Decode = value;
                    RaisePropertyChanged("DI84Decode");
                }
            }
        }

        /// <summary>
        /// Holds the converted rate from jsd60.sys.rxrate; zero stands for no rate known.
        /// </summary>
        public int AESSampleRate
        {
            get { return _aesSampleRate; }
            set
            {
                if (value != _aesSampleRate)
                {
                    _aesSampleRate = value;
                    RaisePropertyChanged("AESSampleRate");
                }
            }
        }

  

        /// <summary>
        /// The pair lists are exposed read-only and updated in place, so bindings see item changes
        /// through each AesStatus's own notifications.
        /// </summary>
        public ObservableCollection<AesStatus> AES1StatusCol
        {
            get { return _aes1StatusCol; }
        }

        public ObservableCollection<AesStatus> AES2StatusCol
        {
            get { return _aes2StatusCol; }
        }

        public ObservableCollection<AesStatus> AES3StatusCol
        {
            get { return _aes3StatusCol; }
        }

        public ObservableCollection<AesStatus> AES4StatusCol
        {
            get { return _aes4StatusCol; }
        }
        #endregion
    
    }


    /// <summary>
    /// One AES status item whose StatusType is the value reported to listeners; it starts as
    /// UNKNOWN.
    /// </summary>
    public class AesStatus : INotifyPropertyChanged
    {
        public enum AesStatusTypes
        {
            GOOD = 0,
            BAD = 1,
            UNKNOWN = 2
        }

        private AesStatusTypes _statusType;
        private SolidColorBrush _statusColor;
    

        public AesStatus()
        {
            _statusType = AesStatusTypes.UNKNOWN;
            _statusColor = new SolidColorBrush(Colors.Yellow);
       
        }

        public AesStatusTypes StatusType
        {
            get { return _statusType; }
            set 
            { 
                // Raises PropertyChanged on every assignment, even when the value is unchanged.
                _statusType = value;
                OnPropertyChanged(new PropertyChangedEventArgs("StatusType"));
            }
            }

      

        #region IPropertyNotify

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when at least one handler is attached.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        { 
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds one PEQ per channel and hands each operation to every PEQ in collection order.
    /// </summary>
    [Serializable]
    public class PEQCollection : ObservableCollection<PEQ>
    {
        private Auditorium _auditorium;
        public PEQCollection()
        {
        }

        /// <summary>
        /// Stores the auditorium and passes it down to each PEQ, which passes it on to each band; a
        /// PEQ added after this call does not receive it.
        /// </summary>
        internal void AssignAuditorium(Auditorium auditorium)
        {
            _auditorium = auditorium;
            foreach (PEQ peq in this)
            {
                peq.AssignAuditorium(_auditorium);
            }
        }

        public string ReportPEQConfiguration()
        {
            // The report is a fixed header followed by each channel's section, in collection
            // order.
            string report = "# PEQ Band Configurations.\r\n";
            foreach (PEQ peq in this)                
            {
                report += peq.ReportPEQChannelConfiguration();
            }

            return report;
        }
        
        public void ExchangeDeviceParams(bool send)
        {
            foreach (PEQ peq in this)
            {
                peq.ExchangeDeviceParams(send);
            }
        }

        internal void UpdateDelta(long delta)
        {
            // The Equalization bit is tested here and again inside each PEQ.UpdateDelta; other
            // delta bits have no effect.
            if ((delta & (long)Connection.DeltaFlags.Equalization) != 0)
            {
                foreach (PEQ peq in this)
                {
                    peq.UpdateDelta(delta);
                }
            }

        }

        public void SetGraphicBandSettings()
        {
            foreach (PEQ peq in this)
            {
                peq.SetGraphicBandSettings();
            }

        }
        public void FlattenBandSettings()
        {
            foreach (PEQ peq in this)
            {
                peq.FlattenBandSettings();
            }
        }

        public void RestoreBandSettings()
        {
            foreach (PEQ peq in this)
            {
                peq.RestoreBandSettings();
            }
        }

    }

}
