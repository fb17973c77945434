/*
 * Lays out the main window content and scales it. Two dependency properties carry the parent
 * window's width and height, and ScaleValue carries a coerced scale factor. On load, an oversized
 * window size is shrunk to fit the primary screen while keeping its aspect ratio. When the main
 * grid changes size, the scale is recomputed from the display's DPI transform. Coercion maps NaN
 * to 1 and clamps values below 0.1 up to 0.1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JSD60.Properties;
using JSD60Lib;

namespace JSD60.DefaultSkin.Views
{
    /// <summary>
    /// Interaction logic for MainWindowView.xaml
    /// </summary>
    public partial class MainWindowView : UserControl
    {
        public MainWindowView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with null metadata, so the default is 0.0 until the parent window sets it;
        /// MainWinView_Loaded reads and rewrites it.
        /// </summary>
        public static readonly DependencyProperty ParentWindowWidthProperty = DependencyProperty.Register(
            "parentWindowWidth", typeof(double), typeof(MainWindowView), null);

        public double parentWindowWidth
        {
            get { return (double)GetValue(ParentWindowWidthProperty); }

            set { SetValue(ParentWindowWidthProperty, value); }

        }

        public static readonly DependencyProperty ParentWindowHeightProperty = DependencyProperty.Register(
            "parentWindowHeight", typeof(double), typeof(MainWindowView), null);

        public double parentWindowHeight
        {
            get { return (double)GetValue(ParentWindowHeightProperty); }

            set { SetValue(ParentWindowHeightProperty, value); }

        }

        //ScaleValue Dependency Property
        public static readonly DependencyProperty ScaleValueProperty
      = DependencyProperty.Register("ScaleValue", typeof(double), typeof(MainWindowView),
      new UIPropertyMetadata(1.0, new PropertyChangedCallback(OnScaleValueChanged),
      new CoerceValueCallback(OnCoerceScaleValue)));

        /// <summary>
        /// Static coerce callback required by the registration; it forwards to the virtual instance
        /// method, or returns the value unchanged for other object types.
        /// </summary>
        private static object OnCoerceScaleValue(DependencyObject o, object value)
        {
            MainWindowView mainwindow = o as MainWindowView;
            if (mainwindow != null)
                return mainwindow.OnCoerceScaleValue((double)value);
            else
                return value;
        }

        private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MainWindowView mainwindow = o as MainWindowView;
            if (mainwindow != null)
                mainwindow.OnScaleValueChanged((double)e.OldValue, (double)e.NewValue);
        }
        /// <summary>
        /// Example: NaN gives 1.0, 0.05 becomes 0.1, and 1.25 passes through unchanged.
        /// </summary>
        protected virtual double OnCoerceScaleValue(double value)
        {
            if (double.IsNaN(value))
                return 1.0f;

            value = Math.Max(0.1, value);
            return value;
        }

        /// <summary>
        /// Empty hook that subclasses can override to react to a new ScaleValue.
        /// </summary>
        protected virtual void OnScaleValueChanged(double oldValue, double newValue)
        {

        }



        public double ScaleValue
        {
            get
            {
                return (double)GetValue(ScaleValueProperty);
            }
            set
            {
                SetValue(ScaleValueProperty, value);
            }
        }



        /// <summary>
        /// Acts only when the parent window is larger than the primary screen in both width and
        /// height. Example: screen 1920x1080 and window 2400x1200 give scaleFactor
        /// min(1920/2400, 1080/1200) = min(0.8, 0.9) = 0.8, so the window becomes 1920x960.
        /// </summary>
        private void MainWinView_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the primary screen's full-screen client size, not the size of the monitor that
            // holds the window.
            double primaryScreenHeight = SystemParameters.FullPrimaryScreenHeight;
            double primaryScreenWidth = SystemParameters.FullPrimaryScreenWidth;

            if (parentWindowWidth > primaryScreenWidth && parentWindowHeight > primaryScreenHeight)
            {
                double widthScaleFactor = primaryScreenWidth / parentWindowWidth;
                double heightScaleFactor = primaryScreenHeight / parentWindowHeight;

                // Taking the smaller ratio makes both dimensions fit while keeping the aspect
                // ratio.
                double scaleFactor = Math.Min(widthScaleFactor, heightScaleFactor);

                double newWidth = (parentWindowWidth * scaleFactor);
                double newHeight = (parentWindowHeight * scaleFactor);

                parentWindowWidth = newWidth;
                parentWindowHeight = newHeight;
            }
        }

        private void MainGrid_SizeChanged(object sender, EventArgs e)
        {
            CalculateScale();
        }

        private void CalculateScale()
        {

            // The source is null when the control is not attached to a presentation source; both
            // factors then stay 0.
            PresentationSource source = PresentationSource.FromVisual(this);
            double dpiXFactor = 0;
            double dpiYFactor = 0;
            if (source != null)
            {
                // M11 and M22 are the device transform's scale factors; at 150% scaling they are
                // 1.5, giving 144.
                dpiXFactor = 96 * source.CompositionTarget.TransformToDevice.M11;
                dpiYFactor = 96 * source.CompositionTarget.TransformToDevice.M22;
            }

            // Example: at 144 DPI, 96 / 144 gives about 0.667, so content is scaled down to cancel
            // the system scaling; at 96 DPI the scale is 1.
            double fitDesktopScaleX = 96 / dpiXFactor;
            double fitDesktopScaleY = 96 / dpiYFactor;


            double currentScale = Math.Min(fitDesktopScaleY, fitDesktopScaleX);

            // Applies the same coercion as the registered callback before assigning.
            ScaleValue = (double)OnCoerceScaleValue(MainWinView, currentScale);
        }
    }
}
