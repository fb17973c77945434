/*
 * Provides a WPF window for reading and writing the network settings, host name and serial number
 * of a JSD60 unit over USB, plus a group of board tests. Selecting a device in the list connects
 * it and calls UpdateUI, which fills the bound properties from the unit's replies; the Set
 * handlers then send tab-separated "jsd60.*" commands built from those properties. Each command is
 * followed by a blocking Read on the selected device, and each handler shows a wait cursor and
 * refocuses the device list in its finally block. The two flash tests instead run on a worker
 * thread that posts back to the UI thread through the captured SynchronizationContext, with a
 * mutex allowing only one such wait at a time.
 */
namespace JSD60SetIP
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.IO.Ports;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Threading;
    using Microsoft.Win32;
    using JSD60Lib;
    using JSD60Lib.Model;

    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        #region Constructors and Destructors

        /// <summary>
        /// Sets the language before InitializeComponent, appends the assembly version to the title,
        /// and captures the UI thread's SynchronizationContext that GetResponseThread later uses to
        /// reach the controls.
        /// </summary>
        public Window1()
        {
            // Runs before InitializeComponent so AppSettings.selectedLanguage is already set while
            // the window's content is being created.
            SetLangauge();
            InitializeComponent();
            this._version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            this.Title += " v" + this._version;
            // Captured here on the UI thread; a plain SynchronizationContext's Send runs the
            // callback on the calling thread, so in the designer the callbacks would run on the
            // worker thread itself.
            this._mainWinContext = SynchronizationContext.Current;
            if (this._mainWinContext == null)
            {
                this._mainWinContext = new SynchronizationContext(); // Create empty context for running in designer
            }

            // The discovery object gets the same collection that Window_Loaded wraps in the
            // ListCollectionView, so devices it adds appear in usbDeviceList.
            this._usbDiscovery = new UsbDeviceDiscovery(this._usbDevices);
            this.Loaded += Window_Loaded;
        }

        #endregion

        #region Public Properties

        // Using a DependencyProperty as the backing store for HostName.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HostNameProperty = DependencyProperty.Register(
            "HostName",
            typeof(string),
            typeof(Window1),
            new UIPropertyMetadata("Hostname"));

        // Using a DependencyProperty as the backing store for IPAddress.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IPAddressProperty = DependencyProperty.Register(
            "IPAddress",
            typeof(string),
            typeof(Window1),
            new UIPropertyMetadata(csDefaultIP));

        // Using a DependencyProperty as the backing store for SubMask.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SubMaskProperty = DependencyProperty.Register(
            "SubMask",
            typeof(string),
            typeof(Window1),
            new UIPropertyMetadata(csDefaultSubMask));

        // Using a DependencyProperty as the backing store for Gateway.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty GatewayProperty = DependencyProperty.Register(
            "Gateway",
            typeof(string),
            typeof(Window1),
            new UIPropertyMetadata(csDefaultGateway));

        // Using a DependencyProperty as the backing store for UnitSerialNumber.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty UnitSerialNumberProperty =
            DependencyProperty.Register(
                "UnitSerialNumber",
                typeof(string),
                typeof(Window1),
                new UIPropertyMetadata("00000"));

        /// <summary>
        /// These five properties wrap the dependency properties above and are the only values the
        /// Set handlers send; UpdateUI overwrites them with what the unit reports, so edits are
        /// lost on a refresh or reselection.
        /// </summary>
        public string IPAddress
        {
            get
            {
                return (string)this.GetValue(IPAddressProperty);
            }

            set
            {
                this.SetValue(IPAddressProperty, value);
            }
        }

        public string SubMask
        {
            get
            {
                return (string)this.GetValue(SubMaskProperty);
            }

            set
            {
                this.SetValue(SubMaskProperty, value);
            }
        }

        public string Gateway
        {
            get
            {
                return (string)this.GetValue(GatewayProperty);
            }

            set
            {
                this.SetValue(GatewayProperty, value);
            }
        }

        public string HostName
        {
            get
            {
                return (string)this.GetValue(HostNameProperty);
            }

            set
            {
                this.SetValue(HostNameProperty, value);
            }
        }

        public string UnitSerialNumber
        {
            get
            {
                return (string)this.GetValue(UnitSerialNumberProperty);
            }

            set
            {
                this.SetValue(UnitSerialNumberProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Also the starting value of _AutoIP, whose last octet SetSerial and UpdateUI rewrite from
        /// the serial number.
        /// </summary>
        private const string csDefaultIP = "192.168.7.220";

        private const string csDefaultSubMask = "255.255.255.0";

        private const string csDefaultGateway = "192.168.1.1";

        /// <summary>
        /// Default per-read timeout in milliseconds; it is also the sleep between polls in
        /// GetResponseThread, so 60 polls take about 60 seconds.
        /// </summary>
        private const int cUsbReadtimeout = 1000;

        /// <summary>
        /// Raised read timeout used while the unit saves settings or copies to SD, restored to
        /// cUsbReadtimeout afterwards in most handlers.
        /// </summary>
        private const int cUsbReadTimeoutCopyPic = 60000;

        private const int cUsbReadTimeoutCopySd = 10000;

        #region Fields

        private string _version;

        /// <summary>
        /// Command text chosen by TestFlash or CopyPicFlash and sent later by the worker thread's
        /// first UI callback; it holds the last test requested.
        /// </summary>
        private string _jsdCmd = null;

        private string _AutoIP = csDefaultIP;

        /// <summary>
        /// Shared device collection: filled through UsbDeviceDiscovery and shown through
        /// _viewUsbDevices.
        /// </summary>
        private ObservableCollection<JSD60Lib.Model.UsbDevice> _usbDevices =
            new ObservableCollection<JSD60Lib.Model.UsbDevice>();

        /// <summary>
        /// Held by the running response thread for its whole polling loop; StartGetResponseThread's
        /// 100 ms WaitOne fails while it is held, which blocks a second test.
        /// </summary>
        private Mutex _cmdResponseMutex;
        /// <summary>
        /// Signalled by the worker thread once it is running, so StartGetResponseThread knows it
        /// may release the mutex for the worker to take.
        /// </summary>
        private AutoResetEvent _cmdResponseStart;
        /// <summary>
        /// UI-thread context passed to GetResponseThread; every control access from the worker goes
        /// through its Send.
        /// </summary>
        public SynchronizationContext _mainWinContext;

        private ListCollectionView _viewUsbDevices;

        private UsbDeviceDiscovery _usbDiscovery;

        #endregion

        #region Private Members

        #region Private

        /// <summary>
        /// Defaults to "en-EN" and scans every command-line argument; only the exact strings
        /// "de-DE", "es-ES" and "fr-FR" change it, and if several are given the last one wins.
        /// </summary>
        private void SetLangauge()
        {
            AppSettings.selectedLanguage = "en-EN";
            string[] args = Environment.GetCommandLineArgs();
            foreach (string arg in args)
            {
                switch (arg)
                {
                    case "de-DE":
                        AppSettings.selectedLanguage = "de-DE";
                        break;
                    case "es-ES":
                        AppSettings.selectedLanguage = "es-ES";
                        break;
                    case "fr-FR":
                        AppSettings.selectedLanguage = "fr-FR";
                        break;
                }
            }
        }       

        /// <summary>
        /// Binds the device list to a view over the shared collection and unlocks extra controls
        /// from the command line: "ultra" shows the default-IP and serial-number controls,
        /// "ultratest" does the same and also shows the test group.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this._viewUsbDevices = new ListCollectionView(this._usbDevices);
            this.usbDeviceList.ItemsSource = this._viewUsbDevices;
            this.UsbDeviceNotFoundTxtBlk.Visibility = Visibility.Visible; // Enable search message

            string[] args = Environment.GetCommandLineArgs();
            foreach (string arg in args)
            {
                // string.Compare is case-sensitive here, so "Ultra" does not match; a result of 0
                // means equal.
                int result = string.Compare(arg, "ultra");
                if (result == 0)
                {
                    // Enable settings for UltraJSD board
                    this.SetDefaultIpBtn.Visibility = Visibility.Visible;
                    this.SetSerialNumber.Visibility = Visibility.Visible;
                    this.UnitSerialNumberBox.IsReadOnly = false;
                }

                result = string.Compare(arg, "ultratest");
                if (result == 0)
                {
                    // Enable settings for UltraJSD board
                    this.SetDefaultIpBtn.Visibility = Visibility.Visible;
                    this.SetSerialNumber.Visibility = Visibility.Visible;
                    this.UnitSerialNumberBox.IsReadOnly = false;
                    this.TestGroup.Visibility = Visibility.Visible;
                }
            }

            // Narrows the window to 650 when the test group was not made visible by an argument.
            if (this.TestGroup.Visibility == Visibility.Collapsed)
            {
                this.Width = 650;
            }
        }       

        /// <summary>
        /// Enables or disables the edit groups and the Refresh button together;
        /// StartGetResponseThread disables them while a test runs.
        /// </summary>
        private void SetControlsIsEnable(bool isEnable)
        {
            this.IpSettingsGroup.IsEnabled = isEnable;
            this.HostNameGroup.IsEnabled = isEnable;
            this.TestGroup.IsEnabled = isEnable;
            this.RefreshBtn.IsEnabled = isEnable;
        }

        #endregion

        #region Events

        /// <summary>
        /// Re-enables the controls when the list gets focus with a selection; every handler's
        /// finally calls usbDeviceList.Focus(), which is how the controls come back after a
        /// threaded test completes.
        /// </summary>
        private void usbDeviceList_GotFocus(object sender, RoutedEventArgs e)
        {
            var list = sender as ListBox;
            if (list.SelectedItems.Count > 0)
            {
                this.SetControlsIsEnable(true);
            }
        }

        /// <summary>
        /// A null selection, such as when the selected device leaves the list, only shows the
        /// not-found message; nothing is connected or read.
        /// </summary>
        private void usbDeviceListSelChng(object sender, SelectionChangedEventArgs e)
        {
            if (this.usbDeviceList.SelectedItem == null)
            {
                // No device, enable device not found message
                this.UsbDeviceNotFoundTxtBlk.Visibility = Visibility.Visible;
                return;
            }

            // The as-cast yields null if the selected item is not a UsbDevice, and Connect would
            // then throw.
            JSD60Lib.Model.UsbDevice device = this.usbDeviceList.SelectedItem as JSD60Lib.Model.UsbDevice;
            // Connects when selected and the unit is read back at once. The device selected before
            // is disconnected here; the item selected at close time is disconnected in
            // Window_Closing.
            foreach (JSD60Lib.Model.UsbDevice previous in e.RemovedItems)
            {
                previous.Disconnect();
            }
            // Connect must come before UpdateUI, which sends five queries to this device straight
            // away.
            device.Connect();
            this.UpdateUI();
            this.UsbDeviceNotFoundTxtBlk.Visibility = Visibility.Hidden; // make room for message
            this.UsbDeviceNotFoundTxtBlk.Text = " "; // clear message
            this.UsbDeviceFoundTxtBlk.Visibility = Visibility.Visible;
            usbDeviceList.Focus();
        }

        // Event handler  on "form" "Set IP" button click                              
        private void SetIP(object sender, RoutedEventArgs e)
        {
            this.SetUnitIP();
        }

        // Event handler  on "form" "Set Default IP" button click
        private void SetDefaultIP(object sender, RoutedEventArgs e)
        {
            // Writes the built-in defaults into the bound fields first, so the screen shows what
            // SetUnitIP then sends.
            this.IPAddress = csDefaultIP;
            this.SubMask = csDefaultSubMask;
            this.Gateway = csDefaultGateway;
            this.SetUnitIP();
            usbDeviceList.Focus();
        }

        // Event handler  on "form" "Set Serial IP" button click
        private void SetSerialIP(object sender, RoutedEventArgs e)
        {
            // Uses the serial-derived address from _AutoIP; before SetSerial or UpdateUI has run,
            // _AutoIP is still csDefaultIP.
            this.IPAddress = this._AutoIP;
            this.SubMask = csDefaultSubMask;
            this.Gateway = csDefaultGateway;
            this.SetUnitIP();
            usbDeviceList.Focus();
        }

        /// <summary>
        /// Sends IP, mask and gateway as three separate commands, each followed by one Read, then
        /// asks the unit to save; the replies are read only to keep the exchange in step and are
        /// not checked.
        /// </summary>
        private void SetUnitIP()
        {
            string response = null;

            JSD60Lib.Model.UsbDevice device = this.usbDeviceList.SelectedItem as JSD60Lib.Model.UsbDevice;
            device.ReadTimeout = cUsbReadtimeout;

            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                String sndPayload = String.Format("{0}{1}", "jsd60.sys.ip", '\t');
                sndPayload += this.IPAddress.Replace('.', '\t');
                sndPayload = String.Format("{0}{1}", sndPayload, '\r');
                device.Send(sndPayload);
                device.Read(ref response);

                sndPayload = String.Format("{0}{1}", "jsd60.sys.mask", '\t');
                sndPayload += this.SubMask.Replace('.', '\t');
                sndPayload = String.Format("{0}{1}", sndPayload, '\r');
                device.Send(sndPayload);
                device.Read(ref response);

                sndPayload = String.Format("{0}{1}", "jsd60.sys.gateway", '\t');
                sndPayload += this.Gateway.Replace('.', '\t');
                sndPayload = String.Format("{0}{1}", sndPayload, '\r');
                device.Send(sndPayload);
                device.Read(ref response);

                // Save settings
                sndPayload = "jsd60.sys.save_settings\r";
                // Saving can take longer than a normal reply, so the read timeout is raised to 60
                // seconds for this one read and restored afterwards.
                device.Send(sndPayload);
                device.ReadTimeout = cUsbReadTimeoutCopyPic;
                device.Read(ref response);
                device.ReadTimeout = cUsbReadtimeout;
            }
            finally
            {
                Mouse.OverrideCursor = null;
                usbDeviceList.Focus();
            }           
        }

        // Event handler  on "form" "Set Name" button click
        private void SetName(object sender, RoutedEventArgs e)
        {
            string result = null;
            string upperHostName = null;
            // The name is upper-cased and written back to the bound property before sending, so
            // the box shows exactly what the unit receives.
            upperHostName = this.HostName.ToUpper();
            this.HostName = upperHostName;

            JSD60Lib.Model.UsbDevice device = this.usbDeviceList.SelectedItem as JSD60Lib.Model.UsbDevice;

            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                device.ReadTimeout = cUsbReadtimeout;
                // Builds "jsd60.sys.host\t<NAME>\r"; the reply is read and discarded, then
                // settings are saved with the long timeout.
                String sndPayload = String.Format("{0}{1}", "jsd60.sys.host", '\t');
                sndPayload = String.Format("{0}{1}", sndPayload, upperHostName);
                sndPayload = String.Format("{0}{1}", sndPayload, '\r');
                device.Send(sndPayload);
                device.Read(ref result);

                // Save settings
                sndPayload = "jsd60.sys.save_settings\r";
                device.Send(sndPayload);
                device.ReadTimeout = cUsbReadTimeoutCopyPic;
                device.Read(ref result);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                usbDeviceList.Focus();
            }
        }

        // Event handler  on "form" "Set Serial" button click
        private void SetSerial(object sender, RoutedEventArgs e)
        {
            int lastOctetStart;
            string newIp;
            string result = null;
            string resultTrimmed = null;

            // Writes the serial number, reads it back, pads the echo to six digits for display and
            // derives _AutoIP from it before saving settings.
            JSD60Lib.Model.UsbDevice device = this.usbDeviceList.SelectedItem as JSD60Lib.Model.UsbDevice;

            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                device.ReadTimeout = cUsbReadtimeout;
                // The first exchange sets the serial number; the reply is read and discarded.
                String sndPayload = String.Format("{0}{1}", "jsd60.sys.serial_number", '\t');
                sndPayload = String.Format("{0}{1}", sndPayload, this.UnitSerialNumber);
                sndPayload = String.Format("{0}{1}", sndPayload, '\r');
                device.Send(sndPayload);
                device.Read(ref result);

                // A bare query with no tab argument reads the value back, and it is that reply,
                // not the typed text, that is displayed and used for the IP.
                sndPayload = String.Format("{0}{1}", "jsd60.sys.serial_number", '\r');
                device.Send(sndPayload);
                device.Read(ref result);

                // Strip off /r
                resultTrimmed = result.Trim(new char[] { '\r' });
                // Padding to six digits means UnitSerialNumber is always at least two characters
                // long, so the Substring below cannot go out of range; e.g. "123" becomes "000123"
                // and an empty reply becomes "000000".
                int len = resultTrimmed.Length;


                // Loop to put '0' in all spaces in serial number
                if (len < 6)
                {
                    // Number of zeros to prepend; "empty" starts null and the string concatenation
                    // treats null as "", so the result is only the zeros.
                    len = 6 - len; // empty space count
                    string empty = null;
                    for (; len > 0; len--)
                    {
                        empty += "0";
                    } // Create a temp string of "0"s

                    this.UnitSerialNumber = empty; // get all zeros
                    this.UnitSerialNumber += resultTrimmed;
                }
                else
                {
                    this.UnitSerialNumber = resultTrimmed;
                }

                // Setup Ip address to only reflect last 2 digits of Serial number
                lastOctetStart = this._AutoIP.LastIndexOf('.') + 1; // Finds the last '.' in AutoIp string
                newIp = this._AutoIP.Remove(lastOctetStart); // remove last octet
                newIp = String.Format("{0}{1}{2}", newIp, '1', this.UnitSerialNumber.Substring(this.UnitSerialNumber.Length - 2));
                this._AutoIP = newIp;

                // Save settings
                sndPayload = "jsd60.sys.save_settings\r";
                // The save uses the 60-second timeout, which is left in place on the device after
                // this handler.
                device.Send(sndPayload);
                device.ReadTimeout = cUsbReadTimeoutCopyPic;
                device.Read(ref result);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                usbDeviceList.Focus();
            }
        }

        // Event handler  on "form" "Refresh" button click
        private void Refresh(object sender, RoutedEventArgs e)
        {
            // Clears any earlier test result, then reads every setting back from the selected
            // device.
            this.TestResultTxtBlk.Text = null;
            this.UpdateUI();
        }

        /// <summary>
        /// Queries IP, mask, gateway, host name and serial number in that order, fills the bound
        /// properties, shows the serial or host-name warning, and recomputes _AutoIP the same way
        /// SetSerial does; it uses whatever read timeout the device currently has.
        /// </summary>
        private void UpdateUI()
        {
            string ipResult = null;
            string subResult = null;
            string gateResult = null;
            string resultHostName = null;
            string res = null;
            string resultTrimmed = null;
            int lastOctetStart;

            JSD60Lib.Model.UsbDevice device = this.usbDeviceList.SelectedItem as JSD60Lib.Model.UsbDevice;

            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                String sndPayload = String.Format("{0}{1}", "jsd60.sys.ip", '\r');
                device.Send(sndPayload);
                device.Read(ref ipResult);
                res = ipResult.Replace('\t', '.');
                this.IPAddress = res.Trim(new char[] { '\r' });

                sndPayload = String.Format("{0}{1}", "jsd60.sys.mask", '\r');
                device.Send(sndPayload);
                device.Read(ref subResult);
                res = subResult.Replace('\t', '.');
                this.SubMask = res.Trim(new char[] { '\r' });

               sndPayload = String.Format("{0}{1}", "jsd60.sys.gateway", '\r');
                device.Send(sndPayload);
                device.Read(ref gateResult);
                res = gateResult.Replace('\t', '.');
                this.Gateway = res.Trim(new char[] { '\r' });

                sndPayload = String.Format("{0}{1}", "jsd60.sys.host", '\r');
                device.Send(sndPayload);
                device.Read(ref resultHostName);
                // The host name reply is trimmed of all surrounding whitespace, not only '\r'.
                this.HostName = resultHostName.Trim();
                
                sndPayload = String.Format("{0}{1}", "jsd60.sys.serial_number", '\r');
                device.Send(sndPayload);
                device.Read(ref res);
                // The serial reply is kept in res only long enough to be trimmed; res is reused
                // here after the address replies.
                resultTrimmed = res.Trim(new char[] { '\r' });

                // Initial JSD board serial number was '12345' and used for unqiue hostname, now is '00000'.
                if (resultTrimmed == "12345" || resultTrimmed == "012345")
                {
                    this.SetSerialNumber.Visibility = Visibility.Visible; // Enable BUTTON
                    this.UnitSerialNumberBox.IsReadOnly = false; // Enable serial number unit entry
                    this.SerialNumberError.Visibility = Visibility.Visible; // Error message ON
                    this.HostNameError.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.SerialNumberError.Visibility = Visibility.Hidden;
                    this.HostNameError.Visibility = Visibility.Visible; // Error message On
                }

                // Same six-digit padding as in SetSerial, so a reply of "12345" shows as "012345".
                int len = resultTrimmed.Length;

                // Loop to put '0' in all spaces in serial number
                if (len < 6)
                {
                    len = 6 - len; // empty space count
                    string empty = null;
                    for (; len > 0; len--)
                    {
                        empty += "0";
                    } // Create a temp string of "0"s

                    this.UnitSerialNumber = empty; // get all zeros
                    this.UnitSerialNumber += resultTrimmed;
                }
                else
                {
                    this.UnitSerialNumber = resultTrimmed;
                }

                // Setup Ip address to only reflect last 2 digits of Serial number
                lastOctetStart = this._AutoIP.LastIndexOf('.') + 1; // Finds the last '.' in AutoIp string
                // Same last-octet rewrite as in SetSerial, run on every refresh and on every new
                // selection.
                ipResult = this._AutoIP.Remove(lastOctetStart);
                ipResult = String.Format("{0}{1}{2}", ipResult, '1', this.UnitSerialNumber.Substring(this.UnitSerialNumber.Length - 2));
                this._AutoIP = ipResult;
            }
            finally
            {
                Mouse.OverrideCursor = null;
                usbDeviceList.Focus();
            }
        }

        /// <summary>
        /// Parses a reply as an integer, returning -1 when it is not one, so callers fall into
        /// their failure or default branch; e.g. "0\r" gives 0 and "ERR" gives -1.
        /// </summary>
        private int GetIntValue(ref string response)
        {
            int result;
            // Trim already drops surrounding whitespace including '\r'; the parse then needs the
            // remaining text to be a plain integer.
            var resultTrimmed = response.Trim().TrimEnd(new char[] { '\r' });
            if (!Int32.TryParse(resultTrimmed, out result))
            {
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Runs the restore-flash check on the worker thread because the reply may take up to about
        /// 60 seconds.
        /// </summary>
        private void TestFlash(object sender, RoutedEventArgs e)
        {
            // Only stores the command; the worker's first UI callback sends it, and the worker
            // shows Pass when the first tab-separated reply field is "0".
            this._jsdCmd = String.Format("{0}{1}", "jsd60.cal.restore_flash_check", '\r');
            this.TestResultTxtBlk.Foreground = Brushes.Blue;
            this.TestResultTxtBlk.Text = "Sending Command..";
            this.StartGetResponseThread();
        }

        /// <summary>
        /// Same threaded flow as TestFlash, with the command that saves the picture to restore
        /// flash.
        /// </summary>
        private void CopyPicFlash(object sender, RoutedEventArgs e)
        {
            _jsdCmd = String.Format("{0}{1}", "jsd60.cal.save_pic_to_restore_flash", '\r');
            TestResultTxtBlk.Foreground = Brushes.Blue;
            TestResultTxtBlk.Text = "Sending Command..";
            StartGetResponseThread();
        }

        /// <summary>
        /// Runs synchronously on the UI thread with a 60-second read timeout and maps the integer
        /// reply to a message: 0 is success, 1 to 5 are known failures, and anything else,
        /// including an unparseable reply (-1), is "Unknown Error".
        /// </summary>
        private void CopyToSd(object sender, RoutedEventArgs e)
        {
            string respStr = null;

            JSD60Lib.Model.UsbDevice device = this.usbDeviceList.SelectedItem as JSD60Lib.Model.UsbDevice;

            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // Final copy
                String sndPayload = String.Format("{0}{1}", "jsd60.sys.save_config_sd", '\r');
                // The command is sent before the timeout is raised; only the Read that follows
                // depends on it.
                device.Send(sndPayload);
                device.ReadTimeout = cUsbReadTimeoutCopyPic; // 60 seconds...
                device.Read(ref respStr);
                device.ReadTimeout = cUsbReadtimeout; // return to default...

                // Codes 4 and 5 share one message below.
                int copyResult = this.GetIntValue(ref respStr);
                if (copyResult == 0)
                {
                    TestResultTxtBlk.Foreground = Brushes.Blue;
                    TestResultTxtBlk.Text = "Copied To SD";
                }
                else
                {
                    TestResultTxtBlk.Foreground = Brushes.Red;
                    switch (copyResult)
                    {
                        case 1:
                            this.TestResultTxtBlk.Text = "Copy To SD Fail: Not Present";
                            break;

                        case 2:
                            this.TestResultTxtBlk.Text = "Copy To SD Fail: Write Protected";
                            break;

                        case 3:
                            this.TestResultTxtBlk.Text = "Copy To SD Fail: Not Formatted";
                            break;

                        case 4:
                        case 5:
                            this.TestResultTxtBlk.Text = "Copy To SD Fail: Can't Open";
                            break;

                        default:
                            this.TestResultTxtBlk.Text = "Copy To SD Fail: Unknown Error";
                            break;
                    }
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
                usbDeviceList.Focus();
            }
        }

        /// <summary>
        /// Sends the current UTC time as whole seconds since 1970-01-01 and shows the unit's reply,
        /// interpreted as seconds since 1970, as a date and time.
        /// </summary>
        private void SetTime(object sender, RoutedEventArgs e)
        {
            double currentTimeInSec;
            uint utcInSec;
            string result = null;

            // calculate UTC
            currentTimeInSec = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // The cast truncates the fractional second, e.g. 1.5 seconds past a whole second is
            // sent as that whole second.
            utcInSec = (uint)currentTimeInSec;

            JSD60Lib.Model.UsbDevice device = this.usbDeviceList.SelectedItem as JSD60Lib.Model.UsbDevice;

            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                device.ReadTimeout = cUsbReadtimeout;
                // Builds "jsd60.sys.time\t<seconds>\r".
                string sndPayload = String.Format("{0}{1}", "jsd60.sys.time" + '\t', utcInSec.ToString());
                sndPayload = String.Format("{0}{1}", sndPayload, '\r');
                device.Send(sndPayload);
                device.Read(ref result);
                currentTimeInSec = Convert.ToDouble(result);
                DateTime displayDate = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(currentTimeInSec);

                // A reply of two characters or fewer is treated as a failure code rather than a
                // time; longer replies are shown as the date computed above.
                if (result.Length <= 2)
                {
                    this.TestResultTxtBlk.Foreground = Brushes.Red;
                    this.TestResultTxtBlk.Text = "Set Time Failed :" + result;
                }
                else
                {
                    this.TestResultTxtBlk.Foreground = Brushes.Blue;
                    this.TestResultTxtBlk.Text = "UTC: " + displayDate.ToString("G");
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
                usbDeviceList.Focus();
            }            
        }

        /// <summary>
        /// Queries the digital input and maps its integer status to a message; codes 0, 2, 3, 4 and
        /// 8 are shown in blue, and any other value, including -1 for an unparseable reply, is
        /// shown in red as "Fail: &lt;n&gt;".
        /// </summary>
        private void DIStatus(object sender, RoutedEventArgs e)
        {
            string portResult = null;

            JSD60Lib.Model.UsbDevice device = this.usbDeviceList.SelectedItem as JSD60Lib.Model.UsbDevice;

            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                device.ReadTimeout = cUsbReadtimeout;
                String sndPayload = String.Format("{0}{1}", "jsd60.sys.di84", '\r');
                device.Send(sndPayload);
                device.Read(ref portResult);
                // GetIntValue trims the reply, so a trailing '\r' does not stop the parse.
                var res = this.GetIntValue(ref portResult);

                TestResultTxtBlk.Foreground = Brushes.Blue;
                switch (res)
                {
                    case 0:
                        this.TestResultTxtBlk.Text = "Present: Waiting For Data";
                        break;

                    case 2:
                        this.TestResultTxtBlk.Text = "Present: PCM Data";
                        break;

                    case 3:
                        this.TestResultTxtBlk.Text = "Present: AC3 Data";
                        break;

                    case 4:
                        this.TestResultTxtBlk.Text = "Present: DTS Data";
                        break;

                    case 8:
                        this.TestResultTxtBlk.Text = "Present: AAC Data";
                        break;

                    default:
                        this.TestResultTxtBlk.Foreground = Brushes.Red;
                        this.TestResultTxtBlk.Text = string.Format("Fail: {0}", res);
                        break;
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
                usbDeviceList.Focus();
            }            
        }

        /// <summary>
        /// Expects a reply of two tab-separated numbers, Celsius then Fahrenheit, e.g. "23.5\t74.3"
        /// shows as "Temperature: 23.5°C , 74.3°F"; anything else shows the raw reply as a bad
        /// response.
        /// </summary>
        private void Temperature(object sender, RoutedEventArgs e)
        {
            string temperatureResult = null;

            JSD60Lib.Model.UsbDevice device = this.usbDeviceList.SelectedItem as JSD60Lib.Model.UsbDevice;

            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                device.ReadTimeout = cUsbReadtimeout;
                String sndPayload = String.Format("{0}{1}", "jsd60.sys.temperature", '\r');
                device.Send(sndPayload);
                device.Read(ref temperatureResult);
                // Trim removes the trailing '\r' first, so the Fahrenheit field parses cleanly.
                string[] temperature = temperatureResult.Trim().Split('\t');

                double celcius, fahrenheit;
                // Both values must parse; a reply with only one field or a non-number goes to the
                // red branch.
                if (temperature.Length > 1 && double.TryParse(temperature[0], out celcius) && double.TryParse(temperature[1], out fahrenheit))
                {
                    this.TestResultTxtBlk.Foreground = Brushes.Blue;
                    this.TestResultTxtBlk.Text = string.Format("Temperature: {0:N1}°C , {1:N1}°F", celcius, fahrenheit);
                }
                else
                {
                    this.TestResultTxtBlk.Foreground = Brushes.Red;
                    this.TestResultTxtBlk.Text = string.Format("Bad Response: {0}", temperatureResult);
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
                usbDeviceList.Focus();
            }
        }
             
        /// <summary>
        /// Writes the typed text to the unit's log as "jsd60.sys.log_write\t&lt;text&gt;\r"; the
        /// reply is read and discarded.
        /// </summary>
        private void LogEntry(object sender, RoutedEventArgs e)
        {
            string respStr = null;

            // Both length checks return before any device access, so an empty or over-long entry
            // never reaches the unit.
            if (this.LogEntryBox.Text.Length == 0)
            {
                this.TestResultTxtBlk.Foreground = Brushes.Red;
                this.TestResultTxtBlk.Text = "No Event Text Entered";
                return;
            }

            // The limit is 50 characters; exactly 50 is accepted.
            if (this.LogEntryBox.Text.Length > 50)
            {
                this.TestResultTxtBlk.Foreground = Brushes.Red;
                this.TestResultTxtBlk.Text = "Text Too Long";
                return;
            }

            JSD60Lib.Model.UsbDevice device = this.usbDeviceList.SelectedItem as JSD60Lib.Model.UsbDevice;

            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                device.ReadTimeout = cUsbReadtimeout;
                // The text is sent as typed; a tab in it would add a field to the command.
                String sndPayload = String.Format("{0}{1}{2}\r", "jsd60.sys.log_write", '\t', this.LogEntryBox.Text);

                device.Send(sndPayload);
                device.Read(ref respStr);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                usbDeviceList.Focus();
            }
        }
        #endregion

        #region Other

        // Starts thread for get responce from UJSD
        private void StartGetResponseThread()
        {
            // The mutex and event are created on first use and reused for every later test.
            if (this._cmdResponseMutex == null)
            {
                this._cmdResponseMutex = new Mutex();
            }

            if (this._cmdResponseStart == null)
            {
                this._cmdResponseStart = new AutoResetEvent(false);
            }

            // Succeeds only when no response thread holds the mutex; while a worker is polling,
            // this 100 ms wait times out and the else branch reports that a response is already
            // awaited.
            if (this._cmdResponseMutex.WaitOne(100))
            {
                ThreadStart threadStart = () => this.GetResponseThread(this._mainWinContext);
                Thread t = new Thread(threadStart) { Name = "Get USB Response" };
                t.Start();

                // The worker signals the event and then blocks on the mutex this thread still
                // holds; releasing it after the signal lets the worker take it for its whole
                // polling loop.
                this._cmdResponseStart.WaitOne(); // wait for thread to start
                this._cmdResponseMutex.ReleaseMutex();

                this.TestResultTxtBlk.Text = "Thread Running";
                // Controls and cursor stay locked until the worker's final callback restores the
                // cursor and refocuses the list, whose GotFocus handler re-enables the controls.
                this.SetControlsIsEnable(false);
                Mouse.OverrideCursor = Cursors.Wait;
            }
            else
            {
                this.TestResultTxtBlk.Foreground = Brushes.Blue;
                this.TestResultTxtBlk.Text = "Already Waiting For Command Response";
            }
        }

        /// <summary>
        /// Runs on the UI thread from the worker's last callback; refocusing the list is what
        /// triggers usbDeviceList_GotFocus to re-enable the controls.
        /// </summary>
        private void ResonseTheadComplete()
        {
            Mouse.OverrideCursor = null;
            usbDeviceList.Focus();
        }

        // Thread for send command and read responce from UJSD
        public void GetResponseThread(SynchronizationContext mainWin)
        {
            // Worker body: sends _jsdCmd, waits one read timeout, then polls once per second for
            // up to 60 polls, all UI and device work done through synchronous Sends to the UI
            // thread, and always finishes with the completion callback.
            JSD60Lib.Model.UsbDevice dev = null;
            int responseBytesRead = 0;
            string resp = null;
            // Shared with the callbacks below: it counts down the polls, shows the remaining
            // count, and is set to 0 by the reader when a reply arrives, which the loop then
            // decrements to -1.
            int timeoutSeconds = 60;

            // Sends the stored command to whichever device is selected when the callback runs.
            SendOrPostCallback displayCmdDelegate = delegate
                                                    {
                                                        this.TestResultTxtBlk.Foreground = Brushes.Blue;
                                                        this.TestResultTxtBlk.Text = "Thread Sending Command...";
                                                        dev =
                                                            this.usbDeviceList.SelectedItem as JSD60Lib.Model.UsbDevice;
                                                        dev.Send(this._jsdCmd);
                                                    };

            // One poll: a non-blocking read with a 100 ms per-read timeout; a reply ends polling
            // and is judged by its first tab-separated field, otherwise the countdown is shown.
            SendOrPostCallback readResponseDelegate = delegate
                                                      {
                                                          this.TestResultTxtBlk.Text = "Reading USB Port..";
                                                          dev =
                                                              this.usbDeviceList.SelectedItem as JSD60Lib.Model.UsbDevice;
                                                          dev.ReadTimeout = 100; // Timeout for each read

                                                          // ReadNonBlocking returns the number of bytes read;
                                                          // 0 means nothing arrived yet and polling continues.
                                                          responseBytesRead = dev.ReadNonBlocking(ref resp);
                                                          if (responseBytesRead > 0)
                                                          {
                                                              string[] para = resp.Split(
                                                                  "\t".ToCharArray(),
                                                                  StringSplitOptions.RemoveEmptyEntries);

                                                              // "0" in the first field is a pass; any other first
                                                              // field is shown as a fail.
                                                              if (para[0] == "0")
                                                              {
                                                                  this.TestResultTxtBlk.Text = "Pass";
                                                              }
                                                              else
                                                              {
                                                                  this.TestResultTxtBlk.Foreground = Brushes.Red;
                                                                  this.TestResultTxtBlk.Text = "Fail";
                                                              }

                                                              // Setting 0 here makes the loop's decrement reach
                                                              // -1, so timeoutDelegate does not overwrite the
                                                              // Pass/Fail text.
                                                              timeoutSeconds = 0; // end the looping
                                                          }
                                                          else
                                                          {
                                                              this.TestResultTxtBlk.Text =
                                                                  string.Format(
                                                                      "Waiting For Response: {0}",
                                                                      timeoutSeconds);
                                                          }
                                                      };

            // Shows Fail only when the count ran out exactly at 0, which happens when 60 polls
            // passed with no reply; a received reply leaves it at -1.
            SendOrPostCallback timeoutDelegate = delegate
                                                 {
                                                     if (timeoutSeconds == 0)
                                                     {
                                                         this.TestResultTxtBlk.Foreground = Brushes.Red;
                                                         this.TestResultTxtBlk.Text = "Fail";
                                                     }

                                                     this.ResonseTheadComplete();
                                                 };

            // It's safer/better to get response from the serial driver for circular buffer versus issuing a command....
            this._cmdResponseStart.Set();
            // Blocks until StartGetResponseThread releases the mutex after seeing the signal
            // above, then holds it until the finally block.
            this._cmdResponseMutex.WaitOne();
            try
            {
                // Send, not Post, so the command is on its way before the worker starts sleeping.
                mainWin.Send(displayCmdDelegate, null); // Issue Test Cmd...
                // Gives the unit one read timeout (1000 ms) to process the command before the
                // first poll.
                Thread.Sleep(cUsbReadtimeout); // Wait for USB board to srpocess cmd
                // Starting at 60 with one decrement per poll, a unit that never answers is polled
                // 60 times, showing "Waiting For Response: 60" down to 1, before the count reaches
                // 0 and the loop breaks.
                do
                {
                    mainWin.Send(readResponseDelegate, null);
                    Thread.Sleep(cUsbReadtimeout);
                    timeoutSeconds--;
                    if (timeoutSeconds <= 0)
                    {
                        break;
                    }
                }
                while (true);
            }
            finally
            {
                // Runs on the UI thread both after normal completion and after an exception in the
                // loop, so the cursor and focus are always restored.
                mainWin.Send(timeoutDelegate, null);

                // Released after the completion is posted, and also when the loop throws, so the
                // next test can take the mutex.
                this._cmdResponseMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Disconnects the selected device and destroys the shared data source, but only when
        /// something is selected; with no selection neither call is made.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.usbDeviceList.SelectedItem != null)
            {
                JSD60Lib.Model.UsbDevice device = this.usbDeviceList.SelectedItem as JSD60Lib.Model.UsbDevice;
                device.Disconnect();
                // Called after Disconnect, so the device is released before the data source is
                // torn down.
                JSDDataSource.Instance.Destroy();
            }
        }

        /// <summary>
        /// Closing the window raises Window_Closing, which releases the selected device.
        /// </summary>
        private void IpSetCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        

        #endregion

        #endregion
    }
}
