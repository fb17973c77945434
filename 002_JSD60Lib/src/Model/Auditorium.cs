/*
 * Models one auditorium: a persisted identity (id, name, group, connection, message display time)
 * plus lazily created child objects for control, status, download, logging, component info,
 * configuration and diagnostics. Its display properties (status message, auditorium message, icon,
 * button) raise PropertyChanged so a UI can bind to them, and a thread-pool timer hides a shown
 * message after a delay. QueryDeviceParameters and SendDeviceParameters each run a worker thread
 * guarded by its own mutex and start event, and post results back through JSDDataSource's
 * SyncContext. Clone, CopyFrom and the IEditableObject methods copy the same eleven values, and
 * the setters for identity and child values mark the object modified unless a clone is being
 * filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Resources;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;

namespace JSD60Lib.Model
{
    /// <summary>
    /// Only the five fields without [NonSerialized] are persisted: _id, _name, _group, _connection
    /// and _messageDisplayTime. After deserialization every other field holds its type default
    /// rather than its initializer, so _statusMessage is null, and the lazy getters rebuild the
    /// child objects on first access.
    /// </summary>
    [Serializable()]
    public class Auditorium : BindableObject, ICloneable, IEditableObject, IDeserializationCallback
    {
        // serializable members
        private string _id;
        private string _name;
        private Group _group;
        private Connection _connection;
        /// <summary>
        /// Fixed id that CreateOverview assigns, so the overview entry is recognisable by Id rather
        /// than by name.
        /// </summary>
        [NonSerialized]
        public static readonly string OverviewId = "F24E9F5D-D91D-46e3-8B8A-5E50F1663F5B";

        [NonSerialized]
        private string _theaterName;
        /// <summary>
        /// Milliseconds a status message stays visible; 4000 means four seconds. It is serialized,
        /// so a changed value survives saving.
        /// </summary>
        private int _messageDisplayTime = 4000;
        [NonSerialized]
        private bool _problem;

        // child objects
        [NonSerialized]
        private UnitControl _unitControl;
        [NonSerialized]
        private UnitStatus _unitStatus;
        [NonSerialized]
        private Download _download;
        [NonSerialized]
        private UnitLog _unitLog;
        [NonSerialized]
        private ComponentInfo _componentInfo;
        [NonSerialized]
        private Config _config;

        // auxiliary state
        [NonSerialized]
        private bool _cloning;
        /// <summary>
        /// Snapshot taken by BeginEdit and read back by CancelEdit; it is null outside an edit.
        /// </summary>
        [NonSerialized]
        private Auditorium _cachedCopy;
        [NonSerialized]
        private bool _isInEditMode;
        [NonSerialized]
        private bool _isNew;
        [NonSerialized]
        private bool _isRemoved;
        [NonSerialized]
        private bool _isModified;
        [NonSerialized]
        private bool _displayStatusMessage;
        [NonSerialized]
        private string _statusMessage = "";
        [NonSerialized]
        private BitmapFrame _statusIcon;
        
        [NonSerialized]
        private bool _displayAuditoriumMessage;
        [NonSerialized]
        private string _auditoriumMessage = "";
        [NonSerialized]
        private bool _displayAuditoriumButton;
        [NonSerialized]
        private string _displayButtonText = ""; 

        /// <summary>
        /// One timer is shared by status messages and auditorium messages, so showing either kind
        /// replaces the timer reference held here.
        /// </summary>
        [NonSerialized]
        private Timer _hideTimer;

        [NonSerialized]
        private bool _userCancel;
        /// <summary>
        /// Held by the caller only while its worker thread is being started, then taken by the
        /// worker for the whole run; a second request that cannot get it within 100 ms is refused.
        /// </summary>
        [NonSerialized]
        private Mutex _queryMutex;
        [NonSerialized]
        private Mutex _sendMutex;
        /// <summary>
        /// Signalled by the worker as its first action so the launching method knows the thread is
        /// running before it releases its mutex.
        /// </summary>
        [NonSerialized]
        private AutoResetEvent _queryStart;
        [NonSerialized]
        private AutoResetEvent _sendStart;

        [NonSerialized]
        private Diagnostics _diagnostics;

        // internally construct only poco
        internal Auditorium()
        {
        }

        // externally construct only factory method
        public Auditorium(string name, Group group)
        {
            // The public constructor gives each new auditorium a fresh GUID string; the internal
            // constructor leaves the id and connection unset for Clone and BeginEdit to fill.
            _id = Guid.NewGuid().ToString();
            _name = name;
            _group = group;
            // The connection is created with a back reference to this auditorium and its
            // CommunicationLost event is wired here; OnDeserialization repeats the wiring because
            // deserialization does not run this constructor.
            _connection = new Connection(this);
            _connection.CommunicationLost += OnCommunicationLost;
        }

        // special with id of: OverviewId
        internal static Auditorium CreateOverview(Group overviewGroup)
        {
            // The overview's display name comes from the "OverviewGroupName" resource, and its
            // random GUID is then overwritten with OverviewId.
            Auditorium overview = new Auditorium(JSDDataSource.Instance.resourceManager.GetString("OverviewGroupName"), overviewGroup);
            overview._id = OverviewId;
            return overview;
        }

        // ICloneable
        public object Clone()
        {
            Auditorium orgObject = this;
            // Uses the internal constructor, so no new Connection is made and no CommunicationLost
            // handler is attached; the clone shares the original's connection and child objects by
            // reference.
            Auditorium clonedObject = new Auditorium();

            // While _cloning is true the setters below skip setting _isModified, so a fresh clone
            // does not look edited; PropertyChanged is still raised for each value that changes.
            clonedObject._cloning = true;

            clonedObject.Id = orgObject.Id;
            clonedObject.AuditoriumName = orgObject.AuditoriumName;
            clonedObject.Group = orgObject.Group;
            clonedObject.Connection = orgObject.Connection;
            clonedObject.Problem = orgObject.Problem;
            // Reading UnitControl, UnitStatus, Download, Config and Diagnostics through their
            // getters creates them on the original if they were absent. UnitLog and ComponentInfo
            // are not copied, so the clone creates its own on first access.
            clonedObject.UnitControl = orgObject.UnitControl;
            clonedObject.UnitStatus = orgObject.UnitStatus;
            clonedObject.Download = orgObject.Download;
            clonedObject.Config = orgObject.Config;
            clonedObject.MessageDisplayTime = orgObject.MessageDisplayTime;
            clonedObject.Diagnostics = orgObject.Diagnostics;

            clonedObject._cloning = false;

            return clonedObject;
        }

        // copy field values from source object
        public void CopyFrom(Auditorium source)
        {
            // Unlike Clone, this runs with _cloning false, so every value that differs from the
            // source sets IsModified on this object.
            this.Id = source.Id;
            this.AuditoriumName = source.AuditoriumName;
            this.Group = source.Group;
            this.Connection = source.Connection;
            this.Problem = source.Problem;
            this.UnitControl = source.UnitControl;
            this.UnitStatus = source.UnitStatus;
            this.Download = source.Download;
            this.Config = source.Config;
            this.MessageDisplayTime = source.MessageDisplayTime;
            this.Diagnostics = source.Diagnostics;
        }

        // IEditableObject
        void IEditableObject.BeginEdit()
        {
            // Fields of the snapshot are written directly, bypassing setters, so it raises no
            // PropertyChanged and keeps its own _isModified false.
            _cachedCopy = new Auditorium();
            
            _cachedCopy._id = this.Id;
            _cachedCopy._name = this.AuditoriumName;
            _cachedCopy._group = this.Group;
            _cachedCopy._connection = this.Connection;
            _cachedCopy._problem = this.Problem;
            _cachedCopy._unitControl = this.UnitControl;
            _cachedCopy._unitStatus = this.UnitStatus;
            _cachedCopy._download = this.Download;
            _cachedCopy._config = this.Config;
            _cachedCopy._messageDisplayTime = this.MessageDisplayTime;
            _cachedCopy._diagnostics = this.Diagnostics;

            IsInEditMode = true;
        }

        void IEditableObject.CancelEdit()
        {
            // Restores through the setters, so any value changed during the edit and now put back
            // sets _isModified; for example a name edited from "A" to "B" and cancelled returns to
            // "A" but leaves IsModified true.
            if (_cachedCopy != null)
            {
                this.Id = _cachedCopy._id;
                this.AuditoriumName = _cachedCopy._name;
                this.Group = _cachedCopy._group;
                this.Connection = _cachedCopy._connection;
                this.Problem = _cachedCopy._problem;
                this.UnitControl = _cachedCopy._unitControl;
                this.UnitStatus = _cachedCopy._unitStatus;
                this.Download = _cachedCopy._download;
                this.Config = _cachedCopy._config;
                this.MessageDisplayTime = _cachedCopy._messageDisplayTime;
                this.Diagnostics = _cachedCopy._diagnostics;
            }

            // Clearing the snapshot makes a second CancelEdit without a new BeginEdit restore
            // nothing.
            _cachedCopy = null;
            IsInEditMode = false;
        }

        void IEditableObject.EndEdit()
        {
            _cachedCopy = null;
            IsInEditMode = false;
            // Commit marks the object modified even when nothing was changed between BeginEdit and
            // EndEdit.
            IsModified = true;
        }

        // IDeserializationCallback
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            // Reattaches the handler that the public constructor attaches, since constructors do
            // not run during deserialization.
            _connection.CommunicationLost += OnCommunicationLost;
        }

        internal void OnCommunicationLost(object sender, EventArgs e)
        {
            // update UI after returning from event
            JSDDataSource.Instance.SyncContext.Post(delegate
            {
                // Posted through the SyncContext so the command re-query happens on the UI context
                // after the CommunicationLost handler has returned, rather than on whatever thread
                // raised the event.
                CommandManager.InvalidateRequerySuggested();
            }, null);

            // Shows a fixed text with the exclamation icon for MessageDisplayTime milliseconds,
            // 4000 by default.
            ShowStatusMessage("Communication lost", System.Drawing.SystemIcons.Exclamation, this.MessageDisplayTime);
        }

        // control on UI
        public void ShowStatusMessage(string message, System.Drawing.Icon icon, long timeout)
        {
            StatusMessage = message;
            // Converts the System.Drawing icon into a WPF BitmapFrame so the bound view can
            // display it.
            StatusIcon = ImageHelpers.BmpFrameFromIco(icon);
            DisplayStatusMessage = true;

            // A timeout of -1 means no specific timeout; the icon overload then hides after 60000
            // ms.
            if (timeout != -1)
            {
                // One-shot timer: the period of -1 stops it repeating, and its callback runs on a
                // thread-pool thread, so HideStatusMessage is called off the UI thread.
                _hideTimer = new Timer(delegate(object state) { HideStatusMessage(); }, null, timeout, -1);
            }
            else
            {
                _hideTimer = new Timer(delegate(object state) { HideStatusMessage(); }, null, 60000, -1);
            }
        }

        public void ShowStatusMessage(string message, System.Drawing.Bitmap image, long timeout = -1)
        {
            StatusMessage = message;
            StatusIcon = ImageHelpers.BmpFrameFromBmp(image);
            DisplayStatusMessage = true;

            if (timeout != -1)
            {
                _hideTimer = new Timer(delegate(object state) { HideStatusMessage(); }, null, timeout, -1);
            }
            else
            {
                // For the bitmap overload the no-timeout case adds a minute to MessageDisplayTime;
                // with the default 4000 that is 64000 ms.
                _hideTimer = new Timer(delegate(object state) { HideStatusMessage(); }, null, this.MessageDisplayTime + 60000, -1);
            }
        }

        public void HideStatusMessage()
        {
            // Hiding also disposes and drops the shared timer, which stops a pending
            // auditorium-message timer as well.
            DisplayStatusMessage = false;

            if (_hideTimer != null)
            {
                _hideTimer.Dispose();
                _hideTimer = null;
            }
        }

        /// <summary>
        /// Like the other display properties below, the setter raises PropertyChanged only when the
        /// value actually changes, so repeated assignments are silent.
        /// </summary>
        public bool DisplayStatusMessage
        {
            get
            {
                return _displayStatusMessage;
            }

            set
            {
                if (value != _displayStatusMessage)
                {
                    _displayStatusMessage = value;
                    RaisePropertyChanged("DisplayStatusMessage");
                }
            }
        }

        public string StatusMessage
        {
            get
            {
                return _statusMessage;
            }

            set
            {
                if (value != _statusMessage)
                {
                    _statusMessage = value;
                    RaisePropertyChanged("StatusMessage");
                }
            }
        }

        public BitmapFrame StatusIcon
        {
            get
            {
                return _statusIcon;
            }

            set
            {
                if (value != _statusIcon)
                {
                    _statusIcon = value;
                    RaisePropertyChanged("StatusIcon");
                }
            }
        }

        public bool DisplayButton
        {
            get
            {
                return _displayAuditoriumButton;
            }

            set
            {
                if (value != _displayAuditoriumButton)
                {
                    _displayAuditoriumButton = value;
                    RaisePropertyChanged("DisplayButton");
                }
            }
        }

        public string DisplayButtonText
        {
            get
            {
                return _displayButtonText;
            }

            set
            {
                if (value != _displayButtonText)
                {
                    _displayButtonText = value;
                    RaisePropertyChanged("DisplayButtonText");
                }
            }
        }

        public void AdornerCommand()
        {
            // The cancel action is chosen by comparing the current button text with the
            // "Downlaod_Log_Cancel" resource string, so the button only cancels when it was shown
            // with exactly that text.
            if (string.Equals(JSDDataSource.Instance.resourceManager.GetString("Downlaod_Log_Cancel"), _displayButtonText))
            {
                // Uses the _unitLog field directly rather than the lazy UnitLog getter.
                _unitLog.CancelUnitLog();
            }
        }

        // control on UI
        public void ShowAuditoriumMessage(string message, System.Drawing.Icon icon, long timeout)
        {
            // Shares StatusIcon with status messages; a null icon clears it.
            AuditoriumMessage = message;

            if (icon != null)
            {
                StatusIcon = ImageHelpers.BmpFrameFromIco(icon);
            }
            else
            {
                StatusIcon = null;
            }

            DisplayAuditoriumMessage = true;
            // This overload always hides the button and clears its text, so a button left from an
            // earlier message does not remain.
            DisplayButton = false;
            DisplayButtonText = "";
            
            if (timeout != -1)
            {
                _hideTimer = new Timer(delegate(object state) { HideAuditoriumMessage(); }, null, timeout, -1);
            }
            else
            {
                // A due time of -1 never fires, so the message stays until HideAuditoriumMessage
                // is called; the timer is still stored so a later hide disposes it.
                _hideTimer = new Timer(delegate(object state) { HideAuditoriumMessage(); }, null, -1, -1);
            }
        }

        public void ShowAuditoriumMessage(string message, System.Drawing.Icon icon, long timeout, bool fButton, string btnText)
        {
            AuditoriumMessage = message;

            if (icon != null)
            {
                StatusIcon = ImageHelpers.BmpFrameFromIco(icon);
            }
            else
            {
                StatusIcon = null;
            }

            DisplayAuditoriumMessage = true;
            // fButton and btnText drive the button; AdornerCommand acts on it only when btnText
            // equals the log-cancel resource string.
            DisplayButton = fButton;
            DisplayButtonText = btnText;

            if (timeout != -1)
            {
                _hideTimer = new Timer(delegate(object state) { HideAuditoriumMessage(); }, null, timeout, -1);
            }
            else
            {
                _hideTimer = new Timer(delegate(object state) { HideAuditoriumMessage(); }, null, -1, -1);
            }
        }

        public void HideAuditoriumMessage()
        {
            // Disposes the same shared timer as HideStatusMessage.
            DisplayAuditoriumMessage = false;

            if (_hideTimer != null)
            {
                _hideTimer.Dispose();
                _hideTimer = null;
            }
        }

        public bool DisplayAuditoriumMessage
        {
            get
            {
                return _displayAuditoriumMessage;
            }

            set
            {
                if (value != _displayAuditoriumMessage)
                {
                    _displayAuditoriumMessage = value;
                    RaisePropertyChanged("DisplayAuditoriumMessage");
                }
            }
        }

        public string AuditoriumMessage
        {
            get
            {
                return _auditoriumMessage;
            }

            set
            {
                if (value != _auditoriumMessage)
                {
                    _auditoriumMessage = value;
                    RaisePropertyChanged("AuditoriumMessage");
                }
            }
        }

        // asynchronously exchange configuration, status and controls
        public void QueryDeviceParameters()
        {
            // The mutex and start event are created lazily on first use and then reused for later
            // queries.
            if (_queryMutex == null)
            {
                _queryMutex = new Mutex();
            }
            if (_queryStart == null)
            {
                _queryStart = new AutoResetEvent(false);
            }

            // exclusively ensure there is only one query device thread going at a time
            if (_queryMutex.WaitOne(100))
            {
                // prepare log entry
                JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("QueryingUnitParameters"));

                // launch background thread
                Thread queryDeviceThread = new Thread(new ThreadStart(QueryDeviceThread));
                queryDeviceThread.Name = "Query Device Parameters";
                queryDeviceThread.Start();

                // wait until thread actually starts
                _queryStart.WaitOne();

                // release ownership of query mutex
                _queryMutex.ReleaseMutex();
            }
            else
            {
                // Raised when another query holds the mutex for the whole 100 ms wait, meaning a
                // query worker is still running.
                throw new JSDIOException(JSDDataSource.Instance.resourceManager.GetString("OperationAlreadyInProgress"));
            }
        }

        // query multi-step query
        private void QueryDeviceThread()
        {
            // signal start of thread code
            _queryStart.Set();

            // gain exclusive access to resource
            _queryMutex.WaitOne();

            // prevent unit updates while doing our own updates
            this.Config.DeferUnitUpdate = true;

            // DeferUnitUpdate is set before the try and cleared after the catch, so it is cleared
            // whether the tasks succeed or throw.
            try
            {
                // build list of tasks to perform
                Array tasks = Array.CreateInstance(typeof(object), 4);
                // The array has four slots but only two are filled; the loop below stops at the
                // first null slot, so it runs UnitControl, then Config, then ends.
                tasks.SetValue(this.UnitControl, 0);
                tasks.SetValue(this.Config, 1);

                // process list of tasks
                IEnumerator eTask = tasks.GetEnumerator();
                eTask.MoveNext();
                // _userCancel is checked before each task, so a cancel takes effect only between
                // tasks, not inside one.
                while (!_userCancel && eTask.Current != null)
                {
                    // Tasks are dispatched by exact runtime type; each slot holds one object, so
                    // at most one branch runs per slot.
                    if (eTask.Current.GetType() == typeof(UnitControl))
                    {
                        ((UnitControl)eTask.Current).QueryDevice();
                    }
                    if (eTask.Current.GetType() == typeof(Config))
                    {
                        ((Config)eTask.Current).ExchangeDeviceParams(false);
                    }

                    eTask.MoveNext();
                }
                // On cancel the disconnect and message are posted to the UI context, with the
                // "cancel" image.
                if (_userCancel)
                {
                    // handle user cancelled process
                    JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("UserCancelledOperation"));
                    JSDDataSource.Instance.SyncContext.Post(delegate
                    {
                        this.Connection.Disconnect();

                        ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("UserCancelledOperation"), Properties.Resources.cancel, this.MessageDisplayTime);
                    }, null);
                }
                else
                {
                    // prepare log entry
                    JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("QueryingUnitSuccess"));
                    JSDDataSource.Instance.SyncContext.Post(delegate
                    {
                        // Polling is switched to whatever Config.doPolling holds after the
                        // exchange.
                        this.Connection.PollStatus = this.Connection.PollStatus = this.Config.doPolling;

                        ShowStatusMessage(JSDDataSource.Instance.resourceManager.GetString("QueryingUnitSuccess"), Properties.Resources.pngConnecting, this.MessageDisplayTime);

                        // update UI
                        CommandManager.InvalidateRequerySuggested();
                    }, null);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the tasks is logged on the UI context and the connection is
                // told the device is not present; the finishing code after the catch still runs.
                JSDDataSource.Instance.SyncContext.Post(delegate
                {
                    // log the error
                    JSDDataSource.Instance.LogException(ex);

                    // disable controls
                    this.Connection.deviceNotPresent();

                    // update UI
                    CommandManager.InvalidateRequerySuggested();
                }, null);
            }

            // release prevention of unit updates
            this.Config.DeferUnitUpdate = false;

            // release ownership of query thread
            _queryMutex.ReleaseMutex();
        }

        // asynchronously exchange configuration
        public void SendDeviceParameters()
        {
            // Same launch pattern as QueryDeviceParameters, with its own mutex and event, so a
            // send and a query are not kept from overlapping by these locks.
            if (_sendMutex == null)
            {
                _sendMutex = new Mutex();
            }
            if (_sendStart == null)
            {
                _sendStart = new AutoResetEvent(false);
            }

            // exclusively ensure there is only one send device thread going at a time
            if (_sendMutex.WaitOne(100))
            {
                // prepare log entry
                JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("SendingUnitParameters"));

                // launch background thread
                Thread sendDeviceThread = new Thread(new ThreadStart(SendDeviceThread));
                sendDeviceThread.Name = "Send Device Parameters";
                sendDeviceThread.Start();

                // wait until thread actually starts
                _sendStart.WaitOne();

                // release ownership of send mutex
                _sendMutex.ReleaseMutex();
            }
            else
            {
                // Raised when a running send worker still holds the mutex after the 100 ms wait.
                throw new JSDIOException(JSDDataSource.Instance.resourceManager.GetString("OperationAlreadyInProgress"));
            }
        }

        // send the configuration
        private void SendDeviceThread()
        {
            // signal start of thread code
            _sendStart.Set();

            // gain exclusive access to resource
            _sendMutex.WaitOne();

            // update sub-system references
            this.Config.DeferUnitUpdate = false;

            try
            {
                // Status polling is turned off for the duration of the exchange and turned back on
                // afterwards in both the success and the failure branch.
                this.Connection.PollStatus = false;
                this.Config.ExchangeDeviceParams(true);

                // prepare log entry
                JSDDataSource.Instance.LogSystemMessage(JSDDataSource.Instance.resourceManager.GetString("SendingUnitSuccess"));
                // Completion is posted to the UI context, where polling resumes and any status
                // message is hidden.
                JSDDataSource.Instance.SyncContext.Post(delegate
                {
                    this.Connection.PollStatus = true;
                    this.HideStatusMessage();
                }, null);
            }
            catch (Exception ex)
            {
                // On failure the exception is only logged; polling still resumes and the status
                // message is hidden, and no error message is shown here.
                JSDDataSource.Instance.SyncContext.Post(delegate
                {
                    // log the error
                    JSDDataSource.Instance.LogException(ex);

                    this.Connection.PollStatus = true;
                    this.HideStatusMessage();
                }, null);
            }

            // release ownership of send mutex
            _sendMutex.ReleaseMutex();
        }

        // public properties
        public string Id
        {
            get
            {
                return _id;
            }

            // Internal setter: only code in this library can change the id, as Clone, CopyFrom,
            // CancelEdit and CreateOverview do.
            internal set
            {
                if (value != _id)
                {
                    _id = value;
                    if (!_cloning)
                    {
                        _isModified = true;
                    }
                    RaisePropertyChanged("Id");
                }
            }
        }

        public string AuditoriumName
        {
            get
            {
                return _name;
            }

            set
            {
                if (value != _name)
                {
                    _name = value;
                    if (!_cloning)
                    {
                        _isModified = true;
                    }
                    RaisePropertyChanged("AuditoriumName");
                }
            }
        }

        /// <summary>
        /// Combines the transient theater name with the auditorium name; with theater "Main" and
        /// name "Screen 1" it returns "Main - Screen 1", and with no theater name just "Screen 1".
        /// </summary>
        public string ThreaterAuditoriumName
        {
            get
            {
                if (_theaterName == null)
                {
                    return _name;
                }
                return _theaterName + " - " + _name;
            }

            // Assignment stores only the theater part, not the combined text, and does not mark
            // the object modified.
            set
            {
                // not persistent
                if (value != _theaterName)
                {
                    _theaterName = value;
                    RaisePropertyChanged("ThreaterAuditoriumName");
                }
            }
        }

        public Group Group
        {
            get
            {
                return _group;
            }

            set
            {
                if (value != _group)
                {
                    _group = value;
                    if (!_cloning)
                    {
                        _isModified = true;
                    }
                    RaisePropertyChanged("Group");
                }
            }
        }

        /// <summary>
        /// Problem is transient and does not set IsModified; SerialDevice.Connect sets it true on a
        /// failed open and false on success.
        /// </summary>
        public bool Problem
        {
            get
            {
                return _problem;
            }

            set
            {
                if (value != _problem)
                {
                    _problem = value;
                    RaisePropertyChanged("Problem");
                }
            }
        }

        public int MessageDisplayTime
        {
            get
            {
                return _messageDisplayTime;
            }

            set
            {
                if (value != _messageDisplayTime)
                {
                    _messageDisplayTime = value;
                    if (!_cloning)
                    {
                        _isModified = true;
                    }
                    RaisePropertyChanged("MessageDisplayTime");
                }
            }
        }

        public Connection Connection
        {
            get
            {
                return _connection;
            }

            internal set
            {
                if (value != _connection)
                {
                    _connection = value;
                    if (!_cloning)
                    {
                        _isModified = true;
                    }
                    RaisePropertyChanged("Connection");
                }
            }
        }

        public UnitControl UnitControl
        {
            get
            {
                // Created on first read with a reference to this auditorium; the same lazy pattern
                // is used for the other child objects below.
                return _unitControl ?? (_unitControl = new UnitControl(this));
            }

            internal set
            {
                if (value != _unitControl)
                {
                    _unitControl = value;
                    if (!_cloning)
                    {
                        _isModified = true;
                    }
                    RaisePropertyChanged("UnitControl");
                }
            }
        }

        public UnitStatus UnitStatus
        {
            get
            {
                return _unitStatus ?? (_unitStatus = new UnitStatus(this));
            }

            internal set
            {
                if (value != _unitStatus)
                {
                    _unitStatus = value;
                    if (!_cloning)
                    {
                        _isModified = true;
                    }
                    RaisePropertyChanged("UnitStatus");
                }
            }
        }

        public Download Download
        {
            get
            {
                return _download ?? (_download = new Download(this));
            }

            internal set
            {
                if (value != _download)
                {
                    _download = value;
                    if (!_cloning)
                    {
                        _isModified = true;
                    }
                    RaisePropertyChanged("Download");
                }
            }
        }

        public UnitLog UnitLog
        {
            get
            {
                return _unitLog ?? (_unitLog = new UnitLog(this));
            }

            internal set
            {
                if (value != _unitLog)
                {
                    _unitLog = value;
                    if (!_cloning)
                    {
                        _isModified = true;
                    }
                    RaisePropertyChanged("UnitLog");
                }
            }
        }

        public ComponentInfo ComponentInfo
        {
            get
            {
                return _componentInfo ?? (_componentInfo = new ComponentInfo(this));
            }

            internal set
            {
                if (value != _componentInfo)
                {
                    _componentInfo = value;
                    if (!_cloning)
                    {
                        _isModified = true;
                    }
                    RaisePropertyChanged("ComponentInfo");
                }
            }
        }

        public Config Config
        {
            get
            {
                // Config is built with its parameterless constructor and then linked back through
                // AssignAuditorium, so the link exists before the first caller sees it.
                if (_config == null)
                {
                    _config = new Config();
                    _config.AssignAuditorium(this);
                }
                return _config;
            }

            set
            {
                if (value != _config)
                {
                    _config = value;
                    if (!_cloning)
                    {
                        _isModified = true;
                    }
                    RaisePropertyChanged("Config");
                }
            }
        }

        // transient properties

        public bool IsNew
        {
            get
            {
                return _isNew;
            }

            set
            {
                if (value != _isNew)
                {
                    _isNew = value;
                    RaisePropertyChanged("IsNew");
                }
            }
        }

        /// <summary>
        /// Set by most setters through the field, which raises no PropertyChanged; only assignments
        /// through this property notify.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return _isModified;
            }

            set
            {
                if (value != _isModified)
                {
                    _isModified = value;
                    RaisePropertyChanged("IsModified");
                }
            }
        }

        public bool IsRemoved
        {
            get
            {
                return _isRemoved;
            }

            set
            {
                if (value != _isRemoved)
                {
                    _isRemoved = value;
                    RaisePropertyChanged("IsRemoved");
                }
            }
        }

        /// <summary>
        /// True from BeginEdit until EndEdit or CancelEdit.
        /// </summary>
        public bool IsInEditMode
        {
            get
            {
                return _isInEditMode;
            }

            internal set
            {
                if (value != _isInEditMode)
                {
                    _isInEditMode = value;
                    RaisePropertyChanged("IsInEditMode");
                }
            }
        }

        public Diagnostics Diagnostics
        {
            get
            {
                return _diagnostics ?? (_diagnostics = new Diagnostics(this));
            }

            internal set
            {
                if (value != _diagnostics)
                {
                    _diagnostics = value;
                    if (!_cloning)
                    {
                        _isModified = true;
                    }
                    RaisePropertyChanged("Diagnostics");
                }
            }
        }
    }
}
