/*
 * Wraps a System.IO.Ports.SerialPort for one named local port, holding its line settings and the
 * timeout, retry and poll values that are seeded from JSDDataSource and written back to it.
 * Connect opens the port and posts a parameter query to the owning Auditorium; Send and Read then
 * exchange UTF-8 text commands and carriage-return-terminated replies, and Disconnect closes and
 * drops the port. Send, Read and Flush need the open port made by Connect; Send and Read check for
 * it and throw JSDIOException, and they also report failures inside their loops as JSDIOException.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Windows;

namespace JSD60Lib.Model
{
    [Serializable()]
    public class SerialDevice : BindableObject
    {
        // serializable members
        private int _baudRate = 38400;
        private int _dataBits = 8;
        /// <summary>
        /// Parity and handshake are left at their enum defaults, Parity.None and Handshake.None, so
        /// with the values here the line is 38400 baud, 8 data bits, no parity, one stop bit.
        /// </summary>
        private StopBits _stopBits = StopBits.One;
        private Parity _parity;
        private Handshake _handshake;
        private int _writeTimeout;
        private int _readTimeout;
        private int _retryCount;
        private int _statusPollInterval;
        private int _levelPollInterval;

        // port name
        private readonly string _port;

        // transient members
        [NonSerialized]
        private SerialPort _serialPort;
        /// <summary>
        /// Fixed receive buffer of 512 bytes that Read fills for one reply; unlike _serialPort this
        /// field is not marked [NonSerialized].
        /// </summary>
        private int _readBufferLen = 512;

        #region Constructor

        public SerialDevice(string port)
        {
            // init to default values
            _readTimeout = JSDDataSource.Instance.SerialDeviceReadTimeout;
            // Each new device starts from the values currently stored in JSDDataSource; the
            // property setters write changes back there, so later devices start with the changed
            // values.
            _writeTimeout = JSDDataSource.Instance.SerialDeviceWriteTimeout;
            _retryCount = JSDDataSource.Instance.SerialDeviceRetry;
            _statusPollInterval = JSDDataSource.Instance.SerialStatusPollInterval;
            _levelPollInterval = JSDDataSource.Instance.SerialLevelPollInterval;
            _port = port;
        }

        #endregion

        #region Internal Methods

        // open serial port per configuration and query for parameters
        internal void Connect(Auditorium auditorium)
        {
            // reset port and connected state
            auditorium.ShowStatusMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("ConnectingSerialDevice"), this.Port), Properties.Resources.pngConnecting, -1);
            // A new SerialPort is built on every connect from the stored settings, replacing any
            // earlier reference.
            _serialPort = new SerialPort();
            _serialPort.PortName = this.Port;
            _serialPort.BaudRate = _baudRate;
            _serialPort.Parity = _parity;
            _serialPort.DataBits = _dataBits;
            _serialPort.StopBits = _stopBits;
            _serialPort.Handshake = _handshake;
            _serialPort.ReadTimeout = _readTimeout;
            _serialPort.WriteTimeout = _writeTimeout;

            // initiate connection
            try
            {
                _serialPort.Open();
            }
            catch (Exception e)
            {
                // On failure the auditorium is flagged and shown the failure message, and the
                // exception is rethrown as JSDIOException carrying only the original message text.
                auditorium.Problem = true;
                auditorium.ShowStatusMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("ConnectSerialDeviceFailed"), this.Port), Properties.Resources.cancel, auditorium.MessageDisplayTime);
                throw new JSDIOException(e.Message);
            }

            // flag auditorium problem cleared and connection connected
            auditorium.Problem = false;
            auditorium.Connection.Connected = true;
            JSDDataSource.Instance.LogSystemMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("ConnectSerialDeviceSuccess"), this.Port));
            // Input and output buffers are discarded right after opening so the first query does
            // not read stale bytes.
            Flush();

            // queue query for device parameters
            JSDDataSource.Instance.SyncContext.Post(delegate { auditorium.QueryDeviceParameters(); }, null);
        }

        // disconnect serial port 
        internal void Disconnect(Connection con)
        {
            // close port
            _serialPort.Close();
            // Dropping the port makes Send and Read throw their not-connected error until Connect
            // runs again.
            _serialPort = null;
            con.Connected = false;

            // output log message
            string m = string.Format(JSDDataSource.Instance.resourceManager.GetString("DisconnectSerialDeviceSuccess"), this.Port);
            JSDDataSource.Instance.LogSystemMessage(m);
        }

        // serial send
        internal void Send(string cmd)
        {
            if (_serialPort == null || !_serialPort.IsOpen)
            {
                throw new JSDIOException(string.Format(JSDDataSource.Instance.resourceManager.GetString("WriteFailedSerialDeviceNoConnect"), this.Port));
            }

            int totalBytes = 0;
            byte[] dataBytes = Encoding.UTF8.GetBytes(cmd);
            try
            {
                while (true)
                {
                    // After the first write totalBytes equals the data length, so the loop exits
                    // after one pass and the whole command goes out in a single Write starting at
                    // offset 0.
                    int start = (totalBytes > 0) ? totalBytes - 1 : 0;
                    // Pending input is discarded before writing so the following Read sees only
                    // the reply to this command.
                    _serialPort.DiscardInBuffer();
                    _serialPort.Write(dataBytes, start, dataBytes.Length - totalBytes);
                    totalBytes += dataBytes.Length - totalBytes;
                    if (totalBytes == dataBytes.Length)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                throw new JSDIOException(string.Format(JSDDataSource.Instance.resourceManager.GetString("WriteFailedSerialDevice"), this.Port, e.Message));
            }
        }

        // receive from serial device
        internal void Read(ref string response)
        {
            if (_serialPort == null || !_serialPort.IsOpen)
            {
                throw new JSDIOException(string.Format(JSDDataSource.Instance.resourceManager.GetString("ReadFailedSerialDeviceNoConnect"), this.Port));
            }

            // Each round polls ReadTimeout / 2 times with a 2 ms sleep, about ReadTimeout
            // milliseconds per round; with a 1000 ms timeout that is 500 polls. Up to _retryCount
            // rounds are made; with a count of 0 the loop is skipped and response stays empty.
            int loopTimer = _serialPort.ReadTimeout / 2;
            int totalBytes = 0;
            int start = 0;
            byte[] dataBytes = new byte[_readBufferLen];
            response = "";

            int retries = this._retryCount;
            while (retries > 0)
            {
                for (int i = 0; i < loopTimer; i++)
                {
                    // read next response from serial device
                    try
                    {
                        Thread.Sleep(2);

                        // read the available bytes
                        start = (totalBytes > 0) ? totalBytes : 0;
                        int bytesRead = 0;
                        int bytesToRead = _serialPort.BytesToRead;
                        if (bytesToRead > 0)
                        {
                            bytesRead = _serialPort.Read(dataBytes, start, bytesToRead);
                            if (bytesRead < 1)
                            {
                                continue;
                            }

                            totalBytes += bytesRead;
                            // A reply is complete when its last received byte is 13 (carriage
                            // return); the returned string keeps that trailing "\r".
                            if (((byte)dataBytes.GetValue(totalBytes - 1)) == 13)
                            {
                                // read to CR, convert to UTF8 string and return
                                response = Encoding.UTF8.GetString(dataBytes, 0, totalBytes);
                                if (!response.EndsWith("\r"))
                                {
                                    throw new JSDIOException(string.Format(JSDDataSource.Instance.resourceManager.GetString("ReadFailedSerialDeviceNoResponse"), this.Port));
                                }

                                return;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Every exception in a poll, including the no-response one raised just
                        // above, is rewrapped with the "ReadFailedSerialDevice" message.
                        throw new JSDIOException(string.Format(JSDDataSource.Instance.resourceManager.GetString("ReadFailedSerialDevice"), this.Port, e.Message));
                    }
                }

                // retry until failure
                retries--;
                // With _retryCount 3, three full rounds without a carriage return end in this
                // exception.
                if (retries < 1)
                {
                    throw new JSDIOException(string.Format(JSDDataSource.Instance.resourceManager.GetString("ReadFailedSerialDevice"), this.Port));
                }
            }
        }

        /// <summary>
        /// Calls to this method are removed by the compiler unless DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void DumpResponse(string response)
        {
            Console.WriteLine(response);
        }
        #endregion

        #region Public Methods

        // flush serial port transmission and receipt buffers
        public void Flush()
        {
            // Requires an open port, as after Connect; it is called there right after Open.
            _serialPort.DiscardInBuffer();
            _serialPort.DiscardOutBuffer();
        }

        #endregion

        #region Public Properties

        // serial port name on local machine
        public string Port
        {
            get
            {
                return _port;
            }
        }

        // retry count
        public int RetryCount
        {
            get
            {
                return _retryCount;
            }

            set
            {
                if (value != _retryCount)
                {
                    _retryCount = value;
                    // Setters here also write the new value to JSDDataSource, making it the
                    // default for devices created later.
                    JSDDataSource.Instance.SerialDeviceRetry = value;
                    RaisePropertyChanged("RetryCount");
                }
            }
        }

        // write timeout
        public int WriteTimeout
        {
            get
            {
                return _writeTimeout;
            }

            set
            {
                if (value != _writeTimeout)
                {
                    _writeTimeout = value;
                    JSDDataSource.Instance.SerialDeviceWriteTimeout = value;
                    RaisePropertyChanged("WriteTimeout");
                }
            }
        }

        // read timeout
        public int ReadTimeout
        {
            get
            {
                return _readTimeout;
            }

            set
            {
                if (value != _readTimeout)
                {
                    _readTimeout = value;
                    JSDDataSource.Instance.SerialDeviceReadTimeout = value;
                    RaisePropertyChanged("ReadTimeout");
                }
            }
        }

        // status poll interval
        public int StatusPollInterval
        {
            get
            {
                return _statusPollInterval;
            }

            set
            {
                if (value != _statusPollInterval)
                {
                    _statusPollInterval = value;
                    JSDDataSource.Instance.SerialStatusPollInterval = value;
                    RaisePropertyChanged("StatusPollInterval");
                }
            }
        }

        // level poll interval
        public int LevelPollInterval
        {
            get
            {
                return _levelPollInterval;
            }

            set
            {
                if (value != _levelPollInterval)
                {
                    _levelPollInterval = value;
                    JSDDataSource.Instance.SerialLevelPollInterval = value;
                    RaisePropertyChanged("LevelPollInterval");
                }
            }
        }

        #endregion
    }
}
