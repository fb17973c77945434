/*
 * Downloads a unit's event log, stored as a ring of 15360 numbered slots, by sending one log_read
 * command per slot over the auditorium's connection and walking backwards from the newest slot.
 * DownloadLatest and DownLoadAll clear the log and fill shared fields with the start slot, the
 * stop slot and the progress step per record. DownloadLog then hands these fields to a worker
 * thread, which reads the records, reports progress on the UI sync context and finally swaps its
 * list into _unitLogRecords. That list is newest first; ShowLog and SaveUnitLog print it oldest
 * first, each time shown as UTC, unit zone time and client local time. Status polling is off while
 * a download or save talks to the unit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading;

namespace JSD60Lib.Model
{
    public class UnitLog : BindableObject
    {
        #region variables
        /// <summary>
        /// Number of slots in the unit's log ring; slot indexes run from 0 to 15359 and the walk
        /// wraps from 0 back to the top.
        /// </summary>
        private const int _dlLogSize = 15360;
        private const int _numOfLatest = 100;
        /// <summary>
        /// Progress is pushed to the UI only when its truncated value is a multiple of this.
        /// </summary>
        public const uint _progUpdateRate = 5;

        private Auditorium _auditorium;

        public ObservableCollection<string> _unitMsgLog;
        public List<UnitLogRecord> _unitLogRecords;
        private AutoResetEvent _logThreadTerminate;
        /// <summary>
        /// Slot of the newest record, where the backward walk starts.
        /// </summary>
        public int _dlStart;
        /// <summary>
        /// Stop slot: the walk ends on reaching it, so this slot itself is never read.
        /// </summary>
        public int _dlEnd;
        public int _dlNumRec;
        public int nLastRecNum;
        /// <summary>
        /// Amount added to the progress value for each record read, chosen so a full walk ends near
        /// 100.
        /// </summary>
        public double _progRate;
        private Mutex _downloadMutex;
        private AutoResetEvent _downloadStart;
        private double _logDownloadProgress;
        /// <summary>
        /// Seconds added to a record's UTC time to get the unit's own zone time, read by
        /// GetJsdTimeZoneOffset.
        /// </summary>
        private int _unitTimeZoneOffset;
        private string _unitTimeZoneName;
        #endregion variables
        public UnitLog(Auditorium auditorium)
        {
            _auditorium = auditorium;
            _unitLogRecords = new List<UnitLogRecord>();
            LogDownloadProgress = 0;
            _unitTimeZoneOffset = 0;
            // Until the unit reports its zone, times are shown with a zero offset under the name
            // UTC.
            _unitTimeZoneName = "UTC";

        }

        public void DownloadLatest()
        {
            ClearUnitLog();
            // Example with 100 latest: if the newest slot is 250, the stop slot is 150, so slots
            // 250 down to 151 are read, 100 records.
            _dlStart = _dlNumRec = GetCurrentRecordNumber();
            
            if (_dlStart >= _numOfLatest)
            {
                _dlEnd = _dlStart - _numOfLatest;
            }
            else
            {
                // Too few slots below the newest, so the rest wrap to the top. Example: newest 30
                // gives 70, then 15360 - 70 = 15290; slots 30 to 0 (31 records) and 15359 to 15291
                // (69) make 100.
                _dlEnd = _numOfLatest - _dlStart;
                _dlEnd = _dlLogSize - _dlEnd;
            }
            // One point per record, so 100 records take the progress to 100.
            _progRate = 1.0;
            DownloadLog();
        }

        public void DownLoadAll()
        {
            ClearUnitLog();
            UnitLogRecord lr = new UnitLogRecord();
            _dlStart = _dlNumRec = GetCurrentRecordNumber();
            _dlEnd = _dlStart + 1;
            if (_dlEnd >= _dlLogSize)
            {
                _dlEnd = 0;
            }

            // The slot just above the newest shows whether the ring has wrapped: if it holds a
            // record, older entries sit above the newest one.
            lr = GetRecord(_dlEnd);
            if (lr.RecordNum == -1)
            {
                // Slot above the newest is empty; the top slot tells apart a ring that wrapped
                // before (top filled) from one that never wrapped.
                lr = GetRecord(_dlLogSize - 1);
                if (lr.RecordNum > -1)
                {
                    // Wrapped ring: the walk goes round to the slot just above the newest, so up
                    // to 15359 slots are read and progress is spread over the whole ring.
                    _dlEnd = (_dlStart + 1) % _dlLogSize;
                    _progRate = 100.0 / (double)_dlLogSize;
                }
                else
                {
                    // The ring has never wrapped, so the walk goes from the newest record down to
                    // slot 0 and ends at the empty top slot. Progress is scaled by the number of
                    // used slots, so a full pass reaches about 100.
                    _dlEnd = _dlLogSize - 1;
                    _progRate = 100.0 / (double)_dlStart;
                }

            }
            else
            {
                // Slot above the newest holds a record, so the ring is full; the walk goes all the
                // way round and stops before that slot.
                _dlEnd = (_dlStart + 1) % _dlLogSize;
                _progRate = 100.0 / (double)_dlLogSize;
            }
            DownloadLog();

        }

        public void SaveUnitLog(string _fileName)
        {
            if (_fileName != null)
            {
                // Polling is stopped so status requests don't mix with the time request that
                // GetUnitInfo sends.
                _auditorium.Connection.PollStatus = false;
               if (File.Exists(_fileName))
               {
                    File.Delete(_fileName);
                }
		
		 // The file was deleted just above, so Append here starts a new file.
		 using (FileStream _respFile = new FileStream(_fileName, FileMode.Append, FileAccess.Write))
                {
                    string hdrMsg = GetUnitInfo();
                    Encoding enc = Encoding.ASCII;
                    byte[] data = enc.GetBytes(hdrMsg);
                    _respFile.Write(data, 0, data.Length);

                    if (_unitLogRecords.Count > 0)
                    {
                        DateTime _date;
                        // Records are newest first in the list, so walking from the end writes the
                        // oldest record first.
                        for (int i = _unitLogRecords.Count -1; i > -1; i--)
                        {
                            _date = ConvertToDateTime(_unitLogRecords[i].Time);

                            // Unit zone time: the offset is in seconds and is added before
                            // conversion, e.g. an offset of 3600 shows one hour later than UTC.
                            DateTime _jsd = ConvertToDateTime(_unitLogRecords[i].Time + _unitTimeZoneOffset);

                            // The DateTime built from the epoch has no kind, so ToLocalTime treats
                            // it as UTC and shifts it to the client's zone.
                            DateTime _local = _date.ToLocalTime();
                        
                            // One tab-separated row: record number, UTC time, unit zone time,
                            // client time, then source, text and extra text, ended by CRLF.
                            hdrMsg = _unitLogRecords[i].RecordNum.ToString() + '\t' + _date.Month + '/' + _date.Day + '/' + _date.Year + ' ' + _date.TimeOfDay + '\t' +
                                 _jsd.Month + '/' + _jsd.Day + '/' + _jsd.Year + ' ' + _jsd.TimeOfDay + '\t' +
                                 _local.Month + '/' + _local.Day + '/' + _local.Year + ' ' + _local.TimeOfDay + '\t' +
                                 _unitLogRecords[i].Source + "\t" + _unitLogRecords[i].Text + "\t" + _unitLogRecords[i].ExtText + "\r\n";

                            data = enc.GetBytes(hdrMsg);
                            _respFile.Write(data, 0, data.Length);
                        }
                    }
                    else
                    {
                        LogDownloadMessage(Properties.Resources.Download_Msg_LogEmpty);
                    }
                    _respFile.Close();
                }
                _auditorium.Connection.PollStatus = true;
            }
            else
            {
                _auditorium.ShowStatusMessage(Properties.Resources.FileCreationError, Properties.Resources.cancel, (Int64)_auditorium.MessageDisplayTime);
            }
        }

        public void ClearUnitLog()
        {
            if (_unitMsgLog != null)
            {
                _unitMsgLog.Clear();
            }
            
            // Progress is cleared and announced here because the LogDownloadProgress setter does
            // not raise a change itself.
            _unitLogRecords.Clear();
            LogDownloadProgress = 0.0;
            RaisePropertyChanged("LogDownloadProgress");
        }

        public void CancelUnitLog()
        {
            // The worker polls this event once per record, so the record being read when it is set
            // is still kept.
            _logThreadTerminate.Set();
        }

        public void DownloadLog()
        {
            _auditorium.ShowAuditoriumMessage(Properties.Resources.DownloadMsg_Download_In_Process, null, -1, true, JSDDataSource.Instance.resourceManager.GetString("Downlaod_Log_Cancel"));
            // The zone offset and name are read on the calling thread before the worker starts,
            // because ShowLog and the heading use them.
            GetJsdTimeZoneOffset();

            if (_downloadMutex == null)
            {
                _downloadMutex = new Mutex();
            }

            if (_downloadStart == null)
            {
                _downloadStart = new AutoResetEvent(false);
            }

            // Only one download runs at a time: the worker holds this mutex for the whole
            // download, so a second call fails to get it within 100 ms.
            if (_downloadMutex.WaitOne(100))
            {
                _auditorium.Connection.PollStatus = false;

                _logThreadTerminate = new AutoResetEvent(false);

                Thread logThread = new Thread(new ThreadStart(doDownloadLog));
                logThread.Name = "Download Log";
                logThread.Start();
                // Holds the mutex until the worker has started; the worker then blocks on the
                // mutex until the release below and keeps it until it finishes.
                _downloadStart.WaitOne();

                // The mutex belongs to the thread that took it, so the caller must release its
                // hold here before the worker can take its own.
                _downloadMutex.ReleaseMutex();
            }
            else
            {
                _auditorium.HideAuditoriumMessage();
                LogDownloadMessage(Properties.Resources.OperationAlreadyInProgress);
            }
        }

        private void doDownloadLog()
        {
            bool bDownFlag = true;
            int nCurrentRec = 0;
            int nLogEnd = 0;
            int nLogSize = 0;
            double dProgress = 0.0;
            double dProgRate = 1.0;
            UnitLogRecord newRec;
            List<UnitLogRecord> unitLog = new List<UnitLogRecord>();
            string logDownloadStatus = "";
            // Signalled before any Send, so a caller blocked on this event is free again before
            // the worker needs the UI context.
            _downloadStart.Set();
            _downloadMutex.WaitOne();

            // Shared fields are copied on the UI context so the walk uses one consistent set of
            // start, stop and step values.
            JSDDataSource.Instance.SyncContext.Send(delegate
            {
                nCurrentRec = _dlStart;
                nLogEnd = _dlEnd;
                nLogSize = _dlLogSize;
                dProgRate = _progRate;
                LogDownloadProgress = 1;
                RaisePropertyChanged("LogDownloadProgress");
            }, null);
            JSDDataSource.Instance.SyncContext.Send(delegate
            {
                string timeZone = GetTimeZoneName();
                logDownloadStatus = string.Format(Properties.Resources.UnitLogHeading, _unitTimeZoneName, timeZone);
                LogDownloadMessage(logDownloadStatus);
            }, null);
            do
            {
                // A slot with no record ends the walk early, e.g. the empty top slot of a ring
                // that never wrapped.
                newRec = GetRecord(nCurrentRec);
                if (newRec.RecordNum == -1)
                {
                    // log record is NOT available
                    break;
                }

                unitLog.Add(newRec);

                dProgress += dProgRate;
                // With a step of 1 this fires at 5, 10, 15 and so on; with a small step the
                // truncated value stays 0 for many records, and each of them fires.
                if ((uint)dProgress % _progUpdateRate == 0)
                {
                    JSDDataSource.Instance.SyncContext.Send(delegate
                    {
                        LogDownloadProgress = dProgress;
                        RaisePropertyChanged("LogDownloadProgress");
                    }, null);
                }

                // if user cancel the process
                if (_logThreadTerminate.WaitOne(0) == true)
                {
                    bDownFlag = false;
                }
                // Walk backwards from newest to oldest, wrapping from slot 0 to the top slot.
                nCurrentRec--;
                if (nCurrentRec == -1)
                {
                    nCurrentRec = nLogSize - 1;
                }
            } while (nCurrentRec != nLogEnd && bDownFlag != false);

            if (bDownFlag == true)
            {
                logDownloadStatus = "-- " + Properties.Resources.DownloadMsg_DownloadComplete + "--";
            }
            else
            {
                logDownloadStatus = "-- " + Properties.Resources.DownloadMsg_DownloadCancel + "--";
            }

            JSDDataSource.Instance.SyncContext.Send(delegate
            {
                // The whole list is replaced at once on the UI context, so readers never see a
                // half-filled list.
                _unitLogRecords = unitLog;
                LogDownloadProgress = 0;
                RaisePropertyChanged("LogDownloadProgress");
                ShowLog(logDownloadStatus);
                _auditorium.HideAuditoriumMessage();
                _auditorium.Connection.PollStatus = true;
            }, null);
            // Releases the hold taken at the start, letting a new download begin.
            _downloadMutex.ReleaseMutex();
        }

        private int GetCurrentRecordNumber()
        {
            JSDCommand cmd;
            string jsdCmd = "jsd60.sys.log_read";
            cmd = new JSDCommand(_auditorium.Connection, jsdCmd);
            cmd.ShouldRetryRead = true;
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            // No response, no fields or a value that does not parse all give slot 0.
            if (!cmd.WaitForResponse())
            {
                return 0;
            }
            if (cmd.Result.Count == 0)
            {
                return 0;
            }
            var currentRecord = 0;
            int.TryParse(cmd.Result[0].Trim(), out currentRecord);
            return currentRecord;
        }
       
        /// <summary>
        /// Reads one slot. RecordNum is -1 when the unit does not answer, sends fewer than three
        /// fields, or sends a time field of two characters or less; otherwise it is the slot
        /// number.
        /// </summary>
        public UnitLogRecord GetRecord(int nRec)
        {
            UnitLogRecord record = new UnitLogRecord();
            record.RecordNum = -1;
            String sRecNum = nRec.ToString();

            JSDCommand cmd;
            string jsdCmd = "jsd60.sys.log_read" + '\t' + sRecNum;
            cmd = new JSDCommand(_auditorium.Connection, jsdCmd);
            cmd.ShouldRetryRead = true;
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (!cmd.WaitForResponse())
            {
                record.RecordNum = -1;
                return record;
            }
            if (cmd.Result.Count < 3)
            {
                return record;
            }
            try
            {
                record.RecordNum = nRec;
                if (cmd.Result[0].Length <= 2)
                {
                    record.RecordNum = -1;
                    record.Source = "None";
                    record.Text = "None";
                    return record;
                }

                // Time is seconds since 1 January 1970 in UTC; a value that does not parse leaves
                // it 0.
                double.TryParse(cmd.Result[0].Trim(), out record.Time);

                record.Source = cmd.Result[1];
                record.Text = cmd.Result[2];

                
                // Extra text is taken only when exactly four fields come back.
                if (cmd.Result.Count == 4)
                {
                    record.ExtText = cmd.Result[3];
                }

                return record;
            }
            catch (FormatException)
            {
                record.RecordNum = -1;
                return record;
            }
        }

        public int GetUnitUtcTime()
        {
            int utcTime;
            JSDCommand cmd;
            string jsdCmd = "jsd60.sys.time";
            cmd = new JSDCommand(_auditorium.Connection, jsdCmd);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (!cmd.WaitForResponse())
            {
                utcTime = 0;
            }
            // Gives 0 when the reply has no fields.
            if (cmd.Result.Count == 0)
            {
                utcTime = 0;
            }
            else
            {
                int.TryParse(cmd.Result[0].Trim(), out utcTime);
            }
            return utcTime; //unit in format of UTC time in seconds, as of 1/1/1970
        }

        private void LogMessage(UnitLogRecord newRec)
        {
            _unitLogRecords.Add(new UnitLogRecord(newRec));
        }

        /// <summary>
        /// Prints the records oldest first into the message log, each number padded to five digits,
        /// then the given status line; an empty list prints only the empty-log message.
        /// </summary>
        private void ShowLog(String status)
        {
            if (_unitLogRecords.Count > 0)
            {
                DateTime _date;

                for (int i = _unitLogRecords.Count - 1; i > -1; i--)
                {
                    _date = ConvertToDateTime(_unitLogRecords[i].Time);

                    DateTime _jsd = ConvertToDateTime(_unitLogRecords[i].Time + _unitTimeZoneOffset);
                    DateTime _local = _date.ToLocalTime();

                    string msg = new string(' ', 256);

                    msg = _unitLogRecords[i].RecordNum.ToString("D5") + ": " + _date.Month + "/" + _date.Day + "/" + _date.Year + " " + _date.TimeOfDay + " - " +
                         _jsd.Month + "/" + _jsd.Day + "/" + _jsd.Year + " " + _jsd.TimeOfDay + " - " +
                         _local.Month + "/" + _local.Day + "/" + _local.Year + " " + _local.TimeOfDay + " : " +
                         _unitLogRecords[i].Source + ", " + _unitLogRecords[i].Text + ", " + _unitLogRecords[i].ExtText;
                    LogDownloadMessage(msg);
                }
                LogDownloadMessage(status);
            }
            else
            {
                LogDownloadMessage(Properties.Resources.Download_Msg_LogEmpty);
            }
        }

        /// <summary>
        /// Builds the file header: a title, host name, serial number and IP address, a column
        /// heading with the unit and client zone names, then a row with the unit's current time in
        /// the same three forms as the record rows.
        /// </summary>
        private string GetUnitInfo()
        {
            var unitUtcTime = GetUnitUtcTime();
            var utcTime = ConvertToDateTime(unitUtcTime);
            var referenceTime = ConvertToDateTime(unitUtcTime + _unitTimeZoneOffset);
            var clientLocalTime = utcTime.ToLocalTime();
            string hdrMsg = "\t\t\t" + string.Format(JSDDataSource.Instance.resourceManager.GetString("UnitLogFileTitle") + "\r\n");

            hdrMsg += string.Format(JSDDataSource.Instance.resourceManager.GetString("UnitLogInfo"), _auditorium.Config.NetworkInfo.HostName, _auditorium.ComponentInfo.JSDSerialNumber, 
                _auditorium.Config.NetworkInfo.IPAddress) + "\r\n" ;

            string localTimeZone = GetTimeZoneName();
            hdrMsg += string.Format(JSDDataSource.Instance.resourceManager.GetString("UnitLogInfoHeading"), '\t', '\t', _unitTimeZoneName, '\t', localTimeZone, '\t') + "\r\n";

            hdrMsg += "-----" + '\t' +
                utcTime.Month + '/' + utcTime.Day + '/' + utcTime.Year + ' ' + utcTime.TimeOfDay + '\t' + 
                referenceTime.Month + '/' + referenceTime.Day + '/' + referenceTime.Year + ' ' + referenceTime.TimeOfDay + '\t' +
                clientLocalTime.Month + '/' + clientLocalTime.Day + '/' + clientLocalTime.Year + ' ' + clientLocalTime.TimeOfDay + "\r\n";
            return hdrMsg;
        }

        private void GetJsdTimeZoneOffset()
        {
            JSDCommand cmd;
            string jsdCmd = "jsd60.sys.tz";
            cmd = new JSDCommand(_auditorium.Connection, jsdCmd);
            
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);

            if (!cmd.WaitForResponse())
            {
                _unitTimeZoneOffset = 0;
            }
            // A reply with fewer than four fields resets both offset and name to UTC.
            if (cmd.Result.Count < 4)
            {
                _unitTimeZoneOffset = 0;
                _unitTimeZoneName = "UTC";
                return;
            }
            // Fields are offset in seconds, daylight flag, standard name and daylight name; the
            // name matching the flag is used.
            int.TryParse(cmd.Result[0].Trim(), out _unitTimeZoneOffset);
            int DstFlag;
            int.TryParse(cmd.Result[1].Trim(), out DstFlag);

            if (cmd.Result[2] != null && cmd.Result[3] != null)
            {
                if (DstFlag == 0)
                {
                    _unitTimeZoneName = cmd.Result[2];
                }
                else
                {
                    _unitTimeZoneName = cmd.Result[3];
                }
            }
        }

        /// <summary>
        /// Shortens the client's zone name to the first letter of each word, skipping words that
        /// start with a parenthesis, e.g. Pacific Standard Time gives PST.
        /// </summary>
        private string GetTimeZoneName()
        {
            string fullName;
            TimeZone localZone = TimeZone.CurrentTimeZone;
            DateTime date = DateTime.Now;
            if (localZone.IsDaylightSavingTime(date))
            {
                fullName = localZone.DaylightName;
            }
            else
            {
                fullName = localZone.StandardName;
            }
            string[] words = fullName.Split(new char[] { ' ' });
            string initials = string.Empty;

            foreach (string s in words)
            {
                if (s[0] != '(')
                {
                    initials += s[0];
                }
            }
            return initials;
        }

        private DateTime ConvertToDateTime(double unixTime)
        {
            DateTime dt;
            // Negative times are clamped to the epoch itself.
            if (unixTime < 0)
            {
              dt = new DateTime(1970, 1, 1).AddHours(0).AddMinutes(0).AddSeconds(0);
            }
            else
            {
                dt = new DateTime(1970, 1, 1).AddHours(0).AddMinutes(0).AddSeconds(0).AddSeconds(unixTime);
            }
            return dt;
        }

        private double ConvertToUnixTime(DateTime dt)
        {
            // Inverse of ConvertToDateTime; dates before 1970 give negative seconds.
            DateTime dtUnix = new DateTime(1970, 1, 1, 0, 0, 0);
            TimeSpan toNow = dt.Subtract(dtUnix);
            return toNow.TotalSeconds;
        }

        public void LogDownloadMessage(string message)
        {
            UnitMsgLog.Add(message);
        }

        #region Property and Field

        public ObservableCollection<string> UnitMsgLog
        {
            get
            {
                // The collection is created on first use, so ClearUnitLog must allow it to be
                // still null.
                return _unitMsgLog ?? (_unitMsgLog = new ObservableCollection<string>());
            }
        }

        /// <summary>
        /// The setter raises no change notice; each caller calls
        /// RaisePropertyChanged("LogDownloadProgress") after setting it.
        /// </summary>
        public double LogDownloadProgress
        {
            get { return _logDownloadProgress; }
            set { _logDownloadProgress = value; }
        }

        #endregion Property and Field
    }

    /// <summary>
    /// One log entry. RecordNum of -1 marks an empty or unreadable slot, and Time holds seconds
    /// since 1970 in UTC.
    /// </summary>
    public class UnitLogRecord
    {
        public int RecordNum;
        public double Time;
        public string Source;
        public string Text; 
        public string ExtText;
        
        public UnitLogRecord()
        {
        }
        /// <summary>
        /// Copies every field into a new record so the stored entry is a separate object from the
        /// source record.
        /// </summary>
        public UnitLogRecord(UnitLogRecord lr)
        {
            RecordNum = lr.RecordNum;
            Time = lr.Time;
            Source = lr.Source;
            Text = lr.Text;
            ExtText = lr.ExtText;

        }
    }
}
