/*
 * Keeps one BLU link monitor entry of an auditorium: a fixed entry number, a name and a slot. Each
 * change of name or slot is raised to bound views. Unless the auditorium's configuration is
 * deferring unit updates or the connection is down, the change is also sent to the unit as a
 * tab-separated JSD command through the shared IOCP dispatcher. AssignAuditorium must run before
 * Name or Slot is set, because both setters read the auditorium's configuration and connection.
 * Slot validity is reported through IDataErrorInfo, and Error joins the per-property messages from
 * the indexer.
 */
using JSD60Lib.Properties;
using System.ComponentModel;

namespace JSD60Lib.Model {
    [System.Serializable]
    public class BLUlinkMonitor : BindableObject, IDataErrorInfo {
        private Auditorium _auditorium;

        private int _entry;
        private string _name;
        private string _slot;

        public BLUlinkMonitor(int entry, string name, string slot) {
            _entry = entry;
            _name = name;
            _slot = slot;
        }

        /// <summary>
        /// Links the monitor to its auditorium, which both setters use for the defer flag and the
        /// connection state.
        /// </summary>
        public void AssignAuditorium(Auditorium auditorium) {
            _auditorium = auditorium;
        }
        public int Entry {
            get { return _entry; }
        }

        public string Name {
            get { return _name; }
            set {
                if (_name != value) {
                    // Names longer than Const.MaxName are cut: a 35-character name keeps its first
                    // 29 characters, and that stored, cut value is what goes to the unit.
                    _name = (value != null && value.Length > Const.MaxName) ? value.Remove(Const.MaxName) : value.NotNullEmpty();
                    RaisePropertyChanged("Name");
                    if (_auditorium.Config.DeferUnitUpdate) { return; }       // Do not send to unit if refreshing
                    if (_auditorium.Connection.Connected) {
                        JSDCommand c = new JSDCommand(_auditorium.Connection, "jsd60.sys.blu_link_monitor_name\t" + _entry.ToString() + "\t" + _name);
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(c);
                    }
                }
            }
        }
        public string Slot {
            get { return _slot; }
            set {
                if (_slot != value) {
                    // The raw text is stored even when it is out of range, so the UI can show the
                    // validation message; only a number from 1 to 128 is sent to the unit.
                    _slot = value;
                    RaisePropertyChanged("Slot");
                    // Error is rebuilt from the indexer, so views bound to it must be told to
                    // refresh whenever Slot changes.
                    RaisePropertyChanged("Error");
                    if (_auditorium.Config.DeferUnitUpdate) { return; }       // Do not send to unit if refreshing
                    int slotNumber;
                    if (_auditorium.Connection.Connected && int.TryParse(_slot, out slotNumber) && (slotNumber >= 1 && slotNumber <= 128)) {      // JSD protocol works on values 0-127, instead of for example 1-128
                        JSDCommand c = new JSDCommand(_auditorium.Connection, "jsd60.sys.blu_link_monitor_slot\t" + _entry.ToString() + "\t" + _slot.ToBluLinkUnitValue());
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(c);
                    }
                }
            }
        }

        public string Error {
            get {
                // Calculate complete error string from property string errors.
                System.Text.StringBuilder msg = new System.Text.StringBuilder();
                // Every public property is checked, but the indexer returns an empty string for
                // all names except Slot, so only Slot can add a message; null is returned when
                // there is none.
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this);
                foreach (PropertyDescriptor property in properties) {
                    string error = this[property.Name];
                    if (error != string.Empty) {
                        msg.Append((msg.Length != 0 ? ", " : "") + error);
                    }
                }
                return (msg.Length > 0 ? msg.ToString() : null);
            }
        }
        public string this[string columnName] {
            get {
                // Column specific validations go in here (as long as this object is bound as data context on UI object...)
                string ret = "";
                if (columnName == "Slot") {
                    // A null or empty slot is not an error, and it is never sent either, because
                    // it does not parse.
                    if (Slot != null && Slot.Length > 0) {
                        int slotNumber;
                        // For example "0", "129" and "abc" all produce the BLUlinkChannelRange
                        // message, while "1" and "128" produce none.
                        if (int.TryParse(Slot, out slotNumber)) {
                            if (slotNumber < 1 || slotNumber > 128) {
                                ret = JSDDataSource.Instance.resourceManager.GetString("BLUlinkChannelRange");
                            }
                        }else{
                            ret = JSDDataSource.Instance.resourceManager.GetString("BLUlinkChannelRange");
                        }
                    }
                }
                return ret;
            }
        }

        private static class Const {
            public static int MaxName = 29;
        }
    }
}
