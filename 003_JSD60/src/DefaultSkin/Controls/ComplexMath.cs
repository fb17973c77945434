using System;

namespace ComplexMath
{
    /// <summary>
    /// A complex number with the arithmetic the filter plots need.
    /// </summary>
    public class Complex
    {
        public double real;
        public double imag;

        public Complex()
        {
        }

        public Complex(double real, double imag)
        {
            this.real = real;
            this.imag = imag;
        }

        /// <summary>
        /// Magnitude, |a + jb| = sqrt(a^2 + b^2).
        /// </summary>
        public double Norm
        {
            get { return Math.Sqrt(real * real + imag * imag); }
        }

        /// <summary>
        /// Whole power by repeated multiplication; a power of 0 gives 1.
        /// </summary>
        public static Complex Pow(Complex c, int power)
        {
            Complex result = new Complex(1, 0);
            for (int i = 0; i < power; i++)
                result = result * c;
            return result;
        }

        public static Complex operator +(Complex a, Complex b)
        {
            return new Complex(a.real + b.real, a.imag + b.imag);
        }

        public static Complex operator *(Complex a, Complex b)
        {
            return new Complex(a.real * b.real - a.imag * b.imag, a.real * b.imag + a.imag * b.real);
        }

        public static Complex operator /(Complex a, Complex b)
        {
            double d = b.real * b.real + b.imag * b.imag;
            return new Complex((a.real * b.real + a.imag * b.imag) / d, (a.imag * b.real - a.real * b.imag) / d);
        }
    }

    /// <summary>
    /// Butterworth low-pass magnitude response of the LFE channel.
    /// </summary>
    public class ButterworthFilter
    {
        /// <summary>
        /// The LFE channel is band-limited to 120 Hz.
        /// </summary>
        private const double LfeCutoffFreq = 120.0;
        private const int LfeOrder = 4;

        /// <summary>
        /// For each of the first n frequencies in input (Hz), writes the gain in dB into output:
        /// 20*log10(1 / sqrt(1 + (f/fc)^(2N))). 0 Hz gives 0 dB; the cutoff gives about -3 dB.
        /// </summary>
        public void ButterworthLowpassFilterLFE(double[] input, double[] output, int n)
        {
            for (int i = 0; i < n; i++)
            {
                double ratio = Math.Pow(input[i] / LfeCutoffFreq, 2 * LfeOrder);
                output[i] = -10.0 * Math.Log10(1.0 + ratio);
            }
        }
    }
}
