using JSD60Lib.Model;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace JSD60Lib
{
	#region NetDeviceDiscovery
	public class NetDeviceDiscovery
	{
		#region Public Methods

		public NetDeviceDiscovery(ObservableCollection<NetDevice> list)
		{
			_list = list;
			_udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, 30303));
			_udpClient.MulticastLoopback = false;
			// Responses are collected in ResponseCallback, which re-arms BeginReceive after each
			// datagram so one receive is always pending.
			_udpClient.BeginReceive(new AsyncCallback(ResponseCallback), _udpClient);
			// Both timers start disarmed and are one-shot; each run re-arms them, so a failing run
			// never leaves a second timer racing.
			_autoDetectTimer = new Timer((a) => { AutoDetectNetDevices(false); }, null, Timeout.Infinite, Timeout.Infinite);
			_evaluateDetectDevicesTimer = new Timer((a) => { EvalDetectedDevices(); }, null, Timeout.Infinite, Timeout.Infinite);

			// The first query arms the repeating query one second later but no evaluation, so the
			// evaluation follows the first reply or the next query.
			AutoDetectNetDevices(true);
		}
		internal void Destroy()
		{
			// Closing the socket completes the pending receive, and the callback then sees a null
			// Client and stops.
			_udpClient.Close();
			_autoDetectTimer.Dispose();
			_evaluateDetectDevicesTimer.Dispose();
		}
		#endregion

		#region Private Methods

		// discovery functions

		internal void AutoDetectNetDevices(bool onRequest)
		{
			try
			{
				// Disarms the query timer while sending so a slow send cannot overlap the next
				// query.
				_autoDetectTimer.Change(Timeout.Infinite, Timeout.Infinite);
				_udpClient.EnableBroadcast = true;
				_udpClient.MulticastLoopback = false;

				_udpClient.Send(_discoverMsg, _discoverMsg.Length, new IPEndPoint(IPAddress.Parse(_discoveryAddress), 30303));
				var netDevs = from netdevice in _list where !netdevice.AutoDetected select netdevice;
				// Manually entered devices are reached by unicast; DNS entries are used only
				// through their resolved address.
				_udpClient.EnableBroadcast = false;
				_udpClient.MulticastLoopback = false;
				foreach (NetDevice netDev in netDevs)
				{
					if (netDev.AddressType == UriHostNameType.IPv4)
						_udpClient.Send(_discoverMsg, _discoverMsg.Length, new IPEndPoint(IPAddress.Parse(netDev.Address), 30303));
					else if (netDev.AddressType == UriHostNameType.Dns && netDev.ResolvedAddress != null) // if DNS resolved
						_udpClient.Send(_discoverMsg, _discoverMsg.Length, new IPEndPoint(IPAddress.Parse(netDev.ResolvedAddress), 30303));
				}
			}
			catch (Exception x)
			{
				System.Diagnostics.Debug.WriteLine("AutoDetectNetDevices: " + x.Message);
			}
			finally
			{
				try // prevent exception on a closed socket
				{
					// enable timer when finished with detection
					if (onRequest)
						_autoDetectTimer.Change(1000, Timeout.Infinite); // initial find runs as soon as possible
					else
					{
						// queries the network every 10 seconds; evaluates the collected responses every 6 seconds
						// the responses may arrive after the evaluate cycle times out. Do not set to lower values
						_autoDetectTimer.Change(10000, Timeout.Infinite);
						_evaluateDetectDevicesTimer.Change(6000, Timeout.Infinite);
					}
				}
				catch (Exception x)
				{
					System.Diagnostics.Debug.WriteLine("AutoDetectNetDevices(2): " + x.Message);
				}
			}
		}
		/// <summary>
		/// Runs on a thread pool thread and only appends to _detected; the list shown in the UI is
		/// changed in MergeDetectedDevices on the UI thread.
		/// </summary>
		private void ResponseCallback(IAsyncResult ar)
		{
			try
			{
				var udpClient = (UdpClient)ar.AsyncState;
				if (udpClient.Client == null)
				{
					System.Diagnostics.Debug.WriteLine("ResponseCallback(): client deleted ");
					return;
				}
				IPEndPoint remote = new IPEndPoint(0, 0);
				var data = udpClient.EndReceive(ar, ref remote);
				string message = Encoding.UTF8.GetString(data);
				string[] detectMsg;

				// The Aurora AMS uses line feed "\r\n" instead of the tab

				if (message.Contains("\r\n"))
					detectMsg = message.Replace("\r\n", "\r").Split('\r');
				else
					detectMsg = message.Split('\t');

				// Fields are separated by tabs, or by CRLF lines; index 0 is the host name, 1 the
				// MAC, 2 to 4 theater, screen and serial when present.
				if (detectMsg.Count() >= 3)
				{
					// The first 11 characters are the leading MAC bytes that identify a supported
					// unit; a field shorter than 11 characters matches no unit.
					var macPrefix = detectMsg[1].Substring(0, Math.Min(11, detectMsg[1].Length));
					if (macPrefix == "00-23-FC-07" || macPrefix == "00-23-A3-07")
					{
						lock (_detected) // held while the UI thread merges and clears the list
						{
							if (detectMsg.Count() >= 5) // some firmware does not report this information
								_detected.Add(new NetDevice(remote.Address.ToString(), detectMsg[1], detectMsg[0], detectMsg[2], detectMsg[3], detectMsg[4], true, true));
							else // for backwards compatibility with some firmware
								_detected.Add(new NetDevice(remote.Address.ToString(), detectMsg[1], detectMsg[0], detectMsg[2], "", "", true, true));
						}
					}

					// Any well-formed reply, matched or not, pulls the evaluation forward to one
					// second after the latest response.
					_evaluateDetectDevicesTimer.Change(1000, Timeout.Infinite);
				}
				// Continue listening
				udpClient.BeginReceive(new AsyncCallback(ResponseCallback), udpClient);
			}
			catch (Exception x)
			{
				System.Diagnostics.Debug.WriteLine("ResponseCallback(2): " + x.Message);
				try // a failed receive, e.g. a reset after a unicast query to an unreachable unit, keeps listening; a closed socket stops
				{
					if (_udpClient.Client != null)
						_udpClient.BeginReceive(new AsyncCallback(ResponseCallback), _udpClient);
				}
				catch (Exception x2)
				{
					System.Diagnostics.Debug.WriteLine("ResponseCallback(3): " + x2.Message);
				}
			}
		}

		private void EvalDetectedDevices() // assigned to the evaluation timeout  
		{
			// This sends the merge to the UX thread; replies arriving meanwhile wait for the lock
			lock (_detected)
				JSDDataSource.Instance.SyncContext.Send((a) => { MergeDetectedDevices(); }, null);
		}

		// Find the new and expired devices. Only new and expired in comparison to previous search attempt.
		// Merge the detection results into the device list.

		private void MergeDetectedDevices() // takes members from _detected which are not in _list
		{

			var comparer = new CompareNetIPDevices();
			// 1) Add the newly found
			if (_detected.Count > 0)
			{
				// Matching goes through CompareNetIPDevices, so a unit answering from a new
				// address counts as new.
				var newDevs = _detected.Except(_list, comparer);
				// _detected is a sparse set of net devices found for each query

				foreach (NetDevice netDev in newDevs)
				{
					// first try to resolve to existing NetDevice rather than creating a new one
					// this prevents checked devices from unchecking

					var matches = _list.Where(nd => nd.ResolvedAddress == netDev.Address);
					// A reply whose address equals the resolved address of exactly one listed
					// entry is that entry found under its DNS name; the listed entry is kept, so
					// its checked state stays.
					if (matches.Count() == 1)
					{
						var first = matches.First();
						netDev.Address = first.Address; // assigns address to proper format (IP, DNS)
						netDev.ResolvedAddress = first.ResolvedAddress;
						netDev.AddressType = first.AddressType;
					}
					else
					{
						_list.Add(netDev);
					}
				}
			}

			// 2) Update the available and unavailable (all) in the device list

			var sameDevs = _list.Intersect(_detected, comparer);
			foreach (NetDevice netDev in sameDevs)
			{
				// Details are copied only when a unit comes back, so a present unit keeps any
				// local edits.
				if (netDev.Available == false) // update if made unavailable then made available
				{
					netDev.Available = true;
					var matches = _detected.Where(a => a.Address == netDev.Address);
					var first = matches.First();
					netDev.MACAddress = first.MACAddress;
					netDev.HostName = first.HostName;
					netDev.TheaterName = first.TheaterName;
					netDev.ScreenNumber = first.ScreenNumber;
					netDev.SerialNumber = first.SerialNumber;
				}
			}

			// 3) make the missing available=false

			var oldDevs = _list.Except(_detected, comparer);
			// A unit missing from one evaluation round is marked unavailable at once; the next
			// reply makes it available again.
			foreach (NetDevice netDev in oldDevs)
			{
				if (netDev.Available == true)
					netDev.Available = false;
			}

			// Each round starts empty, so availability reflects only replies since the last merge.
			_detected.Clear();
		}

		// Private Properties
		private byte[] _discoverMsg = Encoding.ASCII.GetBytes("Discovery: Who is out there?");
		// Where the query is broadcast; the setting JSD60_DISCOVERY_ADDRESS (an environment
		// variable) points it elsewhere, e.g. at 127.0.0.1 for a unit stand-in on this machine.
		private static readonly string _discoveryAddress = Environment.GetEnvironmentVariable("JSD60_DISCOVERY_ADDRESS") ?? "255.255.255.255";
		private List<NetDevice> _detected = new List<NetDevice>();
		private Timer _autoDetectTimer;
		private Timer _evaluateDetectDevicesTimer;
		private UdpClient _udpClient;
		private ObservableCollection<NetDevice> _list = null;
		#endregion
	}
	#endregion // NetDeviceDiscovery
}
