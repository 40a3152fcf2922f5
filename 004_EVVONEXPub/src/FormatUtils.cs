/*
 * Converts dates to fixed invariant-culture strings and back, and converts bytes to and from
 * hexadecimal text.
 */
using System;
using System.Globalization;
using System.Text;

namespace EVVONEX.Pub
{
    public static class FormatUtils
    {
        public static string DatetimeToString(DateTime dt)
        {
            // Invariant culture keeps the separators literal whatever the thread's culture is.
            return dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string DateToString(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 解析日期（时间）串，如 "2019-01-01"、"2019-01-01 12:00:00"；无法解析时返回 DateTime.MinValue。
        /// </summary>
        public static DateTime ParseDateString(string s)
        {
            DateTime dt;
            // Null, blank or unparsable text gives DateTime.MinValue, the same empty marker the
            // DbUtils readers use.
            if (s != null && DateTime.TryParse(s.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return dt;
            return DateTime.MinValue;
        }

        public static string BytesToHexStr(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            // Two upper-case digits per byte: {0x0A, 0xFF} gives 0AFF.
            foreach (byte b in bytes) sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        public static byte[] HexStrToBytes(string hex)
        {
            // An odd trailing digit is ignored, so 0AF gives the single byte 0x0A. Lower-case
            // digits parse too; non-hex characters throw.
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}
