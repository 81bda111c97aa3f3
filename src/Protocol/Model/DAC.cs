namespace BELRENIA.DorteTro.Driver.Protocol.Model
{
    /// <summary>
    /// DAC的功能码
    /// </summary>
    public enum DACFuncCode : byte
    {
        /// <summary>
        /// DAC工作模式
        /// </summary>
        Mode = 0x01,

        /// <summary>
        /// 设置电压
        /// </summary>
        Volt = 0x02,

        /// <summary>
        /// 设定输出速率
        /// </summary>
        UpdateRate = 0x03,

        /// <summary>
        /// 启动DAC输出
        /// </summary>
        Start = 0x04,

        /// <summary>
        /// DAC通道类型
        /// </summary>
        ChannelType = 0x05,

        /// <summary>
        /// 衰减倍数
        /// </summary>
        Attenuation = 0x06,

        /// <summary>
        /// 输出波形
        /// </summary>
        OutputWave = 0xFF
    }

    /// <summary>
    /// DAC工作模式
    /// </summary>
    public enum DACModeValue
    {
        /// <summary>
        /// 电压
        /// </summary>
        Volt,
        /// <summary>
        /// 波形
        /// </summary>
        Waveform
    }

    /// <summary>
    /// DAC通道类型
    /// </summary>
    public enum DACChannelType
    {
        /// <summary>
        /// The implicit ordinals are Single = 0 and Differential = 1.
        /// </summary>
        Single,
        Differential
    }
}
