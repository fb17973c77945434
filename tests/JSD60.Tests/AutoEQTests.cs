using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using JSD60Lib.Model;
using Xunit;

namespace JSD60.Tests
{
    public class AutoEQTests
    {
        [Fact]
        public void MicCalibrationFileIsReadBack()
        {
            // UnitControl's constructor needs PresentationCore (NOTES.md), so the auditorium and its
            // unit are bare objects; MicGain stays 0 so that reading it back sends nothing.
            Auditorium auditorium = (Auditorium)RuntimeHelpers.GetUninitializedObject(typeof(Auditorium));
            UnitControl unit = (UnitControl)RuntimeHelpers.GetUninitializedObject(typeof(UnitControl));
            typeof(Auditorium).GetField("_unitControl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(auditorium, unit);

            AutoEQ written = new AutoEQ(auditorium);
            for (int i = 0; i < written.MicResp.Length; i++)
                written.MicResp[i] = i * 0.25 - 3;
            unit.MicOffset = 1.5;
            string path = Path.GetTempFileName();
            try
            {
                written.WriteMicCalFile(path);
                unit.MicOffset = 0;
                AutoEQ read = new AutoEQ(auditorium);
                read.MicLibReadFile(path);

                Assert.Equal(written.MicResp, read.MicResp);
                Assert.Equal(1.5, unit.MicOffset);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(3.0, 0.0, 0.0, -1.0, false, true)]     // too loud: cut one step
        [InlineData(-6.5, -4.0, 1.0, 2.0, false, true)]    // too quiet: boost one step
        [InlineData(0.8, 0.0, 2.0, 2.0, true, false)]      // within tolerance: kept
        [InlineData(-4.0, 0.0, 5.5, 6.0, false, true)]     // the boost stops at +6 dB
        [InlineData(4.0, 0.0, -6.0, -6.0, false, false)]   // at -6 dB a band cannot move
        public void BandMovesOneStepTowardTheCurveWithinItsLimits(double level, double target, double gain,
                                                                   double newGain, bool inTolerance, bool moved)
        {
            AutoEQData band = new AutoEQData();
            band.Value = level;
            Assert.Equal(newGain, AutoEQ.BandStep(band, target, gain));
            Assert.Equal(inTolerance, band.SampleStatus);
            Assert.Equal(moved, band.UpdateEnable);
        }
    }
}
