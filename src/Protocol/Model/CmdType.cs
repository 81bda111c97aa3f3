namespace BELRENIA.DorteTro.Driver.Protocol.Model
{
    /// <summary>
    /// 命令类型码
    /// </summary>
    public enum CmdType : byte
    {
        /// <summary>
        /// 指令
        /// </summary>
        Instructions,

        /// <summary>
        /// 数据
        /// </summary>
        Data,

        /// <summary>
        /// 返回
        /// </summary>
        Return,

        /// <summary>
        /// The reply type as FT8261Driver names it; the same value as Return.
        /// </summary>
        Input = Return,
    }
}
