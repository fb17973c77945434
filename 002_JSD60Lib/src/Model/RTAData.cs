/*
 * A single analyser point holding a measured value, a curve value and upper and lower curve
 * limits; each property raises PropertyChanged only when its new value differs from the stored
 * one.
 */
using System.ComponentModel;

namespace JSD60Lib.Model
{
    public class RTAData : INotifyPropertyChanged
    {
        public RTAData(double val, double curveValue, double curveUpper, double curveLower)
        {
            _value = val;
            _curveValue = curveValue;
            _curveUpperLimit = curveUpper;
            _curveLowerLimit = curveLower;
        }
        public RTAData()
        {
            // Only the value is set explicitly here; the curve value and both limits keep their
            // default of 0.
            _value = 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // A local copy means a handler removed between the null check and the call cannot
            // cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
         }

        private double _value;
        public double Value
        {
            get { return _value; }
            set
            {
                // This is an exact double comparison, and because NaN never equals itself,
                // assigning NaN raises the event every time, even when the value is already NaN.
                if (value != _value)
                {
                    _value = value;
                    RaisePropertyChanged("Value");
                }
            }
        }
        private double _curveValue;
        public double CurveValue
        {
            get { return _curveValue; }
            set
            {
                if (value != _curveValue)
                {
                    _curveValue = value;
                    RaisePropertyChanged("CurveValue");
                }
            }
        }
        private double _curveUpperLimit;
        public double CurveUpperLimit
        {
            get { return _curveUpperLimit; }
            set
            {
                if (value != _curveUpperLimit)
                {
                    _curveUpperLimit = value;
                    RaisePropertyChanged("CurveUpperLimit");
                }
            }
        }
        private double _curveLowerLimit;
        public double CurveLowerLimit
        {
            get { return _curveLowerLimit; }
            set
            {
                if (value != _curveLowerLimit)
                {
                    _curveLowerLimit = value;
                    RaisePropertyChanged("CurveLowerLimit");
                }
            }
        }
    }
}
