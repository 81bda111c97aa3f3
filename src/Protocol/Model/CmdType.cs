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
    }
}
