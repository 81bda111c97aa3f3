using System;
using System.Collections.Generic;
using System.Numerics;

namespace BELRENIA.DorteTro.Driver.Utils
{
    /// <summary>
    /// 信号产生工具类
    /// </summary>
    internal class WaveUtils
    {
        public static double[] GenerateSine(double amp, double sampleRate, double frequency, double offset)
        {
            // The length is truncated, so a fractional sample is dropped; 1000 Hz sampled at 44100
            // gives 44 samples, and a frequency above sampleRate gives an empty array.
            int len = (int)(sampleRate / frequency);
            double[] wave = new double[len];

            for (int i = 0; i < len; i++)
            {
                double t = i / sampleRate;
                wave[i] = offset + amp * Math.Sin(2 * Math.PI * frequency * t);
            }

            return wave;
        }


        public static double[] GenerateSquare(double amp, double sampleRate, double frequency, double dutyRatio, double offset)
        {
            int len = (int)(sampleRate / frequency);
            double[] wave = new double[len];

            if (dutyRatio < 0)
            {
                dutyRatio = 0;
            }
            else if (dutyRatio > 1)
            {
                dutyRatio = 1;
            }

            // With the ratio clamped to 0..1, 100 samples at 0.3 give 30 samples at offset + amp
            // and 70 at offset - amp.
            int highLen = (int)(len * dutyRatio);//正脉冲宽度

            for (int i = 0; i < highLen; i++)
            {
                wave[i] = amp + offset;
            }
            for (int i = highLen; i < len; i++)
            {
                wave[i] = -amp + offset;
            }

            return wave;
        }

        public static double[] GenerateTriangle(double amp, double sampleRate, double frequency, double offset)
        {
            int len = (int)(sampleRate / frequency);
            double[] wave = new double[len];

            int range_half = len / 2;

            // The line climbs 2·amp over half a period; len 100 and amp 1 give range_half 50 and
            // gradient 0.04.
            double gradient = 2 * amp / range_half;

            double temp = -amp;
            for (int i = 0; i < range_half; i++)//从底向上线性增长
            {

                wave[i] = gradient * i + temp + offset;
            }

            // 3·amp makes the falling line meet the rising one: at i = range_half it gives 3amp -
            // 2amp = amp, and at i = 2·range_half it is back at -amp.
            temp = amp * 3;

            for (int i = range_half; i < len; i++)//从顶部向下线性下降
            {

                wave[i] = temp - gradient * i + offset;
            }

            return wave;
        }

        public static void DoubleToInt16(double[] wave, double volt, out byte[] data)
        {
            int len = wave.Length;
            short[] adata = new short[len];
            for (int i = 0; i < len; i++)
            {
                // volt maps to 32767; Convert.ToInt16 rounds and throws OverflowException once the
                // scaled value leaves the short range, so samples must stay within ±volt.
                adata[i] = Convert.ToInt16(32767 * wave[i] / volt);
            }
            data = new byte[len * 2];
            Buffer.BlockCopy(adata, 0, data, 0, len * 2);
        }

        public static void DoubleToInt24(double[] wave, double volt, out byte[] data)
        {
            int len = wave.Length;
            data = new byte[len * 3];
            int start = 0;
            for (int i = 0; i < len; i++)
            {
                // Keeps the low three bytes of the rounded value, low byte first; a negative
                // value's two's-complement bits give its 24-bit form, so -1 becomes FF FF FF.
                int maxValue = Convert.ToInt32(8388607 * wave[i] / volt);
                data[start++] = (byte)(maxValue & 0xff);
                maxValue = maxValue >> 8;
                data[start++] = (byte)(maxValue & 0xff);
                maxValue = maxValue >> 8;
                data[start++] = (byte)(maxValue & 0xff);
            }
        }

        public static void DoubleToUint16(double[] wave, double volt, out byte[] data)
        {
            int len = wave.Length;
            ushort[] adata = new ushort[len];
            for (int i = 0; i < len; i++)
            {
                // Maps 0..volt onto 0..65535; a negative sample that rounds below 0 makes
                // Convert.ToUInt16 throw OverflowException.
                adata[i] = Convert.ToUInt16(65535 * wave[i] / volt);
            }
            data = new byte[len * 2];
            Buffer.BlockCopy(adata, 0, data, 0, len * 2);
        }

        public static void Uint16ToDouble(byte[] buffer, ref double[] data, double volt)
        {
            int readLen = buffer.Length;
            ushort[] temp = new ushort[readLen / 2];
            // An odd trailing byte is not a whole sample and is not copied.
            Buffer.BlockCopy(buffer, 0, temp, 0, temp.Length * 2);

            data = new double[readLen / 2];
            for (int i = 0; i < readLen / 2; i++)
            {
                // Inverse of DoubleToUint16: a raw 65535 becomes volt.
                data[i] = temp[i] * volt / 65535;
            }
        }
        public static void Int16ToDouble(byte[] buffer, ref double[] data, double volt)
        {
            int readLen = buffer.Length;
            short[] temp = new short[readLen / 2];
            Buffer.BlockCopy(buffer, 0, temp, 0, temp.Length * 2);

            data = new double[readLen / 2];
            for (int i = 0; i < readLen / 2; i++)
            {
                // Inverse of DoubleToInt16: a raw 32767 becomes volt, and -32768 lands just below
                // -volt.
                data[i] = temp[i] * volt / 32767;
            }
        }


        public static System.Collections.Generic.List<double> To8Wave(byte[] data, double amplitude,int len)
        {
            System.Collections.Generic.List<double> datas = new System.Collections.Generic.List<double>();
            int temp = 0;
            // At most len bytes are read, one signed 8-bit sample per byte.
            if (data.Length < len)
            {
                len = data.Length;
            }
            for (int i = 0; i < len; i++)
            {
                temp = data[i];
                if ((temp & 0X80) == 0X80)
                {
                    // Sign-extends samples with the top bit set, so 0xFF reads as -1 and scales to
                    // -amplitude/127.
                    temp = (int)(temp | 0XFFFFFF00);
                }
                double volt = temp / 127d * amplitude;
                datas.Add(volt);
            }
            return datas;
        }

        /// <summary>
        /// 16位数据转成可处理分析的double数组
        /// </summary>
        /// <param name="data"></param>
        /// <param name="amplitude"></param>
        /// <returns></returns>
        public static System.Collections.Generic.List<double> To16Wave(byte[] data, double amplitude, int len)
        {
            System.Collections.Generic.List<double> datas = new System.Collections.Generic.List<double>();
            int count = data.Length / 2;
            // len is capped at the number of whole 16-bit samples, so a short buffer yields fewer
            // values instead of an error.
            if (count < len)
            {
                len = count;
            }

            short[] shortData = new short[len];
            Buffer.BlockCopy(data, 0, shortData, 0, 2 * len);
            for (int i = 0; i < len; i++)
            {
                datas.Add(shortData[i] / (double)32767 * amplitude);
            }
            return datas;
        }

        /// <summary>
        /// 24位数据转成可处理分析的double数组
        /// </summary>
        /// <param name="data"></param>
        /// <param name="amplitude"></param>
        /// <returns></returns>
        public static System.Collections.Generic.List<double> To24Wave(byte[] data, double amplitude, int len)
        {
            System.Collections.Generic.List<double> datas = new System.Collections.Generic.List<double>();

            int count = data.Length / 3;
            if (count < len)
            {
                len = count;
            }

            int temp = 0;
            int index = 0;
            for (int i = 0; i < len; i++)
            {
                //获得高位和低位的两个字节的数据。
                byte lowByte = data[index++];
                byte highByte = data[index++];
                byte reverseByte = data[index++];
                temp = 0;
                // Assembles the 24-bit sample and sign-extends it from bit 23: bytes 00 00 80 give
                // 0x800000, which becomes -8388608.
                temp = lowByte + (highByte << 8) + (reverseByte << 16);
                if ((temp & 0X800000) == 0X800000)
                {
                    temp = (int)(temp | 0XFF000000);
                }

                datas.Add(((double)temp / 8388607 * amplitude));
            }
            return datas;
        }

        /// <summary>
        /// 32位数据转成可处理分析的double数组
        /// </summary>
        /// <param name="data"></param>
        /// <param name="amplitude"></param>
        /// <returns></returns>
        public static System.Collections.Generic.List<double> To32Wave(byte[] data, double amplitude, int len)
        {
            System.Collections.Generic.List<double> datas = new System.Collections.Generic.List<double>();

            int count = data.Length / 4;
            if (count < len)
            {
                len = count;
            }
            int[] intData = new int[len];
            Buffer.BlockCopy(data, 0, intData, 0, 4 * len);
            for (int i = 0; i < len; i++)
            {
                // The int maximum maps to amplitude, and a stray trailing byte is never read.
                datas.Add(intData[i] / (double)2147483647 * amplitude);
            }
            return datas;
        }
    }
}
