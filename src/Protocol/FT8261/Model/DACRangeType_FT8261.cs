namespace BELRENIA.DorteTro.Driver.Protocol.FT8261.Model
{
    /// <summary>
    /// FT8261的DAC通道的量程类型
    /// </summary>
    public enum DACRangeType_FT8261:int
    {
        /// <summary>
        /// -100~100mV
        /// </summary>
        Vpp_200mV,
        /// <summary>
        /// -1~1V
        /// </summary>
        Vpp_2V,
        /// <summary>
        /// -10-10V
        /// </summary>
        Vpp_20V,
    }
}
