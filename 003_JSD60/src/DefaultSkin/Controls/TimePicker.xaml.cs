using System;
using System.Windows;
using System.Windows.Controls;

namespace JSD60.DefaultSkin.Controls
{
    /// <summary>
    /// Interaction logic for TimePicker.xaml: shows a time of day as "hh:mm:ss" and steps its
    /// hours and minutes.
    /// </summary>
    public partial class TimePicker : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so a binding on SelectedTime writes the edited time back.
        /// </summary>
        public static readonly DependencyProperty SelectedTimeProperty =
            DependencyProperty.Register("SelectedTime", typeof(TimeSpan), typeof(TimePicker),
                new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedTimeChanged));

        public static readonly RoutedEvent SelectedTimeChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedTimeChanged", RoutingStrategy.Bubble, typeof(TimeSelectedChangedEventHandler), typeof(TimePicker));

        public TimePicker()
        {
            InitializeComponent();
        }

        public TimeSpan SelectedTime
        {
            get { return (TimeSpan)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        /// <summary>
        /// Raised each time SelectedTime changes
        /// </summary>
        public event TimeSelectedChangedEventHandler SelectedTimeChanged
        {
            add { AddHandler(SelectedTimeChangedEvent, value); }
            remove { RemoveHandler(SelectedTimeChangedEvent, value); }
        }

        /// <summary>
        /// Adds the button's Tag to SelectedTime, e.g. "01:00:00" one hour on, "-00:01:00" one
        /// minute back; the result wraps within one day, so 23:30 plus an hour is 00:30.
        /// </summary>
        private void TimeStep_Click(object sender, RoutedEventArgs e)
        {
            long ticks = (SelectedTime + TimeSpan.Parse((string)((FrameworkElement)sender).Tag)).Ticks % TimeSpan.TicksPerDay;
            SelectedTime = new TimeSpan(ticks < 0 ? ticks + TimeSpan.TicksPerDay : ticks);
        }

        private static void OnSelectedTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (TimePicker)d;
            picker.RaiseEvent(new TimeSelectedChangedRoutedEventArgs(SelectedTimeChangedEvent, (TimeSpan)e.OldValue, (TimeSpan)e.NewValue));
        }
    }
}
