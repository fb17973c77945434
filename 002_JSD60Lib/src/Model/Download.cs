using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace JSD60Lib.Model
{
    /// <summary>
    /// Firmware update of one auditorium's unit from a hex file.
    /// </summary>
    public class Download : BindableObject
    {
        private Auditorium _auditorium;
        private string _targetDevice;
        private string _lastFilePath;
        private List<string> _records;
        private Mutex _downloadMutex;
        private AutoResetEvent _downloadStart;

        public Download(Auditorium auditorium)
        {
            _auditorium = auditorium;
        }

        public string TargetDevice
        {
            get { return _targetDevice; }
            set { _targetDevice = value; RaisePropertyChanged("TargetDevice"); }
        }

        /// <summary>
        /// Folder of the last hex file read, where the browse dialog reopens.
        /// </summary>
        public string LastFilePath
        {
            get { return _lastFilePath; }
        }

        /// <summary>
        /// Keeps the file's records for LoadFirmware. A refused file leaves no records, so a
        /// download that follows sends nothing and reports a failure.
        /// </summary>
        public void Load(string file)
        {
            _records = null;
            try
            {
                _records = ReadHexFile(file);
                _lastFilePath = Path.GetDirectoryName(file);
                RaisePropertyChanged("LastFilePath");
                _auditorium.ShowStatusMessage(Properties.Resources.DownloadMsg_HexFileRead, Properties.Resources.icchip, _auditorium.MessageDisplayTime);
            }
            catch (Exception)
            {
                _auditorium.ShowStatusMessage(Properties.Resources.DownloadErrorMsg, Properties.Resources.cancel, _auditorium.MessageDisplayTime);
            }
        }

        /// <summary>
        /// Returns the Intel HEX records of the file, e.g. ":0300300002337A1E", blank lines
        /// skipped. Throws FormatException on a line that is not a record (":" then hex byte
        /// pairs: count, address (2), type, count data bytes, checksum) or whose bytes do not sum
        /// to 0 modulo 256, and when the file holds no record at all.
        /// </summary>
        internal static List<string> ReadHexFile(string file)
        {
            List<string> records = new List<string>();
            foreach (string line in File.ReadAllLines(file))
            {
                string record = line.Trim();
                if (record.Length == 0)
                    continue;
                if (record[0] != ':')
                    throw new FormatException(record);
                // Throws FormatException itself on an odd length or a non-hex digit.
                byte[] bytes = Convert.FromHexString(record.Substring(1));
                if (bytes.Length < 5 || bytes.Length != bytes[0] + 5)
                    throw new FormatException(record);
                int sum = 0;
                foreach (byte b in bytes)
                    sum += b;
                if ((sum & 0xFF) != 0)
                    throw new FormatException(record);
                records.Add(record);
            }
            if (records.Count == 0)
                throw new FormatException(file);
            return records;
        }

        /// <summary>
        /// Sends the records read by Load to the target device on a worker thread, one command
        /// each, in file order, e.g. "jsd60.dsp.download\t:0300300002337A1E\r". Polling is paused
        /// meanwhile. A second call while a download runs reports that one is in progress.
        /// </summary>
        public void LoadFirmware()
        {
            if (!_auditorium.Connection.Connected)
            {
                _auditorium.ShowStatusMessage(Properties.Resources.DownloadFailNotConnected, Properties.Resources.cancel, _auditorium.MessageDisplayTime);
                return;
            }

            if (_downloadMutex == null)
            {
                _downloadMutex = new Mutex();
            }
            if (_downloadStart == null)
            {
                _downloadStart = new AutoResetEvent(false);
            }

            // The running download thread holds the mutex until it ends.
            if (_downloadMutex.WaitOne(100))
            {
                _auditorium.Connection.PollStatus = false;
                _auditorium.ShowStatusMessage(Properties.Resources.DownloadMsg_DownloadingFile, Properties.Resources.icchip, -1);

                Thread downloadThread = new Thread(new ThreadStart(doDownloadFirmware));
                downloadThread.Name = "Download Firmware";
                downloadThread.Start();
                // wait until thread actually starts, then let it take the mutex
                _downloadStart.WaitOne();
                _downloadMutex.ReleaseMutex();
            }
            else
            {
                _auditorium.ShowStatusMessage(Properties.Resources.DownloadMsg_Download_In_Process, Properties.Resources.icchip, _auditorium.MessageDisplayTime);
            }
        }

        /// <summary>
        /// Stops at the first command that fails; no records (nothing loaded) counts as a failure.
        /// </summary>
        private void doDownloadFirmware()
        {
            _downloadStart.Set();
            _downloadMutex.WaitOne();

            // A Load or a new target during the download does not change what is sent, nor where.
            List<string> records = _records;
            string target = _targetDevice;
            bool sent = records != null;
            for (int i = 0; sent && i < records.Count; i++)
            {
                JSDCommand cmd = new JSDCommand(_auditorium.Connection, "jsd60." + target + ".download" + '\t' + records[i]);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                sent = cmd.WaitForResponse();
            }

            JSDDataSource.Instance.SyncContext.Post(delegate
            {
                _auditorium.Connection.PollStatus = true;
                if (sent)
                {
                    _auditorium.ShowStatusMessage(Properties.Resources.DownloadMsg_DownloadComplete, Properties.Resources.icchip, _auditorium.MessageDisplayTime);
                }
                else
                {
                    _auditorium.ShowStatusMessage(Properties.Resources.SendDownloadOperationFailed, Properties.Resources.cancel, _auditorium.MessageDisplayTime);
                }
            }, null);

            _downloadMutex.ReleaseMutex();
        }
    }
}
