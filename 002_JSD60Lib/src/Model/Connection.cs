/*
 * Wraps the link to one unit over TCP/IP, USB or RS232 and forwards each send, read, connect,
 * disconnect, flush and timeout call to the device object chosen by Type. Setting PollStatus to
 * true starts a low-priority background thread that polls delta flags, output and RTA levels, and
 * unit status and clock. It hands each result to the auditorium's UnitControl, Config and
 * UnitStatus. commfail and watchdog share a failure counter, and the third unreset failure
 * disconnects the unit and raises CommunicationLost. An IEditableObject snapshot lets a settings
 * editor roll back the user-editable connection options.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.ComponentModel;

namespace JSD60Lib.Model
{
    /// <summary>
    /// Serialization stores the auditorium reference, the connection type, the three device objects
    /// and the option fields initialised further down; all runtime polling and edit state is marked
    /// NonSerialized.
    /// </summary>
    [Serializable]
    public class Connection : BindableObject, IEditableObject
    {
        public enum ConnectionType { TcpIP, Usb, RS232 }
        /// <summary>
        /// Each member is a distinct single bit, so values can be OR-ed and tested with a mask; for
        /// example Mute | OutputMute is 512 + 65536 = 66048.
        /// </summary>
        public enum DeltaFlags
        {
            Equalization = 1,
            FaderLevel = 2,
            FaderPreset = 4,
            Generator = 8,
            Headroom = 16,
            InputMode = 32,
            InputModeMix = 64,
            InputModeName = 128,
            InputTrim = 256,
            Mute = 512,
            OutputTrim = 1024,
            SurroundDelay = 2048,
            SyncDelay = 4096,
            XO = 8192,
            AESErr = 16384,
            OutputInvert = 32768,
            OutputMute = 65536,
            OutputName = 131072,
            InputSource = 262144,
            DecodeMode = 524288,
            ChannelFilter = 1048576,
            FadeRate = 2097152,
            BLUlink = 4194304,
        }

        public delegate void CommunicationLostHandler(object sender, EventArgs e);

        [NonSerialized]
        private const long _pollRateUnitStatus = 2000;              // milliseconds
        [NonSerialized]
        private const int _iocpPollingThreshold = 5;                
        
        // serialized state
        Auditorium _auditorium;
        private ConnectionType _connectionType;
        private NetDevice _netDevice;
        private UsbDevice _usbDevice;
        private SerialDevice _serialDevice;
        // dynamic state
        [NonSerialized] private bool _connected;
        [NonSerialized] private bool _pollStatus;
        [NonSerialized] private Thread _statusThread;
        [NonSerialized] private AutoResetEvent _statusThreadTerminate;
        /// <summary>
        /// Consecutive communication failures; commfail increments it and watchdog resets it to
        /// zero.
        /// </summary>
        [NonSerialized] private int _connectionLost = 0;
        [NonSerialized] private bool _isInEditMode;
        /// <summary>
        /// Snapshot taken by BeginEdit; null whenever no edit is in progress.
        /// </summary>
        [NonSerialized] private Connection _cachedCopy = null;
        [NonSerialized]
        public static readonly List<string> COMPorts;

        #region IEditableObject implementation
        void IEditableObject.BeginEdit()
        {
            // The snapshot is a plain Connection used only as a holder for the six editable
            // settings, written directly to its fields so no change notifications fire on it.
            _cachedCopy = new Connection(_auditorium);

            _cachedCopy._autoDetectTcpIP = this.AutoDetectTcpIP;
            _cachedCopy._autoConnectTcpIP = this.AutoConnectTcpIP;
            _cachedCopy._autoConnectUsb = this.AutoConnectUsb;
            _cachedCopy._connectToFirstUsb = this.ConnectToFirstUsb;
            _cachedCopy._connectionType = this.Type;
            _cachedCopy._comPort = this.COMPort;
            // Set last so listeners see edit mode only after the snapshot is complete.
            this.IsInEditMode = true;
        }

        void IEditableObject.CancelEdit()
        {
            // Restoring through the public setters raises PropertyChanged for each value that
            // actually differs, so bound views refresh. A CancelEdit without a prior BeginEdit
            // just leaves edit mode.
            if (_cachedCopy != null)
            {
                this.AutoDetectTcpIP = _cachedCopy._autoDetectTcpIP;
                this.AutoConnectTcpIP = _cachedCopy._autoConnectTcpIP;
                this.ConnectToFirstUsb = _cachedCopy._connectToFirstUsb;
                this.AutoConnectUsb = _cachedCopy._autoConnectUsb;
                this.Type = _cachedCopy._connectionType;
                this.COMPort = _cachedCopy._comPort;
            }

            _cachedCopy = null;
            this.IsInEditMode = false;
        }

        /// <summary>
        /// Committing needs no copying because edits were applied live; only the snapshot is
        /// dropped.
        /// </summary>
        void IEditableObject.EndEdit()
        {
            _cachedCopy = null;
            this.IsInEditMode = false;
        }
        #endregion


        #region statics
        static Connection()
        {
            COMPorts = new List<string>();

            // Fills the list with COM1 through COM9, nine entries in all.
            for (int i = 1; i < 10; i++)
            {
                Connection.COMPorts.Add("COM" + i.ToString());
            }
        }
        #endregion

        #region events

        /// <summary>
        /// The attribute targets the event's backing delegate field, so subscribers are not
        /// serialized with the connection.
        /// </summary>
        [field: NonSerialized]
        public event CommunicationLostHandler CommunicationLost;

        #endregion

        #region constructors & initialization

        private bool _autoDetectTcpIP = true;
        private bool _autoConnectTcpIP = true;
        private bool _autoConnectUsb = true;
        private bool _connectToFirstUsb = true;
        private string _comPort = "COM1";

        // DEFAULT CTOR
        internal Connection(Auditorium auditorium)
        {
            _auditorium = auditorium;
        }
        #endregion

        #region connection management

        /// <summary>
        /// Whether the unit is connected
        /// </summary>
        public bool Connected
        {
            get { return _connected; }
            // ConnectState and DisconnectState are derived from the same flag, so all three
            // notifications are raised together, and only on a real change.
            internal set
            {
                if (value != _connected)
                {
                    _connected = value;
                    RaisePropertyChanged("Connected");
                    RaisePropertyChanged("DisconnectState");
                    RaisePropertyChanged("ConnectState");
                }
            }
        }

        public bool ConnectState
        {
            get { return !_connected; }
        }

        public bool DisconnectState
        {
            get { return _connected; }
        }
        /// <summary>
        /// Attempt to connect automatically if the application is started and 
        /// the storages unit is connected.
        /// </summary>
        public bool AutoConnectTcpIP
        {
            get { return _autoConnectTcpIP; }
            set
            {
                if (value != _autoConnectTcpIP)
                {
                    _autoConnectTcpIP = value;
                    RaisePropertyChanged("AutoConnectTcpIP");
                }
            }
        }

        public bool AutoDetectTcpIP
        {
            get { return _autoDetectTcpIP; }
            set
            {
                if (value != _autoDetectTcpIP)
                {
                    _autoDetectTcpIP = value;
                    RaisePropertyChanged("AutoDetectTcpIP");
                }
            }
        }

        public bool AutoConnectUsb
        {
            get { return _autoConnectUsb; }
            set
            {
                if (value != _autoConnectUsb)
                {
                    _autoConnectUsb = value;
                    RaisePropertyChanged("AutoConnectUsb");
                }
            }
        }

        public bool ConnectToFirstUsb
        {
            get { return _connectToFirstUsb; }
            set
            {
                if (value != _connectToFirstUsb)
                {
                    _connectToFirstUsb = value;
                    RaisePropertyChanged("ConnectToFirstUsb");
                }
            }
        }

        public ConnectionType Type
        {
            get { return _connectionType; }
            set
            {
                if (value != _connectionType)
                {
                    _connectionType = value;
                    RaisePropertyChanged("Type");
                }
            }
        }

        public NetDevice NetDevice
        {
            get { return _netDevice; }
            set
            {
                if (value != _netDevice)
                {
                    _netDevice = value;
                    RaisePropertyChanged("NetDevice");
                }
            }
        }

        public UsbDevice UsbDevice
        {
            get 
            {
                // While ConnectToFirstUsb is true the stored device is ignored and the first entry
                // of the shared USB device list is returned. The result is null when that list is
                // empty.
                if (_connectToFirstUsb)
                {
                    if (JSDDataSource.Instance.UsbDeviceList.Count > 0)
                    {
                        return JSDDataSource.Instance.UsbDeviceList[0];
                    }
                    return null;
                }
                return _usbDevice; 
            }
            // The setter always updates the stored device, even though the getter will not return
            // it while ConnectToFirstUsb is true.
            set
            {
                if (value != _usbDevice)
                {
                    _usbDevice = value;
                    RaisePropertyChanged("UsbDevice");
                }
            }
        }

        public SerialDevice SerialDevice
        {
            get { return _serialDevice; }
            set
            {
                if (value != _serialDevice)
                {
                    _serialDevice = value;
                    RaisePropertyChanged("SerialDevice");
                }
            }
        }

        internal void Send(string command)
        {
            // Dispatches to the device for the current Type; for a value outside the three known
            // types the command is silently dropped.
            switch (this.Type)
            {
                case ConnectionType.TcpIP:
                    this.NetDevice.Send(command);
                    break;
                case ConnectionType.Usb:
                    this.UsbDevice.Send(command);
                    break;
                case ConnectionType.RS232:
                    this.SerialDevice.Send(command);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The response is filled in by the selected device through the ref parameter and left
        /// unchanged for an unknown Type.
        /// </summary>
        internal void Read(ref string response)
        {
            switch (this.Type)
            {
                case ConnectionType.TcpIP:
                    this.NetDevice.Read(ref response);
                    break;
                case ConnectionType.Usb:
                    this.UsbDevice.Read( ref response);
                    break;
                case ConnectionType.RS232:
                    this.SerialDevice.Read(ref response);
                    break;
                default:
                    break;
            }
        }

        public void Connect()
        {
            // A missing device for the selected type is not an exception here; the user instead
            // gets a localized status message with the cancel icon for the auditorium's display
            // time.
            switch (this.Type)
            {
                case ConnectionType.TcpIP:
                    if (this.NetDevice != null)
                    {
                        this.NetDevice.Connect(_auditorium);
                    }
                    else
                    {
                        _auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("NoConfiguredNetDevice"),
                                                        Properties.Resources.cancel, _auditorium.MessageDisplayTime);
                    }
                    break;
                case ConnectionType.Usb:
                    if (this.UsbDevice != null)
                    {
                        this.UsbDevice.Connect(_auditorium);
                    }
                    else
                    {
                        _auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("NoConfiguredUsbDevice"),
                                                        Properties.Resources.cancel, _auditorium.MessageDisplayTime);
                    }
                    break;
                case ConnectionType.RS232:
                    if (this.SerialDevice != null)
                    {
                        this.SerialDevice.Connect(_auditorium);
                    }
                    else
                    {
                        _auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("NoConfiguredSerialDevice"),
                                                        Properties.Resources.cancel, _auditorium.MessageDisplayTime);
                    }
                    break;
                default:
                    break;
            }
        }

        public void Disconnect()
        {
            // Auto-EQ and polling are stopped before the device disconnect, and setting PollStatus
            // to false blocks up to 10 seconds for the poll thread to exit. This keeps background
            // commands from running against a closing link.
            _auditorium.UnitControl.AutoEqRun = false;
            this.PollStatus = false;

            switch (this.Type)
            {
                case ConnectionType.TcpIP:
                    this.NetDevice.Disconnect(this);
                    break;
                case ConnectionType.Usb:
                    this.UsbDevice.Disconnect(this);
                    break;
                case ConnectionType.RS232:
                    this.SerialDevice.Disconnect(this);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Remembers the device's current timeout before applying the new one so RestoreReadTimeout
        /// can put it back. Calls should be paired, since a second call before restoring overwrites
        /// the saved value.
        /// </summary>
        public void SetReadTimeout(int newTimeout)
        {
            switch (this.Type)
            {
                case ConnectionType.TcpIP:
                    _readTimeoutSetting = this.NetDevice.ReadTimeout;
                    this.NetDevice.ReadTimeout = newTimeout;
                    break;
                case ConnectionType.Usb:
                    _readTimeoutSetting = this.UsbDevice.ReadTimeout;
                    this.UsbDevice.ReadTimeout = newTimeout;
                    break;
                case ConnectionType.RS232:
                    _readTimeoutSetting = this.SerialDevice.ReadTimeout;
                    this.SerialDevice.ReadTimeout = newTimeout;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes back the value saved by the last SetReadTimeout on whichever device the current
        /// Type selects.
        /// </summary>
        public void RestoreReadTimeout()
        {
            switch (this.Type)
            {
                case ConnectionType.TcpIP:
                    this.NetDevice.ReadTimeout = _readTimeoutSetting;
                    break;
                case ConnectionType.Usb:
                    this.UsbDevice.ReadTimeout = _readTimeoutSetting;
                    break;
                case ConnectionType.RS232:
                    this.SerialDevice.ReadTimeout = _readTimeoutSetting;
                    break;
                default:
                    break;
            }
        }

        private void Flush()
        {
            switch (this.Type)
            {
                case ConnectionType.TcpIP:
                    this.NetDevice.Flush();
                    break;
                case ConnectionType.Usb:
                    this.UsbDevice.Flush();
                    break;
                case ConnectionType.RS232:
                    this.SerialDevice.Flush();
                    break;
                default:
                    break;
            }
        }

        [NonSerialized]
        private int _readTimeoutSetting;


        #endregion

        #region data exchange

        private void PollStatusThread()
        {
            // Lowest priority keeps background polling from competing with the UI and command
            // threads.
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;

            JSDCommand c;
            long delta;
            long lastStatusTimeStamp = DateTime.Now.Ticks;
            long lastLevelTimeStamp = DateTime.Now.Ticks;
            // Starting at zero makes the first unit-status check fire on the first wake-up; this
            // timestamp is kept in milliseconds, while the other two are in ticks.
            long lastWatchdogTimeStamp = 0;

            // The wait wakes at the shorter of the two intervals and returns true once the
            // terminate event is set, ending the loop. Both intervals are re-read each pass, so a
            // changed Type or device takes effect on the next wait.
            while (!_statusThreadTerminate.WaitOne(
                        Math.Min(this.StatusPollInterval, this.LevelPollInterval)))
            {
                // delta
                if ((DateTime.Now.Ticks - lastStatusTimeStamp) / TimeSpan.TicksPerMillisecond >= this.StatusPollInterval)
                {
                    if (JSDDataSource.Instance.IOCP.IOBacklog < _iocpPollingThreshold)
                    {
                        // Each poll is dispatched through the shared IO completion dispatcher and
                        // this thread blocks until the response arrives or WaitForResponse reports
                        // failure.
                        c = new JSDCommand(this, "jsd60.sys.delta");
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(c);
                        if (c.WaitForResponse())
                        {
                            // If the first result field does not parse, TryParse leaves delta at 0
                            // and that 0 is still passed on to both consumers.
                            long.TryParse(c.Result[0].Trim(), out delta);
                            
                            _auditorium.UnitControl.UpdateDelta(delta);
                            _auditorium.Config.UpdateDelta(delta);

                        }
                    }
                    // The timestamp is reset even when the poll was skipped for backlog, so a
                    // skipped poll waits a full interval before the next try.
                    lastStatusTimeStamp = DateTime.Now.Ticks;
                }
                // levels
                if ((DateTime.Now.Ticks - lastLevelTimeStamp) / TimeSpan.TicksPerMillisecond >= this.LevelPollInterval)
                {
                    if (JSDDataSource.Instance.IOCP.IOBacklog < _iocpPollingThreshold)
                    {
                        // Bar heights and RTA levels are fetched back to back under one backlog
                        // check, each handed to UnitControl only if its response arrived.
                        c = new JSDCommand(this, "jsd60.sys.bar_height");
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(c);
                        if (c.WaitForResponse())
                        {
                            _auditorium.UnitControl.GetOutputLevelsResp(c);
                        }

                        c = new JSDCommand(this, "jsd60.sys.rta");
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(c);
                        if (c.WaitForResponse())
                        {
                            _auditorium.UnitControl.GetRTALevelsResp(c);
                        }
                    }
                    lastLevelTimeStamp = DateTime.Now.Ticks;
                }
                // unit status & clock
                if ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - lastWatchdogTimeStamp) >= _pollRateUnitStatus)
                {
                    if (JSDDataSource.Instance.IOCP.IOBacklog < _iocpPollingThreshold)
                    {
                        _auditorium.UnitStatus.UpdateUnitStatus();
                        _auditorium.UnitControl.GetUnitTime();
                    }
                    // Stored in milliseconds to match the comparison above against the 2000 ms
                    // unit-status rate.
                    lastWatchdogTimeStamp = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                }
            }
        
            // clear levels once polling has stopped
            _auditorium.UnitControl.ClearLevels();
        }

        /// <summary>
        /// Called on each failed exchange. The third call without an intervening watchdog (count 3
        /// &gt; 2) disconnects, turns bypass off, flags a problem and raises CommunicationLost. The
        /// counter is not reset here, so later failures repeat this until watchdog clears it.
        /// </summary>
        internal void commfail()
        {
            _connectionLost++;

            if (_connectionLost > 2)
            {
                this.Disconnect();
                _auditorium.UnitControl.Bypass = false;
                _auditorium.Problem = true;

                // Copying the delegate to a local before the null check keeps a subscriber removed
                // on another thread from causing a null invocation.
                CommunicationLostHandler handler = this.CommunicationLost;
                if (handler != null)
                {
                    handler(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Unlike commfail, a missing device triggers the disconnect immediately without counting
        /// and without raising CommunicationLost.
        /// </summary>
        internal void deviceNotPresent()
        {
            this.Disconnect();
            _auditorium.UnitControl.Bypass = false;
            _auditorium.Problem = true;
        }

        /// <summary>
        /// Any successful exchange calls this to clear the failure count, so only consecutive
        /// failures lead to a disconnect.
        /// </summary>
        internal void watchdog()
        {
            _connectionLost = 0;
        }

        public bool PollStatus
        {
            get { return _pollStatus; }
            set
            {
                if (value != _pollStatus)
                {
                    // Each start creates a fresh terminate event and thread, because the previous
                    // thread has exited and an AutoResetEvent consumed by WaitOne is reset.
                    if(value)
                    {
                        _statusThreadTerminate = new AutoResetEvent(false);
                        _statusThread = new Thread(new ThreadStart(PollStatusThread));
                        _statusThread.Name = "Poll Status Thread";
                        _statusThread.Start();
                    }
                    if(!value)
                    {
                        // Signalling the event ends the poll loop at its next wait, and Join waits
                        // at most 10 seconds before the setter continues.
                        _statusThreadTerminate.Set();
                        _statusThread.Join(10000);
                    }
                    // The flag is updated only after the thread has been started or stopped, so
                    // observers of PollStatus see the completed transition.
                    _pollStatus = value;
                    RaisePropertyChanged("PollStatus");
                }
            }
        }

        public int StatusPollInterval
        {
            get
            {
                // Each device supplies its own polling rates; 1000 ms is the fallback for a Type
                // outside the three known values.
                switch (this.Type)
                {
                    case ConnectionType.TcpIP:
                        return this.NetDevice.StatusPollInterval;         
                    case ConnectionType.Usb:
                        return this.UsbDevice.StatusPollInterval;       
                    case ConnectionType.RS232:
                        return this.SerialDevice.StatusPollInterval;    
                    default:
                        return 1000;
                }
            }
        }

        public int LevelPollInterval
        {
            get
            {
                // Like StatusPollInterval, this is read on every poll-thread wait, so the smaller
                // of the two sets how often the thread wakes.
                switch (this.Type)
                {
                    case ConnectionType.TcpIP:
                        return this.NetDevice.LevelPollInterval;       
                    case ConnectionType.Usb:
                        return this.UsbDevice.LevelPollInterval;        
                    case ConnectionType.RS232:
                        return this.SerialDevice.LevelPollInterval;     
                    default:
                        return 1000;
                }
            }
        }

        /// <summary>
        /// The serial port you want to use
        /// </summary>
        public string COMPort
        {
            get { return _comPort; }
            set
            {
                if (value != _comPort)
                {
                    _comPort = value;
                    RaisePropertyChanged("COMPort");
                }
            }
        }

        /// <summary>
        /// Set by BeginEdit and cleared by CancelEdit and EndEdit; the setter is internal so only
        /// this assembly can change it.
        /// </summary>
        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            internal set
            {
                if (value != _isInEditMode)
                {
                    _isInEditMode = value;
                    RaisePropertyChanged("IsInEditMode");
                }
            }
        }
        #endregion
    }
}
