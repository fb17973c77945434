/*
 * Draws filter response curves as gain in decibels at 146 points spaced a semitone apart. The
 * constructor builds a complex frequency grid once and sets three band arrays (low, mid, high) to
 * -80. The Build* methods then fill one band each. BuildLowPassFilter, BuildHighPassFilter,
 * BuildBandPassFilter and BuildNotchFilter do this through BuildChannelFilters, which evaluates
 * BiQaud coefficient sets on the grid. GetFilterPlotData and GetPlotData copy those arrays into
 * buffers sized by the caller, so a band must be built before its curve shows anything but the
 * floor.
 */
using System;
using ComplexMath;
using static JSD60Lib.Model.Channel;

namespace JSD60.DefaultSkin.Controls
{
    public class Plot
    {
        /// <summary>
        /// BuildChannelFilters tests only BAND_HIGH, BAND_LOW and BAND_NOTCH; any other value,
        /// BAND_MID included, runs the LP and HP sections in series.
        /// </summary>
        public enum Bands
        {
            BAND_HIGH = 1,
            BAND_MID = 2,
            BAND_LOW = 3,
            BAND_ALL = 4,
            BAND_NOTCH = 5
        }

        public enum Filters
        {
            LPF = 0,   /* H(s) = 1 / (s^2 + s/Q + 1) */
            HPF,       /* H(s) = s^2 / (s^2 + s/Q + 1) */
            BPFA,      /* H(s) = s / (s^2 + s/Q + 1)      (constant skirt gain, peak gain = Q) */
            BPFB,      /* H(s) = (s/Q) / (s^2 + s/Q + 1)  (constant 0 dB peak gain) */
            NOTCH,     /* H(s) = (s^2 + 1) / (s^2 + s/Q + 1) */
            APF,       /* H(s) = (s^2 - s/Q + 1) / (s^2 + s/Q + 1) */
            PEQ,       /* H(s) = (s^2 + s*(A/Q) + 1) / (s^2 + s/(A*Q) + 1) */
            LSH,       /* H(s) = A * (s^2 + (sqrt(A)/Q)*s + A) / (A*s^2 + (sqrt(A)/Q)*s + 1) */
            HSH        /* H(s) = A * (A*s^2 + (sqrt(A)/Q)*s + 1) / (s^2 + (sqrt(A)/Q)*s + A) */
        }

        private const double M_PI = 3.14159265358979323846;

        private const int SAMPLES = 48000;

        private const int PlotDataPoints = 146;

        private const double CHANNEL_HP_MIN_FREQ = 20.0;
        private const double CHANNEL_HP_MAX_FREQ = 40.0;
        private const double CHANNEL_HP_STEP_FREQ = 1.0;

        private const double CHANNEL_DELAY_MIN = 0;
        private const double CHANNEL_DELAY_MAX = 10;
        private const double CHANNEL_DELAY_STEP = 0.0208;

        /// <summary>
        /// Backing fields for the properties at the end of the class; the build and plot methods
        /// never read them.
        /// </summary>
        private Channels _bandChnl;

        private double _HPQ = 0.707;
        private double _HPF = 30;
        private double _SEQ_Gain = 0, _HEQ_Gain = 0;
        private double _SEQ_Freq = 10000, _HEQ_Freq = 10000;

        /// <summary>
        /// Per plot point, e^(-jω) (the z^-1 term of a biquad) and its square, so each response
        /// needs only multiplies and one divide.
        /// </summary>
        private Complex[] m_pfltFrq;
        private Complex[] m_pfltFrq2;

        /// <summary>
        /// Gain in dB per plot point for each band, filled by the Build* methods and read by the
        /// GetPlot* methods.
        /// </summary>
        private double[] m_pfltLowBand;
        private double[] m_pfltMidBand;
        private double[] m_pfltHighBand;

        public Plot()
        {
            // Precompute must run first, since every BuildChannelFilters call reads m_pfltFrq and
            // m_pfltFrq2.
            Precompute();

            m_pfltLowBand = new double[PlotDataPoints];
            m_pfltMidBand = new double[PlotDataPoints];
            m_pfltHighBand = new double[PlotDataPoints];

            for (int i = 0; i < PlotDataPoints; i++)
            {
                // -80 dB marks a band that has not been built yet.
                m_pfltLowBand[i] = -80;
                m_pfltMidBand[i] = -80;
                m_pfltHighBand[i] = -80;
            }
        }

        private void Precompute()
        {
            double x, fstep;
            m_pfltFrq = new Complex[Plot.PlotDataPoints];
            m_pfltFrq2 = new Complex[Plot.PlotDataPoints];
            // One semitone, 2^(1/12) ≈ 1.0595. Across 146 points x rises by 2^(145/12), about 4300
            // times, from 10 to roughly 43000 Hz.
            fstep = Math.Pow(2.0, 1.0 / 12.0);
            x = 10;
            for (int i = 0; i < Plot.PlotDataPoints; ++i)
            {
                // Angle is x*pi/SAMPLES, with SAMPLES 48000 the Nyquist frequency of the 96000 Hz
                // rate the biquads are designed at, so point x is evaluated at x Hz. x starts at 10
                // and grows by a semitone each step.
                double rad = x * M_PI / Plot.SAMPLES;
                // cos(rad) - j·sin(rad) = e^(-j·rad), the unit-circle value of z^-1 at this
                // frequency.
                m_pfltFrq[i] = new Complex(Math.Cos(rad), -Math.Sin(rad));
                // z^-2, used by the b2 and a2 terms.
                m_pfltFrq2[i] = Complex.Pow(m_pfltFrq[i], 2);
                x *= fstep;
            }
            x = 0;
        }

        public void BuildLfeFilter(double lfegain, double lfeq, int lfeFreq)
        {
            ButterworthFilter pButr = new ButterworthFilter();
            // Input for the LFE curve: indices 0 to 22 hold 0, and indices 23 to 145 hold 25, 26,
            // ... up to 147. The result is written straight into m_pfltLowBand.
            double[] pltmpdata = new double[PlotDataPoints];
            double f = 25;
            for (int i = 0; i < PlotDataPoints; i++)
            {
                if (i < 23)
                    pltmpdata[i] = 0;
                else
                {
                    pltmpdata[i] = f;
                    f = f + 1;
                }
            }
            pButr.ButterworthLowpassFilterLFE(pltmpdata, m_pfltLowBand, PlotDataPoints);
        }

        public void BuildLowPassFilter(double lpgain, double lpq, int lpFreq)
        {
            // The HP section is built here with frequency 0 and Q 0, but BAND_LOW never reads its
            // coefficients.
            BuildChannelFilters(/*fltGain*/lpgain, /*fltLPQ*/lpq, /*fltFreqLP*/lpFreq, 0, 0, out m_pfltLowBand, Bands.BAND_LOW);
        }

        public void BuildHighPassFilter(double hpgain, double hpq, int hpFreq)
        {
            BuildChannelFilters(/*fltGain*/hpgain, 0, 0, /*fltHPQ*/hpq, /*fltFreqHP*/hpFreq, out m_pfltHighBand, Bands.BAND_HIGH);
        }

        public void BuildBandPassFilter(double gain, double lpq, int lpFreq, double hpq, int hpFreq)
        {
            // BAND_ALL runs LP and HP in series: their dB gains are added, which means their
            // magnitudes are multiplied.
            BuildChannelFilters(/*fltGain*/gain, /*fltLPQ*/lpq, /*fltFreqLP*/lpFreq, /*fltHPQ*/hpq, /*fltFreqHP*/hpFreq, out m_pfltMidBand, Bands.BAND_ALL);
        }

        public void BuildNotchFilter(double gain, double lpq, int lpFreq, double hpq, int hpFreq)
        {
            BuildChannelFilters(/*fltGain*/gain, /*fltLPQ*/lpq, /*fltFreqLP*/lpFreq, /*fltHPQ*/hpq, /*fltFreqHP*/hpFreq, out m_pfltMidBand, Bands.BAND_NOTCH);
        }

        /// <summary>
        /// Evaluates H(z) = (b0 + b1·z^-1 + b2·z^-2) / (a0 + a1·z^-1 + a2·z^-2) for each section at
        /// each grid point. The result is fltGain plus the dB of the selected sections. The
        /// coefficients are not divided by a0, because a0 cancels in this ratio. For example, an LP
        /// with Q 0.707 gives about -3 dB at its cutoff. pBand receives a new array, so the band
        /// field is replaced rather than overwritten.
        /// </summary>
        public void BuildChannelFilters(double fltGain, double fltLPQ, double fltFreqLP, double fltHPQ, double fltFreqHP, out double[] pBand, Bands Band)
        {
            // Declared outside the loop. A branch that is skipped leaves its gain at 0, so
            // BAND_HIGH and BAND_NOTCH never add an LP term.
            double gainLP = 0, gainHP = 0;
            Complex Hs1, Hs2;

            // Both sections are designed at a 96000 Hz rate, the same rate the grid in Precompute
            // uses. Changing only one shifts every plotted curve along the frequency axis.
            BiQaud lpBiQaud = new BiQaud(Filters.LPF, 0.0, fltFreqLP, 96000, fltLPQ, 0);
            BiQaud hpBiQaud = new BiQaud(Filters.HPF, 0.0, fltFreqHP, 96000, fltHPQ, 0);

            double[] avtmpdata = new double[Plot.PlotDataPoints];

            for (int i = 0; i < Plot.PlotDataPoints; ++i)
            {
                if (Band == Bands.BAND_NOTCH)
                {
                    Hs1 = (lpBiQaud.b0 + lpBiQaud.b1 * m_pfltFrq[i] + lpBiQaud.b2 * m_pfltFrq2[i]) / (lpBiQaud.a0 + lpBiQaud.a1 * m_pfltFrq[i] + lpBiQaud.a2 * m_pfltFrq2[i]);
                    Hs2 = (hpBiQaud.b0 + hpBiQaud.b1 * m_pfltFrq[i] + hpBiQaud.b2 * m_pfltFrq2[i]) / (hpBiQaud.a0 + hpBiQaud.a1 * m_pfltFrq[i] + hpBiQaud.a2 * m_pfltFrq2[i]);
                    // In the notch case the two complex responses are added, not multiplied: the
                    // sections run in parallel. The sum is stored in the HP gain.
                    Hs2 += Hs1;
                    // 20*log10|H| in decibels; for example |H| = 0.5 gives -6.02.
                    gainHP = Math.Log10(Hs2.Norm) * 20;
                }
                else
                {
                    if (Band != Bands.BAND_HIGH)
                    {
                        Hs1 = (lpBiQaud.b0 + lpBiQaud.b1 * m_pfltFrq[i] + lpBiQaud.b2 * m_pfltFrq2[i]) / (lpBiQaud.a0 + lpBiQaud.a1 * m_pfltFrq[i] + lpBiQaud.a2 * m_pfltFrq2[i]);
                        gainLP = Math.Log10(Hs1.Norm) * 20;
                    }

                    if (Band != Bands.BAND_LOW)
                    {
                        Hs2 = (hpBiQaud.b0 + hpBiQaud.b1 * m_pfltFrq[i] + hpBiQaud.b2 * m_pfltFrq2[i]) / (hpBiQaud.a0 + hpBiQaud.a1 * m_pfltFrq[i] + hpBiQaud.a2 * m_pfltFrq2[i]);
                        gainHP = Math.Log10(Hs2.Norm) * 20;
                    }
                }
                // For example, fltGain 3 with LP -3 dB and HP -1 dB stores -1 dB.
                avtmpdata[i] = fltGain + gainLP + gainHP;
            }
            pBand = avtmpdata;
        }

        /// <summary>
        /// Copies the band chosen by filter into a new array of numSteps entries, starting at point
        /// 0. The copy stops when numSteps entries are filled or the band runs out. For example,
        /// numSteps 100 copies points 0 to 99 and then breaks. A filter type with no branch returns
        /// the -80 prefill.
        /// </summary>
        public void GetFilterPlotData(JSD60Lib.Model.ChannelFilter.FilterTypes filter, int numSteps, out double[] plotData)
        {
            int arrayIncr = 0;
            int numStepsToPlot = 0;
            int i = 0;

            double[] plotDatatmp = new double[numSteps];

            // Prefill covers indices 0 to numSteps-2.
            for (int j = 0; j < (numSteps - 1); ++j)
                plotDatatmp[j] = -80;

            if (filter == JSD60Lib.Model.ChannelFilter.FilterTypes.LPF)
            {
                // LPF and LFE both read m_pfltLowBand, because BuildLfeFilter also writes into it.
                for (i = 0; i < m_pfltLowBand.Length; ++i)
                {
                    if ((arrayIncr) < numSteps)
                        plotDatatmp[numStepsToPlot++] = m_pfltLowBand[arrayIncr];
                    ++arrayIncr;

                    if (numStepsToPlot > (numSteps - 1))
                        break;
                }
            }
            else if (filter == JSD60Lib.Model.ChannelFilter.FilterTypes.LFE)
            {
                for (i = 0; i < m_pfltLowBand.Length; ++i)
                {
                    if ((arrayIncr) < numSteps)
                        plotDatatmp[numStepsToPlot++] = m_pfltLowBand[arrayIncr];
                    ++arrayIncr;

                    if (numStepsToPlot > (numSteps - 1))
                        break;
                }
            }
            else if (filter == JSD60Lib.Model.ChannelFilter.FilterTypes.HPF)
            {
                for (i = 0; i < m_pfltHighBand.Length; ++i)
                {
                    if ((arrayIncr) < numSteps)
                        plotDatatmp[numStepsToPlot++] = m_pfltHighBand[arrayIncr];
                    ++arrayIncr;

                    if (numStepsToPlot > (numSteps - 1))
                        break;
                }
            }
            else if (filter == JSD60Lib.Model.ChannelFilter.FilterTypes.NOTCH)
            {
                // NOTCH and BPF share m_pfltMidBand, so whichever was built last is returned.
                for (i = 0; i < m_pfltMidBand.Length; ++i)
                {
                    if ((arrayIncr) < numSteps)
                        plotDatatmp[numStepsToPlot++] = m_pfltMidBand[arrayIncr];
                    ++arrayIncr;

                    if (numStepsToPlot > (numSteps - 1))
                        break;
                }
            }
            else if (filter == JSD60Lib.Model.ChannelFilter.FilterTypes.BPF)
            {
                for (i = 0; i < m_pfltMidBand.Length; ++i)
                {
                    if ((arrayIncr) < numSteps)
                        plotDatatmp[numStepsToPlot++] = m_pfltMidBand[arrayIncr];
                    ++arrayIncr;

                    if (numStepsToPlot > (numSteps - 1))
                        break;
                }
            }

            plotData = plotDatatmp;
        }

        /// <summary>
        /// Fills three arrays of numSteps entries from the low, mid and high bands, prefilled with
        /// -60. The low curve always starts at band point 1, so entry 0 holds point 1. Mid and high
        /// start at point 1 for LS and RS and at point 0 for other channels. Their loops start at i
        /// = 1, so they make at most 145 passes.
        /// </summary>
        public void GetPlotData(Channels channel, int numSteps, out double[] lbPlot, out double[] mbPlot, out double[] hbPlot)
        {
            double[] plotDatatmp = new double[numSteps];
            double[] plotDatatmp1 = new double[numSteps];
            double[] plotDatatmp2 = new double[numSteps];
            // Starting at 1 skips band point 0 for the low curve whatever the channel.
            int arrayIncr = 1, n;
            int numStepsToPlot = 0;

            for (n = 0; n < (numSteps - 1); ++n)
                plotDatatmp[n] = -60;

            int i;
            for (i = 0; i < m_pfltLowBand.Length; ++i)
            {
                if ((arrayIncr) < numSteps)
                    plotDatatmp[numStepsToPlot++] = m_pfltLowBand[arrayIncr];
                ++arrayIncr;

                if (numStepsToPlot > (numSteps - 1))
                    break;
            }

            lbPlot = plotDatatmp;

            for (int j = 0; j < (numSteps - 1); ++j)
                plotDatatmp1[j] = -60;

            // For example, with LS, mbPlot[0] is mid point 1; with any other channel it is mid
            // point 0.
            if (channel == Channels.LS || channel == Channels.RS)
                arrayIncr = 1;
            else
                arrayIncr = 0;

            numStepsToPlot = 0;
            // i only bounds the number of passes; arrayIncr selects the source point.
            for (i = 1; i < m_pfltMidBand.Length; ++i)
            {
                if ((arrayIncr) < numSteps)
                    plotDatatmp1[numStepsToPlot++] = m_pfltMidBand[arrayIncr];
                ++arrayIncr;

                if (numStepsToPlot > (numSteps - 1))
                    break;
            }

            mbPlot = plotDatatmp1;

            for (int k = 0; k < (numSteps - 1); ++k)
                plotDatatmp2[k] = -60;

            if (channel == Channels.LS || channel == Channels.RS)
                arrayIncr = 1;
            else
                arrayIncr = 0;

            numStepsToPlot = 0;
            for (i = 1; i < m_pfltHighBand.Length; ++i)
            {
                if ((arrayIncr) < numSteps)
                    plotDatatmp2[numStepsToPlot++] = m_pfltHighBand[arrayIncr];
                ++arrayIncr;

                if (numStepsToPlot > (numSteps - 1))
                    break;
            }

            hbPlot = plotDatatmp2;
        }

        public Channels BandChnl
        {
            get
            { return _bandChnl; }
            set
            {
                _bandChnl = value;
            }
        }

        public double HPQ
        {
            get
            { return _HPQ; }
            set
            {
                _HPQ = value;
            }
        }
        public double HPF
        {
            get
            { return _HPF; }
            set
            {
                _HPF = value;
            }
        }

        public double HEQ_Gain
        {
            get
            { return _HEQ_Gain; }
            set
            {
                _HEQ_Gain = value;
            }
        }

        public double HEQ_Freq
        {
            get
            { return _HEQ_Freq; }
            set
            {
                _HEQ_Freq = value;
            }
        }
        public double SEQ_Gain
        {
            get
            { return _SEQ_Gain; }
            set
            {
                _SEQ_Gain = value;
            }
        }

        public double SEQ_Freq
        {
            get
            { return _SEQ_Freq; }
            set
            {
                _SEQ_Freq = value;
            }
        }

    }

    #region BiQuad Filters

    public class BiQaud
    {
        /// <summary>
        /// Only the real parts are ever assigned here; H(z) is evaluated as a complex ratio in
        /// BuildChannelFilters.
        /// </summary>
        public Complex a0 = new Complex();
        public Complex a1 = new Complex();
        public Complex a2 = new Complex();
        public Complex b0 = new Complex();
        public Complex b1 = new Complex();
        public Complex b2 = new Complex();

        /// <summary>
        /// Builds second-order coefficients from a normalized angular frequency w0 = 2π·freq/srate.
        /// For LPF through PEQ, alpha is sin(w0)/(2·Q); the shelves use S instead. For example,
        /// freq 24000 at srate 96000 gives w0 = π/2, cos 0 and sin 1. With Q 0.707, alpha ≈ 0.707,
        /// and the LPF case gives b = 0.5, 1, 0.5 and a = 1.707, 0, 0.293. Coefficients are left
        /// unnormalized.
        /// </summary>
        public BiQaud(Plot.Filters FilterType, double dbGain, double freq, double srate, double BW_Q_SH, double S)
        {
            double A = Math.Pow(10, dbGain * 0.0);
            double w0 = 2 * Math.PI * freq / srate;
            double sinw0 = Math.Sin(w0);
            double cosw0 = Math.Cos(w0);
            double alpha;
            double beta;

            switch (FilterType)
            {
                case Plot.Filters.LPF:
                    // BW_Q_SH of 0 makes alpha infinite, so a usable section needs a nonzero Q.
                    alpha = sinw0 / (2 * BW_Q_SH);
                    b0.real = (1 - cosw0) / 2;
                    b1.real = 1 - cosw0;
                    b2.real = (1 - cosw0) / 2;
                    a0.real = 1 + alpha;
                    a1.real = -2 * cosw0;
                    a2.real = 1 - alpha;
                    break;
                case Plot.Filters.HPF:
                    alpha = sinw0 / (2 * BW_Q_SH);
                    b0.real = (1 + cosw0) / 2;
                    b1.real = -(1 + cosw0);
                    b2.real = (1 + cosw0) / 2;
                    a0.real = 1 + alpha;
                    a1.real = -2 * cosw0;
                    a2.real = 1 - alpha;
                    break;
                case Plot.Filters.BPFA:
                    alpha = sinw0 / (2 * BW_Q_SH);
                    b0.real = (sinw0) / 2;
                    b1.real = 0;
                    b2.real = -(sinw0) / 2;
                    a0.real = 1 + alpha;
                    a1.real = -2 * cosw0;
                    a2.real = 1 - alpha;
                    break;
                case Plot.Filters.BPFB:
                    alpha = sinw0 / (2 * BW_Q_SH);
                    b0.real = alpha;
                    b1.real = 0;
                    b2.real = -alpha;
                    a0.real = 1 + alpha;
                    a1.real = -2 * cosw0;
                    a2.real = 1 - alpha;
                    break;
                case Plot.Filters.NOTCH:
                    alpha = sinw0 / (2 * BW_Q_SH);
                    b0.real = 1;
                    b1.real = -2 * cosw0;
                    b2.real = 1;
                    a0.real = 1 + alpha;
                    a1.real = -2 * cosw0;
                    a2.real = 1 - alpha;
                    break;
                case Plot.Filters.APF:
                    alpha = sinw0 / (2 * BW_Q_SH);
                    b0.real = 1 - alpha;
                    b1.real = -2 * cosw0;
                    b2.real = 1 + alpha;
                    a0.real = 1 + alpha;
                    a1.real = -2 * cosw0;
                    a2.real = 1 - alpha;
                    break;
                case Plot.Filters.PEQ:
                    alpha = sinw0 / (2 * BW_Q_SH);
                    b0.real = 1 + (alpha * A);
                    b1.real = -2 * cosw0;
                    b2.real = 1 - (alpha * A);
                    a0.real = 1 + (alpha / A);
                    a1.real = -2 * cosw0;
                    a2.real = 1 - (alpha / A);
                    break;
                case Plot.Filters.LSH:
                    //LOW
                    alpha = sinw0 / 2 * Math.Sqrt((A + 1 / A) * (1 / S - 1) + 2);
                    // beta = 2·sqrt(A)·alpha sets the shelf transition; the LSH and HSH cases
                    // differ only in the signs on the cosw0 terms.
                    beta = 2 * Math.Sqrt(A) * alpha;
                    b0.real = A * ((A + 1) - (A - 1) * cosw0 + beta);
                    b1.real = 2 * A * ((A - 1) - (A + 1) * cosw0);
                    b2.real = A * ((A + 1) - (A - 1) * cosw0 - beta);
                    a0.real = (A + 1) + (A - 1) * cosw0 + beta;
                    a1.real = -2 * ((A - 1) + (A + 1) * cosw0);
                    a2.real = (A + 1) + (A - 1) * cosw0 - beta;
                    break;
                case Plot.Filters.HSH:
                    //HIGH
                    alpha = sinw0 / 2 * Math.Sqrt((A + 1 / A) * (1 / S - 1) + 2);
                    beta = 2 * Math.Sqrt(A) * alpha;
                    b0.real = A * ((A + 1) + (A - 1) * cosw0 + beta);
                    b1.real = -2 * A * ((A - 1) + (A + 1) * cosw0);
                    b2.real = A * ((A + 1) + (A - 1) * cosw0 - beta);
                    a0.real = (A + 1) - (A - 1) * cosw0 + beta;
                    a1.real = 2 * ((A - 1) - (A + 1) * cosw0);
                    a2.real = (A + 1) - (A - 1) * cosw0 - beta;
                    break;
            }
        }
    }
    #endregion
}
