using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using JSD60Lib.Model;
using JSD60Lib.Properties;
using Xunit;

namespace JSD60.Tests
{
    public class UsbTests
    {
        private const string Guid = "{62ac7b8d-2175-459a-82cf-7730762bb7f9}";

        // UsbDevice's constructor reads its defaults from JSDDataSource.Instance, which cannot start
        // here (and would start network discovery), so the device is made without it and given its
        // interface path through UsbDevice's own parsing.
        private static UsbDevice Device(string path)
        {
            UsbDevice dev = (UsbDevice)RuntimeHelpers.GetUninitializedObject(typeof(UsbDevice));
            typeof(UsbDevice).GetMethod("ParseUsbPathName", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dev, new object[] { path });
            return dev;
        }

        [Theory]
        [InlineData(@"\\?\usb#vid_04d8&pid_0053#6&2c24ce2e&0&4#" + Guid, "4", true)]      // the port after the last '&'
        [InlineData(@"\\?\usb#vid_04d8&#" + Guid, null, false)]                                // nothing between '&' and '#'
        public void SerialLabelIsTheTextAfterTheLastAmpersandUpToHash(string path, string label, bool available)
        {
            UsbDevice dev = Device(path);
            Assert.Equal(label == null ? Resources.UsbDeviceError : Resources.UsbPort + " " + label, dev.SerialNumber);
            Assert.Equal(available, dev.Available);
            Assert.Equal(path, dev.PathName);
        }

        [Theory]
        [InlineData(@"\\?\usb#vid_04d8&pid_0053#6&2c24ce2e&0&4#" + Guid, @"\\?\usb#vid_04d8&pid_0053#7&11111111&0&4#" + Guid, true)]
        [InlineData(@"\\?\usb#vid_04d8&pid_0053#6&2c24ce2e&0&4#" + Guid, @"\\?\usb#vid_04d8&pid_0053#6&2c24ce2e&0&3#" + Guid, false)]
        public void DevicesAreTheSameWhenTheirSerialLabelsMatch(string path1, string path2, bool same)
        {
            Assert.Equal(same, new CompareUsbDevices().Equals(Device(path1), Device(path2)));
        }

        [Fact]
        public void SearchAddsNewDevicesAndKeepsAvailabilityCurrent()
        {
            UsbDevice port1 = Device(@"\\?\usb#vid_04d8&pid_0053#6&2c24ce2e&0&1#" + Guid);
            UsbDevice port2 = Device(@"\\?\usb#vid_04d8&pid_0053#6&2c24ce2e&0&2#" + Guid);
            var list = new ObservableCollection<UsbDevice> { port1, port2 };

            // Port 1 is gone, port 2 is found again (as a new object), port 3 is new.
            UsbDeviceDiscovery.MergeDetectedDevices(list, new List<UsbDevice> {
                Device(@"\\?\usb#vid_04d8&pid_0053#6&2c24ce2e&0&2#" + Guid),
                Device(@"\\?\usb#vid_04d8&pid_0053#6&2c24ce2e&0&3#" + Guid) });
            Assert.Equal(new[] { "1", "2", "3" }, list.Select(d => d.SerialNumber.Split(' ').Last()));
            Assert.Same(port2, list[1]);
            Assert.Equal(new[] { false, true, true }, list.Select(d => d.Available));

            // Port 1 comes back: available again, not added twice.
            UsbDeviceDiscovery.MergeDetectedDevices(list, new List<UsbDevice> { Device(@"\\?\usb#vid_04d8&pid_0053#6&2c24ce2e&0&1#" + Guid) });
            Assert.Equal(3, list.Count);
            Assert.Equal(new[] { true, false, false }, list.Select(d => d.Available));
        }
    }
}
