using System;
using System.Windows;
using System.Windows.Controls;

#pragma warning disable 1591

namespace JSD60.DefaultSkin.Controls {
    /// <summary>
    /// Control for displaying the recorded sound level
    /// </summary>
    public partial class VuControl : UserControl {
        /// <summary>
        /// Display value property
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("BarValue", typeof(double), typeof(VuControl),
                new PropertyMetadata(new PropertyChangedCallback(ValueChanged)));

        /// <summary>
        /// VU Reflection CenterX
        /// </summary>
        public static readonly DependencyProperty CenterXProperty =
            DependencyProperty.Register("CenterX", typeof(double), typeof(VuControl));

        /// <summary>
        /// VU Reflection CenterY
        /// </summary>
        public static readonly DependencyProperty CenterYProperty =
            DependencyProperty.Register("CenterY", typeof(double), typeof(VuControl));

        /// <summary>
        /// VU Centerband
        /// </summary>
        public static readonly DependencyProperty BandProperty =
            DependencyProperty.Register("Band", typeof(int), typeof(VuControl));

        /// <summary>
        /// VU Displayvalue
        /// </summary>
        public double BarValue {
            get {
                return (double)GetValue(ValueProperty);
            }
            set {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// CenterX
        /// </summary>
        public double CenterX {
            get {
                return (double)GetValue(CenterXProperty);
            }
            set {
                SetValue(CenterXProperty, value);
            }
        }

        /// <summary>
        /// CenterY
        /// </summary>
        public double CenterY {
            get {
                return (double)GetValue(CenterYProperty);
            }
            set {
                SetValue(CenterYProperty, value);
            }
        }

        /// <summary>
        /// Centerband
        /// </summary>
        public int Band {
            get {
                return (int)GetValue(BandProperty);
            }
            set {
                SetValue(BandProperty, value);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public VuControl() {
            InitializeComponent();
            // The meter starts on the first band.
            Band = 0;
        }

        /// <summary>
        /// Adjust height of display container according to meter value
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // Registered as the BarValue change callback, so d is always a VuControl here.
            VuControl meter = d as VuControl;
            // Caps the value just below 1.0 so valueRect keeps a nonzero height. Setting BarValue
            // raises this callback again, but 0.999 passes the check.
            if(meter.BarValue > 0.999) {
                meter.BarValue = 0.999;
            }

            double newHeight = meter.vu.ActualHeight * meter.BarValue;
            // valueRect covers the unlit part of the meter, e.g. a 200 high meter at 0.25 gets a
            // 150 high valueRect.
            meter.valueRect.Height = meter.vu.ActualHeight - newHeight;
        }

        /// <summary>
        /// Update the center of the reflection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void vuReflect_LayoutUpdated(object sender, EventArgs e) {
            CenterX = vuReflect.ActualWidth / 2;
            // Stored as assigned: half the width, and half the height plus 2.
            CenterY = vuReflect.ActualHeight / 2 + 2;
        }

        private void VuControl_LayoutUpdated(object sender, EventArgs e) {
            // Recomputes the bar height after layout, because ActualHeight is only known once
            // layout has run.
            ValueChanged(this, new DependencyPropertyChangedEventArgs());
        }
    }
}

#pragma warning restore 1591
