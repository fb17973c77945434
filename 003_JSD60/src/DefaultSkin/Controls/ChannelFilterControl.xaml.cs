/*
 * Holds the channel filter view and an integer minimum and maximum that start at 20 and 40. The
 * setters store any value as given, with no check that the minimum stays below the maximum and no
 * change notification.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace JSD60.DefaultSkin.Controls
{
    /// <summary>
    /// Interaction logic for ChannelFilterControl.xaml
    /// </summary>
    public partial class ChannelFilterControl : UserControl
    {
        private const int smallChange = 1;
        private const int largeChange = 5;

        private int _maxValue;

        private int _minValue;

        public ChannelFilterControl()
        {
            InitializeComponent();

            _maxValue = 40;
            _minValue = 20;
        }




        public int MaxValue
        {
            get { return this._maxValue; }
            set
            {
                this._maxValue = value;
            }
        }

        public int MinValue
        {
            get { return this._minValue; }
            set
            {
                this._minValue = value;
            }
        }
    }
}
