/*
 * Keeps a JSD60 unit's BLUlink output-board settings and keeps them in step with the unit. There
 * are twelve source channels, each mapped to a BLUlink channel, twenty-four monitor points, each
 * with a name and a slot, and one selected monitor output. The constructor fills in the defaults,
 * but _auditorium stays null until AssignAuditorium runs, so that call must come before anything
 * that reaches the auditorium. ExchangeDeviceParams reads every value from the unit or writes
 * every value to it, one command at a time. While it runs, _loadingParamters mutes the per-item
 * send handler and ChannelInUse. Outside an exchange, a change to a source's BlulinkChannel or to
 * the monitor out selection is sent at once, unless updates are deferred or the unit is
 * disconnected.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using JSD60Lib.Properties;

namespace JSD60Lib.Model
{
    [Serializable]
    public class BLUlink : BindableObject
    {
        // link to auditorium 
        private Auditorium _auditorium = null;

        // blu link source channel members
        private ObservableCollection<BLUlinkSourceChannel> _BLUlinkSourceChannelCol;
        /// <summary>
        /// -1 means no source row is selected, and ExchangeDeviceParams resets it to this value
        /// before it reloads.
        /// </summary>
        private int _BLUlinkSourceChannelSelection = -1;
        private ObservableCollection<BLUlinkMonitor> _BLUlinkMonitorCol;
        /// <summary>
        /// -1 means no monitor row is selected; it is reset the same way during an exchange.
        /// </summary>
        private int _BluLinkMonitorSelection = -1;
        /// <summary>
        /// Sent as the argument of blu_link_monitor_select; it starts at 0 and changes only through
        /// its property setter, which the device response also uses.
        /// </summary>
        private int _BluLinkMonitorOutSelection;
        /// <summary>
        /// True only while ExchangeDeviceParams runs (or when set through LoadingParamters); it
        /// makes the item-change handler return early and makes ChannelInUse return false.
        /// </summary>
        private bool _loadingParamters;

        public BLUlink()
        {
            // Both collections are created before the defaults are added; the auditorium link is
            // left null here.
            _BLUlinkSourceChannelCol = new ObservableCollection<BLUlinkSourceChannel>();
            _BLUlinkMonitorCol = new ObservableCollection<BLUlinkMonitor>();
            this.DefaultBluLinkCollection();
            this.DefaultBluLinkMonitorCollection();
        }

        // pass on the auditorium to items 
        public void AssignAuditorium(Auditorium auditorium)
        {
            // Stored here and handed to every source, with this object as owner, and to every
            // monitor. The report, the exchange, BoardPresent and the change handler all
            // dereference _auditorium, so they need this call first.
            _auditorium = auditorium;
            foreach (BLUlinkSourceChannel source in _BLUlinkSourceChannelCol)
            {
                source.AssignAuditorium(auditorium, this);
            }
            foreach (BLUlinkMonitor monitor in _BLUlinkMonitorCol)
            {
                monitor.AssignAuditorium(auditorium);
            }
        }

        // Report BLUlink configuration - return a configuration string  
        public string ReportBLUlinkConfiguration()
        {
            // The header line is always returned; the body is added only when the unit's output
            // board is BLUlink, so other boards get just the header.
            string res = "# BLUlink Configuration.\r\n";
            if (_auditorium.UnitControl.OutputBoard == UnitControl.OutputBoards.BLUlink)
            {
                // One line lists every source's channel in collection order, each value after a
                // tab, in the same format the change handler and ExchangeDeviceParams send.
                res = res + "jsd60.sys.blu_link_assign";
                foreach (BLUlinkSourceChannel source in _BLUlinkSourceChannelCol)
                {
                    res = res + "\t" + source.BlulinkChannel.ToBluLinkUnitValue();
                }
                res = res + "\r\n";
                // Two lines per monitor, keyed by its Entry; the 24 defaults give 48 lines,
                // followed by one select line.
                foreach (BLUlinkMonitor monitor in _BLUlinkMonitorCol)
                {
                    res = res + string.Format("jsd60.sys.blu_link_monitor_name\t{0}\t{1}\r\n", monitor.Entry.ToString(), monitor.Name);
                    res = res + string.Format("jsd60.sys.blu_link_monitor_slot\t{0}\t{1}\r\n", monitor.Entry.ToString(), monitor.Slot.ToBluLinkUnitValue());
                }
                res = res + string.Format("jsd60.sys.blu_link_monitor_select\t{0}\r\n", _BluLinkMonitorOutSelection.ToString());
            }
            return res;
        }

        #region a number of routines to handle BLUlink source channels
        // Add default entries for DCP outputs - to the collection - at object creation 
        public void DefaultBluLinkCollection()
        {
            // Twelve sources numbered 1 to 12. Their order here fixes their position in the
            // tab-separated blu_link_assign list, and each is subscribed to the handler so its
            // changes reach the unit. Calling this again appends twelve more rather than replacing
            // them.
            BLUlinkSourceChannel source = new BLUlinkSourceChannel(1, "Left", "1");
            _BLUlinkSourceChannelCol.Add(source);
            source.PropertyChanged += new PropertyChangedEventHandler(BlulinkSourceChannelItemChange);
            source = new BLUlinkSourceChannel(2, "Right", "2");
            _BLUlinkSourceChannelCol.Add(source);
            source.PropertyChanged += new PropertyChangedEventHandler(BlulinkSourceChannelItemChange);
            source = new BLUlinkSourceChannel(3, "Center", "3");
            _BLUlinkSourceChannelCol.Add(source);
            source.PropertyChanged += new PropertyChangedEventHandler(BlulinkSourceChannelItemChange);
            source = new BLUlinkSourceChannel(4, "LFE 1", "4");
            _BLUlinkSourceChannelCol.Add(source);
            source.PropertyChanged += new PropertyChangedEventHandler(BlulinkSourceChannelItemChange);
            source = new BLUlinkSourceChannel(5, "Ls", "5");
            _BLUlinkSourceChannelCol.Add(source);
            source.PropertyChanged += new PropertyChangedEventHandler(BlulinkSourceChannelItemChange);
            source = new BLUlinkSourceChannel(6, "Rs", "6");
            _BLUlinkSourceChannelCol.Add(source);
            source.PropertyChanged += new PropertyChangedEventHandler(BlulinkSourceChannelItemChange);
            source = new BLUlinkSourceChannel(7, "Lrs", "7");
            _BLUlinkSourceChannelCol.Add(source);
            source.PropertyChanged += new PropertyChangedEventHandler(BlulinkSourceChannelItemChange);
            source = new BLUlinkSourceChannel(8, "Rrs", "8");
            _BLUlinkSourceChannelCol.Add(source);
            source.PropertyChanged += new PropertyChangedEventHandler(BlulinkSourceChannelItemChange);
            source = new BLUlinkSourceChannel(9, "Lh", "9");
            _BLUlinkSourceChannelCol.Add(source);
            source.PropertyChanged += new PropertyChangedEventHandler(BlulinkSourceChannelItemChange);
            source = new BLUlinkSourceChannel(10, "Rh", "10");
            _BLUlinkSourceChannelCol.Add(source);
            source.PropertyChanged += new PropertyChangedEventHandler(BlulinkSourceChannelItemChange);
            source = new BLUlinkSourceChannel(11, "Ch", "11");
            _BLUlinkSourceChannelCol.Add(source);
            source.PropertyChanged += new PropertyChangedEventHandler(BlulinkSourceChannelItemChange);
            source = new BLUlinkSourceChannel(12, "LFE 2", "12");
            _BLUlinkSourceChannelCol.Add(source);
            source.PropertyChanged += new PropertyChangedEventHandler(BlulinkSourceChannelItemChange);
        }

        // Add default entries for monitor points - to the collection - at object creation 
        public void DefaultBluLinkMonitorCollection()
        {
            // Twenty-four monitor points with entries 0 to 23 in collection order, so each
            // collection index equals the entry. ExchangeDeviceParams relies on this, because it
            // sends the loop index as the entry number. No change handler is attached to monitors
            // here.
            BLUlinkMonitor monitor = new BLUlinkMonitor(0, "Processor Left Low", "1");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(1, "Processor Left High", "9");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(2, "Processor Center Low", "3");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(3, "Processor Center High", "11");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(4, "Processor Right Low", "2");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(5, "Processor Right High", "10");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(6, "Processor Ls", "5");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(7, "Processor Rs", "6");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(8, "Processor Lrs", "7");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(9, "Processor Rrs", "8");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(10, "Processor LFE 1", "4");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(11, "Processor LFE 2", "12");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(12, "Amplifier Left Low", "100");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(13, "Amplifier Left High", "101");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(14, "Amplifier Center Low", "102");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(15, "Amplifier Center High", "103");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(16, "Amplifier Right Low", "104");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(17, "Amplifier Right High", "105");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(18, "Amplifier Ls", "106");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(19, "Amplifier Rs", "107");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(20, "Amplifier Lrs", "108");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(21, "Amplifier Rrs", "109");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(22, "Amplifier LFE 1", "110");
            _BLUlinkMonitorCol.Add(monitor);
            monitor = new BLUlinkMonitor(23, "Amplifier LFE 2", "111");
            _BLUlinkMonitorCol.Add(monitor);
        }

        // Post item change - check for BluLinkChannel change and send unit blu_link_assign
        // ignored while loading parameters to avoid a feedback loop
        protected void BlulinkSourceChannelItemChange(object sender, PropertyChangedEventArgs e)
        {
            // GetBluLinkAssignResp sets each source's BlulinkChannel during an exchange, which
            // raises this event; returning here stops each of those twelve assignments from
            // sending a command back to the unit.
            if (_loadingParamters)
            {
                return;
            }
            if (e.PropertyName == "BlulinkChannel")
            {
                // Nothing is sent while updates are deferred or the unit is disconnected, although
                // the collection keeps the new value.
                if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                {
                    // The whole assignment for all sources is rebuilt and sent, not just the
                    // changed one, because the command carries every channel in one line.
                    string commandString = "jsd60.sys.blu_link_assign";
                    foreach (BLUlinkSourceChannel source in _BLUlinkSourceChannelCol)
                    {
                        commandString = commandString + "\t" + source.BlulinkChannel.ToBluLinkUnitValue();
                    }
                    JSDCommand cmd = new JSDCommand(_auditorium.Connection, commandString);
                    JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                }
            }
        }

        // Update delta - get all blulink parameters from device without sending updates
        public void UpdateDelta()
        {
            // Deferring stops the BluLinkMonitorOutSelection setter, which runs when the select
            // reply is applied, from sending its own command; the flag is set back to false
            // afterwards, whatever it was before.
            _auditorium.Config.DeferUnitUpdate = true;
            ExchangeDeviceParams(false);
            _auditorium.Config.DeferUnitUpdate = false;
        }

        // Exchange device parameters - get parameters from device and update collections - send - update device with all current parameters
        public void ExchangeDeviceParams(bool send)
        {
            _loadingParamters = true;

            // Both selections are cleared before the items are rewritten, so that no row stays
            // selected.
            BLUlinkSourceChannelSelection = -1;
            BluLinkMonitorSelection = -1;

            // With no arguments the command only asks the unit for its current values. When send
            // is true the current values are appended, and the reply is not applied to the
            // collections.
            string commandString = "jsd60.sys.blu_link_assign";
            if (send)
            {
                commandString = commandString + SetBluLinkAssignmentParameters();
            }
            JSDCommand cmd = new JSDCommand(_auditorium.Connection, commandString);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            // The commands run one after another, each waiting for its reply before the next is
            // built. If WaitForResponse returns false, that item is left unchanged and nothing is
            // logged.
            if (cmd.WaitForResponse())
            {
                if (!send)
                {
                    GetBluLinkAssignResp(cmd);
                }
            }

            // The loop index is sent as the monitor entry number, which matches only while the
            // collection order follows entries 0 to N-1 as the defaults build them.
            for (int e = 0; e < _BLUlinkMonitorCol.Count; e++)
            {
                commandString = "jsd60.sys.blu_link_monitor_name\t" + e.ToString();
                if (send)
                {
                    commandString = commandString + "\t" + _BLUlinkMonitorCol[e].Name;
                }
                cmd = new JSDCommand(_auditorium.Connection, commandString);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (cmd.WaitForResponse())
                {
                    if (!send)
                    {
                        GetBluLinkMonitorNameResp(e, cmd);
                    }
                }
            }
            // Slots are handled in a second pass, after all the names.
            for (int e = 0; e < _BLUlinkMonitorCol.Count; e++)
            {
                commandString = "jsd60.sys.blu_link_monitor_slot\t" + e.ToString();
                if (send)
                {
                    commandString = commandString + "\t" + _BLUlinkMonitorCol[e].Slot.ToBluLinkUnitValue();
                }
                cmd = new JSDCommand(_auditorium.Connection, commandString);
                JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                if (cmd.WaitForResponse())
                {
                    if (!send)
                    {
                        GetBluLinkMonitorSlotResp(e, cmd);
                    }
                }
            }
            commandString = "jsd60.sys.blu_link_monitor_select";
            if (send)
            {
                commandString = commandString + "\t" + _BluLinkMonitorOutSelection.ToString();
            }
            cmd = new JSDCommand(_auditorium.Connection, commandString);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
            if (cmd.WaitForResponse())
            {
                if (!send)
                {
                    GetBluLinkMonitorSelectResp(cmd);
                }
            }
            // Bindings are refreshed once, after every command has finished, rather than item by
            // item.
            RaisePropertyChanged("BoardPresent");
            RaisePropertyChanged("BLUlinkSourceChannelCol");
            RaisePropertyChanged("BLUlinkMonitorCol");
            RaisePropertyChanged("BluLinkMonitorOutSelection");

            // Cleared only here, so item changes are not sent and ChannelInUse reports false for
            // the whole exchange.
            _loadingParamters = false;
        }

        // Set BluLink assignment parameters - return a string of BluLink assignment parameters
        private string SetBluLinkAssignmentParameters()
        {
            // Each value gets a leading tab, so the result can be appended straight to the command
            // name; with no sources it returns an empty string.
            string bluLinkAssignment = "";
            foreach (BLUlinkSourceChannel source in _BLUlinkSourceChannelCol)
            {
                bluLinkAssignment = bluLinkAssignment + "\t" + source.BlulinkChannel.ToBluLinkUnitValue();
            }
            return bluLinkAssignment;
        }

        // Get BluLink assignment response - update collection from JSDCommand response or log error 
        private void GetBluLinkAssignResp(JSDCommand cmd)
        {
            // At least 12 fields are required, the default source count. Field i goes to source i,
            // and any extra fields are ignored. A shorter reply is logged with the command string,
            // minus trailing carriage returns.
            if (cmd.Result.Count >= 12)
            {
                for (int i = 0; i < _BLUlinkSourceChannelCol.Count; i++)
                {
                    _BLUlinkSourceChannelCol[i].BlulinkChannel = cmd.Result[i].FromBluLinkUnitValue();
                }
                RaisePropertyChanged("BLUlinkSourceChannelCol");
                return;
            }
            JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.MalformedDeviceResponse, cmd.ToCommandString().TrimEnd(new char[] { '\r' })));
        }

        // get BluLink monitor name response 
        private void GetBluLinkMonitorNameResp(int item, JSDCommand cmd)
        {
            if (cmd.Result.Count >= 1)
            {
                // The first field is trimmed and passed through NotNullEmpty before it becomes the
                // name.
                _BLUlinkMonitorCol[item].Name = cmd.Result[0].Trim().NotNullEmpty();
                return;
            }
            JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.MalformedDeviceResponse, cmd.ToCommandString().TrimEnd(new char[] { '\r' })));
        }

        // Get BluLink monitor slot response - update collection from JSDCommand response or log error 
        private void GetBluLinkMonitorSlotResp(int item, JSDCommand cmd)
        {
            if (cmd.Result.Count >= 1)
            {
                // The first field is converted with FromBluLinkUnitValue and stored as the slot.
                _BLUlinkMonitorCol[item].Slot = cmd.Result[0].FromBluLinkUnitValue();
                return;
            }
            JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.MalformedDeviceResponse, cmd.ToCommandString().TrimEnd(new char[] { '\r' })));
        }

        // Get BluLink monitor select response - update selection from JSDCommand response or log error 
        private void GetBluLinkMonitorSelectResp(JSDCommand cmd)
        {
            if (cmd.Result.Count >= 1)
            {
                int monitorIndex;
                if (Int32.TryParse(cmd.Result[0], out monitorIndex))
                {
                    // The value goes through the property setter, so bindings are notified and,
                    // unless updates are deferred, the select command is sent back. An empty or
                    // non-integer reply is logged instead.
                    BluLinkMonitorOutSelection = monitorIndex;
                }
                else
                {
                    JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.MalformedDeviceResponse, cmd.ToCommandString().TrimEnd(new char[] { '\r' })));
                }
            }
            else
            {
                JSDDataSource.Instance.LogSystemMessage(string.Format(Resources.MalformedDeviceResponse, cmd.ToCommandString().TrimEnd(new char[] { '\r' })));
            }
        }

        // Check if a channel is in use - avoid duplicate channel assignment
        // return no result until parameters have been loaded
        public bool ChannelInUse(string channel)
        {
            int channelInUse = 0;
            if (_loadingParamters) // return no result until parameters have been loaded
            {
                return false;
            }
            // Counts every source whose BlulinkChannel equals the argument by string equality, and
            // that count includes the caller's own item.
            foreach (BLUlinkSourceChannel source in _BLUlinkSourceChannelCol)
            {
                if (source.BlulinkChannel == channel)
                {
                    channelInUse++;
                }
            }
            // Example: if the sources hold "3", "3" and "5", ChannelInUse("3") counts 2 and
            // returns true, while ChannelInUse("5") counts 1 and returns false.
            if (channelInUse >= 2) // this item plus one
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Properties 
        public bool BoardPresent
        {
            get
            {
                // Needs the auditorium assigned; ExchangeDeviceParams raises a change for it after
                // each exchange.
                return _auditorium.UnitControl.OutputBoard == UnitControl.OutputBoards.BLUlink;
            }
        }

        // Loading paramters refers to updating the data control with the current device parameters
        public bool LoadingParamters
        {
            get { return _loadingParamters; }
            // Setting this from outside has the same muting effect on the change handler and on
            // ChannelInUse.
            set { _loadingParamters = value; }
        }

        // Source channel collection
        public ObservableCollection<BLUlinkSourceChannel> BLUlinkSourceChannelCol
        {
            get { return _BLUlinkSourceChannelCol; }
        }
        // Track current selection
        public int BLUlinkSourceChannelSelection
        {
            get { return _BLUlinkSourceChannelSelection; }
            set
            {
                // The event is raised only when the value actually changes.
                if (_BLUlinkSourceChannelSelection != value)
                {
                    _BLUlinkSourceChannelSelection = value;
                    RaisePropertyChanged("BLUlinkSourceChannelSelection");
                }
            }
        }

        // Monitor channel collection
        public ObservableCollection<BLUlinkMonitor> BLUlinkMonitorCol
        {
            get { return _BLUlinkMonitorCol; }
        }
        // Track current selection
        public int BluLinkMonitorSelection
        {
            get { return _BluLinkMonitorSelection; }
            set
            {
                if (_BluLinkMonitorSelection != value)
                {
                    _BluLinkMonitorSelection = value;
                    RaisePropertyChanged("BluLinkMonitorSelection");
                }
            }
        }
        // Populate output monitor selection 
        public int BluLinkMonitorOutSelection
        {
            get { return _BluLinkMonitorOutSelection; }
            set
            {
                if (_BluLinkMonitorOutSelection != value)
                {
                    // The value is stored and bindings are notified before the unit command, so
                    // local state changes even when nothing is sent.
                    _BluLinkMonitorOutSelection = value;
                    RaisePropertyChanged("BluLinkMonitorOutSelection");
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected)
                    {
                        JSDCommand cmd = new JSDCommand(_auditorium.Connection, "jsd60.sys.blu_link_monitor_select\t" + _BluLinkMonitorOutSelection.ToString());
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(cmd);
                    }
                }
            }
        }

        #endregion

    }
}
