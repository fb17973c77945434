using System;
using System.ComponentModel;

namespace JSD60Lib.Model
{
    /// <summary>
    /// Base of the model classes that views bind: raises PropertyChanged by name. The event is not
    /// serialized, so saved settings carry no subscribers.
    /// </summary>
    [Serializable]
    public class BindableObject : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
