/*
 * Talks to one network device over TCP port 10001 and keeps its address, identity and timing
 * settings bindable. Connect starts an asynchronous connect whose completion is posted to
 * JSDDataSource's SyncContext, where Connect_Complete updates the auditorium and queues the device
 * parameter query. Send and Read then block: Send writes a whole UTF-8 command, and Read gathers
 * bytes until a chunk ends with a carriage return. A failed read makes the next Send discard stale
 * input first. A DNS name is resolved in the background into ResolvedAddress, which Connect and
 * CompareNetIPDevices use instead of the literal address.
 */
using JSD60Lib.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace JSD60Lib.Model {
    /// <summary>
    /// The NonSerialized fields hold runtime connection and edit state, so a deserialized device
    /// starts with no socket, not available, not in edit mode and with no pending flush.
    /// </summary>
    [Serializable]
    public class NetDevice : BindableObject, IEditableObject {

        #region "Const"
        /// <summary>
        /// Every connection goes to this TCP port, whatever the address.
        /// </summary>
        public const int JSD100Port = 10001;
        #endregion
        #region "Data"
        private string _address; 
        private UriHostNameType _addressType;
        private string _resolvedAddress;
        private string _macAddress;
        private string _hostName;
        private string _serialNumber;
        private string _theaterName;
        private string _screenNumber;
        private bool _autoDetected;
        /// <summary>
        /// Timeouts are in milliseconds; Send and Read multiply them by 1000 because Socket.Poll
        /// takes microseconds, so 500 becomes 500000.
        /// </summary>
        private int _writeTimeout;
        private int _readTimeout;
        private int _retryCount;
        private int _statusPollInterval;
        private int _levelPollInterval;

        [NonSerialized()]
        private bool _flushBeforeSend;
        [NonSerialized()]
        private NetDevice _cachedCopy;
        [NonSerialized()]
        private Socket _sock;
        [NonSerialized()]
        private bool _isInEditMode;
        [NonSerialized()]
        private bool _available;
        [NonSerialized()]
        private int _transactionCount;
        /// <summary>
        /// The longest reply Read can collect; 4096 bytes with no trailing carriage return fill the
        /// buffer, and the read then fails.
        /// </summary>
        private int _readBufferLen = 4096;

        #endregion

        /// <summary>
        /// Used for the edit snapshot; every field keeps its default value.
        /// </summary>
        internal NetDevice() { }

        /// <summary>
        /// Each string argument must be non-null, since Trim is called on it.
        /// </summary>
        public NetDevice(string address, string macAddress, string hostname, string serialNumber, string theaterName, string screenNumber, bool available, bool autoDetected) {
            Address = address.Trim();
            // Address is set first because the AddressType setter starts a DNS lookup of Address
            // when the type is Dns.
            AddressType = Uri.CheckHostName(address);
            MACAddress = macAddress.Trim();
            HostName = hostname.Trim();
            SerialNumber = serialNumber.Trim();
            TheaterName = theaterName.Trim();
            ScreenNumber = screenNumber.Trim();
            // Available is set after Address because the Address setter clears it.
            Available = available;
            AutoDetected = autoDetected;
            _flushBeforeSend = false;
            // Timing values start from the application-wide defaults held by JSDDataSource.
            _writeTimeout = JSDDataSource.Instance.NetDeviceWriteTimeout;
            _readTimeout = JSDDataSource.Instance.NetDeviceReadTimeout;
            _retryCount = JSDDataSource.Instance.NetDeviceRetry;
            _statusPollInterval = JSDDataSource.Instance.NetStatusPollInterval;
            _levelPollInterval = JSDDataSource.Instance.NetLevelPollInterval;
        }

        #region "Private Methods"

        void IEditableObject.BeginEdit() {
            // Only the address, address type, the detection and availability flags and the socket
            // are snapshotted; CancelEdit does not restore any other property.
            _cachedCopy = new NetDevice();
            _cachedCopy._address = this.Address;
            _cachedCopy._addressType = this.AddressType;
            _cachedCopy._autoDetected = this.AutoDetected;
            _cachedCopy._available = this.Available;
            _cachedCopy._sock = this._sock;
            IsInEditMode = true;
        }

        void IEditableObject.CancelEdit() {
            if (_cachedCopy != null) {
                // Restoring Address clears Available, so Available is restored after it; restoring
                // a Dns AddressType that differs from the current one starts a new lookup.
                this.Address = _cachedCopy._address;
                this.AddressType = _cachedCopy._addressType;
                this.AutoDetected = _cachedCopy._autoDetected;
                this.Available = _cachedCopy._available;
                this._sock = _cachedCopy._sock;
            }
            _cachedCopy = null;
            IsInEditMode = false;
        }

        void IEditableObject.EndEdit() {
            _cachedCopy = null;
            IsInEditMode = false;
        }

        internal void Connect(Auditorium auditorium) {
            auditorium.ShowStatusMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("ConnectingNetworkDevice"), Address), Resources.pngConnecting, -1);
            // A new IPv4 socket replaces any previous one.
            _sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            SocketAsyncEventArgs e = new SocketAsyncEventArgs();
            e.Completed += new EventHandler<SocketAsyncEventArgs>(SocketOperation_Completed);
            // For a DNS name, ResolvedAddress must already have been filled in by AddressResolve,
            // since IPAddress.Parse throws on null or unparsable text.
            if (AddressType == UriHostNameType.Dns) {
                e.RemoteEndPoint = new IPEndPoint(IPAddress.Parse(ResolvedAddress), JSD100Port);
            } else {
                e.RemoteEndPoint = new IPEndPoint(IPAddress.Parse(Address), JSD100Port);
            }
            // The auditorium travels in UserToken so SocketOperation_Completed can hand it to
            // Connect_Complete.
            e.UserToken = auditorium;
            _sock.ConnectAsync(e);
        }

        internal void Connect_Complete(Auditorium auditorium, bool success) {
            auditorium.Connection.Connected = success;
            if (success) {
                // The transaction counter restarts with each successful connection.
                _transactionCount = 0;
                auditorium.Problem = false;
                JSDDataSource.Instance.LogSystemMessage(String.Format(JSDDataSource.Instance.resourceManager.GetString("ConnectNetDeviceSuccess"), Address));
                // The parameter query is posted rather than called, so it runs on the
                // synchronization context after the current callback returns.
                JSDDataSource.Instance.SyncContext.Post(delegate {
                    auditorium.QueryDeviceParameters();
                }, null);
            } else {
                auditorium.Problem = true; // Auditorium disable until problem resolved, or re-connect
                auditorium.ShowStatusMessage(String.Format(JSDDataSource.Instance.resourceManager.GetString("ConnectNetDeviceFailed"), Address), Resources.cancel, auditorium.MessageDisplayTime);
            }
        }

        internal void Disconnect(Connection con) {
            // Expects _sock to have been set by Connect.
            _sock.Disconnect(false);
            _sock = null;
            con.Connected = false;
            string s = String.Format(JSDDataSource.Instance.resourceManager.GetString("DisconnectNetDeviceSuccess"), Address);
            JSDDataSource.Instance.LogSystemMessage(s);
        }

        private string TimeStamp() {
            // Minutes, seconds and milliseconds followed by a tab, for example "07:42.125" and a
            // tab.
            return System.DateTime.Now.ToString("mm:ss.fff") + "\t";
        }

        internal void Send(string cmd) {
            // A null socket means Connect never ran or Disconnect has already run.
            if (_sock == null) {
                throw new JSDIOException(String.Format(JSDDataSource.Instance.resourceManager.GetString("WriteFailedNetDeviceNoConnect"), Address));
            }
            
            // Bytes left over from an earlier failed read are dropped here so they are not taken
            // as the reply to this command.
            if (_flushBeforeSend) { FlushRead(); }
            _transactionCount++;
            
            // send
            int sendTotal = 0;
            byte[] buffer = Encoding.UTF8.GetBytes(cmd);

            try {
                while(true) {
                    if (_sock.Poll(this._writeTimeout * 1000, SelectMode.SelectWrite)) {
                        // buffer doesn't change, but socket keeps track of number of bytes sent
                        // poor examples are being perpetuated all over on this part, where the offset is being defined for the send call, and must be reset on retry
                        // for the remaining byte buffer to send
                        int offset = sendTotal;                                 // the remaining bytes start right after the last byte the socket accepted
                        // Each retry sends the bytes not yet accepted. After 10 of 12 bytes sent,
                        // offset is 10 and count is 2, so bytes 10 and 11 go out.
                        int byteCount = _sock.Send(buffer, offset, buffer.Length - sendTotal, SocketFlags.None);
                        if (byteCount < 1) { continue; }                     // unlikely but we will attept re-send on 0 bytes
                        sendTotal += byteCount;
                        if (sendTotal == buffer.Length) { break; }          // Transmit complete; exit
                    } else {
                        // A write timeout is raised as a SocketException so the catch below turns
                        // it, like any other socket error, into a JSDIOException naming the
                        // address.
                        throw new SocketException((int)SocketError.TimedOut);
                    }
                }
            } catch (SocketException e) {
                throw new JSDIOException(String.Format(JSDDataSource.Instance.resourceManager.GetString("WriteFailedNetDevice"), Address, e.Message));
            }
        }
        /// <summary>
        /// Drains at most one buffer of waiting bytes with a single Receive, waiting only 1 ms for
        /// any to arrive, then clears the flag even if more data remains.
        /// </summary>
        private void FlushRead() {
            // force stale byte flush
            byte[] buffer = new byte[_readBufferLen];
            bool readResp = _sock.Poll(1 * 1000, SelectMode.SelectRead);         // poll for 1ms
            if (readResp) {
                _sock.Receive(buffer, 0, buffer.Length, SocketFlags.None);
            }
            _flushBeforeSend = false;
        }
        internal void Read(ref string response) {
            if (_sock == null) {
                throw new JSDIOException(String.Format(JSDDataSource.Instance.resourceManager.GetString("ReadFailedNetDeviceNoConnect"), Address));
            }

            int rxIdx = 0;
            byte[] buffer = new byte[_readBufferLen];
            // The caller's string is cleared first, so after any exception it holds an empty
            // string rather than an earlier reply.
            response = "";

            // receive
            bool readResp;
            // Each timeout, closed connection or full buffer uses up one retry; any partial data
            // resets the counter, so a slow but steady reply is never cut off.
            int retry = _retryCount;
            // With a retry count of zero or less the loop never runs, and the empty response fails
            // the carriage-return check below.
            while (retry > 0) {
                try {
                    readResp = _sock.Poll(_readTimeout * 1000, SelectMode.SelectRead);
                    if (readResp) {
                        int offset = (rxIdx == 0 ? 0 : rxIdx);              // Defining the offset in receive seems to make a difference, since the internal socket counter is not being reset per receive call
                        int byteCount = _sock.Receive(buffer, offset, buffer.Length - rxIdx, SocketFlags.None);
                        if (byteCount < 1) { throw new SocketException(rxIdx == buffer.Length ? (int)SocketError.MessageSize : (int)SocketError.ConnectionReset); }   // 0 bytes: the buffer is full (MessageSize) or the peer closed (ConnectionReset)
                        rxIdx += byteCount;
                        // Only the last byte received so far is checked; for "OK\r" arriving as
                        // "O" and then "K\r", the first chunk resets the retries and the second
                        // completes the reply.
                        if ((byte)buffer.GetValue(rxIdx - 1) == 13) {        // CR end-of-line character
                            response = Encoding.UTF8.GetString(buffer, 0, rxIdx);
                            break;
                        } else {
                            retry = _retryCount;                            // reset the failure counter here - we want to keep going until we hit the actual end of line
                        }
                    } else {
                        throw new SocketException((int)SocketError.TimedOut);
                    }
                } catch (SocketException e) {
                    // With a retry count of 3, three failures in a row take the counter from 3 to
                    // 0 and end the read with an exception.
                    retry--;
                    if (retry < 1) {
                        // The next Send will flush whatever part of this reply arrives late.
                        _flushBeforeSend = true;
                        throw new JSDIOException(String.Format(JSDDataSource.Instance.resourceManager.GetString("ReadFailedNetDevice"), Address, e.Message));
                    }
                }
            }
            if (!response.EndsWith("\r")) {
                _flushBeforeSend = true;
                throw new JSDIOException(String.Format(JSDDataSource.Instance.resourceManager.GetString("ReadFailedNetDeviceNoResponse"), Address));
            }
        }
        /// <summary>
        /// Reads and prints whole replies while bytes are waiting; each Read still needs a reply
        /// ending in CR and can throw a JSDIOException.
        /// </summary>
        public void Flush() {
            while(_sock.Poll(1 * 1000, SelectMode.SelectRead)){
                string s = "";
                Read(ref s);
                System.Console.WriteLine(s);
            }
        }
        /// <summary>
        /// Runs on a socket completion thread, so all work that touches the auditorium or raises
        /// errors is posted to JSDDataSource's SyncContext.
        /// </summary>
        private void SocketOperation_Completed(object sender, SocketAsyncEventArgs e) {
            switch (e.LastOperation) {
                case SocketAsyncOperation.Connect:
                    if (e.SocketError != SocketError.Success) {
                        // The connect error is thrown inside the posted delegate, so it surfaces
                        // on the synchronization context's thread; Connect_Complete is still
                        // posted afterwards with success false.
                        JSDDataSource.Instance.SyncContext.Post(delegate {
                            SocketException se = new SocketException((int)e.SocketError);
                            string s = String.Format(JSDDataSource.Instance.resourceManager.GetString("ConnectNetDeviceException"), _address, se.Message);
                            throw new JSDIOException(s);
                        }, null);
                    }
                    JSDDataSource.Instance.SyncContext.Post(delegate {
                        Connect_Complete((Auditorium)e.UserToken, (e.SocketError == SocketError.Success));
                    }, null);
                    break;

                // Only a connect is ever started asynchronously, so other completions are ignored.
                default:
                    break;
            }
        }

        #endregion
        #region "Public Properties"

        public bool Available {
            get { return _available; }
            set {
                if (value != _available) {
                    _available = value;
                    RaisePropertyChanged("Available");
                }
            }
        }
        public string Address{
            get { return _address; }
            set {
                if (value != _address) {
                    _address = value;
                    // A new address has not been reached yet, so the device is marked unavailable.
                    Available = false;
                    RaisePropertyChanged("Address");
                }
            }
        }
        public string ResolvedAddress {
            get { return _resolvedAddress; }
            // Set by AddressResolve from the DNS completion callback.
            internal set {
                if (_resolvedAddress != value) {
                    _resolvedAddress = value;
                    RaisePropertyChanged("ResolvedAddress");
                }
            }
        }
        /// <summary>
        /// Callback for the lookup started by the AddressType setter; the device arrives as
        /// AsyncState, and failures are swallowed, leaving ResolvedAddress unchanged.
        /// </summary>
        private static void AddressResolve(IAsyncResult ar) {
            try {
                NetDevice nd = ar.AsyncState as NetDevice;
                IPHostEntry iphe = Dns.EndGetHostEntry(ar);
                if (iphe != null && iphe.AddressList.Length > 0) {
                    // Takes the first IPv4 address, which the IPv4 socket can reach; a name with
                    // IPv6 addresses only keeps its first address.
                    nd.ResolvedAddress = (Array.Find(iphe.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork) ?? iphe.AddressList.GetValue(0)).ToString();
                }
            } catch (Exception ex) {
                string extemp = ex.Message;
            }
        }
        public UriHostNameType AddressType {
            get { return _addressType; }
            set {
                if (value != _addressType) {
                    _addressType = value;
                    RaisePropertyChanged("AddressType");
                    // Only a change to Dns starts a lookup, and it uses the current Address, so
                    // Address must be set beforehand; setting the same type again does not resolve
                    // again.
                    if (_addressType == UriHostNameType.Dns) {
                        Dns.BeginGetHostEntry(Address, AddressResolve, this);
                    }
                }
            }
        }
        public string MACAddress {
            get { return _macAddress; }
            set {
                if (value != _macAddress) {
                    _macAddress = value;
                    RaisePropertyChanged("MACAddress");
                }
            }
        }
        public string HostName {
            get { return _hostName; }
            set {
                if (value != _hostName) {
                    _hostName = value;
                    RaisePropertyChanged("HostName");
                }
            }
        }
        public string SerialNumber {
            get { return _serialNumber; }
            set {
                if (value != _serialNumber) {
                    _serialNumber = value;
                    RaisePropertyChanged("SerialNumber");
                }
            }
        }
        public string TheaterName {
            get { return _theaterName; }
            set {
                if (value != _theaterName) {
                    _theaterName = value;
                }
            }
        }
        public string ScreenNumber {
            get { return _screenNumber; }
            set {
                if (value != _screenNumber) {
                    _screenNumber = value;
                }
            }
        }
        public bool AutoDetected {
            get { return _autoDetected; }
            set {
                if (value != _autoDetected) {
                    _autoDetected = value;
                    RaisePropertyChanged("AutoDetected");
                }
            }
        }
        public int RetryCount {
            get { return _retryCount; }
            set {
                if (value != _retryCount) {
                    _retryCount = value;
                    // The timing setters also write the value back to JSDDataSource, so devices
                    // created later start with it.
                    JSDDataSource.Instance.NetDeviceRetry = value;
                    RaisePropertyChanged("RetryCount");
                }
            }
        }
        public int WriteTimeout {
            get { return _writeTimeout; }
            set {
                if (value != _writeTimeout) {
                    _writeTimeout = value;
                    JSDDataSource.Instance.NetDeviceWriteTimeout = value;
                    RaisePropertyChanged("WriteTimeout");
                }
            }
        }
        public int ReadTimeout {
            get { return _readTimeout; }
            set {
                if (value != _readTimeout) {
                    _readTimeout = value;
                    JSDDataSource.Instance.NetDeviceReadTimeout = value;
                    RaisePropertyChanged("ReadTimeout");
                }
            }
        }
        public int StatusPollInterval {
            get { return _statusPollInterval; }
            set {
                if (value != _statusPollInterval) {
                    _statusPollInterval = value;
                    JSDDataSource.Instance.NetStatusPollInterval = value;
                    RaisePropertyChanged("StatusPollInterval");
                }
            }
        }
        public int LevelPollInterval {
            get { return _levelPollInterval; }
            set {
                if (value != _levelPollInterval) {
                    _levelPollInterval = value;
                    JSDDataSource.Instance.NetLevelPollInterval = value;
                    RaisePropertyChanged("LevelPollInterval");
                }
            }
        }
        public bool IsInEditMode {
            get { return _isInEditMode; }
            internal set {
                if (value != _isInEditMode) {
                    _isInEditMode = value;
                    RaisePropertyChanged("IsInEditMode");
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Treats two devices as equal when they point at the same server: if either uses a DNS name,
    /// the two ResolvedAddress values are compared, otherwise the literal Address strings are
    /// compared exactly.
    /// </summary>
    public class CompareNetIPDevices : EqualityComparer<NetDevice> {
        // comparator used to remove duplicate connections per server
        public override bool Equals(NetDevice x, NetDevice y) {
            if (x.AddressType == UriHostNameType.Dns) {
                return x.ResolvedAddress == y.ResolvedAddress;
            }else if(y.AddressType == UriHostNameType.Dns){
                return y.ResolvedAddress == x.ResolvedAddress;
            } else {
                return x.Address == y.Address;
            }
        }
        public override int GetHashCode(NetDevice obj) {
            // The hash comes from the lowercased ToString of the device.
            return obj.ToString().ToLower().GetHashCode();
        }
    }
}
