#pragma warning disable 1591

namespace JSD60.DefaultSkin.Controls {
    /// <summary>
    /// Handler for a change of the selected time
    /// </summary>
    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);
}

#pragma warning restore 1591
