/*
 * Drives a USB data-acquisition board and exposes digital I/O, PFI pulse outputs, analog input
 * sampling, analog output waveforms, counters and derived voltage measurements as one API. The
 * constructor wraps the CyUSBDevice in an FT820XDriver, reads the board configuration and info
 * string, and marks the device ready. Initialize puts every output into a stopped state. Most
 * public operations take objLock, check isReady, validate ports or channels against _config, and
 * issue driver calls; any nonzero driver status becomes an exception. Analog sampling configures
 * the board, starts it, receives raw bytes, stops and clears it, and converts the bytes to volts
 * by one of two layouts chosen by Config.ADCSupportSyncSample. GetSampleInterval also records
 * aiSampleRate, which the measurement methods read back after each capture.
 */
using CyUSB;
using BELRENIA.DorteTro.Driver.Model;
using BELRENIA.DorteTro.Driver.Protocol;
using BELRENIA.DorteTro.Driver.Protocol.Model;
using BELRENIA.DorteTro.Driver.Utils;
using System;
using System.Collections.Generic;
using ValraNia.DataUtils;
using ValraNia.Log;

namespace BELRENIA.DorteTro.Driver.Device
{
    /// <summary>
    /// Inherits from DAQDevice and implements IDevice. UsbDev, _id, ID and PacketLen are used here
    /// but not declared in this class, so they come from the base class.
    /// </summary>
    public class DorteTroDevice : DAQDevice, IDevice
    {
        /// <summary>
        /// Set once in the constructor from the board and never replaced. Every range check uses
        /// it: DIO port count, DAC and counter channel counts, DAC limits and PFI membership. The
        /// ADC resolution and the sync-sampling flag, which choose the byte layout of sampled data,
        /// also come from here.
        /// </summary>
        private DAQConfig _config;
        public DAQConfig Config { get { return _config; } }
        private DAQDeviceInfo _deviceInfo;
        public DAQDeviceInfo DeviceInfo { get { return _deviceInfo; } }
        /// <summary>
        /// Every hardware command goes through this object. Its int-returning calls are treated as
        /// success only when they return 0, and each caller turns any other value into an exception
        /// or a false result.
        /// </summary>
        private FT820XDriver _driver;

        /// <summary>
        /// Stays false until the constructor has read both the configuration and the info string.
        /// Initialize clears it at the start and sets it again only if every reset step succeeds.
        /// After a failed Initialize, every method that checks IsDeviceReady throws until
        /// Initialize succeeds.
        /// </summary>
        private bool isReady = false;
        /// <summary>
        /// Written only by GetSampleInterval. It holds the rate that the integer divider actually
        /// produces, and it stays 0 until a sampling call has configured a rate. The AC and SNR
        /// measurement methods read it back after a capture and pass it to the analysis routines.
        /// </summary>
        private int aiSampleRate;

        /// <summary>
        /// for SingleAI and CalDevice
        /// </summary>
        private const int SampleOncePoints = 240;

        /// <summary>
        /// Serialises driver access across threads. C# lock is reentrant on the same thread, and
        /// the waveform generators depend on this: they already hold the lock when they call
        /// DACStopOutput, which locks it again.
        /// </summary>
        private object objLock = new object();

        /// <summary>
        /// The configuration is read before the info string. If either driver call returns a
        /// nonzero status, the constructor throws a message containing the device id, so no
        /// instance exists for a board that cannot describe itself.
        /// </summary>
        public DorteTroDevice(CyUSBDevice usbDev):base(usbDev)
        {
            _driver = new FT820XDriver(usbDev);

            DAQConfig retDAQConfig;
            int r = _driver.GetDeviceConfig(out retDAQConfig);
            if (r != 0)
            {
                throw new Exception("[Error]Can not Get DAQ(" + _id + ") Config Info");
            }
            _config = retDAQConfig;

            string retInfo;
            int rr = _driver.GetDeviceInfo(out retInfo);
            if (rr != 0)
            {
                throw new Exception("[Error]Can not Get DAQ(" + _id + ") Device Info");
            }
            // The raw info string is handed to DAQDeviceInfo, and the result is exposed through
            // DeviceInfo.
            _deviceInfo = new DAQDeviceInfo(retInfo);

            // Reached only after both reads have succeeded. This is the only place outside
            // Initialize that marks the device ready.
            isReady = true;
        }

        /// <summary>
        /// Current DAQ AI sample rate
        /// </summary>
        public int AISampleRate
        {
            get { return aiSampleRate; }
        }

        /// <summary>
        /// Initialize DAQ(difault: Stop AO and CTR, Stop PFI, Set all line to Input and Low)
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            // Cleared before anything else, so the early return for a missing driver, USB device
            // or configuration also leaves the device not ready.
            isReady = false;
            if (_driver == null || this.UsbDev == null || this.Config == null)
            {
                return false;
            }
            try
            {
                // stop all AD
                _driver.ADCStopClearBuffer();

                // Status codes from all the reset calls are added into this one total. Each loop
                // runs to the end even after an earlier call has failed, and the total is tested
                // only once, after the PFI stop.
                int isSuccess = 0;

                // stop all AO
                for (int i = 0; i < this.Config.DACChannels; i++)
                {
                    isSuccess += _driver.SetDACStart(i, Startup.Stop);
                }

                // stop all Counter
                for (int i = 0; i < this.Config.CTRChannels; i++)
                {
                    isSuccess += _driver.SetCTStart(i, Startup.Stop);
                }

                // all DIO set to low (also for PFI)
                for (int i = 0; i < this.Config.DIOPortNumber; i++)
                {
                    // Port levels are written low before the directions are switched. Every port
                    // from 0 to DIOPortNumber minus 1 gets both writes.
                    isSuccess += _driver.SetDIOState(i, 0);
                }

                // all DIO set to input (also for PFI)
                for (int i = 0; i < this.Config.DIOPortNumber; i++)
                {
                    // 0xff is the direction value this class uses for an all-input port;
                    // DIOReadPort passes the same value, while DIOWritePort passes 0x00 for
                    // all-output.
                    isSuccess += _driver.SetDIODirection(i, 0xff);
                }

                // stop PFI
                if (this.Config.PFIList != null)
                {
                    foreach (DIOPortLine v in this.Config.PFIList)
                    {
                        isSuccess += _driver.SetPFIStart(v.Port, v.Line, Startup.Stop);
                    }
                }

                // The nonzero total is thrown and then caught by this method's own catch block.
                // The caller sees only a false return, not the message.
                if (isSuccess != 0)
                {
                    throw new Exception(string.Format("DAQ Initialize Faild: {0}", isSuccess));
                }

                isReady = true;
            }
            catch
            {
                // Any exception, from the driver or from the total check, ends with isReady false
                // and a false return; nothing propagates to the caller.
                isReady = false;
            }

            return isReady;
        }


        /// <summary>
        /// Device hardware is available
        /// </summary>
        public bool IsDeviceReady { get { return isReady; } }

        #region Set XFer TimeOut
        /// <summary>
        /// Set Device XFer timeout. default is 5000 Ms.
        /// </summary>
        /// <param name="timeoutMs"></param>
        public void SetXferTimeout(uint timeoutMs)
        {
            if (!this.IsDeviceReady)
            {
                throw new Exception("DAQ Device is not ready");
            }
            try
            {
                // Only the bulk-in endpoint of the CyUSB device gets the new timeout value. CyUSB
                // endpoint timeouts are in milliseconds.
                this.UsbDev.BulkInEndPt.TimeOut = timeoutMs;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region DIO Functions
        /// <summary>
        /// Set DIO(P0-P7) Direction
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="direction">Direction: Bit is 0 stands for Input, Bit is 1 stands for Output</param>
        public void DIOSetPortDirection(int port, int direction)
        {
            // Each DIO method follows one pattern. It takes the lock, checks readiness, validates
            // the port (and line where present), calls the driver, and throws on a nonzero status.
            // Holding the lock across the check and the call keeps the sequence from interleaving
            // with another thread's driver calls.
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }

                // Valid ports are 0 to DIOPortNumber minus 1. For example, with 12 ports, port 11
                // passes and port 12 throws. If DIOPortNumber is 0, every port is rejected.
                if (port < 0 || port > this.Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", this.Config.DIOPortNumber - 1));
                }
                try
                {
                    int result = 0;
                    // The direction mask goes to the driver unchanged. Values outside 0x00 to 0xff
                    // are not rejected here.
                    result = _driver.SetDIODirection(port, direction);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set DIO direction error: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Set Line(P0-P7.0 to P7.7) Direction
        /// </summary>
        /// <param name="port">Port number</param>
        /// <param name="line">Line number</param>
        /// <param name="direction">DIODirection.In:Input/DIODirection.Out:Output</param>
        public void DIOSetPortLineDirection(int port, int line, DIODirection direction)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > this.Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", this.Config.DIOPortNumber - 1));
                }
                if (line < 0 || line > 7)
                {
                    throw new Exception("Line number out of range [0 - 7].");
                }
                try
                {
                    int result = 0;
                    // Changes only the direction of the chosen line; its output level is left as
                    // it was.
                    result = _driver.SetDIOLineDirection(port, line, direction);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set DIO direction error: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Get port value
        /// </summary>
        /// <param name="port">Port number</param>
        /// <returns>0-255</returns>
        public int DIOGetPortValue(int port)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > this.Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", this.Config.DIOPortNumber - 1));
                }
                try
                {
                    int result = 0;
                    int p = 0;
                    // The driver fills p through the ref parameter. The value is returned without
                    // masking, so the 0 to 255 range depends on what the driver writes.
                    result = _driver.GetDIOState(port, ref p);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Get DIO state error: {0}", result));
                    }
                    return p;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Get line value
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="line">Line Number</param>
        /// <returns>DIOLevel.Low/DIOLevel.Hight</returns>
        public DIOLevel DIOGetPortLineValue(int port, int line)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > this.Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", this.Config.DIOPortNumber - 1));
                }
                if (line < 0 || line > 7)
                {
                    throw new Exception("Line number out of range [0 - 7].");
                }
                try
                {
                    int result = 0;
                    DIOLevel p = DIOLevel.Low;
                    // Only reads the level; unlike DIOReadPortLine, this does not change the
                    // line's direction first.
                    result = _driver.GetDIOLineState(port, line, ref p);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Get DIO state error: {0}", result));
                    }
                    return p;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Set port output value
        /// </summary>
        /// <param name="port">port number</param>
        /// <param name="value">0x00~0xff.</param>
        public void DIOSetPortValue(int port, int value)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > this.Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", this.Config.DIOPortNumber - 1));
                }
                try
                {
                    int result = 0;
                    // Writes the level byte without touching direction, so lines currently set as
                    // input keep their input direction. DIOWritePort is the variant that forces
                    // the whole port to output first.
                    result = _driver.SetDIOState(port, value);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set DIO state error: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Set line output value
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="line">Line Number</param>
        /// <param name="level">DIOLevel.Low or DIOLevel.High</param>
        public void DIOSetPortLineValue(int port, int line, DIOLevel level)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > this.Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", this.Config.DIOPortNumber - 1));
                }
                if (line < 0 || line > 7)
                {
                    throw new Exception("Line number out of range [0 - 7].");
                }
                try
                {
                    int result = 0;
                    result = _driver.SetDIOLineState(port, line, level);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set DIO state error: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// DIO write line value (Port Line direction is Out)
        /// </summary>
        /// <param name="port">Port number</param>
        /// <param name="line">Line number</param>
        /// <param name="level">DIOLevel.Low or DIOLevel.High</param>
        public void DIOWritePortLine(int port, int line, DIOLevel level)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > this.Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", this.Config.DIOPortNumber - 1));
                }
                if (line < 0 || line > 7)
                {
                    throw new Exception("Line number out of range [0 - 7].");
                }
                try
                {
                    int result = 0;
                    // The line is switched to output before its level is written. If the direction
                    // call fails, the level write is skipped and the exception reports the
                    // direction error.
                    result = _driver.SetDIOLineDirection(port, line, DIODirection.Out);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set DIO direction error: {0}", result));
                    }
                    // Runs only after the direction change has succeeded, so a reported level
                    // error means the line is already an output.
                    result = _driver.SetDIOLineState(port, line, level);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set DIO state error: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// DIO read line value
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public DIOLevel DIOReadPortLine(int port, int line)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > this.Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", this.Config.DIOPortNumber - 1));
                }
                if (line < 0 || line > 7)
                {
                    throw new Exception("Line number out of range [0 - 7].");
                }
                try
                {
                    int result = 0;

                    // Reading switches the line to input as a side effect, so a line that was
                    // driving an output stops being an output after this call. Use
                    // DIOGetPortLineValue to read without changing direction.
                    result = _driver.SetDIOLineDirection(port, line, DIODirection.In);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set DIO direction error: {0}", result));
                    }

                    DIOLevel level = DIOLevel.Low;
                    result = _driver.GetDIOLineState(port, line, ref level);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Get DIO state error: {0}", result));
                    }
                    return level;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Write 8bit data to a port. Port direction is Out.
        /// </summary>
        /// <param name="port">port number(0 to 11)</param>
        /// <param name="value">0x00 to 0xff</param>
        public void DIOWritePort(int port, int value)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > this.Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", this.Config.DIOPortNumber - 1));
                }
                try
                {
                    int result = 0;
                    // 0x00 sets all eight lines of the port to output at once, including lines
                    // that were inputs. The value written next applies to the whole port.
                    result = _driver.SetDIODirection(port, 0x00);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set DIO direction error: {0}", result));
                    }
                    result = _driver.SetDIOState(port, value);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set DIO state error: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Read 8bit data from a port. Port direction is In.
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public int DIOReadPort(int port)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                if (port < 0 || port > this.Config.DIOPortNumber - 1)
                {
                    throw new Exception(string.Format("Port number out of range [0 - {0}].", this.Config.DIOPortNumber - 1));
                }
                try
                {
                    int result = 0;
                    // 0xff sets the whole port to input before the read, so any lines that were
                    // outputs are switched to input by this call.
                    result = _driver.SetDIODirection(port, 0xff);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set DIO direction error: {0}", result));
                    }
                    int p = 0;
                    result = _driver.GetDIOState(port, ref p);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Get DIO state error: {0}", result));
                    }
                    return p;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        #endregion

        #region PFI Functions
        /// <summary>
        /// Set PFI(P3.6 or P7.7) Output Duty.
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="line">Line Number: P3.6 or P7.7</param>
        /// <param name="duty">[0-200]=50% * value, 0=0%, 200=100%</param>
        public void PFISetDutyRate(int port, int line, int duty)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }

                bool isPFI = false;
                DIOPortLine vp = new DIOPortLine(port, line);
                foreach (DIOPortLine v in this.Config.PFIList)
                {
                    if (vp.Equals(v))
                    {
                        isPFI = true;
                        break;
                    }
                }
                if (!isPFI)
                {
                    throw new Exception(string.Format("[Error] P{0}.{1} is not PFI", port, line));
                }

                try
                {
                    int result = 0;

                    // duty is multiplied by 50 before it is sent, and no range check is applied.
                    // For example, 100 becomes 5000 and 200 becomes 10000. PFIStartSquare computes
                    // its duty differently, from the period count.
                    result = _driver.SetPFIDutyRate(port, line, duty * 50);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("[Error]Set FPI Frequency Duty Rate: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Set PFI(P3.6 or P7.7) Output frequence.
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="line">Line Number: P3.6 or P7.7</param>
        /// <param name="frequency">1/Value = Frequency</param>
        /// <remarks>Advice set duty need half value of frequency </remarks>
        public void PFISetFrequency(int port, int line, int frequency)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }

                bool isPFI = false;
                DIOPortLine vp = new DIOPortLine(port, line);
                foreach (DIOPortLine v in this.Config.PFIList)
                {
                    if (vp.Equals(v))
                    {
                        isPFI = true;
                        break;
                    }
                }
                if (!isPFI)
                {
                    throw new Exception(string.Format("[Error] P{0}.{1} is not PFI", port, line));
                }

                try
                {
                    int result = 0;

                    // Integer division turns the frequency into the period count sent to the
                    // driver. For example, 1000 gives 50000 and 3000 gives 16666 (the remainder is
                    // dropped). A frequency of 0 throws DivideByZeroException, and frequencies
                    // above 50000000 give 0.
                    int periodBeat = 50000000 / frequency;
                    result = _driver.SetPFIFrequency(port, line, periodBeat);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("[Error]Set FPI Frequency: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Start PFI(P3.6 or P7.7) generate signal
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="line">Line Number: P3.6 or P7.7</param>
        public void PFIStart(int port, int line)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }

                bool isPFI = false;
                DIOPortLine vp = new DIOPortLine(port, line);
                foreach (DIOPortLine v in this.Config.PFIList)
                {
                    if (vp.Equals(v))
                    {
                        isPFI = true;
                        break;
                    }
                }
                if (!isPFI)
                {
                    throw new Exception(string.Format("[Error] P{0}.{1} is not PFI", port, line));
                }

                try
                {
                    int result = 0;

                    // Sends only the start command. The frequency and duty must already have been
                    // set with PFISetFrequency and PFISetDutyRate; PFIStartSquare sends all three
                    // in one locked call.
                    result = _driver.SetPFIStart(port, line, Startup.Start);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("[Error]Start PFI: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Stop PFI(P3.6 or P7.7) generate signal
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="line">Line Number: P3.6 or P7.7</param>
        public void PFIStop(int port, int line)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }

                bool isPFI = false;
                DIOPortLine vp = new DIOPortLine(port, line);
                foreach (DIOPortLine v in this.Config.PFIList)
                {
                    if (vp.Equals(v))
                    {
                        isPFI = true;
                        break;
                    }
                }
                if (!isPFI)
                {
                    throw new Exception(string.Format("[Error] P{0}.{1} is not PFI", port, line));
                }

                try
                {
                    int result = 0;

                    // Uses the same driver call as PFIStart, with Startup.Stop instead of
                    // Startup.Start; Initialize uses this same call to stop every PFI line.
                    result = _driver.SetPFIStart(port, line, Startup.Stop);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("[Error]Stop PFI: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Set PFI(P3.6 or P7.7) Output to Trigger AI
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="line">Line Number: P3.6 or P7.7</param>
        /// <param name="edge">Rising or Falling Edge</param>
        /// <remarks>Advice set a little time delay, then to start the PFI Output</remarks>
        public void PFITriAI(int port, int line, CTEdge edge)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }

                bool isPFI = false;
                DIOPortLine vp = new DIOPortLine(port, line);
                foreach (DIOPortLine v in this.Config.PFIList)
                {
                    if (vp.Equals(v))
                    {
                        isPFI = true;
                        break;
                    }
                }
                if (!isPFI)
                {
                    throw new Exception(string.Format("[Error] P{0}.{1} is not PFI", port, line));
                }

                try
                {
                    int result = 0;
                    // Only sends the trigger setting with the chosen edge. This method does not
                    // start the PFI output, so PFIStart or PFIStartSquare is still needed
                    // afterwards.
                    result = _driver.SetPFITriAI(port, line, edge);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("[Error]PFI Trigger AI: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Set PFI(P3.6 or P7.7) Output Trigger AO
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="line">Line Number: P3.6 or P7.7</param>
        /// <param name="edge">Rising or Falling Edge</param>
        /// <remarks>Advice set a little time delay, then to start the PFI Output</remarks>
        public void PFITriAO(int port, int line, CTEdge edge)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }

                bool isPFI = false;
                DIOPortLine vp = new DIOPortLine(port, line);
                foreach (DIOPortLine v in this.Config.PFIList)
                {
                    if (vp.Equals(v))
                    {
                        isPFI = true;
                        break;
                    }
                }
                if (!isPFI)
                {
                    throw new Exception(string.Format("[Error] P{0}.{1} is not PFI", port, line));
                }

                try
                {
                    int result = 0;
                    // The call mirrors PFITriAI but targets the analog output trigger; the edge
                    // value is passed through unchanged.
                    result = _driver.SetPFITriAO(port, line, edge);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("[Error]PFI Trigger AI: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Start PFI(P3.6 or P7.7) generate square signal
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="line">Line Number: P3.6 or P7.7</param>
        /// <param name="frequency">
        /// Frequency range: 0.1953KHz ~ 375KHz
        /// </param>
        /// <param name="dutyRate">
        /// [0,1]
        /// </param>
        /// <remarks>
        /// Advice duty is 0.5 for square signal
        /// Advice add a time delay after start
        /// Advice add a time delay after change hardware setting, then to restart this function
        /// </remarks>
        public void PFIStartSquare(int port, int line, int frequency, double dutyRate = 0.5)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }

                bool isPFI = false;
                DIOPortLine vp = new DIOPortLine(port, line);
                foreach (DIOPortLine v in this.Config.PFIList)
                {
                    if (vp.Equals(v))
                    {
                        isPFI = true;
                        break;
                    }
                }
                if (!isPFI)
                {
                    throw new Exception(string.Format("[Error] P{0}.{1} is not PFI", port, line));
                }

                // The duty range is checked only after the PFI membership test and before any
                // driver call, so an invalid duty changes no hardware state.
                if (dutyRate < 0 || dutyRate > 1)
                {
                    throw new Exception("[Error]PFIStartSquare duty range must in [0,1]");
                }
                try
                {
                    int result = 0;

                    // Uses the same period derivation as PFISetFrequency, so the frequency limits
                    // and the division-by-zero case described there apply here as well.
                    int periodBeat = 50000000 / frequency;
                    result = _driver.SetPFIFrequency(port, line, periodBeat);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("[Error]Set FPI Frequency: {0}", result));
                    }

                    // Duty is a fraction of the period count, and the cast drops the fraction. For
                    // example, at 3000 Hz the period count is 16666, so a duty rate of 0.5 gives
                    // 8333 and 0.25 gives 4166.
                    int duty = (int)(periodBeat * dutyRate);
                    result = _driver.SetPFIDutyRate(port, line, duty);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("[Error]Set FPI Frequency Duty Rate: {0}", result));
                    }

                    // Start is sent last, after frequency and duty. If an earlier step fails, the
                    // settings already sent stay on the board and the output is not started.
                    result = _driver.SetPFIStart(port, line, Startup.Start);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("[Error]Start PFI: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        #endregion

        #region Convert Buffer to Voltage
        /// <summary>
        /// Convert AI buffer to volts(when DAQ support AI Sync Sampling)
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="totalPoints">CH.Points*Channels</param>
        /// <param name="amplitude"></param>
        /// <returns>Voltage</returns>
        public List<ChannelDatas> ADCConvertSyncVolts(byte[] buffer, int totalPoints, double amplitude)
        {
            // buffer exist null or length error
            if (buffer == null || buffer.Length < totalPoints)
            {
                throw new Exception(string.Format("buffer length({0}) < totalPoints({1})", buffer.Length, totalPoints));
            }

            // create channel datas
            List<ChannelDatas> result = new List<ChannelDatas>();
            // Samples are grouped by the channel byte that leads each record. A channel appears in
            // the result only if at least one of its records is present in the buffer.
            Dictionary<int, List<double>> tempDatas = new Dictionary<int, List<double>>();

            // convert buffer to voltes
            int index = 0;
            int ch = 0, channelByte = 0, lowByte = 0, midByte = 0, highByte = 0;
            int i16Raw = 0, i32Raw = 0, i24Raw = 0;
            double voltRes = 0;
            // Each point takes four bytes: a channel byte, then low, middle and high data bytes.
            // So totalPoints points read 4 × totalPoints bytes, starting at offset 0, whatever the
            // resolution.
            for (int i = 0; i < totalPoints; i++)
            {
                // Channel information
                channelByte = buffer[index++];
                lowByte = buffer[index++];
                midByte = buffer[index++];
                highByte = buffer[index++];
                ch = channelByte;

                // parse data
                if (Config.ADCResolution == DAQResolution.RES8)
                {
                    // At 8-bit resolution only the low byte is used, and bit 7 marks a negative
                    // value. For example, 0xFF becomes -1, giving -amplitude/127 volts, and 0x80
                    // becomes -128, giving slightly below -amplitude.
                    i16Raw = lowByte;
                    if ((i16Raw & 0x80) == 0x80)
                    {
                        // 0xffffff00 is a uint literal, so the OR is done in long. The int cast
                        // keeps the low 32 bits, which gives the sign-extended negative value.
                        i16Raw = (int)(i16Raw | 0xffffff00);
                    }
                    voltRes = ((double)i16Raw / 127) * amplitude;
                }
                else if (Config.ADCResolution == DAQResolution.RES16)
                {
                    // Two bytes are combined little-endian. For example, low 0xFF and mid 0x7F
                    // give 32767, which is exactly +amplitude, while 0x8000 is sign-extended to
                    // -32768, giving about -1.00003 × amplitude.
                    i32Raw = lowByte + (midByte << 8);
                    if ((i32Raw & 0x00008000) == 0x00008000)
                    {
                        i32Raw = (int)(i32Raw | 0xffff0000);
                    }
                    voltRes = ((double)i32Raw / 32767) * amplitude;
                }
                else if (Config.ADCResolution == DAQResolution.RES24)
                {
                    // Three bytes are combined little-endian, and bit 23 marks a negative value.
                    // 0x7FFFFF (8388607) maps to +amplitude, and 0xFFFFFF maps to -1, giving
                    // -amplitude/8388607.
                    i24Raw = lowByte + (midByte << 8) + (highByte << 16);
                    if ((i24Raw & 0x800000) == 0x800000)
                    {
                        i24Raw = (int)(i24Raw | 0xff000000);
                    }
                    voltRes = ((double)i24Raw / 8388607) * amplitude;
                }
                else
                {
                    // The sync layout handles only the 8-, 16- and 24-bit cases. A 32-bit
                    // configuration throws here, although ADCSampleAsyncVolts does accept it.
                    throw new Exception("The right resolution could not be found");
                }

                // add channel data
                if (tempDatas.ContainsKey(ch))
                {
                    tempDatas[ch].Add(voltRes);
                }
                else
                {
                    List<double> chTemp = new List<double>();
                    tempDatas.Add(ch, chTemp);
                    chTemp.Add(voltRes);
                }
            }

            // build channel datas
            foreach (int key in tempDatas.Keys)
            {
                // The per-channel lists are not sorted here. Callers that need channel order, such
                // as the multi-channel measurement methods, sort the result by Channel themselves.
                ChannelDatas cd = new ChannelDatas(key);
                cd.Datas = tempDatas[key];
                result.Add(cd);
            }

            return result;
        }

        /// <summary>
        /// Convert AI buffer to volts(when DAQ support AI Sync Sampling)
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="totalPoints">CH.Points*Channels</param>
        /// <param name="samplePoints">Points kept per channel</param>
        /// <param name="amplitude"></param>
        /// <returns>Voltage</returns>
        public List<ChannelDatas> ADCConvertSyncVolts(byte[] buffer, int totalPoints, int samplePoints, double amplitude)
        {
            // The sync capture is padded up to a multiple of 120 records, so channels can receive
            // more points than requested; this overload cuts each list back to samplePoints. For
            // example, 3 channels × 50 points request 150 records, and 240 are read back. Each
            // channel keeps its first 50 values and the rest are dropped.
            List<ChannelDatas> ret = ADCConvertSyncVolts(buffer, totalPoints, amplitude);

            foreach (ChannelDatas v in ret)
            {
                // Lists that are shorter than samplePoints are left as they are; they are not
                // padded.
                if (v.Datas.Count > samplePoints)
                {
                    v.Datas.RemoveRange(samplePoints, v.Datas.Count - samplePoints);
                }
            }

            return ret;
        }


        /// <summary>
        /// Convert AI buffer to volts(when DAQ not support AI Sync Sampling)
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="samplePoints"></param>
        /// <param name="amplitude"></param>
        /// <returns>Volt</returns>
        public List<double> ADCSampleAsyncVolts(byte[] buffer, int samplePoints, double amplitude)
        {
            List<double> ret = new List<double>();
            // The async layout carries no channel tag, so conversion yields one flat list, and the
            // WaveUtils routine for the configured resolution is chosen here.
            if (Config.ADCResolution == DAQResolution.RES8)
            {
                ret = WaveUtils.To8Wave(buffer, amplitude, samplePoints);
            }
            else if (Config.ADCResolution == DAQResolution.RES16)
            {
                ret = WaveUtils.To16Wave(buffer, amplitude, samplePoints);
            }
            else if (Config.ADCResolution == DAQResolution.RES24)
            {
                ret = WaveUtils.To24Wave(buffer, amplitude, samplePoints);
            }
            else if (Config.ADCResolution == DAQResolution.RES32)
            {
                // 32-bit resolution is handled only on this path; the sync converter throws for
                // it.
                ret = WaveUtils.To32Wave(buffer, amplitude, samplePoints);
            }
            else
            {
                throw new Exception("The right resolution could not be found");
            }

            return ret;
        }

        /// <summary>
        /// Convert AI buffer to volts(when DAQ not support AI Sync Sampling)
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="buffer"></param>
        /// <param name="amplitude"></param>
        /// <returns></returns>
        public List<ChannelDatas> ADCConvertAsyncVolts(List<int> channels, byte[] buffer, int samplePoints, double amplitude)
        {
            List<ChannelDatas> ret = new List<ChannelDatas>();
            // The samples in res are untagged and are handed out to channels by position in the
            // loop below.
            List<double> res = ADCSampleAsyncVolts(buffer, samplePoints, amplitude);

            // Sorts the caller's list in place, so the caller sees ascending order after this call
            // returns.
            channels.Sort();
            for (int i = 0; i < channels.Count; i++)
            {
                ret.Add(new ChannelDatas(channels[i]));
            }

            int chIndex = 0;
            // Samples are dealt round-robin, so sample i goes to the channel at index i modulo the
            // channel count. For example, with channels {2,5}: res[0] goes to 2, res[1] to 5,
            // res[2] to 2. This matches the data only if the samples arrive interleaved in
            // ascending channel order.
            for (int i = 0; i < samplePoints; i++)
            {
                ret[chIndex].Datas.Add(res[i]);
                chIndex++;
                if (chIndex >= ret.Count)
                {
                    chIndex = 0;
                }
            }

            return ret;
        }
        #endregion

        #region AI
        /// <summary>
        /// AI single channel sample datas
        /// </summary>
        /// <param name="channel">Channel number</param>
        /// <param name="sampleRate"></param>
        /// <param name="samplePoints"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        public List<double> ADCSampleDatas(int channel, int sampleRate, int samplePoints, VoltRange range)
        {
            List<double> ret = new List<double>();
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    int result = 0;
                    // Number mode together with the point count makes this a fixed-length capture.
                    // Every configuration step below must succeed before the start command is
                    // sent.
                    result = _driver.SetADCSampleMode(ADCSampleMode.Number);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set ADC sample mode error: {0}", result));
                    }

                    result = _driver.SetADCSamplePoint(samplePoints);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set ADC sample points error: {0}", result));
                    }

                    // The channel becomes a one-bit mask; channel 3 gives 8. Channel is not
                    // range-checked here. C# masks int shift counts to five bits, so channel 33
                    // gives the same mask as channel 1.
                    int value = 1 << channel;
                    result = _driver.SetADCSampleChannel(value);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set ADC sample channel error: {0}", result));
                    }

                    result = _driver.SetADCRange(range);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set ADC range error: {0}", result));
                    }

                    // Throws if the rate does not divide the ADC clock, before the rate or start
                    // command is sent. It also records aiSampleRate as a side effect.
                    int sampleInterval = GetSampleInterval(sampleRate);
                    result = _driver.SetADCSampleRate(sampleInterval);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set ADC sample rate error: {0}", result));
                    }

                    result = _driver.SetADCSignalType(ADCSignelType.Volt);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set ADC signal type error: {0}", result));
                    }

                    // Start is sent only after mode, points, channel, range, rate and signal type
                    // have all been accepted.
                    result = _driver.SetADCStart(Startup.Start);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Can not start DAQ: {0}", result));
                    }

                    // Async samples take 2 bytes each and sync records take 4. For example, 240
                    // points need 480 or 960 bytes.
                    int bytes = 2 * samplePoints;
                    if (Config.ADCSupportSyncSample)
                    {
                        bytes = 2 * 2 * samplePoints;
                    }

                    // bytes is passed by ref and overwritten with the received count, so the
                    // requested size is kept here for the timeout message.
                    int required = bytes;
                    byte[] readBuff = new byte[bytes];

                    string inspectIn = null;
                    // The stop-and-clear call runs right after the receive, whether or not it
                    // reported success, so the board is stopped before the data is converted or
                    // the timeout is raised.
                    bool isReceived = _driver.ReceiveSampleData(ref readBuff, ref bytes, ref inspectIn);
                    _driver.ADCStopClearBuffer();
                    if (isReceived)
                    {
                        int packets;
                        if (Config.ADCSupportSyncSample)
                        {
                            // The number of received bytes divided by 4 gives the record count;
                            // for example, 960 bytes give 240 records. With one channel in the
                            // mask, the first ChannelDatas entry is the one holding the data.
                            packets = bytes / 4;
                            List<ChannelDatas> lch = ADCConvertSyncVolts(readBuff, packets, samplePoints, DAQConfig.VoltRangeToDouble(range));
                            ret = lch[0].Datas;
                        }
                        else
                        {
                            packets = bytes / 2;
                            ret = ADCSampleAsyncVolts(readBuff, packets, DAQConfig.VoltRangeToDouble(range));
                        }
                    }
                    else
                    {
                        // The message reports the inspection text from the driver along with both
                        // byte counts: the number requested and the number actually received.
                        throw new Exception(string.Format("DAQ sample timeout[{0}], Require bytes: {1}, Receive Bytes:{2}", inspectIn, required, bytes));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return ret;
        }


        /// <summary>
        /// AI Multi-Channel Sample
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samplePoints"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        public List<ChannelDatas> ADCSampleChannels(List<int> channels, int sampleRate, int samplePoints, VoltRange range)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    int result = 0;

                    result = _driver.SetADCSampleMode(ADCSampleMode.Number);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set ADC sample mode error: {0}", result));
                    }
                    result = _driver.SetADCSamplePoint(samplePoints);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set ADC sample points error: {0}", result));
                    }
                    // Requested channels are ORed into a bit mask; {0,2,9} gives 1 + 4 + 512 =
                    // 517. A duplicated channel sets its bit only once but is still counted in
                    // channels.Count below, which raises the expected total.
                    int value = 0;
                    for (int i = 0; i < channels.Count; i++)
                    {
                        value |= 1 << channels[i];
                    }
                    result = _driver.SetADCSampleChannel(value);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set ADC sample channel error: {0}", result));
                    }
                    result = _driver.SetADCRange(range);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set ADC range error: {0}", result));
                    }
                    int sampleInterval = GetSampleInterval(sampleRate);
                    result = _driver.SetADCSampleRate(sampleInterval);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set ADC sample rate error: {0}", result));
                    }
                    result = _driver.SetADCSignalType(ADCSignelType.Volt);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set ADC signal type error: {0}", result));
                    }

                    result = _driver.SetADCStart(Startup.Start);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Can not start DAQ: {0}", result));
                    }

                    // On the async path the expected total is points × channels at 2 bytes each; 3
                    // channels × 100 points give 300 samples and 600 bytes.
                    int channelCount = channels.Count;
                    int totalPoints = samplePoints * channelCount;
                    int required = 2 * totalPoints;
                    if (Config.ADCSupportSyncSample)
                    {
                        totalPoints = samplePoints * channelCount;
                        // On the sync path the record count is rounded up to a multiple of 120.
                        // For example, 300 becomes 360, which needs 1440 bytes, while 240 stays
                        // 240.
                        if (totalPoints % 120 != 0)
                        {
                            totalPoints = ((totalPoints / 120) + 1) * 120;
                        }
                        required = 2 * 2 * totalPoints;
                    }

                    // Saves the request size for the timeout message, because required is
                    // overwritten with the received count.
                    int requestedBytes = required;
                    byte[] readBuff = new byte[required];
                    string inspectIn = null;
                    bool isReceived = _driver.ReceiveSampleData(ref readBuff, ref required, ref inspectIn);
                    _driver.ADCStopClearBuffer();

                    if (isReceived)
                    {
                        List<ChannelDatas> data = new List<ChannelDatas>();
                        if (Config.ADCSupportSyncSample)
                        {
                            // totalPoints here is the rounded record count, and the samplePoints
                            // overload trims each channel back to the requested length.
                            data = ADCConvertSyncVolts(readBuff, totalPoints, samplePoints, DAQConfig.VoltRangeToDouble(range));
                        }
                        else
                        {
                            // On the async path totalPoints is the interleaved sample count across
                            // all channels. The caller's channels list is also sorted in place
                            // inside this call.
                            data = ADCConvertAsyncVolts(channels, readBuff, totalPoints, DAQConfig.VoltRangeToDouble(range));
                        }

                        return data;
                    }

                    throw new Exception(string.Format("DAQ sample timeout[{0}], Require bytes: {1}, Received bytes: {2}", inspectIn, requestedBytes, required));
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Sample AI and return average voltage
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <returns></returns>
        /// <remarks>Default sample rate is 100K</remarks>
        public double ADCSampleOnce(int channel, VoltRange range, int sampleRate = 100000)
        {
            try
            {
                // Captures SampleOncePoints (240) points through ADCSampleDatas, which takes the
                // lock; this method takes no lock of its own.
                List<double> data = ADCSampleDatas(channel, sampleRate, SampleOncePoints, range);
                double ret = 0;
                // The result is the mean of the captured samples; for example, 240 samples summing
                // to 240.0 give 1.0. An empty or null result returns 0.
                if (data != null && data.Count > 0)
                {
                    foreach (double d in data)
                    {
                        ret += d;
                    }
                    ret /= data.Count;
                }
                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Sample AI Config
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="sampleMode"></param>
        /// <param name="signelType"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samplePoints"></param>
        /// <returns></returns>
        public bool ADCSampleConfig(int channel, ADCSampleMode sampleMode, ADCSignelType signelType, VoltRange range, int sampleRate, int samplePoints)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }

                int result = 0;
                // The channel argument goes to the driver unchanged, so it acts as the channel bit
                // mask. ADCSampleDatas shifts 1 by the channel instead; here, 0x05 would select
                // channels 0 and 2.
                result = _driver.SetADCSampleChannel(channel);
                // The None values leave that setting untouched, and the point count is sent only
                // in Number mode. Status codes are added up, and a nonzero total produces false
                // rather than an exception.
                if (sampleMode != ADCSampleMode.None)
                {
                    result += _driver.SetADCSampleMode(sampleMode);
                    if (sampleMode == ADCSampleMode.Number)
                    {
                        result += _driver.SetADCSamplePoint(samplePoints);
                    }
                }
                if (signelType != ADCSignelType.None)
                {
                    result += _driver.SetADCSignalType(signelType);
                }
                // VoltRange.None leaves the range unchanged.
                if (range != VoltRange.None)
                {
                    result += _driver.SetADCRange(range);
                }
                // A rate of zero or less skips the rate step. A positive rate that does not divide
                // the ADC clock throws from GetSampleInterval instead of returning false.
                if (sampleRate > 0)
                {
                    int ret = GetSampleInterval(sampleRate);
                    result += _driver.SetADCSampleRate(ret);
                }
                // Only the final sum is checked, so every step runs even after an earlier one has
                // failed.
                if (result == 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Start AI
        /// </summary>
        /// <returns></returns>
        /// <remarks>send sample command to device</remarks>
        public bool ADCSampleStart()
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }

                // Sends only the start command. DeviceReadData and DeviceReadBuffer only receive,
                // so ADCSampleConfig and this method must run before them, and ADCSampleStop ends
                // the run.
                if (_driver.SetADCStart(Startup.Start) == 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Stop AI
        /// </summary>
        /// <returns></returns>
        /// <remarks>clear buffer after sampling</remarks>
        public bool ADCSampleStop()
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    // Any exception from the stop call is swallowed and reported as false.
                    _driver.ADCStopClearBuffer();
                    return true;
                }
                catch { }
                return false;
            }
        }
        #endregion

        #region AO
        /// <summary>
        /// Generate a DC AO
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="volt"></param>
        /// <remarks>If AO has been running, the new AO will coverage the initial AO</remarks>
        /// <remarks>Precision is ~2mV</remarks>
        public void DACGenerateDC(int channel, double volt)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    // This check sits inside the try, so the rethrow in the catch block carries
                    // the range error to the caller.
                    if (channel < 0 || channel > this.Config.DACChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", this.Config.DACChannels - 1));
                    }

                    // Only the upper bound is checked; negative voltages are passed on to the
                    // scaling below.
                    if (volt > this.Config.DACMaxVolt)
                    {
                        throw new Exception(string.Format("Voltage out of range [0 - {0}].", this.Config.DACMaxVolt));
                    }

                    // The output is stopped before the mode and value change. This nested call
                    // takes objLock again, which is allowed because the same thread already holds
                    // it.
                    DACStopOutput(channel);
                    int result = 0;
                    result = _driver.SetDACOutputMode(channel, DACModeValue.Volt);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set DAC output mode error: {0}", result));
                    }
                    // The voltage is scaled by 32767/10 and rounded with Convert.ToInt32, which
                    // rounds halves to even. For example, 10 V gives 32767, 5 V gives 16383.5,
                    // which rounds to 16384, and -10 V gives -32767.
                    int value = Convert.ToInt32(volt * 32767d / 10d);
                    result = _driver.SetDACOutputVolt(channel, value);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set DAC output volt error: {0}", result));
                    }
                    result = _driver.SetDACStart(channel, Startup.Start);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Can not start DAC: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Config AO waveform data and parameter
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="bs"></param>
        /// <param name="updateRate"></param>
        private void DACWaveConfig(int channel, byte[] bs, int updateRate)
        {
            // The steps run in a fixed order: stop, upload the samples, waveform mode, update
            // rate, then start. This method takes no lock or readiness check of its own; every
            // caller already holds objLock and has checked readiness.
            this.DACStopOutput(channel);
            int result = 0;
            // The third argument is a fixed 400 for every waveform; only the channel and the
            // sample bytes vary.
            result = _driver.SendDACWave(channel, bs, 400);
            if (result != 0)
            {
                throw new Exception(string.Format("Set DAC waveform data error: {0}", result));
            }
            result = _driver.SetDACOutputMode(channel, DACModeValue.Waveform);
            if (result != 0)
            {
                throw new Exception(string.Format("Set DAC output mode error: {0}", result));
            }
            result = _driver.SetDACUpdateRate(channel, updateRate);
            if (result != 0)
            {
                throw new Exception(string.Format("Set DAC update rate error: {0}", result));
            }
            result = _driver.SetDACStart(channel, Startup.Start);
            if (result != 0)
            {
                throw new Exception(string.Format("Can not start DAC: {0}", result));
            }
        }

        /// <summary>
        /// Generate a Sine waveform AO
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="frequency"></param>
        /// <param name="amplitude"></param>
        /// <param name="sampleRate"></param>
        /// <param name="offset"></param>
        /// <remarks>Supported Sample Rate:max value is 1000K,1000K can sample single wave(>=10Hz)</remarks>
        /// <remarks>Suggest Sample Rate：100K, single wave(>=50Hz)</remarks>
        public void DACGenerateSine(int channel, double frequency, double amplitude, int sampleRate, double offset = 0)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > this.Config.DACChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", this.Config.DACChannels - 1));
                    }
                    // The requested rate is checked against the board's maximum DAC update rate.
                    // Amplitude is then checked only against the positive limit, and offset is not
                    // checked at all.
                    if (sampleRate > this.Config.DACMaxUpdateRate)
                    {
                        throw new Exception(string.Format("Parameter error: Sample rate can not greater than {0}.", this.Config.DACMaxUpdateRate));
                    }
                    if (amplitude > this.Config.DACMaxVolt)
                    {
                        throw new Exception(string.Format("Amplitude greater than maximum output voltage {0}.", this.Config.DACMaxVolt));
                    }
                    // t is the number of points in one period, truncated as GenerateSine builds
                    // them; it must fit in the DAC FIFO. For example, 100000 / 1000 Hz = 100 points.
                    int t = (int)(sampleRate / frequency);
                    if (t > this.Config.DACFIFO)
                    {
                        throw new Exception(string.Format("Parameter error: Sample rate is too large for frequency."));
                    }

                    byte[] output;
                    // The generated period is scaled against DACMaxVolt and packed into 16-bit
                    // sample bytes before it is uploaded.
                    WaveUtils.DoubleToInt16(WaveUtils.GenerateSine(amplitude, sampleRate, frequency, offset), this.Config.DACMaxVolt, out output);

                    // Sets the DAC clock divider so that t points span one period: OSCFrequency /
                    // (frequency × t). For example, 100000 / 3000 Hz truncates t to 33, so the
                    // divider becomes OSCFrequency/99000 rather than OSCFrequency/100000, keeping
                    // the period exact.
                    int updateRate = Convert.ToInt32((1 / frequency / t) * this.Config.OSCFrequency);

                    DACWaveConfig(channel, output, updateRate);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Generate a Triangle waveform AO
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="frequency"></param>
        /// <param name="amplitude"></param>
        /// <param name="sampleRate"></param>
        /// <param name="offset"></param>
        /// <remarks>Supported Sample Rate:max value is 1000K,1000K can sample single wave(>=10Hz)</remarks>
        /// <remarks>Suggest Sample Rate：100K, single wave(>=50Hz)</remarks>
        public void DACGenerateTriangle(int channel, double frequency, double amplitude, int sampleRate, double offset = 0)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > this.Config.DACChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", this.Config.DACChannels - 1));
                    }
                    if (sampleRate > this.Config.DACMaxUpdateRate)
                    {
                        throw new Exception(string.Format("Parameter error: Sample rate can not greater than {0}.", this.Config.DACMaxUpdateRate));
                    }
                    if (amplitude > this.Config.DACMaxVolt)
                    {
                        throw new Exception(string.Format("Amplitude greater than maximum output voltage {0}.", this.Config.DACMaxVolt));
                    }
                    // Follows the same steps as DACGenerateSine: t is the truncated number of
                    // points in one period, and it must fit in DACFIFO.
                    int t = (int)(sampleRate / frequency);
                    if (t > this.Config.DACFIFO)
                    {
                        throw new Exception(string.Format("Parameter error: Sample rate is too large for frequency."));
                    }

                    byte[] output;
                    WaveUtils.DoubleToInt16(WaveUtils.GenerateTriangle(amplitude, sampleRate, frequency, offset), this.Config.DACMaxVolt, out output);

                    // Computed the same way as in DACGenerateSine, so the truncation of t
                    // stretches each point so that one period lasts exactly 1/frequency.
                    int updateRate = Convert.ToInt32((1 / frequency / t) * this.Config.OSCFrequency);

                    DACWaveConfig(channel, output, updateRate);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }


        /// <summary>
        /// Generate a Square waveform AO
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="amplitude"></param>
        /// <param name="frequency"></param>
        /// <param name="sampleRate"></param>
        /// <param name="offset"></param>
        /// <param name="dutyRatio">(high time)/(high time + low time)</param>
        /// <remarks>Supported Sample Rate:max 1000K,can sample to 100KHz</remarks>
        /// <remarks>Suggest Sample Rate：100K, can sample to 10KHz</remarks>
        public void DACGenerateSquare(int channel, double amplitude, double frequency, double sampleRate, double offset = 0, double dutyRatio = 0.5)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > this.Config.DACChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 , {0}].", this.Config.DACChannels - 1));
                    }
                    if (sampleRate > this.Config.DACMaxUpdateRate)
                    {
                        throw new Exception(string.Format("Parameter error: Sample rate can not greater than {0}.", this.Config.DACMaxUpdateRate));
                    }
                    // Keeps at least ten points per period. For example, at a 100000 rate,
                    // frequencies from 1 to 10000 Hz pass. Here sampleRate is a double, so the
                    // limit is not truncated.
                    if (frequency > sampleRate / 10 || frequency < 1)
                    {
                        throw new Exception(string.Format("Parameter error: frequency out of range [1,{0}].", sampleRate / 10));
                    }
                    if (amplitude > this.Config.DACMaxVolt)
                    {
                        throw new Exception(string.Format("Amplitude greater than maximum output voltage {0}.", this.Config.DACMaxVolt));
                    }
                    int t = (int)(sampleRate / frequency);
                    if (t > this.Config.DACFIFO)
                    {
                        throw new Exception(string.Format("Parameter error: Sample rate is too large for frequency."));
                    }
                    // The duty range is checked last, after the rate, frequency, amplitude and
                    // FIFO checks, and before anything is sent.
                    if (dutyRatio > 1 || dutyRatio < 0)
                    {
                        throw new Exception(string.Format("Parameter error: duty ratio out of range [0,1]."));
                    }

                    byte[] output;
                    WaveUtils.DoubleToInt16(WaveUtils.GenerateSquare(amplitude, sampleRate, frequency, dutyRatio, offset), this.Config.DACMaxVolt, out output);

                    int updateRate = Convert.ToInt32((1 / frequency / t) * this.Config.OSCFrequency);

                    DACWaveConfig(channel, output, updateRate);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Generate a custom waveform AO
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="frequency"></param>
        /// <param name="wave"></param>
        /// <remarks>Supported Sample Rate:max value is 1000K,1000K can sample single wave(>=10Hz)</remarks>
        /// <remarks>Suggest Sample Rate：100K, single wave(>=50Hz)</remarks>
        public void DACGenerateCustom(int channel, double frequency, double[] wave)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > this.Config.DACChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 , {0}].", this.Config.DACChannels - 1));
                    }
                    // The wave must fit in the DAC FIFO. An empty array passes this check and then
                    // fails at wave[0] with IndexOutOfRangeException.
                    if (wave.Length > this.Config.DACFIFO)
                    {
                        throw new Exception(string.Format("Wave length count not greater than {0}.", this.Config.DACFIFO));
                    }

                    // Finds the minimum and maximum in one pass, so both ends of the wave can be
                    // checked against the symmetric ±DACMaxVolt window.
                    double min = wave[0];
                    double max = wave[0];
                    for (int j = 0; j < wave.Length; j++)
                    {
                        if (wave[j] > max)
                        {
                            max = wave[j];
                        }
                        if (wave[j] < min)
                        {
                            min = wave[j];
                        }
                    }
                    if (min < -this.Config.DACMaxVolt || max > this.Config.DACMaxVolt)
                    {
                        throw new Exception(string.Format("Max value or min value out of range [{0}, {1}].", -this.Config.DACMaxVolt, this.Config.DACMaxVolt));
                    }

                    byte[] output;
                    WaveUtils.DoubleToInt16(wave, this.Config.DACMaxVolt, out output);
                    // The whole array is one period, so the divider is OSCFrequency / (frequency ×
                    // length). For example, 200 points at 50 Hz give OSCFrequency/10000.
                    int updateRate = Convert.ToInt32((1 / frequency / wave.Length) * this.Config.OSCFrequency);

                    DACWaveConfig(channel, output, updateRate);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Stop AO output
        /// </summary>
        /// <param name="channel"></param>
        public void DACStopOutput(int channel)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > this.Config.DACChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", this.Config.DACChannels - 1));
                    }
                    int result = 0;
                    // Sends only the stop command; the waveform data and mode already on the board
                    // are not cleared here.
                    result = _driver.SetDACStart(channel, Startup.Stop);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Can not stop DAC: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }
        #endregion

        #region CTR
        /// <summary>
        /// Loop sample Counter POS/NEG edge
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="edge"></param>
        /// <param name="timeMS"></param>
        /// <returns></returns>
        /// <remarks>Input .3V ~ 4.7V pulse</remarks>
        public uint CounterReadEdge(int channel, CTEdge edge, int timeMS)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > this.Config.CTRChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", this.Config.CTRChannels - 1));
                    }
                    int result = 0;
                    // Edge counting sets the mode, then the edge, then starts; the counter is read
                    // after the wait and stopped after the read.
                    result = _driver.SetCTMode(channel, CTMode.Edge);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set Counter mode error: {0}", result));
                    }
                    result = _driver.SetCTEdge(channel, edge);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set Counter edge type error: {0}", result));
                    }
                    result = _driver.SetCTStart(channel, Startup.Start);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Can not start Counter: {0}", result));
                    }
                    // The sleep happens inside objLock, so every other device call from another
                    // thread waits the full timeMS.
                    System.Threading.Thread.Sleep(timeMS);

                    uint temp = 0;
                    // The value is read while the counter is still running, and the raw count is
                    // returned without conversion.
                    result = _driver.GetCTValue(channel, ref temp);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Get Counter number error: {0}", result));
                    }
                    result = _driver.SetCTStart(channel, Startup.Stop);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Can not stop Counter: {0}", result));
                    }
                    return temp;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Loop sample Counter cycle
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="timeMS"></param>
        /// <param name="periodCount">[1-50]</param>
        /// <returns>us</returns>
        /// <remarks>Accuracy ns</remarks>
        public double CounterReadPeriod(int channel, int timeMS, uint periodCount = 50)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > this.Config.CTRChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", this.Config.CTRChannels - 1));
                    }
                    // Only the upper bound is checked. A periodCount of 0 passes, and because the
                    // divisor below is converted to double, the result becomes Infinity or NaN
                    // instead of an exception.
                    if (periodCount > this.Config.CTRMaxPeriodCount)
                    {
                        throw new Exception(string.Format("Period count out of range [0 - {0}].", this.Config.CTRMaxPeriodCount));
                    }
                    int result = 0;
                    result = _driver.SetCTMode(channel, CTMode.Cycle);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set Counter mode error: {0}", result));
                    }
                    result = _driver.SetCTPeriodCount(channel, (int)periodCount);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set period count error: {0}", result));
                    }
                    result = _driver.SetCTStart(channel, Startup.Start);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Can not start Counter: {0}", result));
                    }

                    System.Threading.Thread.Sleep(timeMS);
                    uint temp = 0;
                    result = _driver.GetCTValue(channel, ref temp);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Get Counter number error: {0}", result));
                    }
                    result = _driver.SetCTStart(channel, Startup.Stop);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Can not stop Counter: {0}", result));
                    }

                    // The count is divided by the number of periods to get ticks per period, then
                    // converted to microseconds. For example, 5000000 ticks over 50 periods give
                    // 100000 ticks; with a 100 MHz OSCFrequency that is 1000 µs.
                    return ((temp / ((double)periodCount)) * 1000000) / this.Config.OSCFrequency;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Loop sample Counter pulse width
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="ctmode"></param>
        /// <param name="timeMS"></param>
        /// <returns></returns>
        public double CounterReadPulseWidth(int channel, CTMode ctmode, int timeMS)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > this.Config.CTRChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", this.Config.CTRChannels - 1));
                    }
                    int result = 0;
                    // Any CTMode the caller passes is sent, and the raw count is converted to
                    // microseconds whatever the mode, holding the lock during the wait.
                    result = _driver.SetCTMode(channel, ctmode);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set Counter mode error: {0}", result));
                    }
                    result = _driver.SetCTStart(channel, Startup.Start);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Can not start Counter: {0}", result));
                    }

                    System.Threading.Thread.Sleep(timeMS);
                    uint temp = 0;
                    result = _driver.GetCTValue(channel, ref temp);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Get Counter number error: {0}", result));
                    }
                    result = _driver.SetCTStart(channel, Startup.Stop);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Can not stop Counter: {0}", result));
                    }

                    // Ticks are converted to microseconds: ticks × 10^6 / OSCFrequency.
                    return (temp * 1000000d) / this.Config.OSCFrequency;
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
        /// <param name="edge">Only cucle when mode is CTMode.Edge(ignore on other mode)</param>
        /// <param name="periodCount">Only cucle when mode is CTMode.Cycle(ignore on other mode),[1-50]</param>
        public void CounterStart(int channel, CTMode mode, CTEdge edge, uint periodCount)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > this.Config.CTRChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", this.Config.CTRChannels - 1));
                    }
                    int result = 0;
                    result = _driver.SetCTMode(channel, mode);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Set Counter mode error: {0}", result));
                    }
                    // The edge is sent only in Edge mode, and only when it is not None.
                    if (mode == CTMode.Edge && edge != CTEdge.None)
                    {
                        result = _driver.SetCTEdge(channel, edge);
                        if (result != 0)
                        {
                            throw new Exception(string.Format("Set Counter edge type error: {0}", result));
                        }
                    }
                    // Any nonzero period count is sent, whatever the mode, with no upper-bound
                    // check here, unlike CounterRead and CounterReadPeriod.
                    if (periodCount > 0)
                    {
                        result = _driver.SetCTPeriodCount(channel, (int)periodCount);
                        if (result != 0)
                        {
                            throw new Exception(string.Format("Set period count error: {0}", result));
                        }
                    }
                    result = _driver.SetCTStart(channel, Startup.Start);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Can not start Counter: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }

        /// <summary>
        /// Read Counter value
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="mode"></param>
        /// <param name="periodCount"></param>
        /// <returns></returns>
        /// <remarks>call CounterStart() first, then call this function</remarks>
        public double CounterRead(int channel, CTMode mode, uint periodCount = 50)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > this.Config.CTRChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", this.Config.CTRChannels - 1));
                    }
                    // This periodCount should match the one given to CounterStart, because Cycle
                    // mode divides the raw count by it.
                    if (periodCount > this.Config.CTRMaxPeriodCount)
                    {
                        throw new Exception(string.Format("Period count out of range [0 - {0}].", this.Config.CTRMaxPeriodCount));
                    }
                    int result = 0;
                    uint temp = 0;
                    // The counter is only read here, never started or stopped, so CounterStart
                    // must have run for the value to reflect a measurement.
                    result = _driver.GetCTValue(channel, ref temp);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Get Counter number error: {0}", result));
                    }
                    if (mode == CTMode.Edge)
                    {
                        return temp;
                    }
                    if (mode == CTMode.Cycle)
                    {
                        // Gives the same microseconds-per-period conversion as CounterReadPeriod.
                        // The two pulse-width modes below use the plain ticks-to-microseconds
                        // form.
                        return ((temp / ((double)periodCount)) * 1000000) / this.Config.OSCFrequency;
                    }
                    if (mode == CTMode.PositivePulseWidth)
                    {
                        return (temp * 1000000d) / this.Config.OSCFrequency;
                    }
                    if (mode == CTMode.NegativePulseWidth)
                    {
                        return (temp * 1000000d) / this.Config.OSCFrequency;
                    }
                    // Edge mode and any mode not listed return the raw count.
                    return temp;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Stop Counter
        /// </summary>
        /// <param name="channel"></param>
        public void CounterStop(int channel)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    if (channel < 0 || channel > this.Config.CTRChannels - 1)
                    {
                        throw new Exception(string.Format("Channel number out of range [0 - {0}].", this.Config.CTRChannels - 1));
                    }
                    // Sends only the stop command; the counter's mode and settings are not reset
                    // here.
                    int result = _driver.SetCTStart(channel, Startup.Stop);
                    if (result != 0)
                    {
                        throw new Exception(string.Format("Can not stop Counter: {0}", result));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        #endregion

        #region Expand Functions
        /// <summary>
        /// A protype Function of MeasureVoltageAC
        /// </summary>
        /// <param name="channel">Channel Number</param>
        /// <param name="range"></param>
        /// <param name="sampleRate">450Hz~400KHz</param>
        /// <param name="samples">Sample Rate Must be divisible by Resolution 240</param>
        /// <param name="startBand">>=1</param>
        /// <param name="endBand"><=800</param>
        /// <returns></returns>
        protected ACResult MeasureVoltageACBase(int channel, VoltRange range, int sampleRate, int samples, int startBand, int endBand, int harmonicNumber)
        {
            ACResult acResult = new ACResult();

            // Captures through ADCSampleDatas, which takes the lock. The analysis below runs
            // outside the lock.
            List<double> datas = this.ADCSampleDatas(channel, sampleRate, samples, range);
            sampleRate = this.AISampleRate;

            double sumVolt = 0, sumVoltSquare = 0, avg = 0, rms = 0, acrms = 0;
            // An empty capture throws here, because the minimum and maximum start from the first
            // sample.
            double min = datas[0], max = datas[0];
            double pkpk = 0;

            // Iterates over the requested sample count, not datas.Count, so a capture shorter than
            // samples throws ArgumentOutOfRangeException.
            for (int i = 0; i < samples; i++)
            {
                sumVoltSquare += Math.Pow(datas[i], 2);
                sumVolt += datas[i];
                if (datas[i] > max)
                {
                    max = datas[i];
                }
                if (min > datas[i])
                {
                    min = datas[i];
                }
            }
            avg = sumVolt / samples;
            rms = Math.Sqrt(sumVoltSquare / samples);

            // The AC rms is the population standard deviation, sqrt(rms² − mean²). For example,
            // samples {1,3} give mean 2 and rms √5, so AC rms is 1. For a constant signal a small
            // negative rounding remainder makes Math.Sqrt return NaN.
            acrms = Math.Sqrt(rms * rms - avg * avg);
            pkpk = max - min;

            AnalyzeResult thdResult = new AnalyzeResult(0, 0, 0, 0, 0, 0);
            try
            {
                // Analysis failures are swallowed. BaseFrequency, THD, THDN, SNR and SINAD then
                // keep the zero values of the placeholder result, while the time-domain figures
                // are still filled in.
                thdResult = ThdUtils.SignalAnalyze(datas.ToArray(), sampleRate, startBand, endBand, harmonicNumber);
            }
            catch
            {
            }

            acResult.Min = min;
            acResult.Max = max;
            acResult.Avg = avg;
            acResult.Rms = rms;
            acResult.ACrms = acrms;
            acResult.Pkpk = pkpk;
            acResult.BaseFrequency = thdResult.Frequency;
            acResult.THD = thdResult.THD;
            acResult.THDN = thdResult.THDN;
            acResult.SNR = thdResult.SNR;
            acResult.SINAD = thdResult.SINAD;

            return acResult;
        }

        /// <summary>
        /// Measure voltage AC rms and frequency
        /// </summary>
        /// <param name="channel">Channel Number</param>
        /// <param name="range"></param>
        /// <param name="sampleRate">450Hz~400KHz</param>
        /// <param name="samples">Sample Rate Must be divisible by Resolution 240</param>
        /// <param name="startBand">>=1</param>
        /// <param name="endBand"><=800</param>
        /// <returns></returns>
        public ACResult MeasureVoltageAC(int channel, VoltRange range, int sampleRate, int samples, int startBand, int endBand, int harmonicNumber = 10)
        {
            // Forwards all arguments unchanged; harmonicNumber defaults to 10.
            return MeasureVoltageACBase(channel, range, sampleRate, samples, startBand, endBand, harmonicNumber);
        }


        /// <summary>
        /// A protype Function of MeasureVoltageACMulti
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samples"></param>
        /// <param name="startBand"></param>
        /// <param name="endBand"></param>
        /// <param name="harmonicNumber"></param>
        /// <returns></returns>
        public ACResult[] MeasureVoltageACMultiBase(int[] channels, VoltRange range, int sampleRate, int samples, int startBand, int endBand, int harmonicNumber)
        {
            List<ACResult> acResults = new List<ACResult>();
            List<int> chs = new List<int>();
            chs.AddRange(channels);

            // chs is a copy of the caller's array, so sorting inside the async conversion does not
            // reorder the array that was passed in.
            List<ChannelDatas> chSamples = this.ADCSampleChannels(chs, sampleRate, samples, range);
            sampleRate = this.AISampleRate;
            // Results follow ascending channel number, not argument order; channels {7,1} yield
            // the result for 1 first.
            chSamples.Sort((ch1, ch2) => { return ch1.Channel.CompareTo(ch2.Channel); });
            foreach (ChannelDatas chData in chSamples)
            {
                // The chip is channel / 8, and chNum counts how many requested channels share that
                // chip, used for the per-channel rate.
                int chip = this.GetAIChannelChip(chData.Channel);
                int chNum = this.GetAIChipChannelNumber(chs, chip);
                List<double> datas = chData.Datas;

                double sumVolt = 0, sumVoltSquare = 0, avg = 0, rms = 0, acrms = 0;
                double min = datas[0], max = datas[0];
                double pkpk = 0;

                for (int i = 0; i < samples; i++)
                {
                    sumVoltSquare += Math.Pow(datas[i], 2);
                    sumVolt += datas[i];
                    if (datas[i] > max)
                    {
                        max = datas[i];
                    }
                    if (min > datas[i])
                    {
                        min = datas[i];
                    }
                }
                avg = sumVolt / samples;
                rms = Math.Sqrt(sumVoltSquare / samples);

                acrms = Math.Sqrt(rms * rms - avg * avg);
                pkpk = max - min;

                // Each channel's effective rate is found by splitting the board rate. Async splits
                // it across all requested channels; sync splits it only across channels on the
                // same chip. For example, at 96000 with channels {0,1,8}: async gives 32000 each,
                // while sync gives 48000 for channels 0 and 1 and 96000 for channel 8.
                int cusSampleRate = sampleRate / chs.Count;
                if (this.Config.ADCSupportSyncSample) { cusSampleRate = sampleRate / chNum; }

                // If SignalAnalyze throws for a channel, that channel keeps this all-zero result
                // while the other channels are still analysed.
                AnalyzeResult thdResult = new AnalyzeResult(0, 0, 0, 0, 0, 0);
                try
                {
                    thdResult = ThdUtils.SignalAnalyze(datas.ToArray(), cusSampleRate, startBand, endBand, harmonicNumber);
                }
                catch
                {
                }

                ACResult acResult = new ACResult();
                acResult.Min = min;
                acResult.Max = max;
                acResult.Avg = avg;
                acResult.Rms = rms;
                acResult.ACrms = acrms;
                acResult.Pkpk = pkpk;
                acResult.BaseFrequency = thdResult.Frequency;
                acResult.THD = thdResult.THD;
                acResult.THDN = thdResult.THDN;
                acResult.SNR = thdResult.SNR;
                acResult.SINAD = thdResult.SINAD;

                acResults.Add(acResult);
            }

            return acResults.ToArray();
        }


        /// <summary>
        /// Measure Multi-Channel AC Voltage rms and frequency
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samples"></param>
        /// <param name="startBand"></param>
        /// <param name="endBand"></param>
        /// <returns></returns>
        public ACResult[] MeasureVoltageACMulti(int[] channels, VoltRange range, int sampleRate, int samples, int startBand, int endBand, int harmonicNumber = 10)
        {
            // Forwards all arguments unchanged; harmonicNumber defaults to 10.
            return MeasureVoltageACMultiBase(channels, range, sampleRate, samples, startBand, endBand, harmonicNumber);
        }

        /// <summary>
        /// Measure AC voltage 
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samples"></param>
        /// <param name="startBand"></param>
        /// <param name="endBand"></param>
        /// <returns></returns>
        public MeasureACResult MeasureVoltageACWithDatasBase(int channel, VoltRange range, int sampleRate, int samples, int startBand, int endBand, int harmonicNumber)
        {
            ACResult acResult = new ACResult();

            // Captures and analyses the same way as MeasureVoltageACBase; the raw samples are also
            // returned alongside the figures.
            List<double> datas = this.ADCSampleDatas(channel, sampleRate, samples, range);
            sampleRate = this.AISampleRate;

            double sumVolt = 0, sumVoltSquare = 0, avg = 0, rms = 0, acrms = 0;
            double min = datas[0], max = datas[0];
            double pkpk = 0;

            for (int i = 0; i < samples; i++)
            {
                sumVoltSquare += Math.Pow(datas[i], 2);
                sumVolt += datas[i];
                if (datas[i] > max)
                {
                    max = datas[i];
                }
                if (min > datas[i])
                {
                    min = datas[i];
                }
            }
            avg = sumVolt / samples;
            rms = Math.Sqrt(sumVoltSquare / samples);

            acrms = Math.Sqrt(rms * rms - avg * avg);
            pkpk = max - min;

            AnalyzeResult thdResult = new AnalyzeResult(0, 0, 0, 0, 0, 0);
            try
            {
                thdResult = ThdUtils.SignalAnalyze(datas.ToArray(), sampleRate, startBand, endBand, harmonicNumber);
            }
            catch
            {
            }

            acResult.Min = min;
            acResult.Max = max;
            acResult.Avg = avg;
            acResult.Rms = rms;
            acResult.ACrms = acrms;
            acResult.Pkpk = pkpk;
            acResult.BaseFrequency = thdResult.Frequency;
            acResult.THD = thdResult.THD;
            acResult.THDN = thdResult.THDN;
            acResult.SNR = thdResult.SNR;
            acResult.SINAD = thdResult.SINAD;

            MeasureACResult mResult = new MeasureACResult();
            // The captured list object itself is stored in the result, not a copy.
            mResult.Datas = datas;
            mResult.Result = acResult;
            return mResult;
        }

        /// <summary>
        /// Measure AC voltage and return sample datas
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samples"></param>
        /// <param name="startBand"></param>
        /// <param name="endBand"></param>
        /// <returns></returns>
        public MeasureACResult MeasureVoltageACWithDatas(int channel, VoltRange range, int sampleRate, int samples, int startBand, int endBand, int harmonicNumber = 10)
        {
            // Forwards all arguments unchanged; harmonicNumber defaults to 10.
            return MeasureVoltageACWithDatasBase(channel, range, sampleRate, samples, startBand, endBand, harmonicNumber);
        }

        /// <summary>
        /// A protype Function of MeasureVoltageACMultiWithDatas() and  MeasureVoltageACMultiWithDatasFast() 
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samples"></param>
        /// <param name="startBand"></param>
        /// <param name="endBand"></param>
        /// <param name="harmonicNumber"></param>
        /// <param name="isFast"></param>
        /// <returns></returns>
        public MeasureACResult[] MeasureVoltageACMultiWithDatasBase(int[] channels, VoltRange range, int sampleRate, int samples, int startBand, int endBand, int harmonicNumber, bool isFast)
        {
            List<MeasureACResult> mAcResults = new List<MeasureACResult>();
            List<int> chs = new List<int>();
            chs.AddRange(channels);

            // Captures all channels at once, then computes per-channel statistics and spectral
            // figures as MeasureVoltageACMultiBase does, keeping each channel's samples in its
            // result.
            List<ChannelDatas> chSamples = this.ADCSampleChannels(chs, sampleRate, samples, range);
            sampleRate = this.AISampleRate;
            chSamples.Sort((ch1, ch2) => { return ch1.Channel.CompareTo(ch2.Channel); });
            foreach (ChannelDatas chData in chSamples)
            {
                int chip = this.GetAIChannelChip(chData.Channel);
                int chNum = this.GetAIChipChannelNumber(chs, chip);
                List<double> datas = chData.Datas;

                double sumVolt = 0, sumVoltSquare = 0, avg = 0, rms = 0, acrms = 0;
                double min = datas[0], max = datas[0];
                double pkpk = 0;

                for (int i = 0; i < samples; i++)
                {
                    sumVoltSquare += Math.Pow(datas[i], 2);
                    sumVolt += datas[i];
                    if (datas[i] > max)
                    {
                        max = datas[i];
                    }
                    if (min > datas[i])
                    {
                        min = datas[i];
                    }
                }
                avg = sumVolt / samples;
                rms = Math.Sqrt(sumVoltSquare / samples);
                acrms = Math.Sqrt(rms * rms - avg * avg);
                pkpk = max - min;

                // The per-channel rate is split the same way as in MeasureVoltageACMultiBase:
                // across all channels for async, across same-chip channels for sync.
                int cusSampleRate = sampleRate / chs.Count;
                if (this.Config.ADCSupportSyncSample) { cusSampleRate = sampleRate / chNum; }
                AnalyzeResult thdResult = new AnalyzeResult(0, 0, 0, 0, 0, 0);
                try
                {
                    thdResult = ThdUtils.SignalAnalyze(datas.ToArray(), cusSampleRate, startBand, endBand, harmonicNumber);
                }
                catch
                {
                }

                ACResult acResult = new ACResult();
                acResult.Min = min;
                acResult.Max = max;
                acResult.Avg = avg;
                acResult.Rms = rms;
                acResult.ACrms = acrms;
                acResult.Pkpk = pkpk;
                acResult.BaseFrequency = thdResult.Frequency;
                acResult.THD = thdResult.THD;
                acResult.THDN = thdResult.THDN;
                acResult.SNR = thdResult.SNR;
                acResult.SINAD = thdResult.SINAD;

                MeasureACResult mAcResult = new MeasureACResult();
                // Each result holds that channel's list from the capture, in ascending channel
                // order.
                mAcResult.Datas = datas;
                mAcResult.Result = acResult;
                mAcResults.Add(mAcResult);
            }

            return mAcResults.ToArray();
        }


        /// <summary>
        /// Measure Multi-Channel AC Voltage rms and frequency and return sample datas
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samples"></param>
        /// <param name="startBand"></param>
        /// <param name="endBand"></param>
        /// <returns></returns>
        public MeasureACResult[] MeasureVoltageACMultiWithDatas(int[] channels, VoltRange range, int sampleRate, int samples, int startBand, int endBand, int harmonicNumber = 10)
        {
            // Passes false for isFast; the other arguments go through unchanged.
            return MeasureVoltageACMultiWithDatasBase(channels, range, sampleRate, samples, startBand, endBand, harmonicNumber, false);
        }

        /// <summary>
        /// Measure Multi-Channel AC Voltage rms and frequency and return sample datas
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samples"></param>
        /// <param name="startBand"></param>
        /// <param name="endBand"></param>
        /// <returns></returns>
        public MeasureACResult[] MeasureVoltageACMultiWithDatasFast(int[] channels, VoltRange range, int sampleRate, int samples, int startBand, int endBand, int harmonicNumber = 10)
        {
            // Passes true for isFast; the other arguments go through unchanged.
            return MeasureVoltageACMultiWithDatasBase(channels, range, sampleRate, samples, startBand, endBand, harmonicNumber, true);
        }

        /// <summary>
        /// Measure volt DC
        /// </summary>
        /// <param name="channel">Channel Number</param>
        /// <param name="range"></param>
        /// <param name="sampleRate">450Hz~400KHz</param>
        /// <param name="samples">Sample Rate Must be divisible by Resolution 240</param>
        /// <returns></returns>
        public double MeasureVoltageDC(int channel, VoltRange range, int sampleRate, int samples)
        {
            // Makes one fixed-length capture on one channel and returns the mean of its first
            // samples points.
            List<double> datas = this.ADCSampleDatas(channel, sampleRate, samples, range);

            double volt = 0;
            for (int i = 0; i < samples; i++)
            {
                volt += datas[i];
            }

            // samples of 0 makes this 0/0, which is NaN for doubles; no exception is raised.
            return volt / samples;
        }

        /// <summary>
        /// Mutil-Channel Measure volt DC
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samples"></param>
        /// <returns></returns>
        public double[] MeasureVoltageDCMulti(int[] channels, VoltRange range, int sampleRate, int samples)
        {
            List<double> volts = new List<double>();

            List<int> chs = new List<int>();
            chs.AddRange(channels);

            // One capture covers all channels, and the per-channel means are returned in ascending
            // channel order after the sort below.
            List<ChannelDatas> chSamples = this.ADCSampleChannels(chs, sampleRate, samples, range);
            chSamples.Sort((ch1, ch2) => { return ch1.Channel.CompareTo(ch2.Channel); });
            foreach (ChannelDatas chData in chSamples)
            {
                List<double> datas = chData.Datas;

                double sumVolt = 0, avg = 0;

                // Only the first samples values are averaged; if a channel list is shorter, the
                // indexing throws.
                for (int i = 0; i < samples; i++)
                {
                    sumVolt += datas[i];
                }
                avg = sumVolt / samples;

                volts.Add(avg);
            }

            return volts.ToArray();
        }

        /// <summary>
        /// Measure voltage DC and return samples datas
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samples"></param>
        /// <returns></returns>
        public MeasureDCResult MeasureVoltageDCWithDatas(int channel, VoltRange range, int sampleRate, int samples)
        {
            MeasureDCResult mResult = new MeasureDCResult();

            // The sample list is stored in the result before averaging, so the caller gets the
            // same values the mean was taken from.
            List<double> datas = this.ADCSampleDatas(channel, sampleRate, samples, range);
            mResult.Datas = datas;

            double volt = 0;
            for (int i = 0; i < samples; i++)
            {
                volt += datas[i];
            }
            double avg = volt / samples;
            mResult.Result = avg;

            return mResult;
        }

        /// <summary>
        /// Mutil-Channel Measure volt DC and return samples datas
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samples"></param>
        /// <returns></returns>
        public MeasureDCResult[] MeasureVoltageDCMultiWithDatas(int[] channels, VoltRange range, int sampleRate, int samples)
        {
            List<MeasureDCResult> mResults = new List<MeasureDCResult>();

            List<int> chs = new List<int>();
            chs.AddRange(channels);

            // Captures all channels once and returns each channel's samples with their mean,
            // sorted by channel number.
            List<ChannelDatas> chSamples = this.ADCSampleChannels(chs, sampleRate, samples, range);
            chSamples.Sort((ch1, ch2) => { return ch1.Channel.CompareTo(ch2.Channel); });
            foreach (ChannelDatas chData in chSamples)
            {
                List<double> datas = chData.Datas;

                double volt = 0;
                for (int i = 0; i < samples; i++)
                {
                    volt += datas[i];
                }
                double avg = volt / samples;

                MeasureDCResult mResult = new MeasureDCResult();
                mResult.Datas = datas;
                mResult.Result = avg;
                mResults.Add(mResult);
            }

            return mResults.ToArray();
        }
        #endregion

        /// <summary>
        /// A protype Function of MeasureSNR()
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samplePoints"></param>
        /// <returns></returns>
        private List<DCVoltResult> AnalyseDC(int[] channels, VoltRange range, int sampleRate, int samplePoints)
        {
            List<DCVoltResult> ret = new List<DCVoltResult>();

            List<int> aiChannels = new List<int>();
            aiChannels.AddRange(channels);

            // Captures all channels once and sorts by channel, so MeasureSNR can pair results by
            // index.
            List<ChannelDatas> data = this.ADCSampleChannels(aiChannels, sampleRate, samplePoints, range);
            data.Sort((ch1, ch2) => { return ch1.Channel.CompareTo(ch2.Channel); });

            sampleRate = this.AISampleRate;

            foreach (ChannelDatas chd in data)
            {
                List<double> datas = chd.Datas;

                double sumVolt = 0, sumVoltSquare = 0, avg = 0, rms = 0, acrms = 0;
                double min = datas[0], max = datas[0];
                double pkpk = 0;

                for (int i = 0; i < samplePoints; i++)
                {
                    sumVoltSquare += Math.Pow(datas[i], 2);
                    sumVolt += datas[i];
                    if (datas[i] > max)
                    {
                        max = datas[i];
                    }
                    if (min > datas[i])
                    {
                        min = datas[i];
                    }
                }
                avg = sumVolt / samplePoints;
                rms = Math.Sqrt(sumVoltSquare / samplePoints);

                // Gives the same population standard deviation as in the AC measurements, and it
                // is the figure MeasureSNR compares.
                acrms = Math.Sqrt(rms * rms - avg * avg);
                pkpk = max - min;

                DCVoltResult dR = new DCVoltResult(chd.Channel);
                dR.Min = min;
                dR.Max = max;
                dR.Avg = avg;
                dR.Rms = rms;
                dR.ACrms = acrms;
                dR.Pkpk = pkpk;

                ret.Add(dR);
            }
            return ret;
        }

        /// <summary>
        /// Measures noise with the output stopped, then signal with a sine running, on the listed
        /// inputs. Each SNRResult is built from the two AC rms figures for one channel. Both
        /// captures use a fixed ±10 V range.
        /// </summary>
        public SNRResult[] MeasureSNR(int AOChannel, int AOFrequency, double volt, int[] AIChannels, int sampleRate, int samplePoints)
        {
            List<SNRResult> res = new List<SNRResult>();

            // The output is stopped first, and the two-second waits let the inputs settle. This
            // method holds no lock, so the waits do not block other callers.
            DACStopOutput(AOChannel);
            System.Threading.Thread.Sleep(2000);
            List<DCVoltResult> noiseResults = AnalyseDC(AIChannels, VoltRange.Plus_Minus_10V, sampleRate, samplePoints);

            // The DAC rate is 100000 below 1000 Hz and 1000000 from 1000 Hz upward. At 1000 Hz
            // that gives 1000 points per period.
            int sampleRateDAC = 100000;
            if (AOFrequency >= 1000) { sampleRateDAC = 1000000; }
            DACGenerateSine(AOChannel, AOFrequency, volt, sampleRateDAC, 0);
            System.Threading.Thread.Sleep(2000);
            // Second capture, taken with the sine running, with the same channels, rate and point
            // count as the noise capture.
            List<DCVoltResult> signalResults = AnalyseDC(AIChannels, VoltRange.Plus_Minus_10V, sampleRate, samplePoints);

            for (int i = 0; i < signalResults.Count; i++)
            {
                int ch = signalResults[i].Channel;
                // Results are paired by index. Both lists come from the same channel list and are
                // sorted by channel, so index i refers to the same channel in both.
                res.Add(new SNRResult(ch, noiseResults[i].ACrms, signalResults[i].ACrms));
            }

            DACStopOutput(AOChannel);

            return res.ToArray();
        }


        /// <summary>
        /// Analyze single signal SNR
        /// </summary>
        /// <param name="AIChannels"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samplePoints"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        public SNRResult[] MeasureSignalSNR(int[] AIChannels, int sampleRate, int samplePoints, VoltRange range)
        {
            // A null or empty channel array throws before any capture.
            if (AIChannels == null || AIChannels.Length == 0)
            {
                throw new Exception("AI Channel can not be null or zero size");
            }

            // A channel listed twice still gives one result.
            int count = new HashSet<int>(AIChannels).Count;
            List<SNRResult> res = new List<SNRResult>();
            List<int> aiChannels = new List<int>();
            aiChannels.AddRange(AIChannels);

            //create collect datas structure
            List<List<ChannelDatas>> okDatas = new List<List<ChannelDatas>>();
            List<List<ChannelDatas>> mmDatas = new List<List<ChannelDatas>>();
            Dictionary<int, bool> okResult = new Dictionary<int, bool>();
            // Per-channel state lives in fixed arrays of 24, indexed directly by channel number,
            // so channels must lie in 0 to 23 or indexing throws.
            int[] chOK = new int[24];
            int[] chMM = new int[24];
            int[] flag = new int[24];
            for (int i = 0; i < 24; i++)
            {
                okDatas.Add(new List<ChannelDatas>());
                mmDatas.Add(new List<ChannelDatas>());
                chOK[i] = 0;
                chMM[i] = 0;
                flag[i] = 0;
                okResult.Add(i, false);
            }

            //analyze
            try
            {
                // Captures repeat until every distinct channel has a result. There is no iteration
                // limit; the loop ends only then or when a capture throws.
                while (count > 0)
                {
                    List<ChannelDatas> chData = this.ADCSampleChannels(aiChannels, sampleRate, samplePoints, range);
                    sampleRate = this.AISampleRate;

                    for (int k = 0; k < chData.Count; k++)
                    {
                        int ch = chData[k].Channel;

                        // Captures with AC rms at or below 0.01 go to mmDatas and chMM, and
                        // captures above it go to okDatas and chOK. flag records which group the
                        // previous capture of that channel joined: 1 for okDatas, 2 for mmDatas.
                        if (NumerationUtils.ACRMS(chData[k].Datas.ToArray()) <= 0.01)
                        {
                            if (flag[ch] == 0 || flag[ch] == 1) //OK Data
                            {
                                // Entering the low group restarts its list with this capture and
                                // sets its count to 1; the high group's list is kept.
                                mmDatas[ch].Clear();
                                mmDatas[ch].Add(chData[k]);

                                chMM[ch] = 1;
                                flag[ch] = 2;
                            }
                            else if (flag[ch] == 2 && chMM[ch] < 3)
                            {
                                // Consecutive low captures are added until there are three; once
                                // there are three, further ones are ignored.
                                mmDatas[ch].Add(chData[k]);
                                chMM[ch]++;

                                // A channel is finished once both groups hold three consecutive
                                // captures. For example, the sequence high, high, high, low, low,
                                // low finishes on the sixth capture. A high, high, low, high run
                                // restarts the high group at one.
                                if (!okResult[ch] && chMM[ch] == 3 && chOK[ch] == 3)
                                {
                                    okResult[ch] = true;
                                    count--;

                                    //calc
                                    double[] datOk = okDatas[ch][2].Datas.ToArray();
                                    // Only the third capture of each group is analysed; the
                                    // earlier two only confirm that the level was steady.
                                    double[] datMM = mmDatas[ch][2].Datas.ToArray();
                                    SNRResult ret = ThdUtils.AnalyzeSNR_TD(datOk, datMM, sampleRate);

                                    //add
                                    ret.Channel = ch;
                                    res.Add(ret);
                                }
                            }
                        }
                        else // Max/Min Data
                        {
                            // Entering the high group restarts okDatas with this capture, and its
                            // count resets to 1.
                            if (flag[ch] == 0 || flag[ch] == 2)
                            {
                                okDatas[ch].Clear();
                                okDatas[ch].Add(chData[k]);

                                chOK[ch] = 1;
                                flag[ch] = 1;
                            }
                            else if (flag[ch] == 1 && chOK[ch] < 3)
                            {
                                okDatas[ch].Add(chData[k]);
                                chOK[ch]++;

                                // Follows the same completion rule as the low branch, so whichever
                                // group reaches three last triggers the analysis.
                                if (!okResult[ch] && chMM[ch] == 3 && chOK[ch] == 3)
                                {
                                    okResult[ch] = true;
                                    count--;

                                    //calc
                                    double[] datOk = okDatas[ch][2].Datas.ToArray();
                                    double[] datMM = mmDatas[ch][2].Datas.ToArray();
                                    SNRResult ret = ThdUtils.AnalyzeSNR_TD(datOk, datMM, sampleRate);

                                    //add
                                    ret.Channel = ch;
                                    res.Add(ret);
                                }
                            }
                        }
                    }

                    // A 10 ms pause separates captures. Results accumulate in completion order,
                    // not channel order.
                    System.Threading.Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
                // Logs with the device ID, then rethrows with throw;, which keeps the original
                // stack trace.
                LogUtils.Error("[" + this.ID + "]AO Sample Fail", ex);
                throw;
            }

            return res.ToArray();
        }


        /// <summary>
        /// Device Read datas to buffer
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="packet"></param>
        /// <returns></returns>
        public bool DeviceReadBuffer(ref byte[] buffer, ref int packet)
        {
            lock (objLock)
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                try
                {
                    // Passes the caller's buffer and packet count to the driver by ref, so both
                    // may be replaced or updated. The returned bool is the driver's result.
                    return _driver.ReceivePacketsData(ref buffer, ref packet);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Parse buffer to datas, make datas[0]~datas[i] to be data[ch]
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="datas"></param>
        /// <param name="len"></param>
        public void DeviceParseBuffer(byte[] buffer, ref byte[] datas, ref int len)
        {
            // With a null buffer, len is set to 0 and datas is left unchanged.
            if (buffer == null)
            {
                len = 0;
                return;
            }
            // The output is sized to the whole input as an upper bound, since payloads are always
            // smaller than their packets; it is trimmed at the end.
            datas = new byte[buffer.Length];
            int rptr = 0, datas_len = 0;
            while (rptr < buffer.Length)
            {
                // The buffer is stepped through one PacketLen at a time. rptr always advances, and
                // a short trailing chunk fails the length test and is skipped.
                byte[] packet = DataConvert.SubBytes(buffer, rptr, PacketLen);
                rptr += PacketLen;
                if (packet != null && packet.Length == PacketLen)
                {
                    // A packet is used only if its checksum passes and byte 6 marks it as a data
                    // packet.
                    if (this._driver.CheckSum(packet) && packet[6] == (byte)CmdType.Data)
                    {
                        // Bytes 10 and 11 give the payload length, little-endian, and the payload
                        // starts at offset 12. For example, 0x40 then 0x01 give 320.
                        int dataLen = packet[10] + (packet[11] << 8);
                        byte[] payload = DataConvert.SubBytes(packet, 12, dataLen);
                        // If fewer bytes are available than the declared length, the whole payload
                        // is dropped; it is not truncated.
                        if (payload != null && payload.Length >= dataLen)
                        {
                            Array.Copy(payload, 0, datas, datas_len, dataLen);
                            datas_len += dataLen;
                        }
                    }
                    else
                    {
                        // A checksum failure or a non-data packet is logged, with bytes 6 to 8 and
                        // a 4-byte value from offset 10, and then skipped.
                        int errorInfo = DataConvert.Bytes2Int(packet, 10, 4);
                        LogUtils.Error(string.Format("[Receive Data Error]:cmd type[{0}], ", packet[6])
                                        + string.Format("function type[{0}], function code[{1}], ", packet[7], packet[8])
                                        + string.Format("data[{0}]", errorInfo), null);
                    }
                }
            }

            len = datas_len;
            // The result is cut down to the bytes actually collected, and len gives the same
            // count.
            datas = DataConvert.SubBytes(datas, 0, len);
        }


        /// <summary>
        /// Read online data(only for one channel sample)
        /// </summary>
        /// <param name="datas"></param>
        /// <param name="totalPoints"></param>
        /// <param name="maxVolt"></param>
        /// <returns></returns>
        /// <remarks>totalPoints = sample Points, it's not support multiple AI channels read together</remarks>
        [Obsolete("use DeviceReadData(List<int>,int,double,ref List<ChannelDatas>) instead of this")]
        public bool DeviceReadData(ref List<double> datas, int totalPoints, double maxVolt)
        {
            try
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                // Rounds up to a multiple of 240 points; for example, 500 becomes 720. The
                // caller's value is not changed.
                if (totalPoints % SampleOncePoints != 0)
                {
                    totalPoints = ((totalPoints / SampleOncePoints) + 1) * SampleOncePoints;
                }

                // Assumes the 2-byte async layout and always uses the async converter, whatever
                // Config.ADCSupportSyncSample says.
                int datasLen = totalPoints * 2;
                byte[] buffer = new byte[datasLen];
                string inspectIn = null;
                // Only the receive and conversion are locked; the readiness check runs before the
                // lock is taken.
                lock (objLock)
                {
                    bool res = _driver.ReceiveSampleData(ref buffer, ref datasLen, ref inspectIn);
                    if (res)
                    {
                        // On a failed receive, datas is left unchanged and false is returned.
                        datas = ADCSampleAsyncVolts(buffer, totalPoints, maxVolt);
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Read online data(support multiple AI channels read together)
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="totalPoints">channlel sample points</param>
        /// <param name="maxVolt"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        public bool DeviceReadData(List<int> channels, int totalPoints, double maxVolt, ref List<ChannelDatas> datas)
        {
            try
            {
                if (!this.IsDeviceReady)
                {
                    throw new Exception("DAQ Device is not ready");
                }
                // Rounds the count up to a multiple of 240; for example, 500 becomes 720, which
                // needs 1440 bytes async or 2880 bytes sync.
                if (totalPoints % SampleOncePoints != 0)
                {
                    totalPoints = ((totalPoints / SampleOncePoints) + 1) * SampleOncePoints;
                }

                int datasLen = totalPoints * 2;
                // The sync layout uses 4-byte tagged records, while the async layout uses 2-byte
                // untagged samples.
                if (this.Config.ADCSupportSyncSample)
                {
                    if (totalPoints % 120 != 0)
                    {
                        totalPoints = ((totalPoints / 120) + 1) * 120;
                    }

                    datasLen = totalPoints * 4;
                }
                byte[] buffer = new byte[datasLen];
                string inspectIn = null;
                lock (objLock)
                {
                    bool res = _driver.ReceiveSampleData(ref buffer, ref datasLen, ref inspectIn);
                    if (res)
                    {
                        if (Config.ADCSupportSyncSample)
                        {
                            // In sync mode the result has one entry per channel tag found in the
                            // buffer; the channels argument is not used.
                            datas = ADCConvertSyncVolts(buffer, totalPoints, maxVolt);
                        }
                        else
                        {
                            // In async mode totalPoints is the sample count across all channels,
                            // dealt round-robin. For example, 720 points over 3 channels give 240
                            // each, and channels is sorted in place.
                            datas = ADCConvertAsyncVolts(channels, buffer, totalPoints, maxVolt);
                        }
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }




        #region Get MB Functions
        /// <summary>
        /// Get how many chips to build current Channels
        /// </summary>
        /// <param name="channels"></param>
        /// <returns></returns>
        public int GetAIChipNumber(List<int> channels)
        {
            // Counts the distinct chips. For example, channels {0,3,8,17} map to chips 0, 0, 1 and
            // 2, giving 3. An empty list gives 0.
            Dictionary<int, int> chipOfChannels = new Dictionary<int, int>();
            foreach (int channel in channels)
            {
                int chip = this.GetAIChannelChip(channel);
                if (chipOfChannels.ContainsKey(chip))
                {
                    chipOfChannels[chip]++;
                }
                else
                {
                    chipOfChannels.Add(chip, 1);
                }
            }

            return chipOfChannels.Count;
        }


        /// <summary>
        /// Get how many channels from a chip
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="chip"></param>
        /// <returns></returns>
        public int GetAIChipChannelNumber(List<int> channels, int chip)
        {
            // Counts the requested channels on the given chip. For example, {0,3,8} gives 2 for
            // chip 0 and 0 for chip 5. A duplicated channel is counted twice.
            int number = 0;
            Dictionary<int, int> chipOfChannels = new Dictionary<int, int>();
            foreach (int channel in channels)
            {
                int channelChip = this.GetAIChannelChip(channel);
                if (chipOfChannels.ContainsKey(channelChip))
                {
                    chipOfChannels[channelChip]++;
                }
                else
                {
                    chipOfChannels.Add(channelChip, 1);
                }
            }

            if (chipOfChannels.ContainsKey(chip))
            {
                number = chipOfChannels[chip];
            }
            else
            {
                number = 0;
            }

            return number;
        }

        /// <summary>
        /// get channel is belong chip
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public int GetAIChannelChip(int channel)
        {
            // Eight channels per chip: 0 to 7 give chip 0 and 8 to 15 give chip 1. Integer
            // division truncates toward zero, so -1 also gives 0.
            return channel / 8;
        }

        private int GetSampleInterval(int sampleRate)
        {
            // The quotient is computed twice, once rounded by Convert.ToInt32 and once unrounded.
            // With floating-point division, 12.5 rounds to 12, the two differ and the rate is
            // rejected; 10.0 passes. A zero rate throws before anything is sent.
            int intervalTemp = Convert.ToInt32(Config.ADCFrequency / sampleRate);
            double exactInterval = Config.ADCFrequency / sampleRate;
            // The rate is accepted only when the divider is exact, so the board never runs at a
            // rate other than the one requested.
            if (intervalTemp != exactInterval)
            {
                throw new Exception(string.Format("Basic Frequency ÷ SampleRate = {0}\r\nSampleRate({1}) has to be divisible by Basic Frequency({2})", exactInterval, sampleRate, Config.OSCFrequency));
            }

            // Recorded before the caller sends the divider, so aiSampleRate already holds the new
            // rate even if the driver then rejects it.
            aiSampleRate = (int)(Config.ADCFrequency / intervalTemp);

            return intervalTemp;
        }

        #endregion
    }
}
