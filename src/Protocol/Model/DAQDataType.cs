/*
 * Holds the driver's status codes, a device configuration decoded from a raw DAQParameter, device
 * identity parsed from a comma-separated string, and a port/line pair for digital lines.
 * DAQConfig.Init is the core: it copies counts, expands bitmask fields into the PFIList, ADCRanges
 * and CTRModes lists, sets capability flags and scales frequency and rate fields. The lists start
 * empty and Init only appends to them. DIOPortLine is the element type of PFIList, and its Equals
 * and GetHashCode let lines be compared and looked up by value.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;

namespace BELRENIA.DorteTro.Driver.Protocol.Model
{
    /// <summary>
    /// Zero means success and every error is negative, with codes grouped in blocks: -10xx for
    /// sending, -11xx for receiving and -12xx for returned values, range and offline state.
    /// </summary>
    public class DAQConst
    {
        public  const int SUCCESS = 0;
        public const int ERROR_SEND_TIMEOUT = -1001;
        public const int ERROR_SEND_ECHO = -1002;

        public const int ERROR_RECEIVE_TIMEOUT = -1101;
        public const int ERROR_RECEIVE_HEADER = -1102;
        public const int ERROR_RECEIVE_CHECK = -1103;
        public const int ERROR_NOT_EXPECTED_LENGTH = -1104;

        public const int ERROR_RETURN_INVALID = -1201;
        public const int ERROR_OUTOFRANGE = -1202;
        public const int ERROR_OFFLINE = -1203;
    }
    public class DAQConfig
    {
        public List<DIOPortLine> PFIList = new List<DIOPortLine>();
        public List<VoltRange> ADCRanges = new List<VoltRange>();
        public List<CTMode> CTRModes = new List<CTMode>();

        public int DIOPortNumber { get; set; }
        public double DIOVoltLevel { get; set; }
        public int DACChannels { get; set; }
        public int DACBits { get; set; }
        public double DACResolution { get; set; }
        public int DACMaxUpdateRate { get; set; }
        public double DACMaxVolt { get; set; }
        public int DACFIFO { get; set; }
        public int ADCSingleChannels { get; set; }
        public int ADCDifferentialChannels { get; set; }
        public DAQResolution ADCResolution { get; set; }
        public int ADCSampleRate { get; set; }



        public bool ADCSupportCurrent { get; set; }
        public bool ADCSupportVoltage { get; set; }
        public bool ADCSupportMultiChannel { get; set; }
        public bool ADCSupportSyncSample { get; set; }
        public double ADCFrequency { get; set; }
        public int CTRChannels { get; set; }
        public double CTRResolution { get; set; }
        public int CTRMaxPeriodCount { get; set; }
        public int FGChannels { get; set; }
        public int FGBaseClock { get; set; }
        public int FGDivisors { get; set; }
        public double OSCFrequency { get; set; }

        /// <summary>
        /// Reads every field of p, so p must not be null; the ADCFrequency fallback at the end
        /// depends on OSCFrequency being set first.
        /// </summary>
        public void Init(DAQParameter p)
        {
            this.DIOPortNumber = p.DIOPortNumber;
            // Only code 2 selects 5.0 V; code 1 and any unrecognised code both give 3.3 V.
            if (p.DIOMaxVoltage == 1)
            {
                this.DIOVoltLevel = 3.3;
            }
            else if (p.DIOMaxVoltage == 2)
            {
                this.DIOVoltLevel = 5.0;
            }
            else
            {
                this.DIOVoltLevel = 3.3;
            }

            // Bit k of the mask maps to port k / 8 and line k % 8, starting from the lowest bit.
            // For example, 0x0101 with two ports yields p0.0 and p1.0. Only the first
            // DIOPortNumber * 8 bits are read, and because the shift is unsigned, ports past the
            // fourth see only zeros.
            if (p.DIOPFI != 0)
            {
                uint pfiBits = p.DIOPFI;
                for (int i = 0; i < DIOPortNumber; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        if ((pfiBits & 0x00000001) == 0x00000001)
                        {
                            DIOPortLine line = new DIOPortLine(i, j);
                            PFIList.Add(line);
                        }
                        pfiBits >>= 1;
                    }
                }
            }

            this.DACChannels = p.DACChannels;
            this.DACBits = p.DACResolution;
            // Largest positive code of a signed value with that many bits; for example, 16 bits
            // gives 65536 / 2 - 1 = 32767.
            this.DACResolution = Math.Pow(2, p.DACResolution) / 2 - 1;


            // Scaled by 1000, so a raw value of 100 becomes 100000.
            this.DACMaxUpdateRate = p.DACMaxUpdateRate * 1000;
            this.DACMaxVolt = p.DACMaxVolt;
            this.DACFIFO = p.DACFIFO;

            this.ADCSingleChannels = p.ADCSingleChannels;
            this.ADCDifferentialChannels = p.ADCDifferentialChannels;
            // The raw value is cast without a check, so numbers that DAQResolution does not define
            // pass through unchanged.
            this.ADCResolution = (DAQResolution)p.ADCResolution;
            this.ADCSampleRate = p.ADCSampleRate * 1000;

            // Only the low seven bits are read; bit i adds VoltRange i, so 0x0005 adds ranges 0
            // and 2 in that order.
            UInt16 rangeBits = p.ADCRange;
            for (int i = 0; i < 7; i++)
            {
                if ((rangeBits & 0x0001) == 0x0001)
                {
                    this.ADCRanges.Add((VoltRange)i);
                }
                rangeBits >>= 1;
            }
            // Each capability flag is tested on its own, and any nonzero overlap with the mask
            // sets it to true.
            if ((p.ADCCFG & (ushort)ADCCFG.CurrentSignal) > 0)
            {
                this.ADCSupportCurrent = true;
            }
            else
            {
                this.ADCSupportCurrent = false;
            }

            if ((p.ADCCFG & (ushort)ADCCFG.VoltateSignal) > 0)
            {
                this.ADCSupportVoltage = true;
            }
            else
            {
                this.ADCSupportVoltage = false;
            }

            if ((p.ADCCFG & (ushort)ADCCFG.MultiChannelSample) > 0)
            {
                this.ADCSupportMultiChannel = true;
            }
            else
            {
                this.ADCSupportMultiChannel = false;
            }

            if ((p.ADCCFG & (ushort)ADCCFG.SyncSample) > 0)
            {
                this.ADCSupportSyncSample = true;
            }
            else
            {
                this.ADCSupportSyncSample = false;
            }

            // Scaled by one million; for example, 48 becomes 48000000.
            this.ADCFrequency = p.ADCFrequency * 1000000;

            this.CTRChannels = p.CTChannels;
            this.CTRResolution = p.CTResolution;

            // Modes are checked in a fixed order (Edge, Cycle, positive pulse width, negative
            // pulse width), so CTRModes follows that order whatever the bit positions are.
            if (((ushort)CounterMode.Edge & p.CTMode) > 0)
            {
                this.CTRModes.Add(CTMode.Edge);
            }

            if (((ushort)CounterMode.Cycle & p.CTMode) > 0)
            {
                this.CTRModes.Add(CTMode.Cycle);
            }

            if (((ushort)CounterMode.PositivePulseWidth & p.CTMode) > 0)
            {
                this.CTRModes.Add(CTMode.PositivePulseWidth);
            }
            if (((ushort)CounterMode.NegativePulseWidth & p.CTMode) > 0)
            {
                this.CTRModes.Add(CTMode.NegativePulseWidth);
            }
            this.CTRMaxPeriodCount = p.CTPeriodCount;
            this.FGChannels = p.FGChannels;
            this.FGBaseClock = p.FGBaseClocks;
            this.FGDivisors = p.FGDivisors;
            this.OSCFrequency = p.OSCFrequency * 1000000;

            // A zero ADC frequency falls back to the oscillator frequency already scaled above.
            if (this.ADCFrequency == 0)
            {
                this.ADCFrequency = this.OSCFrequency;
            }

        }

        /// <summary>
        /// Returns the half-span in volts; any range not listed gives 10.
        /// </summary>
        public static double VoltRangeToDouble(VoltRange range)
        {
            if (range == VoltRange.Plus_Minus_100mV)
            {
                return 0.1;
            }
            else if (range == VoltRange.Plus_Minus_200mV)
            {
                return 0.2;
            }
            else if (range == VoltRange.Plus_Minus_500mV)
            {
                return 0.5;
            }
            else if (range == VoltRange.Plus_Minus_1V)
            {
                return 1.0;
            }
            else if (range == VoltRange.Plus_Minus_2V)
            {
                return 2.0;
            }
            else if (range == VoltRange.Plus_Minus_5V)
            {
                return 5.0;
            }
            else if (range == VoltRange.Plus_Minus_2_5V)
            {
                return 2.5;
            }
            return 10;
        }
    }

    /// <summary>
    /// Parses "manufacturer,model,serial,version" from the first four comma-separated fields and
    /// ignores any extras. A null or empty string, or fewer than four fields, leaves all four
    /// fields null.
    /// </summary>
    public class DAQDeviceInfo
    {
        public string manufactor;
        public string model;
        public string serialNumber;
        public string version;

        public DAQDeviceInfo(string info)
        {
            if (!string.IsNullOrEmpty(info))
            {
                string[] infos = info.Split(',');
                if (infos.Length >= 4)
                {
                    this.manufactor = infos[0];
                    this.model = infos[1];
                    this.serialNumber = infos[2];
                    this.version = infos[3];
                }
            }
        }

        /// <summary>
        /// The serial number is left out, and null fields print as empty text because string
        /// concatenation treats null as empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Manufactor: " + manufactor + "\r\n");
            builder.Append("Model: " + model + "\r\n");
            builder.Append("Version: " + version);
            return builder.ToString();
        }
    }


    public class DIOPortLine
    {
        public int Port { get; set; }
        public int Line { get; set; }

        /// <summary>
        /// Leaves Port and Line at 0, which is line p0.0.
        /// </summary>
        public DIOPortLine()
        {

        }
        public DIOPortLine(int port, int line)
        {
            this.Port = port;
            this.Line = line;
        }
        /// <summary>
        /// Two lines are equal when both Port and Line match; null or any other type gives false.
        /// </summary>
        public override bool Equals(Object obj)
        {
            DIOPortLine port2 = obj as DIOPortLine;
            if (port2 != null && this.Port == port2.Port && this.Line == port2.Line)
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return string.Format("p{0}.{1}", Port, Line);
        }

        public override int GetHashCode()
        {
            return Port * 8 + Line;
        }
    }
}
