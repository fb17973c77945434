/*
 * Keeps the descriptive site details of one auditorium and mirrors them to the unit.
 * ExchangeDeviceParams writes each field to the device or reads it back, one blocking command at a
 * time. The property setters cut input to a per-field maximum, notify bindings and, unless updates
 * are deferred or the connection is down, queue a write without waiting for it. The auditorium
 * link is not serialized, so AssignAuditorium must run after deserializing, before any setter or
 * exchange touches the connection. ReportTheaterInfoConfiguration emits the same device command
 * names with the current values as tab-separated lines.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace JSD60Lib.Model {
    [Serializable()]
    public class TheaterInfo : BindableObject {
        /// <summary>
        /// Null after deserialization until AssignAuditorium sets it; every setter and
        /// ExchangeDeviceParams dereference it, so they throw before then.
        /// </summary>
        [NonSerializedAttribute]
        private Auditorium _auditorium;      //link back to my auditorium

        private string _theaterName = "* FACTORY DEFAULTS *";
        /// <summary>
        /// The fields other than the name start as a single space rather than an empty string.
        /// </summary>
        private string _theaterNumber = " ";
        private string _screenNumber = " ";
        private string _digitalServer = " ";
        private string _projectorModel = " ";
        private string _automationSystem = " ";
        private string _comments = " ";

        // contants for properties
        static class Const {
            /// <summary>
            /// Maximum lengths in characters; the setters cut longer input to exactly this many, so
            /// a 70-character name keeps its first 64.
            /// </summary>
            public static int MaxTheaterName = 64;
            public static int MaxTheaterNumber = 128;
            public static int MaxScreenNumber = 64;
            public static int MaxDigitalServer = 128;
            public static int MaxProjectorModel = 128;
            public static int MaxAutomationSystem = 128;
            public static int MaxComments = 128;
        }

        public TheaterInfo() {
        }

        /// <summary>
        /// After object is de-serialized, need to populate link to auditroium object
        /// </summary>
        /// <param name="auditorium"></param>
        internal void AssignAuditorium(Auditorium auditorium) {
            _auditorium = auditorium;
        }

        /// <summary>
        /// Create text of Hall Name, Theater Number, Screen, DCS, Projector, Automation System and  Coments
        /// </summary>
        /// <returns> string of text that will be written to .sibl file </returns>
        public string ReportTheaterInfoConfiguration() {
            // Each line has the same form as the set command the setters send: command name, tab,
            // value, then CR LF. Cached values are written as they are, without querying the
            // device.
            string outputText = "# Theater Information\r\n";
            outputText += String.Format("{0}\t{1}\r\n", "jsd60.sys.theater_name", _theaterName);
            outputText += String.Format("{0}\t{1}\r\n", "jsd60.sys.theater_number", _theaterNumber);
            outputText += String.Format("{0}\t{1}\r\n", "jsd60.sys.auditorium", _screenNumber);
            outputText += String.Format("{0}\t{1}\r\n", "jsd60.sys.dcs", _digitalServer);
            outputText += String.Format("{0}\t{1}\r\n", "jsd60.sys.projector", _projectorModel);
            outputText += String.Format("{0}\t{1}\r\n", "jsd60.sys.automation", _automationSystem);
            outputText += String.Format("{0}\t{1}\r\n", "jsd60.sys.comments", _comments);
            return outputText;
        }

        /// <summary>
        /// Send or receive Theater Info Param
        /// </summary>
        /// <param name="send"></param>
        public void ExchangeDeviceParams(bool send) {
            // Runs seven commands in a fixed order, dispatching each and blocking on
            // WaitForResponse before building the next, so a slow field delays the rest and a
            // failed one is skipped without stopping them.
            JSDCommand jsdCommand;
            string command;

            command = "jsd60.sys.theater_name";
            // The value is appended as a tab-separated parameter; JSDCommand splits on tabs and
            // drops empty entries, so a value containing a tab becomes several parameters and an
            // empty value adds none.
            if (send) {
                command += "\t" + _theaterName;
            }
            jsdCommand = new JSDCommand(_auditorium.Connection, command);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(jsdCommand);
            // On a read, the first result field replaces the cached value and a failed command
            // leaves it unchanged; an empty reply gives a single empty string as Result[0]. After
            // a send nothing is read back, even on success.
            if (jsdCommand.WaitForResponse() && !send) {
                _theaterName = jsdCommand.Result[0].Trim().NotNullEmpty();
                // The name is also copied to the auditorium, here and in the TheaterName setter,
                // so the two stay equal.
                _auditorium.ThreaterAuditoriumName = _theaterName;
                RaisePropertyChanged("TheaterName");
            }

            command = "jsd60.sys.theater_number";
            if (send) {
                command += "\t" + _theaterNumber;
            }
            jsdCommand = new JSDCommand(_auditorium.Connection, command);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(jsdCommand);
            if (jsdCommand.WaitForResponse() && !send) {
                _theaterNumber = jsdCommand.Result[0].Trim().NotNullEmpty();
                RaisePropertyChanged("TheaterNumber");
            }

            // jsd60.sys.auditorium is the command that carries the screen number, in reads, writes
            // and the report.
            command = "jsd60.sys.auditorium";
            if (send) {
                command += "\t" + _screenNumber;
            }
            jsdCommand = new JSDCommand(_auditorium.Connection, command);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(jsdCommand);
            if (jsdCommand.WaitForResponse() && !send) {
                _screenNumber = jsdCommand.Result[0].Trim().NotNullEmpty();
                RaisePropertyChanged("ScreenNumber");
            }

            command = "jsd60.sys.dcs";
            if (send) {
                command += "\t" + _digitalServer;
            }
            jsdCommand = new JSDCommand(_auditorium.Connection, command);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(jsdCommand);
            if (jsdCommand.WaitForResponse() && !send) {
                _digitalServer = jsdCommand.Result[0].Trim().NotNullEmpty();
                RaisePropertyChanged("DigitalServer");
            }

            command = "jsd60.sys.projector";
            if (send) {
                command += "\t" + _projectorModel;
            }
            jsdCommand = new JSDCommand(_auditorium.Connection, command);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(jsdCommand);
            if (jsdCommand.WaitForResponse() && !send) {
                _projectorModel = jsdCommand.Result[0].Trim().NotNullEmpty();
                RaisePropertyChanged("ProjectorModel");
            }

            command = "jsd60.sys.automation";
            if (send) {
                command += "\t" + _automationSystem;
            }
            jsdCommand = new JSDCommand(_auditorium.Connection, command);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(jsdCommand);
            if (jsdCommand.WaitForResponse() && !send) {
                _automationSystem = jsdCommand.Result[0].Trim().NotNullEmpty();
                RaisePropertyChanged("AutomationSystem");
            }

            command = "jsd60.sys.comments";
            if (send) {
                command += "\t" + _comments;
            }
            jsdCommand = new JSDCommand(_auditorium.Connection, command);
            JSDDataSource.Instance.IOCP.DispatchJSDCommand(jsdCommand);
            if (jsdCommand.WaitForResponse() && !send) {
                _comments = jsdCommand.Result[0].Trim().NotNullEmpty();
                RaisePropertyChanged("Comments");
            }
        }  //ExchangeDeviceParams

        // properties for the class

        public string TheaterName {
            get {
                return _theaterName;
            }
            set {
                if (value != _theaterName) {
                    // Input over the limit is cut with Remove, and only shorter input goes through
                    // NotNullEmpty. The inequality test uses the uncut input, so entering the same
                    // over-long text again runs this branch again. value must not be null, since
                    // its Length is read.
                    _theaterName = value.Length > Const.MaxTheaterName ? value.Remove(Const.MaxTheaterName) : value.NotNullEmpty();

                    _auditorium.ThreaterAuditoriumName = _theaterName;
                    RaisePropertyChanged("TheaterName");

                    // The write is only queued, not awaited, so its outcome is not seen here. With
                    // DeferUnitUpdate set or the link down, only the cached value changes, and a
                    // later ExchangeDeviceParams(true) can send it.
                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected) {
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(
                            new JSDCommand(_auditorium.Connection,
                               string.Format("{0}\t{1}",
                               "jsd60.sys.theater_name",
                               _theaterName)));
                    }
                }
            }
        }

        public string TheaterNumber {
            get {
                return _theaterNumber;
            }
            set {
                if (value != _theaterNumber) {
                    // Same cut, notify and send steps as TheaterName, without the copy to the
                    // auditorium name; a 130-character value is stored as its first 128
                    // characters.
                    _theaterNumber = value.Length > TheaterInfo.Const.MaxTheaterNumber ? value.Remove(TheaterInfo.Const.MaxTheaterNumber) : value.NotNullEmpty();
                    RaisePropertyChanged("TheaterNumber");

                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected) {
                            JSDDataSource.Instance.IOCP.DispatchJSDCommand(
                                new JSDCommand(_auditorium.Connection,
                                    string.Format("{0}\t{1}",
                                    "jsd60.sys.theater_number",
                                    _theaterNumber)));
                        }
                }
            }
        }

        public string ScreenNumber {
            get {
                return _screenNumber;
            }
            set {
                if (value != _screenNumber) {
                    // The limit here is 64 characters, and the value is sent as
                    // jsd60.sys.auditorium.
                    _screenNumber = value.Length > TheaterInfo.Const.MaxScreenNumber ? value.Remove(TheaterInfo.Const.MaxScreenNumber) : value.NotNullEmpty();
                    RaisePropertyChanged("ScreenNumber");

                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected) {
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(
                            new JSDCommand(_auditorium.Connection,
                                string.Format("{0}\t{1}",
                                "jsd60.sys.auditorium",
                                _screenNumber)));
                    }
                }
            }
        }

        public string DigitalServer {
            get {
                return _digitalServer;
            }
            set {
                if (value != _digitalServer) {
                    _digitalServer = value.Length > TheaterInfo.Const.MaxDigitalServer ? value.Remove(TheaterInfo.Const.MaxDigitalServer) : value.NotNullEmpty();
                    RaisePropertyChanged("DigitalServer");

                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected) {
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(
                            new JSDCommand(_auditorium.Connection,
                                string.Format("{0}\t{1}",
                                "jsd60.sys.dcs",
                                _digitalServer)));
                    }
                }
            }
        }

        public string ProjectorModel {
            get {
                return _projectorModel;
            }
            set {
                if (value != _projectorModel) {
                    _projectorModel = value.Length > TheaterInfo.Const.MaxProjectorModel ? value.Remove(TheaterInfo.Const.MaxProjectorModel) : value.NotNullEmpty();
                    RaisePropertyChanged("ProjectorModel");

                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected) {
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(
                            new JSDCommand(_auditorium.Connection,
                                string.Format("{0}\t{1}",
                                "jsd60.sys.projector",
                                _projectorModel)));
                    }
                }
            }
        }

        public string AutomationSystem {
            get {
                return _automationSystem;
            }
            set {
                if (value != _automationSystem) {
                    // PropertyChanged is raised before the dispatch, so bindings update even when
                    // no command is sent.
                    _automationSystem = value.Length > TheaterInfo.Const.MaxAutomationSystem ? value.Remove(TheaterInfo.Const.MaxAutomationSystem) : value.NotNullEmpty();
                    RaisePropertyChanged("AutomationSystem");

                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected) {
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(
                            new JSDCommand(_auditorium.Connection,
                                string.Format("{0}\t{1}",
                                "jsd60.sys.automation",
                                _automationSystem)));
                    }
                }
            }
        }

        public string Comments {
            get {
                return _comments;
            }
            set {
                if (value != _comments) {
                    // A 128-character comment is kept whole, while a 129-character one loses its
                    // last character.
                    _comments = value.Length > TheaterInfo.Const.MaxComments ? value.Remove(TheaterInfo.Const.MaxComments) : value.NotNullEmpty();
                    RaisePropertyChanged("Comments");

                    if (!_auditorium.Config.DeferUnitUpdate && _auditorium.Connection.Connected) {
                        JSDDataSource.Instance.IOCP.DispatchJSDCommand(
                            new JSDCommand(_auditorium.Connection,
                                string.Format("{0}\t{1}",
                                "jsd60.sys.comments",
                                _comments)));
                    }
                }
            }
        }

    } //TheaterInfo class
}
