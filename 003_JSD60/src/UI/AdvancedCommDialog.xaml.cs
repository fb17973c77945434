/*
 * Edits one device's communication settings: retry count, read and write timeouts, and two poll
 * intervals. The constructor copies them from the device into five int dependency properties,
 * which the window binds to through DataContext = this. Closing through CloseDialog writes them
 * back only when the command parameter parses as true. The device is held as object and handled
 * for three types, NetDevice, UsbDevice and SerialDevice, each with the same five members.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JSD60.DefaultSkin.Views;
using JSD60Lib.Model;

namespace JSD60.UI
{
    /// <summary>
    /// Interaction logic for AdvancedCommDialog.xaml
    /// </summary>
    public partial class AdvancedCommDialog
    {
        /// <summary>
        /// Typed as object so any of the three device types fits; its runtime type picks the branch
        /// in LoadParams and SaveParams.
        /// </summary>
        private object _dev;

        public AdvancedCommDialog(object dev)
        {
            // Values are loaded before InitializeComponent, so the bindings see the device's
            // settings from the start; a null dev fails at GetType in LoadParams.
            _dev = dev;
            LoadParams();
            DataContext = this;
            InitializeComponent();
        }
        public void LoadParams()
        {
            Type devType = _dev.GetType();
            // Matches the exact runtime type, not derived types: an instance of a subclass of
            // these three loads nothing, and the five properties keep their default of 0.
            if (devType == typeof(NetDevice))
            {
                NetDevice nDev = (_dev as NetDevice);
                RetryCount = nDev.RetryCount;
                ReadTimeout = nDev.ReadTimeout;
                WriteTimeout = nDev.WriteTimeout;
                LevelsQuery = nDev.LevelPollInterval;
                DeltaQuery = nDev.StatusPollInterval;
            }
            if (devType == typeof(UsbDevice))
            {
                UsbDevice uDev = (_dev as UsbDevice);
                RetryCount = uDev.RetryCount;
                ReadTimeout = uDev.ReadTimeout;
                WriteTimeout = uDev.WriteTimeout;
                LevelsQuery = uDev.LevelPollInterval;
                DeltaQuery = uDev.StatusPollInterval;
            }
            if (devType == typeof(SerialDevice))
            {
                SerialDevice sDev = (_dev as SerialDevice);
                RetryCount = sDev.RetryCount;
                ReadTimeout = sDev.ReadTimeout;
                WriteTimeout = sDev.WriteTimeout;
                LevelsQuery = sDev.LevelPollInterval;
                DeltaQuery = sDev.StatusPollInterval;
            }
        }
        public void SaveParams()
        {
            // Uses the same exact-type dispatch as LoadParams; LevelsQuery maps to
            // LevelPollInterval and DeltaQuery maps to StatusPollInterval.
            Type devType = _dev.GetType();
            if (devType == typeof(NetDevice))
            {
                NetDevice nDev = (_dev as NetDevice);
                nDev.RetryCount = RetryCount;
                nDev.ReadTimeout = ReadTimeout;
                nDev.WriteTimeout = WriteTimeout;
                nDev.LevelPollInterval = LevelsQuery;
                nDev.StatusPollInterval = DeltaQuery;
            }
            if (devType == typeof(UsbDevice))
            {
                UsbDevice uDev = (_dev as UsbDevice);
                uDev.RetryCount = RetryCount;
                uDev.ReadTimeout = ReadTimeout;
                uDev.WriteTimeout = WriteTimeout;
                uDev.LevelPollInterval = LevelsQuery;
                uDev.StatusPollInterval = DeltaQuery;
            }
            if (devType == typeof(SerialDevice))
            {
                SerialDevice sDev = (_dev as SerialDevice);
                sDev.RetryCount = RetryCount;
                sDev.ReadTimeout = ReadTimeout;
                sDev.WriteTimeout = WriteTimeout;
                sDev.LevelPollInterval = LevelsQuery;
                sDev.StatusPollInterval = DeltaQuery;
            }
        }

        public int LevelsQuery
        {
            get { return (int)GetValue(LevelsQueryProperty); }
            set { SetValue(LevelsQueryProperty, value); }
        }
        public int DeltaQuery
        {
            get { return (int)GetValue(DeltaQueryProperty); }
            set { SetValue(DeltaQueryProperty, value); }
        }
        public int RetryCount
        {
            get { return (int)GetValue(RetryCountProperty); }
            set { SetValue(RetryCountProperty, value); }
        }
        public int ReadTimeout
        {
            get { return (int)GetValue(ReadTimeoutProperty); }
            set { SetValue(ReadTimeoutProperty, value); }
        }
        public int WriteTimeout
        {
            get { return (int)GetValue(WriteTimeoutProperty); }
            set { SetValue(WriteTimeoutProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so each of the five starts at 0 until LoadParams sets it.
        /// </summary>
        public static readonly DependencyProperty LevelsQueryProperty =
            DependencyProperty.Register("LevelsQuery", typeof(int), typeof(AdvancedCommDialog));
        public static readonly DependencyProperty DeltaQueryProperty =
            DependencyProperty.Register("DeltaQuery", typeof(int), typeof(AdvancedCommDialog));
        public static readonly DependencyProperty RetryCountProperty =
            DependencyProperty.Register("RetryCount", typeof(int), typeof(AdvancedCommDialog));
        public static readonly DependencyProperty ReadTimeoutProperty =
            DependencyProperty.Register("ReadTimeout", typeof(int), typeof(AdvancedCommDialog));
        public static readonly DependencyProperty WriteTimeoutProperty =
            DependencyProperty.Register("WriteTimeout", typeof(int), typeof(AdvancedCommDialog));

        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // bool.Parse accepts only "True" or "False" in any letter case; any other text throws
            // FormatException and a null parameter throws ArgumentNullException, so Close is not
            // reached. After a parsed value the window always closes, and the settings are saved
            // only for true.
            if (bool.Parse((string)e.Parameter))
            {
                SaveParams();
            }
            this.Close();
        }
    }
}
