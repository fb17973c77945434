/*
 * Holds diagnostic state for one Auditorium. A one-second timer copies counters from the shared
 * IOCP dispatcher into change-notifying properties. StartLogging and StopLogging attach and detach
 * a trace listener that writes to a file, and SendCommand pushes a raw command line through the
 * auditorium's connection and formats the reply as one tab-separated line. StopLogging uses the
 * listener and stream that StartLogging creates, so StartLogging must run first. The timer starts
 * in the constructor and is only halted by the finalizer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace JSD60Lib.Model
{
    public class Diagnostics : BindableObject
    {
        private Auditorium _auditorium;
        private bool _loggingEnabled;
        private Stream _logFile;
        private TextWriterTraceListener _traceListener;
        private Timer _performanceCtrs;
        private long _activeThreads;
        private long _commandsQueued;
        private long _commandsDispatched;
        private long _ioQueueBacklogMax;
        private long _ioQueueBacklog;

        public Diagnostics(Auditorium auditorium)
        {
            _auditorium = auditorium;
            // System.Threading.Timer fires first after one second and then every second, on a
            // thread-pool thread, so the counter properties and their PropertyChanged events are
            // raised off the caller's thread.
            _performanceCtrs = new Timer(TimerCallback, null, 1000, 1000);
        }
        ~Diagnostics()
        {
            // Change(-1, -1) disables further callbacks; the timer object itself is not disposed
            // here.
            _performanceCtrs.Change(-1, -1);
        }

        public void SendCommand(string str, ref string resp)
        {
            if (_auditorium.Connection.Connected)
            {
                // A ten-second read timeout applies to this one exchange only and is put back by
                // RestoreReadTimeout once the reply string has been built.
                _auditorium.Connection.SetReadTimeout(10000);
                JSDCommand cmd = new JSDCommand(this._auditorium.Connection, str);
                cmd.ShouldRetryRead = true;
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                string retVal = "";

                // Any failed wait is reported to the caller as "Syntax Error", whatever the cause
                // of the failure.
                if (!cmd.WaitForResponse())
                    retVal = "Syntax Error\r\n";
                else
                {
                    // Each result item gets a trailing tab, then the trim drops the last tab and
                    // any trailing carriage returns. For example, {"a", "b"} becomes "a\tb\t",
                    // then "a\tb", then "a\tb\r\n". An empty result yields just "\r\n".
                    foreach (string s in cmd.Result)
                    {
                        retVal += s + '\t';
                    }
                    retVal = retVal.TrimEnd('\r', '\t');
                    retVal += "\r\n";
                }

                _auditorium.Connection.RestoreReadTimeout();
                resp = retVal;
            }
            else
                resp = "Not Connected\r\n";
        }


        public bool StartLogging(string path)
        {
            try
            {
                // File.Create overwrites an existing file. Any failure here or while registering
                // the listener returns false and leaves LoggingEnabled unchanged.
                _logFile = File.Create(path);
                _traceListener = new TextWriterTraceListener(_logFile);
                Trace.Listeners.Add(_traceListener);

                LoggingEnabled = true;
            }
            catch
            {
                return false;
            }
            return true;
        }

        public void StopLogging()
        {
            try
            {
                // The listener's buffered lines are flushed, then the stream is closed before the
                // listener is removed; if Close throws, the rest is skipped silently and logging
                // still reads as enabled.
                _traceListener.Flush();
                _logFile.Close();
                Trace.Listeners.Remove(_traceListener);
                _traceListener = null;
                _logFile = null;

                LoggingEnabled = false;
            }
            catch
            {
            }
        }

        public bool LoggingEnabled
        {
            get { return _loggingEnabled; }
            private set
            {
                // LoggingNotEnabled is derived from the same field, so both names are raised
                // together to keep bindings on either one in step.
                if (value != _loggingEnabled)
                {
                    _loggingEnabled = value;
                    RaisePropertyChanged("LoggingEnabled");
                    RaisePropertyChanged("LoggingNotEnabled");
                }
            }
        }

        public bool LoggingNotEnabled
        {
            get { return !_loggingEnabled; }
        }


        private void TimerCallback(Object state)
        {
            // Each setter raises PropertyChanged only when its value differs, so a tick with no
            // change in the dispatcher's counters notifies nothing.
            ActiveThreads = JSDDataSource.Instance.IOCP.ActiveThreads;
            CommandsQueued = JSDDataSource.Instance.IOCP.CommandsQueued;
            CommandsDispatched = JSDDataSource.Instance.IOCP.CommandsDispatched;
            IOQueueBacklog = JSDDataSource.Instance.IOCP.IOBacklog;
            IOQueueBacklogMax = JSDDataSource.Instance.IOCP.IOBacklogMax;
        }


        public long ActiveThreads
        {
            get { return _activeThreads; }
            private set
            {
                if (value != _activeThreads)
                {
                    _activeThreads = value;
                    RaisePropertyChanged("ActiveThreads");
                }
            }
        }
        public long CommandsQueued
        {
            get { return _commandsQueued; }
            private set
            {
                if (value != _commandsQueued)
                {
                    _commandsQueued = value;
                    RaisePropertyChanged("CommandsQueued");
                }
            }
        }
        public long CommandsDispatched
        {
            get { return _commandsDispatched; }
            private set
            {
                if (value != _commandsDispatched)
                {
                    _commandsDispatched = value;
                    RaisePropertyChanged("CommandsDispatched");
                }
            }
        }
        public long IOQueueBacklogMax
        {
            get { return _ioQueueBacklogMax; }
            private set
            {
                if (value != _ioQueueBacklogMax)
                {
                    _ioQueueBacklogMax = value;
                    RaisePropertyChanged("IOQueueBacklogMax");
                }
            }
        }
        public long IOQueueBacklog
        {
            get { return _ioQueueBacklog; }
            private set
            {
                if (value != _ioQueueBacklog)
                {
                    _ioQueueBacklog = value;
                    RaisePropertyChanged("IOQueueBacklog");
                }
            }
        }
    }
}
