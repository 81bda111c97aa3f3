namespace BELRENIA.DorteTro.Driver.Protocol.Model
{
    /// <summary>
    ///     响应头
    /// </summary>
    public enum Echo
    {
        /// <summary>
        ///     PDAQ到PC表示成功，PC到PDAQ表示数据包异常。
        /// </summary>
        Success,

        /// <summary>
        ///     表示检查数据包头部异常
        /// </summary>
        HeaderError,

        /// <summary>
        ///     表示检查数据包CRC校验失败
        /// </summary>
        CRCError,
    }
}
