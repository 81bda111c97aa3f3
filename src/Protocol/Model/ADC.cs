namespace BELRENIA.DorteTro.Driver.Protocol.Model
{
    /// <summary>
    ///     ADC功能码
    /// </summary>
    public enum ADCFuncCode : byte
    {
        // 信号类型
        SignalType = 0x01,

        // 通道模式
        ChannelMode = 0x02,

        // 采样模式
        SampleMode = 0x03,

        // 量程
        Range = 0x04,

        // 采样频率
        SampleRate = 0x05,

        // 数据点数
        Points = 0x06,

        // 采样通道
        Channels = 0x07,

        // 启动ADC
        Start = 0x08,

        // 捕获
        Catch = 0x09,

        // 不使能AI通道前端硬件衰减电路
        DisableAttenuation = 0x0A,

        // 增益
        Gain = 0x0B,

        // 高通滤波
        HiPass = 0x0C,

        //耦合方式
        Coupe = 0x0E,

        //通道类型
        ChannelType = 0x0F,
    }

    /// <summary>
    ///     采集模式
    /// </summary>
    public enum ADCSampleMode
    {
        /// <summary>
        ///     单点采集
        /// </summary>
        Single,

        /// <summary>
        ///     指定数量采集
        /// </summary>
        Number,

        /// <summary>
        ///     连续采集模式
        /// </summary>
        Continue,

        /// <summary>
        ///     不设置采集模式
        /// </summary>
        None,
    }

    /// <summary>
    ///     ADC信号类型
    /// </summary>
    public enum ADCSignelType
    {
        /// <summary>
        ///     电压信号
        /// </summary>
        Volt,

        /// <summary>
        ///     电流信号
        /// </summary>
        Current,

        /// <summary>
        /// A sentinel that sits after the real signal types.
        /// </summary>
        None,
    }

    /// <summary>
    ///     ADC通道信号模式
    /// </summary>
    public enum ADCChannelMode
    {
        /// <summary>
        /// The ordinals start at 0; None is the sentinel at the end.
        /// </summary>
        Single,

        Differential,

        None,
    }

    /// <summary>
    ///     ADC配置
    /// </summary>
    public enum ADCCFG : ushort
    {
        /// <summary>
        ///     采样电流信号
        /// </summary>
        CurrentSignal = 0x0001,

        /// <summary>
        ///     采样电压信号
        /// </summary>
        VoltateSignal = 0x0002,

        /// <summary>
        ///     多通道采集
        /// </summary>
        MultiChannelSample = 0x0004,

        /// <summary>
        ///     同步采集，多通道采集才有意义
        /// </summary>
        SyncSample = 0x0008,
    }

    /// <summary>
    ///     电压量程
    /// </summary>
    public enum VoltRange : ushort
    {
        /// <summary>
        /// The values are not sorted by voltage, because ±2.5 V was added at 7 after ±10 V.
        /// </summary>
        Plus_Minus_100mV = 0,

        Plus_Minus_200mV = 1,

        Plus_Minus_500mV = 2,

        Plus_Minus_1V = 3,

        Plus_Minus_2V = 4,

        Plus_Minus_5V = 5,

        Plus_Minus_10V = 6,

        Plus_Minus_2_5V = 7,

        /// <summary>
        /// A sentinel after the real ranges: leave the range unchanged.
        /// </summary>
        None = 8,
    }
}
