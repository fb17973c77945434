/*
 * Holds the program's shared state in a single instance: auditoriums and groups, default timeouts,
 * retry counts and poll intervals for network, USB and serial devices, the device lists, a system
 * message log and the resource manager for the chosen language. The static constructor builds it
 * in order: it finds or creates the data folder, loads the saved instance with BinaryFormatter or
 * makes a new one, creates the IOCP object, replaces any setting below 1 with a default, then
 * starts network and USB discovery over the shared lists. The auditorium collection is not
 * serialized, so Save first copies it into a plain list, and loading rebuilds the collection, the
 * grouping view, the log and the resource manager. Each device-setting setter pushes a changed
 * value to every device already in its list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Data;

using JSD60Lib.Properties;

namespace JSD60Lib.Model {
    /// <summary>
    /// BinaryFormatter writes every instance field not marked NonSerialized. The auditorium
    /// snapshot, groups, grouping flag, device settings and the network and serial device lists
    /// therefore persist, while the USB list, log, sync context and resource manager do not. Every
    /// object reachable from the persisted fields must itself be serializable, or Save ends in its
    /// error box.
    /// </summary>
    [Serializable]
    public class JSDDataSource : BindableObject {

        /// <summary>
        /// This Synccontext is used to switch back to the main thread.
        /// </summary>
        [NonSerialized]
        private SynchronizationContext _syncContext;

        /// <summary>
        /// Set once by the static constructor to a JSD60 folder under the user's local application
        /// data.
        /// </summary>
        internal static string DataStorageDirectory;
        /// <summary>
        /// The versioned file inside DataStorageDirectory that both Save and Load use.
        /// </summary>
        private static readonly string DataFilePath;

        /// <summary>
        /// Field initializers do not run on deserialization, which is why
        /// InitializeAfterDeserialization assigns this again.
        /// </summary>
        [NonSerialized]
        private ResourceManager _resourceManager = Resources.ResourceManager;

        /// <summary>
        /// Assigned once in the static constructor from Load, before any default is applied through
        /// Instance.
        /// </summary>
        private static JSDDataSource instance;

        #region Members

        /// <summary>
        /// Rebuilt from _serializedAuditoriums after loading; Save copies it back into that list
        /// before writing.
        /// </summary>
        [NonSerialized]
        private AuditoriumCollection _auditoriums;
        // The Auditoriums collection won't be serialized. Instead we transfer it's elements to the serializable auditoririums list and restore the Auditoriums collection after deserialization.
        private List<Auditorium> _serializedAuditoriums;

        /// <summary>
        /// Persisted, and reapplied to the auditorium view through ApplyGrouping on load.
        /// </summary>
        private bool _enableGrouping;
        private GroupCollection _groups;

        // The ObservableCollection of net devices, that are automatically discovered.
        private ObservableCollection<NetDevice> _netDeviceList;
        // These are default settings for newly discovered net devices.
        private int _netDeviceReadTimeout;
        /// <summary>
        /// Each of these settings is persisted. A value below 1, including the 0 of a new instance,
        /// is replaced with a default at every start.
        /// </summary>
        private int _netDeviceWriteTimeout;
        private int _netDeviceRetry;
        private int _netStatusPollInterval;
        private int _netLevelPollInterval;

        // Used for holding SerialDevice objects
        private ObservableCollection<SerialDevice> _serialDeviceList;
        // These are default settings for newly SerialDevice.
        private int _serialDeviceReadTimeout;
        private int _serialDeviceWriteTimeout;
        private int _serialDeviceRetry;
        private int _serialStatusPollInterval;
        private int _serialLevelPollInterval;

        // The ObservableCollection of USB speaker processor devices, that are automatically discovered.
        [NonSerialized]
        private ObservableCollection<UsbDevice> _usbDeviceList;
        // These are default settings for newly discovered USB speaker processor devices.
        private int _usbDeviceReadTimeout;
        private int _usbDeviceWriteTimeout;
        private int _usbDeviceRetry;
        private int _usbStatusPollInterval;
        private int _usbLevelPollInterval;

        // The ObservableCollection of system messages.
        [NonSerialized]
        private ObservableCollection<string> _systemLog;

        #endregion

        #region Serialization
        /// <summary>
        /// Static fields are never part of an instance's serialized data; this one formatter is
        /// shared by Save and Load.
        /// </summary>
        [NonSerialized]
        static readonly BinaryFormatter _serializer = new BinaryFormatter();


        static JSDDataSource()
        {
            // CreateDirectory runs only when the folder is missing, so later starts reuse it.
            DataStorageDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JSD60");
            if (!System.IO.Directory.Exists(DataStorageDirectory))
            {
                System.IO.Directory.CreateDirectory(DataStorageDirectory);
            }
            // Create data file in directory with version appended to filename.
            string dataFileName = "JSD60_" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString().Replace('.', '_');
            int index = dataFileName.LastIndexOf('_');
            dataFileName = dataFileName.Remove(index);
            DataFilePath = System.IO.Path.Combine(DataStorageDirectory, dataFileName);

            // Must come before the defaults below, which go through Instance; Instance returns
            // this object only once it is assigned.
            instance = Load();

            // Create the singleton here - otherwise the IOCP wouldn't be initialized when it will be used in a non-ui thread.
            _jsdIOCP = new JSDIOCP();

            #region Defaults
            // Setting these through the properties also pushes each value to the devices already
            // listed. The serial setters read SerialDevices, so when the serial list is still null
            // it is created here from the available COM ports.
            if (Instance.NetDeviceReadTimeout < 1)
            {
                Instance.NetDeviceReadTimeout = 800;
            }
            if (Instance.NetDeviceWriteTimeout < 1)
            {
                Instance.NetDeviceWriteTimeout = 500;
            }
            if (Instance.NetDeviceRetry < 1)
            {
                Instance.NetDeviceRetry = 3;
            }
            if (Instance.NetStatusPollInterval < 1)
            {
                Instance.NetStatusPollInterval = 2000;
            }
            if (Instance.NetLevelPollInterval < 1)
            {
                Instance.NetLevelPollInterval = 250;
            }
            if (Instance.UsbDeviceReadTimeout < 1)
            {
                Instance.UsbDeviceReadTimeout = 900;
            }
            if (Instance.UsbDeviceWriteTimeout < 1)
            {
                Instance.UsbDeviceWriteTimeout = 500;
            }
            if (Instance.UsbDeviceRetry < 1)
            {
                Instance.UsbDeviceRetry = 3;
            }
            if (Instance.UsbStatusPollInterval < 1)
            {
                Instance.UsbStatusPollInterval = 2000;
            }
            if (Instance.UsbLevelPollInterval < 1)
            {
                Instance.UsbLevelPollInterval = 250;
            }
            if (Instance.SerialDeviceReadTimeout < 1)
            {
                Instance.SerialDeviceReadTimeout = 900;
            }
            if (Instance.SerialDeviceWriteTimeout < 1)
            {
                Instance.SerialDeviceWriteTimeout = 500;
            }
            if (Instance.SerialDeviceRetry < 1)
            {
                Instance.SerialDeviceRetry = 3;
            }
            if (Instance.SerialStatusPollInterval < 1)
            {
                Instance.SerialStatusPollInterval = 2000;
            }
            if (Instance.SerialLevelPollInterval < 1)
            {
                Instance.SerialLevelPollInterval = 250;
            }

            #endregion
            // Device discovery
            // Net Discovery
            try
            {
                // Each discoverer fills the shared list it is given. A failed construction is only
                // logged and leaves that discoverer null, which Destroy checks for. Logging
                // already works here because Load created the system log.
                _netDeviceDiscoverer = new NetDeviceDiscovery(Instance.NetDeviceList);
            }
            catch (System.Exception ex)
            {
                Instance.LogException(ex);
            }

            // Native Usb Discovery
            try
            {
                _usbDeviceDiscoverer = new UsbDeviceDiscovery(Instance.UsbDeviceList);
            }
            catch (System.Exception ex)
            {
                Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Private, so instances come only from Load or from the fallback in Instance.
        /// </summary>
        private JSDDataSource()
        {
        }

        /// <summary>
        /// Stops whichever discoverers were created, then the IOCP object.
        /// </summary>
        public void Destroy()
        {
            if(_netDeviceDiscoverer != null)
                _netDeviceDiscoverer.Destroy();

            if(_usbDeviceDiscoverer != null)
                _usbDeviceDiscoverer.Destroy();

            // Important! Close Thread and Object PORT Handle.
            _jsdIOCP.Destroy();
        }

        public static JSDDataSource Instance
        {
            get
            {
                // Once the static constructor has assigned instance, every call returns that
                // object. The fallback applies only before that assignment and gives a fresh,
                // unstored object on each call.
                return instance ?? new JSDDataSource();
            }
        }
        /// <summary>
        /// Only culture names longer than four characters are considered. A shorter name, or a
        /// satellite assembly that fails to load, falls back to the built-in resources. The
        /// satellite is loaded from the program's own folder, whatever the working directory.
        /// </summary>
        public void SetLangauge(string language)
        {
            // A null argument throws here, outside the try block that supplies the fallback.
            if (language.Length > 4)
            {
                try
                {
                    Assembly assembly = null;
                    // Only de-DE, es-ES and fr-FR load a satellite assembly. Any other name longer
                    // than four characters, such as en-US, uses the resources embedded in this
                    // assembly.
                    switch (language)
                    {
                        case "de-DE":
                            assembly = Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "de-DE", "JSD60Lib.resources.dll"));
                            _resourceManager = new ResourceManager("JSD60Lib.Properties.Resource.de-DE", assembly);
                            break;
                        case "es-ES":
                            assembly = Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "es-ES", "JSD60Lib.resources.dll"));
                            _resourceManager = new ResourceManager("JSD60Lib.Properties.Resource.es-ES", assembly);
                            break;
                        case "fr-FR":
                            assembly = Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fr-FR", "JSD60Lib.resources.dll"));
                            _resourceManager = new ResourceManager("JSD60Lib.Properties.Resource.fr-FR", assembly);
                            break;
                        default:
                            _resourceManager = new ResourceManager("JSD60Lib.Properties.Resources", Assembly.GetExecutingAssembly());
                            break;
                    }

                }
                catch
                {
                    // Any failure in the try block, such as LoadFrom throwing for a missing
                    // satellite file, restores the built-in resources.
                    _resourceManager = Resources.ResourceManager;
                }
            }
            else
            {
                _resourceManager = Resources.ResourceManager;
            }
        }
        /// <summary>
        /// Resource manager for multi-lingual support 
        /// </summary>
        public ResourceManager resourceManager
        {
            // Reset to the built-in resources on every load, so SetLangauge must be called again
            // after each start to use another language.
            get { return _resourceManager; }
        }

        public void Save()
        {
            try
            {
                // The existing file is removed before the new one is created.
                if (System.IO.File.Exists(DataFilePath))
                {
                    System.IO.File.Delete(DataFilePath);
                }
                // Needed because _auditoriums is not serialized. Without the snapshot the saved
                // file would hold no auditoriums, and the next Load would create default data
                // instead.
                PrepareForSerialization();
                using (System.IO.FileStream stream = new System.IO.FileStream(DataFilePath, System.IO.FileMode.Create))
                {
                    // Serializes this instance together with everything reachable from its
                    // persisted fields.
                    _serializer.Serialize(stream, this);
                }
            }
            catch (Exception ex)
            {
                // The error text comes from the built-in Resources class rather than
                // resourceManager, so it does not follow SetLangauge.
                System.Windows.MessageBox.Show(string.Format(Resources.ErrorMsg_CouldNotSave, ex.Message),
                    Resources.ErrorTitle_CouldNotSave,
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }
        }

        private void PrepareForSerialization()
        {
            // A shallow copy of the current auditorium list. _auditoriums is not null here,
            // because InitializeAfterDeserialization always reaches it through the Auditoriums
            // property.
            _serializedAuditoriums = new List<Auditorium>(_auditoriums);
        }

        /// <summary>
        /// Returns the saved instance when the file exists and deserializes. A missing file, an
        /// unreadable one, or one holding another type all give a new instance. Either way the
        /// result goes through InitializeAfterDeserialization, so a new instance also gets default
        /// groups and auditoriums.
        /// </summary>
        static JSDDataSource Load()
        {
            JSDDataSource source = null;

            try
            {
                if (System.IO.File.Exists(DataFilePath))
                {
                    using (System.IO.FileStream stream = new System.IO.FileStream(DataFilePath, System.IO.FileMode.Open))
                    {
                        source = _serializer.Deserialize(stream) as JSDDataSource;
                    }
                }
            }
            catch (Exception)
            {
                SynchronizationContext context = SynchronizationContext.Current;
                if (null != context)
                {
                    // The notice is posted rather than shown directly, so it appears once the
                    // captured context processes its queue. Without a context no notice appears,
                    // and the unreadable file stays until the next Save replaces it.
                    context.Post(delegate
                    {
                        System.Windows.MessageBox.Show(Resources.ErrorMsg_SavedSettingsErased,
                            Resources.ErrorTitle_SavedSettingsErased, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    }, null);
                }
            }

            if (null == source)
            {
                source = new JSDDataSource();
            }

            // save the sync context if it has been deserialized.
            source._syncContext = SynchronizationContext.Current;
            source.InitializeAfterDeserialization();
            return source;
        }

        // this method is called after the object has been deserialized.
        private void InitializeAfterDeserialization()
        {
            // A saved file with no auditoriums is treated like a first start: any saved groups are
            // replaced by a new collection holding only the overview group, and grouping is
            // switched on.
            if (null == this._serializedAuditoriums || this._serializedAuditoriums.Count == 0)
            {
                // when no _serialized auditoriums exist and there haven't been any groups, create some initial groups
                _groups = new GroupCollection();
                Group grp = Group.CreateOverviewGroup();
                _groups.Add(grp);
                _enableGrouping = true;

                // when no _serialized auditoriums exist, create default data.
                Auditoriums.CreateDefault(grp);
            }
            else
            {
                // Goes through the Auditoriums property, which creates the collection, because the
                // NonSerialized field is null after deserialization.
                _serializedAuditoriums.ForEach(auditorium => Auditoriums.Add(auditorium));
            }

            // Applies the saved or newly set grouping flag to the rebuilt auditorium view.
            ApplyGrouping(_enableGrouping);

            // The log is not persisted and starts empty on each run.
            _systemLog = new ObservableCollection<string>();
            // Neither is the resource manager; it starts with the built-in resources.
            _resourceManager = Resources.ResourceManager;
            // The snapshot is dropped once its items are back in the collection.
            _serializedAuditoriums = null;
        }

        public string ComponentVersion
        {
            // Returns every version component, including the one dropped from the data file name.
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// Captured in Load from the thread running the static constructor; null when that thread
        /// has no context.
        /// </summary>
        public SynchronizationContext SyncContext
        {
            get
            {
                return _syncContext;
            }
        }

        /// <summary>
        /// The message is added on the captured context so that bound views update on their own
        /// thread. If no context was captured, it is added on the calling thread.
        /// </summary>
        public void LogSystemMessage(string message)
        {
            if (Instance.SyncContext == null)
                _systemLog.Add(message);
            else
                Instance.SyncContext.Post(
                    (_) => { _systemLog.Add(message); }, null);
        }

        public void LogException(System.Exception ex)
        {
            // Only the exception message is logged; its type and stack trace are dropped.
            LogSystemMessage(ex.Message);
        }

        public ObservableCollection<string> SystemLog
        {
            get { return _systemLog; }
        }

        /// <summary>
        /// Clears on the calling thread, unlike LogSystemMessage, which posts to the captured
        /// context.
        /// </summary>
        public void ClearSystemLog()
        {
            if (null != _systemLog)
            {
                _systemLog.Clear();
            }
        }

        public void RefreshNetDevices()
        {
            // Relies on the discoverer that the static constructor created.
            _netDeviceDiscoverer.AutoDetectNetDevices(true);
        }

        public ObservableCollection<NetDevice> NetDeviceList
        {
            // Created on first access when nothing was deserialized. This same list is handed to
            // network discovery, which fills it.
            get { return _netDeviceList ?? (_netDeviceList = new ObservableCollection<NetDevice>()); }
        }

        /// <summary>
        /// Set NetDeviceReadTimeout for all devices
        /// </summary>
        public int NetDeviceReadTimeout
        {
            get { return _netDeviceReadTimeout; }
            set
            {
                // An equal value is ignored. A new value is copied to each device currently in the
                // list, and devices added later do not get it from this setter.
                if (_netDeviceReadTimeout != value)
                {
                    _netDeviceReadTimeout = value;
                    foreach (NetDevice dev in Instance.NetDeviceList)
                    {
                        dev.ReadTimeout = value;
                    }
                }
            }
        }

        /// <summary>
        /// Set NetDeviceWriteTimeout for all devices
        /// </summary>
        public int NetDeviceWriteTimeout
        {
            get { return _netDeviceWriteTimeout; }
            set
            {
                if (_netDeviceWriteTimeout != value)
                {
                    _netDeviceWriteTimeout = value;
                    foreach (NetDevice dev in Instance.NetDeviceList)
                    {
                        dev.WriteTimeout = value;
                    }
                }
            }
        }

        /// <summary>
        /// Set NetDeviceRetry for all devices
        /// </summary>
        public int NetDeviceRetry
        {
            get { return _netDeviceRetry; }
            set
            {
                if (_netDeviceRetry != value)
                {
                    _netDeviceRetry = value;
                    foreach (NetDevice dev in Instance.NetDeviceList)
                    {
                        dev.RetryCount = value;
                    }
                }
            }
        }

        /// <summary>
        /// Set NetDeviceStatusPollInterval for all devices
        /// </summary>
        public int NetStatusPollInterval
        {
            get { return _netStatusPollInterval; }
            set
            {
                if (_netStatusPollInterval != value)
                {
                    _netStatusPollInterval = value;
                    foreach (NetDevice dev in Instance.NetDeviceList)
                    {
                        dev.StatusPollInterval = value;
                    }
                }
            }
        }

        /// <summary>
        /// Set NetDeviceLevelPollInterval for all devices
        /// </summary>
        public int NetLevelPollInterval
        {
            get { return _netLevelPollInterval; }
            set
            {
                if (_netLevelPollInterval != value)
                {
                    _netLevelPollInterval = value;
                    foreach (NetDevice dev in Instance.NetDeviceList)
                    {
                        dev.LevelPollInterval = value;
                    }
                }
            }
        }

        public void RefreshUsbDevices()
        {
            _usbDeviceDiscoverer.refreshUsbDeviceList();
        }

        public ObservableCollection<UsbDevice> UsbDeviceList
        {
            // Not serialized, so this list is new and empty at each start until USB discovery
            // fills it.
            get { return _usbDeviceList ?? (_usbDeviceList = new ObservableCollection<UsbDevice>()); }
        }

        /// <summary>
        /// Set UsbDeviceReadTimeout for all devices
        /// </summary>
        public int UsbDeviceReadTimeout
        {
            get { return _usbDeviceReadTimeout; }
            set
            {
                if (_usbDeviceReadTimeout != value)
                {
                    _usbDeviceReadTimeout = value;
                    foreach (UsbDevice dev in Instance.UsbDeviceList)
                    {
                        dev.ReadTimeout = value;
                    }
                }
            }
        }

        /// <summary>
        /// Set UsbDeviceWriteTimeout for all devices
        /// </summary>
        public int UsbDeviceWriteTimeout
        {
            get { return _usbDeviceWriteTimeout; }
            set
            {
                if (_usbDeviceWriteTimeout != value)
                {
                    _usbDeviceWriteTimeout = value;
                    foreach (UsbDevice dev in Instance.UsbDeviceList)
                    {
                        dev.WriteTimeout = value;
                    }
                }
            }
        }

        /// <summary>
        /// Set UsbDeviceRetry for all devices
        /// </summary>
        public int UsbDeviceRetry
        {
            get { return _usbDeviceRetry; }
            set
            {
                if (_usbDeviceRetry != value)
                {
                    _usbDeviceRetry = value;
                    foreach (UsbDevice dev in Instance.UsbDeviceList)
                    {
                        dev.RetryCount = value;
                    }
                }
            }
        }

        /// <summary>
        /// Set UsbStatusPollInterval for all devices
        /// </summary>
        public int UsbStatusPollInterval
        {
            get { return _usbStatusPollInterval; }
            set
            {
                if (_usbStatusPollInterval != value)
                {
                    _usbStatusPollInterval = value;
                    foreach (UsbDevice dev in Instance.UsbDeviceList)
                    {
                        dev.StatusPollInterval = value;
                    }
                }
            }
        }

        /// <summary>
        /// Set UsbLevelPollInterval for all devices
        /// </summary>
        public int UsbLevelPollInterval
        {
            get { return _usbLevelPollInterval; }
            set
            {
                if (_usbLevelPollInterval != value)
                {
                    _usbLevelPollInterval = value;
                    foreach (UsbDevice dev in Instance.UsbDeviceList)
                    {
                        dev.LevelPollInterval = value;
                    }
                }
            }
        }
        #endregion

        public ObservableCollection<SerialDevice> SerialDevices
        {
            get {
                // Built once, on first access, from the COM ports known at that time; ports that
                // appear later are not added here. The list is persisted, so after a load the
                // saved devices are kept and the ports are not enumerated again.
                if(_serialDeviceList == null)
                {
                    _serialDeviceList = new ObservableCollection<SerialDevice>();
                    foreach (string portName in Connection.COMPorts)
                    {
                        _serialDeviceList.Add(new SerialDevice(portName));
                    }
                }
                return _serialDeviceList; 
            }
        }
        /// <summary>
        /// Set Serial ReadTimeout for all devices
        /// </summary>
        public int SerialDeviceReadTimeout
        {
            get { return _serialDeviceReadTimeout; }
            set
            {
                if (_serialDeviceReadTimeout != value)
                {
                    _serialDeviceReadTimeout = value;
                    // Reading SerialDevices here builds the serial list if it does not exist yet.
                    foreach (SerialDevice dev in Instance.SerialDevices)
                    {
                        dev.ReadTimeout = value;
                    }
                }
            }
        }

        /// <summary>
        /// Set Serial WriteTimeout for all devices
        /// </summary>
        public int SerialDeviceWriteTimeout
        {
            get { return _serialDeviceWriteTimeout; }
            set
            {
                if (_serialDeviceWriteTimeout != value)
                {
                    _serialDeviceWriteTimeout = value;
                    foreach (SerialDevice dev in Instance.SerialDevices)
                    {
                        dev.WriteTimeout = value;
                    }
                }
            }
        }

        /// <summary>
        /// Set Serial Retry for all devices
        /// </summary>
        public int SerialDeviceRetry
        {
            get { return _serialDeviceRetry; }
            set
            {
                if (_serialDeviceRetry != value)
                {
                    _serialDeviceRetry = value;
                    foreach (SerialDevice dev in Instance.SerialDevices)
                    {
                        dev.RetryCount = value;
                    }
                }
            }
        }

        /// <summary>
        /// Set Serial StatusPollInterval for all devices
        /// </summary>
        public int SerialStatusPollInterval
        {
            get { return _serialStatusPollInterval; }
            set
            {
                if (_serialStatusPollInterval != value)
                {
                    _serialStatusPollInterval = value;
                    foreach (SerialDevice dev in Instance.SerialDevices)
                    {
                        dev.StatusPollInterval = value;
                    }
                }
            }
        }

        /// <summary>
        /// Set Serial LevelPollInterval for all devices
        /// </summary>
        public int SerialLevelPollInterval
        {
            get { return _serialLevelPollInterval; }
            set
            {
                if (_serialLevelPollInterval != value)
                {
                    _serialLevelPollInterval = value;
                    foreach (SerialDevice dev in Instance.SerialDevices)
                    {
                        dev.LevelPollInterval = value;
                    }
                }
            }
        }

        #region Auditorium/Group related

        public AuditoriumCollection Auditoriums
        {
            // Created on first access, since the NonSerialized field is null after
            // deserialization.
            get { return _auditoriums ?? (_auditoriums = new AuditoriumCollection()); }
        }
        
        /// <summary>
        /// Groups the default view by each auditorium's Group property. Each enabled call adds
        /// another description, while disabling removes every group description from the view.
        /// </summary>
        private void ApplyGrouping(bool enable)
        {
            if (enable)
            {
                PropertyGroupDescription groupDescription = new PropertyGroupDescription();
                groupDescription.PropertyName = "Group";
                Auditoriums.DefaultView.GroupDescriptions.Add (groupDescription);
            }
            else
            {
                Auditoriums.DefaultView.GroupDescriptions.Clear();
            }
        }


        public void UnassignGroup(Group grp)
        {
            // Clears the Group of every auditorium that refers to grp; the group itself stays in
            // Groups.
            IEnumerable<Auditorium> members = from a in _auditoriums where a.Group == grp select a;
            foreach (Auditorium a in members)
            {
                a.Group = null;
            }
        }

        public bool EnableGrouping
        {
            get { return _enableGrouping; }
            set 
            {
                // Only a real change reapplies grouping, so repeated enabling does not stack
                // duplicate descriptions on the view.
                if (value != _enableGrouping)
                { 
                    _enableGrouping = value;
                    ApplyGrouping(_enableGrouping);
                }
            }
        }

        public GroupCollection Groups
        {
            // Either deserialized or created in InitializeAfterDeserialization; unlike the lists,
            // it is not created lazily.
            get { return _groups; }
        }
        #endregion

        /// <summary>
        /// Static and created once in the static constructor; Destroy releases it.
        /// </summary>
        [NonSerialized]
        static readonly JSDIOCP _jsdIOCP;
        internal JSDIOCP IOCP
        {
            get { return _jsdIOCP; }
        }

        /// <summary>
        /// Assigned only in the static constructor, and left null when its construction failed.
        /// </summary>
        [NonSerialized]
        static readonly NetDeviceDiscovery _netDeviceDiscoverer;
        [NonSerialized]
        static readonly UsbDeviceDiscovery _usbDeviceDiscoverer;
    }
}
