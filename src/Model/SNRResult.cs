/*
 * Stores signal and noise levels with an SNR in decibels, computed by each constructor that takes
 * values or by SetPower.
 */
using System;

 

namespace BELRENIA.DorteTro.Driver.Model
{
    public class SNRResult
    {

        public int Channel;
        public double NoiseVrms;
        public double SignalVrms;
        public double SNR;

        public SNRResult(int channel, double noiseVrms, double signalVrms)
        {
            this.Channel = channel;
            this.NoiseVrms = noiseVrms;
            this.SignalVrms = signalVrms;
            // For example, 1.0 V signal over 0.01 V noise gives 20·log10(100) = 40 dB, and zero
            // noise gives positive infinity.
            this.SNR = 20 * Math.Log10(this.SignalVrms / this.NoiseVrms);
        }

        /// <summary>
        /// Takes signal first, unlike the three-argument constructor, and leaves Channel at 0.
        /// </summary>
        public SNRResult(double signalVrms, double noiseVrms)
        {
            this.SignalVrms = signalVrms;
            this.NoiseVrms = noiseVrms;
            this.SNR = 20 * Math.Log10(signalVrms / noiseVrms);
        }

        public SNRResult()
        {
        }

        public void SetPower(double signalPower, double noisePower)
        {
            this.SignalVrms = signalPower;
            this.NoiseVrms = noisePower;
            // Power ratios use 10·log10, so 100 over 1 gives 20 dB, and the power values are
            // stored in the Vrms fields.
            this.SNR = 10 * Math.Log10(signalPower / noisePower);
        }
    }
}
