using System;
using System.Text;

namespace ValraNia.DataUtils
{
    /// <summary>
    /// Byte-array helpers used by the drivers to cut frames apart and read their fields.
    /// </summary>
    public static class DataConvert
    {
        /// <summary>
        /// Slice of src from start; null when src is null or start lies outside it, shorter than
        /// length when it runs past the end, so callers check the length.
        /// </summary>
        public static byte[] SubBytes(this byte[] src, int start, int length)
        {
            if (src == null || start < 0 || start >= src.Length)
            {
                return null;
            }
            byte[] ret = new byte[Math.Max(0, Math.Min(length, src.Length - start))];
            Array.Copy(src, start, ret, 0, ret.Length);
            return ret;
        }

        /// <summary>
        /// Little-endian integer of length bytes from start.
        /// </summary>
        public static int Bytes2Int(this byte[] src, int start, int length)
        {
            int value = 0;
            for (int i = length - 1; i >= 0; i--)
            {
                value = (value << 8) | src[start + i];
            }
            return value;
        }

        public static string Bytes2Hex(this byte[] src)
        {
            return src == null ? "" : BitConverter.ToString(src).Replace("-", " ");
        }

        /// <summary>
        /// Decodes with encoding, or Encoding.Default when it is null.
        /// </summary>
        public static string Bytes2String(this byte[] bytes, Encoding encoding = null)
        {
            return (encoding ?? Encoding.Default).GetString(bytes);
        }
    }
}
