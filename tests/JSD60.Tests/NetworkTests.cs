/*
 * Drives the library's network classes over loopback sockets without a unit. One test hands
 * NetDevice a non-blocking socket with a small send buffer and checks that a command of about two
 * megabytes reaches a reader thread byte for byte. The discovery tests build NetDeviceDiscovery
 * without its constructor, inject a UDP client, a device list and two parked timers, and start its
 * private receive callback themselves. A reply counts as handled when the callback re-arms the
 * evaluation timer, which sets an event. The last test counts query datagrams at a listener to
 * check that an unresolved host name does not stop later queries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JSD60Lib;
using JSD60Lib.Model;
using Xunit;

namespace JSD60.Tests
{
    public class NetDeviceSendTests
    {
        [Fact]
        public async Task CommandArrivesWholeWhenTheSocketTakesItInParts()
        {
            // A non-blocking socket with a small send buffer accepts a long command in parts, as a
            // busy link does; the unit must still receive exactly the command's bytes.
            using (TcpListener listener = new TcpListener(IPAddress.Loopback, 0))
            {
                listener.Start();
                using (Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    // A 4096-byte send buffer fills long before two megabytes are written.
                    sock.SendBufferSize = 4096;
                    sock.Connect((IPEndPoint)listener.LocalEndpoint);
                    // Non-blocking is set only after Connect, so the connect completes normally.
                    // From here on, a Send may take part of the data or none of it.
                    sock.Blocking = false;
                    using (Socket peer = listener.AcceptSocket())
                    {
                        // The command grows by a tab and a counter until it passes two million
                        // characters, then ends with a carriage return.
                        StringBuilder sb = new StringBuilder("jsd60.sys.dcs");
                        for (int i = 0; sb.Length < 2000000; i++)
                            sb.Append('\t').Append(i);
                        string cmd = sb.Append('\r').ToString();
                        // The text is all ASCII, so its UTF-8 byte count equals its character
                        // count.
                        byte[] sent = Encoding.UTF8.GetBytes(cmd);

                        // The reader starts before Send so the peer drains the connection while
                        // the command is still being written. Without it, the buffers would fill
                        // and stay full.
                        Task<byte[]> received = Task.Run(() =>
                        {
                            MemoryStream ms = new MemoryStream();
                            byte[] chunk = new byte[1024];
                            // Reads until the command's byte count has arrived. A zero-byte read
                            // means the sender closed; it ends the loop early and leaves a short
                            // array that the comparison rejects.
                            while (ms.Length < sent.Length)
                            {
                                int n = peer.Receive(chunk);
                                if (n < 1) break;
                                ms.Write(chunk, 0, n);
                            }
                            return ms.ToArray();
                        });

                        NetDevice dev = new NetDevice();
                        // The connected socket and a 5000 write timeout go straight into the
                        // private fields, so no connect logic runs.
                        typeof(NetDevice).GetField("_sock", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dev, sock);
                        typeof(NetDevice).GetField("_writeTimeout", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dev, 5000);
                        dev.Send(cmd);

                        // WaitAsync throws a TimeoutException after 20 seconds if the reader never
                        // gets every byte, so the test fails instead of hanging.
                        byte[] got = await received.WaitAsync(TimeSpan.FromSeconds(20));
                        Assert.True(sent.SequenceEqual(got), "the unit received other bytes than the command");
                    }
                }
            }
        }
    }

    public class NetDeviceDiscoveryTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// A discovery object around a loopback socket; the evaluation timer signals when a reply
        /// was taken as well-formed.
        /// </summary>
        private static NetDeviceDiscovery MakeDiscovery(UdpClient udp, ManualResetEventSlim evaluated, ObservableCollection<NetDevice> list)
        {
            NetDeviceDiscovery disc = (NetDeviceDiscovery)RuntimeHelpers.GetUninitializedObject(typeof(NetDeviceDiscovery));
            typeof(NetDeviceDiscovery).GetField("_udpClient", Private).SetValue(disc, udp);
            typeof(NetDeviceDiscovery).GetField("_list", Private).SetValue(disc, list);
            typeof(NetDeviceDiscovery).GetField("_detected", Private).SetValue(disc, new List<NetDevice>());
            typeof(NetDeviceDiscovery).GetField("_discoverMsg", Private).SetValue(disc, Encoding.ASCII.GetBytes("Discovery: Who is out there?"));
            // Both timers are created with an infinite due time and period, so neither fires by
            // itself. Only the code under test changing the evaluation timer can set the event.
            typeof(NetDeviceDiscovery).GetField("_autoDetectTimer", Private).SetValue(disc, new Timer(a => { }, null, Timeout.Infinite, Timeout.Infinite));
            typeof(NetDeviceDiscovery).GetField("_evaluateDetectDevicesTimer", Private).SetValue(disc, new Timer(a => evaluated.Set(), null, Timeout.Infinite, Timeout.Infinite));
            return disc;
        }

        /// <summary>
        /// Binds the private ResponseCallback to this discovery object and starts one asynchronous
        /// receive with the client as state. Any further receive depends on the callback starting
        /// it.
        /// </summary>
        private static void Listen(NetDeviceDiscovery disc, UdpClient udp)
        {
            MethodInfo callback = typeof(NetDeviceDiscovery).GetMethod("ResponseCallback", Private);
            udp.BeginReceive((AsyncCallback)callback.CreateDelegate(typeof(AsyncCallback), disc), udp);
        }

        /// <summary>
        /// The reply has three tab-separated fields with a short second one. The test only requires
        /// that it reaches evaluation within five seconds.
        /// </summary>
        [Fact]
        public void ReplyWithShortSecondFieldIsReadAsAnUnknownUnit()
        {
            ManualResetEventSlim evaluated = new ManualResetEventSlim();
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (UdpClient other = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                NetDeviceDiscovery disc = MakeDiscovery(udp, evaluated, new ObservableCollection<NetDevice>());
                Listen(disc, udp);

                byte[] reply = Encoding.UTF8.GetBytes("printer\tAB-CD\tX1");
                other.Send(reply, reply.Length, (IPEndPoint)udp.Client.LocalEndPoint);

                Assert.True(evaluated.Wait(5000), "a three-field reply did not pull the evaluation forward");
            }
        }

        [Fact]
        public void ListeningGoesOnAfterAReceiveFails()
        {
            // Linux reports an unreachable port only on a connected socket; the failed receive is
            // the same the program's socket sees after a unicast query to an unreachable device.
            ManualResetEventSlim evaluated = new ManualResetEventSlim();
            // The port comes from a client that is closed straight away, so nothing listens there
            // when the query is sent.
            int port;
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Connecting makes the socket report the unreachable port on its next receive. It
                // also limits the socket to datagrams from that one endpoint, which is why the
                // reply below comes from the same port.
                udp.Connect(IPAddress.Loopback, port);
                NetDeviceDiscovery disc = MakeDiscovery(udp, evaluated, new ObservableCollection<NetDevice>());
                Listen(disc, udp);
                byte[] query = Encoding.ASCII.GetBytes("Discovery: Who is out there?");
                udp.Send(query, query.Length);
                // Gives the unreachable report time to fail the pending receive before the device
                // appears.
                Thread.Sleep(500);

                // The first receive has already failed, so only a receive the callback started
                // again can read this reply.
                using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)))
                {
                    byte[] reply = Encoding.UTF8.GetBytes("host\t00-11-22-33-44-55\tSN1");
                    device.Send(reply, reply.Length, (IPEndPoint)udp.Client.LocalEndPoint);
                    Assert.True(evaluated.Wait(5000), "the reply after a failed receive was not read");
                }
            }
        }

        [Fact]
        public void UnresolvedHostNameDoesNotStopTheQueriesToLaterDevices()
        {
            // The query that the code broadcasts goes to 127.0.0.1 here, through the setting
            // (test.runsettings sets it for every test, before the type reads it).
            Assert.Equal("127.0.0.1", typeof(NetDeviceDiscovery).GetField("_discoveryAddress", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

            NetDevice named = new NetDevice();
            named.Address = "projection-booth-2";
            typeof(NetDevice).GetField("_addressType", Private).SetValue(named, UriHostNameType.Dns);   // its lookup has not finished
            NetDevice literal = new NetDevice();
            literal.Address = "127.0.0.1";
            literal.AddressType = UriHostNameType.IPv4;

            // This listener holds the port that both queries must reach. Nothing replies, so only
            // arrivals are counted.
            using (UdpClient unit = new UdpClient(new IPEndPoint(IPAddress.Loopback, 30303)))
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                NetDeviceDiscovery disc = MakeDiscovery(udp, new ManualResetEventSlim(), new ObservableCollection<NetDevice> { named, literal });
                disc.AutoDetectNetDevices(true);

                // the query to the discovery address, then the one to the listed 127.0.0.1
                int queries = 0;
                IPEndPoint from = null;
                // Each Receive waits up to two seconds. A timeout raises SocketException, which is
                // caught so that the count assertion reports how many queries came.
                unit.Client.ReceiveTimeout = 2000;
                try
                {
                    while (queries < 2) { unit.Receive(ref from); queries++; }
                }
                catch (SocketException) { }
                Assert.Equal(2, queries);
            }
        }
    }
}
