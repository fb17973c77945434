/*
 * Model objects for a unit's audio configuration. BLUlinkSourceChannel holds one output channel's
 * BLUlink mapping and validates it for WPF binding. PEQBand holds one filter band of a channel and
 * builds tab-separated "jsd60.sys.geq_filter" command strings, which it dispatches through the
 * auditorium's connection or reads back and range-checks. Each of these two classes needs
 * AssignAuditorium before the members that talk to the unit or check channel use will work. Group
 * is a named, expandable grouping with an identifier, edit snapshots and change flags, plus a
 * fixed-id overview group. JSDIOException is the library's I/O exception type.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using System.Text;
using Microsoft.Win32;
using System.ComponentModel;
using JSD60Lib.Properties;
using System.Resources;

namespace JSD60Lib.Model
{
    #region BLulink Source Channel

    /// <summary>
    /// One output channel, identified by number and name, and the BLUlink channel it takes its
    /// signal from, held as text so that bad input can be bound and reported.
    /// </summary>
    [Serializable]
    public class BLUlinkSourceChannel : BindableObject, IDataErrorInfo
    {
        #region Public Methods

        public BLUlinkSourceChannel(int chnlNum, string chnlName, string blulinkChnl)
        {
            this._outputChannel = chnlNum;
            this._outputName = chnlName;
            this._blulinkChannel = blulinkChnl;
        }

        /// <summary>
        /// Gives the channel the objects it checks against; until this runs, _blulink stays null
        /// and the indexer checks only the 1 to 128 range, not whether the channel is already in
        /// use.
        /// </summary>
        public void AssignAuditorium(Auditorium auditorium, BLUlink blulink)
        {
            this._auditorium = auditorium;
            this._blulink = blulink;
        }

        #endregion

         #region Properties

        private int _outputChannel;
        public int OutputChannel 
        {
            get { return this._outputChannel; }

            set
            {
                if (this._outputChannel != value)
                {
                    this._outputChannel = value;
                    RaisePropertyChanged("OutputChannel");
                }
            }
        }
        
        private string _outputName;
        public string OutputName
        {
            get { return this._outputName; }

            set
            {
                if (this._outputName != value)
                {
                    this._outputName = value;
                    RaisePropertyChanged("OutputName");
                }
            }
        }

        private string _blulinkChannel;
        public string BlulinkChannel
        {
            get { return this._blulinkChannel; }

            set
            {
                if (this._blulinkChannel != value)
                {
                    this._blulinkChannel = value;
                    RaisePropertyChanged("BlulinkChannel");
                    // The indexer validates only this property, so Error is raised too, letting
                    // bindings on the combined message re-read it.
                    RaisePropertyChanged("Error");
                }
            }
        }
        
        #endregion
        #region error checking

        /// <summary>
        /// Builds the combined message by calling the indexer for every property TypeDescriptor
        /// reports. Properties with no rule give an empty string and are skipped, and the non-empty
        /// results are joined with ", ". Returns null rather than an empty string when nothing
        /// failed.
        /// </summary>
        public string Error
        {
            get
            {
                StringBuilder error = new StringBuilder();

                // iterate over all of the properties
                // of this object - invoking this[propName]
                // which then validates the property in question
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this);
                foreach (PropertyDescriptor prop in props)
                {
                    string propertyError = this[prop.Name];
                    if (propertyError != string.Empty)
                    {
                        error.Append((error.Length != 0 ? ", " : "") + propertyError);
                    }
                }

                if (error.Length != 0) 
                {
                    return error.ToString();
                }
                return null;
            }
        }

        private Auditorium _auditorium = null;
        private BLUlink _blulink = null;

        /// <summary>
        /// Validation for a single property, used by IDataErrorInfo. Only "BlulinkChannel" has
        /// rules; every other name gives "". A null or empty channel is accepted. For example, "0",
        /// "129" and "abc" all give the range message, while "12" gives the in-use message only if
        /// _blulink reports channel "12" as taken.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = "";
                if (columnName == "BlulinkChannel")
                {
                    if (this.BlulinkChannel != null && this.BlulinkChannel.Length > 0)
                    {
                        int val;
                        if (Int32.TryParse(this.BlulinkChannel, out val))
                        {
                            if (val < 1 || val > 128)
                                result = JSDDataSource.Instance.resourceManager.GetString("BLUlinkChannelRange");
                            else if (this._blulink != null && this._blulink.ChannelInUse(this.BlulinkChannel))
                                result = JSDDataSource.Instance.resourceManager.GetString("BLUlinkChannelInUse");
                        }
                        else
                            result = JSDDataSource.Instance.resourceManager.GetString("BLUlinkChannelRange");                        
                    }
                }
                return result;
            }
        }
        #endregion
    }
    #endregion
    #region PEQBand class

    /// <summary>
    /// One filter band of a channel: bass, treble or one of eight parametric bands. Gain, Q and
    /// frequency are mirrored to the unit as they change.
    /// </summary>
    [Serializable]
    public class PEQBand  : BindableObject
    {
        [NonSerialized()]
        private int[] DefaultBandFreq = new int[] { 63, 125, 250, 500, 1000, 2000, 4000, 8000 };
        [NonSerialized()]
        private int[] DefaultGraphicBandFreq = new int[] 
                                { 
                                    300, 40, 
                                    50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 
                                    1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500, 16000,
                                    3000
                                };

        /// <summary>
        /// Single-letter parameter codes placed in the fourth field of each geq_filter command.
        /// </summary>
        public static class paramTypes
        {
            public const string paramGain = "a";
            public const string paramFreq = "f";
            public const string paramQ = "q";

        }
        #region Public Methods

        /// <summary>
        /// The enum order matters: the constructor turns band0..band7 (values 1 to 8) into command
        /// indexes 0 to 7, and SetGraphicBandSettings uses the enum value as an array index.
        /// </summary>
        public enum peqbands
        {
            bass,
            band0,
            band1,
            band2,
            band3,
            band4,
            band5,
            band6,
            band7,
            treble,
            numBands
        }

        /// <summary>
        /// Picks the name and unit command index from the band. Bass uses index 27 and treble 28. A
        /// parametric band uses its enum value minus one, so band3 (value 4) gets the name "PEQ 4"
        /// and command index 3.
        /// </summary>
        public PEQBand(Channel.Channels channel, peqbands band)
        {
            this._channel = channel;
            _channelIdCode = this._channel.ToUnitChannelId();
            this._band = band;

            if (band == peqbands.bass)
            {
                this._name = "Bass";
                this._bandCmdIndex = 27;  //index for bass band
            }
            else if (band == peqbands.treble)
            {
                this._name = "Treble";
                this._bandCmdIndex = 28;
            }
            else
            {
                this._name = "PEQ " + ((int)this._band).ToString();  //default name, can be changed
                this._bandCmdIndex = ((int)this._band) - 1;
            }
        }

        internal void AssignAuditorium(Auditorium auditorium)
        {
            _auditorium = auditorium;
        }

        /// <summary>
        /// Returns three CRLF-terminated lines for gain, Q and frequency, in that order, each in
        /// the same tab-separated form that SendBandValue dispatches. Nothing is sent to the unit.
        /// </summary>
        public string ReportPeqBandConfiguration()
        {
            string configString = "";

            // Freq is an int, so it is widened to double to be converted the same way as Gain and
            // Q.
            double tempFreq = (double)Freq;
            configString += string.Format("{0}\t{1}\t{2}\t{3}\t{4}\r\n", "jsd60.sys.geq_filter", this._channelIdCode, this._bandCmdIndex, paramTypes.paramGain, Gain.ToUnitLong(2));
            configString += string.Format("{0}\t{1}\t{2}\t{3}\t{4}\r\n", "jsd60.sys.geq_filter", this._channelIdCode, this._bandCmdIndex, paramTypes.paramQ, Q.ToUnitLong(2));
            configString += string.Format("{0}\t{1}\t{2}\t{3}\t{4}\r\n", "jsd60.sys.geq_filter", this._channelIdCode, this._bandCmdIndex, paramTypes.paramFreq, tempFreq.ToUnitLong(2));
            
            return configString;
        }

        /// <summary>
        /// Pushes the three values to the unit when send is true, otherwise reads them back.
        /// Reading writes the fields directly so the setters do not send the values straight back,
        /// then raises the change notifications by hand. A failed or disconnected read sets the
        /// value to 0, and the frequency is truncated to int.
        /// </summary>
        public void ExchangeDeviceParams(bool send)
        {
            if (send)
            {
                SendBandValue(paramTypes.paramGain, this._gain);
                SendBandValue(paramTypes.paramQ, this._q);
                SendBandValue(paramTypes.paramFreq, this._freq);
            }
            else
            {
                this._gain = GetBandValue(paramTypes.paramGain);
                this._q = GetBandValue(paramTypes.paramQ);
                this._freq = (int)GetBandValue(paramTypes.paramFreq);

                RaisePropertyChanged("Gain");
                RaisePropertyChanged("Q");
                RaisePropertyChanged("Freq");
            }
        }

        /// <summary>
        /// Goes through the property setters, so a value is sent only if it actually changes and
        /// only while the unit is connected and updates are not deferred. Bass gets Q 0.5 and every
        /// other band gets 4.31.
        /// </summary>
        public void SetGraphicBandSettings()
        {
            this.Gain = 0.0f;
            // This array is indexed by the enum value, not by _bandCmdIndex. Bass (0) takes the
            // first entry, 300, and band0 (1) takes 40; treble takes the final entry, 3000.
            this.Freq = DefaultGraphicBandFreq[_band == peqbands.treble ? DefaultGraphicBandFreq.Length - 1 : (int)_band];
            if (_band == peqbands.bass)
                this.Q = 0.5;
            else
                this.Q = 4.31;
        }

        /// <summary>
        /// Changes only the gain, leaving Q and frequency as they are.
        /// </summary>
        public void FlattenBandSettings()
        {
            this.Gain = 0.0f;
        }

        /// <summary>
        /// Resets the fields directly and then sends all three values explicitly. This sends them
        /// even when they already held these values, which the setters' equality guard would
        /// otherwise skip. _auditorium must be assigned first.
        /// </summary>
        public void RestoreBandSettings()
        {
            this._gain = 0.0f;
            this._q = 4.31;
            // This indexes by command index, so _bandCmdIndex 0 gives 63 and 7 gives 8000. Bass
            // and treble have no entry; as fixed shape filters they keep their frequency.
            this._freq = HasQF ? DefaultBandFreq[_bandCmdIndex] : this._freq;

            RaisePropertyChanged("Gain");
            RaisePropertyChanged("Q");
            RaisePropertyChanged("Freq");

            if (!this._auditorium.Config.DeferUnitUpdate && this._auditorium.Connection.Connected)
            {
                //gain
                string cmdString = string.Format("{0}\t{1}\t{2}\t{3}\t{4}",
                    "jsd60.sys.geq_filter", this._channelIdCode, this._bandCmdIndex, paramTypes.paramGain, 0);
                JSDCommand cmd = new JSDCommand(this._auditorium.Connection, cmdString);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                //Freq
                cmdString = string.Format("{0}\t{1}\t{2}\t{3}\t{4}",
                    "jsd60.sys.geq_filter", this._channelIdCode, this._bandCmdIndex, paramTypes.paramFreq, this._freq.ToUnitLong(2));
                cmd = new JSDCommand(this._auditorium.Connection, cmdString);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                //Q
                cmdString = string.Format("{0}\t{1}\t{2}\t{3}\t{4}",
                    "jsd60.sys.geq_filter", this._channelIdCode, this._bandCmdIndex, paramTypes.paramQ, 431);
                cmd = new JSDCommand(this._auditorium.Connection, cmdString);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Sends one parameter as a five-field command: the command name, channel code, band index,
        /// parameter letter and converted value. It does nothing when updates are deferred or the
        /// connection is down, so the local value and the unit can differ until the next send.
        /// </summary>
        private void SendBandValue(string param, double value)
        {
            if (!this._auditorium.Config.DeferUnitUpdate && this._auditorium.Connection.Connected)
            {
                string cmdString = string.Format("{0}\t{1}\t{2}\t{3}\t{4}",
                    "jsd60.sys.geq_filter", this._channelIdCode, this._bandCmdIndex, param, value.ToUnitLong(2));

                JSDCommand cmd = new JSDCommand(this._auditorium.Connection, cmdString);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            }
        }

        /// <summary>
        /// Sends a four-field query with no value, waits for the reply and parses its first result
        /// line as a long. The result stays 0 if there is no connection, no response, an unparsable
        /// reply or an out-of-range value; only the out-of-range case is logged.
        /// </summary>
        private double GetBandValue(string param)
        {
            double response = 0;
            long longValue;
            if (this._auditorium.Connection.Connected)
            {
                string cmdString = string.Format("{0}\t{1}\t{2}\t{3}", "jsd60.sys.geq_filter", this._channelIdCode, this._bandCmdIndex, param);
                JSDCommand cmd = new JSDCommand(this._auditorium.Connection, cmdString);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);

                if (cmd.WaitForResponse())
                {
                    if (long.TryParse(cmd.Result[0].Trim(), out longValue) )
                    {
                        long high, low;
                        
                        // Accepted raw ranges: gain -600 to 600, frequency 0 to 1,600,000, and
                        // anything else (Q) -600 to 600. For example, a gain reply of 700 is
                        // logged and gives 0.
                        if (param == paramTypes.paramGain)
                        {
                            high = 600;
                            low = -600;
                        }
                        else if (param == paramTypes.paramFreq)
                        {
                            high = 1600 * 1000;
                            low = 0;
                        }
                        else
                        {
                            high = 600;
                            low = -600;
                        }

                        if (longValue <= high && longValue >= low)
                        {
                            response = longValue.FromUnitLong();
                        }
                        else
                        {
                            JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.ParseResultFailed, cmd.Result[0], cmd.ToCommandString().TrimEnd('\r')));
                        }
                    }
                }

            }
            return response;
        }
        #endregion
        

        #region Properties

        private Auditorium _auditorium = null;

        public PEQBand.peqbands Band
        {
            get { return this._band; }
        }

        private Channel.Channels _channel;
        private string _name;
        public string Name
        {
            get { return this._name; }

            set
            {
                if (value != this._name)
                {
                    this._name = value;
                }
            }
        }

        private string _channelIdCode = "0";

        /// <summary>
        /// The setters below compare before assigning, so setting an unchanged value neither
        /// notifies nor sends a command.
        /// </summary>
        private double _gain = 0.0f;
        public double Gain
        {
            get { return this._gain; }

            set
            {
                if (value != this._gain)
                {
                    this._gain = value;
                    RaisePropertyChanged("Gain");

                    SendBandValue(paramTypes.paramGain, this._gain);
                }
            }
        }

        /// <summary>
        /// Starting Q before any restore, graphic-settings call or device read replaces it.
        /// </summary>
        private double _q = 0.3;
        public double Q
        {
            get { return this._q; }

            set
            {
                if (value != this._q)
                {
                    this._q = value;
                    RaisePropertyChanged("Q");

                    SendBandValue(paramTypes.paramQ, this._q);
                }
            }
        }

        private int _freq;
        public int Freq
        {
            get { return this._freq; }

            set
            {
                if (value != this._freq)
                {
                    this._freq = value;
                    RaisePropertyChanged("Freq");

                    SendBandValue(paramTypes.paramFreq, this._freq);
                }
            }
        }

        private peqbands _band;
        /// <summary>
        /// Also guards RestoreBandSettings, which has default frequencies only for command indexes
        /// 0 to 7.
        /// </summary>
        public bool HasQF  //bass and treble do not have Q and Freq controls since they're always fixed shape filters
        {
            get
            {
                if (this._band == peqbands.bass || this._band == peqbands.treble)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// 0 to 7 for parametric bands, 27 for bass and 28 for treble; set once in the constructor.
        /// </summary>
        private int _bandCmdIndex = 0;


        #endregion
    }
    #endregion

    #region Exceptions
    /// <summary>
    /// Exception type with the three standard constructors, passing message and inner exception to
    /// System.Exception.
    /// </summary>
    public class JSDIOException : System.Exception
    {
        public JSDIOException()
        {
        }

        public JSDIOException(string message)
            : base(message)
        {
        }

        public JSDIOException(string message, Exception innerException)
            : base(message, innerException)
        {
        }


    }
    #endregion

    #region Group Class
    /// <summary>
    /// A named, expandable grouping with a string id, supporting IEditableObject snapshots and
    /// in-memory state flags. The fields marked NonSerialized return to false after
    /// deserialization.
    /// </summary>
    [Serializable]
    public class Group : BindableObject, IEditableObject
    {
        [NonSerialized()]
        public static readonly string OverviewGroupId = "50935d4a-0225-4a2a-8f7f-1552de5ee40d";

        /// <summary>
        /// Leaves id and name null; used for the edit snapshot.
        /// </summary>
        internal Group() { }

        // copy constructor, for creating clone copies for editing
        public Group(Group group)
        {
            // Copies only id, name and expanded state; the edit, new, removed and modified flags
            // start false on the copy.
            this._id = group._id;
            this._name = group._name;
            this._expanded = group._expanded;
        }


        /// <summary>
        /// A new group gets a fresh GUID and starts expanded.
        /// </summary>
        public Group(string name)
        {
            this._id = Guid.NewGuid().ToString();
            this._name = name;
            this._expanded = true;
        }

        /// <summary>
        /// Empty name with the fixed overview id; the object initializer overwrites the GUID set by
        /// the constructor.
        /// </summary>
        internal static Group CreateOverviewGroup()
        {
            return new Group(string.Empty) { _id = OverviewGroupId };
        }

        #region IEditableObject Members
        /// <summary>
        /// Snapshots id, name and expanded state for CancelEdit. Calling it again before ending the
        /// edit replaces the snapshot with the current state.
        /// </summary>
        void IEditableObject.BeginEdit()
        {
            // make a clone of this group, to cache for undo
            this._cachedCopy = new Group();
            this._cachedCopy._id = this.Id;
            this._cachedCopy._name = this.Name;
            this._cachedCopy._expanded = this.Expanded;

            this.IsInEditMode = true;
        }

        /// <summary>
        /// Restores through the setters, so PropertyChanged fires for each value that differs.
        /// Without a prior BeginEdit there is no snapshot, and only edit mode is cleared.
        /// </summary>
        void IEditableObject.CancelEdit()
        {
            // perform undo, by replacing the changed state with the cached (unchanged) state
            if (this._cachedCopy != null)
            {
                this.Id = this._cachedCopy.Id;
                this.Name = this._cachedCopy.Name;
                this.Expanded = this._cachedCopy.Expanded;
            }

            this._cachedCopy = null;

            this.IsInEditMode = false;
        }

        /// <summary>
        /// Discards the snapshot and marks the group modified whether or not anything changed.
        /// </summary>
        void IEditableObject.EndEdit()
        {
            this._cachedCopy = null;
            this.IsInEditMode = false;
            this.IsModified = true;
        }
        #endregion

        #region IsInEditMode Property
        [NonSerialized()]
        private bool _isInEditMode;
        public bool IsInEditMode
        {
            get { return this._isInEditMode; }

            internal set
            {
                if (value != this._isInEditMode)
                {
                    this._isInEditMode = value;
                    RaisePropertyChanged("IsInEditMode");
                }
            }
        }
        #endregion

        #region Id Property
        private string _id;
        public string Id
        {
            get { return this._id; }

            internal set
            {
                if (value != this._id)
                {
                    this._id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }
        #endregion

        #region Name Property
        private string _name;
        public string Name
        {
            get { return this._name; }

            set
            {
                if (value != this._name)
                {
                    this._name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }
        #endregion

        #region Expanded Property
        private bool _expanded;
        public bool Expanded
        {
            get { return this._expanded; }

            set
            {
                if (value != this._expanded)
                {
                    this._expanded = value;
                    RaisePropertyChanged("Expanded");
                }
            }
        }
        #endregion

        #region IsNew Property
        [NonSerialized()]
        private bool _isNew;
        public bool IsNew
        {
            get { return this._isNew; }

            set
            {
                if (value != this._isNew)
                {
                    this._isNew = value;
                    RaisePropertyChanged("IsNew");
                }
            }
        }
        #endregion

        #region IsRemoved Property
        [NonSerialized()]
        private bool _isRemoved;
        public bool IsRemoved
        {
            get { return this._isRemoved; }

            set
            {
                if (value != this._isRemoved)
                {
                    this._isRemoved = value;
                    RaisePropertyChanged("IsRemoved");
                }
            }
        }
        #endregion

        #region IsModified Property
        [NonSerialized()]
        private bool _isModified;
        public bool IsModified
        {
            get { return this._isModified; }

            set
            {
                if (value != this._isModified)
                {
                    this._isModified = value;
                    RaisePropertyChanged("IsModified");
                }
            }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Snapshot held between BeginEdit and EndEdit or CancelEdit; null at all other times.
        /// </summary>
        [NonSerialized()]
        private Group _cachedCopy;

        #endregion
    }
    #endregion
}
