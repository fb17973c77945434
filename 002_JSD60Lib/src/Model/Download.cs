using System;

namespace JSD60Lib.Model
{
    /// <summary>
    /// Firmware update of one auditorium's unit from a hex file.
    /// </summary>
    public class Download : BindableObject
    {
        private Auditorium _auditorium;
        private string _targetDevice;
        private string _lastFilePath;

        public Download(Auditorium auditorium)
        {
            _auditorium = auditorium;
        }

        public string TargetDevice
        {
            get { return _targetDevice; }
            set { _targetDevice = value; RaisePropertyChanged("TargetDevice"); }
        }

        public string LastFilePath
        {
            get { return _lastFilePath; }
        }

        public void Load(string file)
        {
            throw new NotImplementedException();
        }

        public void LoadFirmware()
        {
            throw new NotImplementedException();
        }
    }
}
