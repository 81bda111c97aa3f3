namespace BELRENIA.DorteTro.Driver.Protocol.FT8261.Model
{
    /// <summary>
    /// FT8261的AI采样率
    /// </summary>
    public enum ADCSampleRate_FT8261:int
    {
        /// <summary>
        /// 48kps
        /// </summary>
        SampleRate_48ksps,
        /// <summary>
        /// Names in this enum follow their ordinal position from 0, so inserting an entry renumbers
        /// the later ones.
        /// </summary>
        SampleRate_96ksps,
        SampleRate_192ksps,
    }

    /// <summary>
    /// FT8261的通道类型
    /// </summary>
    public enum ChannelType_Ft8261
    {
        /// <summary>
        /// Ordinal 0 is Single and 1 is Differential; the order sets the values.
        /// </summary>
        Single,
        Differential
    }

    /// <summary>
    /// ADC的衰减模式
    /// </summary>
    public enum ADCAttenuation_FT8261:int
    {
        /// <summary>
        /// Attenuation_20dB is 0, so a default-initialised value selects 20 dB attenuation rather
        /// than 0 dB.
        /// </summary>
        Attenuation_20dB,
        Attenuation_0dB
    }

    /// <summary>
    /// ADC增益
    /// </summary>
    public enum ADCGain_FT8261
    {
        /// <summary>
        /// The values run 0 to 3 in 10 dB steps, so the dB figure equals 10 times the ordinal.
        /// </summary>
        Gain_0dB,
        Gain_10dB,
        Gain_20dB,
        Gain_30dB,
    }

    /// <summary>
    /// ADC的高通滤波
    /// </summary>
    public enum ADCHiPass_FT8261
    {
        /// <summary>
        /// Disable is 0, so the default leaves the high-pass filter off.
        /// </summary>
        Disable,
        Enable
    }
    /// <summary>
    /// ADC的耦合模式
    /// </summary>
    public enum ADCCoupe_FT8261
    {
        /// <summary>
        /// Direct is 0 and AC is 1; the type name is used as it stands.
        /// </summary>
        Direct,
        AC
    }
}
