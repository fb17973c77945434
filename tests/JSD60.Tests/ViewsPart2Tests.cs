using System;
using JSD60.DefaultSkin.Controls;
using JSD60Lib.Model;
using Xunit;

namespace JSD60.Tests
{
    /// <summary>
    /// Rules of the filter, crossover and EQ views that run without a control (NOTES.md).
    /// </summary>
    public class ViewsPart2Tests
    {
        /// <summary>
        /// The biquad curves FilterPlot draws: a low pass keeps the bottom of the grid and cuts the
        /// top, a high pass the reverse, and a band pass is its gain plus both curves.
        /// </summary>
        [Fact]
        public void BandPassCurveIsItsGainPlusTheLowPassAndHighPassCurves()
        {
            Plot plot = new Plot();
            double[] lowPass, highPass, bandPass;

            plot.BuildLowPassFilter(0, 0.707, 1000);
            plot.BuildHighPassFilter(0, 0.707, 100);
            plot.BuildBandPassFilter(-1, 0.707, 1000, 0.707, 100);
            plot.GetFilterPlotData(ChannelFilter.FilterTypes.LPF, 146, out lowPass);
            plot.GetFilterPlotData(ChannelFilter.FilterTypes.HPF, 146, out highPass);
            plot.GetFilterPlotData(ChannelFilter.FilterTypes.BPF, 146, out bandPass);

            // Point 0 is 10 Hz, a decade below the high pass (12 dB per octave: -40 dB); point 100
            // is about 3225 Hz, above the low pass (-20.44 dB for the 96000 Hz biquad).
            Assert.Equal(0, lowPass[0], 2);
            Assert.Equal(-20.44, lowPass[100], 2);
            Assert.Equal(-40.00, highPass[0], 2);
            Assert.Equal(0, highPass[100], 2);
            for (int i = 0; i < 146; i++)
                Assert.Equal(-1 + lowPass[i] + highPass[i], bandPass[i], 9);
        }

        /// <summary>
        /// Grid point i lies at 10 * 2^(i/12) Hz: point 36 is 80 Hz and point 84 is 1280 Hz. At its
        /// corner a biquad with Q 0.707 has gain 0.707, which is -3.01 dB.
        /// </summary>
        [Fact]
        public void LowPassAndHighPassReadTheirQInDecibelsAtTheirCornerPoints()
        {
            Plot plot = new Plot();
            double[] lowPass, highPass;

            plot.BuildLowPassFilter(0, 0.707, 1280);
            plot.BuildHighPassFilter(0, 0.707, 80);
            plot.GetFilterPlotData(ChannelFilter.FilterTypes.LPF, 146, out lowPass);
            plot.GetFilterPlotData(ChannelFilter.FilterTypes.HPF, 146, out highPass);

            Assert.Equal(20 * Math.Log10(0.707), lowPass[84], 3);
            Assert.Equal(20 * Math.Log10(0.707), highPass[36], 3);
        }
    }
}
