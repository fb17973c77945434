/*
 * Wraps one WinUSB device, named by its device path, as a bindable model that opens and closes it
 * and exchanges UTF-8 text commands with it. The constructor takes timeouts, retry count and poll
 * intervals from the JSDDataSource singleton and derives a display serial from the path, and the
 * setters write changes back to that singleton. Connect opens and initializes the shared
 * _WinUsbLibDev handle, which Send, Read, ReadNonBlocking and FlushRx then use. A reply counts as
 * complete once a received chunk ends in a carriage return. CompareUsbDevices treats devices with
 * the same SerialNumber as equal.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using JSD60Lib.Properties;
using WinUsbLib;
using System.Text;
using System.Windows.Controls;
using System.Diagnostics;

namespace JSD60Lib.Model
{
    /// <summary>
    /// Implements JSD USB Connection
    /// </summary>
    [Serializable]
    public class UsbDevice : BindableObject
    {
        /// <summary>
        /// Display text, not the raw serial: "UsbPort" plus the parsed serial, or the
        /// UsbDeviceError text when parsing fails.
        /// </summary>
        private string _serialNumber;
        private int _writeTimeout;
        private int _readTimeout;
        private int _statusPollInterval;
        private int _levelPollInterval;
        private int _retryCount;
        /// <summary>
        /// These fields are excluded from serialization, so only settings and the display serial
        /// are kept. After deserialization the path, flags and device handle hold default values.
        /// </summary>
        [NonSerialized]
        private string _usbDevicePathName;
        [NonSerialized]
        private bool _available;
        [NonSerialized]
        private bool _connected;

        /// <summary>
        /// USB Device Class
        /// </summary>
        /// <param name="usbDevice"></param>
        public UsbDevice(string usbDevice)
		{
            // The settings start from the shared data source, so values set on an earlier device
            // become the defaults for devices created later.
            _readTimeout = JSDDataSource.Instance.UsbDeviceReadTimeout;
            _writeTimeout = JSDDataSource.Instance.UsbDeviceWriteTimeout;
            _retryCount = JSDDataSource.Instance.UsbDeviceRetry;
            _statusPollInterval = JSDDataSource.Instance.UsbStatusPollInterval;
            _levelPollInterval = JSDDataSource.Instance.UsbLevelPollInterval;

            // usbDevice must not be null, since its Length is read. An empty path yields an
            // unavailable device that has no path.
            if (usbDevice.Length > 0)
            {
                ParseUsbPathName(usbDevice);
            }
            else
            {
                _serialNumber = Resources.UsbDeviceError;
                _available = false;
            }
        }

        // USB WinUsbLib Variables..
        private int _readBufferLen = 512;
        /// <summary>
        /// The handle object is created once per instance and is opened and closed by Connect and
        /// Disconnect, so one instance can reconnect.
        /// </summary>
        [NonSerialized]
        private WinUsbLib.WinUsbLibDevice _WinUsbLibDev = new WinUsbLib.WinUsbLibDevice();
        [NonSerialized]
        private string WinUsbLib_GUID_STRING = Resources.WinUsbGUID;

        private void ParseUsbPathName(string pathName)
        {
            // For a path such as "x&ABC123#rest", the text after the last '&' is "ABC123#rest",
            // and splitting on '#' gives "ABC123".
            char[] splitter = { '#' };
            _usbDevicePathName = pathName;

            // If there is no '&', LastIndexOf returns -1, the start index becomes 0, and the whole
            // path is split.
            string serialWinUsb = pathName.Substring(pathName.LastIndexOf("&") + 1);


            string[] results = serialWinUsb.Split(splitter);

            // An empty first piece, as in "x&#rest", marks the device unavailable but keeps the
            // path.
            if (results[0].Length > 0)
            {
                _serialNumber = Resources.UsbPort + " " + results[0];
                _available = true;
            }
            else
            {
                _serialNumber = Resources.UsbDeviceError;
                _available = false;
            }
        }




        /// <summary>
        /// Device availability
        /// </summary>
        public bool Available
        {
            get { return _available; }
            set
            {
                // PropertyChanged is raised only when the value actually changes, so setting the
                // same value again is silent.
                if (value != _available)
                {
                    _available = value;
                    RaisePropertyChanged("Available");
                }
            }
        }

        /// <summary>
        /// Status field is "Connected". Get only, which depends on the Connect and Disconnect
        /// to set the value
        /// </summary>
        public bool Connected
        {
            // There is no setter and no change notification. Only Connect and Disconnect change
            // this value.
            get { return _connected; }
        }
       
        public string SerialNumber
        {
            get { return _serialNumber; }
        }

        public string PathName
        {
            get { return _usbDevicePathName; }
        }

        public int RetryCount
        {
            get { return _retryCount; }
            set
            {
                if (value != _retryCount)
                {
                    _retryCount = value;
                    // Each setter also writes the new value back to JSDDataSource, which the
                    // constructor reads for later devices.
                    JSDDataSource.Instance.UsbDeviceRetry = value;
                    RaisePropertyChanged("RetryCount");
                }
            }
        }

        public int WriteTimeout
        {
            get { return _writeTimeout; }
            set
            {
                if (value != _writeTimeout)
                {
                    _writeTimeout = value;
                    JSDDataSource.Instance.UsbDeviceWriteTimeout = value;
                    RaisePropertyChanged("WriteTimeout");
                }
            }
        }

        public int ReadTimeout
        {
            get { return _readTimeout; }
            set
            {
                if (value != _readTimeout)
                {
                    _readTimeout = value;
                    JSDDataSource.Instance.UsbDeviceReadTimeout = value;
                    RaisePropertyChanged("ReadTimeout");
                }
            }
        }

        public int StatusPollInterval
        {
            get { return _statusPollInterval; }
            set
            {
                if (value != _statusPollInterval)
                {
                    _statusPollInterval = value;
                    JSDDataSource.Instance.UsbStatusPollInterval = value;
                    RaisePropertyChanged("StatusPollInterval");
                }
            }
        }

        public int LevelPollInterval
        {
            get { return _levelPollInterval; }
            set
            {
                if (value != _levelPollInterval)
                {
                    _levelPollInterval = value;
                    JSDDataSource.Instance.UsbLevelPollInterval = value;
                    RaisePropertyChanged("LevelPollInterval");
                }
            }
        }

        public void Connect(Auditorium auditorium)
        {
            bool openResult;

            // A device built from an empty path has no path name. It reports an error and leaves
            // both the connection and the device not connected.
            if (_usbDevicePathName == null)
            {
                auditorium.ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("NoConfiguredUsbDevice"), Resources.cancel, (long)(auditorium.MessageDisplayTime));
                auditorium.Connection.Connected = false;
                _connected = false;
                return;
            }

            // This status message stays up while the open call runs.
            auditorium.ShowStatusMessage(string.Format(JSDDataSource.Instance.resourceManager.GetString("ConnectingUsbDevice"), SerialNumber), Resources.pngConnecting, -1);

            openResult = _WinUsbLibDev.OpenUsbDev(_usbDevicePathName);
            if (!openResult)
            {
                // The handle is closed even when opening fails. _connected is not changed here, so
                // it keeps its previous value.
                _WinUsbLibDev.CloseUsbDev();
                auditorium.Problem = true;
                auditorium.ShowStatusMessage(
                    string.Format(JSDDataSource.Instance.resourceManager.GetString("ConnectUsbDeviceFailed"), SerialNumber)
                    , Resources.cancel
                    , (long)(auditorium.MessageDisplayTime));

                JSDDataSource.Instance.LogSystemMessage(
                    string.Format(JSDDataSource.Instance.resourceManager.GetString("ConnectUsbDeviceFailed"), SerialNumber));
                return;
            }


            _connected = true;

            // The timeouts are passed at this point, so a later change to ReadTimeout or
            // WriteTimeout takes effect only on the next Connect. Read calls also pass ReadTimeout
            // per call.
            _WinUsbLibDev.InitializeDevice((uint)_writeTimeout, (uint)_readTimeout);
            // Stale input is drained before the first command, so the first reply is not mixed
            // with old bytes.
            FlushRx();

            auditorium.Problem = false;
            auditorium.Connection.Connected = true;

            JSDDataSource.Instance.LogSystemMessage(
                string.Format(JSDDataSource.Instance.resourceManager.GetString("ConnectUsbDeviceSuccess"), SerialNumber));

            // The parameter query is posted to the data source's synchronization context rather
            // than run inline, so Connect returns first.
            JSDDataSource.Instance.SyncContext.Post((a) => { auditorium.QueryDeviceParameters(); }, null);

        }

        /// <summary>
        /// Opens the device the same way as the other overload, with no status messages, no logging
        /// and no receive flush.
        /// </summary>
        public void Connect()
        {
            bool openResult;
            openResult = _WinUsbLibDev.OpenUsbDev(_usbDevicePathName);
            if (!openResult)
            {
                _WinUsbLibDev.CloseUsbDev();
                _connected = false;
                return;
            }

            _connected = true;
            _WinUsbLibDev.InitializeDevice((uint)_writeTimeout, (uint)_readTimeout);
        }

        public void Disconnect(Connection con)
        {
            string message;
            if ((_connected))
            {

                // The handle is closed only if this object thinks it is connected and the library
                // does not already report it closed. The flags below are cleared either way.
                if (!_WinUsbLibDev.IsClosedUsbDev) { _WinUsbLibDev.CloseUsbDev(); }

            }
            con.Connected = false;

            _connected = false;
            message = string.Format(Resources.DisconnectUsbDeviceSuccess, SerialNumber);
            JSDDataSource.Instance.LogSystemMessage(message);
        }

        /// <summary>
        /// Closes the handle without any checks and without touching a Connection object or the
        /// log.
        /// </summary>
        public void Disconnect()
        {
            _WinUsbLibDev.CloseUsbDev();
            _connected = false;
        }

        public void Send(string cmd)
        {
            uint wrLen = 0;

            // A write is refused before encoding if the library reports the handle as invalid.
            if (_WinUsbLibDev.IsInValidUsbDev())
            {
                throw new JSDIOException(String.Format(JSD60Lib.Properties.Resources.WriteFailedUsbDeviceNoConnect, SerialNumber));
            }

            byte[] wrbuff = new byte[_readBufferLen];
            // The buffer handed to Write is exactly the UTF-8 bytes of cmd; no terminator is added
            // here.
            wrbuff = System.Text.Encoding.UTF8.GetBytes(cmd);
            try
            {
                bool wr = _WinUsbLibDev.Write(wrbuff, (uint)wrbuff.Length, ref wrLen);
                // A short write, where fewer bytes are reported than were sent, counts as a
                // failure just like a false return.
                if (wr && wrLen == wrbuff.Length)
                    return;
                else
                    throw new JSDIOException(String.Format(JSD60Lib.Properties.Resources.WriteFailedUsbDevice, SerialNumber, ""));
            }
            catch ( JSDIOException e )
            {
                // The failure thrown inside the try is caught here and wrapped again, so its
                // formatted message ends up embedded in this one.
                throw new JSDIOException(String.Format(JSD60Lib.Properties.Resources.WriteFailedUsbDevice, SerialNumber, e.Message));
            }
        }

        public void FlushRx()
        {
            uint rdLen = 0;
            byte[] rdbuff = new byte[_readBufferLen];
            uint rdtr = (uint)rdbuff.Length;
            
            // A single read of up to one buffer. Its result and byte count are discarded.
            _WinUsbLibDev.Read(ref rdbuff, rdtr, ref rdLen, (uint)ReadTimeout);
        }

        public void Read(ref string response)
        {
            if (_WinUsbLibDev.IsInValidUsbDev())
            {
                throw new JSDIOException(String.Format(JSD60Lib.Properties.Resources.ReadFailedUsbDeviceNoConnect, SerialNumber));
            }
            uint lastBytesRead = 0;
            byte[] rdbuff = new byte[_readBufferLen];
            response = "";
            
            // Retries are used up only by failures that raise JSDIOException. A successful read of
            // zero bytes loops again without using a retry.
            int retries = _retryCount;      // Allow multiple tries to receive response

            while (retries > 0)
            {
                try
                {
                    uint offset = 0;
                    uint rdLen = 0;
                    // The requested length shrinks by the bytes already received. For example,
                    // with a 512-byte buffer and a first chunk of 100 bytes, the next read asks
                    // for 412.
                    uint rdtr = (uint)rdbuff.Length - lastBytesRead;
                    bool rd = false;

                    rd = _WinUsbLibDev.Read(ref rdbuff, rdtr, ref rdLen, (uint)ReadTimeout);

                    if (rd)
                    {
                        if( rdLen < 1 )
                        {
                            continue;
                        }
                        lastBytesRead += rdLen;
                       
                        // Each read fills the buffer from index 0, so every chunk is decoded on its
                        // own and appended. A reply is complete only when the last byte of a chunk
                        // is a carriage return (0x0D), so the response includes the trailing "\r".
                        if ( (byte)rdbuff.GetValue(rdLen - 1) == 0x0D )
                        {
                            response += System.Text.Encoding.UTF8.GetString(rdbuff, 0, (int)rdLen);
                            break;
                        }
                        else
                        {
                            response += System.Text.Encoding.UTF8.GetString(rdbuff, (int)offset, (int)rdLen);
                            offset = rdLen - 1;
                        }
                    }
                    else
                        throw new JSDIOException(String.Format(JSD60Lib.Properties.Resources.ReadFailedUsbDevice, SerialNumber, ""));
                }
                catch (JSDIOException e)
                {
                    // Once the retry count reaches zero, the last failure is thrown again with the
                    // serial and the inner message.
                    retries--;
                    if( retries < 1 )
                        throw new JSDIOException(String.Format(JSD60Lib.Properties.Resources.ReadFailedUsbDevice, SerialNumber, e.Message));
                }
            }

            // This check guards the contract that callers always get a response ending in "\r".
            if (!response.EndsWith("\r"))
                throw new JSDIOException(String.Format(JSD60Lib.Properties.Resources.ReadFailedUsbDeviceNoResponse, SerialNumber));
        }

        //Debug-Function
        [Conditional("DEBUG")]
        private void DumpResponse(string response)
        {
            Console.WriteLine(response);
        }

        /// <summary>
        /// Makes one read attempt with ReadTimeout and returns the byte count rather than throwing
        /// on read errors.
        /// </summary>
        public int ReadNonBlocking(ref string response)
        {
            uint rdLen = 0;
            if (_WinUsbLibDev.IsInValidUsbDev())
            {
                throw new JSDIOException(String.Format(JSD60Lib.Properties.Resources.ReadFailedUsbDeviceNoConnect, SerialNumber));
            }
            byte[] rdbuff = new byte[_readBufferLen];
            response = "";
            try
            {
                uint rdtr = (uint)rdbuff.Length;
                bool rd;

                rd = _WinUsbLibDev.Read(ref rdbuff, rdtr, ref rdLen, (uint)ReadTimeout);

                // A read of one byte or less leaves response empty but still returns that count.
                // Trailing carriage returns are trimmed from longer replies.
                if (rd && rdLen > 1)
                {
                    response = System.Text.Encoding.UTF8.GetString(rdbuff, 0, (int)rdLen).TrimEnd(new char[]{'\r'});
                }
            }
            catch
            {
                // Any exception, not only JSDIOException, is swallowed and reported as zero bytes
                // read.
                rdLen = 0;
            }

            return (int)rdLen;

        }
              
        /// <summary>
        /// Has no body. Draining pending input is done by FlushRx.
        /// </summary>
        public void Flush()
        {
        }

    }

    public class CompareUsbDevices : EqualityComparer<UsbDevice>
    {
        /// <summary>
        /// The devices are equal when their display serial strings match exactly, case included.
        /// </summary>
        public override bool Equals(UsbDevice x, UsbDevice y)
        {
            return x.SerialNumber == y.SerialNumber;
        }

        public override int GetHashCode(UsbDevice obj)
        {
            // The hash is based on the lower-cased ToString text of the device.
            return obj.ToString().ToLower().GetHashCode();
        }
    }


}
