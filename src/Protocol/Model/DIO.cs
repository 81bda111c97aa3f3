namespace BELRENIA.DorteTro.Driver.Protocol.Model
{
    /// <summary>
    /// DIO的功能码
    /// </summary>
    public enum DIOFuncCode : byte
    {
        /// <summary>
        /// 设置DIO的方向
        /// </summary>
        Direction = 0x01,

        /// <summary>
        /// 设置DO口的状态
        /// </summary>
        DOState = 0x02,

        /// <summary>
        /// 获取DIO电平状态
        /// </summary>
        DIState = 0x03,

        /// <summary>
        /// 设置数字通道的方向
        /// </summary>
        LineDirection = 0x04,

        /// <summary>
        /// 设置数字通道的DO口状态
        /// </summary>
        LineDOState = 0x05,

        /// <summary>
        /// 设置PFI方波信号的占空比
        /// </summary>
        PFIDuty = 0x06,

        /// <summary>
        /// 设置PFI信号的频率
        /// </summary>
        PFIFrequency = 0x07,

        /// <summary>
        /// 开始PFI外部输出
        /// </summary>
        PFIStart = 0x08,

        /// <summary>
        /// 设置PFI信号作为AI的外部采集脉冲
        /// </summary>
        PFITriAI = 0x09,

        /// <summary>
        /// 设置PFI信号作为AO的外部生成脉冲
        /// </summary>
        PFITriAO = 0x0A,
    }

    /// <summary>
    /// DIO方向
    /// </summary>
    public enum DIODirection : byte
    {
        /// <summary>
        /// 输入
        /// </summary>
        In = 0x01,

        /// <summary>
        /// 输出
        /// </summary>
        Out = 0x00
    }

    /// <summary>
    /// 电平
    /// </summary>
    public enum DIOLevel : byte
    {
        /// <summary>
        /// 低电平
        /// </summary>
        Low = 0x00,

        /// <summary>
        /// 高电平
        /// </summary>
        High = 0x01
    }
}
