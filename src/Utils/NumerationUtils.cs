/*
 * Numeric helpers for the spectrum analysis: windowing, conversion of FFT output to magnitude,
 * power and phase, basic statistics, and peak search. All methods are static and keep no state
 * between calls. THDUtils turns samples into complex arrays with Double2Complex, transforms them,
 * and then reduces the result with Cmp2Mdl or Cmp2Power and MaxValueIndex.
 */
using System;
using MathNet.Numerics.IntegralTransforms;
using System.Numerics;

namespace BELRENIA.DorteTro.Driver.Utils
{
    internal class Lower_Upper
    {
        public int lower;
        public int upper;
    }
    internal class NumerationUtils
    {
        /// <summary>
        /// Walks outward from index to the nearest bin on each side where the values stop falling,
        /// giving the span of the peak. For {1,3,5,9,4,2,6} and index 3, upper becomes 5 because 2
        /// &lt;= 6, while lower stays 0 because no turn is found before index 0; a side with no
        /// turn leaves its bound at 0.
        /// </summary>
        public static Lower_Upper FindRange(double[] data, int index)
        {
            Lower_Upper lower_Upper = new Lower_Upper();
            for (int i = index + 1; i < data.Length - 1; i++)
            {
                if (data[i] <= data[i + 1])
                {
                    lower_Upper.upper = i;
                    break;
                }
            }
            for (int i = index - 1; i > 0; i--)
            {
                if (data[i] <= data[i - 1])
                {
                    lower_Upper.lower = i + 1;
                    break;
                }
            }
            return lower_Upper;
        }

        /// <summary>
        /// Multiplies the samples in place by the four-term Blackman-Harris window. With a single
        /// sample, N - 1 is 0, so the cosine arguments become 0/0 and the sample becomes NaN.
        /// </summary>
        public static void Blackman_harrisWin(ref double[] data)
        {
            int N = data.Length;
            double a0 = 0.35875;
            double a1 = 0.48829;
            double a2 = 0.14128;
            double a3 = 0.01168;
            for (int n = 0; n < N; n++)
            {
                data[n] = data[n] * (a0 - a1 * Math.Cos(2 * Math.PI * n / (N - 1)) + a2 * Math.Cos(4 * Math.PI * n / (N - 1)) - a3 * Math.Cos(6 * Math.PI * n / (N - 1)));
            }
        }

        public static double ComplexMod(double real, double image)
        {
            return Math.Sqrt((real) * (real) + (image) * (image));
        }
        public static double[] Cmp2Mdl(Complex[] complexs)
        {
            int length = complexs.Length;
            // Dividing by half the length turns an unscaled FFT bin into the amplitude of a real
            // sine: a unit sine on an exact bin of a 1024-point transform gives a magnitude of
            // about 512, which becomes 1.
            double limit = length / 2.0;
            double[] mdls = new double[length];
            for (int i = 0; i < length; i++)
            {
                mdls[i] = ComplexMod(complexs[i].Real, complexs[i].Imaginary);
                mdls[i] /= limit;
            }
            return mdls;
        }

        public static double[] Cmp2Power(Complex[] complexs)
        {
            int length = complexs.Length;
            double[] mdls = new double[length];
            for (int i = 0; i < length; i++)
            {
                // Squared magnitude with no division by length, unlike Cmp2Mdl.
                mdls[i] = complexs[i].Real * complexs[i].Real + complexs[i].Imaginary * complexs[i].Imaginary;
            }
            return mdls;
        }

        public static double[] Cmp2Phase(Complex[] complex)
        {
            int length = complex.Length;
            double[] phases = new double[length];
            for (int i = 0; i < length; i++)
            {
                // The angle from the real axis, in degrees.
                phases[i] = Math.Atan2(complex[i].Imaginary, complex[i].Real) * 180 / Math.PI;
            }
            return phases;
        }

        public static double Mean(double[] data)
        {
            double value = 0;
            int length = data.Length;
            for (int i = 0; i < length; i++)
            {
                // Each term is divided before it is added, so the running total stays near the
                // size of the mean; an empty array returns 0.
                value += data[i] / length;
            }
            return value;
        }

        public static double RMS(double[] data)
        {
            double value = 0;
            int length = data.Length;
            for (int i = 0; i < length; i++)
            {
                value += (data[i] * data[i]);
            }
            // An empty array gives 0/0 and so NaN.
            return Math.Sqrt(value / length);
        }

        public static double ACRMS(double[] data)
        {
            double mean = Mean(data);
            double value = 0;
            int length = data.Length;
            for (int i = 0; i < length; i++)
            {
                value += (data[i] * data[i]);
            }
            // Mean of squares minus square of mean is the variance, so the result is the RMS with
            // the DC part removed; for {1,3} the mean of squares is 5 and the squared mean is 4,
            // giving 1.
            return Math.Sqrt(value / length - mean * mean);
        }

        public static double RMS(System.Numerics.Complex[] data)
        {
            double value = 0;
            int length = data.Length;
            for (int i = 0; i < length; i++)
            {
                double power = (data[i].Real * data[i].Real + data[i].Imaginary * data[i].Imaginary);
                // Each element's squared magnitude counts as its power, averaged over the length
                // before the square root.
                value += (power / length);
            }
            return Math.Sqrt(value);
        }

        public static int MaxValueIndex(double[] arr, ref double maxValue)
        {
            int maxId = 0;
            int length = arr.Length;
            // Starting at Double.MinValue lets negative values win. Ties keep the earliest index,
            // and an empty array returns index 0 with maxValue Double.MinValue.
            double max = Double.MinValue;
            for (int i = 0; i < length; i++)
            {
                if (arr[i] > max)
                {
                    max = arr[i];
                    maxId = i;
                }
            }
            maxValue = max;
            return maxId;
        }

        public static System.Numerics.Complex[] Double2Complex(double[] datas)
        {
            if (datas == null || datas.Length == 0)
            {
                throw new Exception("[Error]Double2Complex parameter datas is empty");
            }
            Complex[] complexs = new Complex[datas.Length];
            for (int i = 0; i < datas.Length; i++)
            {
                complexs[i] = new Complex(datas[i], 0);
            }
            return complexs;
        }
        /// <summary>
        /// Pads with zeros or truncates to sampleRate elements, so an FFT of the result has 1 Hz
        /// bins; 800 samples at 1000 Hz give 1000 entries, the last 200 of them zero.
        /// </summary>
        public static System.Numerics.Complex[] Double2Complex(double[] datas, int sampleRate)
        {
            if (datas == null || datas.Length == 0)
            {
                throw new Exception("[Error]Double2Complex parameter datas is empty");
            }
            int length = sampleRate;
            Complex[] complexs = new Complex[length];
            for (int i = 0; i < length; i++)
            {
                if (i < datas.Length)
                {
                    complexs[i] = new Complex(datas[i], 0);
                }
                else
                {
                    complexs[i] = new Complex(0, 0);
                }
            }
            return complexs;
        }
    }
}
