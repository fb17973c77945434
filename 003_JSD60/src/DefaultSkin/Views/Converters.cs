/*
 * WPF value converters that turn JSD60Lib model values into display text or a Visibility, plus a
 * few numeric and boolean conversions for two-way bindings. The single-value name converters
 * mostly return null for a null or string input, then map each enum member to a label, some read
 * from the JSD60.Properties.Resources table in this assembly and some written inline. The
 * multi-value availability converters expect values[0] to hold the option enum and values[1] the
 * current Format, and decide whether that option's control is shown. Most ConvertBack methods
 * throw, so those bindings must stay one-way; only the boolean, double and log-scale converters
 * convert back.
 */
using System;
using System.Text;

using System.Windows;
using System.Windows.Data;
using JSD60Lib;
using System.Globalization;
using System.Windows.Controls;
using System.Resources;
using System.Reflection;

using JSD60Lib.Model;

namespace JSD60.DefaultSkin.Views
{ 
    //--------------------------------------------------------------
    // To Convert a format type to its display name
    //--------------------------------------------------------------

    public class FormatNameConverter : IValueConverter
    {
        /// <summary>
        /// Returns the display name of a Format.Formats value by looking up a resource key for each
        /// format.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or string input yields null instead of reaching the enum cast below, where a
            // string would throw InvalidCastException.
            if (value == null || value.GetType() == typeof(string))
            {
                return null;
            }

            // A new ResourceManager is built on each call, over the base name
            // JSD60.Properties.Resources in the assembly that holds this converter type. GetString
            // without a culture uses the current UI culture, so the culture argument passed to
            // Convert has no effect on the text.
            ResourceManager rsrcMgr = new ResourceManager("JSD60.Properties.Resources", this.GetType().Assembly);

            // The unboxing cast needs the boxed value to be a Formats value or one with the same
            // underlying type; another type throws InvalidCastException.
            switch ((Format.Formats)value)
            {
                case Format.Formats.FormatDig1: return rsrcMgr.GetString("DigFormat1");
                case Format.Formats.FormatDig2: return rsrcMgr.GetString("DigFormat2");
                case Format.Formats.FormatDig3: return rsrcMgr.GetString("DigFormat3");
                case Format.Formats.FormatDig4: return rsrcMgr.GetString("DigFormat4");
                case Format.Formats.FormatAnalog1: return rsrcMgr.GetString("AnalogFormat1");
                case Format.Formats.FormatAnalog2: return rsrcMgr.GetString("AnalogFormat2");
                case Format.Formats.FormatAnalog3: return rsrcMgr.GetString("AnalogFormat3");
                case Format.Formats.LastSelected: return rsrcMgr.GetString("LastSelected");
                // An unmapped Formats value returns this error text instead of throwing, unlike
                // the other name converters in this file, so the UI shows the message rather than
                // failing.
                default: return "Format Name Converter Error!";
            }
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("Unable to ConvertBack (FormatNameConverter)");
        }

    } // FormatNameConverter

    //------------------------------------------------------------------
    // To Convert Source/Analog (0) to "Analog"
    //------------------------------------------------------------------

    public class InputSourceNameConverter : IValueConverter
    {
        /// <summary>
        /// Maps a Format.InputSources value to a resource string. Keys run InputSource1 to
        /// InputSource6 in case order, and MIC_AES reads InputSource8, so no case reads
        /// InputSource7.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value.GetType() == typeof(string))
            {
                return null;
            }

            ResourceManager rsrcMgr = new ResourceManager("JSD60.Properties.Resources", this.GetType().Assembly);

            switch ((Format.InputSources)value)
            {
                case Format.InputSources.AES_EBU: return rsrcMgr.GetString("InputSource1");
                case Format.InputSources.COAX: return rsrcMgr.GetString("InputSource2");
                case Format.InputSources.TOSLINK: return rsrcMgr.GetString("InputSource3");
                case Format.InputSources.ANALOG: return rsrcMgr.GetString("InputSource4");
                case Format.InputSources.NONSYNC: return rsrcMgr.GetString("InputSource5");
                case Format.InputSources.MIC: return rsrcMgr.GetString("InputSource6");
                case Format.InputSources.MIC_AES: return rsrcMgr.GetString("InputSource8");
                // Any other InputSources value throws instead of returning a label.
                default : throw new Exception("Failed to Convert (InputNameConverter)");
            }            

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("Unable to ConvertBack (InputNameConverter)");
        }
    } //InputSourceNameConverter

    //---------------------------------------------
    // To Convert a filter type to its name
    //---------------------------------------------

    public class ChannelFilterNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value.GetType() == typeof(string))
            {
                return null;
            }

            // Filter names are fixed English strings rather than resource lookups, so they do not
            // change with the UI culture; FilterTypes.None is shown as Off.
            switch ((ChannelFilter.FilterTypes)value)
            {
                case ChannelFilter.FilterTypes.LPF: return "Low Pass";
                case ChannelFilter.FilterTypes.HPF: return "High Pass";
                case ChannelFilter.FilterTypes.NOTCH: return "Notch";
                case ChannelFilter.FilterTypes.BPF: return "Band Pass";
                case ChannelFilter.FilterTypes.LFE: return "SMPTE LFE";
                case ChannelFilter.FilterTypes.None: return "Off";
                default: throw new Exception("Failed to Convert (ChannelFilterNameConverter)");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("Unable to ConvertBack (ChannelFilterNameConverter)");
        }
    } // ChannelFilterNameConverter

    //---------------------------------------------
    // Visibility of an Lc/Rc source for a format
    //---------------------------------------------

    public class LcRcSourceAvailConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects values[0] to be a Format.LcRcSources value and values[1] the Format. The direct
        /// cast throws InvalidCastException if values[0] is another type, while the as cast leaves
        /// format null if values[1] is not a Format.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Format.LcRcSources nSource = (Format.LcRcSources)values[0];
            Format format = values[1] as Format;

            // Silent is always hidden, whatever the format. Because this check comes before format
            // is read, a null format does not throw for Silent. Any other source with a null format
            // throws NullReferenceException at the switch.
            if(nSource == Format.LcRcSources.Silent)
            {
                return Visibility.Collapsed;
            }

            // Each case returns, so the default arm is reached only by a FormatType outside the
            // seven formats listed, and the source is then hidden.
            switch(format.FormatType)
            {
                case Format.Formats.FormatDig1:
                case Format.Formats.FormatDig2:
                case Format.Formats.FormatDig3:
                case Format.Formats.FormatDig4:
                    return Visibility.Visible;
                case Format.Formats.FormatAnalog1:
                    return Visibility.Visible;
                case Format.Formats.FormatAnalog2:
                case Format.Formats.FormatAnalog3:
                    // On FormatAnalog2 and FormatAnalog3 every Lc/Rc source shows except CH_7_8.
                    // FormatAnalog1 and all the digital formats show every source but Silent.
                    if(nSource == Format.LcRcSources.CH_7_8)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                // Example: CH_7_8 on FormatAnalog2 is Collapsed by the check above, CH_7_8 on
                // FormatDig3 is Visible, and any source on an unlisted format is Collapsed here.
                default: return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Unable to ConvertBack (BSAvailConverter)");
        }
    } // LcRcSourceAvailConverter

    //---------------------------------------------
    // Visibility of a BS source for a format
    //---------------------------------------------

    public class BSAvailConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects values[0] to be a Format.BSSources value and values[1] the Format. There is no
        /// early source check before the switch, so a null format throws NullReferenceException for
        /// every source.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Format.BSSources nSource = (Format.BSSources)values[0];
            Format format = values[1] as Format;

            // CH_7_8 and LS_RS show on every listed format. FormatDig4 shows every source, and
            // FormatAnalog1 also allows EX. Formats not listed fall through to
            // Collapsed, as do sources rejected by a case's break.
            switch (format.FormatType)
            {
                // Example: EX on FormatDig2 fails the test below, hits break and ends Collapsed,
                // while EX on FormatAnalog1 is Visible.
                case Format.Formats.FormatDig1:
                case Format.Formats.FormatDig2:
                case Format.Formats.FormatDig3:
                case Format.Formats.FormatAnalog2:
                case Format.Formats.FormatAnalog3:
                    if(nSource == Format.BSSources.CH_7_8 || nSource == Format.BSSources.LS_RS)
                    {
                        return Visibility.Visible;
                    }
                    // break leaves the switch, so a source rejected here falls to the Collapsed
                    // return at the end.
                    break;
                case Format.Formats.FormatDig4: 
                    return Visibility.Visible;
                case Format.Formats.FormatAnalog1: 
                    if (nSource == Format.BSSources.CH_7_8 || nSource == Format.BSSources.LS_RS || nSource == Format.BSSources.EX)
                    {
                        return Visibility.Visible;
                    }
                    break;
                   
                
            }
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Unable to ConvertBack (BSAvailConverter)");
        }
    } // BSAvailConverter

    //---------------------------------------------
    // Visibility of an input source
    //---------------------------------------------

    public class MicOverAesAvailConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects values[0] to be an InputSources value and values[1] the Format. The six plain
        /// inputs are visible on every format; format is read only for MIC_AES, so a null format
        /// throws only in that case.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Format.InputSources nSource = (Format.InputSources)values[0];
            Format format = values[1] as Format;

            switch (nSource)
            {
                case Format.InputSources.AES_EBU:
                    return Visibility.Visible;
                case Format.InputSources.COAX:
                    return Visibility.Visible;
                case Format.InputSources.TOSLINK:
                    return Visibility.Visible;
                case Format.InputSources.ANALOG:
                    return Visibility.Visible;
                case Format.InputSources.NONSYNC:
                    return Visibility.Visible;
                case Format.InputSources.MIC:
                    return Visibility.Visible;
                case Format.InputSources.MIC_AES:
                    // MIC_AES is offered only when the current Format reports MicOverAesAvail as
                    // true.
                    if(format.MicOverAesAvail)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;

                default: return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Unable to ConvertBack (AudioDecodeAvailConverter)");
        }
    } // MicOverAesAvailConverter

    //--------------------------------------------------------------
    // Visibility of an audio decode mode
    //--------------------------------------------------------------

    public class AudioDecodeAvailConverter : IMultiValueConverter
    {
        /// <summary>
        /// Same pattern keyed on the decode mode: L_R, L_C_R and SIMPLE_MATRIX are visible on every
        /// format, ACTIVE_MATRIX depends on format.DI84Installed, and format is dereferenced only
        /// for that mode.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Format.AudioDecodes AudioDecode = (Format.AudioDecodes)values[0];
            Format format = values[1] as Format;

            switch (AudioDecode)
            {
                case Format.AudioDecodes.L_R:
                    return Visibility.Visible;
                case Format.AudioDecodes.L_C_R:
                    return Visibility.Visible;
                case Format.AudioDecodes.SIMPLE_MATRIX:
                    return Visibility.Visible;
                case Format.AudioDecodes.ACTIVE_MATRIX:
                    if(format.DI84Installed)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;

                default : return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Unable to ConvertBack (AudioDecodeAvailConverter)");
        }
    } // AudioDecodeAvailConverter

    /// <summary>
    /// Gives fixed English labels for the four AudioDecodes values that AudioDecodeAvailConverter
    /// shows or hides.
    /// </summary>
    public class AudioDecodeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or string input yields null before the enum cast; any other unmapped value
            // throws in the default arm.
            if (value == null || value.GetType() == typeof(string))
            {
                return null;
            }

            switch((Format.AudioDecodes)value)
            {
                case (Format.AudioDecodes.L_R) : return "Left-Right";
                case (Format.AudioDecodes.L_C_R) : return "Left-Center-Right";
                case (Format.AudioDecodes.SIMPLE_MATRIX) : return  "Simple Matrix";
                case (Format.AudioDecodes.ACTIVE_MATRIX) : return  "Active Matrix";
                default : throw new Exception("Failed to Convert (AudioDecodeConverter)");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("Unable to ConvertBack (AudioDecodeConverter)");
        }
        
    } //AudioDecodeConverter

    // Band Labels

    public class BandLabelConverter : IValueConverter
    {
        /// <summary>
        /// There is no null or string guard here: a null value throws NullReferenceException on the
        /// unboxing cast and a string throws InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((EQBand.Bands)value)
            {
                case (EQBand.Bands._Bass):
                    return "Bass";
                case (EQBand.Bands._40):
                    return "40";
                case (EQBand.Bands._50):
                    return "50";
                case (EQBand.Bands._63):
                    return "63";
                case (EQBand.Bands._80):
                    return "80";
                case (EQBand.Bands._100):
                    return "100";
                case (EQBand.Bands._125):
                    return "125";
                case (EQBand.Bands._160):
                    return "160";
                case (EQBand.Bands._200):
                    return "200";
                case (EQBand.Bands._250):
                    return "250";
                case (EQBand.Bands._315):
                    return "315";
                case (EQBand.Bands._400):
                    return "400";
                case (EQBand.Bands._500):
                    return "500";
                case (EQBand.Bands._630):
                    return "630";
                case (EQBand.Bands._800):
                    return "800";
                // Labels here switch to kilohertz text, so for example _1000 gives 1k and _6300
                // gives 6.3k, while _800 and lower give the plain number.
                case (EQBand.Bands._1000):
                    return "1k";
                case (EQBand.Bands._1250):
                    return "1.25";
                case (EQBand.Bands._1600):
                    return "1.6k";
                case (EQBand.Bands._2000):
                    return "2k";
                case (EQBand.Bands._2500):
                    return "2.5k";
                case (EQBand.Bands._3150):
                    return "3.15";
                case (EQBand.Bands._4000):
                    return "4k";
                case (EQBand.Bands._5000):
                    return "5k";
                case (EQBand.Bands._6300):
                    return "6.3k";
                case (EQBand.Bands._8000):
                    return "8k";
                case (EQBand.Bands._10000):
                    return "10k";
                case (EQBand.Bands._12500):
                    return "12.5";
                case (EQBand.Bands._16000):
                    return "16k";
                case (EQBand.Bands._Treble):
                    return "Treble";

                // A Bands value without a case throws rather than returning a blank label.
                default: throw new Exception("Failed to Convert (BandLabelConverter)");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("Unable to ConvertBack (BandLabelConverter)");
        }
    } //BandLabelConverter

    //------------------------
    //ON/OFF Label and Value
    //------------------------

    public class BooleanToOnOffConverter: IValueConverter
    {

        /// <summary>
        /// Boolean to "On"/"Off" converter
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes directly, so a null value throws NullReferenceException and a non-bool value
            // throws InvalidCastException.
            bool b = (bool)value;          

            if (b == false)
                return "Off";
            else
                return "On";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // The cast throws InvalidCastException if the target hands back anything but a string;
            // a null string passes the cast.
            string s = (string)value;
            // string.Compare with ignoreCase true matches On, ON or on and returns true. Every
            // other string, including Off and empty, yields false, and a null string compares as
            // less than "on", so it also yields false.
            return (string.Compare(s, "on", true) == 0);
        }
    } // BooleanToOnOffConverter

    //---------------------------------------------
    // Double to string with two decimals and back
    //---------------------------------------------

    public class DoubleToStringConverter: IValueConverter
    {
        /// <summary>
        /// Unboxes the source as double, so a boxed int or float throws InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = (double)value;
            // F2 gives fixed-point text with two decimals after rounding, so 3.14159 becomes 3.14
            // and 2 becomes 2.00. With no provider the current culture supplies the decimal
            // separator.
            return val.ToString("F2");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string sVal = (string)value;
            // An empty entry is replaced by 0.0 before parsing; a null value throws
            // NullReferenceException at Length.
            if (sVal.Length == 0)
            {
                sVal = "0.0";
            }

            double d;
            // TryParse uses the current culture; text it cannot read, such as abc, leaves d as
            // 0.0, so an invalid entry writes zero back to the source instead of raising a
            // validation error.
            if (!Double.TryParse(sVal, out d))
            {
                d = 0.0;
            }

            return d;
        }
    }// DoubleToStringConverter

    //---------------------------------------------
    // LogScaleConverter
    //---------------------------------------------

    public class LogScaleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes the bound value as int and widens it to double, so the source must hold a
            // boxed int; a double or long source throws InvalidCastException. Example: 250 becomes
            // 250.0.
            double dVal = (int)value;

            return dVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // Unboxes the target value as double, so the target must supply a boxed double; an int
            // throws InvalidCastException.
            double d = (double)value;

            Math.Log(d);

            // The same double that came in is what goes back to the source.
            return d;
        }
        
    }
}
