/*
 * Exercises the parts of the main program that run without a window: input validation rules, the
 * converters that give names and labels, the complex arithmetic and Butterworth math behind the
 * filter plot, and the main window controller's command guards. Converters are called through one
 * helper with a string target and the invariant culture. Objects whose constructors need more than
 * a test can supply are made with GetUninitializedObject, and reflection sets only the private
 * fields each check relies on. One test swaps the thread's current culture and restores it in a
 * finally block.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Data;
using ComplexMath;
using JSD60.DefaultSkin.Controls;
using JSD60.DefaultSkin.Views;
using JSD60.Properties;
using JSD60Lib.Model;
using Xunit;

namespace JSD60.Tests
{
    /// <summary>
    /// The main program's converters, validation rules and filter-plot math. The converters that
    /// return a Visibility need PresentationCore (NOTES.md) and are not run here.
    /// </summary>
    public class MainProgramTests
    {
        #region Validation rules

        /// <summary>
        /// Bounds are inclusive at both ends: 100 and -100 pass, while 101 and -101 fail with a
        /// message naming the side. Empty and null text share one message, and a decimal such as
        /// 1.5 is rejected as not a number. A passing value still carries 'Enter a value.' as its
        /// error content, which this test pins.
        /// </summary>
        [Theory]
        [InlineData("100", true, "Enter a value.")]
        [InlineData("-100", true, "Enter a value.")]
        [InlineData("101", false, "Value too large > 100")]
        [InlineData("-101", false, "Value too low < -100")]
        [InlineData("", false, "Enter numeric value!")]
        [InlineData(null, false, "Enter numeric value!")]
        [InlineData("1.5", false, "Not a number!")]
        public void ChannelMixAcceptsWholeNumbersFromMinus100To100(string text, bool valid, string message)
        {
            ValidationResult result = new ChannelMixValidation().Validate(text, CultureInfo.InvariantCulture);

            Assert.Equal(valid, result.IsValid);
            Assert.Equal(message, result.ErrorContent);
        }

        /// <summary>
        /// Hours run from -12 to 12 inclusive. Text with letters and null are both invalid. Only
        /// IsValid is checked, not the message.
        /// </summary>
        [Theory]
        [InlineData("-12", true)]
        [InlineData("12", true)]
        [InlineData("13", false)]
        [InlineData("-13", false)]
        [InlineData("1a", false)]
        [InlineData(null, false)]
        public void TimeZoneHourIsAWholeNumberFromMinus12To12(string text, bool valid)
        {
            Assert.Equal(valid, new TimeHourValidationRule().Validate(text, CultureInfo.InvariantCulture).IsValid);
        }

        /// <summary>
        /// Minutes run from 0 to 59 inclusive, so 60 and -1 fail, and empty text fails like any
        /// other non-number.
        /// </summary>
        [Theory]
        [InlineData("0", true)]
        [InlineData("59", true)]
        [InlineData("60", false)]
        [InlineData("-1", false)]
        [InlineData("", false)]
        public void TimeZoneMinuteIsAWholeNumberFrom0To59(string text, bool valid)
        {
            Assert.Equal(valid, new TimeMinuteValidationRule().Validate(text, CultureInfo.InvariantCulture).IsValid);
        }

        #endregion

        #region Converters

        /// <summary>
        /// The expected name is looked up in the program's Resources table under the given key, so
        /// the test follows the current culture rather than fixed English text.
        /// </summary>
        [Theory]
        [InlineData(Format.Formats.FormatDig1, "DigFormat1")]
        [InlineData(Format.Formats.FormatDig4, "DigFormat4")]
        [InlineData(Format.Formats.FormatAnalog1, "AnalogFormat1")]
        [InlineData(Format.Formats.FormatAnalog3, "AnalogFormat3")]
        [InlineData(Format.Formats.LastSelected, "LastSelected")]
        public void FormatNameComesFromTheFormatsResource(Format.Formats format, string key)
        {
            object name = Convert(new FormatNameConverter(), format);

            // Needed because a key missing from the table makes GetString return null, and the
            // equality below could then pass on two nulls.
            Assert.NotNull(name);
            Assert.Equal(Resources.ResourceManager.GetString(key), name);
        }

        /// <summary>
        /// Only values of the Formats enum are converted. Null, and a string spelling a member's
        /// name, both give null. A number outside the enum gives a fixed English error text instead
        /// of throwing.
        /// </summary>
        [Fact]
        public void FormatNameIsEmptyForNoFormatAndAnErrorTextForAnUnknownOne()
        {
            Assert.Null(Convert(new FormatNameConverter(), null));
            Assert.Null(Convert(new FormatNameConverter(), "FormatDig1"));
            Assert.Equal("Format Name Converter Error!", Convert(new FormatNameConverter(), (Format.Formats)99));
        }

        /// <summary>
        /// The four sources map to the keys InputSource1, InputSource4, InputSource6 and
        /// InputSource8. Each case also checks that the out-of-range value 6 throws.
        /// </summary>
        [Theory]
        [InlineData(Format.InputSources.AES_EBU, "InputSource1")]
        [InlineData(Format.InputSources.ANALOG, "InputSource4")]
        [InlineData(Format.InputSources.MIC, "InputSource6")]
        [InlineData(Format.InputSources.MIC_AES, "InputSource8")]
        public void InputSourceNameComesFromTheInputSourceResource(Format.InputSources source, string key)
        {
            object name = Convert(new InputSourceNameConverter(), source);

            Assert.NotNull(name);
            Assert.Equal(Resources.ResourceManager.GetString(key), name);
            // Assert.Throws matches the exact type, so the converter has to throw a plain
            // Exception. A subclass such as ArgumentException would fail here.
            Assert.Throws<Exception>(() => Convert(new InputSourceNameConverter(), (Format.InputSources)6));
        }

        /// <summary>
        /// Filter type names are fixed English strings compared directly, not resource lookups, and
        /// None reads as Off.
        /// </summary>
        [Theory]
        [InlineData(ChannelFilter.FilterTypes.LPF, "Low Pass")]
        [InlineData(ChannelFilter.FilterTypes.HPF, "High Pass")]
        [InlineData(ChannelFilter.FilterTypes.NOTCH, "Notch")]
        [InlineData(ChannelFilter.FilterTypes.BPF, "Band Pass")]
        [InlineData(ChannelFilter.FilterTypes.LFE, "SMPTE LFE")]
        [InlineData(ChannelFilter.FilterTypes.None, "Off")]
        public void FilterTypeHasItsName(ChannelFilter.FilterTypes type, string name)
        {
            Assert.Equal(name, Convert(new ChannelFilterNameConverter(), type));
            Assert.Throws<Exception>(() => Convert(new ChannelFilterNameConverter(), (ChannelFilter.FilterTypes)42));
        }

        /// <summary>
        /// The enum's own INVALID member has no name and must throw, like an out-of-range value.
        /// </summary>
        [Theory]
        [InlineData(Format.AudioDecodes.L_R, "Left-Right")]
        [InlineData(Format.AudioDecodes.L_C_R, "Left-Center-Right")]
        [InlineData(Format.AudioDecodes.SIMPLE_MATRIX, "Simple Matrix")]
        [InlineData(Format.AudioDecodes.ACTIVE_MATRIX, "Active Matrix")]
        public void AudioDecodeHasItsName(Format.AudioDecodes decode, string name)
        {
            Assert.Equal(name, Convert(new AudioDecodeConverter(), decode));
            Assert.Throws<Exception>(() => Convert(new AudioDecodeConverter(), Format.AudioDecodes.INVALID));
        }

        /// <summary>
        /// Worked labels: 1000 Hz reads '1k' and 16000 reads '16k', but 1250 reads '1.25' with no
        /// suffix. The two shelves read Bass and Treble.
        /// </summary>
        [Theory]
        [InlineData(EQBand.Bands._Bass, "Bass")]
        [InlineData(EQBand.Bands._40, "40")]
        [InlineData(EQBand.Bands._1000, "1k")]
        [InlineData(EQBand.Bands._1250, "1.25")]
        [InlineData(EQBand.Bands._16000, "16k")]
        [InlineData(EQBand.Bands._Treble, "Treble")]
        public void EqBandHasItsLabel(EQBand.Bands band, string label)
        {
            Assert.Equal(label, Convert(new BandLabelConverter(), band));
            Assert.Throws<Exception>(() => Convert(new BandLabelConverter(), (EQBand.Bands)99));
        }

        /// <summary>
        /// Convert gives 'On' or 'Off'. ConvertBack takes 'ON' in capitals as true and treats 'Off'
        /// and null alike as false.
        /// </summary>
        [Fact]
        public void OnOffRoundTripsAndOnlyOnReadsBackTrue()
        {
            BooleanToOnOffConverter converter = new BooleanToOnOffConverter();

            Assert.Equal("On", Convert(converter, true));
            Assert.Equal("Off", Convert(converter, false));
            Assert.True((bool)converter.ConvertBack("ON", typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.False((bool)converter.ConvertBack("Off", typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.False((bool)converter.ConvertBack(null, typeof(bool), null, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Formatting rounds to two places, so 3.14159 shows as 3.14 and 2.0 as 2.00. Text that
        /// does not parse, whether empty or letters, reads back as 0.0 rather than failing.
        /// </summary>
        [Fact]
        public void DoubleShowsTwoDecimalsAndBadTextReadsBackAsZero()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The thread culture is pinned as well as the culture argument, so the '.' decimal
            // separator is expected whichever of the two the converter formats with.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                DoubleToStringConverter converter = new DoubleToStringConverter();

                Assert.Equal("3.14", Convert(converter, 3.14159));
                Assert.Equal("2.00", Convert(converter, 2.0));
                Assert.Equal(2.5, converter.ConvertBack("2.5", typeof(double), null, CultureInfo.InvariantCulture));
                Assert.Equal(0.0, converter.ConvertBack("", typeof(double), null, CultureInfo.InvariantCulture));
                Assert.Equal(0.0, converter.ConvertBack("abc", typeof(double), null, CultureInfo.InvariantCulture));
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave later tests on
                // this thread in the invariant culture.
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Assert.Equal compares the boxed results with object equality, so a boxed int 5 would not
        /// equal 5.0. The first check therefore proves that Convert returns a double. ConvertBack
        /// hands 2.5 back unchanged even though int is the target type.
        /// </summary>
        [Fact]
        public void LogScaleWidensTheIntAndGivesTheDoubleBack()
        {
            LogScaleConverter converter = new LogScaleConverter();

            Assert.Equal(5.0, Convert(converter, 5));
            Assert.Equal(2.5, converter.ConvertBack(2.5, typeof(int), null, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Every converter test goes through here with a string target type, no parameter and the
        /// invariant culture.
        /// </summary>
        private static object Convert(System.Windows.Data.IValueConverter converter, object value)
        {
            return converter.Convert(value, typeof(string), null, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Filter plot math

        /// <summary>
        /// Worked by hand: (1+2j)(3-j) = 3 - j + 6j - 2j² = 5+5j, and dividing by 3-j gives 1+2j
        /// back. The Norm of 3+4j is 5, so Norm is the magnitude, not its square. All checks hold
        /// to nine decimal places.
        /// </summary>
        [Fact]
        public void ComplexArithmeticAsTheBiquadSumsUseIt()
        {
            Complex a = new Complex(1, 2);
            Complex b = new Complex(3, -1);

            Complex product = a * b;
            Complex quotient = product / b;
            Complex sum = a + b;
            // z^-2 of the plot grid: e^(-j0.3) squared is e^(-j0.6).
            Complex square = Complex.Pow(new Complex(Math.Cos(0.3), -Math.Sin(0.3)), 2);

            Assert.Equal(5, product.real, 9);
            Assert.Equal(5, product.imag, 9);
            Assert.Equal(1, quotient.real, 9);
            Assert.Equal(2, quotient.imag, 9);
            Assert.Equal(4, sum.real, 9);
            Assert.Equal(1, sum.imag, 9);
            Assert.Equal(Math.Cos(0.6), square.real, 9);
            Assert.Equal(-Math.Sin(0.6), square.imag, 9);
            Assert.Equal(5, new Complex(3, 4).Norm, 9);
        }

        /// <summary>
        /// The expected levels follow -10·log10(1 + (f/120)^8), a fourth-order low-pass response
        /// with its -3 dB point at 120 Hz. At 240 Hz the ratio is 2, and 1 + 2^8 = 257 gives
        /// -24.099 dB. At 60 Hz the same formula gives -0.017 dB.
        /// </summary>
        [Theory]
        [InlineData(0.0, 0.0)]
        [InlineData(60.0, -0.017)]
        [InlineData(120.0, -3.010)]
        [InlineData(240.0, -24.099)]
        public void LfeButterworthResponseFallsFromItsCutoff(double frequency, double dB)
        {
            double[] output = new double[1];

            // One frequency goes in and one level comes out. The trailing 1 matches the length of
            // both arrays.
            new ButterworthFilter().ButterworthLowpassFilterLFE(new[] { frequency }, output, 1);

            Assert.Equal(dB, output[0], 3);
        }

        /// <summary>
        /// BuildLfeFilter has to run before the reads. The reads then show the LFE and low-pass
        /// types sharing one curve, while high-pass and Off read a floor of -80.
        /// </summary>
        [Fact]
        public void FilterPlotReadsTheBandItsFilterTypeBuilt()
        {
            Plot plot = new Plot();
            double[] lfe, lowPass, highPass, off;

            plot.BuildLfeFilter(0, 0.707, 120);
            plot.GetFilterPlotData(ChannelFilter.FilterTypes.LFE, 146, out lfe);
            plot.GetFilterPlotData(ChannelFilter.FilterTypes.LPF, 146, out lowPass);
            plot.GetFilterPlotData(ChannelFilter.FilterTypes.HPF, 146, out highPass);
            plot.GetFilterPlotData(ChannelFilter.FilterTypes.None, 146, out off);

            // Points 0..22 are 0 Hz, then 25 Hz upwards: 120 Hz is point 118.
            Assert.Equal(0, lfe[0], 9);
            // This is the same -3.010 that the Butterworth test expects at 120 Hz, here read off
            // the 146-point plot grid.
            Assert.Equal(-3.010, lfe[118], 3);
            // xUnit compares the arrays element by element, so every point of the low-pass read
            // must match the LFE curve.
            Assert.Equal(lfe, lowPass);
            // No high-pass curve was built, so every point sits at -80.
            Assert.All(highPass, v => Assert.Equal(-80, v));
            Assert.Equal(-80, off[0]);
        }

        #endregion

        #region Main window commands

        /// <summary>
        /// The controller's constructor needs the data source (NOTES.md), so it is a bare object
        /// whose _auditorium is null, as when the auditorium list has no current item.
        /// </summary>
        [Fact]
        public void CommandsThatNeedAnAuditoriumAreDisabledWhileNoneIsSelected()
        {
            Type type = typeof(FormatNameConverter).Assembly.GetType("JSD60.Controllers.MainWindowController");
            // No constructor runs, so every field the guards read holds null, false or zero.
            object controller = RuntimeHelpers.GetUninitializedObject(type);

            // Each guard is read through its Name_CanExecute property. The command name is passed
            // as the assertion message, so a failure names the guard that returned true.
            foreach (string command in new[] { "SWUpdateDownload", "UnitLogGetLatest", "UnitLogGetAll", "UnitLogSave", "UnitLogClear", "UnitLogCancel", "SetNtpAddress", "AESStatus", "MicLibraryOpen", "CopyEQ", "CopyFilter", "SpeakerLibrary", "CopyXover", "AdonerCommand" })
                Assert.False((bool)type.GetProperty(command + "_CanExecute").GetValue(controller), command);
        }

        /// <summary>
        /// A bare channel view stands in for an empty channel list: its current item is null.
        /// </summary>
        [Fact]
        public void EqCommandsAreDisabledWhileTheChannelListHasNoCurrentItem()
        {
            Type type = typeof(FormatNameConverter).Assembly.GetType("JSD60.Controllers.MainWindowController");
            object controller = RuntimeHelpers.GetUninitializedObject(type);
            // The chain from controller to auditorium, then to unit and config, then to channel
            // view is built from bare objects, and only the fields set below hold values.
            Auditorium auditorium = (Auditorium)RuntimeHelpers.GetUninitializedObject(typeof(Auditorium));
            UnitControl unit = (UnitControl)RuntimeHelpers.GetUninitializedObject(typeof(UnitControl));
            Config config = (Config)RuntimeHelpers.GetUninitializedObject(typeof(Config));
            ListCollectionView channels = (ListCollectionView)RuntimeHelpers.GetUninitializedObject(typeof(ListCollectionView));
            // Parametric EQ support is set to true, so a disabled result cannot come from the unit
            // lacking that feature and rests on the channel view having no current item.
            typeof(UnitControl).GetField("_supportsParametricEQ", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(unit, true);
            typeof(Config).GetField("_channelView", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(config, channels);
            typeof(Auditorium).GetField("_unitControl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(auditorium, unit);
            typeof(Auditorium).GetField("_config", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(auditorium, config);
            type.GetField("_auditorium", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, auditorium);

            foreach (string command in new[] { "GraphicEqualization", "ParametricEqualization", "FlattenEQ", "OpenCurveFile" })
                Assert.False((bool)type.GetProperty(command + "_CanExecute").GetValue(controller), command);
        }

        #endregion
    }
}
