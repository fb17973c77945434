using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JSD60.Properties;
using JSD60.UI;
using JSD60Lib.Model;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for DlgCommSettings.xaml
    /// </summary>
    public partial class DlgCommSettings
    {
        /// <summary>
        /// Working Connection whose edit is opened on load and then either committed by OK or
        /// rolled back by Cancel.
        /// </summary>
        private Connection _connection;
        private ListCollectionView _viewNetDevices;
        private ListCollectionView _viewUsbDevices;
        private ListCollectionView _viewSerialDevices;

        public DlgCommSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when Window is loaded
        /// </summary>
        private void DCS_Loaded(object sender, RoutedEventArgs e)
        {
            // initialize access to DataSource
            JSDDataSource dataSource = JSDDataSource.Instance;

            // BeginEdit snapshots the connection so CancelEdit on Cancel can restore the values it
            // had on entry.
            _connection = DataContext as Connection;
            ((IEditableObject)_connection).BeginEdit();

            // setup net dev view for sorting and filtering and databind it
            _viewNetDevices = new ListCollectionView(JSDDataSource.Instance.NetDeviceList);
            // Groups network devices into auto-detected and manually added entries.
            _viewNetDevices.GroupDescriptions.Add(new PropertyGroupDescription("AutoDetected"));
            // Applies the filter before the view is bound, so hidden auto-detected entries never
            // show up even briefly.
            netDisplayAutoDetected(_connection.AutoDetectTcpIP);
            netDeviceList.ItemsSource = _viewNetDevices;

            // setup the usb view and databind it
            _viewUsbDevices = new ListCollectionView(JSDDataSource.Instance.UsbDeviceList);
            usbDeviceList.ItemsSource = _viewUsbDevices;

            // setup the serial view and databind it
            _viewSerialDevices = new ListCollectionView(JSDDataSource.Instance.SerialDevices);
            serialDeviceList.ItemsSource = _viewSerialDevices;
        }


        /// <summary>
        /// Updates the current values for all communications
        /// </summary>
        private void UpdateCommSettings()
        {
            // Each of the three selections is written even when empty, so a list without a
            // selection stores null on the connection.
            _connection.NetDevice = netDeviceList.SelectedItem as NetDevice;
            _connection.UsbDevice = usbDeviceList.SelectedItem as UsbDevice;
            _connection.SerialDevice = serialDeviceList.SelectedItem as SerialDevice;
            ((IEditableObject)_connection).EndEdit();
        }

        #region Net Controls

        /// <summary>
        ///  Select the current NetDevice 
        /// </summary>
        private void netDeviceList_Loaded(object sender, RoutedEventArgs e)
        {
            netDeviceList.SelectedItem = _connection.NetDevice;
        }

        /// <summary>
        /// Binding for AutoDetected checkbox
        /// </summary>
        /// <param name="display">if set to <c>true</c> [display].</param>
        private void netDisplayAutoDetected(bool display)
        {
            // Clearing uses assignment but hiding uses +=, so the same predicate can be chained
            // more than once; WPF keeps the last delegate's result.
            if (display)
                _viewNetDevices.Filter = null;
            else
                _viewNetDevices.Filter += FilterAutoDetectNet;
        }

        /// <summary>
        /// Filters the name of the view to not display Auto Detected Networks
        /// </summary>
        /// <param name="de">De.</param>
        /// <returns></returns>
        public bool FilterAutoDetectNet(object de)
        {
            NetDevice Net = de as NetDevice;

            // Throws if the list ever holds an item that is not a NetDevice.
            return Net.AutoDetected == false;
        }

        /// <summary>
        /// Displays the Auto detected net.
        /// </summary>
        private void displayAutoDetectNet_Click(object sender, RoutedEventArgs e)
        {
            netDisplayAutoDetected(((CheckBox)sender).IsChecked.Value);
        }

        /// <summary>
        /// Adds new manual IP Address.
        /// </summary>
        private void ipManualAdd_Click(object sender, RoutedEventArgs e)
        {
            // A new entry starts with placeholder text and is not auto-detected, so EditNetDevice
            // will open it for editing right away.
            NetDevice newIP = new NetDevice(Properties.Resources.NewIPAddress, Properties.Resources.Unknown, Properties.Resources.Unknown, Properties.Resources.Unknown, Properties.Resources.Unknown, Properties.Resources.Unknown, false, false);
            JSDDataSource.Instance.NetDeviceList.Add(newIP);
            netDeviceList.SelectedItem = newIP;
            EditNetDevice();
        }

        /// <summary>
        /// Removes the manual IP address.
        /// </summary>
        private void ipManualRemove_Click(object sender, RoutedEventArgs e)
        {
            if(netDeviceList.SelectedItem != null)
            {
                NetDevice device = netDeviceList.SelectedItem as NetDevice;
                if(MessageBox.Show(String.Format(Properties.Resources.PromptDeleteNetDevice, device.Address), Properties.Resources.PromptDeleteNetDeviceCaption, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    JSDDataSource.Instance.NetDeviceList.Remove(device);
            }
        }

        /// <summary>
        /// Removes all manual IP addresses.
        /// </summary>
        private void ipManualRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            // The remove-all prompt only appears when some entry is selected; auto-detected entries
            // are kept.
            if (netDeviceList.SelectedIndex > -1 && MessageBox.Show(Properties.Resources.PromptDeleteNetDeviceAll, Properties.Resources.PromptDeleteNetDeviceCaption, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                for (int i = JSDDataSource.Instance.NetDeviceList.Count - 1; i >= 0; i--)
                    if (!JSDDataSource.Instance.NetDeviceList[i].AutoDetected)
                        JSDDataSource.Instance.NetDeviceList.RemoveAt(i);
        }

         /// <summary>
        /// Advanced options for a specific NetDevice
        /// </summary>
        private void netDevice_AdvancedClick(object sender, RoutedEventArgs e)
        {
            if (netDeviceList.SelectedItem == null)
                return;

            // The dialog edits the selected device directly; OK or Cancel in this window does not
            // roll those changes back.
            AdvancedCommDialog netUI = new AdvancedCommDialog(netDeviceList.SelectedItem as NetDevice) { Owner = Application.Current.MainWindow };
            netUI.ShowDialog();
        }

        /// <summary>
        /// Called when the netDeviceList listbox is double clicked
        /// </summary>
        private void netDeviceList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditNetDevice();
        }

        private void editIPAddres_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox edit = sender as TextBox;
            edit.SelectAll();
        }

        /// <summary>
        /// Called when the user selects edit or double clicks a net device.  Puts the item in edit mode.
        /// </summary>
        private void EditNetDevice()
        {
            if (netDeviceList.SelectedItem == null)
                return;

            // set the selected item to be the current edit item
            IEditableCollectionView view = (IEditableCollectionView)netDeviceList.Items;
            NetDevice selectedDevice = netDeviceList.SelectedItem as NetDevice;

            //Auto Detect are not editable
            if (selectedDevice.AutoDetected)
                return;

            // Auto-detected devices are never put into edit mode.
            view.EditItem(selectedDevice);

            // get the container for the current edit item
            // and move focus from root UpdateSourceTrigger 
            // to the UpdateSourceTrigger=PropertyChanged
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                new ThreadStart(
                    delegate
                        {
                            UIElement container =
                                netDeviceList.ItemContainerGenerator.ContainerFromItem(selectedDevice) as UIElement;
                            if (container != null)
                            {
                                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                                // Moves focus from the list item into its first focusable child,
                                // the editable address box.
                                container.MoveFocus(tRequest);
                            }
                        }
                    ));
        }

        /// <summary>
        /// Called when escape button is pressed during editing of a net device.  Aborts the edit.
        /// </summary>
        private void CancelChangeAddress(object sender, ExecutedRoutedEventArgs e)
        {
            IEditableCollectionView view = (IEditableCollectionView)netDeviceList.Items;
            NetDevice netDevice = netDeviceList.SelectedItem as NetDevice;
            // Only acts when the selected device is the item being edited, so Escape outside edit
            // mode does nothing.
            if (netDevice != null && view.IsEditingItem && view.CurrentEditItem == netDevice)
            {
                view.CancelEdit();
                netDeviceList.Items.MoveCurrentTo(netDevice);
            }
        }

        /// <summary>
        /// Called when enter button is pressed during editing of a net device.  Makes the edits permanent
        /// </summary>
        private void CommitChangeAddress(object sender, ExecutedRoutedEventArgs e)
        {
            IEditableCollectionView view = (IEditableCollectionView)netDeviceList.Items;
            NetDevice netDevice = netDeviceList.SelectedItem as NetDevice;
            if (netDevice != null && view.IsEditingItem && view.CurrentEditItem == netDevice)
            {
                // The host type is recorded even when invalid; the entry is still committed and
                // only a warning is shown.
                UriHostNameType type = Uri.CheckHostName(netDevice.Address);
                netDevice.AddressType = type;
                if (type != UriHostNameType.IPv4 && type != UriHostNameType.Dns)
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                         new ThreadStart(delegate { MessageBox.Show(Properties.Resources.InvalidIPEntry, Properties.Resources.InvalidEntry, MessageBoxButton.OK, MessageBoxImage.Warning); }));
                view.CommitEdit();
                netDeviceList.Items.MoveCurrentTo(netDevice);
                // Refreshes the shared device list after the commit so the edited address is shown
                // everywhere it is bound.
                JSDDataSource.Instance.RefreshNetDevices();
            }
        }

        /// <summary>
        /// Called when focus changes before exiting edit mode
        /// </summary>
        private void CommitChangeAddressOnLostFocus(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Commits only when focus is lost; the null arguments are safe because
            // CommitChangeAddress never reads them.
            if (!(bool)e.NewValue)
               CommitChangeAddress(null,null);
        }
        #endregion Net Controls

        #region Basic Button Commands

        /// <summary>
        /// Cancel the current changes and restore defaults
        /// </summary>
        private void CancelUpdate()
        {
            ((IEditableObject)_connection).CancelEdit();
        }

        #endregion Basic Button Commands

        #region Usb Controls

        /// <summary>
        /// Select the current UsbDevice 
        /// </summary>
        private void usbDeviceList_Loaded(object sender, RoutedEventArgs e)
        {
            usbDeviceList.SelectedItem = _connection.UsbDevice;
        }

        /// <summary>
        /// Called to display Advance USB Settings
        /// </summary>
        private void usbDevice_AdvancedClick(object sender, RoutedEventArgs e)
        {
            if (usbDeviceList.SelectedItem == null)
                return;

            AdvancedCommDialog usbUi = new AdvancedCommDialog(usbDeviceList.SelectedItem as UsbDevice) { Owner = Application.Current.MainWindow };
            usbUi.ShowDialog();
        }




        /// <summary>
        /// Called when the remove USB address button is clicked
        /// </summary>
        private void usbManualRemove_Click(object sender, RoutedEventArgs e)
        {
            if (usbDeviceList.SelectedItem != null)
            {
            }
        }
        #endregion Usb Controls

        #region Serial Controls
        /// <summary>
        /// Select the current SerialDevice 
        /// </summary>
        private void serialDeviceList_Loaded(object sender, RoutedEventArgs e)
        {
            serialDeviceList.SelectedItem = _connection.SerialDevice;
        }

        /// <summary>
        /// Called to display Advance Serail Settings
        /// </summary>
        private void serialDevice_AdvancedClick(object sender, RoutedEventArgs e)
        {
            if (serialDeviceList.SelectedItem == null)
                return;
            
            AdvancedCommDialog serialUI = new AdvancedCommDialog(serialDeviceList.SelectedItem as SerialDevice) { Owner = Application.Current.MainWindow };
            serialUI.ShowDialog();
        }
        #endregion Serial Controls
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            ((ICommand)Commands.CloseDialog).Execute(null);
            // Runs after the close command, so the dialog's controls are still read after closing
            // is requested.
            UpdateCommSettings();
        }


        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ((ICommand)Commands.CloseDialog).Execute(null);
            // Rolls back to the values saved at BeginEdit in DCS_Loaded.
            CancelUpdate(); 
        }
    }
}
