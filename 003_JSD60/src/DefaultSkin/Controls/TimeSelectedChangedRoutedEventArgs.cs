using System;
using System.Windows;

#pragma warning disable 1591

namespace JSD60.DefaultSkin.Controls {
    /// <summary>
    /// Arguments of TimePicker.SelectedTimeChanged: the time before and after the change
    /// </summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs {
        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent, TimeSpan oldTime, TimeSpan newTime)
            : base(routedEvent) {
            OldTime = oldTime;
            NewTime = newTime;
        }

        public TimeSpan OldTime { get; private set; }

        public TimeSpan NewTime { get; private set; }
    }
}

#pragma warning restore 1591
