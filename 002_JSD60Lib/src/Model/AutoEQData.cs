/*
 * Holds one auto-EQ measurement point: a value in dB plus two flags, both of which start true. The
 * properties only store and return these fields and apply no checks or ranges.
 */
using System;

namespace JSD60Lib.Model {
    #region autoEQ datatype
    public class AutoEQData {
        double _Value;              // measured value
        bool _sampleStatus;         // sample state
        bool _updateEnable;

        public AutoEQData() {
            // A new instance therefore reports -60.0 dB until Value is assigned, rather than zero.
            _Value = -60.0;     // Default value in the unit of dB
            _sampleStatus = true;   // initial value
            _updateEnable = true;   // initial value
        }
        /// <summary>
        /// Properties
        /// </summary>
        public double Value {
            get {
                return _Value;
            }
            set {
                _Value = value;
            }
        }
        public Boolean SampleStatus {
            get {
                return _sampleStatus;
            }
            set {
                _sampleStatus = value;
            }
        }
        public bool UpdateEnable {
            get {
                return _updateEnable;
            }
            set {
                _updateEnable = value;
            }
        }

    }
    #endregion //autoEQ datatype


}
