/*
 * A user control for entering a UTC offset as hour and minute text, plus standard and
 * daylight-saving abbreviations and a daylight-saving flag, all held in dependency properties so
 * markup can bind to them. Whichever box, hour or minute, last got focus decides which field the
 * shared increment and decrement buttons change. Those handlers wrap or reset values to keep hours
 * in -12..12 and minutes in 0..59. Static helpers read the machine's current time zone for an
 * offset and short names, and two validation rules apply the same ranges to bound text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JSD60.DefaultSkin.Controls
{
	/// <summary>
	/// Interaction logic for TimeZonePicker.xaml
	/// </summary>
	public partial class TimeZonePicker : UserControl
	{
	    /// <summary>
	    /// Per picker, so each instance keeps its own hour/minute focus choice.
	    /// </summary>
	    private bool _minuteSelected;
        
        /// <summary>
        /// Shared by every picker instance because it is static; written only by GetTimeZoneHere,
        /// which stores the local offset from UTC at the moment of the call.
        /// </summary>
        private static TimeSpan _currentUtcOffset;

        /// <summary>
        /// Hour is stored as text; the default "00" loses its padding after the first step, because
        /// the hour handlers format with plain ToString, so "00" plus one gives "1".
        /// </summary>
        public static readonly DependencyProperty TimeZoneHourProperty =
            DependencyProperty.Register("TimeZoneHour", typeof(string), typeof(TimeZonePicker), new PropertyMetadata("00"));

        /// <summary>
        /// Minute text is always written back as two digits by the handlers and the validator, so 5
        /// appears as "05".
        /// </summary>
        public static readonly DependencyProperty TimeZoneMinuteProperty =
            DependencyProperty.Register("TimeZoneMinute", typeof(string), typeof(TimeZonePicker), new PropertyMetadata("00"));

        public static readonly DependencyProperty TimeZoneStdNameProperty =
            DependencyProperty.Register("TimeZoneStdName", typeof(string), typeof(TimeZonePicker), new PropertyMetadata("PST"));

        public static readonly DependencyProperty TimeZoneDstNameProperty =
            DependencyProperty.Register("TimeZoneDstName", typeof(string), typeof(TimeZonePicker), new PropertyMetadata("PDST"));

        public static readonly DependencyProperty TimeZoneDstObservedProperty =
            DependencyProperty.Register("TimeZoneDstObserved", typeof(bool), typeof(TimeZonePicker), new PropertyMetadata(false));

		public TimeZonePicker()
		{
            
            this.InitializeComponent();

		}

	    public string TimeZoneHour
	    {
            get
            {
                return (string)GetValue(TimeZoneHourProperty);
            }
            set
            {
                SetValue(TimeZoneHourProperty, value);
            }
	    }

        public string TimeZoneMinute
        {
            get
            {
                return (string)GetValue(TimeZoneMinuteProperty);
            }
            set
            {
                SetValue(TimeZoneMinuteProperty, value);
            }
        }


        public string TimeZoneStdName
        {
            get
            {
                return (string)GetValue(TimeZoneStdNameProperty);
            }
            set
            {
                SetValue(TimeZoneStdNameProperty, value);
            }
        }


        public string TimeZoneDstName
        {
            get
            {
                return (string)GetValue(TimeZoneDstNameProperty);
            }
            set
            {
                SetValue(TimeZoneDstNameProperty, value);
            }
        }

        public bool TimeZoneDstObserved
        {
            get
            {
                return (bool)GetValue(TimeZoneDstObservedProperty);
            }
            set
            {
                SetValue(TimeZoneDstObservedProperty, value);
            }
        }

        /// <summary>
        /// Steps whichever field last had focus up by one. Convert.ToInt32 throws FormatException
        /// on non-numeric text, so the bound text must hold a number before the click.
        /// </summary>
        private void TimeZoneIncreament_Click(object sender, RoutedEventArgs e)
        {
            if (_minuteSelected)
            {
                var temp = Convert.ToInt32(TimeZoneMinute);
                temp = temp + 1;
                // Any minute outside 0..59 resets to 0, so 59 plus one gives 60, which becomes
                // "00".
                if (temp > 59 || temp < 0)
                    temp = 0;
                TimeZoneMinute = temp.ToString("D2");
            }
            else
            {
                var temp = Convert.ToInt32(TimeZoneHour);
                temp = temp + 1;
                // Hours wrap around the ends of the -12..12 range: 12 plus one gives 13, which
                // becomes -12.
                if (temp > 12)
                    temp = -12;
                else if (temp < -12)
                    temp = 12;
                TimeZoneHour = temp.ToString();
            }
        }

        /// <summary>
        /// Mirrors the increment handler with a step of minus one and the same range checks.
        /// </summary>
        private void TimeZoneDecrement_Click(object sender, RoutedEventArgs e)
        {
            if (_minuteSelected)
            {
                var temp = Convert.ToInt32(TimeZoneMinute);
                temp = temp - 1;
                // A minute below 0 resets to 0, so "00" minus one gives -1, which is written back
                // as "00".
                if (temp > 59 || temp < 0)
                    temp = 0;
                TimeZoneMinute = temp.ToString("D2");
            }
            else
            {
                var temp = Convert.ToInt32(TimeZoneHour);
                temp = temp - 1;
                // Below the range the hour wraps to the top: -12 minus one gives -13, which
                // becomes 12.
                if (temp > 12)
                    temp = -12;
                else if (temp < -12)
                    temp = 12;
                TimeZoneHour = temp.ToString();
            }
        }

        /// <summary>
        /// Only these two focus handlers set the flag, and the step buttons never change it, so
        /// repeated clicks keep acting on the box that last had focus.
        /// </summary>
        private void TimeZoneHourBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _minuteSelected = false;
        }

        private void TimeZoneMinuteBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _minuteSelected = true;
        }

	    /// <summary>
	    /// The offset is taken for the current local time, so it already includes daylight saving
	    /// when that is in effect.
	    /// </summary>
	    private static void GetTimeZoneHere()
	    {
            // Calculate timezone offset
            var timeZone = TimeZone.CurrentTimeZone;
            var dTmNow = DateTime.Now;
            var dTmUtc = timeZone.ToUniversalTime(dTmNow);
            _currentUtcOffset = timeZone.GetUtcOffset(dTmNow);
	    }

        private enum TimeZoneNames
        {
            Standard,
            DaylightSavings
        }

        /// <summary>
        /// Returns the abbreviation of the local zone's standard or daylight name, depending on
        /// nameType.
        /// </summary>
        private static string GetTimeZoneName(TimeZoneNames nameType)
	    {
            var timeZone = TimeZone.CurrentTimeZone;
            return nameType == TimeZoneNames.Standard ? ShortTimeZoneFormat(timeZone.StandardName) : ShortTimeZoneFormat(timeZone.DaylightName);
        }

        /// <summary>
        /// Builds an abbreviation from the first letter of each space-separated word, skipping
        /// words that start with '('; for example "Pacific Standard Time" gives "PST".
        /// </summary>
        private static string ShortTimeZoneFormat(string timeZoneStandardName)
	    {
	        var splitStandardName = timeZoneStandardName.Split(' ');
            var shortStdName = String.Empty;
            foreach (var nameItem in splitStandardName)
            {
                if (nameItem[0] == '(')
                    continue;
                else
                    shortStdName = shortStdName + nameItem[0];
            }
            return shortStdName;
	    }

        #region Validate
        /// <summary>
        /// Normalises hour text in place: values outside -12..12 become 0, and the result is
        /// written without padding.
        /// </summary>
        private static void TimeZoneHourValidate(ref string TimeHours)
        {
            var temp = Convert.ToInt32(TimeHours);
            if (temp > 12 || temp < -12)
                temp = 0;
            TimeHours = temp.ToString();
        }
        
        /// <summary>
        /// Normalises minute text in place, replacing anything outside 0..59 with 0 and padding to
        /// two digits, so "7" becomes "07".
        /// </summary>
        private static void TimeZoneMinuteValidate(ref string TimeMinutes)
        {
            var temp = Convert.ToInt32(TimeMinutes);
            if (temp > 59 || temp < 0)
                temp = 0;
            TimeMinutes = temp.ToString("D2");
        }
        #endregion
	}
}

#region ValidationRules
namespace JSD60.DefaultSkin.Controls
{
    using System.Globalization;
    using System.Windows.Controls;
    /// <summary>
    /// Rejects text that is null, is not an integer, or lies outside -12..12; neither result
    /// carries an error message.
    /// </summary>
    class TimeHourValidationRule : ValidationRule
    {


        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value as string;

            int x;
            if (!int.TryParse(text, out x))
                return new ValidationResult(false, null);
            if (x > 12 || x < -12)
                return new ValidationResult(false, null);
            return new ValidationResult(true, null);
        }
    }
    /// <summary>
    /// Same check for minutes over the range 0..59, so "60" and "-1" both fail.
    /// </summary>
    class TimeMinuteValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value as string;

            int x;
            if (!int.TryParse(text, out x))
                return new ValidationResult(false, null);
            if (x > 59 || x < 0)
                return new ValidationResult(false, null);
            return new ValidationResult(true, null);
        }
    }
}
#endregion
