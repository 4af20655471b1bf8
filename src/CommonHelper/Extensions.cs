using System;

namespace CommonHelper
{
    public static class Extensions
    {
        /// <summary>
        /// Returns defaultValue for null, empty or unparsable text, and for numbers outside int
        /// range.
        /// </summary>
        public static int ToInt(this string value, int defaultValue)
        {
            int result;
            return int.TryParse(value, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Parsing follows the current culture.
        /// </summary>
        public static decimal ToDecimal(this string value, decimal defaultValue)
        {
            decimal result;
            return decimal.TryParse(value, out result) ? result : defaultValue;
        }

        /// <summary>
        /// 字节的十六进制文本，用于日志
        /// </summary>
        public static string ByteToString(this byte[] bytes)
        {
            // For example, {0x1B, 0x51} gives "1B 51", and null gives "".
            return bytes == null ? "" : BitConverter.ToString(bytes).Replace('-', ' ');
        }
    }
}
