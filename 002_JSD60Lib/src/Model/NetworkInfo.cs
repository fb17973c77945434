/*
 * Holds a unit's host name, IPv4 address, subnet mask and gateway, reads them from the unit and
 * pushes edits back to it. ExchangeDeviceParams sends four queries in turn on the auditorium's
 * connection, blocks on each reply, rebuilds a dotted string from the reply fields, logs any
 * address that is not IPv4, and raises a change notification. Each setter stores the value,
 * notifies, and sends a tab-separated set command when updates are not deferred and the connection
 * is up. AssignAuditorium must run before either path, because both dereference _auditorium.
 */
using JSD60Lib.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace JSD60Lib.Model
{
	public class NetworkInfo : BindableObject
	{
		#region Properties
		private string _hostName = "";
		[NonSerialized]
		private Auditorium _auditorium;

		private string _ipAddress = "";
		private string _subnet = "";
		private string _gateway = "";
		#endregion

		public NetworkInfo() { }

		/// <summary>
		/// Supplies the Connection and Config that every query and setter uses. The field is marked
		/// NonSerialized, so after deserialization it is null until this runs again.
		/// </summary>
		internal void AssignAuditorium(Auditorium auditorium)
		{
			_auditorium = auditorium; // allow backlink to network info
		}

		// The hostname update and the ip address update now works
		// please make sure that the application doesnt set the interface to dhcp 
		#region Public Methods

		public string ReportNetworkConfiguration()
		{
			// Each line starts with "#" and ends in CRLF, and values appear as stored, so fields
			// that were never read show as empty strings.
			string netConfig = "# Network Configuration Settings\r\n";
			netConfig += string.Format("#  Host Name: {0}\r\n", _hostName);
			netConfig += string.Format("#         IP: {0}\r\n", _ipAddress);
			netConfig += string.Format("#   Net Mask: {0}\r\n", _subnet);
			netConfig += string.Format("#    Gateway: {0}\r\n", _gateway);
			return netConfig;
		}

		public void ExchangeDeviceParams(bool send) // from device to properties
		{
			int i;
			JSDCommand jc = new JSDCommand(_auditorium.Connection, "jsd60.sys.host"); // OBSOLETE FIRMWARE
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(jc);
			// Without a reply the old value is kept and no notification is raised; the same holds
			// for the three queries below.
			if (jc.WaitForResponse())
			{
				// Only the first reply field is used, with surrounding whitespace trimmed.
				_hostName = jc.Result[0].Trim();
				RaisePropertyChanged("HostName");
			}

			jc = new JSDCommand(_auditorium.Connection, "jsd60.sys.ip"); // FIRMWARE >= IDD_FIRMWARE_REV_1_1_3_11535
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(jc);
			if (jc.WaitForResponse())
			{
				_ipAddress = "";
				i = 0;
				foreach (string octet in jc.Result)
				{
					if (i < 3)
						_ipAddress += octet + ".";
					else if (i == 3) // append last octet
						_ipAddress += octet;
					++i;
				}

				// The check only logs a message; the value is still stored and announced.
				var evalResult = Uri.CheckHostName(_ipAddress);
				if (evalResult != UriHostNameType.IPv4)
					JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.IPAddressNotValid, _ipAddress));
				RaisePropertyChanged("IPAddress");
			}

			jc = new JSDCommand(_auditorium.Connection, "jsd60.sys.mask"); // FIRMWARE >= IDD_FIRMWARE_REV_1_1_3_11535
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(jc);
			if (jc.WaitForResponse())
			{
				_subnet = "";
				i = 0;
				foreach (string octet in jc.Result)
				{
					if (i < 3)
						_subnet += octet + ".";
					else if (i == 3) // append last octet
						_subnet += octet;
					++i;
				}

				var evalResult = Uri.CheckHostName(_subnet);
				if (evalResult != UriHostNameType.IPv4)
					JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.SubnetMaskNotValid, _subnet));
				RaisePropertyChanged("Subnet");
			}

			jc = new JSDCommand(_auditorium.Connection, "jsd60.sys.gateway"); // FIRMWARE >= IDD_FIRMWARE_REV_1_1_3_11535
			JSDDataSource.Instance.IOCP.DispatchJSDCommand(jc);
			if (jc.WaitForResponse())
			{
				_gateway = "";
				i = 0;
				foreach (string octet in jc.Result)
				{
					if (i < 3)
						_gateway += octet + ".";
					else if (i == 3) // append last octet
						_gateway += octet;
					++i;
				}

				var evalResult = Uri.CheckHostName(_gateway);
				if (evalResult != UriHostNameType.IPv4)
					JSDDataSource.Instance.LogSystemMessage(String.Format(Properties.Resources.GatewayAddressNotValid, _gateway));
				RaisePropertyChanged("Gateway");
			}
		}
		#endregion // Public Methods

		#region Bound Members
		public string HostName
		{
			get { return _hostName; }
			set
			{
				// Assigning the current value again neither notifies nor sends a command.
				if (value != _hostName)
				{
					_hostName = value;
					RaisePropertyChanged("HostName");
					// When updates are deferred or the unit is offline, only the local value
					// changes, e.g. with a live link "unit1" sends "jsd60.sys.host\tunit1".
					if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
					{
						string jsCmd = string.Format("jsd60.sys.host\t{0}", _hostName);
						JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, jsCmd));
					}
				}
			}
		}
		public string IPAddress
		{
			get { return _ipAddress; }
			set
			{
				if (value != _ipAddress)
				{
					_ipAddress = value;
					RaisePropertyChanged("IPAddress");
					if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
					{
						string jsCmd = string.Format("jsd60.sys.ip\t{0}", _ipAddress.Replace('.', '\t'));
						JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, jsCmd));
					}
				}
			}
		}
		public string Subnet
		{
			get { return _subnet; }
			set
			{
				if (value != _subnet)
				{
					_subnet = value;
					RaisePropertyChanged("Subnet");
					if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
					{
						string jsCmd = string.Format("jsd60.sys.mask\t{0}", _subnet.Replace('.', '\t'));
						JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, jsCmd));
					}
				}
			}
		}
		public string Gateway
		{
			get { return _gateway; }
			set
			{
				if (value != _gateway)
				{
					_gateway = value;
					RaisePropertyChanged("Gateway");
					if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
					{
						string jsCmd = string.Format("jsd60.sys.gateway\t{0}", _gateway.Replace('.', '\t'));
						JSDDataSource.Instance.IOCP.DispatchJSDCommand(new JSDCommand(_auditorium.Connection, jsCmd));
					}
				}
			}
		}	
		#endregion
	}
}
