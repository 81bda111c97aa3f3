/*
 * Holds one DC measurement value alongside a sample list that starts empty.
 */
using System.Collections.Generic;

namespace BELRENIA.DorteTro.Driver.Model
{
    /// <summary>
    /// DC信号测量结果
    /// </summary>
    public class MeasureDCResult
    {
        public double Result { get; set; }

        public List<double> Datas { get; set; } = new List<double>();
    }
}
