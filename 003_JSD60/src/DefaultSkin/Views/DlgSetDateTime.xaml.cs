/*
 * Edits a UnitControl's clock and time zone in a dialog. When the DataContext becomes a
 * UnitControl, its date, time of day and five time-zone values are copied into the dialog's own
 * properties, which raise PropertyChanged for the bindings, and a one-second timer keeps the shown
 * time running. OK writes the edited values back onto the same UnitControl, calls SetUnitTimeZone
 * and closes through Commands.CloseDialog. Cancel closes without writing, so edits stay in this
 * dialog until OK.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JSD60.DefaultSkin;
using JSD60.DefaultSkin.Views;
using JSD60Lib.Model;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for DlgSetDateTime.xaml
    /// </summary>
    public partial class DlgSetDateTime : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Kept in a field so the timer stays referenced while the dialog ticks the displayed
        /// clock; disposed when the dialog unloads.
        /// </summary>
        private Timer _timer;

        #region TimeZone Properties

        /// <summary>
        /// Backing fields for the time-zone properties; the setters below raise PropertyChanged,
        /// while OKButton_Click reads these fields directly.
        /// </summary>
        private string _TimeZoneHours;
        private string _TimeZoneMinutes;
        private string _TimeZoneNameStd;
        private string _TimeZoneNameDst;
        private bool _DaylightSavingsObserved;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// The time-zone fields get starting values here, but a DataContext change replaces all
        /// five with the UnitControl's values.
        /// </summary>
        public DlgSetDateTime()
        {
            _TimeZoneHours = "00";
            _TimeZoneMinutes = "00";
            _TimeZoneNameStd = "PST";
            _TimeZoneNameDst = "PDST";
            _DaylightSavingsObserved = false;

            InitializeComponent();
        }

        private void DSDT_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UnitControl udto = (e.NewValue as UnitControl);

            // Date takes only the day and Time takes the offset from midnight, so together they
            // rebuild the unit's DateTime.
            Date = new DateTime(udto.DateTime.Year, udto.DateTime.Month, udto.DateTime.Day);
            Time = udto.DateTime.TimeOfDay;

            #region TimeZone Loading

            TimeZoneHours = udto.TimeZone.Hours;
            TimeZoneMinutes = udto.TimeZone.Minutes;
            TimeZoneNameStd = udto.TimeZone.StdNameTimeZone;
            TimeZoneNameDst = udto.TimeZone.DstNameTimeZone;
            DaylightSavingsObserved = udto.TimeZone.DstIsObserved;

            #endregion

            // Advances the shown time by one second each second so the dialog tracks a running
            // clock. The callback runs on a pool thread and adds the second on the UI thread, and
            // a DataContext change replaces the previous timer, so only one adds seconds.
            if (_timer != null)
                _timer.Dispose();
            _timer = new Timer((a) =>
            {
                // TimeSpan does not wrap at midnight; past 24 hours OK adds the whole days to the
                // date.
                Dispatcher.BeginInvoke(new Action(() => Time += new TimeSpan(0, 0, 1)));
            }, null, 1000, 1000);
        }

        /// <summary>
        /// Stopping the timer on unload ends the one-second increments for a dialog that is no
        /// longer shown.
        /// </summary>
        private void DSDT_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_timer != null)
                _timer.Dispose();
        }

        private void RaisePropertyChanged(string info)
        {
            // Skips the raise when nothing has subscribed, such as before the bindings attach.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #region Properties

        /// <summary>
        /// Holds DateTime's default value until a UnitControl arrives.
        /// </summary>
        private DateTime _date = new DateTime();
        public DateTime Date
        {
            get { return _date; }
            set
            {
                // The comparison uses the full value, but only the day part is stored: a value
                // carrying a time of day always counts as a change and is saved as midnight of
                // that day, raising Date even when the day is the same.
                if (_date.CompareTo(value) != 0)
                {
                    _date = new DateTime(value.Year, value.Month, value.Day);
                    RaisePropertyChanged("Date");
                }
            }
        }

        private TimeSpan _time = new TimeSpan();
        public TimeSpan Time
        {
            get { return _time; }
            set
            {
                // Raises Time only when the value differs, so each timer tick, one second apart,
                // raises exactly one notification.
                if (_time.CompareTo(value) != 0)
                {
                    _time = value;
                    RaisePropertyChanged("Time");
                }
            }
        }

        #endregion

        #region TimeZone Properties

        public string TimeZoneHours
        {
            get { return _TimeZoneHours; }
            set {
                // Strings are compared by value, so assigning the same text raises nothing; the
                // other four time-zone setters follow the same rule.
                if (value != _TimeZoneHours)
                {
                    _TimeZoneHours = value;
                    RaisePropertyChanged("TimeZoneHours");
                }
            }
        }
        public string TimeZoneMinutes
        {
            get { return _TimeZoneMinutes; }
            set
            {
                if (value != _TimeZoneMinutes)
                {
                    _TimeZoneMinutes = value;
                    RaisePropertyChanged("TimeZoneMinutes");
                }
            }
        }
        public string TimeZoneNameStd
        {
            get { return _TimeZoneNameStd; }
            set
            {
                if (value != _TimeZoneNameStd)
                {
                    _TimeZoneNameStd = value;
                    RaisePropertyChanged("TimeZoneNameStd");
                }
            }
        }
        public string TimeZoneNameDst
        {
            get { return _TimeZoneNameDst; }
            set
            {
                if (value != _TimeZoneNameDst)
                {
                    _TimeZoneNameDst = value;
                    RaisePropertyChanged("TimeZoneNameDst");
                }
            }
        }
        public bool DaylightSavingsObserved
        {
            get { return _DaylightSavingsObserved; }
            set
            {
                if (value != _DaylightSavingsObserved)
                {
                    _DaylightSavingsObserved = value;
                    RaisePropertyChanged("DaylightSavingsObserved");
                }
            }
        }
        #endregion

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            UnitControl udto = (this.DataContext as UnitControl);

            // Combines the edited day with the ticking time; fractions of a second are dropped and
            // days the clock ran past midnight move the date forward.
            udto.DateTime = new DateTime(_date.Year, _date.Month, _date.Day, _time.Hours, _time.Minutes, _time.Seconds).AddDays(_time.Days);

            #region TimeZone Save

            udto.TimeZone.Hours = _TimeZoneHours;
            udto.TimeZone.Minutes = _TimeZoneMinutes;
            udto.TimeZone.StdNameTimeZone = _TimeZoneNameStd;
            udto.TimeZone.DstNameTimeZone = _TimeZoneNameDst;
            udto.TimeZone.DstIsObserved = _DaylightSavingsObserved;

            // Called only after all five time-zone values are assigned, so it runs with the full
            // edited set.
            udto.SetUnitTimeZone();

            #endregion

            ((ICommand)Commands.CloseDialog).Execute(null);
        }

        /// <summary>
        /// Leaves the UnitControl as it was, because every edit stayed in this dialog's own fields.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
           ((ICommand)Commands.CloseDialog).Execute(null);
        }
    }
}
