namespace BELRENIA.DorteTro.Driver.Protocol.Model
{
    /// <summary>
    ///     功能类
    /// </summary>
    public enum FuncType : byte
    {
        /// <summary>
        ///     系统功能
        /// </summary>
        System = 0x00,

        /// <summary>
        ///     数字通道
        /// </summary>
        DIO = 0x01,

        /// <summary>
        ///     模拟信号输出
        /// </summary>
        DAC = 0x02,

        /// <summary>
        ///     模拟信号输入
        /// </summary>
        ADC = 0x03,

        /// <summary>
        ///     脉冲计数器
        /// </summary>
        Couter = 0x04,

        /// <summary>
        ///     回显类型，用于SDK判定数据包状态，应用程序请忽略
        /// </summary>
        Echo = 0xFF
    }
}
