/*
 * Estimates the base frequency and amplitude of a sampled signal and derives distortion and
 * signal-to-noise figures from MathNet FFT spectra. SignalAnalyze removes the DC level and finds
 * the fundamental with an interpolated Hanning-window FFT. It then trims the record to whole
 * periods and splits a band-limited one-sided power spectrum into fundamental, harmonic and
 * leftover power. The three SNR methods compare the signal with a separate noise record. They use
 * spectral power, the fundamental's amplitude against the noise AC RMS, or both AC RMS values in
 * the time domain. Every public method clones its inputs first, so callers' arrays stay unchanged.
 */
using System;
using MathNet.Numerics.IntegralTransforms;
using System.Numerics;
using BELRENIA.DorteTro.Driver.Model;
using ValraNia.Log;

namespace BELRENIA.DorteTro.Driver.Utils
{
    internal class ThdUtils
    {
        /// <summary>
        /// General cosine window v - (1 - v)cos(2πi/n): 0.5 gives Hanning and 0.54 gives Hamming.
        /// Dividing by n rather than n - 1 gives the periodic form, whose last sample does not
        /// return to the minimum.
        /// </summary>
        private static double CosineWindow(double v, int i, int n)
        {
            return v - (1 - v) * Math.Cos(2 * Math.PI * i / n);
        }

        private static double Hanning(int i, int n)
        {
            return CosineWindow(0.5, i, n);
        }
        private static double Hamming(int i, int n)
        {
            return CosineWindow(0.54, i, n);
        }

        /// <summary>
        /// Rectangular-window counterpart of FindBaseFrequencyHanning: the same peak search, with
        /// ratio-based interpolation between the largest bin and its larger neighbour.
        /// </summary>
        private static double FindBaseFrequencyFast(double[] sampleWave, int sampleRate, out double amplitude)
        {
            int fftLen = sampleWave.Length;
            int sampleLimit = sampleRate;
            // Records longer than 1024 samples and at least one second long are cut to sampleRate
            // samples, which makes the bin spacing 1 Hz; shorter records keep their full length.
            if (fftLen > 1024 && fftLen >= sampleLimit)
            {
                fftLen = sampleLimit;//FFT点数过高时进行截断
            }
            double[] tempWave = new double[fftLen];
            Array.Copy(sampleWave, tempWave, fftLen);
            System.Numerics.Complex[] waveComplex = NumerationUtils.Double2Complex(tempWave);

            Fourier.Forward(waveComplex, FourierOptions.Matlab);

            double[] waveMdl = NumerationUtils.Cmp2Mdl(waveComplex);

            double[] waveMdlHalf = new double[(waveMdl.Length + 1) / 2];
            Array.Copy(waveMdl, waveMdlHalf, waveMdlHalf.Length);
            // Bin 0 holds DC and is zeroed so it cannot win the peak search.
            waveMdlHalf[0] = 0;

            double max = 0;
            int maxIndex = NumerationUtils.MaxValueIndex(waveMdlHalf, ref max);
            bool isRight = false;
            if (maxIndex > 1)
            {
                // A peak at the last half-spectrum bin takes its left neighbour.
                if (maxIndex == waveMdlHalf.Length - 1 || waveMdlHalf[maxIndex - 1] > waveMdlHalf[maxIndex + 1])
                {
                    isRight = false;
                }
                else
                {
                    isRight = true;
                }
            }
            else
            {
                // For peak indices 0 and 1 the right neighbour is always used.
                isRight = true;
            }
            double k = 0;
            if (isRight)
            {
                // k is the fractional bin offset: with a peak of 10 and a right neighbour of 5, k
                // = 5/15 ≈ 0.333, a third of a bin above the peak; the left branch gives a
                // negative k.
                k = waveMdlHalf[maxIndex + 1] / (waveMdlHalf[maxIndex] + waveMdlHalf[maxIndex + 1]);
            }
            else
            {
                k = -waveMdlHalf[maxIndex - 1] / (waveMdlHalf[maxIndex] + waveMdlHalf[maxIndex - 1]);
            }

            // For example, maxIndex 50 with k 0.333, sampleRate 1000 and fftLen 1000 gives 50.33
            // Hz after rounding to two decimals.
            double peakF = Math.Round((maxIndex + k) * ((double)sampleRate / fftLen), 2);

            // When the neighbour bin is 0, k is 0 and this expression becomes 0/0, giving NaN.
            amplitude = Math.PI * k * waveMdlHalf[maxIndex] / Math.Sin(Math.PI * k);//估算矩形窗截尾情况下的真实幅值

            return peakF;
        }

        private static double FindBaseFrequencyHanning(double[] sampleWave, int sampleRate, out double amplitude)
        {
            int fftLen = sampleWave.Length;
            int sampleLimit = sampleRate;
            if (fftLen > 1024 && fftLen >= sampleLimit)
            {
                fftLen = sampleLimit;//FFT点数过高时进行截断
            }
            double[] tempWave = new double[fftLen];
            Array.Copy(sampleWave, tempWave, fftLen);
            for (int i = 0; i < fftLen; i++)
            {
                // The window is applied before the FFT; the factor in the amplitude formula below
                // makes up for the energy it removes.
                tempWave[i] = tempWave[i] * Hanning(i, fftLen);
            }
            System.Numerics.Complex[] waveComplex = NumerationUtils.Double2Complex(tempWave);

            Fourier.Forward(waveComplex, FourierOptions.Matlab);

            double[] waveMdl = NumerationUtils.Cmp2Mdl(waveComplex);

            double[] waveMdlHalf = new double[(waveMdl.Length + 1) / 2];
            Array.Copy(waveMdl, waveMdlHalf, waveMdlHalf.Length);
            waveMdlHalf[0] = 0;

            double max = 0;
            int maxIndex = NumerationUtils.MaxValueIndex(waveMdlHalf, ref max);
            bool isRight = false;
            if (maxIndex > 1)
            {
                if (maxIndex == waveMdlHalf.Length - 1 || waveMdlHalf[maxIndex - 1] > waveMdlHalf[maxIndex + 1])
                {
                    isRight = false;
                }
                else
                {
                    isRight = true;
                }
            }
            else
            {
                isRight = true;
            }
            double k = 0;
            if (isRight)
            {
                // Hanning interpolation with peak A and neighbour B: k = (2B - A)/(A + B). A 10
                // and B 5 give 0/15 = 0, so the tone lies on the peak bin itself.
                k = (2 * waveMdlHalf[maxIndex + 1] - waveMdlHalf[maxIndex]) / (waveMdlHalf[maxIndex + 1] + waveMdlHalf[maxIndex]);
            }
            else
            {
                k = (waveMdlHalf[maxIndex] - 2 * waveMdlHalf[maxIndex - 1]) / (waveMdlHalf[maxIndex] + waveMdlHalf[maxIndex - 1]);
            }

            double peakF = Math.Round((maxIndex + k) * ((double)sampleRate / fftLen), 2);

            amplitude = Math.PI * k * waveMdlHalf[maxIndex] / Math.Sin(Math.PI * k) * 2 * (1 - k * k);//估算矩形窗截尾情况下的真实幅值
            //*2*(1-k*k)是汉宁窗修正系数
            return peakF;
        }

        public static AnalyzeResult SignalAnalyze(double[] signalWave, int sampleRate, int startBand, int endBand, int harmonicNumber)
        {
            double[] waves = (double[])signalWave.Clone();
            int waveLen = waves.Length;
            double mean = NumerationUtils.Mean(waves);
            for (int i = 0; i < waveLen; i++)
            {
                waves[i] -= mean;//去除直流偏置
            }

            double amp = 0;//基频幅值
            double basefreq = FindBaseFrequencyHanning(waves, sampleRate, out amp);//搜索基频

            // Samples per period of the fundamental, which is often not an integer; 48000 Hz and
            // 1000 Hz give 48.
            double sampleT = sampleRate / basefreq;

            if (sampleT > waveLen)
            {
                throw new Exception("[Error]THD: data length don't enough 1 period");
            }
            int periodCount = (int)(waveLen / sampleT);
            int sampleCount = 0;

            // Searches from the full period count downward for a span that is a whole number of
            // samples, so the FFT record holds complete cycles. If none is whole, the integer part
            // of all periods is used. With sampleT 48.5 and 10 periods, 485 is whole, so 485
            // samples are kept.
            for (int i = periodCount; i > 0; i--)
            {
                double k = i * sampleT;
                if (k == (int)k)
                {
                    sampleCount = (int)k;
                    break;
                }
                else
                {
                    if (i == 1)
                    {
                        sampleCount = (int)(periodCount * sampleT);
                    }
                }
            }


            double[] tempWave = new double[sampleCount];
            Array.Copy(waves, tempWave, sampleCount);
            Complex[] waveComplex = NumerationUtils.Double2Complex(tempWave);
            Fourier.Forward(waveComplex, FourierOptions.Matlab);
            double[] wavePower = NumerationUtils.Cmp2Power(waveComplex);//获得功率谱

            double[] wavePowerHalf = new double[(wavePower.Length + 1) / 2];//只保留单边频谱
            Array.Copy(wavePower, wavePowerHalf, wavePowerHalf.Length);

            double freqStep = sampleRate * 1.0 / sampleCount;//频率分辨率
            int bandCount = 0;
            // Bins outside startBand..endBand, inclusive, are zeroed so they drop out of every sum
            // below; bandCount counts the bins that are kept.
            for (int i = 0; i < wavePowerHalf.Length; i++)
            {
                double freq = i * freqStep;
                if (freq < startBand || freq > endBand)
                {
                    wavePowerHalf[i] = 0;
                }
                else
                {
                    bandCount++;
                }
            }

            // The base frequency's bin must fall inside the one-sided spectrum, or the analysis
            // stops with an exception.
            if ((int)(basefreq / freqStep) >= wavePowerHalf.Length)
            {
                throw new Exception("[Error]THD: base frequency index greater than fft array length");
            }

            double pbase = 0;
            // The largest in-band bin is taken as the fundamental's power wherever it lies; its
            // index is not used.
            NumerationUtils.MaxValueIndex(wavePowerHalf, ref pbase);//获得基波功率

            double phigh = 0;
            int harmonicIndex = 2;
            // Harmonic h is read from the nearest bin to h times the base frequency;
            // harmonics 2..harmonicNumber are summed.
            int harmonicPitch = (int)Math.Round(Math.Abs(harmonicIndex * basefreq / freqStep));
            while (harmonicPitch < wavePowerHalf.Length)
            {
                double p = wavePowerHalf[harmonicPitch];
                // The limit is tested after the read, so on exit harmonicIndex is one past the
                // last harmonic summed, or the first harmonic beyond the spectrum.
                if (harmonicIndex > harmonicNumber)//高次谐波数量限制
                {
                    break;
                }
                phigh += p;
                harmonicIndex++;
                harmonicPitch = (int)Math.Round(Math.Abs(harmonicIndex * basefreq / freqStep));
            }


            // The square root of harmonic over fundamental power gives THD as an amplitude ratio.
            double thd = Math.Sqrt(phigh / pbase);

            double pall = 0;
            // Starts at bin 1 so DC is left out of the total; out-of-band bins are already 0.
            for (int i = 1; i < wavePowerHalf.Length; i++)
            {
                pall += wavePowerHalf[i];
            }

            // harmonicIndex - 1 counts the fundamental plus the summed harmonics, for example 5
            // when harmonics 2 to 5 were summed, so the leftover power is averaged over the
            // remaining in-band bins.
            double ntall = (pall - pbase - phigh) / (bandCount - (harmonicIndex - 1));
            if (ntall < 1E-14)
            {
                ntall = 1E-14;//THD-N功率最小值限制
            }


            // Adds the harmonic power to one bin's worth of average leftover power, not to the
            // leftover total.
            double pnoise = phigh + ntall;

            double thdn = Math.Sqrt(pnoise / pall);//thd+n


            //以下两项指标估计未计算功率谱边界失真
            double xall = (pall - pbase) / (bandCount - 1);//非基频噪声平均功率
            // For example, pbase 1000 and xall 0.1 give 10·log10(10000) = 40 dB.
            double sinad = 10 * Math.Log10(pbase / xall);//非基频噪声比

            double noise_distortion = 10 * Math.Log10(pall / pnoise);//噪声谐波

            AnalyzeResult analyzeResult = new AnalyzeResult(basefreq, amp, thd, thdn, sinad, noise_distortion);


            return analyzeResult;
        }


        /// <summary>
        /// The signal power is the largest bin of the signal's one-sided spectrum. The noise power
        /// is the sum of every noise bin except DC. SetPower receives both.
        /// </summary>
        public static SNRResult AnalyzeSNR_FD_Power(double[] signalWave, double[] noiseWave, int sampleRate)
        {
            double[] waves = (double[])signalWave.Clone();
            double[] noises = (double[])noiseWave.Clone();
            int waveLen = waves.Length;
            int noiseLen = noises.Length;
            double mean = NumerationUtils.Mean(waves);
            for (int i = 0; i < waveLen; i++)
            {
                waves[i] -= mean;//去除直流偏置
            }
            double[] signalWavePower = null;//除直流偏置后的信号波形功率谱

            Complex[] waveComplex = NumerationUtils.Double2Complex(waves);
            Fourier.Forward(waveComplex, FourierOptions.Matlab);
            double[] waveWaveMdl = NumerationUtils.Cmp2Power(waveComplex);//获得功率谱
            signalWavePower = new double[(waveWaveMdl.Length + 1) / 2];//只保留单边频谱
            Array.Copy(waveWaveMdl, signalWavePower, signalWavePower.Length);

            double signalPower = 0;

            NumerationUtils.MaxValueIndex(signalWavePower, ref signalPower);

            mean = NumerationUtils.Mean(noises);
            for (int i = 0; i < noiseLen; i++)
            {
                noises[i] -= mean;//去除直流偏置
            }
            double[] noiseWavePower = null;//除直流偏置后的噪声波形功率谱

            Complex[] noiseComplex = NumerationUtils.Double2Complex(noises);
            Fourier.Forward(noiseComplex, FourierOptions.Matlab);
            double[] noiseWaveMdl = NumerationUtils.Cmp2Power(noiseComplex);//获得功率谱
            noiseWavePower = new double[(noiseWaveMdl.Length + 1) / 2];//只保留单边频谱
            Array.Copy(noiseWaveMdl, noiseWavePower, noiseWavePower.Length);

            double noisePower = 0;
            for (int i = 1; i < noiseWavePower.Length; i++)
            {
                noisePower += noiseWavePower[i];
            }

            SNRResult snrResult = new SNRResult();
            snrResult.SetPower(signalPower, noisePower);

            return snrResult;
        }
        /// <summary>
        /// The signal level comes from the Hanning-interpolated peak amplitude; the noise level is
        /// the AC RMS of the noise record, floored at 1E-14.
        /// </summary>
        public static SNRResult AnalyzeSNR_FD_Amp(double[] signalWave, double[] noiseWave, int sampleRate)
        {
            double[] waves = (double[])signalWave.Clone();
            double[] noises = (double[])noiseWave.Clone();
            int waveLen = waves.Length;
            double mean = NumerationUtils.Mean(waves);
            for (int i = 0; i < waveLen; i++)
            {
                waves[i] -= mean;//去除直流偏置
            }
            double[] temp = new double[waveLen];
            Array.Copy(waves, temp, waveLen);
            double amp = 0;
            FindBaseFrequencyHanning(temp, sampleRate, out amp);
            // Dividing by √2 turns the sine's peak amplitude into its RMS value, so it can be
            // compared with the noise RMS.
            double signalAmp = amp / 1.414213562373;

            double noiseAmp = NumerationUtils.ACRMS(noises);

            if (noiseAmp < 1E-14)
            {
                noiseAmp = 1E-14;
            }

            return new SNRResult(signalAmp, noiseAmp);
        }

        /// <summary>
        /// Both records' AC RMS values are computed, and the noise RMS is subtracted from the
        /// signal's before SNRResult receives them.
        /// </summary>
        public static SNRResult AnalyzeSNR_TD(double[] signalWave, double[] noiseWave, int sampleRate)
        {
            double[] waves = (double[])signalWave.Clone();
            double[] noises = (double[])noiseWave.Clone();

            double wave_acrms = NumerationUtils.ACRMS(waves);
            double noise_acrms = NumerationUtils.ACRMS(noises);


            if (noise_acrms < 1E-14)
            {
                noise_acrms = 1E-14;
            }

            return new SNRResult(wave_acrms - noise_acrms, noise_acrms);
        }
    }
}
