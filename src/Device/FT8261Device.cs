/*
 * Wraps an FT8261Driver for one USB data acquisition device and exposes digital I/O, PFI pulse
 * output, analog sampling, analog waveform and DC output, and counter measurements. The
 * constructor reads the device configuration and info and marks the device ready, and Initialize
 * stops outputs and resets DIO. Most public operations first check that ready flag and hold
 * objLock, so multi-step driver command sequences from different threads do not interleave.
 * Sampling methods configure channels, start the ADC, receive raw bytes and turn them into volts
 * with ADCConvertSyncVolts. Its scale depends on the Attenuation and Gain fields set by the last
 * sampling configuration. Driver commands return 0 on success; other codes become exceptions or a
 * false return.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyUSB;
using BELRENIA.DorteTro.Driver.Model;
using BELRENIA.DorteTro.Driver.Protocol.FT8261;
using BELRENIA.DorteTro.Driver.Protocol.FT8261.Model;
using BELRENIA.DorteTro.Driver.Protocol.Model;
using BELRENIA.DorteTro.Driver.Utils;

namespace BELRENIA.DorteTro.Driver.Device
{
    /// <summary>
    /// Holds mutable state shared by all callers of one instance: the ready flag, the Attenuation
    /// and Gain factors used by sample conversion, and the last DAC update-rate index. Methods that
    /// change hardware state run under objLock. ADCConvertSyncVolts and DeviceParseBuffer run
    /// without it.
    /// </summary>
    public class FT8261Device : DAQDevice
    {
        /// <summary>
        /// Filled once in the constructor from the driver. Its channel counts, DIO port count, PFI
        /// list, DAC limits, FIFO size and oscillator frequency bound every range check below.
        /// </summary>
        private DAQConfig _config;
        private DAQDeviceInfo _deviceInfo;
        private FT8261Driver _driver;
        /// <summary>
        /// Set true at the end of the constructor. Set false at the start of Initialize and left
        /// false if Initialize fails. Every guarded method throws "DAQ Device is not ready" while
        /// it is false.
        /// </summary>
        private bool isReady;
        /// <summary>
        /// Volts assigned to the positive full-scale ADC code 0x7FFFFF in ADCConvertSyncVolts,
        /// before the attenuation, gain and ConstGain factors are applied.
        /// </summary>
        public const double Amplitude = 2.5;
        /// <summary>
        /// Copied into the Gain field by SetGain and multiplied into every converted sample. A
        /// higher gain setting therefore gives a smaller factor: at Gain_20dB each reading is
        /// multiplied by 0.1.
        /// </summary>
        public const double Gain_10dB = 0.316227766016838;
        public const double Gain_20dB = 0.1;
        public const double Gain_30dB = 0.0316227766016838;
        /// <summary>
        /// Every DAC output value is divided by this before it is encoded. For example, a requested
        /// 2.06 V is sent as the code for 2.06 / 1.03 = 2.0 V. DC, sine, triangle, square and
        /// custom output all apply it.
        /// </summary>
        public const double DACCalibration = 1.03;
        /// <summary>
        /// Fixed factor applied to every converted sample. With Attenuation and Gain both 1, the
        /// positive full-scale code gives 2.5 × 5 = 12.5.
        /// </summary>
        private const double ConstGain = 5;

        public DAQConfig Config
        {
            get
            {
                return _config;
            }
        }

        public DAQDeviceInfo DeviceInfo
        {
            get
            {
                return _deviceInfo;
            }
        }




        /// <summary>
        /// Guards every multi-command driver sequence. C# lock is reentrant for the same thread, so
        /// DACGenerateDC can call DACStopOutput while already holding it without deadlocking.
        /// </summary>
        private object objLock = new object();

        /// <summary>
        /// Either 1 or 10, set by SetAttenuation during sampling configuration. It persists across
        /// calls, so any later ADCConvertSyncVolts call uses the value from the most recent
        /// configuration, not the one active when its buffer was captured.
        /// </summary>
        private double Attenuation = 1;

        /// <summary>
        /// Either 1 or one of the Gain_ constants, set by SetGain during sampling configuration. It
        /// persists until the next configuration and is read without the lock by
        /// ADCConvertSyncVolts.
        /// </summary>
        private double Gain = 1;
        /// <summary>
        /// Both driver queries must return 0, or the constructor throws and no device object is
        /// produced. The configured ADC range list is replaced by a single ±10 V entry, whatever
        /// the device reported. isReady becomes true here, so guarded methods work even before
        /// Initialize is called.
        /// </summary>
        public FT8261Device(CyUSBDevice usbDev) : base(usbDev)
        {
            _driver = new FT8261Driver(usbDev);
            DAQConfig config = null;
            if (_driver.GetDeviceConfig(out config) == 0)
            {
                _config = config;
                //填补FT8261配置信息不完整的部分
                _config.ADCRanges.Clear();
                _config.ADCRanges.Add(VoltRange.Plus_Minus_10V);
            }
            else
            {
                throw new Exception("[Error]Can not Get DAQ(" + _id + ") Config Info");
            }

            string devInfo = null;
            if (_driver.GetDeviceInfo(out devInfo) == 0)
            {
                _deviceInfo = new DAQDeviceInfo(devInfo);
            }
            else
            {
                throw new Exception("[Error]Can not Get DAQ(" + _id + ") Device Info");
            }

            isReady = true;
        }

        /// <summary>
        /// Maps a rate index to samples per second. Any value other than the 96 and 192 ksps
        /// members, including the 48 ksps member, yields 48000. The waveform generators use the
        /// result to size one period, and MeasureSignalSNR passes it to the SNR analysis.
        /// </summary>
        public static int GetSampleRate(ADCSampleRate_FT8261 sampleRate)
        {
            if (sampleRate == ADCSampleRate_FT8261.SampleRate_96ksps)
            {
                return 96000;
            }
            else if (sampleRate == ADCSampleRate_FT8261.SampleRate_192ksps)
            {
                return 192000;
            }
            else
            {
                return 48000;
            }
        }

        /// <summary>
        /// Returns the full-scale divisor used when encoding DAC values, in DACGenerateDC and as
        /// the scale passed to WaveUtils.DoubleToInt24. Any range not listed falls back to 20.28,
        /// the same as Vpp_20V.
        /// </summary>
        public static double GetVoltage(DACRangeType_FT8261 range )
        {
            switch (range)
            {
                case DACRangeType_FT8261.Vpp_200mV:
                    return 0.2028;
                case DACRangeType_FT8261.Vpp_2V:
                    return 2.028;
                case DACRangeType_FT8261.Vpp_20V:
                    return 20.28;
                default:
                    return 20.28;
            }
        }

        /// <summary>
        /// Records the rate index most recently accepted by DACWaveConfig. DACGenerateDC does not
        /// change it.
        /// </summary>
        public ADCSampleRate_FT8261
            DACSampleRateIndex
        {
            get; set;
        }


        /// <summary>
        /// Updates only the Gain field used by conversion. The hardware gain is sent separately
        /// through _driver.SetADCGain. A value not matched by any case leaves the previous Gain in
        /// place.
        /// </summary>
        private void SetGain(ADCGain_FT8261 gain)
        {
            switch (gain)
            {
                case ADCGain_FT8261.Gain_0dB:
                    Gain = 1;
                    break;
                case ADCGain_FT8261.Gain_10dB:
                    Gain = Gain_10dB;
                    break;
                case ADCGain_FT8261.Gain_20dB:
                    Gain = Gain_20dB;
                    break;
                case ADCGain_FT8261.Gain_30dB:
                    Gain = Gain_30dB;
                    break;
            }
        }

        /// <summary>
        /// Attenuation_20dB sets a factor of 10, so converted readings are scaled up tenfold.
        /// Attenuation_0dB sets 1. Any other value leaves the previous factor unchanged.
        /// </summary>
        private void SetAttenuation(ADCAttenuation_FT8261 attenuation)
        {
            switch (attenuation)
            {
                case ADCAttenuation_FT8261.Attenuation_20dB:
                    Attenuation = 10;
                    break;
                case ADCAttenuation_FT8261.Attenuation_0dB:
                    Attenuation = 1;
                    break;
            }
        }

        /// <summary>
        /// Stops ADC acquisition, all DAC channels, all counters and every listed PFI line, then
        /// drives every DIO port to state 0 and switches it to input. Each command's return code is
        /// added to ret, and a nonzero total throws. Any exception is caught and turned into a
        /// false result. After a failure the device stays not ready until a later Initialize
        /// succeeds.
        /// </summary>
        public bool Initialize()
        {
            isReady = false;
            // Clearing isReady first makes guarded calls that begin while the reset runs fail with
            // "not ready". Initialize itself takes no lock.
            if (_driver == null || UsbDev == null || Config == null)
            {
                return false;
            }
            try
            {
                // The ADC stop is not part of the ret sum. A failure there only shows up if the
                // driver throws.
                _driver.ADCStopClearBuffer();
                int ret = 0;

                //DA Stop
                for (int i = 0; i < Config.DACChannels; i++)
                {
                    ret += _driver.SetDACStart(i, Startup.Stop);
                }
                //CT Stop
                for (int i = 0; i < Config.CTRChannels; i++)
                {
                    ret += _driver.SetCTStart(i, Startup.Stop);
                }
                //DIO State 0
                for (int p = 0; p < Config.DIOPortNumber; p++)
                {
                    // Port state is written as 0 before the direction changes to input. 0xff is
                    // the value this method labels "Direction In", and DIOReadPort uses the same
                    // value before reading.
                    ret += _driver.SetDIOState(p, 0);
                }
                //DIO Direction In
                for (int p = 0; p < Config.DIOPortNumber; p++)
                {
                    ret += _driver.SetDIODirection(p, 0xff);
                }
                //PFI Stop
                if (Config.PFIList != null)
                {
                    foreach (DIOPortLine line in Config.PFIList)
                    {
                        ret += _driver.SetPFIStart(line.Port, line.Line, Startup.Stop);
                    }
                }

                // ret is a sum of return codes, so it is nonzero when at least one command
                // reported a code other than 0.
                if (ret != 0)
                {
                    throw new Exception(string.Format("DAQ Initialize Faild: {0}", ret));
                }
                isReady = true;

            }
            catch
            {
                // Any exception lands here, including the one thrown just above for a nonzero ret.
                // The caller sees only false, with no code or message.
                isReady = false;
            }
            return isReady;
        }




        /// <summary>
        /// the device is Ready
        /// </summary>
        public bool IsDeviceReady
        {
            get
            {
                return isReady;
            }
        }

        /// <summary>
        /// set Xfer Timeout
        /// </summary>
        /// <param name="timeoutMs"></param>
        public void SetXferTimeout(uint timeoutMs)
        {
            // Requires the ready flag but takes no lock, so the timeout can change while another
            // thread is in the middle of a transfer.
            if (!IsDeviceReady)
            {
                throw new Exception("DAQ Device is not ready");
            }
            try
            {
                // CyUSB endpoint TimeOut is in milliseconds and applies to later transfers on this
                // bulk-in endpoint.
                UsbDev.BulkInEndPt.TimeOut = timeoutMs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// set port direction
        /// </summary>
        /// <param name="port"></param>
        /// <param name="direction"></param>
        public void DIOSetPortDirection(int port, int direction)
        {
            // direction is passed to the driver unchanged as a whole-port value. In this class
            // 0xff is used for input (Initialize, DIOReadPort) and 0 before writing outputs
            // (DIOWritePort). Valid ports are 0 to DIOPortNumber - 1; with two ports, only 0 and 1
            // pass.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                // If DIOPortNumber is 0, every port fails this check and the message reads "[0 -
                // -1]". The same check appears in every port method below.
                if (port < 0 || port > Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", Config.DIOPortNumber - 1));
                }
                try
                {
                    int ret = 0;
                    ret = _driver.SetDIODirection(port, direction);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set DIO direction error: {0}", ret));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// set port line direction
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="direction"></param>
        public void DIOSetPortLineDirection(int port, int line, DIODirection direction)
        {
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", Config.DIOPortNumber - 1));
                }
                // Each port has eight lines, 0 to 7. Every line-level method applies this same
                // bound.
                if (line < 0 || line > 7)
                {
                    throw new Exception("Line number out of range [0 - 7].");
                }
                try
                {
                    int ret = 0;
                    // Changes one line's direction without touching the port's other lines or any
                    // line state.
                    ret = _driver.SetDIOLineDirection(port, line, direction);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set DIO direction error: {0}", ret));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }

        /// <summary>
        /// get port value
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public int DIOGetPortValue(int port)
        {
            // Reads the port state without changing its direction, unlike DIOReadPort, which first
            // forces the whole port to input.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", Config.DIOPortNumber - 1));
                }
                try
                {
                    int ret = 0;
                    int buf = 0;
                    ret = _driver.GetDIOState(port, ref buf);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Get DIO state error: {0}", ret));
                    }
                    return buf;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// get port line value
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public DIOLevel DIOGetPortLineValue(int port, int line)
        {
            // Reads one line without changing its direction. buf starts as Low but is returned
            // only after the driver reports success.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", Config.DIOPortNumber - 1));
                }
                if (line < 0 || line > 7)
                {
                    throw new Exception("Line number out of range [0 - 7].");
                }
                try
                {
                    int ret = 0;
                    DIOLevel buf = DIOLevel.Low;
                    ret = _driver.GetDIOLineState(port, line, ref buf);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Get DIO state error: {0}", ret));
                    }
                    return buf;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// set port value
        /// </summary>
        /// <param name="port"></param>
        /// <param name="value"></param>
        public void DIOSetPortValue(int port, int value)
        {
            // Sends the port value without setting direction. Whether lines configured as input
            // show the value depends on the device.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", Config.DIOPortNumber - 1));
                }
                try
                {
                    int ret = 0;
                    ret = _driver.SetDIOState(port, value);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set DIO state error: {0}", ret));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// set port line value
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="level"></param>
        public void DIOSetPortLineValue(int port, int line, DIOLevel level)
        {
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", Config.DIOPortNumber - 1));
                }
                if (line < 0 || line > 7)
                {
                    throw new Exception("Line number out of range [0 - 7].");
                }
                try
                {
                    int ret = 0;
                    ret = _driver.SetDIOLineState(port, line, level);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set DIO state error: {0}", ret));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// write port line
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="level"></param>
        public void DIOWritePortLine(int port, int line, DIOLevel level)
        {
            // Forces the line to output, then writes the level. If the direction command succeeds
            // but the state command fails, the line is left as an output with its previous level.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", Config.DIOPortNumber - 1));
                }
                if (line < 0 || line > 7)
                {
                    throw new Exception("Line number out of range [0 - 7].");
                }
                try
                {
                    int ret = 0;
                    ret = _driver.SetDIOLineDirection(port, line, DIODirection.Out);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set DIO direction error: {0}", ret));
                    }
                    ret = _driver.SetDIOLineState(port, line, level);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set DIO state error: {0}", ret));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Read port line value
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public DIOLevel DIOReadPortLine(int port, int line)
        {
            // Forces the line to input before reading it, so a line that was driving an output
            // stops driving it after this call.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", Config.DIOPortNumber - 1));
                }
                if (line < 0 || line > 7)
                {
                    throw new Exception("Line number out of range [0 - 7].");
                }
                try
                {
                    int ret = 0;
                    ret = _driver.SetDIOLineDirection(port, line, DIODirection.In);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set DIO direction error: {0}", ret));
                    }
                    DIOLevel data = DIOLevel.Low;
                    ret = _driver.GetDIOLineState(port, line, ref data);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Get DIO state error: {0}", ret));
                    }
                    return data;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Write port
        /// </summary>
        /// <param name="port"></param>
        /// <param name="value"></param>
        public void DIOWritePort(int port, int value)
        {
            // Sets the whole port to direction 0 (output, as used here), then writes value. The
            // order ensures the value is applied to output lines.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", Config.DIOPortNumber - 1));
                }
                try
                {
                    int ret = 0;
                    ret = _driver.SetDIODirection(port, 0);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set DIO direction error: {0}", ret));
                    }
                    ret = _driver.SetDIOState(port, value);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set DIO state error: {0}", ret));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Read port
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public int DIOReadPort(int port)
        {
            // Sets the whole port to 0xff (input) before reading. Any port lines that were outputs
            // stop driving them.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", Config.DIOPortNumber - 1));
                }
                try
                {
                    int ret = 0;
                    ret = _driver.SetDIODirection(port, 0xff);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set DIO direction error: {0}", ret));
                    }
                    int data = 0;

                    ret = _driver.GetDIOState(port, ref data);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Get DIO state error: {0}", ret));
                    }
                    return data;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Frequency signal pro-duty rate
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="duty"></param>
        public void PFISetDutyRate(int port, int line, int duty)
        {
            // Accepts only port/line pairs found in Config.PFIList. duty goes to the driver as a
            // raw integer. PFIStartSquare computes it in the same units as the period sent by
            // SetPFIFrequency, so it is not a fraction.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                bool ret = false;
                DIOPortLine temp = new DIOPortLine(port, line);
                // Linear search comparing each configured PFI entry with temp through
                // DIOPortLine.Equals. The check runs before any driver command is sent.
                foreach (DIOPortLine item in Config.PFIList)
                {
                    if (temp.Equals(item))
                    {
                        ret = true;
                        break;
                    }
                }
                if (!ret)
                {
                    throw new Exception(string.Format("[Error] P{0}.{1} is not PFI", port, line));
                }
                try
                {
                    int retCode = 0;
                    retCode = _driver.SetPFIDutyRate(port, line, duty);
                    if (retCode != 0)
                    {
                        throw new Exception(string.Format("[Error]Set FPI Frequency Duty Rate: {0}", retCode));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Frequency signal output frequency
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="frequency"></param>
        public void PFISetFrequency(int port, int line, int frequency)
        {
            // Converts a frequency to the integer period the driver expects, then sends it. Duty
            // and start are left to other calls.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                bool ret = false;
                DIOPortLine temp = new DIOPortLine(port, line);
                foreach (DIOPortLine item in Config.PFIList)
                {
                    if (temp.Equals(item))
                    {
                        ret = true;
                        break;
                    }
                }
                if (!ret)
                {
                    throw new Exception(string.Format("[Error] P{0}.{1} is not PFI", port, line));
                }
                try
                {
                    int retCode = 0;
                    // Integer division truncates. For example, 3000 Hz gives 1000000 / 3000 = 333.
                    // A frequency of 0 throws DivideByZeroException, and frequencies above 1000000
                    // give a period of 0.
                    int period = 1000000 / frequency;
                    retCode = _driver.SetPFIFrequency(port, line, period);
                    if (retCode != 0)
                    {
                        throw new Exception(string.Format("[Error]Set FPI Frequency: {0}", retCode));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Start PFI
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        public void PFIStart(int port, int line)
        {
            // Only sends the start command. Frequency and duty must already have been set, for
            // example by PFISetFrequency and PFISetDutyRate.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                bool ret = false;
                DIOPortLine temp = new DIOPortLine(port, line);
                foreach (DIOPortLine item in Config.PFIList)
                {
                    if (temp.Equals(item))
                    {
                        ret = true;
                        break;
                    }
                }
                if (!ret)
                {
                    throw new Exception(string.Format("[Error] P{0}.{1} is not PFI", port, line));
                }
                try
                {
                    int retCode = 0;
                    retCode = _driver.SetPFIStart(port, line, Startup.Start);
                    if (retCode != 0)
                    {
                        throw new Exception(string.Format("[Error]Start PFI: {0}", retCode));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Stop PFI
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        public void PFIStop(int port, int line)
        {
            // Stops one PFI line after the same PFI membership check. Frequency and duty settings
            // are not cleared.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                bool ret = false;
                DIOPortLine temp = new DIOPortLine(port, line);
                foreach (DIOPortLine item in Config.PFIList)
                {
                    if (temp.Equals(item))
                    {
                        ret = true;
                        break;
                    }
                }
                if (!ret)
                {
                    throw new Exception(string.Format("[Error] P{0}.{1} is not PFI", port, line));
                }
                try
                {
                    int retCode = 0;
                    retCode = _driver.SetPFIStart(port, line, Startup.Stop);
                    if (retCode != 0)
                    {
                        throw new Exception(string.Format("[Error]Stop PFI: {0}", retCode));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Start PFI When AI
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        public void PFITriAI(int port, int line, CTEdge edge)
        {
            // After the PFI membership check, sends only the edge selection for this line through
            // SetPFITriAI. Frequency and duty are not set here.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                bool ret = false;
                DIOPortLine temp = new DIOPortLine(port, line);
                foreach (DIOPortLine item in Config.PFIList)
                {
                    if (temp.Equals(item))
                    {
                        ret = true;
                        break;
                    }
                }
                if (!ret)
                {
                    throw new Exception(string.Format("[Error] P{0}.{1} is not PFI", port, line));
                }
                try
                {
                    int retCode = 0;
                    retCode = _driver.SetPFITriAI(port, line, edge);
                    if (retCode != 0)
                    {
                        throw new Exception(string.Format("[Error]PFI Trigger AI: {0}", retCode));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Start PFI When AO
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        public void PFITriAO(int port, int line, CTEdge edge)
        {
            // Same sequence as PFITriAI, but sent through SetPFITriAO.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                bool ret = false;
                DIOPortLine temp = new DIOPortLine(port, line);
                foreach (DIOPortLine item in Config.PFIList)
                {
                    if (temp.Equals(item))
                    {
                        ret = true;
                        break;
                    }
                }
                if (!ret)
                {
                    throw new Exception(string.Format("[Error] P{0}.{1} is not PFI", port, line));
                }
                try
                {
                    int retCode = 0;
                    retCode = _driver.SetPFITriAO(port, line, edge);
                    if (retCode != 0)
                    {
                        throw new Exception(string.Format("[Error]PFI Trigger AI: {0}", retCode));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Start PFI Square Wave Output
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="frequency"></param>
        /// <param name="dutyRate"></param>
        public void PFIStartSquare(int port, int line, int frequency, double dutyRate = 0.5)
        {
            // Validates the PFI line and dutyRate before any command, then sends frequency, duty
            // and start in that order. It stops at the first failing step, and earlier steps stay
            // applied. dutyRate is a fraction from 0 to 1.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                bool ret = false;
                DIOPortLine temp = new DIOPortLine(port, line);
                foreach (DIOPortLine item in Config.PFIList)
                {
                    if (temp.Equals(item))
                    {
                        ret = true;
                        break;
                    }
                }
                if (!ret)
                {
                    throw new Exception(string.Format("[Error] P{0}.{1} is not PFI", port, line));
                }
                if (dutyRate < 0 || dutyRate > 1)
                {
                    throw new Exception("[Error]PFIStartSquare duty range must in [0,1]");
                }
                try
                {
                    int retCode = 0;
                    // For example, 1000 Hz gives a period of 1000 and, with dutyRate 0.5, a duty
                    // of 500. 3000 Hz gives a period of 333 and a duty of (int)166.5 = 166.
                    int period = 1000000 / frequency;
                    retCode = _driver.SetPFIFrequency(port, line, period);

                    if (retCode != 0)
                    {
                        throw new Exception(string.Format("[Error]Set FPI Frequency: {0}", retCode));
                    }
                    int duty = (int)(period * dutyRate);
                    retCode = _driver.SetPFIDutyRate(port, line, duty);
                    if (retCode != 0)
                    {
                        throw new Exception(string.Format("[Error]Set FPI Frequency Duty Rate: {0}", retCode));
                    }
                    retCode = _driver.SetPFIStart(port, line, Startup.Start);
                    if (retCode != 0)
                    {
                        throw new Exception(string.Format("[Error]Start PFI: {0}", retCode));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// AI Buffer Convert to Volt
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public List<ChannelDatas> ADCConvertSyncVolts(byte[] buffer, int totalPoints)
        {
            // Each sample takes 4 bytes, so the buffer must hold at least totalPoints × 4 bytes.
            // Extra trailing bytes are ignored. A null buffer is reported as length 0.
            if (buffer == null || buffer.Length < totalPoints * 4)
            {
                throw new Exception(string.Format("receive buffer length({0}) < require buffer length({1})", buffer == null ? 0 : buffer.Length, totalPoints * 4));
            }
            List<ChannelDatas> volts = new List<ChannelDatas>();
            Dictionary<int, List<double>> tempD = new Dictionary<int, List<double>>();
            int index = 0;
            for (int i = 0; i < totalPoints; i++)
            {
                // Sample layout: one channel-number byte, then a 24-bit two's-complement value
                // with the low byte first.
                byte channelByte = buffer[index++];
                byte lowByte = buffer[index++];
                byte midByte = buffer[index++];
                byte highByte = buffer[index++];
                int channel = channelByte;
                int temp = lowByte + (midByte << 8) + (highByte << 16);
                // Sign-extends bit 23 into a 32-bit int. For example, bytes 00 00 80 give
                // 0x800000, which becomes -8388608. Bytes FF FF 7F stay 8388607.
                if ((temp & 0x800000) == 0x800000)
                {
                    temp = (int)(temp | 0xFF000000);
                }
                // For example, code 8388607 gives 2.5 V. With Attenuation 10, Gain 1 and ConstGain
                // 5 it becomes 125. Code 4194304 at factors of 1 gives about 1.25 × 5 = 6.25.
                double volt = temp * (1.0 / 0x7FFFFF) * Amplitude;
                volt = volt * Attenuation * this.Gain * ConstGain;
                // Samples are grouped by channel byte in arrival order. A new list is created the
                // first time a channel appears.
                if (tempD.ContainsKey(channel))
                {
                    tempD[channel].Add(volt);
                }
                else
                {
                    List<double> newD = new List<double>();
                    tempD.Add(channel, newD);
                    newD.Add(volt);
                }

            }

            // Produces one ChannelDatas per distinct channel byte found in the buffer. Channels
            // never seen in the data are absent from the result.
            foreach (int channel in tempD.Keys)
            {
                ChannelDatas newData = new ChannelDatas(channel);
                newData.Datas = tempD[channel];
                volts.Add(newData);
            }
            return volts;
        }

        /// <summary>
        /// AI Buffer Convert to Volt with Sample Points
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="totalPoints"></param>
        /// <returns></returns>
        public List<ChannelDatas> ADCConvertSyncVolts(byte[] buffer, int totalPoints, int samplePoints)
        {
            // Trims each channel's list to samplePoints, dropping the padding added when callers
            // round the acquisition up to a multiple of 120. Lists already at or below
            // samplePoints are left unchanged.
            List<ChannelDatas> volts = ADCConvertSyncVolts(buffer, totalPoints);
            foreach (ChannelDatas item in volts)
            {
                if (item.Datas.Count > samplePoints)
                {
                    item.Datas.RemoveRange(samplePoints, item.Datas.Count - samplePoints);
                }
            }
            return volts;
        }

        /// <summary>
        /// AI single channel Sample Data
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samplePoints"></param>
        /// <param name="attenuation"></param>
        /// <param name="gain"></param>
        /// <param name="hiPass"></param>
        /// <param name="coupe"></param>
        /// <param name="channelType"></param>
        /// <returns></returns>
        public List<double> ADCSampleDatas(int channel, ADCSampleRate_FT8261 sampleRate, int samplePoints, ADCAttenuation_FT8261 attenuation, ADCGain_FT8261 gain, ADCHiPass_FT8261 hiPass, ADCCoupe_FT8261 coupe, ChannelType_Ft8261 channelType)
        {
            // Runs a whole single-channel acquisition under the lock. It sets mode 0, then points,
            // rate, attenuation, gain, high-pass, coupling and channel type for the channel. Next
            // it enables only that channel, updates the conversion factors, starts, receives,
            // stops, converts and trims. Each failing step throws with its driver code.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    int ret = 0;


                    // sample mode: 0-cont; 1-finit
                    ret = _driver.SetADCSampleMode(0);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set ADC sample mode error: {0}", ret));
                    }

                    // sample points must multiple of 120

                    int totalPoints = samplePoints;
                    // Rounds up to the next multiple of 120. For example, 100 becomes 120, and 250
                    // becomes 250 + 120 - 10 = 360, while 240 stays 240.
                    if (samplePoints % 120 != 0)
                    {
                        totalPoints = totalPoints + 120 - samplePoints % 120;
                    }
                    ret = _driver.SetADCSamplePoint(channel, totalPoints);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set ADC sample points error: {0}", ret));
                    }

                    ret = _driver.SetADCSampleRate(channel, sampleRate);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set ADC sample rate error: {0}", ret));
                    }

                    ret = _driver.SetADCAttenuation(channel, attenuation);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set ADC attenuation error: {0}", ret));
                    }


                    ret = _driver.SetADCGain(channel, gain);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set ADC Gain error: {0}", ret));
                    }

                    ret = _driver.SetADCHiPass(channel, hiPass);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set ADC hight pass error: {0}", ret));
                    }


                    ret = _driver.SetADCCoupe(channel, coupe);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set ADC coupr error: {0}", ret));
                    }

                    ret = _driver.SetChannelType(channel, channelType);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set ADC channel type error: {0}", ret));
                    }

                    // Enables the requested channel and disables every other channel from 0 to
                    // ADCSingleChannels - 1, so data from earlier configurations is not mixed in.
                    for (int c = 0; c < Config.ADCSingleChannels; c++)
                    {
                        bool flag = false;
                        if (channel == c)
                        {
                            flag = true;
                        }
                        ret = _driver.SetADCSampleChannel(c, flag);
                        if (ret != 0)
                        {
                            throw new Exception(string.Format("Set ADC sample channel error: {0}", ret));
                        }
                    }
                    // The conversion factors change only after every hardware setting has been
                    // accepted, and before the ADC starts.
                    SetAttenuation(attenuation);
                    SetGain(gain);

                    //ADC Start
                    ret = _driver.SetADCStart();
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Can not start DAQ: {0}", ret));
                    }

                    //Receive Data
                    int rcvCount = totalPoints;
                    int rcvLen = rcvCount * 4;
                    int rcvRequire = rcvLen;
                    byte[] buffer = new byte[rcvLen];
                    //丢失的包
                    string loss = null;
                    // rcvLen is passed by reference and afterwards holds the number of bytes
                    // received. rcvRequire keeps the requested size for the error message.
                    bool isReceived = _driver.ReceiveSampleData(ref buffer, ref rcvLen, ref loss);
                    // Stops and clears the ADC right after the receive, before its result is
                    // checked, so a failed receive does not leave acquisition running.
                    _driver.ADCStopClearBuffer();
                    if (isReceived)
                    {
                        List<ChannelDatas> datas = ADCConvertSyncVolts(buffer, totalPoints, samplePoints);
                        List<double> d = new List<double>();
                        // Returns an empty list when the converted data holds zero channels or
                        // more than one channel.
                        if (datas != null && datas.Count == 1)
                        {
                            d = datas[0].Datas;
                        }
                        return d;
                    }

                    else
                    {
                        throw new Exception(string.Format("DAQ sample timeout[{0}], Require bytes: {1}, Received bytes: {2}", loss, rcvRequire, rcvLen));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Multi AI Datas
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samplePoints"></param>
        /// <param name="attenuation"></param>
        /// <param name="gain"></param>
        /// <param name="hiPass"></param>
        /// <param name="coupe"></param>
        /// <param name="channelType"></param>
        /// <returns></returns>
        public List<ChannelDatas> ADCSampleChannels(List<int> channels, ADCSampleRate_FT8261 sampleRate, int samplePoints, ADCAttenuation_FT8261 attenuation, ADCGain_FT8261 gain, ADCHiPass_FT8261 hiPass, ADCCoupe_FT8261 coupe, ChannelType_Ft8261 channelType)
        {
            // Multi-channel version of ADCSampleDatas. Every listed channel gets the same rate,
            // point count, attenuation, gain, high-pass, coupling and type. Only listed channels
            // are enabled, and the result holds one ChannelDatas per channel present in the data,
            // each trimmed to samplePoints.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    int ret = 0;


                    // sample mode: 0-cont; 1-finit
                    ret = _driver.SetADCSampleMode(0);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set ADC sample mode error: {0}", ret));
                    }


                    // sample points must multiple of 120
                    int totalPoints = samplePoints;
                    if (samplePoints % 120 != 0)
                    {
                        totalPoints = totalPoints + 120 - samplePoints % 120;
                    }
                    // Per-channel settings are sent one channel at a time. The first failing
                    // command aborts the call, and channels configured before it keep their new
                    // settings.
                    for (int i = 0; i < channels.Count; i++)
                    {

                        ret = _driver.SetADCSamplePoint(channels[i], totalPoints);
                        if (ret != 0)
                        {
                            throw new Exception(string.Format("Set ADC sample points error: {0}", ret));
                        }

                        ret = _driver.SetADCSampleRate(channels[i], sampleRate);
                        if (ret != 0)
                        {
                            throw new Exception(string.Format("Set ADC sample rate error: {0}", ret));
                        }

                        ret = _driver.SetADCAttenuation(channels[i], attenuation);
                        if (ret != 0)
                        {
                            throw new Exception(string.Format("Set ADC attenuation error: {0}", ret));
                        }


                        ret = _driver.SetADCGain(channels[i], gain);
                        if (ret != 0)
                        {
                            throw new Exception(string.Format("Set ADC Gain error: {0}", ret));
                        }

                        ret = _driver.SetADCHiPass(channels[i], hiPass);
                        if (ret != 0)
                        {
                            throw new Exception(string.Format("Set ADC hight pass error: {0}", ret));
                        }


                        ret = _driver.SetADCCoupe(channels[i], coupe);
                        if (ret != 0)
                        {
                            throw new Exception(string.Format("Set ADC coupr error: {0}", ret));
                        }

                        ret = _driver.SetChannelType(channels[i], channelType);
                        if (ret != 0)
                        {
                            throw new Exception(string.Format("Set ADC channel type error: {0}", ret));
                        }
                    }
                    // Every channel from 0 to ADCSingleChannels - 1 is switched on or off
                    // according to whether the list contains it.
                    for (int i = 0; i < Config.ADCSingleChannels; i++)
                    {
                        bool flag = false;
                        if (channels.Contains(i))
                        {
                            flag = true;
                        }
                        ret = _driver.SetADCSampleChannel(i, flag);
                        if (ret != 0)
                        {
                            throw new Exception(string.Format("Set ADC sample channel error: {0}", ret));
                        }
                    }
                    SetAttenuation(attenuation);
                    SetGain(gain);

                    //ADC Start
                    ret = _driver.SetADCStart();
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Can not start DAQ: {0}", ret));
                    }

                    //Receive Data
                    int rcvCount = totalPoints * channels.Count;
                    int rcvLen = rcvCount * 4;
                    int rcvRequire = rcvLen;
                    byte[] buffer = new byte[rcvLen];
                    //丢失的包
                    string loss = null;
                    bool isReceived = _driver.ReceiveSampleData(ref buffer, ref rcvLen, ref loss);
                    _driver.ADCStopClearBuffer();
                    if (isReceived)
                    {
                        // Converts all rcvCount samples, then trims each channel to the requested
                        // samplePoints.
                        return ADCConvertSyncVolts(buffer, rcvCount, samplePoints);
                    }

                    else
                    {
                        throw new Exception(string.Format("DAQ sample timeout[{0}], Require bytes: {1}, Received bytes: {2}", loss, rcvRequire, rcvLen));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// config AI parameter
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="sampleMode"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samplePoints"></param>
        /// <param name="attenuation"></param>
        /// <param name="gain"></param>
        /// <param name="hiPass"></param>
        /// <param name="coupe"></param>
        /// <param name="channelType"></param>
        /// <returns></returns>
        public bool ADCSampleConfig(List<int> channels, ADCSampleMode sampleMode, ADCSampleRate_FT8261 sampleRate, int samplePoints, ADCAttenuation_FT8261 attenuation, ADCGain_FT8261 gain, ADCHiPass_FT8261 hiPass, ADCCoupe_FT8261 coupe, ChannelType_Ft8261 channelType)
        {
            // Configures acquisition without starting it, for callers who run ADCSampleStart, read
            // data themselves and call ADCSampleStop. Unlike the sampling methods, samplePoints is
            // sent as given, without rounding to 120. A mode or channel-enable failure throws, but
            // a per-channel setting failure returns false.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                int ret = 0;

                // The ADCSampleMode enum is sent as its integer value.
                ret = _driver.SetADCSampleMode((int)sampleMode);
                if (ret != 0)
                {
                    throw new Exception(string.Format("Set ADC sample mode error: {0}", ret));
                }

                for (int i = 0; i < channels.Count; i++)
                {
                    ret = _driver.SetADCSampleRate(channels[i], sampleRate);
                    if (ret != 0)
                    {
                        // Returning false here skips channel enabling and the Attenuation/Gain
                        // update. Channels configured earlier in the loop keep their new settings,
                        // and conversion keeps the previous factors.
                        return false;
                    }

                    ret = _driver.SetADCSamplePoint(channels[i], samplePoints);
                    if (ret != 0)
                    {
                        return false;
                    }
                    ret = _driver.SetADCAttenuation(channels[i], attenuation);
                    if (ret != 0)
                    {
                        return false;
                    }
                    ret = _driver.SetADCGain(channels[i], gain);
                    if (ret != 0)
                    {
                        return false;
                    }

                    ret = _driver.SetADCHiPass(channels[i], hiPass);
                    if (ret != 0)
                    {
                        return false;
                    }
                    ret = _driver.SetADCCoupe(channels[i], coupe);
                    if (ret != 0)
                    {
                        return false;
                    }
                    ret = _driver.SetChannelType(channels[i], channelType);
                    if (ret != 0)
                    {
                        return false;
                    }
                }

                for (int i = 0; i < Config.ADCSingleChannels; i++)
                {
                    bool flag = false;
                    if (channels.Contains(i))
                    {
                        flag = true;
                    }
                    ret = _driver.SetADCSampleChannel(i, flag);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set ADC sample channel error: {0}", ret));
                    }
                }

                // Reached only when every command succeeded, so the conversion factors always
                // match a fully applied configuration.
                SetAttenuation(attenuation);
                SetGain(gain);


                return true;
            }
        }

        /// <summary>
        /// AI start sample
        /// </summary>
        /// <returns></returns>
        public bool ADCSampleStart()
        {
            // Only issues the ADC start command. Channels and conversion factors come from the
            // most recent configuration. A nonzero driver code yields false instead of an
            // exception.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }

                int ret = _driver.SetADCStart();
                if (ret == 0)
                {
                    return true;
                }
                return false;
            }

        }

        /// <summary>
        /// AI end sample
        /// </summary>
        /// <returns></returns>
        public bool ADCSampleStop()
        {
            // Stops acquisition and clears the driver buffer. Any exception from the driver is
            // swallowed and reported as false.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    _driver.ADCStopClearBuffer();
                    return true;
                }
                catch
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// generate DC voltage
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="volt"></param>
        /// <param name="range"></param>
        public void DACGenerateDC(int channel, double volt, DACRangeType_FT8261 range)
        {
            // Stops the channel, switches it to voltage mode, writes a scaled 24-bit code and
            // restarts it. range is used only to pick the scale divisor. This method sends no
            // range command; DACRange does that.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > Config.DACChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", Config.DACChannels - 1));
                    }
                    // Only the upper limit is checked, so negative values of any size pass this
                    // test.
                    if (volt > Config.DACMaxVolt)
                    {
                        throw new Exception(string.Format("Voltage out of range [0 - {0}].", Config.DACMaxVolt));
                    }
                    //Stop DA
                    DACStopOutput(channel);

                    int ret = 0;
                    ret = _driver.SetDACOutputMode(channel, DACModeValue.Volt);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set DAC output mode error: {0}", ret));
                    }
                    volt = volt / DACCalibration;
                    // For example, 1.03 V on Vpp_2V becomes 1.0 after calibration. 1.0 × 8388607 /
                    // 2.028 ≈ 4136393.99, which Convert.ToInt32 rounds to 4136394.
                    int vol = Convert.ToInt32((volt * 0x7FFFFF) / GetVoltage(range));
                    ret = _driver.SetDACOutputVolt(channel, vol);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set DAC output volt error: {0}", ret));
                    }
                    ret = _driver.SetDACStart(channel, Startup.Start);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Can not start DAC: {0}", ret));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }

        /// <summary>
        /// set  DAC Channel Type
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="channelType"></param>
        public void DACChannelType(int channel, ChannelType_Ft8261 channelType)
        {
            // Takes no lock and does not check the ready flag. The channel type is cast to the
            // protocol's DACChannelType by numeric value, so the two enums must keep matching
            // values.
            int ret = _driver.SetDACChannelType(channel, (Protocol.Model.DACChannelType)channelType);
            if (ret != 0)
            {
                throw new Exception(string.Format("Set DAC channel type error: {0}", ret));
            }
        }

        /// <summary>
        /// set  DAC Channel range
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="range"></param>
        public void DACRange(int channel, DACRangeType_FT8261 range)
        {
            // Sends the hardware range with no lock, no ready check and no channel bound check.
            // The generators only use the range for scaling, so the range set here and the range
            // passed to them need to agree.
            int ret = _driver.SetDACRange(channel, range);
            if (ret != 0)
            {
                throw new Exception(string.Format("Set DAC attenuation error: {0}", ret));
            }
        }

        /// <summary>
        /// DAC config waveform data
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="bs"></param>
        /// <param name="sampleRateIndex"></param>
        private void DACWaveConfig(int channel, byte[] bs, ADCSampleRate_FT8261 sampleRateIndex)
        {
            // Called only from the waveform generators, which already hold objLock. It stops the
            // channel, uploads the encoded samples, switches to waveform mode, sets the update
            // rate, records the rate index and starts output. If any step fails, the channel stays
            // stopped.
            DACStopOutput(channel);
            int ret = _driver.SendDACWave(channel, bs, 400);
            if (ret != 0)
            {
                throw new Exception(string.Format("Set DAC waveform data error: {0}", ret));
            }
            ret = _driver.SetDACOutputMode(channel, DACModeValue.Waveform);
            if (ret != 0)
            {
                throw new Exception(string.Format("Set DAC output mode error: {0}", ret));
            }
            ret = _driver.SetDACUpdateRate(channel, sampleRateIndex);
            if (ret != 0)
            {
                throw new Exception(string.Format("Set DAC update rate error: {0}", ret));
            }
            // Recorded only after the device accepted the rate and before output starts.
            DACSampleRateIndex = sampleRateIndex;
            ret = _driver.SetDACStart(channel, Startup.Start);
            if (ret != 0)
            {
                throw new Exception(string.Format("Can not start DAC: {0}", ret));
            }
        }

        /// <summary>
        /// Generate sine signal
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="frequency"></param>
        /// <param name="amplitude"></param>
        /// <param name="range"></param>
        /// <param name="sampleRateIndex"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public void DACGenerateSine(int channel, double frequency, double amplitude, DACRangeType_FT8261 range, ADCSampleRate_FT8261 sampleRateIndex, double offset = 0)
        {
            // Generates one period of samples at the chosen update rate, applies calibration,
            // encodes them against the range's full scale and loads them through DACWaveConfig.
            // Only the amplitude is checked against DACMaxVolt; offset is passed through
            // unchecked.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > Config.DACChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", Config.DACChannels - 1));
                    }
                    if (amplitude > Config.DACMaxVolt)
                    {
                        throw new Exception(string.Format("Amplitude greater than maximum output voltage {0}.", Config.DACMaxVolt));
                    }
                    double sampleRate = GetSampleRate(sampleRateIndex);
                    // Samples per period must fit the DAC FIFO. For example, 48000 / 10 Hz = 4800
                    // samples. A frequency of 0 makes the quotient infinite, and Convert.ToInt32
                    // throws OverflowException.
                    if (Convert.ToInt32(sampleRate / frequency) > Config.DACFIFO)
                    {
                        throw new Exception("Parameter error: Sample rate is too large for frequency.");
                    }
                    double[] dataVals = WaveUtils.GenerateSine(amplitude, sampleRate, frequency, offset);
                    // Calibration is applied in place to the freshly generated array.
                    for (int i = 0; i < dataVals.Length; i++)
                    {
                        dataVals[i] = dataVals[i] / DACCalibration;
                    }
                    byte[] buffer;
                    // Encodes each value as a 24-bit code relative to the range's full-scale value
                    // from GetVoltage.
                    WaveUtils.DoubleToInt24(dataVals, GetVoltage( range), out buffer);
                    DACWaveConfig(channel, buffer, sampleRateIndex);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Generate Triangle signal
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="frequency"></param>
        /// <param name="amplitude"></param>
        /// <param name="range"></param>
        /// <param name="sampleRateIndex"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public void DACGenerateTriangle(int channel, double frequency, double amplitude, DACRangeType_FT8261 range, ADCSampleRate_FT8261 sampleRateIndex, double offset = 0)
        {
            // Same checks and load sequence as DACGenerateSine, using a triangle period from
            // WaveUtils.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > Config.DACChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", Config.DACChannels - 1));
                    }
                    if (amplitude > Config.DACMaxVolt)
                    {
                        throw new Exception(string.Format("Amplitude greater than maximum output voltage {0}.", Config.DACMaxVolt));
                    }
                    double sampleRate = GetSampleRate(sampleRateIndex);
                    if (Convert.ToInt32(sampleRate / frequency) > Config.DACFIFO)
                    {
                        throw new Exception("Parameter error: Sample rate is too large for frequency.");
                    }
                    double[] dataVals = WaveUtils.GenerateTriangle(amplitude, sampleRate, frequency, offset);
                    for (int i = 0; i < dataVals.Length; i++)
                    {
                        dataVals[i] = dataVals[i] / DACCalibration;
                    }
                    byte[] buffer;
                    WaveUtils.DoubleToInt24(dataVals, GetVoltage(range), out buffer);
                    DACWaveConfig(channel, buffer, sampleRateIndex);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Generate Square signal
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="amplitude"></param>
        /// <param name="range"></param>
        /// <param name="frequency"></param>
        /// <param name="sampleRateIndex"></param>
        /// <param name="offset"></param>
        /// <param name="dutyRatio"></param>
        /// <returns></returns>
        public void DACGenerateSquare(int channel, double amplitude, DACRangeType_FT8261 range, double frequency, ADCSampleRate_FT8261 sampleRateIndex, double offset = 0, double dutyRatio = 0.5)
        {
            // The parameter order differs from sine and triangle: amplitude and range come before
            // frequency. dutyRatio is a fraction from 0 to 1 and is checked after the FIFO limit.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > Config.DACChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 , {0}].", Config.DACChannels - 1));
                    }
                    if (amplitude > Config.DACMaxVolt)
                    {
                        throw new Exception(string.Format("Amplitude greater than maximum output voltage {0}.", Config.DACMaxVolt));
                    }
                    double sampleRate = GetSampleRate(sampleRateIndex);
                    if (Convert.ToInt32(sampleRate / frequency) > Config.DACFIFO)
                    {
                        throw new Exception("Parameter error: Sample rate is too large for frequency.");
                    }
                    if (dutyRatio > 1 || dutyRatio < 0)
                    {
                        throw new Exception("Parameter error: duty ratio out of range [0,1].");
                    }
                    double[] dataVals = WaveUtils.GenerateSquare(amplitude, sampleRate, frequency, dutyRatio, offset);
                    for (int i = 0; i < dataVals.Length; i++)
                    {
                        dataVals[i] = dataVals[i] / DACCalibration;
                    }
                    byte[] buffer;
                    WaveUtils.DoubleToInt24(dataVals, GetVoltage(range), out buffer);
                    DACWaveConfig(channel, buffer, sampleRateIndex);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }


        }


        /// <summary>
        /// Generate Custom signal
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="sampleRateIndex"></param>
        /// <param name="wave"></param>
        /// <param name="range"></param>
        public void DACGenerateCustom(int channel, ADCSampleRate_FT8261 sampleRateIndex, double[] wave, DACRangeType_FT8261 range)
        {
            // Loads caller-supplied samples unchanged in shape: one value per update at the chosen
            // rate, at most DACFIFO values, each within ±DACMaxVolt. An empty array throws
            // IndexOutOfRangeException at wave[0], and a null array throws NullReferenceException.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > Config.DACChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 , {0}].", Config.DACChannels - 1));
                    }
                    if (wave.Length > Config.DACFIFO)
                    {
                        throw new Exception(string.Format("Wave length count not greater than {0}.", Config.DACFIFO));
                    }
                    double max = wave[0];
                    double min = wave[0];
                    for (int i = 0; i < wave.Length; i++)
                    {
                        if (wave[i] > max)
                        {
                            max = wave[i];
                        }
                        if (wave[i] < min)
                        {
                            min = wave[i];
                        }
                    }
                    // Both extremes are checked against a symmetric limit, unlike DACGenerateDC,
                    // which checks only the upper bound.
                    if (min < -Config.DACMaxVolt || max > Config.DACMaxVolt)
                    {
                        throw new Exception(string.Format("Max value or min value out of range [{0}, {1}].", -Config.DACMaxVolt, Config.DACMaxVolt));
                    }
                    // This scales a copy, so the caller's array keeps its values.
                    wave = (double[])wave.Clone();
                    for (int i = 0; i < wave.Length; i++)
                    {
                        wave[i] = wave[i] / DACCalibration;
                    }

                    byte[] buffer;
                    WaveUtils.DoubleToInt24(wave, GetVoltage(range), out buffer);
                    DACWaveConfig(channel, buffer, sampleRateIndex);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Stop generate wave
        /// </summary>
        /// <param name="channel"></param>
        public void DACStopOutput(int channel)
        {
            // Validates the channel and sends the stop command. Used directly and before every DC
            // or waveform load.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > Config.DACChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", Config.DACChannels - 1));
                    }
                    int ret = 0;
                    ret = _driver.SetDACStart(channel, Startup.Stop);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Can not stop DAC: {0}", ret));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// read counter number
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="edge"></param>
        /// <param name="timeMS"></param>
        /// <returns></returns>
        public uint CounterReadEdge(int channel, CTEdge edge, int timeMS)
        {
            // Configures edge-counting mode and edge type, starts the counter, waits timeMS, reads
            // the count and stops it. The lock is held during the wait, so every other guarded
            // call on this device blocks for at least timeMS.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > Config.CTRChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", Config.CTRChannels - 1));
                    }
                    int ret = 0;
                    ret = _driver.SetCTMode(channel, CTMode.Edge);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set Counter mode error: {0}", ret));
                    }
                    ret = _driver.SetCTEdge(channel, edge);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set Counter edge type error: {0}", ret));
                    }
                    ret = _driver.SetCTStart(channel, Startup.Start);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Can not start Counter: {0}", ret));
                    }
                    // The count covers roughly the sleep interval plus command latency, not an
                    // exactly timed gate.
                    Thread.Sleep(timeMS);
                    uint buf = 0;
                    ret = _driver.GetCTValue(channel, ref buf);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Get Counter number error: {0}", ret));
                    }
                    ret = _driver.SetCTStart(channel, Startup.Stop);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Can not stop Counter: {0}", ret));
                    }
                    return buf;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }

        /// <summary>
        /// read counter period
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="timeMS"></param>
        /// <param name="periodCount"></param>
        /// <returns></returns>
        public double CounterReadPeriod(int channel, int timeMS, uint periodCount = 50)
        {
            // Measures the average period over periodCount cycles in cycle mode. The raw value is
            // in oscillator ticks. The result is in microseconds when Config.OSCFrequency is in
            // hertz. Like CounterReadEdge, it holds objLock during the wait.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > Config.CTRChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", Config.CTRChannels - 1));
                    }
                    if (periodCount > Config.CTRMaxPeriodCount)
                    {
                        throw new Exception(string.Format("Period count out of range [0 - {0}].", Config.CTRMaxPeriodCount));
                    }
                    int ret = 0;
                    ret = _driver.SetCTMode(channel, CTMode.Cycle);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set Counter mode error: {0}", ret));
                    }
                    ret = _driver.SetCTPeriodCount(channel, (int)periodCount);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set period count error: {0}", ret));
                    }
                    ret = _driver.SetCTStart(channel, Startup.Start);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Can not start Counter: {0}", ret));
                    }
                    Thread.Sleep(timeMS);
                    uint buf = 0;
                    ret = _driver.GetCTValue(channel, ref buf);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Get Counter number error: {0}", ret));
                    }
                    ret = _driver.SetCTStart(channel, Startup.Stop);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Can not stop Counter: {0}", ret));
                    }
                    // For example, buf 5000000, periodCount 50 and OSCFrequency 100000000 give
                    // 100000 ticks per period, then 100000 × 1000000 / 100000000 = 1000.
                    return ((buf * 1.0) / periodCount) * 1000000.0 / Config.OSCFrequency;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }

        /// <summary>
        /// read counter pulse width
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="ctmode"></param>
        /// <param name="timeMS"></param>
        /// <returns></returns>
        public double CounterReadPulseWidth(int channel, CTMode ctmode, int timeMS)
        {
            // ctmode is sent unchanged. The conversion below assumes a pulse-width mode, in which
            // the raw value is a tick count for one pulse.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > Config.CTRChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", Config.CTRChannels - 1));
                    }
                    int ret = 0;
                    ret = _driver.SetCTMode(channel, ctmode);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set Counter mode error: {0}", ret));
                    }
                    ret = _driver.SetCTStart(channel, Startup.Start);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Can not start Counter: {0}", ret));
                    }
                    Thread.Sleep(timeMS);
                    uint buf = 0;
                    ret = _driver.GetCTValue(channel, ref buf);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Get Counter number error: {0}", ret));
                    }
                    ret = _driver.SetCTStart(channel, Startup.Stop);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Can not stop Counter: {0}", ret));
                    }
                    // Ticks to time. For example, 2500 ticks at OSCFrequency 50000000 give 2500 ×
                    // 1000000 / 50000000 = 50.
                    return buf * 1000000.0 / Config.OSCFrequency;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }

        /// <summary>
        /// Start Counter
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="mode"></param>
        /// <param name="edge"></param>
        public void CounterStart(int channel, CTMode mode, CTEdge edge, uint periodCount)
        {
            // Starts a counter without waiting or reading, for use with CounterRead and
            // CounterStop. The edge is sent only in Edge mode and when it is not CTEdge.None. The
            // period count is sent only when nonzero, so 0 leaves the device's existing setting.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > Config.CTRChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", Config.CTRChannels - 1));
                    }
                    int ret = 0;
                    ret = _driver.SetCTMode(channel, mode);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Set Counter mode error: {0}", ret));
                    }
                    if (mode == CTMode.Edge && edge != CTEdge.None)
                    {
                        ret = _driver.SetCTEdge(channel, edge);
                        if (ret != 0)
                        {
                            throw new Exception(string.Format("Set Counter edge type error: {0}", ret));
                        }
                    }

                    if (periodCount > 0)
                    {
                        ret = _driver.SetCTPeriodCount(channel, (int)periodCount);
                        if (ret != 0)
                        {
                            throw new Exception(string.Format("Set period count error: {0}", ret));
                        }
                    }
                    ret = _driver.SetCTStart(channel, Startup.Start);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Can not start Counter: {0}", ret));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }

        /// <summary>
        /// Read Counter
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="mode"></param>
        /// <param name="periodCount"></param>
        /// <returns></returns>
        public double CounterRead(int channel, CTMode mode, uint periodCount = 50)
        {
            // Reads a running counter without stopping it. mode only chooses the conversion, so it
            // must match the mode passed to CounterStart, and periodCount must match for Cycle
            // mode.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > Config.CTRChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", Config.CTRChannels - 1));
                    }
                    if (periodCount > Config.CTRMaxPeriodCount)
                    {
                        throw new Exception(string.Format("Period count out of range [0 - {0}].", Config.CTRMaxPeriodCount));
                    }
                    int ret = 0;
                    uint buf = 0;
                    ret = _driver.GetCTValue(channel, ref buf);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Get Counter number error: {0}", ret));
                    }
                    // Edge mode returns the raw count as a double.
                    if (mode == CTMode.Edge)
                    {
                        return buf;
                    }
                    else if (mode == CTMode.Cycle)
                    {
                        return ((buf * 1.0) / periodCount) * 1000000.0 / Config.OSCFrequency;
                    }
                    else if (mode == CTMode.PositivePulseWidth)
                    {
                        return buf * 1000000.0 / Config.OSCFrequency;
                    }
                    else if (mode == CTMode.NegativePulseWidth)
                    {
                        return buf * 1000000.0 / Config.OSCFrequency;
                    }
                    // Modes not handled above also return the raw value.
                    return buf;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }

        /// <summary>
        /// stop counter
        /// </summary>
        /// <param name="channel"></param>
        public void CounterStop(int channel)
        {
            // Stops one counter channel. Its configured mode and period count are left as they
            // were.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > Config.CTRChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", Config.CTRChannels - 1));
                    }
                    int ret = _driver.SetCTStart(channel, Startup.Stop);
                    if (ret != 0)
                    {
                        throw new Exception(string.Format("Can not stop Counter: {0}", ret));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Measure Signal SNR
        /// </summary>
        /// <param name="AIChannels"></param>
        /// <param name="sampleRateType"></param>
        /// <param name="samplePoints"></param>
        /// <param name="attenuation"></param>
        /// <param name="gain"></param>
        /// <param name="hiPass"></param>
        /// <param name="coupe"></param>
        /// <param name="channelType"></param>
        /// <returns></returns>
        public SNRResult[] MeasureSignalSNR(int[] AIChannels, ADCSampleRate_FT8261 sampleRateType, int samplePoints, ADCAttenuation_FT8261 attenuation, ADCGain_FT8261 gain, ADCHiPass_FT8261 hiPass, ADCCoupe_FT8261 coupe, ChannelType_Ft8261 channelType)
        {
            // Repeatedly samples all listed channels and classifies each capture as noise (AC RMS
            // ≤ 0.01) or signal. After three consecutive signal captures and three consecutive
            // noise captures on a channel, it computes that channel's SNR from the third of each.
            // The loop ends only when every distinct channel has a result.
            if (AIChannels == null || AIChannels.Length == 0)
            {
                throw new Exception("AI Channel can not be null or zero size");
            }
            // A channel listed twice still gives one result.
            int chCount = new HashSet<int>(AIChannels).Count;
            List<SNRResult> snrResults = new List<SNRResult>();
            List<int> adChannels = new List<int>();
            adChannels.AddRange(AIChannels);

            List<List<ChannelDatas>> cWaveList = new List<List<ChannelDatas>>();
            List<List<ChannelDatas>> nWaveList = new List<List<ChannelDatas>>();

            // Marks channels whose result has been produced, so each channel yields exactly one
            // SNRResult.
            Dictionary<int, bool> flagDic = new Dictionary<int, bool>();

            // The per-channel state is sized for channel numbers 0..23. A channel number of 24 or
            // more in the data would index out of range; the outer catch logs that error and
            // rethrows it.
            int[] waveCCount = new int[24];
            int[] waveNCount = new int[24];

            // Per-channel phase: 0 means nothing captured yet, 1 means collecting signal captures,
            // and 2 means collecting noise captures. Switching phase restarts the count for the
            // new phase but keeps the other phase's captures.
            int[] ChStatus = new int[24];
            for (int i = 0; i < 24; i++)
            {
                cWaveList.Add(new List<ChannelDatas>());
                nWaveList.Add(new List<ChannelDatas>());
                waveCCount[i] = 0;
                waveNCount[i] = 0;
                ChStatus[i] = 0;
                flagDic.Add(i, false);
            }
            try
            {
                // There is no timeout or pass limit. The loop runs until chCount reaches 0, and
                // any sampling failure ends it through the catch below.
                while (chCount > 0)
                {
                    // Every pass samples all listed channels, including ones that already have a
                    // result.
                    List<ChannelDatas> chDatas =
                        ADCSampleChannels(adChannels, sampleRateType, samplePoints, attenuation, gain, hiPass, coupe, channelType);

                    // Recomputed each pass from the same index; it is the rate handed to the SNR
                    // analysis.
                    int sampleRate = GetSampleRate(sampleRateType);
                    for (int i = 0; i < chDatas.Count; i++)
                    {

                        int channel = chDatas[i].Channel;
                        double tempAC = NumerationUtils.ACRMS(chDatas[i].Datas.ToArray());
                        // The threshold applies to AC RMS of the converted readings, so it depends
                        // on the current Attenuation and Gain factors.
                        if (tempAC <= 0.01)
                        {
                            // Entering the noise phase discards earlier noise captures and counts
                            // this one as the first.
                            if (ChStatus[channel] == 0 || ChStatus[channel] == 1)
                            {
                                nWaveList[channel].Clear();
                                nWaveList[channel].Add(chDatas[i]);
                                waveNCount[channel] = 1;
                                ChStatus[channel] = 2;
                            }
                            else if (ChStatus[channel] == 2 && waveNCount[channel] < 3)
                            {
                                nWaveList[channel].Add(chDatas[i]);
                                waveNCount[channel]++;
                                if (!flagDic[channel])
                                {
                                    // For example, signal, signal, signal, then quiet, quiet,
                                    // quiet: the third quiet capture brings both counts to 3 and
                                    // the result is computed then.
                                    if (waveNCount[channel] == 3 && waveCCount[channel] == 3)
                                    {
                                        flagDic[channel] = true;
                                        chCount--;
                                        // Index 2 is the third capture of each phase, so the first
                                        // two captures after a phase change are not analyzed.
                                        double[] signalData = cWaveList[channel][2].Datas.ToArray();
                                        double[] noiseData = nWaveList[channel][2].Datas.ToArray();
                                        SNRResult newSNR = ThdUtils.AnalyzeSNR_TD(signalData, noiseData, sampleRate);
                                        newSNR.Channel = channel;
                                        snrResults.Add(newSNR);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Entering the signal phase discards earlier signal captures and
                            // counts this one as the first.
                            if (ChStatus[channel] == 0 || ChStatus[channel] == 2)
                            {
                                cWaveList[channel].Clear();
                                cWaveList[channel].Add(chDatas[i]);
                                waveCCount[channel] = 1;
                                ChStatus[channel] = 1;
                            }
                            else if (ChStatus[channel] == 1 && waveCCount[channel] < 3)
                            {
                                cWaveList[channel].Add(chDatas[i]);
                                waveCCount[channel]++;
                                if (!flagDic[channel])
                                {
                                    // Reached when noise was collected first and this signal
                                    // capture brings the signal count to 3.
                                    if (waveNCount[channel] == 3 && waveCCount[channel] == 3)
                                    {
                                        flagDic[channel] = true;
                                        chCount--;
                                        double[] signalData = cWaveList[channel][2].Datas.ToArray();
                                        double[] noiseData = nWaveList[channel][2].Datas.ToArray();
                                        SNRResult newSNR = ThdUtils.AnalyzeSNR_TD(signalData, noiseData, sampleRate);
                                        newSNR.Channel = channel;
                                        snrResults.Add(newSNR);
                                    }
                                }
                            }
                        }
                    }
                    // Short pause between full acquisition passes.
                    Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {

                // Any failure ends the measurement; it is logged and passed to the caller.
                ValraNia.Log.LogUtils.Error("[" + ID + "]AO Sample Fail", ex);
                throw;
            }
            return snrResults.ToArray();
        }

        /// <summary>
        /// AI Device Read Buffer
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="packet"></param>
        /// <returns></returns>
        public bool DeviceReadBuffer(ref byte[] buffer, ref int packet)
        {
            // Hands the caller's buffer and packet count directly to the driver's packet receive
            // under the lock and returns its result. Use DeviceParseBuffer to extract payload
            // bytes.
            lock (objLock)
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    return _driver.ReceivePacketsData(ref buffer, ref packet);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// parse buffer
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="datas"></param>
        /// <param name="len"></param>
        public void DeviceParseBuffer(byte[] buffer, ref byte[] datas, ref int len)
        {
            // Splits a raw receive buffer into PacketLen-sized packets and concatenates the
            // payloads of data packets. A null buffer sets len to 0 and leaves datas as it was. A
            // trailing partial packet is skipped.
            if (buffer == null)
            {
                len = 0;
                return;
            }
            datas = new byte[buffer.Length];
            int dataIndex = 0;
            int tempIndex = 0;
            while (tempIndex < buffer.Length)
            {
                // Packets are taken back to back. tempIndex advances by PacketLen even when the
                // packet is rejected.
                byte[] packet = ValraNia.DataUtils.DataConvert.SubBytes(buffer, tempIndex, PacketLen);
                tempIndex += PacketLen;
                if (packet != null && packet.Length == PacketLen)
                {
                    // Packet layout used here: byte 6 is the command type, bytes 7 and 8 are the
                    // function type and code, bytes 10 and 11 are the little-endian payload
                    // length, and the payload starts at byte 12.
                    if (_driver.CheckSum(packet) && packet[6] == (byte)CmdType.Data)
                    {
                        // For example, bytes 0x78 and 0x01 give 0x78 + 0x100 = 376 payload bytes.
                        int validLen = packet[10] + (packet[11] << 8);
                        byte[] payload = ValraNia.DataUtils.DataConvert.SubBytes(packet, 12, validLen);
                        if (payload != null && payload.Length >= validLen)
                        {
                            Array.Copy(payload, 0, datas, dataIndex, validLen);
                            dataIndex += validLen;
                        }
                    }
                    else
                    {
                        // Packets that fail the checksum or are not data are logged with their
                        // type bytes and the 4-byte value at offset 10, and then dropped.
                        int val = ValraNia.DataUtils.DataConvert.Bytes2Int(packet, 10, 4);
                        ValraNia.Log.LogUtils.Error(string.Format("[Receive Data Error]:cmd type[{0}], ", packet[6]) + string.Format("function type[{0}], function code[{1}], ", packet[7], packet[8]) + string.Format("data[{0}]", val), null);
                    }
                }


            }
            // datas is first sized to the whole buffer and then cut to the bytes actually copied.
            len = dataIndex;
            datas = ValraNia.DataUtils.DataConvert.SubBytes(datas, 0, len);
        }

        /// <summary>
        /// AI Read Data
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="totalPoints"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        public bool DeviceReadData(List<int> channels, int totalPoints, ref List<ChannelDatas> datas)
        {
            // Receives and converts totalPoints samples from an acquisition already started by
            // ADCSampleStart. It returns false on a failed receive instead of throwing. It does
            // not stop the ADC, does not trim the rounding padding, and converts with the current
            // Attenuation and Gain.
            try
            {
                if (!IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                // Rounds up to a multiple of 120. For example, 250 becomes (2 + 1) × 120 = 360,
                // while 240 stays 240.
                if (totalPoints % 120 != 0)
                {
                    totalPoints = (totalPoints / 120 + 1) * 120;
                }
                //Receive Data
                int rcvCount = totalPoints;
                int rcvLen = rcvCount * 4;
                byte[] buffer = new byte[rcvLen];
                //丢失的包
                string loss = null;
                // Only the receive runs under the lock. The buffer is allocated before the lock,
                // and conversion happens while it is still held.
                lock (objLock)
                {
                    bool isReceived = _driver.ReceiveSampleData(ref buffer, ref rcvLen, ref loss);
                    if (isReceived)
                    {
                        datas = ADCConvertSyncVolts(buffer, totalPoints);
                        return true;
                    }

                    else
                    {
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
