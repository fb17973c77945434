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

            // Point 0 lies far below both corners, point 100 far above them.
            Assert.Equal(0, lowPass[0], 1);
            Assert.True(lowPass[100] < -40);
            Assert.True(highPass[0] < -40);
            Assert.Equal(0, highPass[100], 1);
            for (int i = 0; i < 146; i++)
                Assert.Equal(-1 + lowPass[i] + highPass[i], bandPass[i], 9);
        }
    }
}
