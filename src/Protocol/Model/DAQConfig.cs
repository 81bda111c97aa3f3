using System;using System.Collections.Generic;

namespace BELRENIA.DorteTro.Driver.Protocol.Model
{
    /// <summary>
    ///     设备的输出分辨率
    /// </summary>
    public enum DAQResolution
    {
        /// <summary>
        ///     8bit resolution
        /// </summary>
        RES8 = 8,

        /// <summary>
        ///     16bit resolution
        /// </summary>
        RES16 = 16,

        /// <summary>
        ///     24bit resolution
        /// </summary>
        RES24 = 24,

        /// <summary>
        ///     32bit resolution
        /// </summary>
        RES32 = 32
    }

    /// <summary>
    ///     设备的工作模式
    /// </summary>
    public enum Startup
    {
        /// <summary>
        ///     用户主动Start设备,此种模式可以比较好的支持Web等访问，建议使用
        /// </summary>
        Stop,

        /// <summary>
        ///     上电默认Start设备,此种模式可以运行用户在不使用程序的情况下独立运行
        ///     注意此种模式下设备不可复位
        /// </summary>
        Start
    }

    /// <summary>
    ///     硬件架构参数
    /// </summary>
    public struct DAQParameter
    {
        /// <summary>
        ///     DIO口数
        /// </summary>
        public ushort DIOPortNumber;

        /// <summary>
        ///     DO最大输出电压
        /// </summary>
        public ushort DIOMaxVoltage;

        /// <summary>
        ///     DIO内部定时器数
        /// </summary>
        public ushort DIOPFI;

        /// <summary>
        ///     DIO保留参数
        /// </summary>
        public ushort DIOReserved4;

        /// <summary>
        ///     DAC最大输出通道数
        /// </summary>
        public ushort DACChannels;

        /// <summary>
        ///     DAC分辨率
        /// </summary>
        public ushort DACResolution;

        /// <summary>
        ///     DAC 最大更新频率
        /// </summary>
        public ushort DACMaxUpdateRate;

        /// <summary>
        ///     DAC 输出电压
        /// </summary>
        public ushort DACMaxVolt;

        /// <summary>
        ///     DAC 缓冲区
        /// </summary>
        public ushort DACFIFO;
        /// <summary>
        ///     DAC保留参数
        /// </summary>
        public ushort DACReserved10;

        /// <summary>
        ///     ADC单通道模式最大通道数
        /// </summary>
        public ushort ADCSingleChannels;

        /// <summary>
        ///     ADC差分模式最大通道数
        /// </summary>
        public ushort ADCDifferentialChannels;

        /// <summary>
        ///     ADC分辨率
        /// </summary>
        public ushort ADCResolution;

        /// <summary>
        ///     ADC最大采样频率
        /// </summary>
        public ushort ADCSampleRate;

        /// <summary>
        ///     ADC 测量范围
        /// </summary>
        public ushort ADCRange;

        /// <summary>
        ///     配置参数
        /// </summary>
        public ushort ADCCFG;

        /// <summary>
        ///     频率参数
        /// </summary>
        public ushort ADCFrequency;

        /// <summary>
        ///     ADC保留参数
        /// </summary>
        public ushort ADCReversed18;

        /// <summary>
        ///     CT 采集通道数
        /// </summary>
        public ushort CTChannels;

        /// <summary>
        ///     CT分辨率
        /// </summary>
        public ushort CTResolution;

        /// <summary>
        ///     CT解码模式
        /// </summary>
        public ushort CTMode;

        /// <summary>
        ///     CT 指定周期数
        /// </summary>
        public ushort CTPeriodCount;

        /// <summary>
        ///     CT保留参数
        /// </summary>
        public ushort CTReversed23;

        /// <summary>
        ///     FG 输出通道数
        /// </summary>
        public ushort FGChannels;

        /// <summary>
        ///     FG 时钟频率
        /// </summary>
        public ushort FGBaseClocks;

        /// <summary>
        ///     FG 稀释比例
        /// </summary>
        public ushort FGDivisors;

        /// <summary>
        ///     OSC 输出频率
        /// </summary>
        public ushort OSCFrequency;
        
        /// <summary>
        /// 保留参数
        /// </summary>
        public ushort Reversed28;

        /// <summary>
        /// The reserved words keep the struct at 41 ushort fields, 82 bytes, in declaration order;
        /// removing any of them shifts the layout.
        /// </summary>
        public ushort Reversed29;
        public ushort Reversed30;
        public ushort Reversed31;
        public ushort Reversed32;
        public ushort Reversed33;
        public ushort Reversed34;
        public ushort Reversed35;
        public ushort Reversed36;
        public ushort Reversed37;
        public ushort Reversed38;
        public ushort Reversed39;
        public ushort Reversed40;
    }

}
