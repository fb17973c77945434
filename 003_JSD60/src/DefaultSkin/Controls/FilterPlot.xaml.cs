/*
 * Draws the magnitude response of one channel filter as a red line on a line chart and keeps it in
 * step with bound values. WPF dependency properties carry an enable flag, the filter type, a lower
 * y-axis limit and two sets of frequency, Q and gain values, and each change runs a static
 * callback on the owning control. Unless the control is disabled, a callback has the shared Plot
 * object build the filter for the current type and then redraws. Both drawing paths clear the
 * chart's series list before adding one new series of PLOT_POINTS points, so this code shows at
 * most one line.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
 
using LineCharts;
using JSD60Lib;
using LineChartControl;
using System.Windows.Threading;


namespace JSD60.DefaultSkin.Controls
{
    /// <summary>
    /// Interaction logic for FilterPlot.xaml
    /// </summary>
    public partial class FilterPlot : UserControl
    {
        /// <summary>
        /// Count of samples asked of the plot object and drawn. Each sample becomes one chart point
        /// with its index, 0 to 145, as X, so X is a sample position rather than a frequency.
        /// </summary>
        private const int PLOT_POINTS = 146;//Number of points on the filter plot

        /// <summary>
        /// One instance serves every Build call in the callbacks and every GetFilterPlotData call
        /// in ClearPlotData and AddData.
        /// </summary>
        private Plot fltrPlot;//Filter Plotting Object
       
        public FilterPlot()
        {
            InitializeComponent();
            // Every drawing path, including the disabled one, calls into this object, so it is
            // created once here and reused afterwards.
            fltrPlot = new Plot();
          
            
        }

        /// <summary>
        /// Keeps the chart the same size as the grid and rebuilds the series. It calls AddData but
        /// not RefreshChart, and AddData works from FilterMode without checking Enable.
        /// </summary>
        private void rootGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //Set size of PlotArea to mimic size of rootGrid
            this.myLineChart.Width = this.rootGrid.ActualWidth;
            // The width and height come from ActualWidth and ActualHeight, the grid's laid-out
            // size after this change.
            this.myLineChart.Height = this.rootGrid.ActualHeight;
            //Refresh Plot
            AddData();
           

        }

        /// <summary>
        /// Clears Plot Data from the Control - used when no filter is selected
        /// </summary>
        public void ClearPlotData()
        {

            // The old series is dropped first so that only the flat line remains once it is added
            // below.
            myLineChart.DataCollection.DataList.Clear();
            //Zero Magnitude at all frequencies
            double[] magResponse = new double[PLOT_POINTS];
            // FilterTypes.None gives the flat, zero magnitude response shown while the filter is
            // off. It does not depend on any LP or HP value.
            fltrPlot.GetFilterPlotData(JSD60Lib.Model.ChannelFilter.FilterTypes.None, PLOT_POINTS, out magResponse);
            //Add Data to Plot
            DataSeries filterDataSeries = new DataSeries();
            filterDataSeries.SeriesName = "Channel Filter";
            filterDataSeries.LineColor = Brushes.Red;
            filterDataSeries.LineThickness = 2;

            // Assumes the returned array holds at least PLOT_POINTS values. A shorter array would
            // throw IndexOutOfRangeException inside this loop.
            for (int i = 0; i < PLOT_POINTS; i++)
            {
                double x = i;
                double y = magResponse[i];

                filterDataSeries.LineSeries.Points.Add(new System.Windows.Point() { X = x, Y = y });

            }
            myLineChart.DataCollection.DataList.Add(filterDataSeries);
            // Redraws right away, because the disabled path is not followed by any other refresh
            // call.
            myLineChart.RefreshChart();
          
        }

        /// <summary>
        /// Refreshes the data on the Plot after changing parameters
        /// </summary>
        public void RefreshPlotData()
        {
            // AddData only replaces the series and RefreshChart then draws it, so the two calls
            // keep this order.
            AddData();
            this.myLineChart.RefreshChart();
        }


        /// <summary>
        /// Replaces the chart's series with the response for the current FilterMode without
        /// redrawing. Callers that need the change on screen follow it with RefreshChart, as
        /// RefreshPlotData does.
        /// </summary>
        private void AddData()
        {
            //Remove previous filter from line chart
            myLineChart.DataCollection.DataList.Clear();
            //Get new plot points
            double[] magResponse = new double[PLOT_POINTS];
            // Passes the current FilterMode. ClearPlotData instead always passes None.
            fltrPlot.GetFilterPlotData(this.FilterMode, PLOT_POINTS, out magResponse);
            //Add Data to Plot
            DataSeries filterDataSeries = new DataSeries();
            filterDataSeries.SeriesName = "Channel Filter";
            filterDataSeries.LineColor = Brushes.Red;
            filterDataSeries.LineThickness = 2;

            // Point i pairs index i with magResponse[i]. For example, the last point is (145,
            // magResponse[145]).
            for (int i = 0; i < PLOT_POINTS; i++)
            {
                double x = i;
                double y = magResponse[i];
               
                filterDataSeries.LineSeries.Points.Add(new System.Windows.Point() { X = x, Y = y });

            }
            myLineChart.DataCollection.DataList.Add(filterDataSeries);


        }



        #region "Dependency Properties for Databinding"
        #region "YMIN"

        public double Y_MIN
        {
            get { return (double)GetValue(YMINBindingProperty); }
            set { SetValue(YMINBindingProperty, value); }
        }

        /// <summary>
        /// No default value is given, so the limit starts at 0.0, and the callback runs only when a
        /// new value differs from the current one.
        /// </summary>
        public static readonly DependencyProperty YMINBindingProperty =
             DependencyProperty.Register("Y_MIN", typeof(double), typeof(FilterPlot),
                new FrameworkPropertyMetadata(OnYMINPropertyChanged));

        private static void OnYMINPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var mycontrol = source as FilterPlot;
            // Ymin is set before the redraw so that the refreshed chart uses the new lower limit.
            mycontrol.myLineChart.Ymin = mycontrol.Y_MIN;
            mycontrol.RefreshPlotData();
        }

        #endregion "YMIN"

        #region "Enable"

        public bool Enable
        {
            get { return (bool)GetValue(EnableBindingProperty); }
            set { SetValue(EnableBindingProperty, value); }
        }

        /// <summary>
        /// Starts as false, the default for bool, so the control begins disabled, and the first
        /// callback comes when the value is set to true.
        /// </summary>
        public static readonly DependencyProperty EnableBindingProperty =
             DependencyProperty.Register("Enable", typeof(bool), typeof(FilterPlot),
                new FrameworkPropertyMetadata(OnEnablePropertyChanged));
        /// <summary>
        /// Handles Enable Property Change
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnEnablePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {


            var mycontrol = source as FilterPlot;
            // While disabled, the chart shows the flat response and no filter is built, whatever
            // the mode.
            if (mycontrol.Enable == false)
            {
                mycontrol.ClearPlotData();
                return;
            }
            // Low cut and the sub (LFE) are built from the LP values and high cut from the HP
            // values. Band pass and notch use both sets.
            if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.LFE)
            {
                // LFE, LPF and HPF each take one gain, Q and frequency triple. LFE and LPF differ
                // only in which Build method is called.
                mycontrol.fltrPlot.BuildLfeFilter(mycontrol.LPGain, mycontrol.LPQ, mycontrol.LPFreq);
            }
            else if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.LPF)
            {
                mycontrol.fltrPlot.BuildLowPassFilter(mycontrol.LPGain, mycontrol.LPQ, mycontrol.LPFreq);
            }
            else if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.HPF)
            {
                mycontrol.fltrPlot.BuildHighPassFilter(mycontrol.HPGain, mycontrol.HPQ, mycontrol.HPFreq);
            }
            else if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.BPF)
            {
                // For example, LPGain 3 and HPGain -1 give a band-pass gain of 2. The Q and
                // frequency of both sets are passed separately.
                double bpGain = mycontrol.LPGain + mycontrol.HPGain;//Combined Gain for BandPass Filter
                mycontrol.fltrPlot.BuildBandPassFilter(bpGain, mycontrol.LPQ, mycontrol.LPFreq, mycontrol.HPQ, mycontrol.HPFreq);
            }
            else if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.NOTCH)
            {
                double notchGain = mycontrol.LPGain + mycontrol.HPGain;//Combined Gain for Notch Filter
                mycontrol.fltrPlot.BuildNotchFilter(notchGain, mycontrol.LPQ, mycontrol.LPFreq, mycontrol.HPQ, mycontrol.HPFreq);
            }
            // Reached for every enabled mode, including modes with no branch above, such as None.
            // In those modes no filter is rebuilt, but the chart is still redrawn for the current
            // mode.
            mycontrol.RefreshPlotData();

        }
        #endregion "Enable"

        #region "Filter Type"
        /// <summary>
        /// Gets/Sets FilterMode
        /// </summary>
        public JSD60Lib.Model.ChannelFilter.FilterTypes FilterMode
        {
            get { return (JSD60Lib.Model.ChannelFilter.FilterTypes)GetValue(FilterModeBindingProperty); }
            set { SetValue(FilterModeBindingProperty, value); }
        }

        /// <summary>
        /// The default is the enum's zero value, because the metadata sets none.
        /// </summary>
        public static readonly DependencyProperty FilterModeBindingProperty =
             DependencyProperty.Register("FilterMode", typeof(JSD60Lib.Model.ChannelFilter.FilterTypes), typeof(FilterPlot),
                new FrameworkPropertyMetadata(OnFilterModePropertyChanged));



        /// <summary>
        /// Handles FilterMode Dependency Property
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnFilterModePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            // Uses the same steps as the Enable callback: clear when disabled, otherwise rebuild
            // for the new mode and redraw. Switching type therefore picks up the stored LP and HP
            // values at once.
            var mycontrol = source as FilterPlot;
            if (mycontrol.Enable == false)
            {
                mycontrol.ClearPlotData();
                return;
            }
            if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.LFE)
            {
                mycontrol.fltrPlot.BuildLfeFilter(mycontrol.LPGain, mycontrol.LPQ, mycontrol.LPFreq);
            }
            else if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.LPF)
            {
                mycontrol.fltrPlot.BuildLowPassFilter(mycontrol.LPGain, mycontrol.LPQ, mycontrol.LPFreq);
            }
            else if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.HPF)
            {
                mycontrol.fltrPlot.BuildHighPassFilter(mycontrol.HPGain, mycontrol.HPQ, mycontrol.HPFreq);
            }
            else if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.BPF)
            {
                double bpGain = mycontrol.LPGain + mycontrol.HPGain;//Combined Gain for BandPass Filter
                mycontrol.fltrPlot.BuildBandPassFilter(bpGain, mycontrol.LPQ, mycontrol.LPFreq, mycontrol.HPQ, mycontrol.HPFreq);
            }
            else if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.NOTCH)
            {
                // Uses the same summed gain as band pass, together with both Q and frequency
                // pairs.
                double notchGain = mycontrol.LPGain + mycontrol.HPGain;//Combined Gain for Notch Filter
                mycontrol.fltrPlot.BuildNotchFilter(notchGain, mycontrol.LPQ, mycontrol.LPFreq, mycontrol.HPQ, mycontrol.HPFreq);
            }
            mycontrol.RefreshPlotData();
        }

        #endregion "Filter Type"





        #region "LO CUT Filter Params"

        /// <summary>
        /// The LP frequency is an int, unlike the double Q and gain. All three LP properties share
        /// one callback, so a change to any of them rebuilds from the current values of all three.
        /// </summary>
        public int LPFreq
        {
            get { return (int)GetValue(LPFreqBindingProperty); }
            set { SetValue(LPFreqBindingProperty, value); }
        }

        public static readonly DependencyProperty LPFreqBindingProperty =
             DependencyProperty.Register("LPFreq", typeof(int), typeof(FilterPlot),
                new FrameworkPropertyMetadata(OnLPFilterRefreshPropertyChanged));//if dependency property changes, run this function

        public double LPQ
        {
            get { return (double)GetValue(LPQBindingProperty); }
            set { SetValue(LPQBindingProperty, value); }
        }

        public static readonly DependencyProperty LPQBindingProperty =
             DependencyProperty.Register("LPQ", typeof(double), typeof(FilterPlot),
                new FrameworkPropertyMetadata(OnLPFilterRefreshPropertyChanged));

        public double LPGain
        {
            get { return (double)GetValue(LPGainBindingProperty); }
            set { SetValue(LPGainBindingProperty, value); }
        }

        public static readonly DependencyProperty LPGainBindingProperty =
             DependencyProperty.Register("LPGain", typeof(double), typeof(FilterPlot),
                new FrameworkPropertyMetadata(OnLPFilterRefreshPropertyChanged));

        /// <summary>
        /// Only modes that read the LP set are rebuilt here: LFE, LPF, BPF and NOTCH.
        /// </summary>
        private static void OnLPFilterRefreshPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var mycontrol = source as FilterPlot;
           
            // A change made while disabled still redraws the flat response, so the disabled state
            // stays on screen.
            if (mycontrol.Enable == false)
            {
                mycontrol.ClearPlotData();
                return;
            }
            if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.LFE)
            {
                mycontrol.fltrPlot.BuildLfeFilter(mycontrol.LPGain, mycontrol.LPQ, mycontrol.LPFreq);
            }
            else if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.LPF)
            {
                mycontrol.fltrPlot.BuildLowPassFilter(mycontrol.LPGain, mycontrol.LPQ, mycontrol.LPFreq);
            }
            else if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.BPF)
            {
                double bpGain = mycontrol.LPGain + mycontrol.HPGain;//Combined Gain for BandPass Filter
                mycontrol.fltrPlot.BuildBandPassFilter(bpGain, mycontrol.LPQ, mycontrol.LPFreq, mycontrol.HPQ, mycontrol.HPFreq);
            }
            else if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.NOTCH)
            {
                double notchGain = mycontrol.LPGain + mycontrol.HPGain;//Combined Gain for Notch Filter
                mycontrol.fltrPlot.BuildNotchFilter(notchGain, mycontrol.LPQ, mycontrol.LPFreq, mycontrol.HPQ, mycontrol.HPFreq);
            }
            else
            {
                // HPF and any other mode without a branch leave the chart as it was, because they
                // return before RefreshPlotData.
                return;
            }
            mycontrol.RefreshPlotData();

        }

        #endregion "LPCU Filter Params"

        #region "HI CUT Filter Params"
        /// <summary>
        /// The HP frequency is also an int. Its Q and gain share the HP callback with it.
        /// </summary>
        public int HPFreq
        {
            get { return (int)GetValue(HPFreqBindingProperty); }
            set { SetValue(HPFreqBindingProperty, value); }
        }

        public static readonly DependencyProperty HPFreqBindingProperty =
             DependencyProperty.Register("HPFreq", typeof(int), typeof(FilterPlot),
                new FrameworkPropertyMetadata(OnHPFilterRefreshPropertyChanged));


        public double HPQ
        {
            get { return (double)GetValue(HPQBindingProperty); }
            set { SetValue(HPQBindingProperty, value); }
        }

        public static readonly DependencyProperty HPQBindingProperty =
             DependencyProperty.Register("HPQ", typeof(double), typeof(FilterPlot),
                new FrameworkPropertyMetadata(OnHPFilterRefreshPropertyChanged));

        public double HPGain
        {
            get { return (double)GetValue(HPGainBindingProperty); }
            set { SetValue(HPGainBindingProperty, value); }
        }

        public static readonly DependencyProperty HPGainBindingProperty =
             DependencyProperty.Register("HPGain", typeof(double), typeof(FilterPlot),
                new FrameworkPropertyMetadata(OnHPFilterRefreshPropertyChanged));

        /// <summary>
        /// Mirrors the LP callback for the HP set. HPF uses only the HP values, while BPF and NOTCH
        /// rebuild from both sets.
        /// </summary>
        private static void OnHPFilterRefreshPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var mycontrol = source as FilterPlot;
          

            if (mycontrol.Enable == false)
            {
                mycontrol.ClearPlotData();
                return;
            }
            if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.HPF)
            {
                mycontrol.fltrPlot.BuildHighPassFilter(mycontrol.HPGain, mycontrol.HPQ, mycontrol.HPFreq);
            }
            else if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.BPF)
            {
                double bpGain = mycontrol.LPGain + mycontrol.HPGain;//Combined Gain for BandPass Filter
                mycontrol.fltrPlot.BuildBandPassFilter(bpGain, mycontrol.LPQ, mycontrol.LPFreq, mycontrol.HPQ, mycontrol.HPFreq);
            }
            else if (mycontrol.FilterMode == JSD60Lib.Model.ChannelFilter.FilterTypes.NOTCH)
            {
                double notchGain = mycontrol.LPGain + mycontrol.HPGain;//Combined Gain for Notch Filter
                mycontrol.fltrPlot.BuildNotchFilter(notchGain, mycontrol.LPQ, mycontrol.LPFreq, mycontrol.HPQ, mycontrol.HPFreq);
            }
            else
            {
                // LFE, LPF and any other mode without a branch return here, so an HP change does
                // not redraw in those modes.
                return;
            }
            mycontrol.RefreshPlotData();


        }

        #endregion "HPCU Filter Params"
        #endregion "Dependency Properties"




    }



}
