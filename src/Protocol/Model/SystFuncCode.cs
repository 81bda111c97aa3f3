/*
 * Defines the byte-valued SystFuncCode enum with two codes, IDN (0x01) and Config (0x02).
 */
namespace BELRENIA.DorteTro.Driver.Protocol.Model
{
    /// <summary>
    ///     系统功能码
    /// </summary>
    public enum SystFuncCode : byte
    {
        IDN = 0x01,

        Config = 0x02
    }
}
