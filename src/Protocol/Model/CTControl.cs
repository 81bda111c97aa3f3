namespace BELRENIA.DorteTro.Driver.Protocol.Model
{
    /// <summary>
    ///     计数器功能码
    /// </summary>
    public enum CTFuncCode : byte
    {
        // 计数模式
        Mode = 0x01,

        // 边缘
        Edge = 0x02,

        // 启动计数器
        Start = 0x03,

        // 捕获
        Catch = 0x04,

        // 多周期计数
        PeriodCount = 0x05,
    }

    /// <summary>
    ///     计数器模式
    /// </summary>
    public enum CTMode
    {
        /// <summary>
        ///     边缘计数脉冲
        /// </summary>
        Edge,

        /// <summary>
        ///     周期计数脉冲
        /// </summary>
        Cycle,

        /// <summary>
        ///     脉冲宽度
        /// </summary>
        PositivePulseWidth,

        /// <summary>
        ///     负脉冲宽度
        /// </summary>
        NegativePulseWidth
    }

    /// <summary>
    ///     边缘信号
    /// </summary>
    public enum CTEdge
    {
        /// <summary>
        ///     上升沿触发边缘计数
        /// </summary>
        RaiseEdge,

        /// <summary>
        ///     下降沿触发边缘计数
        /// </summary>
        FallEdge,

        /// <summary>
        /// A sentinel after the two real edges.
        /// </summary>
        None,
    }

    /// <summary>
    ///     计数模式
    /// </summary>
    public enum CounterMode : ushort
    {
        // 边缘计数
        Edge = 0x0001,

        // 周期计数
        Cycle = 0x0002,

        // 正脉宽计数
        PositivePulseWidth = 0x0004,

        // 负脉宽计数
        NegativePulseWidth = 0x0008,
    }
}
