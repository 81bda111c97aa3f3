/*
 * Checks analog input on both device classes against simulated boards: finite captures, continuous
 * streaming through the raw read, parse and convert calls, and the grouping of channels into
 * chips. Most tests set AnalogInput to a known function of channel and sample index, call the
 * driver, and compare the volts returned with that function scaled by the range. They also check
 * the registers the driver left on the board. Streaming tests configure, start, read raw frames,
 * read again where the first read stopped, then stop, after which a read must fail. The FT8202
 * theories run with sync sampling on and off, which gives four-byte channel-tagged samples or
 * two-byte ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELRENIA.DorteTro.Driver.Device;
using BELRENIA.DorteTro.Driver.Model;
using BELRENIA.DorteTro.Driver.Protocol.FT8261.Model;
using BELRENIA.DorteTro.Driver.Protocol.Model;
using CyUSB;
using Xunit;

namespace BELRENIA.DorteTro.Driver.Tests
{
    public class AnalogInputTests
    {
        private const byte ADC = 3;
        /// <summary>
        /// Volts per code on the ±10 V range, where code 32767 gives 10 V.
        /// </summary>
        private const double Code10V = 10.0 / 32767;

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DorteTroDeviceSamplesScaledVolts(bool sync)
        {
            CyUSBDevice usb = Boards.FT8202(sync: sync);
            SimulatedBoard board = usb.Board;
            var d = new DorteTroDevice(usb);
            // Channel 2 gives -i, channel 3 a fixed 16383, and every other channel 10·i, so each
            // channel's values show both its order and its scaling.
            board.AnalogInput = (ch, i) => ch == 2 ? -i : ch == 3 ? 16383 : 10 * i;

            List<double> ramp = d.ADCSampleDatas(1, 100000, 500, VoltRange.Plus_Minus_10V);
            Assert.Equal(500, ramp.Count);
            // Point 499 of channel 1 is 10 × 499 = 4990 codes, which is 4990 × 10 / 32767 ≈ 1.523
            // V.
            Assert.Equal(499 * 10 * Code10V, ramp[499], 9);
            // A 1 here makes the simulated board count points: once the 500 set in register 6 have
            // been sent, it supplies no more frames.
            Assert.Equal(1, board.Register(ADC, 3, 0));
            Assert.Equal(500, board.Register(ADC, 6, 0));
            // Bit 1 of the mask selects channel 1 only.
            Assert.Equal(0x02, board.Register(ADC, 7, 0));
            Assert.Equal(6, board.Register(ADC, 4, 0));
            Assert.Equal(480, board.Register(ADC, 5, 0));
            // A 0 in register 8 ends streaming on the simulated board, so the capture was stopped
            // after the data came back.
            Assert.Equal(0, board.Register(ADC, 8, 0));
            Assert.Equal(100000, d.AISampleRate);

            // The channels are given out of order, so the results are looked up by Channel rather
            // than by position.
            List<ChannelDatas> chs = d.ADCSampleChannels(new List<int> { 2, 0 }, 200000, 300, VoltRange.Plus_Minus_5V);
            ChannelDatas ch0 = chs.Single(c => c.Channel == 0), ch2 = chs.Single(c => c.Channel == 2);
            Assert.Equal(300, ch0.Datas.Count);
            Assert.Equal(300, ch2.Datas.Count);
            // Channel 0 at point 299 is 10 × 299 = 2990 codes on the ±5 V range.
            Assert.Equal(2990 * 5.0 / 32767, ch0.Datas[299], 9);
            Assert.Equal(-299 * 5.0 / 32767, ch2.Datas[299], 9);
            // Bits 0 and 2 select channels 0 and 2.
            Assert.Equal(0x05, board.Register(ADC, 7, 0));
            // This value halves from the 480 seen with one channel.
            Assert.Equal(240, board.Register(ADC, 5, 0));

            Assert.Equal(16383 * Code10V, d.ADCSampleOnce(3, VoltRange.Plus_Minus_10V), 9);
            Assert.Equal(16383 * 2.5 / 32767, d.ADCSampleOnce(3, VoltRange.Plus_Minus_2_5V), 9);

            // The refused rate leaves the board stopped.
            var ex = Assert.Throws<Exception>(() => d.ADCSampleDatas(0, 70000, 240, VoltRange.Plus_Minus_10V));
            Assert.Contains("SampleRate(70000) has to be divisible", ex.Message);
            Assert.Equal(0, board.Register(ADC, 8, 0));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DorteTroDeviceStreamsUntilStopped(bool sync)
        {
            CyUSBDevice usb = Boards.FT8202(sync: sync);
            var d = new DorteTroDevice(usb);
            usb.Board.AnalogInput = (ch, i) => ch == 0 ? i : -i;
            var channels = new List<int> { 0, 1 };

            // Mask 0x03 selects channels 0 and 1.
            Assert.True(d.ADCSampleConfig(0x03, ADCSampleMode.Continue, ADCSignelType.Volt, VoltRange.Plus_Minus_10V, 100000, 0));
            // Any value other than 1 gives the simulated board no point limit, so it streams until
            // it is told to stop.
            Assert.Equal(2, usb.Board.Register(ADC, 3, 0));
            Assert.True(d.ADCSampleStart());

            byte[] buffer = null, datas = null;
            int packets = 2, len = 0;
            // Two packets ask for two 512-byte frames.
            Assert.True(d.DeviceReadBuffer(ref buffer, ref packets));
            d.DeviceParseBuffer(buffer, ref datas, ref len);
            // Each frame carries 480 payload bytes, so two frames give 960.
            Assert.Equal(960, len);
            // With sync, 960 / 4 = 240 tagged samples make 120 per channel; without it, 960 / 2 =
            // 480 samples make 240 per channel.
            List<ChannelDatas> parsed = sync
                ? d.ADCConvertSyncVolts(datas, len / 4, 10)
                : d.ADCConvertAsyncVolts(channels, datas, len / 2, 10);
            int perChannel = sync ? 120 : 240;
            // Channel 1 gives -i, so its last point is -(perChannel - 1) codes.
            Assert.Equal(-(perChannel - 1) * Code10V, parsed[1].Datas[perChannel - 1], 9);

            var read = new List<ChannelDatas>();
            Assert.True(d.DeviceReadData(channels, 480, 10, ref read));
            // The board's per-channel counters carry on between reads, so this read starts at
            // index perChannel.
            Assert.Equal(perChannel * Code10V, read[0].Datas[0], 9);
            Assert.Equal(-perChannel * Code10V, read[1].Datas[0], 9);

            Assert.True(d.ADCSampleStop());
            Assert.Equal(0, usb.Board.Register(ADC, 8, 0));
            packets = 1;
            // After the stop the board has no frames to give, so a read of even one frame fails.
            Assert.False(d.DeviceReadBuffer(ref buffer, ref packets));

            if (!sync)
            {
                d.ADCSampleConfig(0x01, ADCSampleMode.Continue, ADCSignelType.None, VoltRange.Plus_Minus_2_5V, 0, 0);
                Assert.Equal(7, usb.Board.Register(ADC, 4, 0));
                d.ADCSampleStart();
                var single = new List<double>();
#pragma warning disable CS0618
                // The restart cleared the per-channel counters, so channel 0 begins again at 0 and
                // point 239 is 239 codes.
                Assert.True(d.DeviceReadData(ref single, 240, 10));
#pragma warning restore CS0618
                Assert.Equal(239 * Code10V, single[239], 9);
                // Little-endian 16-bit codes 0, 1 and 2 come back as 0, 1 and 2 with a full scale
                // of 32767.
                Assert.Equal(new double[] { 0, 1, 2 }, d.ADCSampleAsyncVolts(new byte[] { 0, 0, 1, 0, 2, 0 }, 3, 32767));
                ushort[] p8 = Boards.Parameters(false);
                p8[12] = 8;
                var d8 = new DorteTroDevice(new CyUSBDevice("Brilano", "FT8202", "A8", 0x04B4, 0x1004, p8, "V1.2"));
                // With 8-bit samples, the bytes 1 and 0xFF read as signed 1 and -1.
                Assert.Equal(new double[] { 1, -1 }, d8.ADCSampleAsyncVolts(new byte[] { 1, 0xFF }, 3, 127));
                d.ADCSampleStop();
            }
        }

        [Fact]
        public void AIChipsGroupEightChannels()
        {
            var d = new DorteTroDevice(Boards.FT8202());
            var channels = new List<int> { 0, 3, 9, 17 };
            // With eight channels per chip, 0 and 3 fall in chip 0, 9 in chip 1 and 17 in chip 2,
            // which makes three chips.
            Assert.Equal(3, d.GetAIChipNumber(channels));
            Assert.Equal(2, d.GetAIChipChannelNumber(channels, 0));
            // No listed channel falls in chip 5.
            Assert.Equal(0, d.GetAIChipChannelNumber(channels, 5));
            Assert.Equal(1, d.GetAIChannelChip(15));
        }

        [Fact]
        public void FT8261SamplesWithAttenuationAndGain()
        {
            CyUSBDevice usb = Boards.FT8261();
            SimulatedBoard board = usb.Board;
            var d = new FT8261Device(usb);
            board.AnalogInput = (ch, i) => ch == 2 ? -0x100000 : 0x100000 + i;
            // The raw code 0x100000 against 0x7FFFFF, scaled by 2.5 and by 5, gives the volts
            // before attenuation and gain.
            const double HalfCode = 2.5 * 0x100000 / 0x7FFFFF * 5;

            List<double> one = d.ADCSampleDatas(1, ADCSampleRate_FT8261.SampleRate_96ksps, 200, ADCAttenuation_FT8261.Attenuation_20dB,
                ADCGain_FT8261.Gain_10dB, ADCHiPass_FT8261.Enable, ADCCoupe_FT8261.AC, ChannelType_Ft8261.Differential);
            Assert.Equal(200, one.Count);
            // Point 0 of channel 1 is 0x100000 + 0; 20 dB of attenuation shows up as a factor of
            // 10.
            Assert.Equal(HalfCode * 10 * FT8261Device.Gain_10dB, one[0], 9);
            Assert.Equal(240, board.Register(ADC, 6, 1));
            Assert.Equal(1, board.Register(ADC, 5, 1));
            Assert.Equal(0, board.Register(ADC, 0x0A, 1));
            Assert.Equal(1, board.Register(ADC, 0x0B, 1));
            Assert.Equal(1, board.Register(ADC, 0x0C, 1));
            Assert.Equal(1, board.Register(ADC, 0x0E, 1));
            Assert.Equal(1, board.Register(ADC, 0x0F, 1));
            // The FT8261 enables channels through a register per channel, so only channel 1 holds
            // 1.
            Assert.Equal(1, board.Register(ADC, 7, 1));
            Assert.Equal(0, board.Register(ADC, 7, 0));

            List<ChannelDatas> two = d.ADCSampleChannels(new List<int> { 0, 2 }, ADCSampleRate_FT8261.SampleRate_48ksps, 240,
                ADCAttenuation_FT8261.Attenuation_0dB, ADCGain_FT8261.Gain_20dB, ADCHiPass_FT8261.Disable, ADCCoupe_FT8261.Direct, ChannelType_Ft8261.Single);
            Assert.Equal(2, two.Count);
            Assert.All(two, c => Assert.Equal(240, c.Datas.Count));
            // Channel 2 holds -0x100000; 0 dB of attenuation leaves only the gain factor.
            Assert.Equal(-HalfCode * FT8261Device.Gain_20dB, two.Single(c => c.Channel == 2).Datas[239], 9);
            Assert.Equal(0, board.Register(ADC, 8, 0));
        }

        [Fact]
        public void FT8261StreamsUntilStopped()
        {
            CyUSBDevice usb = Boards.FT8261();
            var d = new FT8261Device(usb);
            usb.Board.AnalogInput = (ch, i) => ch == 0 ? 1000 * i : -1000 * i;
            // Each sample index adds 1000 codes, which is this many volts before the factor of 10
            // for 20 dB.
            const double Step = 1000 * 2.5 / 0x7FFFFF * 5;

            Assert.True(d.ADCSampleConfig(new List<int> { 0, 1 }, ADCSampleMode.Continue, ADCSampleRate_FT8261.SampleRate_192ksps, 240,
                ADCAttenuation_FT8261.Attenuation_20dB, ADCGain_FT8261.Gain_0dB, ADCHiPass_FT8261.Disable, ADCCoupe_FT8261.Direct, ChannelType_Ft8261.Single));
            // Continue mode writes 2, where the finite capture above wrote 1.
            Assert.Equal(2, usb.Board.Register(ADC, 5, 1));
            Assert.True(d.ADCSampleStart());

            byte[] buffer = null, datas = null;
            int packets = 2, len = 0;
            Assert.True(d.DeviceReadBuffer(ref buffer, ref packets));
            d.DeviceParseBuffer(buffer, ref datas, ref len);
            Assert.Equal(960, len);
            List<ChannelDatas> parsed = d.ADCConvertSyncVolts(datas, len / 4);
            // 960 / 4 = 240 samples give 120 per channel, so the last point of channel 0 is index
            // 119.
            Assert.Equal(119 * Step * 10, parsed[0].Datas[119], 9);

            var read = new List<ChannelDatas>();
            Assert.True(d.DeviceReadData(new List<int> { 0, 1 }, 240, ref read));
            // The second read continues at index 120, where channel 1 is -120 × 1000 codes.
            Assert.Equal(-120 * Step * 10, read.Single(c => c.Channel == 1).Datas[0], 9);

            Assert.True(d.ADCSampleStop());
            packets = 1;
            Assert.False(d.DeviceReadBuffer(ref buffer, ref packets));
        }
    }
}
