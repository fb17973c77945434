/*
 * Gathers hardware and firmware identification for one auditorium's unit and formats it as comment
 * lines for a report. UpdateComponentInfo first dispatches a serial-number query through the
 * shared IOCP queue and blocks on the reply. It then copies upper-cased entries from the
 * UnitControl version list and the output board name, raising a property-changed notification for
 * each field. ReportComponentInformation only reads the cached fields, so it reflects the last
 * update, and the fields stay at their initial values until one has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace JSD60Lib.Model {
    public class ComponentInfo : BindableObject {
        // A class that help determine the version of GUI, Controller, DSP and etc.

        private Auditorium _auditorium;

        string _jsdSerialNumber = "";
        string _mainBoardHwVer = "";
        string _rearBoardHwVer = "";
        /// <summary>
        /// This field has no initializer, so it is null rather than empty until UpdateComponentInfo
        /// assigns it; String.Format prints null as an empty value.
        /// </summary>
        string _outputModuleType;
        string _picVersion = "";
        string _frontPanelPicVer = "";
        string _bootloaderVer = "";
        string _dspVersion = "";
        
        public ComponentInfo(Auditorium auditorium) {
            _auditorium = auditorium;
        }

        /// <summary>
        /// Create text for serial number and version informaiton
        /// </summary>
        /// <returns> string of text that will be written to .sibl file </returns>
        public string ReportComponentInformation() {
            // Each line begins with '#' and ends with CR LF. The GUI version comes from the
            // executing assembly, not from the device. The cached rear board revision is not part
            // of this report.
            string outputText = "# Component Information\r\n";
            outputText += String.Format("# GUI Version: {0}\r\n", ComponentVersion);
            outputText += String.Format("# PIC Version: {0}\r\n", PicVersion);
            outputText += String.Format("# Front Panel Version: {0}\r\n", FrontPanelPicVer);
            outputText += String.Format("# Bootloader Version: {0}\r\n", BootloaderVer);
            outputText += String.Format("# DSP Version: {0}\r\n", DspVersion);
            outputText += String.Format("# Serial Num: {0}\r\n", JSDSerialNumber);
            outputText += String.Format("# Main Board Rev: {0}\r\n", MainBoardHwVer);
            outputText += String.Format("# Output Rear Board Type: {0}\r\n", OutputModuleType);
            
            return outputText;
        }

        /// <summary>
        /// Query ES436 component information and updae all related stats for all properties
        /// </summary>
        public void UpdateComponentInfo() {
            //  update JSD Serial number
            JSDCommand jsdCommand = new JSDCommand(_auditorium.Connection, "jsd60.sys.serial_number");

            JSDDataSource.Instance.IOCP.DispatchJSDCommand(jsdCommand);
            // The serial number is kept only if the command succeeded and returned at least one
            // field; otherwise the previous value stays.
            if (jsdCommand.WaitForResponse() && jsdCommand.Result.Count > 0) {
                _jsdSerialNumber = jsdCommand.Result[0].Trim();
            }

            // Entries are taken by VersionItem enum position, so the list must have an entry at
            // each of these indexes, and ToUpper needs each entry to be non-null.
            List<string> versions = _auditorium.UnitControl.Version;

            _picVersion = versions[(int)UnitControl.VersionItem.MainPIC].ToUpper();
            _frontPanelPicVer = versions[(int)UnitControl.VersionItem.FrontPIC].ToUpper();
            _mainBoardHwVer = versions[(int)UnitControl.VersionItem.MainPCB].ToUpper();
            _rearBoardHwVer = versions[(int)UnitControl.VersionItem.RearPCB].ToUpper();
            _bootloaderVer = versions[(int)UnitControl.VersionItem.Bootloader].ToUpper();
            _dspVersion = versions[(int)UnitControl.VersionItem.DSP].ToUpper();           
            // A rear board revision that is empty or a single space is stored as "None".
            if (String.IsNullOrEmpty(_rearBoardHwVer) || _rearBoardHwVer == " ") {
                _rearBoardHwVer = "None";
            }

            // fire updates on Linked property change
            RaisePropertyChanged("JSDSerialNumber");
            RaisePropertyChanged("MainBoardHwVer");
            RaisePropertyChanged("RearBoardHwVer");
            RaisePropertyChanged("FrontPanelPicVer");
            RaisePropertyChanged("PicVersion");
            RaisePropertyChanged("DspVersion");
            RaisePropertyChanged("BootloaderVer");

            _outputModuleType = _auditorium.UnitControl.OutputBoardName;
            RaisePropertyChanged("OutputModuleType");

        }  //UpdateComponentInfo

        //properties

        public String ComponentVersion {
            get {
                // Reads the version of the assembly containing this code, so it changes with the
                // library build, not with the connected device.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string JSDSerialNumber {
            get {
                return _jsdSerialNumber;
            }
        }

        public string MainBoardHwVer {
            get {
                return _mainBoardHwVer;
            }
        }

        public string RearBoardHwVer {
            get {
                return _rearBoardHwVer;
            }
        }

        public string OutputModuleType {
            get {
                return _outputModuleType;
            }
        }

        public string PicVersion {
            get {
                return _picVersion;
            }
        }

        public string FrontPanelPicVer {
            get {
                return _frontPanelPicVer;
            }
        }

        public string BootloaderVer {
            get {
                return _bootloaderVer;
            }
        }

        public string DspVersion {
            get {
                return _dspVersion;
            }
        }

    } //ComponentInfo class
}
