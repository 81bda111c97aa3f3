/*
 * Drives the measurement methods against simulated analogue inputs with known answers. Each test
 * sets AnalogInput, a function from channel and sample index to a raw code, then compares the
 * computed voltage, frequency, distortion or SNR with values worked out from that function.
 */
using System;
using BELRENIA.DorteTro.Driver.Device;
using BELRENIA.DorteTro.Driver.Model;
using BELRENIA.DorteTro.Driver.Protocol.FT8261.Model;
using BELRENIA.DorteTro.Driver.Protocol.Model;
using CyUSB;
using Xunit;

namespace BELRENIA.DorteTro.Driver.Tests
{
    public class MeasureTests
    {
        /// <summary>16-bit code of a sine of peak volts on a ±10 V range.</summary>
        private static int Sine(double peak, double frequency, double rate, int index)
        {
            // Full scale is 32767 codes for 10 V: a 2 V peak gives about 6553 codes.
            return (int)Math.Round(peak / 10 * 32767 * Math.Sin(2 * Math.PI * frequency * index / rate));
        }

        /// <summary>A quiet input: ±3 codes of noise.</summary>
        private static int Noise(int index)
        {
            // Alternating ±3 codes has an RMS of 3 codes, which is 3 × 10 / 32767 V on the ±10 V
            // range.
            return index % 2 == 0 ? 3 : -3;
        }

        [Fact]
        public void MeasureVoltageACAnalysesASine()
        {
            CyUSBDevice usb = Boards.FT8202();
            var d = new DorteTroDevice(usb);
            usb.Board.AnalogInput = (ch, i) => Sine(2.0, 1000, 100000, i);

            ACResult single = d.MeasureVoltageAC(0, VoltRange.Plus_Minus_10V, 100000, 2400, 10, 20000);
            Assert.Equal(1000, single.BaseFrequency, 0);
            // A 2 V peak sine has RMS √2 and peak-to-peak 4 V; 2400 samples at 100 kS/s hold
            // exactly 24 cycles of 1 kHz.
            Assert.Equal(Math.Sqrt(2), single.Rms, 2);
            Assert.Equal(4.0, single.Pkpk, 2);
            Assert.True(single.THD < 0.01);
            MeasureACResult withDatas = d.MeasureVoltageACWithDatas(0, VoltRange.Plus_Minus_10V, 100000, 2400, 10, 20000);
            Assert.Equal(2400, withDatas.Datas.Count);
            Assert.Equal(Math.Sqrt(2), withDatas.Result.ACrms, 2);

            // Two channels share the 100 kS/s scan, so each runs at 50 kS/s.
            usb.Board.AnalogInput = (ch, i) => Sine(2.0, 1000 * (ch + 1), 50000, i);
            int[] channels = { 1, 0 };
            ACResult[] both = d.MeasureVoltageACMulti(channels, VoltRange.Plus_Minus_10V, 100000, 2400, 10, 20000);
            // Index 0 is expected to carry the 1000 Hz wave generated for ch 0, although channel 1
            // is listed first.
            Assert.Equal(1000, both[0].BaseFrequency, 0);
            Assert.Equal(2000, both[1].BaseFrequency, 0);
            MeasureACResult[] bothDatas = d.MeasureVoltageACMultiWithDatas(channels, VoltRange.Plus_Minus_10V, 100000, 2400, 10, 20000);
            Assert.Equal(2000, bothDatas[1].Result.BaseFrequency, 0);
            MeasureACResult[] fast = d.MeasureVoltageACMultiWithDatasFast(channels, VoltRange.Plus_Minus_10V, 100000, 2400, 10, 20000);
            Assert.Equal(Math.Sqrt(2), fast[0].Result.Rms, 2);

            // 1234 Hz is off the bin grid: its third harmonic at 1 % must still be found. The
            // codes are 3 V and 0.03 V on the ±5 V range.
            usb.Board.AnalogInput = (ch, i) => Sine(6.0, 1234, 100000, i) + Sine(0.06, 3702, 100000, i);
            ACResult offGrid = d.MeasureVoltageAC(0, VoltRange.Plus_Minus_5V, 100000, 4800, 100, 40000, 5);
            Assert.Equal(1234, offGrid.BaseFrequency, 0);
            Assert.Equal(0.01, offGrid.THD, 3);
        }

        [Fact]
        public void MeasureVoltageDCAveragesEachChannel()
        {
            CyUSBDevice usb = Boards.FT8202(sync: false);
            var d = new DorteTroDevice(usb);
            // Each channel sits at (ch + 1) × 6553 codes with ±100 codes of ripple that averages
            // out; 6553 / 32767 × 5 ≈ 1.0 V on ±5 V, so channel 1 gives 2.0 and channel 2 gives
            // 3.0.
            usb.Board.AnalogInput = (ch, i) => (ch + 1) * 6553 + (i % 2 == 0 ? 100 : -100);

            Assert.Equal(1.0, d.MeasureVoltageDC(0, VoltRange.Plus_Minus_5V, 100000, 240), 3);
            MeasureDCResult dc = d.MeasureVoltageDCWithDatas(1, VoltRange.Plus_Minus_5V, 100000, 240);
            Assert.Equal(2.0, dc.Result, 3);
            Assert.Equal(240, dc.Datas.Count);
            double[] multi = d.MeasureVoltageDCMulti(new[] { 2, 0 }, VoltRange.Plus_Minus_5V, 100000, 240);
            // The list {2, 0} is expected back as 1.0 then 3.0, that is in ascending channel
            // order.
            Assert.Equal(new[] { 1.0, 3.0 }, new[] { Math.Round(multi[0], 3), Math.Round(multi[1], 3) });
            MeasureDCResult[] multiDatas = d.MeasureVoltageDCMultiWithDatas(new[] { 1 }, VoltRange.Plus_Minus_10V, 100000, 240);
            // The same 13106 codes read on ±10 V give 4.0 V.
            Assert.Equal(4.0, multiDatas[0].Result, 3);
        }

        [Fact]
        public void MeasureSNRComparesQuietAndDrivenInputs()
        {
            CyUSBDevice usb = Boards.FT8202();
            SimulatedBoard board = usb.Board;
            var d = new DorteTroDevice(usb);
            // AI 0 and 1 are wired to AO 1: its wave runs at 1 MS/s, the AI at 100 kS/s.
            board.AnalogInput = (ch, i) =>
            {
                byte[] wave = board.Wave(1);
                if (!board.IsStarted(1) || wave.Length == 0)
                {
                    return Noise(i);
                }
                // Every tenth AO sample is taken, since the wave runs ten times faster; the modulo
                // wraps round the wave's count of 16-bit samples.
                return BitConverter.ToInt16(wave, 2 * (i * 10 % (wave.Length / 2)));
            };

            SNRResult[] res = d.MeasureSNR(1, 1000, 2.0, new[] { 0, 1 }, 200000, 2400);

            Assert.Equal(2, res.Length);
            Assert.Equal(1, res[1].Channel);
            // Noise comes from the capture taken while AO 1 is off, signal from the driven one,
            // where a 2 V peak gives √2.
            Assert.Equal(3 * 10.0 / 32767, res[0].NoiseVrms, 6);
            Assert.Equal(Math.Sqrt(2), res[1].SignalVrms, 2);
            Assert.Equal(20 * Math.Log10(Math.Sqrt(2) / (3 * 10.0 / 32767)), res[0].SNR, 1);
            // The measurement must leave AO 1 stopped.
            Assert.False(board.IsStarted(1));
        }

        /// <summary>Signal for three captures, quiet for the next three, and so on.</summary>
        private static Func<int, int, int> Alternating(Func<int, int> signal)
        {
            // Starts at -1 so the first capture becomes capture 0.
            int capture = -1;
            return (ch, i) =>
            {
                // A new capture is taken to begin when channel 0 sample 0 is asked for.
                if (ch == 0 && i == 0)
                {
                    capture++;
                }
                // Captures 0–2 get the signal, 3–5 noise: capture 4 gives 4 / 3 = 1, odd, so
                // noise.
                return capture / 3 % 2 == 0 ? signal(i) : Noise(i);
            };
        }

        [Fact]
        public void MeasureSignalSNRPairsSignalAndQuietCaptures()
        {
            CyUSBDevice usb = Boards.FT8202(sync: false);
            var d = new DorteTroDevice(usb);
            usb.Board.AnalogInput = Alternating(i => Sine(1.0, 1000, 100000, i));

            SNRResult r = Assert.Single(d.MeasureSignalSNR(new[] { 0 }, 100000, 2400, VoltRange.Plus_Minus_10V));

            Assert.Equal(0, r.Channel);
            Assert.Equal(3 * 10.0 / 32767, r.NoiseVrms, 6);
            // A 1 V peak sine has RMS √0.5; the expected signal is that minus the noise RMS.
            Assert.Equal(Math.Sqrt(0.5) - r.NoiseVrms, r.SignalVrms, 3);
            Assert.Throws<Exception>(() => d.MeasureSignalSNR(new int[0], 100000, 2400, VoltRange.Plus_Minus_10V));
        }

        [Fact]
        public void FT8261MeasureSignalSNRPairsSignalAndQuietCaptures()
        {
            CyUSBDevice usb = Boards.FT8261();
            var d = new FT8261Device(usb);
            usb.Board.AnalogInput = Alternating(i => (int)(0x400000 * Math.Sin(2 * Math.PI * i / 48)));

            // Channel 0 listed twice still gives a single result.
            SNRResult r = Assert.Single(d.MeasureSignalSNR(new[] { 0, 0 }, ADCSampleRate_FT8261.SampleRate_48ksps, 480,
                ADCAttenuation_FT8261.Attenuation_0dB, ADCGain_FT8261.Gain_0dB, ADCHiPass_FT8261.Disable, ADCCoupe_FT8261.Direct, ChannelType_Ft8261.Single));

            // 24-bit codes: the expected volts scale a code by 2.5 × 5 / 0x7FFFFF, so 3 codes of
            // noise give this value.
            double noise = 3 * 2.5 / 0x7FFFFF * 5;
            Assert.Equal(noise, r.NoiseVrms, 9);
            // 0x400000 codes of peak, scaled the same way, divided by √2 for RMS, less the noise.
            Assert.Equal(2.5 * 5 * 0x400000 / 0x7FFFFF / Math.Sqrt(2) - noise, r.SignalVrms, 3);
        }
    }
}
