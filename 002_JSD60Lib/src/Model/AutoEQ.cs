using System;

namespace JSD60Lib.Model
{
    /// <summary>
    /// Automatic room EQ and the microphone calibration of one auditorium.
    /// </summary>
    public class AutoEQ
    {
        private Auditorium _auditorium;
        private double[] _micResp = new double[UnitControl.RTAOctaves.Count];

        public AutoEQ(Auditorium auditorium)
        {
            _auditorium = auditorium;
        }

        public double[] MicResp
        {
            get { return _micResp; }
        }

        public void AutoEqStart(bool answer)
        {
            throw new NotImplementedException();
        }

        public void AutoEqStop()
        {
            throw new NotImplementedException();
        }

        public void MicLibReadFile(string fileName)
        {
            throw new NotImplementedException();
        }

        public void WriteMicCalFile(string fileName)
        {
            throw new NotImplementedException();
        }
    }
}
