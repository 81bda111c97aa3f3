using System;
using CyUSB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BELRENIA.DorteTro.Driver.Tests
{
    /// <summary>
    /// Simulated boards for the tests, built from DAQParameter words in order.
    /// </summary>
    internal static class Boards
    {
        /// <summary>
        /// Two DIO ports with PFI lines p0.0 and p1.0, two 16-bit ±10 V DAC channels at up to
        /// 1 MS/s, four 16-bit ADC channels at 48 MHz (sync when sync is true), two counters and a
        /// 50 MHz oscillator.
        /// </summary>
        public static ushort[] Parameters(bool sync)
        {
            ushort[] p = new ushort[41];
            p[0] = 2;                          // DIOPortNumber
            p[1] = 2;                          // DIOMaxVoltage: 5 V
            p[2] = 0x0101;                     // DIOPFI
            p[4] = 2;                          // DACChannels
            p[5] = 16;                         // DACResolution
            p[6] = 1000;                       // DACMaxUpdateRate, kS/s
            p[7] = 10;                         // DACMaxVolt
            p[8] = 4096;                       // DACFIFO
            p[10] = 4;                         // ADCSingleChannels
            p[11] = 2;                         // ADCDifferentialChannels
            p[12] = 16;                        // ADCResolution
            p[13] = 1000;                      // ADCSampleRate, kS/s
            p[14] = 0x7F;                      // ADCRange
            p[15] = (ushort)(sync ? 0x0F : 0x07); // ADCCFG
            p[16] = 48;                        // ADCFrequency, MHz
            p[18] = 2;                         // CTChannels
            p[19] = 32;                        // CTResolution
            p[20] = 0x0F;                      // CTMode
            p[21] = 1000;                      // CTPeriodCount
            p[26] = 50;                        // OSCFrequency, MHz
            return p;
        }

        public static CyUSBDevice FT8202(string serial = "A0001", bool sync = true)
        {
            return new CyUSBDevice("Brilano", "FT8202", serial, 0x04B4, 0x1004, Parameters(sync), "V1.2");
        }

        public static CyUSBDevice FT8261(string serial = "B0001")
        {
            return new CyUSBDevice("Brilano", "FT8261", serial, 0x04B4, 0x1005, Parameters(true), "V2.0");
        }
    }
}
