/*
 * Static helpers for URL encoding and decoding with a named charset, a count of seconds since 1970
 * and a fixed-length digit string. The helpers share no state.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Web.Security;
using System.Web;
using System.Xml.Serialization;


namespace PaymentLib.Ten
{
	/// <summary>
	///encode and decode help class
	/// </summary>
	public class TenpayUtil
	{
        public TenpayUtil() { }

        #region 编码处理函数，建议采用UTF-8, 微信公众平台 中编码要求全部为UTF-8

        /// <summary>
        /// URL编码，空值返回空
        /// </summary>
        /// <param name="instr">要转化的字符</param>
        /// <param name="charset">编码格式</param>
        /// <returns></returns>
        public static string UrlEncode(string instr, string charset)
        {
            // Null, empty or whitespace-only input returns an empty string, not null.
            if (instr == null || instr.Trim() == "")
                return "";
            else
            {
                string res;
                try
                {
                    res = HttpUtility.UrlEncode(instr, System.Text.Encoding.GetEncoding(charset));
                }
                catch (Exception)
                {
                    // Any failure with the given charset, such as an unknown encoding name, falls
                    // back to GB2312.
                    res = HttpUtility.UrlEncode(instr, System.Text.Encoding.GetEncoding("GB2312"));
                }

                return res;
            }
        }

        /// <summary>
        /// URL解码
        /// </summary>
        /// <param name="instr"></param>
        /// <param name="charset"></param>
        /// <returns>空值返回空</returns>
        public static string UrlDecode(string instr, string charset)
        {
            if (instr == null || instr.Trim() == "")
                return "";
            else
            {
                string res;
                try
                {
                    res = HttpUtility.UrlDecode(instr, System.Text.Encoding.GetEncoding(charset));
                }
                catch (Exception)
                {
                    // Decoding uses the same GB2312 fallback as UrlEncode.
                    res = HttpUtility.UrlDecode(instr, System.Text.Encoding.GetEncoding("GB2312"));
                }

                return res;
            }
        }

        #endregion

        #region  时间/生成随机数函数

        /// <summary>
        /// 获取从1970年1月1日0时0分0秒到现在的秒数
        /// </summary>
        /// <returns></returns>
        public static uint UnixStamp()
        {
            // The epoch is converted to local time before it is subtracted from local now, so both
            // sides are local times. Convert.ToUInt32 then rounds the fractional seconds to the
            // nearest whole number.
            TimeSpan ts = DateTime.Now - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970,1,1));
            return Convert.ToUInt32(ts.TotalSeconds);
        }

        /// <summary>
        /// 生成随机数
        /// </summary>
        /// <param name="length">生成的位数</param>
        /// <returns></returns>
        public static string BuildRandomStr(int length)
        {
            Random rand = new Random();

            // Next() returns a non-negative int of up to ten digits, which is then fitted to
            // length.
            int num = rand.Next();

            string str = num.ToString();

            if (str.Length > length)
            {
                // A string that is too long keeps its leading digits: 1234567890 with length 6
                // gives 123456.
                str = str.Substring(0, length);
            }
            else if (str.Length < length)
            {
                int n = length - str.Length;
                while (n > 0)
                {
                    // A string that is too short is left-padded with zeros: 12345 with length 8
                    // gives 00012345.
                    str = str.Insert(0, "0");
                    n--;
                }
            }

            return str;
        }
        #endregion  
	}
}
