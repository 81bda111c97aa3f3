using System;
using System.Collections.Generic;
using BELRENIA.DorteTro.Driver.Device.Control;
using BELRENIA.DorteTro.Driver.Model;
using BELRENIA.DorteTro.Driver.Protocol;
using BELRENIA.DorteTro.Driver.Protocol.Model;
using CyUSB;

namespace BELRENIA.DorteTro.Driver.Device
{
    /// <summary>
    ///     设备型号
    /// </summary>
    public enum DAQModel : byte
    {
        /// <summary>
        /// Byte-sized, so each value fits one byte; the gap up to 238 and the 255 sentinel are part
        /// of the numbering.
        /// </summary>
        FT8202 = 0,
        FT8203 = 1,
        FT8204 = 2,
        FT8205 = 3,
        FT8206 = 4,
        FT8261 = 5,
        /// <summary>
        /// Must stay distinct from the hardware models 0 to 5.
        /// </summary>
        FTVirtual = 238,
        /// <summary>
        /// 255 is the largest byte value and marks a model that was not recognised; the name is
        /// used as it stands.
        /// </summary>
        Unkouwn = 255,
    }

    /// <summary>
    ///     设备API Interface
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        ///     Model
        /// </summary>
        DAQModel Model { get; }

        /// <summary>
        ///     设备ID
        /// </summary>
        String ID { get; }

        /// <summary>
        ///     SN
        /// </summary>
        String SN { get; }

        /// <summary>
        ///     底层USB设备通信接口
        /// </summary>
        CyUSBDevice UsbDev { get; }

        /// <summary>
        ///     获取设备配置信息
        /// </summary>
        DAQConfig Config { get; }

        /// <summary>
        ///     DAQDevice 连接信息
        /// </summary>
        DAQDeviceInfo DeviceInfo { get; }

        /// <summary>
        ///     设备是否就绪
        /// </summary>
        bool IsDeviceReady { get; }

        /// <summary>
        ///     AI采样率
        /// </summary>
        int AISampleRate { get; }

        /// <summary>
        ///     初始化设备
        /// </summary>
        /// <returns></returns>
        bool Initialize();

        /// <summary>
        ///     设置设备的DO方向
        /// </summary>
        /// <param name="port"></param>
        /// <param name="direction"></param>
        void DIOSetPortDirection(int port, int direction);

        /// <summary>
        ///     设置设备的DO方向
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="direction"></param>
        void DIOSetPortLineDirection(int port, int line, DIODirection direction);

        /// <summary>
        ///     获取数字端口的DO引脚的状态
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        int DIOGetPortValue(int port);

        /// <summary>
        ///     获取端口电平状态
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        DIOLevel DIOGetPortLineValue(int port, int line);

        /// <summary>
        ///     设置数字端口的DO引脚的状态
        /// </summary>
        /// <param name="port"></param>
        /// <param name="value"></param>
        void DIOSetPortValue(int port, int value);

        /// <summary>
        ///     设置引脚输出的状态
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="level"></param>
        void DIOSetPortLineValue(int port, int line, DIOLevel level);

        /// <summary>
        ///     写数字通道状态
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="level"></param>
        void DIOWritePortLine(int port, int line, DIOLevel level);

        /// <summary>
        ///     读数字通道状态
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        DIOLevel DIOReadPortLine(int port, int line);

        /// <summary>
        ///     写端口的电平状态
        /// </summary>
        /// <param name="port"></param>
        /// <param name="value"></param>
        void DIOWritePort(int port, int value);

        /// <summary>
        ///     获取端口的数字输入信号状态
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        int DIOReadPort(int port);

        /// <summary>
        ///     设置PFI方波的占空比
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="duty">12-占空比为12%，80-占空比为80%</param>
        void PFISetDutyRate(int port, int line, int duty);

        /// <summary>
        /// 设置PFI方波的频率
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="frequency"></param>
        void PFISetFrequency(int port, int line, int frequency);

        /// <summary>
        ///     开始PFI方波输出
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        void PFIStart(int port, int line);

        /// <summary>
        ///     停止PFI方波输出
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        void PFIStop(int port, int line);

        /// <summary>
        ///     设置ADC采集边缘脉冲触发使能
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="edge"></param>
        void PFITriAI(int port, int line, CTEdge edge);

        /// <summary>
        ///     设置AO输出边缘脉冲触发使能
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="edge"></param>
        void PFITriAO(int port, int line, CTEdge edge);

        /// <summary>
        ///     输出一个方波
        /// </summary>
        /// <param name="port"></param>
        /// <param name="line"></param>
        /// <param name="frequency"></param>
        /// <param name="dutyRate"></param>
        void PFIStartSquare(int port, int line, int frequency, double dutyRate = 0.5);

        /// <summary>
        ///     读取边缘脉冲计数器的值
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="edge"></param>
        /// <param name="timeMS"></param>
        /// <returns></returns>
        uint CounterReadEdge(int channel, CTEdge edge, int timeMS);

        /// <summary>
        ///     获取指定脉冲计数的周期 ms
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="timeMS"></param>
        /// <param name="periodCount"></param>
        /// <returns></returns>
        double CounterReadPeriod(int channel, int timeMS, uint periodCount = 50);

        /// <summary>
        ///     获取指定脉冲计数的宽度 ms
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="ctmode"></param>
        /// <param name="timeMS"></param>
        /// <returns></returns>
        double CounterReadPulseWidth(int channel, CTMode ctmode, int timeMS);

        /// <summary>
        ///     启动计数测量功能
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="mode"></param>
        /// <param name="edge"></param>
        /// <param name="periodCount"></param>
        void CounterStart(int channel, CTMode mode, CTEdge edge, uint periodCount);

        /// <summary>
        ///     读取指定的脉冲计数测量值
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="mode"></param>
        /// <param name="periodCount"></param>
        /// <returns></returns>
        double CounterRead(int channel, CTMode mode, uint periodCount = 50);

        /// <summary>
        ///     停止计数测量功能
        /// </summary>
        /// <param name="channel"></param>
        void CounterStop(int channel);

        /// <summary>
        ///     生成直流电压
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="volt"></param>
        void DACGenerateDC(int channel, double volt);

        /// <summary>
        ///     生成标准正弦波
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="frequency"></param>
        /// <param name="amplitude"></param>
        /// <param name="sampleRate"></param>
        /// <param name="offset"></param>
        void DACGenerateSine(int channel, double frequency, double amplitude, int sampleRate, double offset = 0);

        /// <summary>
        ///     生成标准三角波
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="frequency"></param>
        /// <param name="amplitude"></param>
        /// <param name="sampleRate"></param>
        /// <param name="offset"></param>
        void DACGenerateTriangle(int channel, double frequency, double amplitude, int sampleRate, double offset = 0);

        /// <summary>
        ///     生成标准方波
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="amplitude"></param>
        /// <param name="frequency"></param>
        /// <param name="sampleRate"></param>
        /// <param name="offset"></param>
        /// <param name="dutyRatio"></param>
        void DACGenerateSquare(int channel, double amplitude, double frequency, double sampleRate, double offset = 0,
            double dutyRatio = 0.5);

        /// <summary>
        ///     生成自定义数据
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="frequency"></param>
        /// <param name="wave"></param>
        void DACGenerateCustom(int channel, double frequency, double[] wave);

        /// <summary>
        ///     停止生成电压
        /// </summary>
        /// <param name="channel"></param>
        void DACStopOutput(int channel);

        /// <summary>
        ///     转换AI通道数据
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="totalPoints"></param>
        /// <param name="amplitude"></param>
        /// <returns></returns>
        List<ChannelDatas> ADCConvertSyncVolts(byte[] buffer, int totalPoints, double amplitude);

        /// <summary>
        /// 转换AI通道数据
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="totalPoints"></param>
        /// <param name="samplePoints"></param>
        /// <param name="amplitude"></param>
        /// <returns></returns>
        List<ChannelDatas> ADCConvertSyncVolts(byte[] buffer, int totalPoints, int samplePoints, double amplitude);

        /// <summary>
        /// 同步单通道数据采集
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="samplePoints"></param>
        /// <param name="amplitude"></param>
        /// <returns></returns>
        List<double> ADCSampleAsyncVolts(byte[] buffer, int samplePoints, double amplitude);

        /// <summary>
        /// 转换AI通道数据
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="buffer"></param>
        /// <param name="samplePoints"></param>
        /// <param name="amplitude"></param>
        /// <returns></returns>
        List<ChannelDatas> ADCConvertAsyncVolts(List<int> channels, byte[] buffer, int samplePoints,
            double amplitude);


        /// <summary>
        ///     采集指定通道的采样数据
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samplePoints"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        List<double> ADCSampleDatas(int channel, int sampleRate, int samplePoints, VoltRange range);

        /// <summary>
        ///     采集指定通道的采样数据
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samplePoints">同步采集时，channels中的通道所需的总的采样点数</param>
        /// <param name="range"></param>
        /// <returns></returns>
        List<ChannelDatas> ADCSampleChannels(List<int> channels, int sampleRate, int samplePoints,
            VoltRange range);

        /// <summary>
        ///     单次AI采集，该函数会自动配置并启动单次转换的采样。
        ///     在单次采集模式时，应用程序必须 创建循环并重复采集数据，每次采集都会自动启动。
        ///     这是唯一需要重新启动的采集模式。
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <returns></returns>
        double ADCSampleOnce(int channel, VoltRange range, int sampleRate = 100000);

        /// <summary>
        ///     AI采集配置
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="sampleMode"></param>
        /// <param name="signelType"></param>
        /// <param name="range"></param>
        /// <param name="sampleRate"></param>
        /// <param name="samplePoints"></param>
        /// <returns></returns>
        bool ADCSampleConfig(int channel, ADCSampleMode sampleMode, ADCSignelType signelType, VoltRange range,
            int sampleRate,
            int samplePoints);

        /// <summary>
        ///     启动AI官方接口
        /// </summary>
        /// <returns></returns>
        bool ADCSampleStart();

        /// <summary>
        ///     停止AI官方接口
        /// </summary>
        /// <returns></returns>
        bool ADCSampleStop();

        /// <summary>
        ///     读取缓冲区数据
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="packet"></param>
        /// <returns></returns>
        bool DeviceReadBuffer(ref byte[] buffer, ref int packet);

        /// <summary>
        ///     解析数据
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="datas"></param>
        /// <param name="len"></param>
        void DeviceParseBuffer(byte[] buffer, ref byte[] datas, ref int len);

        /// <summary>
        ///     采集原始数据
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="totalPoints"></param>
        /// <param name="maxVolt"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        bool DeviceReadData(List<int> channels, int totalPoints, double maxVolt,
            ref List<ChannelDatas> datas);

        /// <summary>
        /// Counts the distinct AI chips that the given channels span.
        /// </summary>
        int GetAIChipNumber(List<int> channels);

        /// <summary>
        /// Counts how many of the given channels sit on the given chip.
        /// </summary>
        int GetAIChipChannelNumber(List<int> channels, int chip);

        /// <summary>
        /// Maps one AI channel number to the chip that serves it.
        /// </summary>
        int GetAIChannelChip(int channel);
    }
}
