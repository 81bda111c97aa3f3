/*
 * Checks analog output on both device classes by decoding what the simulated board received.
 * Volts16 and Volts24 turn the stored wave bytes back into volts, so each generated wave can be
 * compared with its formula point by point. Register reads check the mode, the divider or rate
 * index, the range and whether output started. A final test passes bad arguments, expects the
 * exact exception messages, and checks that no output started.
 */
using System;
using BELRENIA.DorteTro.Driver.Device;
using BELRENIA.DorteTro.Driver.Protocol.FT8261.Model;
using BELRENIA.DorteTro.Driver.Protocol.Model;
using CyUSB;
using Xunit;

namespace BELRENIA.DorteTro.Driver.Tests
{
    public class AnalogOutputTests
    {
        private const byte DAC = 2;

        /// <summary>Board wave bytes as volts: 16-bit codes against fullScale.</summary>
        private static double[] Volts16(byte[] bytes, double fullScale)
        {
            double[] v = new double[bytes.Length / 2];
            for (int i = 0; i < v.Length; i++)
            {
                // Little-endian signed 16-bit code, where code 32767 gives fullScale.
                v[i] = BitConverter.ToInt16(bytes, 2 * i) * fullScale / 32767;
            }
            return v;
        }

        /// <summary>Board wave bytes as volts: 24-bit codes against fullScale.</summary>
        private static double[] Volts24(byte[] bytes, double fullScale)
        {
            double[] v = new double[bytes.Length / 3];
            for (int i = 0; i < v.Length; i++)
            {
                // Three little-endian bytes are moved up by 8 and arithmetically shifted back,
                // which sign-extends bit 23; bytes FF FF FF give -1.
                int code = (bytes[3 * i] | bytes[3 * i + 1] << 8 | bytes[3 * i + 2] << 16) << 8 >> 8;
                v[i] = code * fullScale / 8388607;
            }
            return v;
        }

        [Fact]
        public void DorteTroDeviceGeneratesEachWave()
        {
            CyUSBDevice usb = Boards.FT8202();
            SimulatedBoard board = usb.Board;
            var d = new DorteTroDevice(usb);

            d.DACGenerateDC(1, 5.0);
            Assert.Equal(0, board.Register(DAC, 1, 1));
            // The code for 5 V, half of the 10 V scale.
            Assert.Equal(16384, board.Register(DAC, 2, 1));
            Assert.True(board.IsStarted(1));

            d.DACGenerateSine(0, 1000, 2.0, 500000);
            double[] sine = Volts16(board.Wave(0), 10);
            // 500000 S/s / 1000 Hz gives 500 points per period, each 2 bytes.
            Assert.Equal(500, sine.Length);
            for (int i = 0; i < sine.Length; i++)
            {
                Assert.Equal(2.0 * Math.Sin(2 * Math.PI * i / 500), sine[i], 0.001);
            }
            Assert.Equal(1, board.Register(DAC, 1, 0));
            // 50e6 / 100 / 500 points gives 1000 Hz.
            Assert.Equal(100, board.Register(DAC, 3, 0));
            Assert.True(board.IsStarted(0));
            // 100000 / 1500 Hz is 66.7: the divider must be for the 66 points loaded.
            d.DACGenerateSine(0, 1500, 1.0, 100000);
            // For example, 50e6 / 505 / 66 ≈ 1500.2 Hz. Wave length is in bytes, so it is halved.
            // The simulated board appends loaded bytes until a stop clears them, so the 66-point
            // length also shows the old 500-point wave was dropped.
            Assert.Equal(1500, 50e6 / board.Register(DAC, 3, 0).Value / (board.Wave(0).Length / 2), 1.5);

            d.DACGenerateTriangle(0, 1000, 3.0, 100000);
            double[] triangle = Volts16(board.Wave(0), 10);
            // 100000 / 1000 gives 100 points.
            Assert.Equal(100, triangle.Length);
            Assert.Equal(-3.0, triangle[0], 0.001);
            Assert.Equal(0.0, triangle[25], 0.001);
            // The triangle rises from -3 V at point 0, through 0 V at point 25, to +3 V at point
            // 50.
            Assert.Equal(3.0, triangle[50], 0.001);
            // 50e6 / 500 / 100 points gives 1000 Hz.
            Assert.Equal(500, board.Register(DAC, 3, 0));

            d.DACGenerateSquare(0, 1.0, 1000, 100000, 0.5, 0.25);
            double[] square = Volts16(board.Wave(0), 10);
            // The offset 0.5 moves ±1 V to 1.5 V and -0.5 V. With a duty of 0.25 over 100 points,
            // points 0 to 24 are high and 25 onward are low.
            Assert.Equal(1.5, square[24], 0.001);
            Assert.Equal(-0.5, square[25], 0.001);

            d.DACGenerateCustom(1, 1000, new[] { 0.0, 1.0, -1.0, 2.5 });
            Assert.Equal(new[] { 0.0, 1.0, -1.0, 2.5 }, Volts16(board.Wave(1), 10), new Comparer(3));
            // 50e6 / 12500 / 4 points gives 1000 Hz.
            Assert.Equal(12500, board.Register(DAC, 3, 1));
            Assert.True(board.IsStarted(1));

            d.DACStopOutput(1);
            Assert.False(board.IsStarted(1));
            // A stop removes the channel's wave from the simulated board.
            Assert.Empty(board.Wave(1));
        }

        [Fact]
        public void FT8261DeviceGeneratesEachWaveInItsRange()
        {
            CyUSBDevice usb = Boards.FT8261();
            SimulatedBoard board = usb.Board;
            var d = new FT8261Device(usb);

            d.DACGenerateDC(0, 1.0, DACRangeType_FT8261.Vpp_2V);
            // This is about 1 / (2.028 × 1.03) × 8388607, the same full scale Volts24 uses for
            // Vpp_2V below.
            Assert.Equal(4015916, board.Register(DAC, 2, 0));
            Assert.True(board.IsStarted(0));
            d.DACChannelType(1, ChannelType_Ft8261.Differential);
            Assert.Equal(1, board.Register(DAC, 5, 1));
            d.DACRange(1, DACRangeType_FT8261.Vpp_20V);
            Assert.Equal(2, board.Register(DAC, 6, 1));

            d.DACGenerateSine(1, 1000, 1.0, DACRangeType_FT8261.Vpp_2V, ADCSampleRate_FT8261.SampleRate_192ksps);
            double[] sine = Volts24(board.Wave(1), 2.028 * 1.03);
            // 192 kS/s / 1000 Hz gives 192 points; the sine peaks at a quarter of them, point 48.
            Assert.Equal(192, sine.Length);
            Assert.Equal(1.0, sine[48], 0.0001);
            Assert.Equal(1, board.Register(DAC, 1, 1));
            // For this board the rate goes to register 3 as an index, not as a divider: 192 kS/s
            // gives 2 here and 48 kS/s gives 0 below.
            Assert.Equal(2, board.Register(DAC, 3, 1));
            Assert.Equal(ADCSampleRate_FT8261.SampleRate_192ksps, d.DACSampleRateIndex);
            Assert.True(board.IsStarted(1));

            d.DACGenerateTriangle(1, 1000, 0.5, DACRangeType_FT8261.Vpp_2V, ADCSampleRate_FT8261.SampleRate_48ksps);
            double[] triangle = Volts24(board.Wave(1), 2.028 * 1.03);
            Assert.Equal(48, triangle.Length);
            Assert.Equal(0.5, triangle[24], 0.0001);
            Assert.Equal(0, board.Register(DAC, 3, 1));

            d.DACGenerateSquare(1, 5.0, DACRangeType_FT8261.Vpp_20V, 1000, ADCSampleRate_FT8261.SampleRate_96ksps, 0, 0.5);
            double[] square = Volts24(board.Wave(1), 20.28 * 1.03);
            // 96 kS/s / 1000 Hz gives 96 points; a duty of 0.5 keeps points 0 to 47 high and 48
            // onward low.
            Assert.Equal(5.0, square[47], 0.0001);
            Assert.Equal(-5.0, square[48], 0.0001);

            double[] custom = { 0.05, -0.05, 0.1 };
            d.DACGenerateCustom(1, ADCSampleRate_FT8261.SampleRate_48ksps, custom, DACRangeType_FT8261.Vpp_200mV);
            // Loading the same wave twice checks that the second load replaces the first rather
            // than appending to it.
            d.DACGenerateCustom(1, ADCSampleRate_FT8261.SampleRate_48ksps, custom, DACRangeType_FT8261.Vpp_200mV);
            Assert.Equal(new[] { 0.05, -0.05, 0.1 }, Volts24(board.Wave(1), 0.2028 * 1.03), new Comparer(5));

            d.DACStopOutput(1);
            Assert.False(board.IsStarted(1));
        }

        [Fact]
        public void OutputRefusesBadArgumentsAndStartsNothing()
        {
            CyUSBDevice usb = Boards.FT8202(), usb61 = Boards.FT8261();
            var d = new DorteTroDevice(usb);
            var f = new FT8261Device(usb61);

            Refused("Channel number out of range [0 - 1].", () => d.DACGenerateDC(2, 1.0));
            Refused("Voltage out of range [0 - 10].", () => d.DACGenerateDC(0, 10.5));
            Refused("Amplitude greater than maximum output voltage 10.", () => d.DACGenerateSine(0, 1000, 11, 100000));
            Refused("Parameter error: Sample rate can not greater than 1000000.", () => d.DACGenerateTriangle(0, 1000, 1, 2000000));
            Refused("Parameter error: Sample rate is too large for frequency.", () => d.DACGenerateSine(0, 100, 1, 1000000));
            Refused("Parameter error: frequency out of range [1,10000].", () => d.DACGenerateSquare(0, 1, 0.5, 100000));
            Refused("Parameter error: duty ratio out of range [0,1].", () => d.DACGenerateSquare(0, 1, 1000, 100000, 0, 1.5));
            Refused("Wave length count not greater than 4096.", () => d.DACGenerateCustom(0, 10, new double[5000]));
            Refused("Max value or min value out of range [-10, 10].", () => d.DACGenerateCustom(0, 1000, new[] { 0, 10.5 }));

            Refused("Voltage out of range [0 - 10].", () => f.DACGenerateDC(0, 10.5, DACRangeType_FT8261.Vpp_20V));
            Refused("Parameter error: Sample rate is too large for frequency.",
                () => f.DACGenerateSine(0, 10, 1, DACRangeType_FT8261.Vpp_2V, ADCSampleRate_FT8261.SampleRate_192ksps));
            Refused("Parameter error: duty ratio out of range [0,1].",
                () => f.DACGenerateSquare(0, 1, DACRangeType_FT8261.Vpp_2V, 1000, ADCSampleRate_FT8261.SampleRate_48ksps, 0, -0.1));
            Refused("Max value or min value out of range [-10, 10].",
                () => f.DACGenerateCustom(0, ADCSampleRate_FT8261.SampleRate_48ksps, new[] { -10.5 }, DACRangeType_FT8261.Vpp_20V));

            foreach (SimulatedBoard board in new[] { usb.Board, usb61.Board })
            {
                // DAC register 4 never being written shows that no refused call started or stopped
                // an output.
                Assert.Null(board.Register(DAC, 4, 0));
                Assert.Empty(board.Wave(0));
            }
        }

        private static void Refused(string message, Action call)
        {
            // xUnit's Assert.Throws matches the exact type, so the driver must throw a plain
            // Exception.
            Assert.Equal(message, Assert.Throws<Exception>(call).Message);
        }

        private class Comparer : System.Collections.Generic.IEqualityComparer<double>
        {
            private readonly double tolerance;

            public Comparer(int digits)
            {
                // For example, 3 digits give a tolerance of 0.001.
                tolerance = Math.Pow(10, -digits);
            }

            public bool Equals(double x, double y)
            {
                return Math.Abs(x - y) < tolerance;
            }

            public int GetHashCode(double obj)
            {
                // A constant hash keeps values that are within the tolerance from being separated
                // by their hash, so Equals alone decides.
                return 0;
            }
        }
    }
}
