/*
 * Holds one set of signal analysis figures: frequency, amplitude, THD, THD+N, SNR and SINAD,
 * filled positionally by its constructor.
 */
namespace BELRENIA.DorteTro.Driver.Model
{
    public struct AnalyzeResult
    {
        /// <summary>
        /// 频率
        /// </summary>
        public double Frequency;
        /// <summary>
        /// 幅度
        /// </summary>
        public double Amplitude;
        /// <summary>
        /// 总谐波失真
        /// </summary>
        public double THD;
        /// <summary>
        /// 总谐波失真噪声
        /// </summary>
        public double THDN;
        /// <summary>
        /// 信噪比
        /// </summary>
        public double SNR;
        public double SINAD;

        /// <summary>
        /// Each argument is copied to its field with no checks or unit conversion, so callers must
        /// pass them in the declared order.
        /// </summary>
        public AnalyzeResult(double frequency, double amplitude, double thd, double thdn, double snr, double sinad)
        {
            Frequency = frequency;
            Amplitude = amplitude;
            THD = thd;
            THDN = thdn;
            SNR = snr;
            SINAD = sinad;
        }
    }
}
