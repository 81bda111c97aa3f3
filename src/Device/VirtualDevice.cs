using System;
using System.Collections.Generic;
using CyUSB;
using System.Threading;
using System.Windows.Forms;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.IntegralTransforms;
using System.Numerics;
using BELRENIA.DorteTro.Driver.Model;
using BELRENIA.DorteTro.Driver.Protocol;
using BELRENIA.DorteTro.Driver.Device.Control;
using BELRENIA.DorteTro.Driver.Protocol.Model;

namespace BELRENIA.DorteTro.Driver.Device
{
    /// <summary>
    /// Implements the device interface entirely in memory. Only the DIO calls keep state, and the
    /// other operations return zero, false or a new empty list.
    /// </summary>
    public class VirtualDevice : DAQDevice, IDevice
    {
        #region Private Property

        /// <summary>
        /// Set once in a constructor and never replaced, so Config always returns the same object
        /// that was built or passed in.
        /// </summary>
        private DAQConfig _config;

        private DAQDeviceInfo _deviceInfo;

        private DIOControl DIO;

        /// <summary>
        /// Nothing in this class assigns a value, so AISampleRate reads as zero.
        /// </summary>
        private int aiSampleRate;

        #endregion

        #region Public Property

        /// <summary>
        /// 设备配置
        /// </summary>
        public DAQConfig Config
        {
            get { return _config; }
        }

        /// <summary>
        /// 设备信息
        /// </summary>
        public DAQDeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
        }

        /// <summary>
        /// 模拟量采样率
        /// </summary>
        public int AISampleRate { get { return aiSampleRate; } }

        #endregion

        #region Constructors

        /// <summary>
        /// 构造函数
        /// </summary>
        public VirtualDevice()
        {
            string model = "Virtual";
            string sn = "0123456789";

            DAQConfig config = new DAQConfig();

            //DIO Resource
            config.DIOPortNumber = 4;
            // Both PFI lines sit on port 0, so square-wave output on them shares port 0 with
            // ordinary DIO use.
            config.PFIList.Add(new DIOPortLine(0, 0)); //Dev0 Port0 Line0
            config.PFIList.Add(new DIOPortLine(0, 1)); //Dev0 Port0 Line1

            //DIO/CTR Resource
            config.CTRChannels = 2;         //Counter Channel Numbers  
            // 20-bit counter resolution means counts up to 2^20 - 1 = 1048575.
            config.CTRResolution = 20;
            // This is the largest periodCount a caller should pass to the counter methods. The
            // defaults of 50 fall within it.
            config.CTRMaxPeriodCount = 200;
            config.CTRModes.Add(CTMode.Cycle);
            config.CTRModes.Add(CTMode.Edge);
            config.CTRModes.Add(CTMode.NegativePulseWidth);
            config.CTRModes.Add(CTMode.PositivePulseWidth);

            //DAC Resoure
            config.DACBits = 16;                //DAC11, DAC16      //DAC bits
            config.DACChannels = 2;             //DAC Channel number
            config.DACFIFO = 1024;              //DAC FIFO  
            config.DACMaxUpdateRate = 1200000;    //DAC11: 120MSPS, DAC16  1200KSPS   
            config.DACMaxVolt = 10;             //Range: [-10~10V]    
            // 65535 is 2^16 - 1, the largest code of the 16-bit DAC set in DACBits.
            config.DACResolution = 65535;       //DAC bit, 11,16,...    

            //ADC Resource
            config.ADCDifferentialChannels = 8;
            config.ADCSingleChannels = 8;
            config.ADCResolution = DAQResolution.RES16;         //ADC 16
            // At a 50,000,000 Hz clock, the 800000 sample rate below is a divide of 62.5.
            config.ADCFrequency = 50000000;             //ADC Frequency,  50,000,000 Hz            
            config.ADCSupportVoltage = true;            //Support Voltage
            config.ADCSupportMultiChannel = true;       //Support Multi Channel
            // Reported maximum sample rate. Sampling calls here ignore the rate and return no
            // data.
            config.ADCSampleRate = 800000;              
            // ADCRanges keeps the order of the adds. Reordering them changes which range is first.
            config.ADCRanges.Add(VoltRange.Plus_Minus_10V);
            config.ADCRanges.Add(VoltRange.Plus_Minus_5V);
            config.ADCRanges.Add(VoltRange.Plus_Minus_2_5V);
            config.ADCRanges.Add(VoltRange.Plus_Minus_2V);
            config.ADCRanges.Add(VoltRange.Plus_Minus_1V);
            config.ADCRanges.Add(VoltRange.Plus_Minus_500mV);
            config.ADCRanges.Add(VoltRange.Plus_Minus_200mV);
            config.ADCRanges.Add(VoltRange.Plus_Minus_100mV);
            //DeviceInfo
            DAQDeviceInfo info = new DAQDeviceInfo("Brilano,FT8202A," + sn + ",V1.0");

            _model = DAQModel.FTVirtual;
            // In the default constructor the id is the model string, so every default instance
            // reports the same id.
            _id = model;
            // _sn is taken from the parsed device info rather than from the local sn string, so
            // both constructors fill it the same way.
            _sn = info.serialNumber;

            _config = config;
            _deviceInfo = info;

            // Port states exist only for indices below config.DIOPortNumber. With the default
            // constructor that is ports 0 to 3, and every DIO method indexes this control by port.
            DIO = new DIOControl(config.DIOPortNumber);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id"></param>
        /// <param name="config"></param>
        /// <param name="info"></param>
        public VirtualDevice(string id, DAQConfig config, DAQDeviceInfo info)
        {
            _model = DAQModel.FTVirtual;
            _id = id;
            // The serial number is read from info, so info must be non-null. The id argument is
            // stored as given.
            _sn = info.serialNumber;

            _config = config;
            _deviceInfo = info;

            // The port count comes from the supplied config, so config must be non-null and its
            // DIOPortNumber sets which port indices are valid.
            DIO = new DIOControl(config.DIOPortNumber);
        }

        #endregion

        #region Initialize Functions

        /// <summary>
        /// Device Ready
        /// </summary>
        public bool IsDeviceReady { get { return true; } }

        /// <summary>
        /// 初始化设备
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            // Puts the in-memory port states back to their reset values. There is no hardware to
            // fail, so this always returns true.
            DIO.Reset();

            return true;
        }

        #endregion

        #region DIO Operations
        /// <summary>
        /// Set DIO direction
        /// </summary>
        /// <param name="port">port number</param>
        /// <param name="direction">port direction{0x00~0xFF}</param>
        public void DIOSetPortDirection(int port, int direction)
        {
            // Direction is a bit mask in the range 0x00 to 0xFF, one bit per line. DIOWritePort
            // uses 0xFF and DIOReadPort uses 0x00 for the all-out and all-in cases.
            DIO[port].SetDirection(direction);
        }

        /// <summary>
        /// Set DIO direction
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="line">Port Line Number</param>
        /// <param name="direction">Line Direction{In,Out}</param>
        public void DIOSetPortLineDirection(int port, int line, DIODirection direction)
        {
            DIO[port].SetPinDirection(line, direction);
        }

        /// <summary>
        /// Get DIO Value
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <returns>Port value</returns>
        public int DIOGetPortValue(int port)
        {
            // Only reads the stored value and leaves the direction as it is. This is what
            // separates it from DIOReadPort.
            return DIO[port].GetValue();
        }

        /// <summary>
        /// Get DIO Level
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="line">Port Line Number</param>
        /// <returns>Port Line Level</returns>
        public DIOLevel DIOGetPortLineValue(int port, int line)
        {
            return DIO[port].GetPin(line);
        }

        /// <summary>
        /// Set DIO Value
        /// </summary>
        /// <param name="port">Port Number[0-7]</param>
        /// <param name="value">Port Value[0x00-0xFF]</param>
        public void DIOSetPortValue(int port, int value)
        {
            DIO[port].SetValue(value);
        }

        /// <summary>
        /// Set DIO Level
        /// </summary>
        /// <param name="line">Port LIne Number[0~7]</param>
        /// <param name="level"> Port Line Level[0/1]</param>
        public void DIOSetPortLineValue(int port, int line, DIOLevel level)
        {
            DIO[port].SetPin(line, level);
        }

        /// <summary>
        /// Write new Line State On Digital Port
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="line">Port Line Number</param>
        /// <param name="level">Final Level{Low,High}</param>
        public void DIOWritePortLine(int port, int line, DIOLevel level)
        {
            // Direction is set before the level so the line is an output when the new level is
            // stored. Callers of DIOWritePortLine get output mode even if the line was an input
            // before.
            DIO[port].SetPinDirection(line, DIODirection.Out);
            DIO[port].SetPin(line, level);
        }

        /// <summary>
        /// Read New Line State On Digital Port
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="line">Port Line Number</param>
        /// <returns>Line Level{Low,High}</returns>
        public DIOLevel DIOReadPortLine(int port, int line)
        {
            // Reading a line switches it to input first, so this call changes the stored direction
            // as a side effect. A later DIOGetPortLineValue on the same line sees it as an input.
            DIO[port].SetPinDirection(line, DIODirection.In);
            return DIO[port].GetPin(line);
        }

        /// <summary>
        /// Write New Digital Port State
        /// </summary>
        /// <param name="port">Port Number</param>
        /// <param name="value">Port Value[0x00~0xFF]</param>
        public void DIOWritePort(int port, int value)
        {
            // 0xFF makes all eight lines of the port outputs before the value is written, so the
            // whole byte is driven in one call.
            DIO[port].SetDirection(0xFF);
            DIO[port].SetValue(value);
        }

        /// <summary>
        /// Read Digital Port State
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public int DIOReadPort(int port)
        {
            // 0x00 turns every line of the port into an input before reading. Unlike
            // DIOGetPortValue, this changes the port's direction state.
            DIO[port].SetDirection(0x00);
            return DIO[port].GetValue();
        }

        #endregion

        #region PFI & General Counter Operations
        /// <summary>
        /// Set PFI Square Wave Duty Rate
        /// </summary>
        /// <param name="line">DIO line</param>
        /// <param name="duty">Duty Rate int (0-100)</param>
        public void PFISetDutyRate(int port, int line, int duty)
        {
        }

        /// <summary>
        /// Set PFI Square Wave Frequency
        /// </summary>
        /// <param name="line">DIO line</param>
        /// <param name="frequency">Square Wave Frequency</param>
        public void PFISetFrequency(int port, int line, int frequency)
        {
        }

        /// <summary>
        /// Start Generate Square Wave on PFI
        /// </summary>
        /// <param name="line">Port Line Number</param>
        public void PFIStart(int port, int line)
        {
        }

        /// <summary>
        /// Stop Generate Square wave On PFI
        /// </summary>
        /// <param name="line"></param>
        public void PFIStop(int port, int line)
        {
        }

        #region Polling Sync Trigger Ctr
        /// <summary>
        /// AI Sample Trigger
        /// </summary>
        /// <param name="line">Use line</param>
        /// <param name="edge">Trigger Edge</param>
        public void PFITriAI(int port, int line, CTEdge edge) { }

        /// <summary>
        /// AO Update Trigger
        /// </summary>
        /// <param name="line">Use line</param>
        /// <param name="edge">Trigger Edge</param>
        public void PFITriAO(int port, int line, CTEdge edge) { }

        /// <summary>
        /// Generate Square on PFI and AO Update will be triggered by this square
        /// </summary>
        /// <param name="frequency">Count frequency</param>
        /// <param name="dutyRate">Rate of square wave</param>
        public void PFIStartSquare(int port, int line, int frequency, double dutyRate = 0.5)
        {
        }

        /// <summary>
        /// Start Counter Reader
        /// </summary>
        /// <param name="channel">Channel number</param>
        /// <param name="edge">Edge</param>
        /// <param name="timeMS">Time</param>
        /// <returns>Number of CTR-Array PopFlag</returns>
        public uint CounterReadEdge(int channel, CTEdge edge, int timeMS) { return 0; }

        /// <summary>
        /// Ctr Read Squaew Wave Period
        /// </summary>
        /// <param name="channel">Ctr Sync Number</param>
        /// <param name="timeMS">ctr read timeout</param>
        /// <param name="periodCount">CTR-Array Capacity[larger than 10 is enough]</param>
        /// <returns></returns>
        public double CounterReadPeriod(int channel, int timeMS, uint periodCount = 50) { return 0; }

        /// <summary>
        /// Ctr Read PulseWidth
        /// </summary>
        /// <param name="channel">Ctr channel number</param>
        /// <param name="ctmode">CTR Read Mode(NegativePulseWidth, PositivePulseWidth)</param>
        /// <param name="timeMS">time</param>
        /// <returns>PulseWidth</returns>
        public double CounterReadPulseWidth(int channel, CTMode ctmode, int timeMS) { return 0; }

        #endregion

        #region Asunc Ctr Methods
        /// <summary>
        /// Set CounterWork Mode
        /// </summary>
        /// <param name="channel">Set CounterChannel Number</param>
        /// <param name="mode">Counter Mode</param>
        /// <param name="edge">Counter Start Edge</param>
        /// <param name="periodCount">Counter Buffer Size</param>
        public void CounterStart(int channel, CTMode mode, CTEdge edge, uint periodCount) { }

        /// <summary>
        /// Get NewValue - Quickly Read
        /// </summary>
        /// <param name="channel">Ctr Sync Number</param>
        /// <param name="mode">Counter Edge</param>
        /// <param name="periodCount">CTR-Array Capacity[larger than 10 is enough]</param>
        /// <returns>ReturnType:double</returns>
        public double CounterRead(int channel, CTMode mode, uint periodCount = 50) { return 0; }

        /// <summary>
        /// Stop Read Counter
        /// </summary>
        /// <param name="channel">Ctr Sync Number</param>
        public void CounterStop(int channel) { }

        #endregion
        #endregion

        #region DAC Operations

        #region Generate DAC DC

        /// <summary>
        /// Generate DAC DC
        /// </summary>
        /// <param name="channel">DAC channel</param>
        /// <param name="volt">SampleVolt</param>
        public void DACGenerateDC(int channel, double volt) { }

        #endregion

        #region DAC Generate Wave
        /// <summary>
        /// Asyn -Thread Start Octave - Sine Wave
        /// </summary>
        /// <param name="channel">DAC channel</param>
        /// <param name="frequency">Wave Frequency</param>
        /// <param name="amplitude">Amplitude</param>
        /// <param name="sampleRate">Wave Sample Rate[min:100 Hz]</param>
        /// <param name="offset">Wave Offset</param>
        public void DACGenerateSine(int channel, double frequency, double amplitude, int sampleRate, double offset = 0) { }

        /// <summary>
        /// Asyn -Thread Start Octave - Triangle Wave
        /// </summary>
        /// <param name="channel">DAC channel</param>
        /// <param name="frequency">Wave Frequency</param>
        /// <param name="amplitude">Amplitude</param>
        /// <param name="sampleRate">Wave Sample Rate[min:100 Hz]</param>
        /// <param name="offset">Wave Offset</param>
        public void DACGenerateTriangle(int channel, double frequency, double amplitude, int sampleRate, double offset = 0) { }

        /// <summary>
        /// Asyn -Thread Start Octave - Square Wave
        /// </summary>
        /// <param name="channel">DAC channel</param>
        /// <param name="amplitude">Amplitude</param>
        /// <param name="frequency">Wave Frequency</param>
        /// <param name="sampleRate">Wave Sample Rate[min:100 Hz]</param>
        /// <param name="offset">Wave Offset</param>
        /// <param name="dutyRatio">Wave Duty Ratio</param>
        public void DACGenerateSquare(int channel, double amplitude, double frequency, double sampleRate, double offset = 0, double dutyRatio = 0.5) { }
        /// <summary>
        /// No output is produced, and the wave array is not read, so null is accepted.
        /// </summary>
        public void DACGenerateCustom(int channel, double frequency, double[] wave) { }

        /// <summary>
        /// Asyn -Thread Stop Octave
        /// </summary>
        /// <param name="channel">DAC channel</param>
        public void DACStopOutput(int channel) { }

        #endregion
        #endregion

        #region ADC Operations

        #region ADC Analog Sample

        /// <summary>
        /// Synchronous Buffer convert to ChannelDatas
        /// </summary>
        /// <param name="buffer">ReadBuffer</param>
        /// <param name="totalPoints">Data size</param>
        /// <param name="amplitude">Range Voltage</param>
        /// <returns>Channel AD Datas</returns>
        public List<ChannelDatas> ADCConvertSyncVolts(byte[] buffer, int totalPoints, double amplitude)
        {
            // A new empty list is returned on every call, so callers get no channels rather than
            // null.
            return new List<ChannelDatas>();
        }


        /// <summary>
        /// Synchronous Buffer convert to ChannelDatas
        /// </summary>
        /// <param name="buffer">ReadBuffer</param>
        /// <param name="totalPoints">Data size</param>
        /// <param name="samplePoints">Sample size</param>
        /// <param name="amplitude">Range Voltage</param>
        /// <returns>Channel AD Datas</returns>
        public List<ChannelDatas> ADCConvertSyncVolts(byte[] buffer, int totalPoints, int samplePoints, double amplitude)
        {
            return new List<ChannelDatas>();
        }

        /// <summary>
        /// Async Buffer convert to ChannelDatas
        /// </summary>
        /// <param name="buffer">ReadBuffer</param>
        /// <param name="samplePoints">Need Sample points in ChannelDatas</param>
        /// <param name="amplitude">Range Voltage</param>
        /// <returns>Channel AD Datas</returns>
        public List<double> ADCSampleAsyncVolts(byte[] buffer, int samplePoints, double amplitude)
        {
            // Always empty regardless of samplePoints or the buffer, so a caller that indexes the
            // result without checking Count will fail.
            return new List<double>();
        }

        /// <summary>
        /// Asynchronous Buffer convert to ChannelDatas
        /// </summary>
        /// <param name="channels">Device Channel</param>
        /// <param name="buffer">ReadBuffer</param>
        /// <param name="samplePoints">Need Sample points in ChannelDatas</param>
        /// <param name="amplitude">Range Voltage</param>
        /// <returns>Channel AD Datas</returns>
        public List<ChannelDatas> ADCConvertAsyncVolts(List<int> channels, byte[] buffer, int samplePoints, double amplitude)
        {
            return new List<ChannelDatas>();
        }
        #endregion

        #region ADC Sample Numbers
        /// <summary>
        /// Sigle Channel AD Data Sample At Device
        /// </summary>
        /// <param name="channel">Device Channel</param>
        /// <param name="sampleRate">Sample Rate</param>
        /// <param name="samplePoints">Sample Points</param>
        /// <param name="range">Volate Range</param>
        /// <returns></returns>
        public List<double> ADCSampleDatas(int channel, int sampleRate, int samplePoints, VoltRange range)
        {
            // Always empty, so callers that expect samplePoints values must check Count.
            return new List<double>();
        }

        /// <summary>
        /// Multi Channels Sample
        /// </summary>
        /// <param name="channels">Devcie Channels</param>
        /// <param name="sampleRate">Sample Rate</param>
        /// <param name="samplePoints">Sample Points</param>
        /// <param name="range">Volate Range</param>
        /// <returns></returns>
        public List<ChannelDatas> ADCSampleChannels(List<int> channels, int sampleRate, int samplePoints, VoltRange range)
        {
            return new List<ChannelDatas>();
        }

        #endregion

        #region ADC Sample Once
        /// <summary>
        /// AD Sample One Data and round to rang[-10V~10V]
        /// </summary>
        /// <param name="channel">Device Channel</param>
        /// <param name="range">Range Voltage</param>
        /// <param name="sampleRate">Sample Rate</param>
        /// <returns>AD Data</returns>
        public double ADCSampleOnce(int channel, VoltRange range, int sampleRate = 100000) { return 0.0; }
        #endregion
        #endregion

        #region Model Functions
        #region AD Sampling Settings Functions        

        /// <summary>
        /// Sigle Channel of ADCSampleConfig
        /// </summary>
        /// <param name="channel">Device Channel</param>
        /// <param name="sigelType">Single or differential</param>
        /// <param name="range">Range mode</param>
        /// <param name="sampleRate">Sample Rate</param>
        /// <param name="samplePoints">Sample Points</param>
        /// <returns>Success or not</returns>      
        public bool ADCSampleConfig(int channel, ADCSampleMode sampleMode, ADCSignelType signelType, VoltRange range, int sampleRate, int samplePoints)
        {
            // Returns false so callers see the configuration as not applied.
            return false;
        }

        /// <summary>
        /// Sample Start
        /// </summary>
        /// <returns>Success or not</returns>      
        public bool ADCSampleStart()
        {
            // False tells the caller that no acquisition started.
            return false;
        }

        /// <summary>
        /// Sample Stop
        /// </summary>      
        public bool ADCSampleStop()
        {
            // Returns false even though nothing is running.
            return false;
        }

        #endregion

        #region Device IO Operations 
        /// <summary>
        /// Read USB Buffer
        /// </summary>
        /// <param name="buffer">buffer</param>
        /// <param name="packet">packet</param>
        public bool DeviceReadBuffer(ref byte[] buffer, ref int packet)
        {
            // False with buffer and packet left untouched, so a read loop driven by this result
            // stops at once.
            return false;
        }


        /// <summary>
        /// Move Head of Buffer
        /// </summary>
        /// <param name="buffer">Buffer with 4K size</param>
        /// <returns>Data</returns>
        public void DeviceParseBuffer(byte[] buffer, ref byte[] datas, ref int len)
        {
        }

        /// <summary>
        /// Read Device Datas
        /// </summary>
        /// <param name="channel">AD Channel</param>
        /// <param name="totalPoints">Sample Data Size</param>
        /// <param name="maxVolt">Range Data</param>
        /// <param name="datas">Return datas</param>
        /// <returns>Success or not</returns>
        public bool DeviceReadData(List<int> channels, int totalPoints, double maxVolt, ref List<ChannelDatas> datas)
        {
            // The datas reference is left as passed in and false reports that nothing was read.
            return false;
        }

        #endregion

        #region AI Chip Functions

        /// <summary>
        /// Get No Of Channels
        /// </summary>
        /// <param name="channel">Device Channel</param>
        /// <returns>AD Chip Number</returns>
        public int GetAIChipNumber(List<int> channels)
        {
            // A zero chip count means loops over chips run no iterations.
            return 0;
        }

        /// <summary>
        /// Get AIChannels number of chip i
        /// </summary>
        /// <param name="channel">Device Channel</param>
        /// <param name="chip">AD Chip Number</param>
        /// <returns>AD Chip AIChannel numbers</returns>
        public int GetAIChipChannelNumber(List<int> channels, int chip)
        {
            return 0;
        }

        /// <summary>
        /// Get Chanel's AD chip Number
        /// </summary>
        /// <param name="channel">Device Channel</param>
        /// <returns>AD chip number</returns>
        public int GetAIChannelChip(int channel)
        {
            // Every channel maps to chip 0.
            return 0;
        }
        #endregion

        #endregion
    }
}
