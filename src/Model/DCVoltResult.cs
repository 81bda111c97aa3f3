namespace BELRENIA.DorteTro.Driver.Model
{
    /// <summary>
    /// DC电压测量结果
    /// </summary>
    public class DCVoltResult
    {
        /// <summary>
        /// 通道
        /// </summary>
        public int Channel;
        /// <summary>
        /// 最小值
        /// </summary>
        public double Min;
        /// <summary>
        /// 最大值
        /// </summary>
        public double Max;
        /// <summary>
        /// 平均值
        /// </summary>
        public double Avg;
        /// <summary>
        /// 均方根值
        /// </summary>
        public double Rms;
        /// <summary>
        /// 交流分量均方根值
        /// </summary>
        public double ACrms;
        /// <summary>
        /// 峰峰值
        /// </summary>
        public double Pkpk;

        /// <summary>
        /// Only the channel is set here; the statistics stay 0 until filled in.
        /// </summary>
        public DCVoltResult(int channel)
        {
            this.Channel = channel;
        }

        public override string ToString()
        {
            // Channel is not included in this text.
            return $"min={Min}, max={Max}, avg={Avg}, rms={Rms}, ACrms={ACrms}, pkpk={Pkpk}";
        }
    }
}
