using System.Collections.Generic;

namespace BELRENIA.DorteTro.Driver.Model
{
    /// <summary>
    /// Every field stays 0 until filled in, so a fresh instance reads as all-zero measurements.
    /// </summary>
    public class ACResult
    {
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
        /// 均方根
        /// </summary>
        public double Rms;
        /// <summary>
        /// 交流分均方根
        /// </summary>
        public double ACrms;
        /// <summary>
        /// 峰峰值
        /// </summary>
        public double Pkpk;
        /// <summary>
        /// 基波频率
        /// </summary>
        public double BaseFrequency;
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
        /// <summary>
        /// 信纳比
        /// </summary>
        public double SINAD;

        public override string ToString() => $"min={Min}, max={Max}, avg={Avg}, rms={Rms}, ACrms={ACrms}, pkpk={Pkpk}, baseFrequency={BaseFrequency}, THD={THD}, THD+N={THDN}, SNR={SNR}, SINAD={SINAD}";
    }

    /// <summary>
    /// AC信号测量结果
    /// </summary>
    public class MeasureACResult
    {
        /// <summary>
        /// Both properties are initialised, so a new result never returns null unless a caller
        /// assigns null.
        /// </summary>
        public List<double> Datas { get; set; } = new List<double>();

        public ACResult Result { get; set; } = new ACResult();
    }
}
